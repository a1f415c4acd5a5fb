namespace MelleVio.Properties {
    using System;
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MelleVio.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   https://www.example.com/buy/ に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string URLBuyHP {
            get {
                return ResourceManager.GetString("URLBuyHP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   https://www.example.com/medianavi/ に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string URLMediaNaviHP {
            get {
                return ResourceManager.GetString("URLMediaNaviHP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   https://www.example.com/smartphone/ に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string URLSmartphoneHP {
            get {
                return ResourceManager.GetString("URLSmartphoneHP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   https://www.example.com/support/ に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string URLSupportHP {
            get {
                return ResourceManager.GetString("URLSupportHP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   https://www.example.com/userreg/ に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string URLUserRegHP {
            get {
                return ResourceManager.GetString("URLUserRegHP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   {0} に接続中です に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string に接続中です {
            get {
                return ResourceManager.GetString("に接続中です", resourceCulture);
            }
        }
        
        /// <summary>
        ///   {0}のリストを取得中です に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string のリストを取得中です {
            get {
                return ResourceManager.GetString("のリストを取得中です", resourceCulture);
            }
        }
        
        /// <summary>
        ///   {0} は現在接続中です。 ... に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string は現在接続中です {
            get {
                return ResourceManager.GetString("は現在接続中です", resourceCulture);
            }
        }
        
        /// <summary>
        ///   {0} をリストから削除します。 ... に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string を削除します {
            get {
                return ResourceManager.GetString("を削除します", resourceCulture);
            }
        }
        
        /// <summary>
        ///   オプション に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string オプション {
            get {
                return ResourceManager.GetString("オプション", resourceCulture);
            }
        }
        
        /// <summary>
        ///   manual_connection.htm に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ヘルプ手動接続ページ {
            get {
                return ResourceManager.GetString("ヘルプ手動接続ページ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ユーザー登録サイトへ に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string ユーザー登録サイトへ {
            get {
                return ResourceManager.GetString("ユーザー登録サイトへ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   保存先のフォルダを選択してください に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string 保存先のフォルダを選択してください {
            get {
                return ResourceManager.GetString("保存先のフォルダを選択してください", resourceCulture);
            }
        }
        
        /// <summary>
        ///   切断 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string 切断 {
            get {
                return ResourceManager.GetString("切断", resourceCulture);
            }
        }
        
        /// <summary>
        ///   動画 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string 動画 {
            get {
                return ResourceManager.GetString("動画", resourceCulture);
            }
        }
        
        /// <summary>
        ///   手動接続 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string 手動接続 {
            get {
                return ResourceManager.GetString("手動接続", resourceCulture);
            }
        }
        
        /// <summary>
        ///   接続 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string 接続 {
            get {
                return ResourceManager.GetString("接続", resourceCulture);
            }
        }
        
        /// <summary>
        ///   接続デバイス に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string 接続デバイス {
            get {
                return ResourceManager.GetString("接続デバイス", resourceCulture);
            }
        }
        
        /// <summary>
        ///   接続設定を開く に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string 接続設定を開く {
            get {
                return ResourceManager.GetString("接続設定を開く", resourceCulture);
            }
        }
        
        /// <summary>
        ///   合言葉で新規追加 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string 新規追加 {
            get {
                return ResourceManager.GetString("新規追加", resourceCulture);
            }
        }
        
        /// <summary>
        ///   点 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string 点 {
            get {
                return ResourceManager.GetString("点", resourceCulture);
            }
        }
        
        /// <summary>
        ///   現在の接続先URLまたは合言葉が変更されました。 ... に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string 現在の接続先URLまたは合言葉が変更されました {
            get {
                return ResourceManager.GetString("現在の接続先URLまたは合言葉が変更されました", resourceCulture);
            }
        }
        
        /// <summary>
        ///   画像 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string 画像 {
            get {
                return ResourceManager.GetString("画像", resourceCulture);
            }
        }
        
        /// <summary>
        ///   選択 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string 選択 {
            get {
                return ResourceManager.GetString("選択", resourceCulture);
            }
        }
        
        /// <summary>
        ///   音楽 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        internal static string 音楽 {
            get {
                return ResourceManager.GetString("音楽", resourceCulture);
            }
        }
    }
}

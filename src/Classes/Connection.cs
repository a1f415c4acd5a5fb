/*
 * Represents one entry of the connection list: either a saved destination with a URL and pass
 * phrase, or one of three menu actions told apart by ConnectionKind. Action kinds get a localized
 * display name in the constructor, while saved entries are named afterwards. Only Name raises
 * PropertyChanged, so a bound list refreshes when an entry is renamed but not when other
 * properties change. The Is* properties let bindings and filters test the kind without comparing
 * enum values.
 */
using System.ComponentModel;

namespace MelleVio.Classes
{
    /// <summary>
    /// 接続先。保存された接続先のほか、「接続設定を開く」「合言葉で新規追加」「手動接続」の操作も表す
    /// </summary>
    public class Connection : INotifyPropertyChanged
    {
        /// <summary>
        /// 種類（exist: 保存された接続先、edit: 接続設定を開く、pairing: 合言葉で新規追加、manual: 手動接続）
        /// </summary>
        public enum Kind { exist, edit, pairing, manual }

        private string _Name;

        /// <summary>
        /// 保存された接続先（XmlSerializer とペアリングの候補が使う）
        /// </summary>
        public Connection() : this(Kind.exist)
        {
        }

        /// <summary>
        /// 指定の種類で作る。操作の種類には表示名を付ける
        /// </summary>
        public Connection(Kind kind)
        {
            ConnectionKind = kind;
            // Starts empty rather than null, because CreateRequest passes it to
            // Uri.EscapeDataString, which rejects null.
            Password = "";
            // For Kind.exist no case matches, so Name stays null until the caller or the
            // deserializer sets it.
            switch (kind)
            {
                case Kind.edit:
                    Name = Properties.Resources.接続設定を開く;
                    break;
                case Kind.pairing:
                    Name = Properties.Resources.新規追加;
                    break;
                case Kind.manual:
                    Name = Properties.Resources.手動接続;
                    break;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises no notification, so a bound view does not see a change of kind after
        /// construction.
        /// </summary>
        public Kind ConnectionKind { get; set; }

        /// <summary>
        /// 表示名（変更は一覧の表示に反映される）
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                // The handler is copied to a local so that a subscriber removed between the null
                // check and the call cannot cause a null invocation.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        /// <summary>
        /// 接続先のURL（例: http://192.168.0.10:8080、末尾の / なし）
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// 合言葉
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 現在の接続先かどうか
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// ConnectionListWithOutNewConverter uses this property to keep saved entries and drop the
        /// action items.
        /// </summary>
        public bool IsExist
        {
            get { return ConnectionKind == Kind.exist; }
        }

        public bool IsEdit
        {
            get { return ConnectionKind == Kind.edit; }
        }

        public bool IsPairing
        {
            get { return ConnectionKind == Kind.pairing; }
        }

        public bool IsManual
        {
            get { return ConnectionKind == Kind.manual; }
        }
    }
}

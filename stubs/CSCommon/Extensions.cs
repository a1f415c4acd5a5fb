// 外部ライブラリ CSCommon の代替（スタブ）です。
// 本プロジェクトが呼び出す拡張メソッドだけを、呼び出し側から読み取れる動作で実装しています。
using System;
using System.Globalization;
using System.Xml.Linq;

namespace CSCommon
{
    /// <summary>
    /// 型変換用の拡張メソッド
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// 列挙値を数値にする
        /// </summary>
        public static int ToInt(this Enum value)
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 文字列を数値にする（変換できなければ既定値）
        /// </summary>
        public static int ToIntDef(this string value, int def)
        {
            int ret;
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ret))
            {
                return ret;
            }
            return def;
        }

        /// <summary>
        /// 要素の値を取得する（要素がなければ既定値）
        /// </summary>
        public static string TryGetValueDef(this XElement element, string def)
        {
            if (element == null)
            {
                return def;
            }
            return element.Value;
        }

        /// <summary>
        /// 文字列を日時にする（変換できなければ既定値）
        /// </summary>
        public static DateTime ToDateTimeDef(this string value, DateTime def)
        {
            DateTime ret;
            if (DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out ret))
            {
                return ret;
            }
            return def;
        }
    }
}

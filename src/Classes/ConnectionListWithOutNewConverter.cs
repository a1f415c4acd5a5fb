/*
 * Binding converter that turns the full connection list into a new list holding only saved
 * entries, without the menu action items. It converts in one direction only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace MelleVio.Classes
{
    /// <summary>
    /// 接続先一覧から保存された接続先だけを取り出すコンバータ（「接続設定を開く」などの操作を除く）
    /// </summary>
    public class ConnectionListWithOutNewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Builds a new List on every conversion, so later changes to the source show only when
            // the binding converts again; a null value throws here.
            return ((IEnumerable<Connection>)value).Where(x => x.IsExist).ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 一覧は表示専用のため逆変換はない
            throw new NotSupportedException();
        }
    }
}

/*
 * Binding converter that returns the height a thumbnail takes up inside its square frame. It
 * receives the size as the value and the bitmap as the parameter, and shares the calculation in
 * WidthConverter.GetDrawSize.
 */
using System;
using System.Windows.Data;

namespace MelleVio.Classes
{
    /// <summary>
    /// サムネイルが枠内で実際に占める高さを返すコンバータ
    /// </summary>
    public class HeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return WidthConverter.GetDrawSize(value, parameter).Height;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Negates a bool in both directions, so a two-way binding can show the opposite of a flag and
 * write the opposite back.
 */
using System;
using System.Windows.Data;

namespace MelleVio.Classes
{
    /// <summary>
    /// bool を反転するコンバータ
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class NotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value throws on the cast.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}

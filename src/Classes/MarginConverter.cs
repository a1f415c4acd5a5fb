/*
 * Computes a top-left margin that centers an aspect-preserving image inside a square of the bound
 * size, inset by 15 units. The conversion works in one direction only.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace MelleVio.Classes
{
    /// <summary>
    /// プレビュー画像配置用コンバータ
    /// </summary>
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class MarginConverter : IValueConverter
    {
        #region IValueConverter メンバ

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed int and the parameter a BitmapImage, or these casts
            // throw.
            int size = (int)value;

            BitmapImage img = (BitmapImage)parameter;

            double ratio;
            double left;
            double top;
            // The longer side fills the square, and the short side is centered. For example, width
            // 200, height 100 and size 100 give ratio 0.5, top = 15 + (100 - 50) / 2 = 40, and
            // left = 15.
            if( img.Width > img.Height )
            {
                ratio = img.Height / img.Width;
                left = 15.0;
                top = 15.0 + ( ( size - size * ratio ) / 2.0 );
            }
            else
            {
                ratio = img.Width / img.Height;
                left = 15.0 + ( ( size - size * ratio ) / 2.0 );
                top = 15.0;
            }

            return new Thickness( left, top, 0, 0 );
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}

/*
 * Binding converter that returns the width a thumbnail takes up inside its square frame.
 * HeightConverter calls GetDrawSize here too, so both dimensions come from the same calculation.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace MelleVio.Classes
{
    /// <summary>
    /// サムネイルが枠内で実際に占める幅を返すコンバータ
    /// </summary>
    public class WidthConverter : IValueConverter
    {
        /// <summary>
        /// size×sizeの枠に比率を保って収めたサムネイルの大きさ（MarginConverterと同じ比率の決め方）。
        /// サムネイルがなければ枠いっぱい
        /// </summary>
        internal static Size GetDrawSize(object value, object parameter)
        {
            // The value must be a boxed int such as ThumbnailSize, because unboxing any other
            // numeric type throws.
            double size = (int)value;
            BitmapImage img = parameter as BitmapImage;
            if (img == null)
            {
                return new Size(size, size);
            }
            // For example, size 100 with a 400×300 bitmap gives 100×75 and a 300×400 bitmap gives
            // 75×100, while a square bitmap takes the last branch and gets 100×100.
            if (img.Width > img.Height)
            {
                return new Size(size, size * (img.Height / img.Width));
            }
            return new Size(size * (img.Width / img.Height), size);
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return GetDrawSize(value, parameter).Width;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

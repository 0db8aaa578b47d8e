/*
 * Pads a fixed 1030 by 1030 square out to its diagonal, ignoring every input value. Here
 * sqrt(1030² + 1030²) ≈ 1456.64, so each side gets a margin of about 213.32.
 */
using System;
using System.Windows.Data;

namespace DraveRia
{
    public class CircleMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int w = 1030;
            int h = 1030;

            double radius = Math.Sqrt(w * w + h * h);

            // Half the excess goes on each side, so the square stays centred inside the
            // diagonal-sized box.
            double Left = (radius - (double)w) / 2.0d;
            double Top = (radius - (double)h) / 2.0d;


            return new System.Windows.Thickness(Left, Top, Left, Top);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

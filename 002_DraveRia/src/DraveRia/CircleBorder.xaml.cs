/*
 * Provides a user control whose code-behind only loads its markup, and a multi-value converter
 * that returns one fixed margin whatever values are bound to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Controls.Primitives;

namespace DraveRia
{
    /// <summary>
    /// CircleBorder.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CircleBorder : UserControl
    {
        public CircleBorder()
        {
            InitializeComponent();
        }
    }

    public class CircleMarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double width = 1030;
            double height = 1030;
            // This is the diagonal of the fixed square. For 1030 by 1030 it is about 1456.64, so
            // each margin is about 213.32, which leaves room for the circle that encloses the
            // square.
            double circleSize = System.Math.Sqrt(width * width + height * height);
            double horiMargin = (circleSize - width) / 2;
            double vertMargin = (circleSize - height) / 2;

            return new Thickness(horiMargin, vertMargin, horiMargin, vertMargin);
        }

        /// <summary>
        /// Only one-way conversion is supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

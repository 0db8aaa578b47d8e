/*
 * Binding converter that hides an element when its bound text is null, empty or only whitespace,
 * and shows it otherwise.
 */
using System;
using System.Windows;

namespace DraveRia
{
    using System.Windows.Data;
    using System.Globalization;

    public class TextToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// A non-string value throws InvalidCastException at the cast. For example, "  " trims to
        /// length 0 and gives Collapsed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || ((string)value).Trim().Length == 0)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("error!");
        }

        #endregion
    }
}

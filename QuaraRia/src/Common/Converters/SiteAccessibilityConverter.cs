using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// Screen-reader name of a picked value: the value followed by the parameter (e.g. "France Selected").
    /// </summary>
    public class SiteAccessibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // If either the value or the parameter is null, the value comes back unchanged rather
            // than as text.
            return value != null && parameter != null ? $"{value} {parameter}" : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

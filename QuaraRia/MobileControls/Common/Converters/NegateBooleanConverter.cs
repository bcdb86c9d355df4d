using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileControls.Common.Converters
{
    /// <summary>
    /// A flag to its opposite, both ways (no value counts as false).
    /// </summary>
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any value that is not a bool becomes true.
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Negation undoes itself, so the way back is the same conversion.
            return Convert(value, targetType, parameter, culture);
        }
    }
}

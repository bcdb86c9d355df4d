using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileControls.Common.Converters
{
    /// <summary>
    /// A flag to one of two opacities (shown and hidden by default); the parameter "True" negates the flag first.
    /// </summary>
    public class BooleanToOpacityConverter : IValueConverter
    {
        public double TrueOpacity { get; set; } = 1;

        public double FalseOpacity { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var negate = bool.TryParse(parameter?.ToString(), out var parsed) && parsed;
            return (value is bool flag && flag) != negate ? TrueOpacity : FalseOpacity;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

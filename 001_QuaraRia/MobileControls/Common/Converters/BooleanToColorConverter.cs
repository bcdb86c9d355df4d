using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileControls.Common.Converters
{
    /// <summary>
    /// A flag to one of two colours.
    /// </summary>
    public class BooleanToColorConverter : IValueConverter
    {
        public Color TrueColor { get; set; }

        public Color FalseColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? TrueColor : FalseColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

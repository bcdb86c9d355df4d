using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileControls.Common.Converters
{
    /// <summary>
    /// A property's first validation message (<c>Errors[Property]</c> of a ValidatableBase) to a colour: valid
    /// while there is none.
    /// </summary>
    public class ErrorToColorConverter : IValueConverter
    {
        public Color ValidColor { get; set; }

        public Color InvalidColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, an empty message, or any value that is not a string counts as valid.
            return string.IsNullOrEmpty(value as string) ? ValidColor : InvalidColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileControls.Common.Converters
{
    /// <summary>
    /// A flag to one of two image names (a radio button's on and off images).
    /// </summary>
    public class BooleanToImageConverter : IValueConverter
    {
        public string TrueImage { get; set; }

        public string FalseImage { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag ? TrueImage : FalseImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// Voice test error to color converter
    /// </summary>
    public class VoiceTestErrorToColorConverter : IValueConverter
    {
        /// <summary>
        /// Convert
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True means the voice test found an error and picks the first colour; false picks the
            // second. The value must be a boxed bool, as null or another type makes the cast
            // throw.
            return (bool) value ? Color.FromHex("#C1223F") : Color.FromHex("#52D177");
        }
        /// <summary>
        /// Convert the specified value and targetType.
        /// </summary>
        /// <returns>The back.</returns>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

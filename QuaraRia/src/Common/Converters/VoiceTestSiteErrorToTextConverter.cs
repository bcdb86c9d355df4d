using System;
using System.Globalization;
using QuaraRia.Resx;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// Voice test site error to text converter
    /// </summary>
    public class VoiceTestSiteErrorToTextConverter : IValueConverter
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
            // True means the site is not ready and false that it is. Both texts come from
            // localized resources. The value must be a boxed bool, as null or any other type makes
            // the cast throw.
            return (bool) value ? LanguageResources.SiteNotReadyUppercase : LanguageResources.SiteReadyUppercase;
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

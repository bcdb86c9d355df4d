using System;
using System.Globalization;
using QuaraRia.Common.Constants;
using QuaraRia.Helpers;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// Zone icon opacity converter
    /// </summary>
    public class ZoneIconOpacityConverter : IValueConverter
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
            // Full opacity comes only when the value's text equals the parameter's text. Null,
            // empty or different values give 0.3. Example: value 2 with parameter "2" gives 1.
            if(value != null)
            {
                string activeValue = value.ToString();
                if(string.IsNullOrEmpty(activeValue))
                {
                    return 0.3;
                }
                // The parameter must be non-null here, as it is read through ToString.
                return activeValue.ToString() == parameter.ToString() ? 1d : 0.3;
            }
            return 0.3;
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

using System;
using System.Globalization;
using QuaraRia.Resx;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// Until period to voice text converter
    /// </summary>
    public class UntilPeriodVoiceConverter : IValueConverter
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
            // Only strings are parsed. Any other value is spoken as the parameter followed by the
            // value.
            if(value is string argument)
            {
                // The parameter is the label in front of the time, and it is removed before
                // parsing. A null or empty parameter makes Replace throw.
                string untilPeriodTime = argument.Replace((string) parameter, string.Empty);

                // If the text can't be parsed, the value is returned as is, without the prefix.
                if(DateTime.TryParse(untilPeriodTime, out DateTime parsedDateTime))
                {
                    var now = DateTime.Now;
                    // A time-only string parses to today's date, which is why a time already past
                    // is read as tomorrow. Example: "Until 07:00" at 22:00 gives the prefix, the
                    // Tomorrow text, the At text and 07:00:00.
                    if(parsedDateTime.Date == now.Date)
                    {
                        // Parsed date time is today, check if it's before or after our current time
                        // If it is before, then it's tomorrow...
                        if(parsedDateTime < now)
                        {
                            return $"{(string)parameter} {LanguageResources.Tomorrow}, {ScreenReaderLanguageResources.At} {parsedDateTime.TimeOfDay}";
                        }

                        // Otherwise, it's today
                        return $"{(string)parameter} {parsedDateTime.TimeOfDay}";
                    }

                    if(parsedDateTime.Date == now.AddDays(1).Date)
                    {
                        // Parsed date time is tomorrow
                        return $"{(string)parameter} {LanguageResources.Tomorrow}, {ScreenReaderLanguageResources.At} {parsedDateTime.TimeOfDay}";
                    }

                    // Voice will read the full date time string
                    return $"{(string)parameter} {parsedDateTime.ToString("F")}";
                }
                return value;
            }

            return $"{(string)parameter} {value}";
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

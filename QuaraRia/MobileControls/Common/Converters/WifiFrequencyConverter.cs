/*
 * Turns a Wi-Fi band value into one of two labels set as properties, matching on the value's text,
 * so the one-way binding works for the enum or its name.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileControls.Common.Converters
{
    /// <summary>
    /// A Wi-Fi network's band (the app's EWifiFrequency: TwoG, FiveG, Unknown) to its label; none when unknown.
    /// </summary>
    public class WifiFrequencyConverter : IValueConverter
    {
        public string FrequencyTwoG { get; set; }

        public string FrequencyFiveG { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The match is case-sensitive, so "twog", Unknown or null fall to the default and give
            // an empty label rather than null.
            switch (value?.ToString())
            {
                case "TwoG":
                    return FrequencyTwoG;
                case "FiveG":
                    return FrequencyFiveG;
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Globalization;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// Wi-Fi signal strength (RSSI in dBm) to the icon with as many bars (1 to 4).
    /// </summary>
    public class SignalStrengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt32 turns null into 0, which shows four bars. It throws on text that is
            // not a number.
            var rssi = System.Convert.ToInt32(value);
            // The thresholds are inclusive: -55 gives 4 bars, -60 gives 3, -80 gives 1.
            var bars = rssi >= -55 ? 4 : rssi >= -67 ? 3 : rssi >= -78 ? 2 : 1;
            return $"ic_wifi_{bars}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

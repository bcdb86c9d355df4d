using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuaraRia.Common.Constants;
using QuaraRia.Model;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// Zone appliances to warning icon converter
    /// </summary>
    public class ZoneAppliancesToWarningIconConverter : IValueConverter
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
            // The cast needs an actual List<DirectAppliance>. Other collection types throw.
            var appliances = (List<DirectAppliance>) value;

            // An empty string means no warning icon. It is used for null, empty or fully connected
            // lists.
            string warningIcon = string.Empty;
            if(appliances != null && appliances.Count > 0)
            {
                bool areAllConnected = appliances.All(x => x.IsConnected);
                bool areAllDisconnected = appliances.All(x => !x.IsConnected);
                // None connected gives the red warning and a mix gives the yellow one. Example:
                // two of four offline gives yellow; four of four offline gives red.
                if(areAllConnected)
                {
                    warningIcon = string.Empty;
                }
                else if(areAllDisconnected)
                {
                    warningIcon = "ic_danger_red";
                }
                else
                {
                    warningIcon = "ic_danger_yellow";
                }
            }

            return warningIcon;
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

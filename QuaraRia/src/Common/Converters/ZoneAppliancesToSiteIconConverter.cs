/*
 * Reduces a site's zones to one status icon by flattening every zone's appliances and checking
 * their IsConnected flags. If all are connected it gives the ok icon, if none are connected the
 * off icon, and for a mix the issue icon.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using QuaraRia.Common.Constants;
using QuaraRia.Model;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// ZoneAppliancesToSiteIconConverter
    /// </summary>
    public class ZoneAppliancesToSiteIconConverter : IValueConverter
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
            // The value must be null or a Collection<DirectZone>, such as an ObservableCollection;
            // a List<DirectZone> is not a Collection<T> and fails this cast.
            var zones = (Collection<DirectZone>) value;

            // The icon starts as ok, so null, no zones, or zones without any appliances all show
            // as ok.
            string warningIcon = "ic_hub_status_ok";
            if(zones != null && zones.Count > 0)
            {
                // Every zone's DirectAppliances must be non-null, because SelectMany throws on a
                // null inner sequence.
                var appliances = zones.SelectMany(x => x.DirectAppliances).ToList();
                if(appliances != null && appliances.Count > 0)
                {
                    bool areAllConnected = appliances.All(x => x.IsConnected);
                    // Example: three appliances with IsConnected true, false and true make both
                    // flags false, so the issue icon is chosen.
                    bool areAllDisconnected = appliances.All(x => !x.IsConnected);
                    if(areAllConnected)
                    {
                        warningIcon = "ic_hub_status_ok";
                    }
                    else if(areAllDisconnected)
                    {
                        warningIcon = "ic_hub_status_off";
                    }
                    else
                    {
                        warningIcon = "ic_hub_status_issue";
                    }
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

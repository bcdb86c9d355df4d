/*
 * Gives the opacity for one of the site-level mode buttons: 1 when the site's current mode, the
 * bound value, belongs to the group of the button named by the converter parameter, and 0.4
 * otherwise. It tests the same mode groups as SiteOverrideModeToIconConverter, so a mode added to
 * a group there needs the same change here. For example, with the parameter set to the Comfort
 * button and a site mode of ScheduleComfort, the Comfort button is drawn at full opacity and the
 * others at 0.4.
 */
using System;
using System.Globalization;
using QuaraRia.Common.Constants;
using QuaraRia.Helpers;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// Site mode to opacity converter
    /// </summary>
    public class SiteOverrideModeToOpacityConverter : IValueConverter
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
            // The value must be a boxed int; null or a box of another numeric type makes this cast
            // throw.
            var siteMode = (int)value;
            Int16 siteOverrideButtonClickedIndex = System.Convert.ToInt16(parameter);
            // The dimmed value is the starting point, so an unknown button index or an unlisted
            // mode both produce 0.4 rather than an empty result.
            double opacity = 0.4;

            switch(siteOverrideButtonClickedIndex)
            {
                case (int)OverrideModeEnumHelper.SiteHolidayAwayOverrideMode.Schedule:
                    if(siteMode == (int)OverrideModeEnumHelper.SiteOverrideMode.Schedule)
                        opacity = 1d;
                    break;
                case (int)OverrideModeEnumHelper.SiteHolidayAwayOverrideMode.Eco:
                    if(siteMode ==(int)OverrideModeEnumHelper.SiteOverrideMode.GlobalEco ||
                       siteMode == (int)OverrideModeEnumHelper.SiteOverrideMode.LocalEco ||
                       siteMode ==(int)OverrideModeEnumHelper.SiteOverrideMode.ScheduleEco)
                        opacity = 1d;
                    break;
                case (int)OverrideModeEnumHelper.SiteHolidayAwayOverrideMode.Comfort:
                    if(siteMode ==(int)OverrideModeEnumHelper.SiteOverrideMode.GlobalComfort ||
                       siteMode == (int)OverrideModeEnumHelper.SiteOverrideMode.LocalComfort ||
                       siteMode ==(int)OverrideModeEnumHelper.SiteOverrideMode.ScheduleComfort)
                        opacity = 1d;
                    break;
                case (int)OverrideModeEnumHelper.SiteHolidayAwayOverrideMode.Away:
                    // Off is grouped with the away modes, so the Away button is at full opacity
                    // when the site is off.
                    if(siteMode ==(int)OverrideModeEnumHelper.SiteOverrideMode.GlobalAway ||
                       siteMode == (int)OverrideModeEnumHelper.SiteOverrideMode.Off ||
                       siteMode ==(int)OverrideModeEnumHelper.SiteOverrideMode.ScheduleAway)
                        opacity = 1d;
                    break;
            }

            return opacity;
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

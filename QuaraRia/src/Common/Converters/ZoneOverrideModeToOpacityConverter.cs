/*
 * Gives the opacity for one of the zone mode buttons: 1 when the zone's current mode, taken from
 * the bound DirectZoneSetting, is in the group of the button named by the converter parameter, and
 * 0.4 otherwise. It repeats the groupings of ZoneOverrideModeToIconConverter and
 * ZoneOverrideModeToHelpTextConverter, so a mode moved between groups has to be moved in all
 * three.
 */
using System;
using System.Globalization;
using QuaraRia.Common.Constants;
using QuaraRia.Helpers;
using QuaraRia.Model;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// Zone mode to opacity converter
    /// </summary>
    public class ZoneOverrideModeToOpacityConverter : IValueConverter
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
            // The value may be null, which dims every button; any type other than
            // DirectZoneSetting throws on this cast.
            var zoneSetting = (DirectZoneSetting) value;

            // A string parameter from XAML and a number both convert to the button index; null
            // converts to 0.
            Int16 zoneOverrideButtonClickedIndex = System.Convert.ToInt16(parameter);
            // Starting from 0.4 means that a parameter matching no button, or a mode outside the
            // button's group, yields the dimmed value, rather than the empty result the icon
            // converter gives.
            double opacity = 0.4;

            switch(zoneOverrideButtonClickedIndex)
            {
                case (int) OverrideModeEnumHelper.ZoneHolidayAwayOverrideMode.Schedule:
                    // Only the plain Schedule mode lights the Schedule button; the schedule's
                    // current period does not matter here.
                    if(zoneSetting != null && zoneSetting.CurrentMode == (int) OverrideModeEnumHelper.ZoneOverrideMode.Schedule)
                        opacity = 1d;
                    break;
                case (int) OverrideModeEnumHelper.ZoneHolidayAwayOverrideMode.Eco:
                    if(zoneSetting != null && (zoneSetting.CurrentMode == (int) OverrideModeEnumHelper.ZoneOverrideMode.EcoUserTimed ||
                                               zoneSetting.CurrentMode == (int) OverrideModeEnumHelper.ZoneOverrideMode.EcoUserIndefinite ||
                                               zoneSetting.CurrentMode == (int) OverrideModeEnumHelper.ZoneOverrideMode.EcoLocational))
                        opacity = 1d;
                    break;
                case (int) OverrideModeEnumHelper.ZoneHolidayAwayOverrideMode.Comfort:
                    // Example: a zone in ComfortUserTimed gets 1 on the Comfort button and 0.4 on
                    // the Schedule, Eco and Away buttons.
                    if(zoneSetting != null && (zoneSetting.CurrentMode == (int) OverrideModeEnumHelper.ZoneOverrideMode.ComfortUserTimed ||
                                               zoneSetting.CurrentMode == (int) OverrideModeEnumHelper.ZoneOverrideMode.ComfortUserIndefinite ||
                                               zoneSetting.CurrentMode == (int) OverrideModeEnumHelper.ZoneOverrideMode.ComfortLocational))
                        opacity = 1d;
                    break;
                case (int) OverrideModeEnumHelper.ZoneHolidayAwayOverrideMode.Away:
                    if(zoneSetting != null && (zoneSetting.CurrentMode == (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayUserTimed ||
                                               zoneSetting.CurrentMode == (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayUserIndefinite ||
                                               zoneSetting.CurrentMode == (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayLocational))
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

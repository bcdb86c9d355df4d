/*
 * Produces the explanatory subtitle under a zone's mode controls from its DirectZoneSetting, using
 * localized LanguageResources strings. While the zone follows its schedule, the current period
 * decides the text, and each period reuses the text of the matching manual mode.
 * SwitchedOffBySchedule reads like away, UserAwayScheduleActiveWindow like eco,
 * DayAndNightScheduleActiveWindow like comfort, and OfficeUseScheduleActiveWindow says the
 * products are switched off. Manual overrides map by group, and any unlisted mode, missing period
 * or null setting yields an empty string.
 */
using System;
using System.Globalization;
using QuaraRia.Helpers;
using QuaraRia.Model;
using QuaraRia.Resx;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// Zone mode to subtitle converter
    /// </summary>
    public class ZoneModeToSubtitleConverter : IValueConverter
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
            // Null is accepted and yields an empty subtitle; a value of any other type throws on
            // this cast.
            var zoneSetting = (DirectZoneSetting) value;

            // Empty is the fallback for every path that no case below assigns, so the bound label
            // shows nothing in those states.
            string subtitle = string.Empty;
            if(zoneSetting != null)
            {
                switch(zoneSetting.CurrentMode)
                {
                    case (short) OverrideModeEnumHelper.ZoneOverrideMode.Schedule:
                        // A null schedule or period turns this into a switch on null, which hits
                        // no case and leaves the subtitle empty.
                        switch(zoneSetting.DirectSchedule?.CurrentPeriod?.Mode)
                        {
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.SwitchedOffBySchedule:
                                // The switched-off period shares the away text, so the
                                // schedule-off and manual-away states read the same to the user.
                                subtitle = LanguageResources.InAwayModeAllAppliancesAreSetTo7Degrees;
                                break;
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.UserAwayScheduleActiveWindow:
                                subtitle = LanguageResources.SelectTheEcoTemperature;
                                break;
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.DayAndNightScheduleActiveWindow:
                                subtitle = LanguageResources.SelectTheComfortTemperature;
                                break;
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.OfficeUseScheduleActiveWindow:
                                subtitle = LanguageResources.ProductsAreSwitchedOff;
                                break;
                        }
                        break;
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayUserTimed:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayUserIndefinite:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayLocational:
                        subtitle = LanguageResources.InAwayModeAllAppliancesAreSetTo7Degrees;
                        break;
                    // Comfort and eco overrides each use one text for their timed, indefinite and
                    // locational variants, so the subtitle does not show which variant is active.
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.ComfortUserTimed:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.ComfortUserIndefinite:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.ComfortLocational:
                        subtitle = LanguageResources.SelectTheComfortTemperature;
                        break;
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.EcoUserTimed:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.EcoUserIndefinite:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.EcoLocational:
                        subtitle = LanguageResources.SelectTheEcoTemperature;
                        break;
                }
            }

            return subtitle;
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

/*
 * Decides whether the away/off panel is shown for a zone. It returns true only for the states in
 * which ZoneModeToOffAwayImageConverter supplies an image: the three manual away modes, and, while
 * the zone follows its schedule, the SwitchedOffBySchedule and OfficeUseScheduleActiveWindow
 * periods. Comfort and eco overrides, the other schedule periods, a missing schedule period and a
 * null setting all give false.
 */
using System;
using System.Globalization;
using QuaraRia.Helpers;
using QuaraRia.Model;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// Zone mode to off/away visibility converter
    /// </summary>
    public class ZoneModeToOffAwayVisibilityConverter : IValueConverter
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
            // The bound value must be a DirectZoneSetting or null; null skips the switch and
            // returns false.
            var zoneSetting = (DirectZoneSetting) value;

            // False is the default, so the explicit false cases below change nothing at run time;
            // they only list the modes known to hide the panel.
            bool isVisible = false;
            if(zoneSetting != null)
            {
                switch(zoneSetting.CurrentMode)
                {
                    case (short) OverrideModeEnumHelper.ZoneOverrideMode.Schedule:
                        // The period mode is consulted only under Schedule; under a manual
                        // override, the override alone decides, whatever the schedule period is.
                        switch(zoneSetting.DirectSchedule?.CurrentPeriod?.Mode)
                        {
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.SwitchedOffBySchedule:
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.OfficeUseScheduleActiveWindow:
                                isVisible = true;
                                break;
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.UserAwayScheduleActiveWindow:
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.DayAndNightScheduleActiveWindow:
                                isVisible = false;
                                break;
                        }
                        break;
                    // Example: a zone in AwayUserTimed shows the panel regardless of its schedule,
                    // because this branch never reads DirectSchedule.
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayUserTimed:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayUserIndefinite:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayLocational:
                        isVisible = true;
                        break;
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.ComfortUserTimed:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.ComfortUserIndefinite:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.ComfortLocational:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.EcoUserTimed:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.EcoUserIndefinite:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.EcoLocational:
                        isVisible = false;
                        break;
                }
            }

            return isVisible;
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

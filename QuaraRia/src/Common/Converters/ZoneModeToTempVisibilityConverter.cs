/*
 * Tells whether a zone's temperature control is shown, from its DirectZoneSetting. It is shown for
 * the comfort and eco overrides, and, while the zone follows its schedule, for the
 * UserAwayScheduleActiveWindow and DayAndNightScheduleActiveWindow periods. It is hidden for the
 * away overrides, the SwitchedOffBySchedule period and anything not listed. For any setting, this
 * converter and ZoneModeToOffAwayVisibilityConverter never both return true, so the away/off panel
 * and the temperature control are not shown together.
 */
using System;
using System.Globalization;
using QuaraRia.Helpers;
using QuaraRia.Model;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// Zone mode to temperature visibility converter
    /// </summary>
    public class ZoneModeToTempVisibilityConverter : IValueConverter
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
            // Null gives false; a value of another type throws on this cast.
            var zoneSetting = (DirectZoneSetting) value;

            // Starting from false means that a schedule period missing from the inner switch,
            // including OfficeUseScheduleActiveWindow, hides the control.
            bool isTempVisible = false;
            if(zoneSetting != null)
            {
                switch(zoneSetting.CurrentMode)
                {
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.Schedule:
                        // Example: a zone on Schedule whose current period is
                        // DayAndNightScheduleActiveWindow shows the control, while the same zone
                        // with no current period hides it, because the null mode matches no case.
                        switch(zoneSetting.DirectSchedule?.CurrentPeriod?.Mode)
                        {
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.SwitchedOffBySchedule:
                                isTempVisible = false;
                                break;
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.UserAwayScheduleActiveWindow:
                                isTempVisible = true;
                                break;
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.DayAndNightScheduleActiveWindow:
                                isTempVisible = true;
                                break;
                        }
                        break;
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayUserTimed:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayUserIndefinite:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayLocational:
                        isTempVisible = false;
                        break;
                    // Both the comfort and eco override groups show the control, whichever of the
                    // timed, indefinite or locational variants is set.
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.ComfortUserTimed:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.ComfortUserIndefinite:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.ComfortLocational:
                        isTempVisible = true;
                        break;
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.EcoUserTimed:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.EcoUserIndefinite:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.EcoLocational:
                        isTempVisible = true;
                        break;
                }
            }

            return isTempVisible;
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

/*
 * Builds the spoken mode name that a screen reader announces for a zone, from its
 * DirectZoneSetting. The grouping mirrors ZoneModeToSubtitleConverter. While the zone follows its
 * schedule, SwitchedOffBySchedule is read as away, UserAwayScheduleActiveWindow as eco and
 * DayAndNightScheduleActiveWindow as comfort. Manual overrides map by their away, comfort or eco
 * group. Unlisted modes, a missing schedule period and a null setting produce an empty string.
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
    /// Zone mode to voice converter
    /// </summary>
    public class ZoneModeToVoiceConverter : IValueConverter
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
            // Null is accepted and announces nothing; any type other than DirectZoneSetting throws
            // on this cast.
            var zoneSetting = (DirectZoneSetting) value;

            string mode = string.Empty;
            if(zoneSetting != null)
            {
                switch(zoneSetting.CurrentMode)
                {
                    case (short) OverrideModeEnumHelper.ZoneOverrideMode.Schedule:
                        // A null schedule or current period leaves the mode empty, so a zone on
                        // schedule without period data gives no announcement.
                        switch(zoneSetting.DirectSchedule?.CurrentPeriod?.Mode)
                        {
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.SwitchedOffBySchedule:
                                mode = ScreenReaderLanguageResources.AwayMode;
                                break;
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.UserAwayScheduleActiveWindow:
                                mode = ScreenReaderLanguageResources.EcoMode;
                                break;
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.DayAndNightScheduleActiveWindow:
                                mode = ScreenReaderLanguageResources.ConfortMode;
                                break;
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.OfficeUseScheduleActiveWindow:
                                // This period takes its text from LanguageResources rather than
                                // ScreenReaderLanguageResources, so the screen reader speaks the
                                // same words as the visual subtitle.
                                mode = LanguageResources.ProductsAreSwitchedOff;
                                break;
                        }
                        break;
                    // Timed, indefinite and locational away all announce the same away mode, so
                    // the spoken text does not distinguish them.
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayUserTimed:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayUserIndefinite:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayLocational:
                        mode = ScreenReaderLanguageResources.AwayMode;
                        break;
                    // The comfort group and the DayAndNight schedule period share the ConfortMode
                    // resource, so changing that text changes both announcements.
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.ComfortUserTimed:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.ComfortUserIndefinite:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.ComfortLocational:
                        mode = ScreenReaderLanguageResources.ConfortMode;
                        break;
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.EcoUserTimed:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.EcoUserIndefinite:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.EcoLocational:
                        mode = ScreenReaderLanguageResources.EcoMode;
                        break;
                }
            }

            return mode;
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

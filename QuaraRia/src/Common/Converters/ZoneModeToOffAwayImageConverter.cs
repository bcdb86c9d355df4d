/*
 * Chooses the background image for a zone that is away or switched off, from its
 * DirectZoneSetting. Manual away modes and a schedule period of SwitchedOffBySchedule give
 * gr_holiday. A schedule period of OfficeUseScheduleActiveWindow gives gr_away, and every other
 * case gives an empty string. ZoneModeToOffAwayVisibilityConverter returns true for exactly these
 * cases, so the two need to change together.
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
    /// Zone mode to off/away image converter
    /// </summary>
    public class ZoneModeToOffAwayImageConverter : IValueConverter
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
            // A null value is allowed and gives an empty image; any other type than
            // DirectZoneSetting throws on this cast.
            var zoneSetting = (DirectZoneSetting) value;

            string imageSource = string.Empty;

            if(zoneSetting != null)
            {
                switch(zoneSetting.CurrentMode)
                {
                    case (short) OverrideModeEnumHelper.ZoneOverrideMode.Schedule:
                        // When the schedule or its current period is missing, the null-conditional
                        // chain yields null, which matches no case and leaves the image empty.
                        switch(zoneSetting.DirectSchedule?.CurrentPeriod?.Mode)
                        {
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.SwitchedOffBySchedule:
                                imageSource = "gr_holiday";
                                break;
                            case (int) OverrideModeEnumHelper.ScheduledPeriodMode.OfficeUseScheduleActiveWindow:
                                imageSource = "gr_away";
                                break;
                        }
                        break;
                    // All three away variants (timed, indefinite and locational) share one image.
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayUserTimed:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayUserIndefinite:
                    case (int) OverrideModeEnumHelper.ZoneOverrideMode.AwayLocational:
                        imageSource = "gr_holiday";
                        break;
                }
            }

            return imageSource;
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

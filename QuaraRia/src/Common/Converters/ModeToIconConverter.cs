/*
 * Chooses a small icon name for a zone's current mode. Schedule mode is resolved through the
 * schedule's current period, and each override family collapses onto a single icon. Any case
 * without a match, including a null setting, yields an empty string.
 */
using System;
using System.Globalization;
using QuaraRia.Model;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class ModeToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value passes the cast and is handled below, while a value of another type
            // throws InvalidCastException.
            DirectZoneSetting viewModel = (DirectZoneSetting)value;

            if (viewModel == null)
            {
                return string.Empty;
            }

            switch (viewModel.CurrentMode)
            {
                // Schedule
                case (short)ZoneMode.Schedule:
                    {
                        // A missing schedule or a missing current period leaves the empty name, so
                        // no icon name is produced.
                        DirectSchedulePeriod directSchedulePeriod = viewModel.DirectSchedule?.CurrentPeriod;
                        string schedule = string.Empty;

                        if (directSchedulePeriod != null)
                        {
                            // A period mode outside the four listed keeps the empty name.
                            switch (directSchedulePeriod.Mode)
                            {
                                case (short)ScheduleMode.Away:
                                    schedule = "ic_small_away";
                                    break;
                                case (short)ScheduleMode.Eco:
                                    schedule = "ic_small_eco";
                                    break;
                                case (short)ScheduleMode.Comfort:
                                    schedule = "ic_small_comfort";
                                    break;
                                case (short)ScheduleMode.Off:
                                    schedule = "ic_small_off";
                                    break;
                            }
                        }

                        return schedule;
                    }

                // Overrides off
                case (short)ZoneMode.OverridesOff:
                // All three off-override variants (permanent, until-date and for-duration) share
                // the away icon. They do not use the off icon that a scheduled off period gets.
                case (short)ZoneMode.OverridesOffUntilDate:
                case (short)ZoneMode.OverridesOffForDuration:

                    return "ic_small_away";

                // Manual, overrides comfort
                case (short)ZoneMode.ManualComfort:
                // Manual comfort and both timed comfort overrides show the same comfort icon.
                case (short)ZoneMode.OverridesComfortUntilDate:
                case (short)ZoneMode.OverridesComfortForDuration:

                    return "ic_small_comfort";

                // Manual, overrides eco
                case (short)ZoneMode.ManualEco:
                case (short)ZoneMode.OverridesEcoUntilDate:
                case (short)ZoneMode.OverridesEcoForDuration:

                    return "ic_small_eco";

                // Any other mode value gives no icon name.
                default:

                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

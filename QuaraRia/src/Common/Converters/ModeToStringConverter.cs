/*
 * Produces the localized display name of a zone's current mode, following the same mapping as the
 * icon converter. Schedule mode reports the current period's mode, and each override family maps
 * to one name. Values that are not a DirectZoneSetting, null included, are returned unchanged.
 */
using System;
using System.Globalization;
using QuaraRia.Model;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class ModeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type test also rejects null, which falls through to return the value itself.
            if (value is DirectZoneSetting)
            {
                DirectZoneSetting viewModel = (DirectZoneSetting)value;

                switch (viewModel.CurrentMode)
                {
                    // Schedule
                    case (short)ZoneMode.Schedule:
                        {
                            // A missing schedule or current period leaves the empty string rather
                            // than throwing.
                            DirectSchedulePeriod directSchedulePeriod = viewModel.DirectSchedule?.CurrentPeriod;
                            string schedule = string.Empty;

                            if (directSchedulePeriod != null)
                            {
                                // The off text can only come from here, from a scheduled period;
                                // the override cases below never return it.
                                switch (directSchedulePeriod.Mode)
                                {
                                    case (short)ScheduleMode.Away:
                                        schedule = QuaraRia.Resx.LanguageResources.away;
                                        break;
                                    case (short)ScheduleMode.Eco:
                                        schedule = QuaraRia.Resx.LanguageResources.eco;
                                        break;
                                    case (short)ScheduleMode.Comfort:
                                        schedule = QuaraRia.Resx.LanguageResources.comfort;
                                        break;
                                    case (short)ScheduleMode.Off:
                                        schedule = QuaraRia.Resx.LanguageResources.off;
                                        break;
                                }
                            }

                            return schedule;
                        }

                    // Overrides off
                    case (short)ZoneMode.OverridesOff:
                    // Off overrides, whether permanent, until a date or for a duration, report the
                    // away name. For example, a zone in OverridesOffForDuration reads as away.
                    case (short)ZoneMode.OverridesOffUntilDate:
                    case (short)ZoneMode.OverridesOffForDuration:

                        return QuaraRia.Resx.LanguageResources.away;

                    // Manual, overrides comfort
                    case (short)ZoneMode.ManualComfort:
                    // Manual comfort and both timed comfort overrides all read as comfort.
                    case (short)ZoneMode.OverridesComfortUntilDate:
                    case (short)ZoneMode.OverridesComfortForDuration:

                        return QuaraRia.Resx.LanguageResources.comfort;

                    // Manual, overrides eco
                    case (short)ZoneMode.ManualEco:
                    // Manual eco and both timed eco overrides all read as eco.
                    case (short)ZoneMode.OverridesEcoUntilDate:
                    case (short)ZoneMode.OverridesEcoForDuration:

                        return QuaraRia.Resx.LanguageResources.eco;

                    // An unrecognised mode gives an empty string, not the raw value.
                    default:

                        return string.Empty;
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

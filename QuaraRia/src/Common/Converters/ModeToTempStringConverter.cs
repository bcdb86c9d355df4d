/*
 * Formats the temperature that goes with a zone's current mode. It uses the eco or comfort
 * temperature from the setting, a fixed 7 for away periods and off overrides, and "--" when
 * nothing applies. Schedule mode is resolved through the current period, as in the icon and name
 * converters. The parameter decides whether "°C" is appended.
 */
using System;
using System.Globalization;
using QuaraRia.Model;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class ModeToTempStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is allowed and leads to "--", while a value of another type throws
            // InvalidCastException.
            DirectZoneSetting viewModel = (DirectZoneSetting) value;

            bool showUnits = true;

            // check parameter to see if to show units
            if (parameter != null)
            {
                // TryParse writes false on failure, so any non-null parameter whose text does not
                // parse as true (such as "no") hides the units. A null parameter keeps the default
                // true.
                bool.TryParse(parameter.ToString(), out showUnits);
            }

            // This placeholder stays whenever the setting, schedule or period is missing.
            string data = "--";

            if (viewModel != null)
            {
                switch (viewModel.CurrentMode)
                {
                    // Schedule
                    case (short)ZoneMode.Schedule:
                        {
                            DirectSchedulePeriod directSchedulePeriod = viewModel.DirectSchedule?.CurrentPeriod;

                            if (directSchedulePeriod != null)
                            {
                                switch (directSchedulePeriod.Mode)
                                {
                                    // away
                                    case (short)ScheduleMode.Away:
                                        // Away periods show a literal 7, not a value from the
                                        // setting.
                                        data = 7.ToString();
                                        break;

                                    // eco
                                    case (short)ScheduleMode.Eco:
                                        data = viewModel.EcoTemp.ToString();
                                        break;

                                    // comfort
                                    case (short)ScheduleMode.Comfort:
                                        data = viewModel.ComfortTemp.ToString();
                                        break;

                                    // Off periods and unknown period modes fall back to "--".
                                    default:
                                        data = "--";
                                        break;
                                }
                            }

                            break;
                        }

                    // Overrides off
                    case (short)ZoneMode.OverridesOff:
                    // Every off-override variant shows the same literal 7 as a scheduled away
                    // period.
                    case (short)ZoneMode.OverridesOffUntilDate:
                    case (short)ZoneMode.OverridesOffForDuration:

                        data = 7.ToString();
                        break;

                    // Manual, overrides comfort
                    case (short)ZoneMode.ManualComfort:
                    case (short)ZoneMode.OverridesComfortUntilDate:
                    case (short)ZoneMode.OverridesComfortForDuration:

                        // Comfort modes read ComfortTemp directly, whatever the schedule holds.
                        data = viewModel.ComfortTemp.ToString();
                        break;

                    // Manual, overrides eco
                    case (short)ZoneMode.ManualEco:
                    case (short)ZoneMode.OverridesEcoUntilDate:
                    case (short)ZoneMode.OverridesEcoForDuration:

                        data = viewModel.EcoTemp.ToString();
                        break;

                    default:
                        data = "--";
                        break;
                }
            }

            // add "°C" depending upon showUnits value
            if (showUnits)
            {
                // Units are added even to the placeholder, so a null setting with no parameter
                // gives "--°C".
                data = $"{data}{"°C"}";
            }

            return data;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Screen-reader help for the buttons that pick a zone's mode, where each button covers a family of
 * zone modes. The parameter names the button, and the bound value is the current zone mode. The
 * button whose family contains that mode is announced as currently active, and the others prompt a
 * double tap to activate.
 */
using System;
using System.Globalization;
using QuaraRia.Model;
using QuaraRia.Resx;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class SiteOverrideModeToHelpTextConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be null or a boxed int, unlike the short? used by the schedule-mode
            // help converters. Null matches no button.
            int? intValue = (int?)value;
            short intParam = System.Convert.ToInt16(parameter);
            string stateString = string.Empty;

            // A -1 value gives the activate prompt on every button before the parameter is
            // considered.
            if (intValue == -1)
            {
                return ScreenReaderLanguageResources.DoubleTapToActivate;
            }

            // Numbering differs from the schedule-mode converters: 1 schedule, 2 eco, 3 comfort, 4
            // off.
            switch (intParam)
            {
                // Schedule
                case 1:
                    if(intValue != null && intValue == (short)ZoneMode.Schedule)
                    {
                        return ScreenReaderLanguageResources.CurrentlyActive;
                    }

                    return ScreenReaderLanguageResources.DoubleTapToActivate;

                // Eco
                case 2:
                    // Manual eco and both timed eco overrides all count as eco, so
                    // OverridesEcoUntilDate makes button 2 active.
                    if (intValue != null && (intValue == (short)ZoneMode.ManualEco || intValue == (short)ZoneMode.OverridesEcoForDuration || intValue == (short)ZoneMode.OverridesEcoUntilDate))
                    {
                        return ScreenReaderLanguageResources.CurrentlyActive;
                    }

                    return ScreenReaderLanguageResources.DoubleTapToActivate;

                // Comfort
                case 3:
                    if (intValue != null && (intValue == (short)ZoneMode.ManualComfort || intValue == (short)ZoneMode.OverridesComfortForDuration || intValue == (short)ZoneMode.OverridesComfortUntilDate))
                    {
                        return ScreenReaderLanguageResources.CurrentlyActive;
                    }

                    return ScreenReaderLanguageResources.DoubleTapToActivate;

                // Off
                case 4:
                    // Only the three off-override modes make the off button active.
                    if (intValue != null && (intValue == (short)ZoneMode.OverridesOff || intValue == (short)ZoneMode.OverridesOffForDuration || intValue == (short)ZoneMode.OverridesOffUntilDate))
                    {
                        return ScreenReaderLanguageResources.CurrentlyActive;
                    }

                    return ScreenReaderLanguageResources.DoubleTapToActivate;
            }


            // A parameter outside 1 to 4 gives an empty string.
            return stateString;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

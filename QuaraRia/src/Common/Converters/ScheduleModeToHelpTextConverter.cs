/*
 * Screen-reader help for a schedule-mode button whose bound value is the active mode. The matching
 * button is announced as currently active, and the rest prompt a double tap to activate. It
 * follows the same numbering and flow as the selection converter but with activation wording.
 */
using System;
using System.Globalization;
using QuaraRia.Model;
using QuaraRia.Resx;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class ScheduleModeToHelpTextConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be null or a boxed short; null matches no button.
            short? intValue = (short?)value;
            short intParam = System.Convert.ToInt16(parameter);

            string stateString = string.Empty;

            // A -1 value makes every button prompt for activation before the parameter is read.
            if (intValue == -1)
            {
                return ScreenReaderLanguageResources.DoubleTapToActivate;
            }

            // Parameter 1 is eco, 2 comfort, 3 away and 4 off. For example, parameter "2" with
            // Comfort bound returns the currently-active text.
            switch (intParam)
            {
                // Eco
                case 1:
                    if (intValue != null && intValue == (short)ScheduleMode.Eco)
                    {
                        return ScreenReaderLanguageResources.CurrentlyActive;
                    }

                    return ScreenReaderLanguageResources.DoubleTapToActivate;

                // Comfort
                case 2:
                    if (intValue != null && intValue == (short)ScheduleMode.Comfort)
                    {
                        return ScreenReaderLanguageResources.CurrentlyActive;
                    }

                    return ScreenReaderLanguageResources.DoubleTapToActivate;

                // Away
                case 3:
                    if (intValue != null && intValue == (short)ScheduleMode.Away)
                    {
                        return ScreenReaderLanguageResources.CurrentlyActive;
                    }

                    return ScreenReaderLanguageResources.DoubleTapToActivate;

                // Off
                case 4:
                    if (intValue != null && intValue == (short)ScheduleMode.Off)
                    {
                        return ScreenReaderLanguageResources.CurrentlyActive;
                    }

                    return ScreenReaderLanguageResources.DoubleTapToActivate;
            }
            // Reached only when the parameter is outside 1 to 4, with null counting as 0.
            return stateString;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Builds screen-reader help for one button in a schedule-mode picker. The parameter says which
 * mode the button stands for, and the bound value is the currently selected mode. The matching
 * button announces that it is the current selection, and the others invite a double tap to select.
 */
using System;
using System.Globalization;
using QuaraRia.Model;
using QuaraRia.Resx;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class ScheduleModeSelectionToHelpTextConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing to short? accepts null or a boxed short; a boxed int throws
            // InvalidCastException.
            short? intValue = (short?)value;
            short intParam = System.Convert.ToInt16(parameter);
            string stateString = string.Empty;

            // This is checked before the parameter, so -1 gives the activate prompt on every
            // button. Null does not equal -1 and continues.
            if (intValue == -1)
            {
                return ScreenReaderLanguageResources.DoubleTapToActivate;
            }

            // Button numbers 1 to 4 are eco, comfort, away and off. They are compared against
            // ScheduleMode members rather than assumed to equal them.
            switch (intParam)
            {
                // Eco
                case 1:
                    if (intValue != null && intValue == (short)ScheduleMode.Eco)
                    {
                        return ScreenReaderLanguageResources.CurrentSelection;
                    }

                    return ScreenReaderLanguageResources.DoubleTapToSelect;

                // Comfort
                case 2:
                    if (intValue != null && intValue == (short)ScheduleMode.Comfort)
                    {
                        return ScreenReaderLanguageResources.CurrentSelection;
                    }

                    return ScreenReaderLanguageResources.DoubleTapToSelect;

                // Away
                case 3:
                    if(intValue != null && intValue == (short)ScheduleMode.Away)
                    {
                        return ScreenReaderLanguageResources.CurrentSelection;
                    }

                    return ScreenReaderLanguageResources.DoubleTapToSelect;

                // Off
                case 4:
                    if (intValue != null && intValue == (short)ScheduleMode.Off)
                    {
                        return ScreenReaderLanguageResources.CurrentSelection;
                    }

                    return ScreenReaderLanguageResources.DoubleTapToSelect;
            }

            // A parameter outside 1 to 4 gives an empty string, including a null parameter, which
            // converts to 0.
            return stateString;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Dims a schedule-mode button unless it stands for the bound mode. The parameter names the button,
 * and the result is 1 on a match and 0.4 otherwise.
 */
using System;
using System.Globalization;
using QuaraRia.Model;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class ScheduleModeToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unlike the help-text converters this is not nullable: the value must be a boxed
            // short, and null throws.
            short intValue = (short)value;
            short intParam = System.Convert.ToInt16(parameter);
            double opacity = 0.4;

            // Numbering is 1 eco, 2 comfort, 3 away and 4 off. For example, parameter "3" with
            // Away bound gives 1, and with Eco bound gives 0.4.
            switch (intParam)
            {
                case 1:
                    // Eco

                    if (intValue == (short)ScheduleMode.Eco)
                    {
                        opacity = 1;
                    }

                    break;

                case 2:
                    // Comfort

                    if (intValue == (short)ScheduleMode.Comfort)
                    {
                        opacity = 1;
                    }

                    break;

                case 3:
                    // Away

                    if (intValue == (short)ScheduleMode.Away)
                    {
                        opacity = 1;
                    }

                    break;

                case 4:
                    // Off

                    if (intValue == (short)ScheduleMode.Off)
                    {
                        opacity = 1;
                    }

                    break;
            }

            // A parameter outside 1 to 4 keeps the dimmed 0.4.
            return opacity;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Turns a schedule mode number into its localized name and, when a parameter is given, appends the
 * parameter after a space.
 */
using System;
using System.Globalization;
using QuaraRia.Model;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class ScheduleModeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Accepts any value Convert.ToInt32 can handle; null converts to 0.
            int intValue = System.Convert.ToInt32(value);
            string stringParameter = string.Empty;

            // Modes outside the four listed leave the name empty.
            switch (intValue)
            {
                case (int)ScheduleMode.Away:
                    {
                        stringParameter = QuaraRia.Resx.LanguageResources.away;
                        break;
                    }

                case (int)ScheduleMode.Eco:
                    {
                        stringParameter = QuaraRia.Resx.LanguageResources.eco;
                        break;
                    }

                case (int)ScheduleMode.Comfort:
                    {
                        stringParameter = QuaraRia.Resx.LanguageResources.comfort;
                        break;
                    }

                case (int)ScheduleMode.Off:
                    {
                        stringParameter = QuaraRia.Resx.LanguageResources.off;
                        break;
                    }
            }

            // The parameter must be a string or the cast throws. For example, Eco with parameter
            // "mode" gives the eco text followed by " mode", and an unmatched mode gives the
            // parameter with a leading space.
            if (parameter != null)
            {
                stringParameter = $"{stringParameter} {(string)parameter}";
            }

            return stringParameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

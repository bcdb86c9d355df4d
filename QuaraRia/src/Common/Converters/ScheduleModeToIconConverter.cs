/*
 * Maps a schedule mode number to its small icon name, returning an empty string for values outside
 * the four schedule modes.
 */
using System;
using System.Globalization;
using QuaraRia.Model;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    public class ScheduleModeToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt32 accepts a boxed short, a boxed int or a numeric string, so short
            // mode fields bind directly. Null becomes 0, and a non-numeric string throws
            // FormatException.
            int intValue = System.Convert.ToInt32(value);
            string parameterIntValue = string.Empty;

            switch (intValue)
            {
                case (int)ScheduleMode.Away:
                    {
                        parameterIntValue = "ic_small_away";
                        break;
                    }

                case (int)ScheduleMode.Eco:
                    {
                        parameterIntValue = "ic_small_eco";
                        break;
                    }

                case (int)ScheduleMode.Comfort:
                    {
                        parameterIntValue = "ic_small_comfort";
                        break;
                    }

                case (int)ScheduleMode.Off:
                    {
                        parameterIntValue = "ic_small_off";
                        break;
                    }
            }

            // Stays empty when no case matched. The names are the same ones the zone-mode icon
            // converter returns.
            return parameterIntValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

using System;
using System.Globalization;
using QuaraRia.Resx;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// How long ago something happened (a UTC time), as the screen reader says it: "5 Minutes Ago", "1 Hour Ago" ...
    /// </summary>
    public class DateTimeToTimeAgoReaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime utc))
            {
                return string.Empty;
            }
            var age = DateTime.Now - utc.ToLocalTime();
            if (age.TotalMinutes < 1)
            {
                return LanguageResources.JustNow;
            }
            if (age.TotalHours < 1)
            {
                return Ago((int)age.TotalMinutes, ScreenReaderLanguageResources.Minutes, ScreenReaderLanguageResources.Minutes);
            }
            if (age.TotalDays < 1)
            {
                return Ago((int)age.TotalHours, ScreenReaderLanguageResources.Hour, ScreenReaderLanguageResources.Hours);
            }
            if (age.TotalDays < 7)
            {
                return (int)age.TotalDays == 1 ? LanguageResources.Yesterday : Ago((int)age.TotalDays, ScreenReaderLanguageResources.Days, ScreenReaderLanguageResources.Days);
            }
            if (age.TotalDays < 30)
            {
                return Ago((int)age.TotalDays / 7, ScreenReaderLanguageResources.Week, ScreenReaderLanguageResources.Weeks);
            }
            if (age.TotalDays < 365)
            {
                return Ago((int)age.TotalDays / 30, ScreenReaderLanguageResources.Month, ScreenReaderLanguageResources.Months);
            }
            return Ago((int)age.TotalDays / 365, ScreenReaderLanguageResources.Year, ScreenReaderLanguageResources.Years);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private static string Ago(int count, string one, string many) => $"{count} {(count == 1 ? one : many).Trim()} {ScreenReaderLanguageResources.Ago}";
    }
}

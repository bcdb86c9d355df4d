using System;
using System.Globalization;
using QuaraRia.Resx;
using Xamarin.Forms;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// When something happened (a UTC time), as a notification list shows it: just now, minutes ago, the time
    /// today, yesterday, or the date.
    /// </summary>
    public class DateTimeToTimeAgoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything other than a DateTime, including null, gives empty text.
            if (!(value is DateTime utc))
            {
                return string.Empty;
            }
            // ToLocalTime treats a time of unspecified kind as UTC.
            var time = utc.ToLocalTime();
            // A time in the future gives a negative age, which counts as under a minute and so
            // "just now".
            var age = DateTime.Now - time;
            return age.TotalMinutes < 1 ? LanguageResources.JustNow : Text(time, age, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>The text of a (local) time at least a minute old.</summary>
        protected virtual string Text(DateTime time, TimeSpan age, CultureInfo culture)
        {
            if (age.TotalHours < 1)
            {
                // Minutes are truncated, so 59.9 minutes shows 59.
                return $"{(int)age.TotalMinutes} {LanguageResources.Mins}";
            }
            if (time.Date == DateTime.Today)
            {
                return time.ToString("t", culture);
            }
            // An hour or more old but today shows the clock time; the day before shows Yesterday.
            return time.Date == DateTime.Today.AddDays(-1) ? LanguageResources.Yesterday : time.ToString("d", culture);
        }
    }
}

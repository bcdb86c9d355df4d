/*
 * Speaks how long ago a past time was, for a screen reader. It overrides only the base converter's
 * text step, so the base class still returns its just-now text for anything under a minute.
 */
using System;
using System.Globalization;
using QuaraRia.Resx;

namespace QuaraRia.Common.Converters
{
    /// <summary>
    /// How long ago something happened (a UTC time), as the screen reader says it: "5 minutes ago", "1 hour ago" ...
    /// </summary>
    public class DateTimeToTimeAgoReaderConverter : DateTimeToTimeAgoConverter
    {
        protected override string Text(DateTime time, TimeSpan age, CultureInfo culture)
        {
            if (age.TotalHours < 1)
            {
                return Ago((int)age.TotalMinutes, ScreenReaderLanguageResources.Minutes, ScreenReaderLanguageResources.Minutes);
            }
            // Bands use elapsed time, not calendar dates: 30 hours gives TotalDays 1.25, which
            // misses this branch and falls to the next.
            if (age.TotalDays < 1)
            {
                return Ago((int)age.TotalHours, ScreenReaderLanguageResources.Hour, ScreenReaderLanguageResources.Hours);
            }
            if (age.TotalDays < 7)
            {
                // Whole days are truncated: 47 hours is (int)1.96 = 1 and reads as Yesterday,
                // while 50 hours reads as 2 days.
                return (int)age.TotalDays == 1 ? LanguageResources.Yesterday : Ago((int)age.TotalDays, ScreenReaderLanguageResources.Days, ScreenReaderLanguageResources.Days);
            }
            if (age.TotalDays < 30)
            {
                // Weeks truncate too: 20 days gives 20 / 7 = 2.
                return Ago((int)age.TotalDays / 7, ScreenReaderLanguageResources.Week, ScreenReaderLanguageResources.Weeks);
            }
            if (age.TotalDays < 365)
            {
                // A month counts as 30 days: 200 days gives 6.
                return Ago((int)age.TotalDays / 30, ScreenReaderLanguageResources.Month, ScreenReaderLanguageResources.Months);
            }
            // A year counts as 365 days: 800 days gives 2.
            return Ago((int)age.TotalDays / 365, ScreenReaderLanguageResources.Year, ScreenReaderLanguageResources.Years);
        }

        /// <summary>
        /// The singular text is used only when count is exactly 1. Trim keeps a single space around
        /// the unit.
        /// </summary>
        private static string Ago(int count, string one, string many) => $"{count} {(count == 1 ? one : many).Trim()} {ScreenReaderLanguageResources.Ago}";
    }
}

using System;
using TimeZoneConverter;

namespace QuaraRia.Common.Utils
{
    /// <summary>
    /// Times at a site.
    /// </summary>
    public static class DateTimeHelper
    {
        /// <summary>The time in the site's (or hub's) time zone, given by its Windows id; the time itself when the zone is unknown.</summary>
        public static DateTime GetDateTimeForHubOrSiteTimeZone(DateTime dateTime, string windowsTimeZoneId)
        {
            try
            {
                // TZConvert accepts Windows or IANA ids. A dateTime of Unspecified kind is treated
                // as local time.
                return TimeZoneInfo.ConvertTime(dateTime, TZConvert.GetTimeZoneInfo(windowsTimeZoneId));
            }
            catch
            {
                // Null or unknown ids throw, and the input comes back unchanged.
                return dateTime;
            }
        }
    }
}

/*
 * Weekly schedule made of DirectSchedulePeriod entries, each with a day and a start time in
 * minutes from midnight. For default schedules, the name, description and site name are replaced
 * by localized texts. CurrentPeriod and NextPeriod read the site's local time through
 * App.GetDateTimeForSiteTimeZone to find the running period and the one after it. Both lookups
 * number the days Monday 0 to Sunday 6.
 */
using QuaraRia.Common.Utils;
using QuaraRia.Resx;
using MobileControls.Common.Utils;
using MobileControls.Common.Validation;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using TimeZoneConverter;

namespace QuaraRia.Model
{
    public class DirectSchedule : ValidatableBase
    {
        private bool _isSelected;
        private string _scheduleDescription;
        private string _scheduleName;
        private string _siteName;

        public DirectSchedule()
        {
            DirectSchedulePeriods = new List<DirectSchedulePeriod>();
        }

        public Guid Id { get; set; }
        public Guid? SiteId { get; set; }

        public string SiteName
        {
            get
            {
                // Only a default schedule with no site gets the shared default-schedules label;
                // every other case returns the stored name.
                if (!SiteId.HasValue && IsDefault)
                {
                    return LanguageResources.DefaultSchedules;
                }
                else
                {
                    return _siteName;
                }
            }
            set { SetProperty(ref _siteName, value); }
        }

        [Required]
        public string ScheduleName
        {
            get
            {
                // A default schedule whose Id matches none of the three cases falls through to the
                // stored name.
                if (IsDefault)
                {
                    switch (Id.ToString().ToUpper())
                    {
                        case "2C280CEA-AF96-4C0B-9974-5D13B3EC5138": return LanguageResources.Default24;
                        case "D29C9A5C-2DE5-42BB-B977-AD8418D6317B": return LanguageResources.Default24Away;
                        case "95799C85-8AC6-4053-9C86-6C778AF333D3": return LanguageResources.Default24Off;
                    }
                }
                else
                {
                    // For a read-only name containing "{{", the text before the first '{' is kept
                    // and the localized schedule word is appended after a space, so
                    // "Europe/Paris{{x}}" becomes "Europe/Paris" plus that word.
                    if (IsReadOnly && _scheduleName.Contains("{{"))
                    {
                        try
                        {
                            var timezone = _scheduleName.Split(new char[] { '{', '{' })[0];
                            return timezone + " " + LanguageResources.Schedule;
                        }
                        catch
                        {
                        }
                    }
                }

                return _scheduleName;
            }
            set { SetProperty(ref _scheduleName, value); }
        }

        [Required]
        public string ScheduleDescription
        {
            get
            {
                if (IsDefault)
                {
                    switch (Id.ToString().ToUpper())
                    {
                        case "2C280CEA-AF96-4C0B-9974-5D13B3EC5138": return LanguageResources.DefaultComfortSchedule;
                        case "D29C9A5C-2DE5-42BB-B977-AD8418D6317B": return LanguageResources.DefaultAwaySchedule;
                        case "95799C85-8AC6-4053-9C86-6C778AF333D3": return LanguageResources.DefaultOffSchedule;
                    }
                }

                return _scheduleDescription;
            }
            set
            {
                SetProperty(ref _scheduleDescription, value);
            }
        }

        public bool IsDefault { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsLocked
        {
            get
            {
                return IsDefault || IsReadOnly;
            }
        }
        public List<DirectSchedulePeriod> DirectSchedulePeriods { get; set; }

        public DirectSchedulePeriod CurrentPeriod
        {
            get
            {
                var dateTimeAtSite = App.GetDateTimeForSiteTimeZone(DateTime.UtcNow);
                var minsFromMidnight = dateTimeAtSite.TimeOfDay.TotalMinutes;
                // DayOfWeek counts Sunday as 0, so adding 6 modulo 7 turns Monday into 0 and
                // Sunday into 6.
                var dayOfWeek = ((int)dateTimeAtSite.DayOfWeek + 6) % 7;
                // Picks today's period with the latest start at or before now. Before the day's
                // first period this gives null, because the previous day is not searched. Example:
                // with starts 360 and 1080 at 10:00 (600 minutes), the 360 period is chosen.
                var directSchedulePeriod = DirectSchedulePeriods.Where(x => x.DayOfWeek == dayOfWeek).OrderByDescending(x => x.StartTime).FirstOrDefault(x => x.StartTime <= minsFromMidnight);
                return directSchedulePeriod?.Clone();
            }
        }

        public DirectSchedulePeriod NextPeriod
        {
            get
            {
                var dateTimeAtSite = App.GetDateTimeForSiteTimeZone(DateTime.UtcNow);
                var minsFromMidnight = dateTimeAtSite.TimeOfDay.TotalMinutes;
                var dayOfWeek = ((int)dateTimeAtSite.DayOfWeek + 6) % 7;

                // This is today's last period by start time, whether or not it has started yet.
                var current = DirectSchedulePeriods.Where(x => x.DayOfWeek == dayOfWeek).OrderByDescending(x => x.StartTime).FirstOrDefault();
                DirectSchedulePeriod directSchedulePeriod = null;
                // When today has no periods, or its last period is already running, the next
                // period is tomorrow's earliest; for example, starts 360 and 1080 at 20:00 (1200)
                // take this route.
                if (current == null || current.StartTime == CurrentPeriod?.StartTime)
                {
                    // Sunday (6) wraps to Monday (0). If the following day has no periods, the
                    // result is null.
                    if (dayOfWeek != 6)
                        directSchedulePeriod = DirectSchedulePeriods.Where(x => x.DayOfWeek == dayOfWeek + 1).OrderBy(x => x.StartTime).FirstOrDefault();
                    else
                        directSchedulePeriod = DirectSchedulePeriods.Where(x => x.DayOfWeek == 0).OrderBy(x => x.StartTime).FirstOrDefault();
                }
                else
                {
                    // Otherwise the result is today's earliest period that starts after now: at
                    // 600 with starts 360 and 1080, this is 1080.
                    directSchedulePeriod = DirectSchedulePeriods.Where(x => x.DayOfWeek == dayOfWeek).OrderBy(x => x.StartTime).FirstOrDefault(x => x.StartTime > minsFromMidnight);
                }

                return directSchedulePeriod?.Clone();
            }
        }
        public bool IsSelected { get { return _isSelected; } set { SetProperty(ref _isSelected, value); } }
    }
}

/*
 * Holds a zone's temperatures, mode, lock state and schedule, and turns them into the text shown
 * for when the current state ends. NextPeriodString chooses a format from CurrentMode, using
 * either the schedule's current and next periods or the override end time. GetNextPeriodString
 * formats the next period's start either as a time alone or as a full date. Times are converted to
 * the site's time zone through App.GetDateTimeForSiteTimeZone.
 */
using MobileControls.Common.Validation;
using Newtonsoft.Json;
using System;

namespace QuaraRia.Model
{
    public class DirectZoneSetting : ValidatableBase
    {
        public Guid Id { get; set; }
        public short ComfortTemp { get; set; }
        public short EcoTemp { get; set; }
        public short CurrentMode { get; set; }
        public DateTime? OverrideDateTo { get; set; }
        public Guid ScheduleId { get; set; }
        public short LockStatus { get; set; }

        public DirectSchedule DirectSchedule { get; set; }

        /// <summary>
        /// Only the LockStatus value 1 counts as locked; any other value reads as unlocked.
        /// </summary>
        public bool IsApplianceChildLocked { get => LockStatus == 1; }



        public string NextPeriodString
        {
            get
            {
                string nextPeriod = string.Empty;

                if (DirectSchedule != null)
                {
                    var dateTimeNow = App.GetDateTimeForSiteTimeZone(DateTime.UtcNow);
                    var currentPeriod = DirectSchedule?.CurrentPeriod;
                    var nextSchedulePeriod = DirectSchedule?.NextPeriod;

					// A CurrentMode value not listed here leaves the text empty, as does a null
					// DirectSchedule.
					switch (CurrentMode)
					{
						case 0:
							nextPeriod = $"{GetNextPeriodString(dateTimeNow, currentPeriod, nextSchedulePeriod)}";
							break;
						case 1:
						case 4:
						case 7:
                            // These modes always show only the start time of the next period, even
                            // when that period falls on another day.
                            nextPeriod = $"{GetNextPeriodString(dateTimeNow, currentPeriod, nextSchedulePeriod, true)}";
							break;
						case 3:
						case 6:
						case 9:
							// A null OverrideDateTo leaves the text empty.
							if (OverrideDateTo != null && OverrideDateTo.HasValue)
							{
								DateTime overrideTimeSiteTimeZone = App.GetDateTimeForSiteTimeZone(OverrideDateTo.Value);
								// The override time, converted to site time, is compared with
								// DateTime.Today. On the same day only the time is shown, for
								// example "14:30"; on any other day the text has the form
								// "dd-MMM-yyyy HH:mm".
								if(overrideTimeSiteTimeZone.Date == DateTime.Today.Date)
								{
									nextPeriod = $"{overrideTimeSiteTimeZone.ToString("HH:mm")}";
								} else
								{
									nextPeriod = $"{overrideTimeSiteTimeZone.ToString("dd-MMM-yyyy HH:mm")}";
                                }
							}
							break;
						case 2:
						case 5:
						case 8:
							// These modes show a localized word from the resources instead of a
							// time.
							nextPeriod = Resx.LanguageResources.Continuous;
							break;
					}
                }

                return nextPeriod;
            }
        }


		public string NextSchedulePeriodTimeString
		{
			get
			{
				string nextPeriod = string.Empty;

				if (DirectSchedule != null)
				{
					var dateTimeNow = App.GetDateTimeForSiteTimeZone(DateTime.UtcNow);
					var currentPeriod = DirectSchedule?.CurrentPeriod;
					var nextSchedulePeriod = DirectSchedule?.NextPeriod;

					switch (CurrentMode)
					{
						case 0:
                            // Only mode 0 yields text here, and it is always the time alone.
                            nextPeriod = $"{GetNextPeriodString(dateTimeNow, currentPeriod, nextSchedulePeriod, true)}";
							break;
					}
				}

				return nextPeriod;
			}
		}


		private string GetNextPeriodString(DateTime dateTimeNow, DirectSchedulePeriod currentPeriod, DirectSchedulePeriod nextPeriod, bool timeOnly = false)
        {
            string nPeriod = string.Empty;

            // If either period is missing, the result stays empty.
            if(nextPeriod != null && currentPeriod != null)
            {
				// The non-short-circuit | evaluates both sides, so either periods on the same day
				// or timeOnly selects the time-only format. For example, a StartTime of 450
				// minutes gives "07:30".
				if (currentPeriod.DayOfWeek == nextPeriod.DayOfWeek | timeOnly)
				{
					TimeSpan nextPeriodTime = TimeSpan.FromMinutes(nextPeriod.StartTime);
					nPeriod = $"{$"{nextPeriodTime.Hours.ToString("00")}:{nextPeriodTime.Minutes.ToString("00")}"}";
				}
				else
				{
					// A next period on a different day is placed on the day after dateTimeNow. For
					// example, a StartTime of 360 gives tomorrow's date with "06:00".
					DateTime nextPeriodDateTime = dateTimeNow.Date.AddDays(1) + TimeSpan.FromMinutes(nextPeriod.StartTime);
					nPeriod = $"{nextPeriodDateTime.ToString("dd-MMM-yyyy HH:mm")}";
				}
            }

            return nPeriod;
        }

    }
}

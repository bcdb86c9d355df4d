/*
 * One schedule entry: a day, a start time in minutes from midnight and a mode. It also holds a
 * derived HH:mm text and two time-until texts that are set from outside.
 */
using MobileControls.Common.Validation;
using System;
using System.ComponentModel.DataAnnotations;

namespace QuaraRia.Model
{
    public class DirectSchedulePeriod : ValidatableBase
    {
        private string _formattedTimeUntilForVoice;
        private string _formattedTimeUntilNextPeriod;
        private short _mode;
        private short _startTime;

        public Guid ScheduleId { get; set; }
        /// <summary>
        /// DirectSchedule reads this as Monday 0 through Sunday 6.
        /// </summary>
        public short DayOfWeek { get; set; }

        [Required]
        public short StartTime
        {
            get
            {
                return _startTime;
            }
            // FormattedStartTime has no setter, so its change is announced here after StartTime is
            // stored.
            set
            {
                SetProperty(ref _startTime, value);
                RaisePropertyChanged("FormattedStartTime");
            }
        }

        [Required]
        public short Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                SetProperty(ref _mode, value);
            }
        }
        public string FormattedStartTime
        {
            get
            {
                // Hours and Minutes are the time-of-day parts, so 450 gives "07:30". A value of
                // 1440 gives "00:00", because the whole day goes into Days.
                var startTimeAsDate = TimeSpan.FromMinutes(StartTime);
                var formattedStartTime = $"{startTimeAsDate.Hours.ToString("00")}:{startTimeAsDate.Minutes.ToString("00")}";
                return formattedStartTime;
            }
        }

        public string FormattedTimeUntilForVoice
        {
            get
            {
                return _formattedTimeUntilForVoice;
            }
            set
            {
                SetProperty(ref _formattedTimeUntilForVoice, value);
            }
        }

        [Required]
        public string FormattedTimeUntilNextPeriod
        {
            get
            {
                return _formattedTimeUntilNextPeriod;
            }
            set
            {
                SetProperty(ref _formattedTimeUntilNextPeriod, value);
            }
        }

        public bool AllowDelete { get; set; }
    }
}

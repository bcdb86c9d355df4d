/*
 * Holds the values a schedule-period popup returns: a time in minutes, a day, a mode, the period
 * being edited and the popup's own mode, all as plain auto-properties.
 */
using MobileControls.Common.Validation;
using Common = QuaraRia.Common;

namespace QuaraRia.Model
{
    public class AddEditSchedulePeriodPopupResult : ValidatableBase
    {
        #region Properties

        public short TimeSelectedInMinutes { get; set; }

        public short SelectedDay { get; set; }

        public Common.Constants.ScheduleMode SelectedMode { get; set; }

        public DirectSchedulePeriod SelectedSchedulePeriod { get; set; }

        public Common.Constants.SchedulePeriodTimePopupMode SchedulePeriodTimePopupMode { get; set; }

        #endregion Properties
    }
}

/*
 * Returns the schedule mode chosen in an edit popup together with the selected schedule period.
 */
using QuaraRia.Common.Constants;
using MobileControls.Common.Validation;

namespace QuaraRia.Model
{
    public class EditScheduleModePopupResult : ValidatableBase
    {
        public ScheduleMode Mode { get; set; }
        public DirectSchedulePeriod SelectedSchedulePeriod { get; set; }
    }
}

/*
 * Carries the periods to save for the schedule identified by ScheduleId on a site.
 */
using System;
using System.Collections.Generic;
using MobileControls.Common.Validation;
namespace QuaraRia.Model
{
    public class UpdateSchedulePeriodsRequest : ValidatableBase
    {
        public Guid SiteId { get; set; }
        public Guid ScheduleId { get; set; }
        public List<DirectSchedulePeriod> Periods { get; set; }
    }
}

/*
 * Names a site, the schedules listed in ScheduleIdsToOverwrite, and a single ScheduleId for an
 * overwrite request.
 */
using System;
using System.Collections.Generic;
using MobileControls.Common.Validation;

namespace QuaraRia.Model
{
    public class OverwriteSchedulesRequest : ValidatableBase
    {
        public Guid SiteId { get; set; }
        public List<Guid> ScheduleIdsToOverwrite { get; set; }
        public Guid ScheduleId { get; set; }
    }
}

/*
 * Carries a site, the zones listed in ZoneIds, and the NewScheduleId to assign to them.
 */
using System;
using System.Collections.Generic;
using MobileControls.Common.Validation;

namespace QuaraRia.Model
{
    public class UpdateScheduleForZonesRequest : ValidatableBase
    {
        public Guid SiteId { get; set; }
        public List<Guid> ZoneIds { get; set; }
        public Guid NewScheduleId { get; set; }
    }
}

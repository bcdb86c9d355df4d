/*
 * Moves the appliances listed by string id in ApplianceIds to the zone NewZoneId within a site.
 */
using System;
using System.Collections.Generic;
using MobileControls.Common.Validation;

namespace QuaraRia.Model
{
    public class UpdateZoneForAppliancesRequest : ValidatableBase
    {
        public Guid SiteId { get; set; }
        public List<string> ApplianceIds { get; set; }
        public Guid NewZoneId { get; set; }
    }
}

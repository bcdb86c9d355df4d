/*
 * Returns the appliance mode picked in a "now" override popup for the zone given by ZoneId.
 */
using System;
using QuaraRia.Common.Constants;
using MobileControls.Common.Validation;

namespace QuaraRia.Model
{
    public class NowOverridePopupResult : ValidatableBase
    {
        public Guid ZoneId { get; set; }
        public ApplianceMode Mode { get; set; }
    }
}

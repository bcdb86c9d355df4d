/*
 * Returns an override choice from a popup: the appliance mode, the zone, a nullable end time in
 * OverrideDateTo, and the mode the popup was opened in.
 */
using MobileControls.Common.Validation;
using System;
using QuaraRia.Common.Constants;

namespace QuaraRia.Model
{
    public class OverridePopupResult : ValidatableBase
    {
        public ApplianceMode Mode { get; set; }
        public DateTime? OverrideDateTo { get; set; }
        public Guid ZoneId { get; set; }
        public OverridePopupMode OverridePopupMode { get; set; }
    }
}

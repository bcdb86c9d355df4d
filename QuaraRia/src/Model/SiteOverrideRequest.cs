/*
 * Requests a mode override for a whole site, with Mode as a short code and a nullable end time.
 */
using System;
using QuaraRia.Common.Constants;

namespace QuaraRia.Model
{
    public class SiteOverrideRequest : MobileControls.Common.Validation.ValidatableBase
    {
        public Guid SiteId { get; set; }
        public short Mode { get; set; }
        public DateTime? OverrideDateTo { get; set; }
    }
}

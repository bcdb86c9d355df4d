using System;
using QuaraRia.Common.Constants;

namespace QuaraRia.Model
{
    /// <summary>
    /// Override for one zone; Mode is a short code and the end time is optional.
    /// </summary>
    public class ZoneOverrideRequest : MobileControls.Common.Validation.ValidatableBase
    {
        public Guid SiteId { get; set; }
        public Guid ZoneId { get; set; }
        public short Mode { get; set; }
        public DateTime? OverrideDateTo { get; set; }
    }
}

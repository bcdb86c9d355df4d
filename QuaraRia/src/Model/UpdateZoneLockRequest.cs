/*
 * Sets a zone's LockStatus; DirectZoneSetting treats the value 1 as child locked.
 */
using System;
using MobileControls.Common.Validation;

namespace QuaraRia.Model
{
    public class UpdateZoneLockRequest : ValidatableBase
    {
        public Guid SiteId { get; set; }
        public Guid ZoneId { get; set; }
        public short LockStatus { get; set; }
    }
}

/*
 * Carries a new temperature for one zone, as a short like the temperatures in DirectZoneSetting.
 */
using System;

namespace QuaraRia.Model
{
    public class UpdateZoneTempRequest : MobileControls.Common.Validation.ValidatableBase
    {
        public Guid SiteId { get; set; }
        public Guid ZoneId { get; set; }
        public short NewTemperature { get; set; }
    }
}

using System;

namespace QuaraRia.Model
{
    /// <summary>
    /// Identifies a schedule together with the site it belongs to.
    /// </summary>
    public class DirectScheduleParameter
    {
        public Guid DirectScheduleId { get; set; }
        public Guid SiteId { get; set; }
    }
}

/*
 * Identifies a zone together with its owning site by their Guids.
 */
using System;

namespace QuaraRia.Model
{
    public class DirectZoneParameter
    {
        public Guid ZoneId { get; set; }
        public Guid SiteId { get; set; }
    }
}

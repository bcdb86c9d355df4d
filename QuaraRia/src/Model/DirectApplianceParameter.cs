/*
 * Bundles an appliance id, a site id and a security code with the DirectAppliance they refer to.
 */
using System;

namespace QuaraRia.Model
{
    public class DirectApplianceParameter
    {
        public string Id { get; set; }
        public Guid SiteId { get; set; }
        public string SecurityCode { get; set; }
        public DirectAppliance DirectAppliance { get; set; }
    }
}

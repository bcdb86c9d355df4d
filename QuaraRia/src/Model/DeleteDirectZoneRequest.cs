/*
 * Identifies a zone to delete by its Guid and the Guid of its site.
 */
using MobileControls.Common.Validation;
using System;

namespace QuaraRia.Model
{
    public class DeleteDirectZoneRequest : ValidatableBase
    {
        public Guid Id { get; set; }
        public Guid SiteId { get; set; }
    }
}

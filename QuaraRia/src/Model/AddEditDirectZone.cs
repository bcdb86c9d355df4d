/*
 * Zone data for adding or editing, tied to a site through SiteId; only SiteId carries [Required].
 */
using MobileControls.Common.Validation;
using System;
using System.ComponentModel.DataAnnotations;

namespace QuaraRia.Model
{
    public class AddEditDirectZone : ValidatableBase
    {
        #region Properties

        public Guid Id { get; set; }

        [Required]
        public Guid SiteId { get; set; }

        public string ZoneName { get; set; }

        public string Icon { get; set; }

        public string IconColor { get; set; }
        /// <summary>
        /// Nullable, so it stays null when no predefined zone id is set.
        /// </summary>
        public int? PredefinedZoneId { get; set; }
        #endregion Properties
    }
}

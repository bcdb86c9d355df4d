/*
 * Site data for adding or editing: an id and a name, plus a time zone and coordinates that stay
 * null until set.
 */
using MobileControls.Common.Validation;
using System;

namespace QuaraRia.Model
{
    public class AddEditDirectSite : ValidatableBase
    {
        #region Properties

        public Guid Id { get; set; }

        public string Name { get; set; }

        public int? TimeZoneId { get; set; }

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        #endregion Properties
    }
}

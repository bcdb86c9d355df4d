/*
 * Site record whose properties mostly go through SetProperty, except NumberOfZones and
 * ConnectionState, which are plain auto-properties. Timezone, TimeZoneId and TimeZoneName are
 * stored separately, and nothing keeps them in step.
 */
using MobileControls.Common.Validation;
using System;
using System.ComponentModel.DataAnnotations;

namespace QuaraRia.Model
{
    public class DirectSite : ValidatableBase
    {
        private Guid _id;
        private bool _isDefault;
        private double? _latitude;
        private double? _longitude;
        private string _name;
        private string _primaryUserEmail;
        private string _roleName;
        private string _timezone;
        private int? _timeZoneId; 
        private string _timeZoneName;

        public Guid Id { get { return _id; } set { SetProperty(ref _id, value); } }
		public int NumberOfZones { get; set; }
        public int ConnectionState { get; set; }
        [Required]
        public string Name { get { return _name; } set { SetProperty(ref _name, value); } }
        public int? TimeZoneId { get { return _timeZoneId; } set { SetProperty(ref _timeZoneId, value); } }
        public string Timezone { get { return _timezone; } set { SetProperty(ref _timezone, value); } }
        public string TimeZoneName { get { return _timeZoneName; } set { SetProperty(ref _timeZoneName, value); } }
        public double? Latitude { get { return _latitude; } set { SetProperty(ref _latitude, value); } }
        public double? Longitude { get { return _longitude; } set { SetProperty(ref _longitude, value); } }
        public string RoleName { get { return _roleName; } set { SetProperty(ref _roleName, value); } }
        public bool IsDefault { get { return _isDefault; } set { SetProperty(ref _isDefault, value); } }
        public string PrimaryUserEmail { get { return _primaryUserEmail; } set { SetProperty(ref _primaryUserEmail, value); } }
        /// <summary>
        /// True only when the role name is exactly "Secondary", matched case-sensitively, and a
        /// primary user email is present; a role of "secondary" gives false. It reads the backing
        /// fields and raises no notification of its own, so setting RoleName or PrimaryUserEmail
        /// does not announce a change to this value.
        /// </summary>
        public bool IsPrimaryEmailDisplayed { get { return _roleName == "Secondary" && !string.IsNullOrEmpty(_primaryUserEmail); } }        
    }
}

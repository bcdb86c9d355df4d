/*
 * Appliance record with identity, zone, BLE and firmware details, plus two computed display
 * values. Only IsSelected goes through SetProperty; the other properties are plain
 * auto-properties.
 */
using QuaraRia.Common.Utils;
using MobileControls.Common.Validation;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace QuaraRia.Model
{
    public class DirectAppliance : ValidatableBase
    {
        private bool _isSelected;

        public string Id { get; set; }
        /// <summary>
        /// A Guid cannot hold null, so NullToDefaultConverter&lt;Guid&gt; is applied to this field
        /// for JSON conversion.
        /// </summary>
        [JsonConverter(typeof(NullToDefaultConverter<Guid>))]
        public Guid ZoneId { get; set; }
        [Required]
        public string FriendlyName { get; set; }
        public string SecurityCode { get; set; }
        public string BLEIdentifier { get; set; }
        public string ProductModelName { get; set; }
        public string ZoneName { get; set; }
        public bool IsConnected { get; set; }
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetProperty(ref _isSelected, value);
            }
        }
        public DateTime? InstallationDate { get; set; }
        /// <summary>
        /// Returns an empty string when InstallationDate is null. Otherwise it shifts the date with
        /// App.GetDateTimeForSiteTimeZone and joins the current culture's short date and short time
        /// with a space.
        /// </summary>
        public string InstallationDateToDisplay
        {
            get
            {
                string date = string.Empty;

                if (this.InstallationDate != null)
                {
                    var installationDateForSite = App.GetDateTimeForSiteTimeZone((DateTime)this.InstallationDate);
                    date = installationDateForSite.ToShortDateString() + " " + installationDateForSite.ToShortTimeString();
                }

                return date;
            }
        }
        public string SerialNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public string SeriesIdentifier { get; set; }
        /// <summary>
        /// False for a null or empty SeriesIdentifier, true otherwise.
        /// </summary>
        public bool HasSeriesIdentifier
        {
            get
            {
                if (string.IsNullOrEmpty(SeriesIdentifier))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }
}

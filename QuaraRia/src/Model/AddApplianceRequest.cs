/*
 * Request data for adding an appliance: identifiers, a security code, the target site and zone, a
 * display name, a model name, an ownership choice and a retry counter. Only the friendly name and
 * the ownership flag have backing fields and are set through SetProperty from ValidatableBase; the
 * rest are plain auto-properties.
 */
using MobileControls.Common.Validation;
using System;
using System.ComponentModel.DataAnnotations;

namespace QuaraRia.Model
{
    public class AddApplianceRequest : ValidatableBase
    {
        #region Fields

        /// <summary>
        /// Backing field for ApplianceFriendlyName; it starts null, which [Required] rejects along
        /// with empty or whitespace-only text.
        /// </summary>
        private string _applianceFriendlyName;
        private bool _takeOwnershipFromCurrentPrimaryUser;
        #endregion Fields

        #region Properties

        public string Id { get; set; }
        public string SecurityCode { get; set; }
        public string BLEIdentifier { get; set; }
        public Guid SiteId { get; set; }
        public Guid ZoneId { get; set; }
        [Required]
        public string ApplianceFriendlyName
        {
            get
            {
                return _applianceFriendlyName;
            }

            set
            {
                SetProperty(ref _applianceFriendlyName, value);
            }
        }

        public string ProductModelName { get; set; }

        public bool TakeOwnershipFromCurrentPrimaryUser
        {
            get
            {
                return _takeOwnershipFromCurrentPrimaryUser;
            }

            set
            {
                SetProperty(ref _takeOwnershipFromCurrentPrimaryUser, value);
            }
        }

        public int RetryCount { get; set; }


        #endregion Properties
    }
}

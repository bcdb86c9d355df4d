/*
 * Holds the signed-in user's profile, consent flags and group. The name and country fields are
 * marked [Required], and the editable values go through SetProperty. Names have backslashes
 * stripped on read, and the role falls back to "Consumer" when no group type name is present.
 */
using System.ComponentModel.DataAnnotations;
using MobileControls.Common.Validation;

namespace QuaraRia.Model
{
    public class User : ValidatableBase
    {
        private string _firstName = string.Empty;
        [Required]
        public string FirstName { 
            // The stored value keeps any backslashes and only the getter strips them, so "O\Neil"
            // reads as "ONeil"; LastName works the same way.
            get => _firstName?.Replace(@"\", string.Empty);
            set => SetProperty(ref _firstName, value);
        }

        private string _lastName = string.Empty;
        [Required]
        public string LastName { 
            get => _lastName?.Replace(@"\", string.Empty);
            set => SetProperty(ref _lastName, value);
        }

        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string Id { get; set; }
        public int? IsActive { get; set; }
        public UserGroup Group { get; set; }

        private bool _termsAccepted;
        public bool TermsAccepted { 
            get => _termsAccepted;
            set => SetProperty(ref _termsAccepted, value);
        }

        /// <summary>
        /// A missing Group, GroupType or Name each yields "Consumer".
        /// </summary>
        public string UserRole => Group?.GroupType?.Name ?? "Consumer";
        /// <summary>
        /// Built from the stripped names and joined by one space, so an empty LastName leaves a
        /// trailing space.
        /// </summary>
        public string FullName => $"{FirstName} {LastName}";

		private string _country;
        [Required]
		public string Country
		{
			get => _country;
			set => SetProperty(ref _country, value);
		}

        private bool _agreedToMarketing;
		public bool AgreedToMarketing
		{
			get => _agreedToMarketing;
			set => SetProperty(ref _agreedToMarketing, value);
		}

        private bool _agreedToThirdPartyMarketing;
		public bool AgreedToThirdPartyMarketing
		{
			get => _agreedToThirdPartyMarketing;
			set => SetProperty(ref _agreedToThirdPartyMarketing, value);
		}

        private bool _agreedToLogging;
		public bool AgreedToLogging
		{
			get => _agreedToLogging;
			set => SetProperty(ref _agreedToLogging, value);
		}

        public bool NoDbRecord { get; set; }
    }
}

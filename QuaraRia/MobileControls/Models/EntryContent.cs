using System.ComponentModel.DataAnnotations;
using MobileControls.Models.Interfaces;

namespace MobileControls.Models
{
    /// <summary>
    /// A text entry as the body of a common dialog (password, network name, email address).
    /// </summary>
    public class EntryContent : ICommonDialogContent
    {
        #region Properties

        /// <summary>The text the user typed.</summary>
        public string EntryText { get; set; }

        public string Placeholder { get; set; }

        /// <summary>A label above the entry, or null.</summary>
        public string EntryLabel { get; set; }

        public bool IsPassword { get; set; }

        /// <summary>Whether the text must be an email address.</summary>
        public bool IsEmail { get; set; }

        /// <summary>
        /// int.MaxValue leaves the length without any practical limit.
        /// </summary>
        public int MaxLength { get; set; } = int.MaxValue;

        /// <summary>Whether the keyboard starts with a capital letter.</summary>
        public bool AutoCapitalFirstLetter { get; set; } = true;

        #endregion

        #region Methods

        /// <summary>Something was typed, and an email address where one is asked for.</summary>
        public bool Validate()
        {
            return !string.IsNullOrWhiteSpace(EntryText) && (!IsEmail || new EmailAddressAttribute().IsValid(EntryText.Trim()));
        }

        #endregion
    }
}

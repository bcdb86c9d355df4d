/*
 * Country entry for a selectable list. Name is required by validation, and only Selected goes
 * through SetProperty.
 */
using MobileControls.Common.Validation;
using System.ComponentModel.DataAnnotations;

namespace QuaraRia.Model
{
    public class CountryListItem : ValidatableBase
    {
        private bool _selected;

        public string Code { get; set; }

        [Required]
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        /// <summary>
        /// Returns DisplayName unchanged; no trimming happens here.
        /// </summary>
        public string TrimmedDisplayName
        {
            get
            {
                return this.DisplayName;
            }
        }
    }
}

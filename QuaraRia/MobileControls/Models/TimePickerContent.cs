using System;
using MobileControls.Models.Interfaces;

namespace MobileControls.Models
{
    /// <summary>
    /// A time of day picker as the body of a common dialog.
    /// </summary>
    public class TimePickerContent : ICommonDialogContent
    {
        /// <summary>
        /// Starts at zero, which is midnight, until the picker sets it.
        /// </summary>
        public TimeSpan SelectedTime { get; set; }

        /// <summary>Every time of day can be picked.</summary>
        public bool Validate() => true;
    }
}

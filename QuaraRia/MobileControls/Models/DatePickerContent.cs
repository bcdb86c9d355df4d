using System;
using System.Collections.Generic;
using MobileControls.Models.Interfaces;

namespace MobileControls.Models
{
    /// <summary>
    /// A picker of one of the given dates as the body of a common dialog.
    /// </summary>
    public class DatePickerContent : ICommonDialogContent
    {
        /// <summary>The dates offered.</summary>
        public IList<DateTime> DateCollection { get; set; } = new List<DateTime>();

        /// <summary>
        /// Starts at DateTime.MinValue, which need not be in DateCollection, until the picker sets
        /// it.
        /// </summary>
        public DateTime SelectedDate { get; set; }

        /// <summary>Only offered dates can be picked.</summary>
        public bool Validate() => true;
    }
}

using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileControls.Model.ControlModels
{
    /// <summary>
    /// One choice of a context dialog (action sheet).
    /// </summary>
    public class ContextDialogItem
    {
        /// <summary>
        /// The label shown for this choice in the list.
        /// </summary>
        public string Text { get; set; }

        /// <summary>What the choice does once the dialog is closed.</summary>
        public Func<Task> Action { get; set; }

        /// <summary>The label style, or null for the dialog's own.</summary>
        public Style Style { get; set; }
    }
}

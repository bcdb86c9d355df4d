using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileControls.Model.ControlModels
{
    /// <summary>
    /// A button of a common dialog.
    /// </summary>
    public class DialogButton
    {
        /// <summary>
        /// The button's label; buttons appear in the order of CommonDialogConfig.Buttons.
        /// </summary>
        public string ButtonText { get; set; }

        /// <summary>What the button does once the dialog is closed; null only closes it.</summary>
        public Func<Task> ButtonAction { get; set; }

        public bool IsBold { get; set; }

        /// <summary>The text colour; Color.Default keeps the style's.</summary>
        public Color TextColor { get; set; } = Color.Default;

        /// <summary>The label style, or null for the dialog's own.</summary>
        public Style Style { get; set; }

        /// <summary>Whether the dialog's content must be valid (ICommonDialogContent.Validate) for the button to act.</summary>
        public bool ValidateContent { get; set; }
    }
}

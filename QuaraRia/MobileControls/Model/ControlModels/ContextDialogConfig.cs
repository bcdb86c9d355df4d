using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MobileControls.Model.ControlModels
{
    /// <summary>
    /// What the app's "CommonContextDialog" page shows: a list of choices and an optional cancel line; passed to it
    /// as the navigation parameter "config".
    /// </summary>
    public class ContextDialogConfig
    {
        #region Constructors

        /// <summary>
        /// Leaves Source null.
        /// </summary>
        public ContextDialogConfig()
        {
        }

        /// <summary>A dialog opened by the named command (for the log).</summary>
        public ContextDialogConfig(string callerMethodName)
        {
            // Source can be set only here, because the property has no setter.
            Source = callerMethodName;
        }

        #endregion

        #region Properties

        /// <summary>The command that opened the dialog, or null.</summary>
        public string Source { get; }

        /// <summary>
        /// Starts empty rather than null, so choices can be added straight away.
        /// </summary>
        public ObservableCollection<ContextDialogItem> ContextItems { get; set; } = new ObservableCollection<ContextDialogItem>();

        public bool ShowCancel { get; set; }

        public string CancelText { get; set; }

        /// <summary>Where the list stands on the screen.</summary>
        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Center;

        #endregion
    }
}

/*
 * Code-behind for the context-dialog popup, with the navigation bar hidden. The hardware back key
 * runs the view model's CancelCommand instead of the default back behaviour.
 */
using QuaraRia.Controls;
using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    /// <summary>
    /// The popup that shows a MobileControls <c>ContextDialogConfig</c> (navigated to as "CommonContextDialog").
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommonContextDialog : CustomPopupPage
    {
        public CommonContextDialog()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as CommonContextDialogViewModel)?.CancelCommand.Execute(null);
            // Returning true keeps the platform from handling back itself; CancelCommand closes
            // the popup without running any item's action.
            return true;
        }
    }
}

/*
 * Popup page that hides the navigation bar and turns the hardware back button into the bound view
 * model's cancel command.
 */
using QuaraRia.Controls;
using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogTransferOwnership : CustomPopupPage
    {
        public DialogTransferOwnership()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is DialogTransferOwnershipViewModel vm)
            {
                vm.CancelCommand.Execute(null);
            }

            // Returning true marks the back press as handled, so the platform never pops the page
            // itself; with any other binding context the press is simply swallowed.
            return true;
        }
    }
}

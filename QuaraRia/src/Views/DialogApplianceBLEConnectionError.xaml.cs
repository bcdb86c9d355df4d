/*
 * Popup page without a navigation bar that sends the hardware back button to its bound view
 * model's cancel command.
 */
using QuaraRia.Controls;
using QuaraRia.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogApplianceBLEConnectionError : CustomPopupPage
    {
        public DialogApplianceBLEConnectionError()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // With any other or null binding context, a back press does nothing.
            if (BindingContext is DialogApplianceBLEConnectionErrorViewModel viewModel)
            {
                viewModel.CancelCommand.Execute(null);
            }

            // True marks the press as handled, so the platform doesn't close the popup itself.
            return true;
        }
    }
}

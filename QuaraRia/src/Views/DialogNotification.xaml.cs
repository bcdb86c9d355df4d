/*
 * Code-behind for a popup dialog page that hides the navigation bar and sends the hardware back
 * button to its view model's cancel command.
 */
using QuaraRia.Common.Utils;
using QuaraRia.Controls;
using QuaraRia.ViewModels;

using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogNotification : CustomPopupPage
    {
        public DialogNotification()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is DialogNotificationViewModel viewModel)
            {
                viewModel.CancelCommand.Execute(null);
            }
            // Returns true even without that view model, so the default back navigation never
            // runs.
            return true;
        }
    }
}

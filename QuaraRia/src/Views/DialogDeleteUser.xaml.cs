/*
 * Popup page without a navigation bar; the hardware back button runs the bound view model's cancel
 * command instead of default navigation.
 */
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogDeleteUser : Controls.CustomPopupPage
    {
        public DialogDeleteUser()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            var viewModel = BindingContext as ViewModels.DialogDeleteUserViewModel;
            if (viewModel != null)
            {
                viewModel.CancelCommand.Execute(null);
            }
            // Returning true consumes the press even with no view model bound, so default back
            // navigation never runs.
            return true;
        }
    }
}

/*
 * Popup page that sends the hardware back button to its view model's cancel command instead of the
 * default back handling.
 */
using QuaraRia.ViewModels;
using QuaraRia.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSchedulePeriodModeAndTime : CustomPopupPage
	{
		public DialogSchedulePeriodModeAndTime()
		{
			InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
		}
        protected override bool OnBackButtonPressed()
        {
            DialogSchedulePeriodModeAndTimeViewModel viewModel = BindingContext as DialogSchedulePeriodModeAndTimeViewModel;
            // Skipped when the binding context is missing or of another view model type.
            viewModel?.CancelCommand.Execute(null);
            // Returning true reports the press as handled, so default back handling never runs.
            return true;
        }
    }
}

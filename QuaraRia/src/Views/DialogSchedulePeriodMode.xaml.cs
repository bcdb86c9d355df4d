/*
 * Code-behind for a dialog page that hides the navigation bar and sends the hardware back button
 * to the bound view model's cancel command.
 */
using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSchedulePeriodMode
    {
        public DialogSchedulePeriodMode()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is DialogSchedulePeriodModeViewModel viewModel)
            {
                viewModel.CancelCommand.Execute(null);
            }
            // Returning true consumes the back press even when no matching view model is bound.
            return true;
        }
    }
}

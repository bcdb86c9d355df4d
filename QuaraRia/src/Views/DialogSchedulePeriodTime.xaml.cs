/*
 * Popup dialog page whose hardware back button runs the bound view model's cancel command instead
 * of the default back navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSchedulePeriodTime : QuaraRia.Controls.CustomPopupPage
    {
        public DialogSchedulePeriodTime()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is ViewModels.DialogSchedulePeriodTimeViewModel viewModel)
            {
                viewModel.CancelCommand.Execute(null);
            }

            // Returning true consumes the press, so with any other binding context the back button
            // does nothing at all.
            return true;
        }
    }
}

/*
 * Popup code-behind that hides the navigation bar and sends the hardware back button to the view
 * model's close command.
 */
using QuaraRia.Controls;
using QuaraRia.ViewModels;
using Prism.Navigation;
using Syncfusion.SfGauge.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogScheduleWeeklyView : CustomPopupPage
    {
        public DialogScheduleWeeklyView()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is DialogScheduleWeeklyViewViewModel viewModel)
            {
                viewModel.CloseCommand.Execute(null);
            }
            // Returning true consumes the back press even when no matching view model is bound, so
            // the default back handling never closes the page.
            return true;
        }
    }
}

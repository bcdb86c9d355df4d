/*
 * Code-behind for a schedule details page that hides the navigation bar, builds period list cells
 * from a template given this page, and sends the hardware back button to the view model's back
 * command.
 */
using QuaraRia.ViewModels;
using Syncfusion.SfGauge.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduleDetailsPage : ContentPage
    {
        public ScheduleDetailsPage()
        {
            this.InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            lstPeriods.ItemTemplate = new DataTemplate(new PeriodCellTemplate(this).LoadDataTemplate);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is ScheduleDetailsPageViewModel vm)
                vm.BackCommand.Execute(null);

            // Returning true always cancels the default back navigation, so back does nothing if
            // the BindingContext is not the expected view model.
            return true;
        }
    }
}

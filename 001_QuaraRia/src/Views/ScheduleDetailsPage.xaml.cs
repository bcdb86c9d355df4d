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
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is ScheduleDetailsPageViewModel vm)
                vm.BackCommand.Execute(null);

            return true;
        }
    }
}

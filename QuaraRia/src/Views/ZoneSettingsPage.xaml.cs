using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    /// <summary>
    /// A zone's settings: rename, comfort and eco temperatures, add or move appliances, delete, help.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ZoneSettingsPage : ContentPage
    {
        public ZoneSettingsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// The hardware back button goes through the view model's command. Returning true stops the
        /// default pop, so back does nothing when BindingContext is not a
        /// ZoneSettingsPageViewModel.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as ZoneSettingsPageViewModel)?.NavigateBackToZoneCommand.Execute(null);
            return true;
        }
    }
}

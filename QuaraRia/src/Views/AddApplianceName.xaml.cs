using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    /// <summary>
    /// Second step of adding an appliance: its friendly name, unique in the site.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddApplianceName : ContentPage
    {
        public AddApplianceName()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Hardware back runs the view model's CloseCommand. Returning true stops the default pop
        /// even when the binding context is not that view model.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as AddApplianceNameViewModel)?.CloseCommand.Execute(null);
            return true;
        }
    }
}

using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    /// <summary>
    /// First step of adding an appliance: its ID and PIN, scanned from the QR code or typed, verified with the server.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddApplianceVerifyPage : ContentPage
    {
        public AddApplianceVerifyPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Hardware back runs BackCommand. Returning true leaves navigation entirely to the view
        /// model.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as AddApplianceVerifyPageViewModel)?.BackCommand.Execute(null);
            return true;
        }
    }
}

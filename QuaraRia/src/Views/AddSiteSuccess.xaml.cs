/*
 * Confirmation page that hides the navigation bar and blocks the hardware back button, so the user
 * cannot step back from it.
 */
using QuaraRia.Resx;
using Prism.Events;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddSiteSuccess : ContentPage
    {
        public AddSiteSuccess()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so Xamarin.Forms does not pop this
            // page.
            return true;
        }


    }
}

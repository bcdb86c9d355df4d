/*
 * XAML-built popup page that hides its navigation bar and consumes back presses, so the back
 * button cannot close it.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogConnectingToAppliance : Controls.CustomPopupPage
    {
        public DialogConnectingToAppliance()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, which blocks the default back navigation.
            return true;
        }
    }
}

/*
 * Shows the compiled XAML page with no navigation bar and blocks the hardware back button, so
 * neither offers a way back.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoveApplianceSuccess : ContentPage
    {
        public MoveApplianceSuccess()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed() // make hardware back button ignore
        {
            // True marks the press as handled, so Xamarin.Forms does not pop this page.
            return true;
        }
    }
}

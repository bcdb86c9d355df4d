/*
 * Builds a XAML-compiled Xamarin.Forms page and hides the navigation bar when it is shown in a
 * NavigationPage.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddZoneAppliance : ContentPage
    {
        public AddZoneAppliance()
        {
            // Creates the controls declared in the XAML, so it must run before anything uses them.
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

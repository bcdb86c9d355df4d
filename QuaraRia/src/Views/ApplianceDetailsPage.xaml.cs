/*
 * Builds the page from its compiled XAML markup and hides the navigation bar at the top.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplianceDetailsPage : ContentPage
    {
        public ApplianceDetailsPage()
        {
            InitializeComponent();
            // This setting takes effect only when the page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

/*
 * Builds a XAML-compiled content page from its markup and hides the navigation bar for it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteDetailsPage : ContentPage
    {
        public SiteDetailsPage()
        {
            InitializeComponent();
            // A hosting NavigationPage reads this attached property, so without one the call has
            // no visible effect.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

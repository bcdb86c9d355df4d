/*
 * Content page built from its XAML layout, shown without a navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SiteSettingsPage : ContentPage
    {
        public SiteSettingsPage()
        {
            InitializeComponent();
            // Hides the bar only while this page is hosted in a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

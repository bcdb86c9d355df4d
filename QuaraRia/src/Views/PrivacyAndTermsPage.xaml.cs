/*
 * Code-behind that builds the page from its compiled XAML and hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyAndTermsPage : ContentPage
    {
        public PrivacyAndTermsPage()
        {
            InitializeComponent();

            // Takes effect only when this page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

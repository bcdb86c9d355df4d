/*
 * Code-behind for a XAML content page that loads its compiled markup and hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddApplianceTakeOwnership : ContentPage
    {
        public AddApplianceTakeOwnership()
        {
            InitializeComponent();

            // The bar setting only has an effect when this page is hosted inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

/*
 * Compiled XAML page whose constructor loads its markup and hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectZoneMulti : ContentPage
    {
        public SelectZoneMulti()
        {
            InitializeComponent();
            // Takes effect only when this page is hosted in a NavigationPage.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

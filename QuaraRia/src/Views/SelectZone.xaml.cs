/*
 * Full-screen Xamarin.Forms page whose constructor loads its XAML layout, then hides the
 * navigation bar.
 */
using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectZone : ContentPage
    {
        public SelectZone()
        {
            InitializeComponent();
            // Takes effect only when this page is hosted in a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

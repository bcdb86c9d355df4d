/*
 * Code-behind for a compiled-XAML Xamarin.Forms page that builds its layout and hides the
 * navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectSchedule : ContentPage
    {
        public SelectSchedule()
        {
            // Builds the XAML-defined layout, so named elements exist only after this call
            // returns.
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

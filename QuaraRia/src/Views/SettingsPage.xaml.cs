/*
 * A gradient-background page that builds its layout from compiled XAML when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : MobileControls.Controls.GradientContentPage
    {
        public SettingsPage()
        {
            InitializeComponent();
            // Any NavigationPage hosting this page reads this setting and hides its bar.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

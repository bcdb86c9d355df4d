/*
 * Code-behind for a page that hides its navigation bar once at construction and has a platform
 * service show the status bar on every appearance.
 */
using QuaraRia.Common.DependancyService;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginSignup : ContentPage
    {
        public LoginSignup()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            // Resolved on each appearance rather than in the constructor, so the status bar is
            // shown again whenever this page returns.
            DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
            base.OnAppearing();
        }
    }
}

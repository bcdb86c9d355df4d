/*
 * Shows a page with its navigation bar hidden that the back button cannot leave.
 */
namespace QuaraRia.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AppNoLongerSupportedPage : Xamarin.Forms.ContentPage
    {
        public AppNoLongerSupportedPage()
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page is not popped.
            return true;
        }
    }
}

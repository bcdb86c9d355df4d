/*
 * Builds a content page from its compiled XAML markup, then hides the navigation bar a hosting
 * NavigationPage would otherwise show.
 */
namespace QuaraRia.Views {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SelectSite : global::Xamarin.Forms.ContentPage {
        
        public SelectSite() {
            this.InitializeComponent();
            global::Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

/*
 * Declares a Xamarin.Forms page with compiled XAML whose constructor loads its layout, then hides
 * the navigation bar.
 */
#pragma warning disable 1591

namespace QuaraRia.Views {
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MoveAppliancesPage : global::Xamarin.Forms.ContentPage {
        
        public MoveAppliancesPage() {
            this.InitializeComponent();
            // Takes effect only while a NavigationPage hosts this page.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
#pragma warning restore 1591

/*
 * Page whose constructor builds its content from the paired XAML markup, then hides the navigation
 * bar.
 */
using QuaraRia.Common;
using FFImageLoading.Forms;
using Xamarin.Forms;
using FFImageLoading;

namespace QuaraRia.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SelectScheduleMulti : ContentPage
    {
        public SelectScheduleMulti()
        {
            InitializeComponent();

             // Only a hosting NavigationPage reads this attached setting.
             NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

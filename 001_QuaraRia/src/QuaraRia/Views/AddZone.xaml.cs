using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    /// <summary>
    /// Creates a zone (or renames one): a predefined zone name from the picker and an icon.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddZone : ContentPage
    {
        public AddZone()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            (BindingContext as AddZoneViewModel)?.CloseCommand.Execute(null);
            return true;
        }
    }
}

using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    /// <summary>
    /// The users of a site the owner can hand the site to; picking one asks for confirmation.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferOwnershipPage : ContentPage
    {
        public TransferOwnershipPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Back runs the view model's command instead of the default pop, which returning true
        /// suppresses. With any other binding context, the press does nothing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as TransferOwnershipPageViewModel)?.NavigateBackToSettingsCommand.Execute(null);
            return true;
        }
    }
}

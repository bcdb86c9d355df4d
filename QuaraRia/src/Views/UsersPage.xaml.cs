using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    /// <summary>
    /// The users of the user's sites (or of one site), grouped by site: invite, remove, cancel an invitation.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UsersPage : ContentPage
    {
        public UsersPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Back runs the view model's command, and true suppresses the default pop. With another
        /// binding context, nothing happens.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as UsersPageViewModel)?.NavigateBackToSettingsCommand.Execute(null);
            return true;
        }
    }
}

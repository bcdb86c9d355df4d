using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    /// <summary>
    /// Links the account with Alexa or Google Home (opens the assistant's app), or opens the voice help.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoiceLinkAccount : ContentPage
    {
        public VoiceLinkAccount()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Back goes through the view model's command, and true suppresses the default pop. Any
        /// other binding context leaves back inert.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as VoiceLinkAccountViewModel)?.NavigateBackToSettingsCommand.Execute(null);
            return true;
        }
    }
}

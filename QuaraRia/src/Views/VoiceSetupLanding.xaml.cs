using QuaraRia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuaraRia.Views
{
    /// <summary>
    /// Voice-assistant set-up: test the sites' voice readiness, link an assistant account, help.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoiceSetupLanding : ContentPage
    {
        public VoiceSetupLanding()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        /// <summary>
        /// Back runs the view model's command, and true suppresses the default pop. Another binding
        /// context makes the press do nothing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            (BindingContext as VoiceSetupLandingViewModel)?.NavigateBackToSettingsCommand.Execute(null);
            return true;
        }
    }
}

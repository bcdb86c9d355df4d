/*
 * Backs the voice-account linking screen, exposing four commands: return to the previous page,
 * open the FAQ URL in the device browser, and hand off to a platform helper for Alexa or for
 * Google. Each handler follows the same pattern: it checks the shared CanNavigate flag from
 * BaseViewModel, clears it, does one awaited action, logs any exception instead of rethrowing, and
 * sets the flag again in finally. While one action is awaiting, a second tap on any of the four
 * buttons is ignored rather than queued.
 */
namespace QuaraRia.ViewModels
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using MobileControls.Common.Utils;
    using Prism.Navigation;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class VoiceLinkAccountViewModel : BaseViewModel
    {
        /// <summary>
        /// Command(Action&lt;object&gt;) forwards the binding's CommandParameter to the handlers as
        /// obj, which none of them read.
        /// </summary>
        public VoiceLinkAccountViewModel(INavigationService navigationService) : base(navigationService)
        {
            this.NavigateBackToSettingsCommand = new Command(this.BackToSettingsPage);
            // ExecuteNavigateToHelpCommand returns a Task, so it is wrapped in a parameterless
            // lambda that passes null; the lambda acts as fire-and-forget, and the method catches
            // its own exceptions.
            this.NavigateToHelpCommand = new Command(async () => await this.ExecuteNavigateToHelpCommand(null));
            this.NavigateToAlexaCommand = new Command(this.ExecuteNavigateToAlexaCommand);
            this.NavigateToGoogleCommand = new Command(this.ExecuteNavigateToGoogleCommand);
        }

        public ICommand NavigateBackToSettingsCommand { get; set; }

        public ICommand NavigateToAlexaCommand { get; set; }

        public ICommand NavigateToGoogleCommand { get; set; }

        public ICommand NavigateToHelpCommand { get; set; }

        /// <summary>
        /// Method to execute command to go back to settings
        /// </summary>
        /// <param name="obj">Navigation parameter sent when going back - currently not used</param>
        private async void BackToSettingsPage(object obj)
        {
            // A false flag means another handler on this view model is still awaiting, so the tap
            // is silently dropped.
            if (this.CanNavigate)
            {
                Logger.LogEvent(
                    "User has pressed the back to settings button. Navigating back from VoiceLinkAccountViewModel",
                    nameof(this.BackToSettingsPage),
                    nameof(VoiceLinkAccountViewModel));
                // Cleared before the first await so the check and the set happen together on the
                // calling thread, which blocks re-entry from rapid double taps.
                this.CanNavigate = false;
                try
                {
                    await this.NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    // The handler is async void, so an exception left uncaught here would not
                    // return to any caller; logging and swallowing it keeps the failure local.
                    Logger.LogException(ex, nameof(this.BackToSettingsPage), nameof(VoiceLinkAccountViewModel));
                }
                finally
                {
                    // Reset in finally so a failed navigation still leaves the screen's other
                    // buttons usable.
                    this.CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Method to launch the help page
        /// </summary>
        /// <param name="obj">Obj for navigation parameter - not used</param>
        private async Task ExecuteNavigateToHelpCommand(object obj)
        {
            if (this.CanNavigate)
            {
                Logger.LogEvent(
                    "User has pressed the help button. Launching FAQUrl in browser.",
                    nameof(this.ExecuteNavigateToHelpCommand),
                    nameof(VoiceLinkAccountViewModel));
                this.CanNavigate = false;
                try
                {
                    // Two awaits in sequence: the "FAQUrl" value is looked up first, then opened;
                    // an empty or relative string makes the Uri constructor throw, and the catch
                    // below logs it.
                    await Browser.OpenAsync(
                        new Uri(await QuaraRia.Common.Constants.Constants.GetUrl("FAQUrl")));
                }
                catch (Exception ex)
                {
                    Logger.LogException(
                        ex,
                        nameof(this.ExecuteNavigateToHelpCommand),
                        nameof(VoiceLinkAccountViewModel));
                }
                finally
                {
                    this.CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Method to launch the alexa account link
        /// </summary>
        /// <param name="obj">Obj for navigation parameter - not used</param>
        private async void ExecuteNavigateToAlexaCommand(object obj)
        {
            if (this.CanNavigate)
            {
                Logger.LogEvent(
                    "User has pressed the alexa link button.  Opening app store or alexa app if installed.",
                    nameof(this.ExecuteNavigateToAlexaCommand),
                    nameof(VoiceLinkAccountViewModel));
                this.CanNavigate = false;
                try
                {
                    // The platform implementation is resolved on every tap, not cached; the Alexa
                    // and Google handlers differ only in the enum value and the log text.
                    await DependencyService
                        .Get<QuaraRia.Common.DependancyService.IOpenAppHelper>()
                        .Launch(QuaraRia.Common.Constants.ELinkAccountType.Alexa);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(this.ExecuteNavigateToAlexaCommand), nameof(VoiceLinkAccountViewModel));
                }
                finally
                {
                    this.CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Method to launch the google account link
        /// </summary>
        /// <param name="obj">Obj for navigation parameter - not used</param>
        private async void ExecuteNavigateToGoogleCommand(object obj)
        {
            if (this.CanNavigate)
            {
                Logger.LogEvent(
                    "User has pressed the google link button.  Opening app store or Google home app if installed.",
                    nameof(this.ExecuteNavigateToGoogleCommand),
                    nameof(VoiceLinkAccountViewModel));
                this.CanNavigate = false;
                try
                {
                    await DependencyService
                        .Get<QuaraRia.Common.DependancyService.IOpenAppHelper>()
                        .Launch(QuaraRia.Common.Constants.ELinkAccountType.Google);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(this.ExecuteNavigateToGoogleCommand), nameof(VoiceLinkAccountViewModel));
                }
                finally
                {
                    this.CanNavigate = true;
                }
            }
        }
    }
}

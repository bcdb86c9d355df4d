/*
 * Drives the voice setup landing screen, turning four button commands into actions. It can go
 * back, open the FAQ URL in the browser, push the "TestVoiceReadiness" page with a runTest flag,
 * or push the "VoiceLinkAccount" page. Every handler checks and clears the CanNavigate flag
 * inherited from BaseViewModel before its awaited call and restores it in finally. Only one
 * navigation can be in flight at a time, and any exception is logged rather than passed to the
 * binding.
 */
namespace QuaraRia.ViewModels
{
    using System;
    using MobileControls.Common.Utils;
    using Prism.Navigation;
    using Xamarin.Essentials;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class VoiceSetupLandingViewModel : BaseViewModel
    {
        public VoiceSetupLandingViewModel(INavigationService navigationService) : base(navigationService)
        {
            // The handlers receive the binding's CommandParameter as obj, but none of them use it.
            this.NavigateBackToSettingsCommand = new Command(this.BackToSettingsPage);
            // The Task-returning help method is wrapped in a lambda that passes null, so the
            // Command runs it as fire-and-forget.
            this.NavigateToHelpCommand = new Command(async () => await this.ExecuteNavigateToHelpCommand(null));
            this.NavigateToTestVoiceReadinessCommand = new Command(this.ExecuteNavigateToTestVoiceReadinessCommand);
            this.NavigateToLinkAccountCommand = new Command(this.ExecuteNavigateToLinkAccountCommand);
        }

        public ICommand NavigateBackToSettingsCommand { get; set; }

        public ICommand NavigateToTestVoiceReadinessCommand { get; set; }

        public ICommand NavigateToLinkAccountCommand { get; set; }

        public ICommand NavigateToHelpCommand { get; set; }

        /// <summary>
        /// Method to execute command to go back to settings
        /// </summary>
        /// <param name="obj">Navigation parameter sent when going back - currently not used</param>
        private async void BackToSettingsPage(object obj)
        {
            // Skips the tap while any other handler of this view model has the flag cleared.
            if (this.CanNavigate)
            {
                Logger.LogEvent(
                    "User has pressed the back to settings button.  Navigating back from VoiceSetupLandingViewModel",
                    nameof(this.BackToSettingsPage),
                    nameof(VoiceSetupLandingViewModel));
                this.CanNavigate = false;
                try
                {
                    // GoBackAsync pops this page and returns to whichever page pushed it.
                    await this.NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    // Caught because the async void handler has no caller that could observe the
                    // exception.
                    Logger.LogException(ex, nameof(this.BackToSettingsPage), nameof(VoiceSetupLandingViewModel));
                }
                finally
                {
                    // The flag is restored even after a failure; otherwise every button on the
                    // screen would stay inert.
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
                /* Command to go to help page */
                Logger.LogEvent(
                    "User has pressed the help button - launching FAQUrl in browser",
                    nameof(this.ExecuteNavigateToHelpCommand),
                    nameof(VoiceSetupLandingViewModel));
                this.CanNavigate = false;
                try
                {
                    // A bad or missing URL string makes the Uri constructor throw inside the try,
                    // so it ends up in the same log path as a browser failure.
                    await Browser.OpenAsync(
                        new Uri(await QuaraRia.Common.Constants.Constants.GetUrl("FAQUrl")));
                }
                catch (Exception ex)
                {
                    Logger.LogException(
                        ex,
                        nameof(this.ExecuteNavigateToHelpCommand),
                        nameof(VoiceSetupLandingViewModel));
                }
                finally
                {
                    this.CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Method to execute command to go to Test voice readiness page
        /// </summary>
        /// <param name="obj">Parameter object to be used for navigation</param>
        private async void ExecuteNavigateToTestVoiceReadinessCommand(object obj)
        {
            // Unlike the other handlers, this one logs before the CanNavigate check, so taps that
            // get ignored are still recorded.
            Logger.LogEvent(
                "User has pressed the test voice readiness button",
                nameof(this.ExecuteNavigateToTestVoiceReadinessCommand),
                nameof(VoiceSetupLandingViewModel));
            if (this.CanNavigate)
            {
                // Cleared before the await, so a second tap arriving during the page push is
                // ignored instead of pushing the page twice.
                this.CanNavigate = false;
                try
                {
                    // The "runTest" key with value true is handed to the destination page through
                    // Prism's navigation parameters; the name and the bool type must match what
                    // that page reads.
                    NavigationParameters param = new NavigationParameters
                    {
                        { "runTest", true },
                    };
                    // Relative navigation pushes the page onto the current stack, so a later
                    // GoBackAsync there returns here.
                    await this.NavigationService.NavigateAsync("TestVoiceReadiness", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(
                        ex,
                        nameof(this.ExecuteNavigateToTestVoiceReadinessCommand),
                        nameof(VoiceSetupLandingViewModel));
                }
                finally
                {
                    this.CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Method to execute command to go to Link account page
        /// </summary>
        /// <param name="obj">Parameter object to be used for navigation</param>
        private async void ExecuteNavigateToLinkAccountCommand(object obj)
        {
            if (this.CanNavigate)
            {
                Logger.LogEvent(
                    "User has pressed the link account button",
                    nameof(this.ExecuteNavigateToLinkAccountCommand),
                    nameof(VoiceSetupLandingViewModel));
                this.CanNavigate = false;
                try
                {
                    // Pushes the page by its registered name without parameters; a failure to
                    // resolve the name surfaces here only if NavigateAsync throws.
                    await this.NavigationService.NavigateAsync("VoiceLinkAccount");
                }
                catch (Exception ex)
                {
                    Logger.LogException(
                        ex,
                        nameof(this.ExecuteNavigateToLinkAccountCommand),
                        nameof(VoiceSetupLandingViewModel));
                }
                finally
                {
                    this.CanNavigate = true;
                }
            }
        }
    }
}

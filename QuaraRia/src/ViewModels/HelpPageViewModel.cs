/*
 * Backs the help page. One command returns to the previous page, and three others open the FAQ,
 * tutorials and contact pages in the browser, each URL resolved at tap time through
 * Constants.GetUrl with its own key. Each command clears the shared CanNavigate flag while it runs
 * and restores it in finally, so taps made in the meantime are ignored. Any exception is logged
 * rather than shown to the user.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using QuaraRia.Common.Constants;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class HelpPageViewModel : BaseViewModel
    {
        #region Constructor

        /// <summary>
        /// Instantiates an instance of the HelpPageViewModel. Pass in services using DI and initialise commands.
        /// </summary>
        /// <param name="navigationService"></param>
        public HelpPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            // The launch methods return Task, so each command wraps its call in an async lambda;
            // the command parameter is not passed on.
            FAQCommand = new Command(async () => { await LaunchFAQ(null); });
            TutorialsCommand = new Command(async () => { await LaunchTutorials(null); });
            ContactCommand = new Command(async () => { await LaunchContact(null); });
        }

        #endregion

        #region Command Properties

        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand FAQCommand { get; set; }
        public ICommand TutorialsCommand { get; set; }
        public ICommand ContactCommand { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Used to navigate back to the settings page.
        /// </summary>
        /// <param name="obj"></param>
        private async void BackToSettingsPage(object obj)
        {
            // The event is logged before the CanNavigate check, so a tap that is ignored is still
            // recorded; the three launch methods log in the same order.
            Logger.LogEvent($"User has pressed the back to settings page button. Navigating back from HelpPageViewModel.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Used to launch the FAQ URL in the browser.
        /// </summary>
        /// <param name="obj"></param>
        private async Task LaunchFAQ(object obj)
        {
            Logger.LogEvent($"User has pressed the FAQ button. Launching FAQUrl in browser.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // GetUrl is awaited first and its result is turned into a Uri. A null or
                    // malformed value makes the Uri constructor throw, which is caught and logged,
                    // so no browser opens.
                    await Browser.OpenAsync(new Uri(await Constants.GetUrl("FAQUrl")));
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Used to launch the tutorials URL in the browser.
        /// </summary>
        /// <param name="obj"></param>
        private async Task LaunchTutorials(object obj)
        {
            Logger.LogEvent($"User has pressed the tutorials button. Launching TutorialsUrl in browser.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Same pattern as LaunchFAQ, using the "TutorialsUrl" key.
                    await Browser.OpenAsync(new Uri(await Constants.GetUrl("TutorialsUrl")));
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Used to launch the contact URL in the browser.
        /// </summary>
        /// <param name="obj"></param>
        private async Task LaunchContact(object obj)
        {
            Logger.LogEvent($"User has pressed the contact button. Launching ContactUrl in browser.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Same pattern again, using the "ContactUrl" key; CanNavigate stays cleared
                    // until the awaited browser call returns.
                    await Browser.OpenAsync(new Uri(await Constants.GetUrl("ContactUrl")));
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }


        #endregion
    }
}

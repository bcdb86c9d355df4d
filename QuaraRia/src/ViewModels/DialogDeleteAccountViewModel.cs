/*
 * Backs the delete-account confirmation dialog and its three policy links. The button command logs
 * which of the two buttons was tapped and pops the page, passing the raw command parameter back
 * under "deleteAccountDialog" so the caller decides what happens. Each policy command looks up a
 * URL by key through Constants.GetUrl and opens it in the system browser. All four handlers share
 * the base CanNavigate flag, so while one is navigating or opening a link, taps on the others are
 * ignored.
 */
using QuaraRia.Common.Constants;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Resx = QuaraRia.Resx;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class DialogDeleteAccountViewModel : BaseViewModel
    {
        #region --- Constructor ---

        /// <summary>
        /// Initializes new instance of the <see cref="DialogDeleteAccountViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">navigation service</param>
        public DialogDeleteAccountViewModel(INavigationService navigationService) : base(navigationService)
        {
            // The button command takes a bound parameter; the three link commands are
            // parameterless and wrap the Task methods so their awaits complete inside the lambda.
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
            PrivacyPolicyCommand = new Command(async () => { await ExecutePrivacyPolicyCommand(null); });
            CookiePolicyCommand = new Command(async () => { await ExecuteCookiePolicyCommand(null); });
            TermsAndConditionsCommand = new Command(async () => { await ExecuteTermsAndConditionsCommand(null); });
        }

        #endregion --- Constructor ---

        #region --- Public properties ---

        public ICommand ButtonTappedCommand { get; set; }

		public ICommand PrivacyPolicyCommand { get; set; }

		public ICommand CookiePolicyCommand { get; set; }

		public ICommand TermsAndConditionsCommand { get; set; }

        #endregion --- Public properties ---

        #region --- Private Helpers ---

        /// <summary>
        /// Execute user pressing a button.
        /// </summary>
        /// <param name="obj">object</param>
        private async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Expected to be "Button1" or "Button2"; any other value is still returned to
                    // the caller, with empty text in the log line.
                    var button = obj.ToString();

                    string buttonTextForLogging = string.Empty;

                    // Button1 maps to the Cancel text and Button2 to the yes-delete text, used
                    // only for the log message.
                    if (button == "Button1")
                    {
                        buttonTextForLogging = Resx.LanguageResources.Cancel;
                    }
                    if (button == "Button2")
                    {
                        buttonTextForLogging = Resx.LanguageResources.YesDeleteUppercase;
                    }

                    Logger.LogEvent($"User has pressed {buttonTextForLogging}.");

                    var navigationParams = new NavigationParameters();
                    // The caller receives the raw button id, not the localized text.
                    navigationParams.Add("deleteAccountDialog", button);

                    await NavigationService.GoBackAsync(navigationParams);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Execute user pressing the privacy policy button.
        /// </summary>
        /// <param name="obj">object</param>
        private async Task ExecutePrivacyPolicyCommand(object obj)
        {
	        // Logged before the CanNavigate check, so a tap ignored during another navigation is
	        // still recorded.
	        Logger.LogEvent($"User has pressed the privacy policy button.");

	        if (CanNavigate)
	        {
		        CanNavigate = false;

		        try
		        {
			        Logger.LogEvent($"Launching PrivacyUrl in browser.");
                    // The URL is resolved by key at tap time; a failed lookup, a malformed URI or
                    // a browser error is logged and the dialog stays open.
                    await Browser.OpenAsync(new Uri(await Constants.GetUrl("PrivacyLink")));
                }
		        catch(Exception ex)
		        {
			        Logger.LogException(ex);
		        }
		        finally
		        {
			        CanNavigate = true;
		        }
	        }
        }

        /// <summary>
        /// Execute user pressing the cookie policy button.
        /// </summary>
        /// <param name="obj">object</param>
        private async Task ExecuteCookiePolicyCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the cookie policy button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Logger.LogEvent($"Launching CookieUrl in browser.");
                    // Same flow as the privacy link, keyed by "CookieLink".
                    await Browser.OpenAsync(new Uri( await Constants.GetUrl("CookieLink")));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Execute user pressing the terms and conditions button.
        /// </summary>
        /// <param name="obj">object</param>
        private async Task ExecuteTermsAndConditionsCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the terms and conditions button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Logger.LogEvent($"Launching TermsAndConditionsLink in browser.");
                    // Same flow as the privacy link, keyed by "TermsAndConditionsLink".
                    await Browser.OpenAsync(new Uri( await Constants.GetUrl("TermsAndConditionsLink")));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion --- Private Helpers ---
    }
}

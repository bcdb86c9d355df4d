/*
 * Presents the terms dialog, where accepting or cancelling returns a boolean termsResult to the
 * previous page and three link commands open policy pages in the system browser. Acceptance is
 * recorded through IAPIService in a background task that is started but not awaited, so the page
 * closes without waiting for the API. All five handlers share the CanNavigate flag from the base
 * view model, so while one of them is running the others do nothing.
 */
using QuaraRia.Common.Constants;
using QuaraRia.Interfaces;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class DialogMessageTermsViewModel : BaseViewModel
    {
        #region fields

        /// <summary>
        /// Injected service used only by the accept handler to record acceptance.
        /// </summary>
        private IAPIService _apiService;

        #endregion fields

        #region constructors

        public DialogMessageTermsViewModel(INavigationService navigationService, IAPIService apiService) : base(navigationService)
        {
            _apiService = apiService;
            AcceptButtonCommand = new Command(ExecuteAcceptButtonCommand);
            CancelButtonCommand = new Command(ExecuteCancelButtonCommand);
            // The link commands take no command parameter; each lambda passes null, which the
            // handlers do not read.
            PrivacyPolicyCommand = new Command(async () => await ExecutePrivacyPolicyCommand(null));
            CookiePolicyCommand = new Command(async () => await ExecuteCookiePolicyCommand(null));
            TermsAndConditionsCommand = new Command(async () => await ExecuteTermsAndConditionsCommand(null));
        }

        #endregion constructors

        #region commands

        public ICommand AcceptButtonCommand { get; set; }
        public ICommand CancelButtonCommand { get; set; }
        public ICommand PrivacyPolicyCommand { get; set; }
        public ICommand CookiePolicyCommand { get; set; }
        public ICommand TermsAndConditionsCommand { get; set; }

        #endregion commands

        /// <summary>
        /// Handles the user pressing the accept button
        /// </summary>
        private async void ExecuteAcceptButtonCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    //call the api asynchronously so the user dosen't have to wait long
                    Task.Factory.StartNew(async () =>
                    {
                        try
                        {
                            Logger.LogEvent("Calling API to accept terms and conditions");
                            await _apiService.AcceptTermsAndConditions();
                            Logger.LogEvent("Returned from API successfully");
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex);
                        }
                    });

                    var param = new NavigationParameters();
                    param.Add("termsResult", true);
                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Handles the user pressing the cancel button
        /// </summary>
        private async void ExecuteCancelButtonCommand(object obj)
        {
            // Logged before the guard, so a tap that is skipped because another action is running
            // still appears in the log.
            Logger.LogEvent("User has pressed the cancel button");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters();
                    // False tells the caller the terms were declined; no API call is made on this
                    // path.
                    param.Add("termsResult", false);
                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Handles the user pressing the privacy policy link button
        /// </summary>
        private async Task ExecutePrivacyPolicyCommand(object obj)
        {
            Logger.LogEvent("User has pressed the privacy policy button.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("Launching PrivacyUrl in browser.");
                    // The URL is looked up by key at run time. A lookup failure, a string that is
                    // not an absolute URI or a browser failure all end in the catch below, where
                    // they are only logged and the dialog stays open.
                    await Browser.OpenAsync(new Uri(await Constants.GetUrl("PrivacyLink")));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    // Restored in finally so the link and the buttons respond again once the
                    // browser call returns or fails.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Handles the user pressing the cookie policy link button
        /// </summary>
        private async Task ExecuteCookiePolicyCommand(object obj)
        {
            Logger.LogEvent("User has pressed the cookie policy button.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("Launching CookieUrl in browser.");
                    // Same flow as the privacy link, keyed on CookieLink.
                    await Browser.OpenAsync(new Uri(await Constants.GetUrl("CookieLink")));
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
        /// Handles the user pressing the terms and conditions link button
        /// </summary>
        private async Task ExecuteTermsAndConditionsCommand(object obj)
        {
            Logger.LogEvent("User has pressed the terms and conditions button.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("Launching TermsAndConditionsLink in browser.");
                    // Same flow as the privacy link, keyed on TermsAndConditionsLink.
                    await Browser.OpenAsync(new Uri(await Constants.GetUrl("TermsAndConditionsLink")));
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
    }
}

/*
 * Shows the privacy and terms screen. Four commands open external policy pages in the browser,
 * each resolving its address by key through Constants.GetUrl, and a fifth command leaves the page.
 * Initialize loads the cached user and keeps a cloned snapshot as a baseline. On the way back, the
 * three consent flags are compared with that baseline, and only a difference triggers
 * SaveUserPreferences, which switches App Center logging, calls the API, rewrites the cache and
 * then navigates back. Every command shares the inherited CanNavigate flag, so a tap made while
 * another command is still running is ignored.
 */
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using QuaraRia.Common.Constants;
using QuaraRia.Resx;
using QuaraRia.Interfaces;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using MobileControls.Models;
using MobileControls.Model.ControlModels;
using MobileControls.Common.Utils;
using QuaraRia.Common.Utils;
using QuaraRia.Model;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// Manages user interactions with the Privacy and Terms Page
    /// </summary>
    public class PrivacyAndTermsPageViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        /// <summary>
        /// Baseline copy of the cached user, set in Initialize and compared against UserDetails
        /// when leaving; it stays null if loading fails, and in that case leaving never saves.
        /// </summary>
        private Model.User _origionalUserDetails;
        private Model.User _userDetails;

        public PrivacyAndTermsPageViewModel(INavigationService navigationService, IAPIService apiService) : base(navigationService)
        {
            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            // Each command discards its parameter and passes null, because the handlers ignore it;
            // the handlers catch their own exceptions.
            PrivacyCommand = new Command(async () => await ExecutePrivacyCommand(null));
            TermsAndConditionsCommand = new Command(async () => await ExecuteTermsAndConditions(null));
            LegalCommand = new Command(async () => await ExecuteLegalCommand(null));
            CookieCommand = new Command(async () => await ExecuteCookieCommand(null));
            _apiService = apiService;
        }

        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand PrivacyCommand { get; set; }
        public ICommand TermsAndConditionsCommand { get; set; }
        public ICommand LegalCommand { get; set; }
        public ICommand CookieCommand { get; set; }

        /// <summary>
        /// The three Agreed flags on this object are what the page edits, and the back command
        /// compares them with the baseline.
        /// </summary>
        public Model.User UserDetails
        {
            get => _userDetails; set => SetProperty(ref _userDetails, value);
        }

        /// <summary>
        /// As an async void override, this returns to the caller before the cache read finishes, so
        /// UserDetails can still be null for a moment; exceptions must be caught here because
        /// nothing can observe them.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            try
            {
                base.Initialize(parameters);

                // Retrieves the user from cache
                UserDetails = await Authentication.GetUserFromCache();
                // If the cache returned null, this Clone call throws; the exception is logged and
                // the baseline stays null.
                _origionalUserDetails = UserDetails.Clone();
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }
        private async void BackToSettingsPage(object obj)
        {
            Logger.LogEvent($"User has pressed the back to settings button. Navigating back from {nameof(PrivacyAndTermsPageViewModel)}.");
            // The log entry above is written even for an ignored tap; only the work inside this
            // block is guarded.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // If the user has updated their preferences, then we have to update the API and resave in local storage
                    if (_origionalUserDetails != null && UserDetails != null &&
                    (_origionalUserDetails.AgreedToMarketing != UserDetails.AgreedToMarketing ||
                    _origionalUserDetails.AgreedToThirdPartyMarketing != UserDetails.AgreedToThirdPartyMarketing ||
                    _origionalUserDetails.AgreedToLogging != UserDetails.AgreedToLogging))
                    {
                        // The save path does its own navigation, both on success and through the
                        // error dialog, so no GoBackAsync follows here.
                        await SaveUserPreferences();
                    }
                    // If no changes are made, we can simply navigate back
                    else
                    {
                        Logger.LogEvent("Navigating back from PrivacyAndTermsPageViewModel");
                        await NavigationService.GoBackAsync();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    // Resetting the flag in finally keeps the page usable even when saving or
                    // navigation throws.
                    CanNavigate = true;
                }
            }
        }
        // Launches Privacy Policy website in the browser
        private async Task ExecutePrivacyCommand(object obj)
        {
            Logger.LogEvent("User has pressed the privacy policy button. Launching PrivacyUrl in browser.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // If GetUrl yields a null or malformed string, the Uri constructor throws; the
                    // exception is logged and nothing opens.
                    await Browser.OpenAsync(new Uri(await Constants.GetUrl("PrivacyLink")));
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

        // Launches the Terms and Conditions website in the browser
        private async Task ExecuteTermsAndConditions(object obj)
        {
            Logger.LogEvent("User has pressed the terms and conditions button. Launching TermsAndConditionsLink in browser.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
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

        // Launches the Legal website in the browser
        private async Task ExecuteLegalCommand(object obj)
        {
            Logger.LogEvent("User has pressed the legal button. Launching LegalLink in browser.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await Browser.OpenAsync(new Uri(await Constants.GetUrl("LegalLink")));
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

        // Launches CookiePolicy website in the browser
        private async Task ExecuteCookieCommand(object obj)
        {
            Logger.LogEvent("User has pressed the cookie policy button. Launching CookieUrl in browser.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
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

        // If the user has updated their preferences, then we have to update the API and resave in local storage
        private async Task SaveUserPreferences()
        {
            Logger.LogEvent($"Executing SaveUserPreferences.");
            try
            {
                // If no internet, throw an exception to display UI
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    // Throwing routes the offline case into the same catch and error dialog as an
                    // API failure; no logging settings, API state or cache are changed.
                    throw new Exception("No internet to save user preferences");
                }

                // Disposing the loading overlay at the end of the using block hides it before the
                // catch block shows any dialog, including when an exception escapes.
                using (_dialogs.Loading(LanguageResources.Saving))
                {
                    // Updates local user details, and creates a UserPreferencesRequest model
                    UpdateUserPreferencesRequest requestUserPreferences = new UpdateUserPreferencesRequest
                    {
                        AgreedToMarketing = UserDetails.AgreedToMarketing,
                        AgreedToThirdPartyMarketing = UserDetails.AgreedToThirdPartyMarketing,
                        AgreedToLogging = UserDetails.AgreedToLogging
                    };

                    // Set analytics and crashes enabled off device settings
                    await Analytics.SetEnabledAsync(UserDetails.AgreedToLogging);
                    // Analytics and crash reporting are switched before the API call, so they stay
                    // switched even if the update then fails.
                    await Crashes.SetEnabledAsync(UserDetails.AgreedToLogging);

                    Logger.LogEvent($"Calling Api to update user preferences. Agreed to Marketing: {UserDetails?.AgreedToMarketing} Agreed to Third Party Marketing: {UserDetails?.AgreedToThirdPartyMarketing} Agreed to Logging: {UserDetails?.AgreedToLogging}");
                    // Attempts to update the user's preferences via API
                    await _apiService.UpdateUserPreferences(requestUserPreferences);
                    Logger.LogEvent("User preferences updated from API OK");

                    // If API call successful, we can save data in local storage
                    Logger.LogEvent($"Storing user changed to local storage");

                    // Store the user in local storage
                    await Authentication.UpdateUserInCache(UserDetails);
                    // The cache is rewritten only after the API call returns without throwing, so
                    // a failed call leaves the cached user unchanged.
                    Logger.LogEvent("Local storage updated successfully");

                    // Navigate back to the Settings Page
                    Logger.LogEvent("Navigating back from PrivacyAndTermsPageViewModel");

                    // This navigation happens inside the using block, so the overlay is still
                    // visible until it completes.
                    await NavigationService.GoBackAsync();
                };
            }
            catch (Exception e)
            {
                Logger.LogException(e);
                // The dialog offers a single OK button that goes back, so after a failure the user
                // also leaves the page. The unsaved edits exist only in UserDetails, and the next
                // Initialize reloads the values from the cache.
                CommonDialogConfig config = new CommonDialogConfig
                (
                    title: LanguageResources.CouldNotUpdateUserPreferences,
                    message: LanguageResources.CouldNotUpdateUserPreferencesDetail
                )
                {
                    Buttons = new List<DialogButton>
                    {
                        new DialogButton
                        {
                            ButtonText = LanguageResources.OKUppercase,
                            ButtonAction = async () =>
                            {
                                Logger.LogEvent("Navigating back from PrivacyAndTermsPageViewModel", "OnNavigatedTo");
                                await NavigationService.GoBackAsync();
                            },
                        }
                    }
                };

                // Navigate to common dialog page to display message
                NavigationParameters param = new NavigationParameters
                {
                    { "commonDialogConfig", config }
                };
                // The dialog configuration travels under the key "commonDialogConfig" to the page
                // registered as "CommonDialog".
                await NavigationService.NavigateAsync("CommonDialog", param);
            }
        }           
    }
}

/*
 * Drives the login and sign-up screen, whose three commands start sign-in, show the intro info
 * cards or open a help menu. Sign-in needs a cached country first; without one it opens the
 * country picker in auto-popup mode, and the picker's return through OnNavigatedTo starts sign-in
 * again. It then clears the caches, authenticates, syncs the user with the API and branches on
 * role, active status and terms acceptance. The sync result waits in _logonResult until
 * DoNavigation runs, either straight away or when the terms page returns its answer. DoNavigation
 * stores the user and sites, checks the minimum app version, registers for push, starts a
 * background cache fill and opens the main page.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using QuaraRia.Common.Utils;
using QuaraRia.Configuration;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using QuaraRia.Views;
using FFImageLoading;
using Microsoft.Identity.Client;
using MobileControls.Common;
using MobileControls.Common.Utils;
using Logger = MobileControls.Common.Utils.Logger;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Newtonsoft.Json.Linq;
using Akavache;
using Prism.Navigation;
using Prism.Common;

using Xamarin.Essentials;
using Xamarin.Forms;
using QuaraRia.Common.Constants;
using System.Collections.ObjectModel;

namespace QuaraRia.ViewModels
{
    public class LoginSignupViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IConfiguration _configuration;
        private readonly Common.Constants.DialogMessages _dialogMessages;
        /// <summary>
        /// Set by the sign-in command from UpdateUserInfo, read by DoNavigation and cleared by
        /// SignOut. DoNavigation dereferences it, so a true termsResult reaching OnNavigatedTo
        /// relies on sign-in having set it earlier.
        /// </summary>
        private LogonResult _logonResult;
        /// <summary>
        /// Stays null until a version lookup succeeds, and DoNavigation skips the update check
        /// while it is null.
        /// </summary>
        private Version _minAppVersion;

        public Action LoginComplete;

        /// <summary>
        /// Keeps the injected services, wires the commands to their handlers, warms the image cache
        /// and reads the environment overlay settings.
        /// </summary>
        public LoginSignupViewModel(INavigationService navigationService, IAPIService apiService, Common.Constants.DialogMessages dialogMessages, IConfiguration configuration, IAuthenticationService authenticationService)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            _configuration = configuration;
            _authenticationService = authenticationService;

            // The handlers are async void, so each one catches its own exceptions; anything
            // escaping them could not be observed by a caller.
            UserSignInSignUpCommand = new Command(ExecuteUserSignInSignUpCommand);
            InfoCardsCommand = new Command(ExecuteInfoCardsCommand);
            NeedHelpCommand = new Command(ExecuteNeedHelpCommand);

            // Preload commonly used images
            try
            {
                // The null-conditional calls skip a preload when the image service or the resource
                // lookup yields null. Any thrown error is logged and the constructor carries on.
                ImageService.Instance?.LoadCompiledResource("temp_circle")?.Preload();
                ImageService.Instance?.LoadCompiledResource("shades")?.Preload();
                ImageService.Instance?.LoadCompiledResource("logo_login")?.Preload();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Error preloading images", nameof(LoginSignupViewModel));
            }

            // Set and display environment overlay
            Environment = _configuration.EnvironmentOverlay;
            // The overlay is shown unless the preference has been stored as false; a missing key
            // counts as true.
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
        }

        public ICommand UserSignInSignUpCommand { get; set; }
        public ICommand InfoCardsCommand { get; set; }
        public ICommand NeedHelpCommand { get; set; }

        /// <summary>
        /// Handles two return paths onto this page: a country chosen in the picker, and an answer
        /// from the terms dialog. The override is async void, so failures are logged here and the
        /// busy flag is cleared.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                // see if the user has selected a country to use
                if (parameters.ContainsKey("selectedUserCountry"))
                {
                    // The country goes into the cache first, so a sign-in run resumed below reads
                    // it from there and passes its country check.
                    await Authentication.UpdateUserCountryInCache(parameters.GetValue<CountryListItem>("selectedUserCountry"));

                    // if this is an autopopup mode then the user has just selected their country and needs to be taken to the login/sign up page
                    if (parameters.ContainsKey("mode") && parameters.GetValue<ESelectCountryMode>("mode") == ESelectCountryMode.AutoPopup)
                    {
                        // Auto-popup mode means the sign-in command opened the picker itself, so
                        // sign-in resumes here. Other modes, such as the help menu's
                        // change-country item that passes no mode, only update the country.
                        ExecuteUserSignInSignUpCommand(null);
                    }
                }

                // If coming back from the terms page then continue with log on/sign up
                if (parameters.ContainsKey("termsResult"))
                    if (parameters.GetValue<bool>("termsResult"))
                    {
                        // Accepting the terms continues with the result stored by the sign-in
                        // command. Declining signs out and clears everything that sign-in stored.
                        IsBusy = true;
                        await DoNavigation();
                    }
                    else
                    {
                        await SignOut();
                    }
            }
            catch (Exception ex)
            {
                // IsBusy is reset so a failure part-way through does not leave the busy indicator
                // showing.
                Logger.LogException(ex, nameof(OnNavigatedTo), nameof(LoginSignupViewModel), "");
                IsBusy = false;
            }

        }

        /// <summary>
        /// Syncs the signed-in user with the API and returns that result, then tries to load the
        /// minimum app version. A failed version lookup is only logged and does not change the
        /// returned result.
        /// </summary>
        public async Task<LogonResult> UpdateUserInfo(AuthenticationResult ar)
        {
            Logger.LogEvent("Executing UpdateUserInfo.", nameof(UpdateUserInfo), nameof(LoginSignupViewModel), "");

            Logger.LogEvent("Calling Api to login user.", nameof(UpdateUserInfo), nameof(LoginSignupViewModel), "");

            // make a call to the domain api to get: users profile, users country site or top ten site, all schedules, all users
            var domainResult = await _apiService.SyncUserDetails(ar);

            Logger.LogEvent("Login result returned.", nameof(UpdateUserInfo), nameof(LoginSignupViewModel), "");

            // Get minimum app version so we can check if an update is required

            try
            {
                // The Version constructor throws on null or malformed text, for example "2.x", and
                // also on a one-part string such as "2". Both land in the catch, and the field
                // keeps its previous value.
                _minAppVersion = new Version(await _apiService.GetMinimumAppVersionByMobileAppName());
            }
            catch (Exception ex)
            {
                Logger.LogEvent($"Could not load min app version: {ex.Message}.", nameof(UpdateUserInfo), nameof(LoginSignupViewModel), "");
            }


            return domainResult;
        }

        /// <summary>
        /// Push registration for the cached user. It runs only when that user has a non-empty Id.
        /// Every error is logged and swallowed so that DoNavigation always goes on to navigate.
        /// </summary>
        public async Task RegisterForNotifications()
        {
            Logger.LogEvent("Executing RegisterForNotifications.", nameof(RegisterForNotifications), nameof(LoginSignupViewModel), "");
            try
            {
                try
                {
                    // Register for notifications 
                    var currentUser = await Authentication.GetUserFromCache();

                    // A null cached user makes this throw, and the inner catch logs the error. No
                    // registration happens in that case.
                    if (!string.IsNullOrWhiteSpace(currentUser.Id))
                    {
                        // Register for push from messaging center
                        ((App)Application.Current).SubscribeToMessageCenterMessages();

                        Logger.LogEvent("Calling dependancy service to register for notifications", nameof(RegisterForNotifications), nameof(MainPage), "");
                        DependencyService.Get<INotificationHelper>().RegisterForPushNotifications();
                    }
                }
                catch (Exception ex1)
                {
                    Logger.LogException(ex1, nameof(RegisterForNotifications), "App", "");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(RegisterForNotifications), nameof(MainPage), "");
            }
        }

        /// <summary>
        /// Finishes a successful sign-in. If the installed version is below the minimum, for
        /// example installed 1.4.0 against a required 1.5.0, it navigates with an absolute Prism
        /// URI to UpdateAppPage, which resets the stack. Push registration and prefetching are then
        /// skipped. Otherwise it registers, starts the prefetch and opens MainPage on the sites
        /// tab. The "../" prefix removes this login page from the stack.
        /// </summary>
        private async Task DoNavigation()
        {
            Logger.LogEvent("Executing DoNavigation.", nameof(DoNavigation), nameof(LoginSignupViewModel), "");
            IsBusy = true;

            // set and store current user info
            await Authentication.UpdateUserInCache(_logonResult.User);

            // The user's Id is stored app-wide, or null when the sync returned no user.
            App.CurrentUserId = _logonResult.User?.Id;
            // A user counts as a mobile user only when they have a phone number and no email. An
            // account with both a phone number and an email gives false.
            App.IsMobileUser = string.IsNullOrEmpty(_logonResult.User?.EmailAddress) && !string.IsNullOrEmpty(_logonResult.User?.PhoneNumber);

            // Store site list
            if (_logonResult.Sites != null)
                await BlobCache.LocalMachine.InsertObject("Sites", _logonResult.Sites);

            //  Check if we are on a compatible version
            if (_minAppVersion != null && new Version(AppInfo.VersionString) < _minAppVersion)
                await NavigationService.NavigateAsync("/UpdateAppPage");
            else
            {
                // Register for push notifications
                await RegisterForNotifications();

                // Preload data
                PrefetchData();

                // Navigate to sites page - default tab
                await NavigationService.NavigateAsync($"../MainPage?selectedTab={nameof(SitesPageNew)}");
            }
        }

        /// <summary>
        /// Fills the local cache in the background. StartNew with an async lambda returns as soon
        /// as the lambda reaches its first await, so the caller navigates without waiting. Data is
        /// fetched in a fixed order: schedules, notifications, site users, predefined zones. A
        /// failure logs the error and skips every later step, but the items already stored stay in
        /// the cache.
        /// </summary>
        private void PrefetchData()
        {
            Logger.LogEvent("Executing PrefetchData.", nameof(PrefetchData), nameof(LoginSignupViewModel), "");
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    // Get data and set it in the cache

                    // Schedules
                    var blobCache = BlobCache.LocalMachine;
                    // Each result is written to the cache under its own key before the next
                    // request starts.
                    var schedules = await _apiService.GetAllSchedulesForSites();
                    await blobCache.InsertObject("Schedules", schedules);

                    // Alerts
                    var notifications = await _apiService.GetNotifications();

                    // Counts the unread notifications for the app badges. Five notifications with
                    // two unread give a badge of 2.
                    var unread = notifications.Count(x => x.IsRead == false);
                    ((App)Xamarin.Forms.Application.Current).UpdateUnreadNotificationBadges(unread);

                    // Notifications are stored newest first by CreatedOn, so readers of the cache
                    // get them in display order.
                    await BlobCache.LocalMachine.InsertObject("Notifications", notifications.OrderByDescending(item => item.CreatedOn).ToList());

                    // Users
                    blobCache = BlobCache.LocalMachine;
                    // Site users are stored under the SiteUsers key.
                    var siteUsers = await _apiService.GetAllUsersForSites();
                    await blobCache.InsertObject("SiteUsers", siteUsers);

                    // Zones
                    blobCache = BlobCache.LocalMachine;
                    // Predefined zones are the last step, so any earlier failure leaves them
                    // unrefreshed.
                    var predefinedZones = await _apiService.GetPredefinedZones();
                    await blobCache.InsertObject("PredefinedZones", predefinedZones);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(PrefetchData), nameof(LoginSignup));
                }
            });
        }

        /// <summary>
        /// Opens the info card page with the intro set. CanNavigate is cleared while navigation is
        /// pending, so repeated taps are ignored.
        /// </summary>
        private async void ExecuteInfoCardsCommand(object obj)
        {
            Logger.LogEvent("User has pressed the info card button", nameof(ExecuteInfoCardsCommand), nameof(LoginSignupViewModel), "");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Show cards (start from first)
                    var param = new NavigationParameters();
                    // The card page reads the list to show from the cardsList key.
                    param.Add("cardsList", InfoCardLists.IntroCards);

                    // Show info card page
                    Logger.LogEvent($"Navigating to {nameof(InfoCardPageViewModel)}. Info card type: {nameof(InfoCardLists.IntroCards)}.", nameof(ExecuteInfoCardsCommand), nameof(LoginSignupViewModel), "");
                    await NavigationService.NavigateAsync("InfoCardPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteInfoCardsCommand), nameof(LoginSignupViewModel), "");
                }
                finally
                {
                    // The flag is restored on success and on failure alike, so the buttons never
                    // stay disabled.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Main sign-in flow. It runs only when no other navigation is pending. Every outcome is
        /// routed through the catch blocks and the finally block, which restores the status bar,
        /// the navigation flag and the busy flag.
        /// </summary>
        private async void ExecuteUserSignInSignUpCommand(object obj)
        {
            Logger.LogEvent("User has pressed the sign in sign up button", nameof(ExecuteUserSignInSignUpCommand), nameof(LoginSignupViewModel), "");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {

                    // A cached country with an empty or missing name counts as no country.
                    var selectedCountry = await Authentication.GetUserCountryFromCache();

                    if (string.IsNullOrEmpty(selectedCountry?.Name))
                    {
                        selectedCountry = null;

                        var param = new NavigationParameters();
                        param.Add("mode", ESelectCountryMode.AutoPopup);

                        // The picker is opened in auto-popup mode so that OnNavigatedTo starts
                        // this command again once a country comes back. The return below still
                        // runs the finally block, which re-enables navigation.
                        await NavigationService.NavigateAsync("DialogCountryPicker", param);

                        return;
                    }

                    // Any earlier session is signed out and both caches are cleared before signing
                    // in, so no data from a previous account survives into the new session.
                    IsBusy = true;
                    await _authenticationService.SignOutAsync();
                    await BlobCache.LocalMachine.InvalidateAll();
                    await BlobCache.UserAccount.Invalidate("CurrentUser");

                    // The status bar is hidden during interactive sign-in. The finally block shows
                    // it again if SignInAsync throws.
                    DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();
                    var userContext = await _authenticationService.SignInAsync();
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();

                    // The service-role check that follows throws UnauthorizedAccessException, and
                    // that exception has its own catch with an error dialog and sign-out.
                    _logonResult = await UpdateUserInfo(userContext.AuthenticationResult);


                    // Checking User Role
                    if (_logonResult.User.UserRole == "Service")
                        throw new UnauthorizedAccessException();

                    // IsActive is numeric: 1 means active and 0 means blocked. Any other value,
                    // for example 2, throws a plain Exception. It is not an MsalException, so the
                    // general catch logs it, shows the login error and signs out.
                    switch (_logonResult.User.IsActive)
                    {
                        //user active
                        case 1:
                            Logger.LogEvent($"User status: {UserStatus.Active}.", nameof(ExecuteUserSignInSignUpCommand), nameof(LoginSignupViewModel), "");

                            // Without accepted terms, the terms dialog is shown, and its answer
                            // returns later through OnNavigatedTo under termsResult.
                            if (_logonResult.User.TermsAccepted)
                            {
                                // Navigate home
                                await DoNavigation();
                            }
                            else
                            {
                                // show terms
                                await NavigationService.NavigateAsync($"DialogMessageTerms");
                            }
                            break;

                        //user inactive
                        case 0:
                            Logger.LogEvent($"User status: {UserStatus.Blocked}.", nameof(ExecuteUserSignInSignUpCommand), nameof(LoginSignupViewModel), "");

                            // The blocked-account dialog has two paragraphs, the detail text and a
                            // support contact with a mail link, and a single OK button.
                            var dialogMessageBlocked = CommonDialogContentTypes.GetMultiParagrah();
                            dialogMessageBlocked.TextCollection.Add(new Paragraph { Text = LanguageResources.AccountBlockedDetail });
                            dialogMessageBlocked.TextCollection.Add(new Paragraph { Text = LanguageResources.ContactSupport, Link = "mailto:support@heatingsupport.example" });

                            var commonDialogConfig = new CommonDialogConfig(dialogMessageBlocked, nameof(ExecuteUserSignInSignUpCommand));
                            commonDialogConfig.TitleText = LanguageResources.AccountBlocked;
                            commonDialogConfig.Image = "gr_pop_error";
                            commonDialogConfig.Buttons = new System.Collections.Generic.List<DialogButton> { new DialogButton { ButtonText = LanguageResources.OKUppercase } };

                            var param = new NavigationParameters();
                            param.Add("commonDialogConfig", commonDialogConfig);

                            await NavigationService.NavigateAsync("CommonDialog", param);

                            // The session is ended after the blocked dialog has been navigated to,
                            // so a blocked user is never left signed in.
                            await SignOut();
                            break;

                        default:
                            Logger.LogEvent($"User status: Invalid", nameof(ExecuteUserSignInSignUpCommand), nameof(LoginSignupViewModel), "");
                            // The invalid status value is included in the message for the log.
                            throw new Exception($"User status not valid: {_logonResult.User.IsActive}.");
                    }

                }
                catch (SystemBrowserNotAvailableException)
                {

                    // Raised when no suitable system browser is available for the interactive
                    // sign-in. The user gets a specific message and the partial session is
                    // cleared.
                    Logger.LogEvent("User does not have browser with custom tabs - so popup", nameof(ExecuteUserSignInSignUpCommand), nameof(LoginSignupViewModel), "");
                    await ShowSimpleDialogMessage(_dialogMessages.ErrorLoggingInNoSystemBrowser, true);


                    await SignOut();
                }
                catch (UnauthorizedAccessException)
                {
                    // Reached only through the service-role check above.
                    Logger.LogEvent("SERVICE ENGINEER TRIED TO LOGIN", nameof(ExecuteUserSignInSignUpCommand), nameof(LoginSignupViewModel), "");
                    await ShowSimpleDialogMessage(_dialogMessages.ErrorLoggingIn, true);
                    await SignOut();
                }
                catch (Exception ex)
                {
                    // An error whose message contains this code does not show a login error. The
                    // password reset flow starts instead, after a 500 ms pause.
                    if (ex.Message.Contains("AADB2C90118"))
                    {
                        await Task.Delay(500);
                        await OnPasswordReset();
                    }
                    else if ((ex as MsalException)?.ErrorCode != MsalError.AuthenticationCanceledError && (ex as MsalException)?.ErrorCode != MsalError.AccessDenied)
                    {
                        // MSAL cancellation and access-denied errors end silently. Any non-MSAL
                        // exception has a null ErrorCode, which matches neither, so it is logged
                        // and reported.
                        Logger.LogException(ex, nameof(ExecuteUserSignInSignUpCommand), nameof(LoginSignupViewModel), "");
                        await ShowSimpleDialogMessage(_dialogMessages.ErrorLoggingIn, true);
                        await SignOut();
                    }
                }
                finally
                {
                    // Repeats the status-bar restore because the sign-in call may have thrown
                    // while the bar was hidden.
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                    IsBusy = false;
                }

            }
        }

        /// <summary>
        /// Clears this view model's logon state, the app's saved properties, the authentication
        /// session and the cached data. Every exception is swallowed, so callers always continue
        /// after it.
        /// </summary>
        private async Task SignOut()
        {
            Logger.LogEvent("Executing SignOut.", nameof(SignOut), nameof(LoginSignupViewModel), "");
            try
            {
                _logonResult = null;
                IsBusy = false;
                // The cleared property dictionary is persisted straight away, so nothing from the
                // old session is reloaded on the next start.
                Application.Current.Properties.Clear();
                await Application.Current.SavePropertiesAsync();

                try
                {
                    // If this fails - it's not an issue - most likely cause is that the user does not have a valid login session anymore anyway.
                    await _authenticationService.SignOutAsync();
                }
                catch { }
                // Clears all local-machine data and the cached current user, matching the wipe
                // done before each sign-in.
                BlobCache.LocalMachine.InvalidateAll();
                BlobCache.UserAccount.Invalidate("CurrentUser");
            }
            catch { }
        }

        /// <summary>
        /// Runs the password reset flow with the status bar hidden. It is reached from the sign-in
        /// error path and from the help menu. A missing browser gets a message, and any other
        /// failure is ignored. The finally block always restores the status bar and clears IsBusy.
        /// </summary>
        private async Task OnPasswordReset()
        {
            Logger.LogEvent("Executing OnPasswordReset.", nameof(OnPasswordReset), nameof(LoginSignupViewModel), "");
            try
            {
                DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();

                await _authenticationService.ResetPasswordAsync();
            }
            catch (SystemBrowserNotAvailableException ex)
            {
                // If the user does not have a browser with tabs - at least display some sort of info message - otherwise nothing happens when they press this.
                Logger.LogEvent("User does not have brower with custom tabs - so popup", nameof(OnPasswordReset), nameof(LoginSignupViewModel), "");
                await ShowSimpleDialogMessage(_dialogMessages.ErrorLoggingInNoSystemBrowser, true);
            }
            catch
            {
                // don't need to do anything - the fact that it's been cancelled is normal - so dont show a dialog
            }
            finally
            {

                // Show status bar again
                DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();

                IsBusy = false;
            }
        }

        /// <summary>
        /// Same pattern as the password reset, applied to changing the phone number. Every failure
        /// is silent.
        /// </summary>
        private async Task OnPhoneNumberReset()
        {
            try
            {
                DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();

                await _authenticationService.ResetPhoneNumberAsync();
            }
            catch
            {
                // no need to notify the user of a failed cancellation
            }
            finally
            {
                // Show status bar again
                DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();

                IsBusy = false;
            }
        }

        /// <summary>
        /// Wraps the password reset in the CanNavigate guard so that it cannot start twice while
        /// the reset is in progress.
        /// </summary>
        private async void ForgotPassword()
        {
            if (CanNavigate)
            {
                // Prevent multiple navigation while waiting for user input
                CanNavigate = false;

                try
                {
                    await OnPasswordReset();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ForgotPassword), nameof(LoginSignupViewModel));
                }
                finally
                {
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Runs the phone number change behind the CanNavigate guard and logs any error that
        /// escapes it.
        /// </summary>
        private async Task ChangePhoneNumber()
        {
            if (CanNavigate)
            {
                // Prevent multiple navigation while waiting for user input
                CanNavigate = false;

                try
                {
                    await OnPhoneNumberReset();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ChangePhoneNumber), nameof(LoginSignupViewModel));
                }
                finally
                {
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the contact URL from the constants in the system browser. An unresolvable or
        /// malformed URL makes the Uri constructor throw, and the error is logged.
        /// </summary>
        private async Task ContactUs()
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("User selected contact us button", nameof(ContactUs), typeof(LoginSignupViewModel).ToString(), "");

                    await Browser.OpenAsync(new Uri(await Constants.GetUrl("ContactUrl")));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ContactUs), nameof(LoginSignupViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Shows a bottom-aligned context menu of help actions with a cancel option. CanNavigate is
        /// restored once the dialog navigation completes.
        /// </summary>
        private async void ExecuteNeedHelpCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var config = new ContextDialogConfig(nameof(ExecuteNeedHelpCommand));
                    config.VerticalOptions = LayoutOptions.End;

                    config.ShowCancel = true;
                    config.CancelText = LanguageResources.Cancel;

                    var dialogItems = new ObservableCollection<ContextDialogItem>
                    {
                        new ContextDialogItem
                        {
                            // The picker is opened without a mode, so OnNavigatedTo only stores
                            // the chosen country and does not start sign-in.
                            Text = LanguageResources.ChangeCountry,
                            Action = new Func<Task>(async () => await NavigationService.NavigateAsync("DialogCountryPicker"))
                        }
                    };

                    // Some users only have social login and therefore don't support change number and password
                    if (!App.SocialLoginOnly)
                    {
                        // Users limited to social login see two items, change country and contact
                        // support. All other users see four, with phone change and password reset
                        // between those two.
                        dialogItems.Add(
                            new ContextDialogItem
                            {
                                Text = LanguageResources.ChangePhoneNumber,
                                Action = new Func<Task>(async () => await ChangePhoneNumber())
                            });

                        dialogItems.Add(
                            new ContextDialogItem
                            {
                                Text = LanguageResources.ForgotPassword,
                                Action = new Func<Task>(async () => await OnPasswordReset())
                            });
                    }

                    dialogItems.Add(
                        new ContextDialogItem
                        {
                            Text = LanguageResources.ContactSupportContext,
                            Action = new Func<Task>(async () => await ContactUs())
                        });

                    // The dialog page reads this configuration from the config key.
                    config.ContextItems = dialogItems;

                    var param = new NavigationParameters();
                    param.Add("config", config);

                    await NavigationService.NavigateAsync("CommonContextDialog", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteNeedHelpCommand), nameof(LoginSignupViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}

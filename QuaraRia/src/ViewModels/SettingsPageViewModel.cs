/*
 * Drives the settings tab. It shows the signed-in user's name, email, initials and an
 * unread-notification line, and it holds the commands behind each settings row: sign out, edit
 * profile, change password, delete account, change phone number, voice setup, and the
 * notifications, users, info, help and privacy pages. Each command handler checks CanNavigate,
 * sets it false while its work runs and sets it true again in a finally block, so a second tap is
 * ignored until the first finishes. The IsActiveChanged handlers load the cached user and
 * subscribe to unread-count messages when the tab becomes active, and unsubscribe when it goes
 * inactive; _isSubscribedToMessages keeps those two calls paired. Deleting an account takes two
 * steps: the delete command opens a dialog page, and DeleteAccount runs only when navigation
 * returns here with deleteAccountDialog set to "Button2".
 */
using Acr.UserDialogs;
using QuaraRia.Configuration;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using Microsoft.Identity.Client;
using MobileControls.Common.Utils;
using Logger = MobileControls.Common.Utils.Logger;
using MobileControls.Models;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using QuaraRia.Common.Utils;
using MobileControls.Model.ControlModels;
using Prism;
using Prism.Common;

/// <summary>
/// Defines the <see cref="QuaraRia.ViewModels.SettingsPageViewModel" />
/// </summary>
namespace QuaraRia.ViewModels
{
    /// <summary>
    /// Defines the <see cref="SettingsPageViewModel" />
    /// </summary>
    public class SettingsPageViewModel : TabBaseViewModel
    {
        /// <summary>
        /// Defines the _apiService
        /// </summary>
        private readonly IAPIService _apiService;

        /// <summary>
        /// Defines the _authenticationService
        /// </summary>
        private readonly IAuthenticationService _authenticationService;

        /// <summary>
        /// Defines the _configuration
        /// </summary>
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Defines the _dialogMessages
        /// </summary>
        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Defines the _isMobileUser
        /// </summary>
        private bool _isMobileUser;

        /// <summary>
        /// Defines the _isSubscribedToMessages
        /// </summary>
        private bool _isSubscribedToMessages = false;

        /// <summary>
        /// Defines the _newNotifications
        /// </summary>
        private string _newNotifications = string.Empty;

        /// <summary>
        /// Defines the _showForgotPassword
        /// </summary>
        private bool _showForgotPassword = false;

        /// <summary>
        /// Defines the _usersEmail
        /// </summary>
        private string _usersEmail;

        /// <summary>
        /// Defines the _usersInitials
        /// </summary>
        private string _usersInitials;

        /// <summary>
        /// Defines the _usersName
        /// </summary>
        private string _usersName;

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsPageViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">The <see cref="INavigationService"/></param>
        /// <param name="apiService">The <see cref="IAPIService"/></param>
        /// <param name="dialogMessages">The <see cref="DialogMessages"/></param>
        /// <param name="configuration">The <see cref="Configuration"/></param>
        /// <param name="authenticationService">The <see cref="IAuthenticationService"/></param>
        public SettingsPageViewModel(
            INavigationService navigationService,
            IAPIService apiService,
            DialogMessages dialogMessages,
            IConfiguration configuration,
            IAuthenticationService authenticationService)
            : base(navigationService)
        {
            // The injected services are stored before any command is built, because the command
            // handlers and the IsActiveChanged handlers read these fields when they run.
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            _configuration = configuration;
            _authenticationService = authenticationService;

            // Setup command bindings

            SignOutCommand = new Command(ExecuteSignOutCommand);
            // Each command wraps a handler with an object parameter. The handlers ignore that
            // parameter and rely on CanNavigate to stop re-entry.
            EditProfileCommand = new Command(ExecuteEditProfileCommand);
            ChangePasswordCommand = new Command(ExecuteChangePasswordCommand);
            DeleteAccountCommand = new Command(ExecuteDeleteAccountCommand);
            NavigateToNotificationsCommand = new Command(LaunchNotificationsPage);
            NavigateToUsersCommand = new Command(LaunchUsersPage);
            NavigateToInfoCommand = new Command(LaunchInfoPage);
            // LaunchHelpPage returns a Task, so it is wrapped in an async lambda to fit Command's
            // Action signature. The null argument is never read.
            NavigateToHelpCommand = new Command(async () => await LaunchHelpPage(null));
            PrivacyAndTermsCommand = new Command(LaunchPrivacy);
            ChangePhoneNumber = new Command(ExecuteChangePhoneNumber);
            NavigateToVoiceSetupCommand = new Command(ExecuteNavigateToVoiceSetupCommand);

            // Both handlers subscribe to the same IsActiveChanged event and both run on every
            // change. Each one tests IsActive itself, so only the True handler acts on activation
            // and only the False handler acts on deactivation.
            IsActiveChanged += HandleIsActiveTrue;
            IsActiveChanged += HandleIsActiveFalse;

            // The overlay text comes from configuration. Visibility is read from the
            // ShowEnvironmentOverlay preference and defaults to true when that key has never been
            // stored.
            Environment = _configuration.EnvironmentOverlay;
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
        }

        /// <summary>
        /// Gets or sets SignOutCommand.
        /// </summary>
        public ICommand SignOutCommand { get; set; }

        /// <summary>
        /// Gets or sets EditProfileCommand
        /// </summary>
        public ICommand EditProfileCommand { get; set; }

        /// <summary>
        /// Gets or sets ChangePasswordCommand
        /// </summary>
        public ICommand ChangePasswordCommand { get; set; }

        /// <summary>
        /// Gets or sets DeleteAccountCommand
        /// </summary>
        public ICommand DeleteAccountCommand { get; set; }

        /// <summary>
        /// Gets or sets NavigateToNotificationsCommand
        /// </summary>
        public ICommand NavigateToNotificationsCommand { get; set; }

        /// <summary>
        /// Gets or sets NavigateToUsersCommand
        /// </summary>
        public ICommand NavigateToUsersCommand { get; set; }

        /// <summary>
        /// Gets or sets NavigateToInfoCommand
        /// </summary>
        public ICommand NavigateToInfoCommand { get; set; }

        /// <summary>
        /// Gets or sets NavigateToHelpCommand
        /// </summary>
        public ICommand NavigateToHelpCommand { get; set; }

        /// <summary>
        /// Gets or sets PrivacyAndTermsCommand
        /// </summary>
        public ICommand PrivacyAndTermsCommand { get; set; }

        /// <summary>
        /// Opens the voice setup landing page through ExecuteNavigateToVoiceSetupCommand, guarded
        /// by CanNavigate like the other navigation commands.
        /// </summary>
        public ICommand NavigateToVoiceSetupCommand { get; set; }

        /// <summary>
        /// Gets or sets ChangePhoneNumber Command
        /// </summary>
        public ICommand ChangePhoneNumber { get; set; }

        /// <summary>
        /// Gets or sets UsersName
        /// </summary>
        public string UsersName
        {
            // Filled by HandleIsActiveTrue from the cached user's FullName each time the tab
            // becomes active.
            get { return _usersName; }
            set { SetProperty(ref _usersName, value); }
        }

        /// <summary>
        /// Gets or sets UsersEmail
        /// </summary>
        public string UsersEmail
        {
            // Filled from the cached user's EmailAddress on activation, at the same point as
            // UsersName.
            get { return _usersEmail; }
            set { SetProperty(ref _usersEmail, value); }
        }

        /// <summary>
        /// Gets or sets UsersInitials
        /// </summary>
        public string UsersInitials
        {
            // Two letters built from the first character of FirstName and of LastName, for example
            // "Ana" and "Lee" give "AL".
            get { return _usersInitials; }
            set { SetProperty(ref _usersInitials, value); }
        }

        /// <summary>
        /// Gets or sets NewNotifications
        /// </summary>
        public string NewNotifications
        {
            // Holds a count followed by localized text when there are unread notifications, for
            // example "3 " plus LanguageResources.NewNotifications, and an empty string when the
            // count is zero or less.
            get { return _newNotifications; }
            set { SetProperty(ref _newNotifications, value); }
        }

        /// <summary>
        /// Gets or sets IsMobileUser
        /// </summary>
        public bool IsMobileUser
        {
            // Copied from App.IsMobileUser on each activation, so it reflects the app state at the
            // last time the tab became active.
            get => _isMobileUser;
            set => SetProperty(ref _isMobileUser, value);
        }

        /// <summary>
        /// Gets or sets ShowForgotPassword
        /// </summary>
        public bool ShowForgotPassword
        {
            // True only when the account is neither a mobile user nor a social login. It is
            // recomputed on each activation from the same App flags as IsMobileUser.
            get => _showForgotPassword;
            set => SetProperty(ref _showForgotPassword, value);
        }

        /// <summary>
        /// The Initialize
        /// </summary>
        /// <param name="parameters">The <see cref="INavigationParameters"/></param>
        public override void Initialize(INavigationParameters parameters)
        {
            // After the base initialization, the "temp_circle" resource is preloaded with a solid
            // tint so it is already cached when the page draws it.
            base.Initialize(parameters);

            try
            {
                // If ImageService.Instance is null, tp is null and the null-conditional calls skip
                // the tint and the preload. Any exception from loading is logged so Initialize
                // still completes.
                TaskParameter tp = ImageService.Instance?.LoadCompiledResource("temp_circle");
                tp?.Transformations.Add(new TintTransformation() { EnableSolidColor = true, HexColor = "#FFF2F2F6" });
                tp?.Preload();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// The OnNavigatedTo
        /// </summary>
        /// <param name="parameters">The <see cref="Prism.Navigation.INavigationParameters"/></param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Because this is async void, an exception escaping the awaited DeleteAccount would
            // not reach the caller. The try/catch logs it here instead.
            base.OnNavigatedTo(parameters);

            try
            {
                // Only a deleteAccountDialog value of exactly "Button2" starts the deletion. A
                // missing key or any other value leaves the account untouched.
                if (parameters.ContainsKey("deleteAccountDialog"))
                {
                    var dialogMessage = parameters.GetValue<string>("deleteAccountDialog");
                    if (dialogMessage == "Button2")
                    {
                        {
                            await DeleteAccount();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Handle logout
        /// </summary>
        public void SignOut()
        {
            // The try covers only the call that queues work on the main thread. The sign-out
            // itself runs later inside the queued lambda.
            Logger.LogEvent("Executing SignOut.");

            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                    {
                        // The loading overlay stays up until App.SignOutUser completes. Disposing
                        // it at the end of the using block removes it, and the success event is
                        // logged only after that.
                        using (_dialogs.Loading(LanguageResources.SigningOut, null, null, true, MaskType.Gradient))
                        {
                            await (Application.Current as App).SignOutUser();
                        }
                        Logger.LogEvent("Successfully signed out user");
                    });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Calls the API and maps its integer result. 0 and 2 both sign out, 1 throws so
        /// HandleError shows _dialogMessages.DeleteAccount_Error, and any other value leaves the
        /// user signed in with no message. For example, a result of 2 logs "Result: 2." and then
        /// calls SignOut.
        /// </summary>
        public async Task DeleteAccount()
        {
            {
                try
                {
                    // The Deleting overlay is disposed when the using block exits, including when
                    // case 1 throws. That means it is gone before HandleError runs.
                    using (_dialogs.Loading(LanguageResources.Deleting, null, null, true, MaskType.Gradient))
                    {
                        Logger.LogEvent("Calling API delete account for user");
                        int result = await _apiService.DeleteAccount();
                        Logger.LogEvent($"Successfully returned from API. Result: {result}.");

                        switch (result)
                        {
                            case 0:
                            case 2:
                                // SignOut only queues its work and returns, so this overlay closes
                                // first and SignOut then shows its own SigningOut overlay on the
                                // main thread.
                                SignOut();
                                break;
                            case 1:
                                throw new Exception("Could not delete B2C record");
                        }
                    }
                }
                catch (Exception exception)
                {
                    HandleError(exception, "DeleteAccount", "SettingsPageViewModel", _dialogMessages.DeleteAccount_Error);
                }
            }
        }

        /// <summary>
        /// Handle launching the privacy and terms page
        /// </summary>
        /// <param name="obj">The <see cref="object"/></param>
        public async void LaunchPrivacy(object obj)
        {
            Logger.LogEvent("User has pressed the privacy page button");

            // The privacy page is opened only if no other guarded action is running. CanNavigate
            // is restored in finally even if NavigateAsync throws.
            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.NavigateAsync("PrivacyAndTermsPage");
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
        /// The HandleIsActiveTrue
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="args">The args<see cref="EventArgs"/></param>
        private async void HandleIsActiveTrue(object sender, EventArgs args)
        {
            // Messages are subscribed before the awaited cache lookup, so unread-count updates
            // that arrive while the user is loading still reach UpdateNotificationBadgeVisibility.
            if (IsActive)
            {
                try
                {
                    SubscribeToMessages();

                    ShowForgotPassword = !App.IsMobileUser && !App.AccountIsSocialLogin;
                    IsMobileUser = App.IsMobileUser;

                    // A null user from the cache throws on the next line. The catch logs it, and
                    // the name, email, initials and badge then keep their earlier values.
                    User currUser = await Authentication.GetUserFromCache();

                    UsersName = currUser.FullName;
                    UsersEmail = currUser.EmailAddress;
                    // An empty or null FirstName or LastName makes Substring throw after UsersName
                    // and UsersEmail are already set. The badge update below is then skipped, and
                    // the exception is logged.
                    UsersInitials = $"{currUser.FirstName.Substring(0, 1)}{currUser.LastName.Substring(0, 1)}";

                    // The badge is seeded from the stored UnreadNotifications preference,
                    // defaulting to 0, so it shows a count even before any new message arrives.
                    UpdateNotificationBadgeVisibility(new UnreadNotificationCountMessage
                    {
                        UnreadNotifications = Preferences.Get("UnreadNotifications", 0),
                    });
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        /// <summary>
        /// The HandleIsActiveFalse
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="args">The args<see cref="EventArgs"/></param>
        private void HandleIsActiveFalse(object sender, EventArgs args)
        {
            // Dropping the subscription while the tab is inactive stops badge updates from
            // reaching this instance until HandleIsActiveTrue subscribes again.
            if (!IsActive)
            {
                UnsubscribeFromMessageCenterMessages();
            }
        }

        /// <summary>
        /// The MessagingCenter Method listens out for the number of unread notifications. This is used to update the badge.
        /// </summary>
        private void SubscribeToMessages()
        {
            Logger.LogEvent("Executing SubscribeToMessages.");

            try
            {
                // The flag keeps one subscription per instance across repeated activations. It is
                // set only after Subscribe returns without throwing.
                if (!_isSubscribedToMessages)
                {
                    MessagingCenter.Subscribe<UnreadNotificationCountMessage>(this, "UnreadNotificationCountMessage", UpdateNotificationBadgeVisibility);
                    _isSubscribedToMessages = true;
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, "SubscribeToMessages", "SettingsPageViewModel");
            }
        }

        /// <summary>
        /// The UnsubscribeFromMessageCenterMessages
        /// </summary>
        private void UnsubscribeFromMessageCenterMessages()
        {
            Logger.LogEvent("Executing UnsubscribeFromMessageCenterMessages.");

            try
            {
                if (_isSubscribedToMessages)
                {
                    // Unsubscribe uses the same subscriber and message name as the Subscribe call,
                    // and the flag is cleared so the next activation subscribes again.
                    MessagingCenter.Unsubscribe<UnreadNotificationCountMessage>(this, "UnreadNotificationCountMessage");
                    _isSubscribedToMessages = false;
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, "UnsubscribeFromMessageCenterMessages", "SettingsPageViewModel");
            }
        }

        /// <summary>
        /// The message handler for updating the number of the unread badge.
        /// </summary>
        /// <param name="sender">The <see cref="UnreadNotificationCountMessage"/></param>
        private void UpdateNotificationBadgeVisibility(UnreadNotificationCountMessage sender)
        {
            // The log uses a null-conditional read, so a null message logs an empty count here.
            Logger.LogEvent($"Executing {nameof(UpdateNotificationBadgeVisibility)}.  Number of new notifications: {sender?.UnreadNotifications}");

            try
            {
                // The property change is posted to the main thread because bound properties feed
                // the UI and messages may be sent from any thread. For example,
                // UnreadNotifications 5 gives "5 " plus the localized text, and 0 gives an empty
                // string.
                Device.BeginInvokeOnMainThread(() =>
                {
                    NewNotifications =
                        sender.UnreadNotifications > 0 ? $"{sender.UnreadNotifications} {LanguageResources.NewNotifications}"
                            : string.Empty;
                });
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
        }

        /// <summary>
        /// The ExecuteSignOutCommand
        /// </summary>
        /// <param name="obj">The  obj<see cref="object"/></param>
        private async void ExecuteSignOutCommand(object obj)
        {
            Logger.LogEvent("User has pressed the sign out button");

            if (CanNavigate == true)
            {
                try
                {
                    CanNavigate = false;

                    // The sign-out confirmation is not shown directly. A CommonDialogConfig is
                    // built with localized title and message, an empty error code and this
                    // method's name as the source.
                    CommonDialogConfig config = new CommonDialogConfig(title: LanguageResources.SignOutTitle,
                                                                   message: LanguageResources.SignOutMessage,
                                                                   errorCode: string.Empty,
                                                                   source: nameof(ExecuteSignOutCommand));

                    // The Cancel button has no action. The SignOut button calls SignOut and
                    // returns a completed task, because SignOut only queues its work.
                    List<DialogButton> configButtons = new List<DialogButton>();
                    configButtons.Add(new DialogButton() { ButtonText = LanguageResources.Cancel });
                    configButtons.Add(new DialogButton()
                    {
                        ButtonText = LanguageResources.SignOut,
                        ButtonAction = () =>
                        {
                            SignOut();
                            return Task.CompletedTask;
                        }
                    });

                    config.Buttons = configButtons;

                    // The config travels to the CommonDialog page under the "commonDialogConfig"
                    // key.
                    NavigationParameters navigationParameters = new NavigationParameters { { "commonDialogConfig", config } };
                    INavigationParameters commonDialogParamApplianceId = navigationParameters;

                    // CanNavigate is restored once NavigateAsync finishes pushing the dialog, not
                    // when the user picks a button. The choice is carried out by the button
                    // action.
                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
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
        /// The ExecuteEditProfileCommand
        /// </summary>
        /// <param name="obj">The  obj<see cref="object"/></param>
        private async void ExecuteEditProfileCommand(object obj)
        {
            Logger.LogEvent("User has pressed the edit profile button");

            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.NavigateAsync("EditProfilePage");
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The ExecuteChangePasswordCommand
        /// </summary>
        /// <param name="obj">The <see cref="object" /></param>
        private async void ExecuteChangePasswordCommand(object obj)
        {
            Logger.LogEvent("User has pressed the change password button");

            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    // The status bar is hidden while the password reset flow runs. The finally
                    // block shows it again on success, cancellation or error.
                    DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();

                    await _authenticationService.ResetPasswordAsync();
                }
                catch (SystemBrowserNotAvailableException)
                {
                    // When no system browser is available, the user gets the no-system-browser
                    // dialog instead of a logged exception.
                    Logger.LogEvent("User does not have brower with custom tabs - so popup");
                    await ShowSimpleDialogMessage(_dialogMessages.ErrorLoggingInNoSystemBrowser, true);
                }
                catch (Exception ex)
                {
                    // MSAL errors with code authentication_canceled or access_denied are not
                    // logged. Exceptions that are not MsalException give a null ErrorCode, which
                    // differs from both codes, so they are logged.
                    if ((ex as MsalException)?.ErrorCode != "authentication_canceled" && (ex as MsalException)?.ErrorCode != "access_denied")
                    {
                        Logger.LogException(ex);
                    }
                }
                finally
                {
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The ExecuteDeleteAccountCommand
        /// </summary>
        /// <param name="obj">The  obj<see cref="object"/></param>
        private async void ExecuteDeleteAccountCommand(object obj)
        {
            Logger.LogEvent("User has pressed the delete account button");

            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    // The delete dialog opens only when Connectivity reports internet access.
                    // Without it the tap does nothing, and CanNavigate is still reset in finally.
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // The user's choice on this dialog page comes back through OnNavigatedTo
                        // as the deleteAccountDialog parameter.
                        await NavigationService.NavigateAsync("DialogDeleteAccount");
                    }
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
        /// The LaunchNotificationsPage
        /// </summary>
        /// <param name="obj">The  obj<see cref="object" /></param>
        private async void LaunchNotificationsPage(object obj)
        {
            Logger.LogEvent($"Executing LaunchNotificationsPage.");

            // The command overload only logs and delegates. The CanNavigate guard and the
            // navigation live in the Task-returning overload below.
            await LaunchNotificationsPage();
        }

        /// <summary>
        /// The LaunchNotificationsPage
        /// </summary>
        private async Task LaunchNotificationsPage()
        {
            Logger.LogEvent("User has pressed the notifications button");

            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters();
                    // loadNotifications set to true is passed so that NotificationsPage gets a
                    // flag asking it to load its list on arrival.
                    param.Add("loadNotifications", true);

                    await NavigationService.NavigateAsync("NotificationsPage", param);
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
        /// The LaunchUsersPage
        /// </summary>
        /// <param name="obj">The  obj<see cref="object" /></param>
        private async void LaunchUsersPage(object obj)
        {
            Logger.LogEvent("User has pressed the users button");

            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    var usersparam = new NavigationParameters();
                    // loadUsers set to true is passed to UsersPage in the same way the
                    // notifications page gets loadNotifications.
                    usersparam.Add("loadUsers", true);

                    await NavigationService.NavigateAsync("UsersPage", usersparam);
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
        /// The LaunchInfoPage
        /// </summary>
        /// <param name="obj">The <see cref="object"/></param> 
        private async void LaunchInfoPage(object obj)
        {
            Logger.LogEvent("User has pressed the info page button");

            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    // The info page is opened with no parameters, under the same CanNavigate guard
                    // as the other pages.
                    await NavigationService.NavigateAsync("InfoPage");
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
        /// The ExecuteNavigateToVoiceSetupCommand
        /// </summary>
        /// <param name="obj">The <see cref="object" /></param>
        private async void ExecuteNavigateToVoiceSetupCommand(object obj)
        {
            Logger.LogEvent("User has pressed the voice setup button");

            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    // Navigates to the VoiceSetupLanding page. Any failure is logged and
                    // CanNavigate is restored in finally.
                    await NavigationService.NavigateAsync("VoiceSetupLanding");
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
        /// The LaunchHelpPage
        /// </summary>
        /// <param name="obj">The <see cref="object"/></param> 
        private async Task LaunchHelpPage(object obj)
        {
            Logger.LogEvent("User has pressed the help page button. Launching FAQUrl in browser.");

            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    // The FAQ address is fetched with Constants.GetUrl("FAQUrl") and opened in the
                    // browser. A value that Uri cannot parse throws, and the catch logs it.
                    await Browser.OpenAsync(new Uri(await Constants.GetUrl("FAQUrl")));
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
        /// The ExecuteChangePhoneNumber
        /// </summary>
        /// <param name="obj">The <see cref="object"/></param>
        private async void ExecuteChangePhoneNumber(object obj)
        {
            if (CanNavigate == true)
            {
                CanNavigate = false;

                try
                {
                    // Errors raised inside OnPhoneNumberReset are caught there, so this catch only
                    // sees failures outside that method. The status bar is shown again in both
                    // finally blocks.
                    await OnPhoneNumberReset();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The OnPhoneNumberReset
        /// </summary>
        private async Task OnPhoneNumberReset()
        {
            try
            {
                // The status bar is hidden while the phone reset flow runs and shown again in
                // finally, whether the reset succeeds or fails.
                DependencyService.Get<IStatusBarStyleManager>().HideStatusBar();

                // Three steps run in order: reset the number through the authentication service,
                // save the new number through the API, then update the cached user. If the API
                // returns null, the cache is left unchanged.
                UserContext userContext = await _authenticationService.ResetPhoneNumberAsync();

                UserContext databaseContext = await _apiService.UpdatePhoneNumber(userContext.PhoneNumber);
                if (databaseContext != null)
                {
                    // Reached only when the API returned a context. The cached user is then
                    // refreshed so later activations show the stored number.
                    Logger.LogEvent(string.Format($"User returned from API"), nameof(OnPhoneNumberReset), typeof(SettingsPageViewModel).ToString());

                    User currUser = await Authentication.GetUserFromCache();
                    // The cache takes the phone number returned by the API rather than the one
                    // from the authentication context, so it holds the value the backend saved.
                    currUser.PhoneNumber = databaseContext.PhoneNumber;
                    await Authentication.UpdateUserInCache(currUser);
                }
            }
            catch
            {
            }
            finally
            {
                // Any exception from the three steps above ends in the empty catch with no log
                // entry. The status bar is still restored here.
                DependencyService.Get<IStatusBarStyleManager>().ShowStatusBar();
            }
        }
    }
}

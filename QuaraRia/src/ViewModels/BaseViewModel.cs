/*
 * Base view model for the app's Prism pages: it holds shared bindable state (busy, navigation
 * lock, environment overlay, page activity), logs page creation and navigation, and offers helpers
 * to the derived view models. Errors passed to HandleError are sorted by exception type into
 * sign-out, a return to the root or overview page, or an optional dialog plus a log entry. Dialogs
 * are shown by navigating to dialog pages with their configuration in the navigation parameters.
 * It also disconnects Bluetooth LE devices and rewrites appliance connection flags in the Akavache
 * zone cache. The constructor subscribes to the environment-overlay message and Destroy removes
 * that subscription, with a flag keeping the two in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using QuaraRia.Model;
using QuaraRia.Resx;
using QuaraRia.Views;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Plugin.BLE;
using Prism.Mvvm;
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Exception = System.Exception;

namespace QuaraRia.ViewModels
{
    public class BaseViewModel : BindableBase, INavigationAware, INavigatedAware, IInitialize, IDestructible, IApplicationLifecycleAware
    {
        #region Fields

        /// <summary>
        /// Taken from the UserDialogs.Instance singleton in the constructor; used for toasts here
        /// and handed to the App when returning to the root or overview page.
        /// </summary>
        protected readonly IUserDialogs _dialogs;

        private bool _isBusy;

        /// <summary>
        /// Starts true; cleared only while a confirmed cancel runs its GoBackAsync.
        /// </summary>
        private bool _canNavigate = true;

        private string _environment = string.Empty;

        private bool _environmentVisible = false;

        /// <summary>
        /// Starts true; OnNavigatedTo sets it back to true and OnNavigatedFrom may clear it.
        /// </summary>
        private bool _pageIsActive = true;

        /// <summary>
        /// Records whether the MessagingCenter subscription is live, so subscribe and unsubscribe
        /// each act once.
        /// </summary>
        private bool _subscribedToMessages = false;

        #endregion

        #region Constructor(s)

        public BaseViewModel(INavigationService navigationService)
        {
            NavigationService = navigationService;
            _dialogs = UserDialogs.Instance;
            // Subscribes at construction, so every derived view model reacts to
            // environment-overlay messages until Destroy runs.
            SubscribeToMessageCenterMessages();
        }

        #endregion

        #region Properties
        public bool IsBusy
        {
            get => _isBusy;
            // BindableBase.SetProperty raises PropertyChanged only when the new value differs from
            // the stored one; the other properties here work the same way.
            set => SetProperty(ref _isBusy, value);
	    }

        public bool CanNavigate
        {
            get => _canNavigate;
            set => SetProperty(ref _canNavigate, value);
        }

        public string Environment
        {
            get => _environment;
            set => SetProperty(ref _environment, value);
        }

        public bool EnvironmentVisible
        {
            get => _environmentVisible;
            set => SetProperty(ref _environmentVisible, value);
        }

        public bool PageIsActive
        {
            get => _pageIsActive;
            set => SetProperty(ref _pageIsActive, value);
        }

        public bool IsAccessbilityEnabled
        {
            get
            {
                // Resolved through DependencyService on every read; the result is not cached, so a
                // change in the device's accessibility setting shows up on the next read.
                return DependencyService
                    .Get<IAccessibilityExtensions>()
                    .IsAccessibilityEnabled();
            }
        }

        protected INavigationService NavigationService { get; set; }

        #endregion

        #region Event Handling

        public virtual void OnResume()
        {
        }

        public virtual void OnSleep()
        {
        }

        public virtual void Destroy()
        {
            // Releases the subscription made in the constructor.
            UnsubscribeFromMessageCenterMessages();
        }

        public virtual void Initialize(INavigationParameters parameters)
        {
            // Splits the navigation URI so the last segment names the current page.
            string[] parts = NavigationService.GetNavigationUriPath().Split('/');

            // Keeps each string up to and including its last "?" and then strips it: for
            // "/Nav/Sites?id=3" the page part is "Sites?" made "Sites " and the path part is
            // "/Nav/Sites". When there is no "?", LastIndexOf gives -1, so both substrings are
            // empty.
            Logger.LogEvent("Page created: " + parts[parts.Length - 1].Substring(0, parts[parts.Length - 1].LastIndexOf("?", StringComparison.Ordinal) + 1).Replace("?", " ")
            + " Path: " + NavigationService.GetNavigationUriPath().Substring(0, NavigationService.GetNavigationUriPath().LastIndexOf("?", StringComparison.Ordinal) + 1).Replace("?", string.Empty));
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                // Work is queued to the main thread because it sets a bound property; the outer
                // catch only covers the queueing, while the inner catch covers the accessibility
                // lookup itself.
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        bool accessibilityRetVal = IsAccessbilityEnabled;
                        // The page counts as inactive only when accessibility is on and the
                        // platform is Android; every other case leaves it active.
                        PageIsActive = !(accessibilityRetVal && Device.RuntimePlatform == Device.Android);
                    }
                    catch
                    {
                        // If the accessibility service cannot be read, the page stays active
                        // rather than being hidden.
                        PageIsActive = true;
                    }
                });
            }
            catch (System.Exception ex)
            {
                Logger.LogEvent("Could not check if we need to hide main page. " + ex.Message);
            }
            
        }

        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
            PageIsActive = true;
            string[] parts = NavigationService.GetNavigationUriPath().Split('/');
            Logger.LogEvent("Navigated to " + parts[parts.Length - 1] + ".");

            // A page may be opened with an "infoCardLink" parameter; the linked page is then
            // opened on the main thread rather than awaited inside this callback.
            if (parameters.ContainsKey("infoCardLink"))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    string pageToGoTo = parameters.GetValue<string>("infoCardLink");
                    await NavigationService.NavigateAsync(pageToGoTo);
                });
            }

            // The three tab root view models always ask for the tab bar to be shown.
            if (this is SitesPageNewViewModel || this is SchedulesListViewModel || this is SettingsPageViewModel)
            {
                MessagingCenter.Send<ShowHideTabBarMessage>(new ShowHideTabBarMessage() { ShowHideTabBar = true }, "ShowHideTabBarMessage");
            }
            else
            {
                // Other pages hide the tab bar only with Android accessibility on; otherwise no
                // message is sent and the tab bar keeps its last state.
                if (IsAccessbilityEnabled && Device.RuntimePlatform == Device.Android)
                {
                    MessagingCenter.Send<ShowHideTabBarMessage>(new ShowHideTabBarMessage() { ShowHideTabBar = false }, "ShowHideTabBarMessage");
                }
            }
        }

        public async Task CloseActiveBleConnectionsIfAny(bool clearAdapter = false)
        {
            try
            {
                var adapter = CrossBluetoothLE.Current.Adapter;
                // ToList copies the connected devices, so disconnecting inside the loop does not
                // change the sequence being enumerated; a null adapter gives null and skips the
                // loop.
                var connectedDevices = adapter?.ConnectedDevices.Select(x => x).ToList();

                if (connectedDevices != null)
                {
                    foreach (var device in connectedDevices)
                    {
                        try
                        {
                            // Devices with a null or empty name are left connected.
                            if (!string.IsNullOrEmpty(device.Name))
                            {
                                await adapter.DisconnectDeviceAsync(device);

                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed disconnect is logged and the loop moves on to the next
                            // device.
                            Logger.LogException(ex);
                        }
                    }
                }

                // The cached target device is cleared even when nothing was disconnected, as long
                // as no earlier step threw.
                BLE.BLECache.TargetBLEDevice = null;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// The form several view models call: the page is this view model.
        /// </summary>
        public void HandleError(Exception ex, string source = null, DialogMessage message = null, Guid siteIdToReturnTo = default) =>
            HandleError(ex, source, GetType().Name, message, siteIdToReturnTo);

        /// <summary>
        /// Never throws: the outer catch swallows everything. The work in each branch runs inside
        /// BeginInvokeOnMainThread lambdas, which the outer try cannot reach, so those lambdas
        /// carry their own try blocks.
        /// </summary>
        public void HandleError(Exception ex, string method, string page, DialogMessage message = null, Guid siteIdToReturnTo = default)
        {
            try
            {
                if (ex != null)
                {
                    // An expired session shows a toast and signs the user out, but only when the
                    // main page has a non-empty navigation stack.
                    if (ex is TokenFetchException)
                    {
                        Logger.LogEvent("User session has expired - returning to login page", $"{nameof(HandleError)}. - {method}.", page);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                if (Application.Current?.MainPage?.Navigation?.NavigationStack?.Count > 0)
                                {
                                    ShowToastMessage(LanguageResources.SessionExpiredDetail, 5000, "ic_danger");
                                    await (Application.Current as App).SignOutUser();
                                }
                            }
                            catch (Exception e)
                            {
                                Logger.LogException(e, $"{nameof(HandleError)}. - {method}.", page);
                            }
                        });
                    }
                    else if (ex is NoAccessException)
                    {
                        Logger.LogEvent("User access to site removed - returning to sites list", $"{nameof(HandleError)}. - {method}.", page);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                ShowToastMessage(LanguageResources.SiteAccessRemoved, 5000, "ic_danger");
                                await GoBackToRootOrOverview();
                            }
                            catch (Exception ee)
                            {
                                Logger.LogException(ee, $"{nameof(HandleError)}. - {method}.", page);
                            }
                        });
                    }
                    else if (ex is ItemNoLongerExistsException)
                    {
                        Logger.LogEvent("Item no longer exists - returning to sites list", $"{nameof(HandleError)}. - {method}.", page);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            try
                            {
                                await GoBackToRootOrOverview(siteIdToReturnTo);
                            }
                            catch (Exception ee)
                            {
                                Logger.LogException(ee, $"{nameof(HandleError)}. - {method}.", page);
                            }
                        });
                    }
                    else
                    {
                        // Any other exception shows the caller's dialog only when one was given,
                        // and is always logged.
                        if (message != null)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await ShowSimpleDialogMessage(message);
                            });
                        }

                        Logger.LogException(ex, $"{nameof(HandleError)}. - {method}.", page);
                    }
                }
                else
                {
                    // A null exception is only logged.
                    Logger.LogEvent("Exception was thrown but value was NULL", $"{nameof(HandleError)}. - {method}.", page);
                }
            }
            catch
            {
                // ignored
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Builds a one-button CommonDialog from the message; the button's colour comes from
        /// Color.FromHex on Button1TextColor.
        /// </summary>
        protected async Task ShowSimpleDialogMessage(DialogMessage message, bool showImage = true)
        {
            CommonDialogConfig commonDialogConfig = new CommonDialogConfig(message.Title, message.Detail, "");
            // The image is set only when the message has one and showImage is true; the
            // non-short-circuit & evaluates both sides, which has no side effects here.
            if (!string.IsNullOrEmpty(message.ImageSource) & showImage)
            {
                commonDialogConfig.Image = message.ImageSource;
            }

            List<DialogButton> buttons = new List<DialogButton>
            {

                new DialogButton
                {
                    ButtonText = message.Button1Text,
                    IsBold = message.Button1IsBold,
                    TextColor = Color.FromHex(message.Button1TextColor)
                }
            };

            commonDialogConfig.Buttons = buttons;
            commonDialogConfig.CloseWhenBackgroundIsClicked = message.CloseWhenBackgroundIsClicked;

            // The dialog page reads its configuration from the "commonDialogConfig" parameter key.
            INavigationParameters param = new NavigationParameters
            {
                { "commonDialogConfig", commonDialogConfig }
            };

            await NavigationService.NavigateAsync("CommonDialog", param);
        }

        /// <summary>
        /// Asks for confirmation before leaving the page: "No" has no action and only closes the
        /// dialog, while "Yes" logs each message and goes back.
        /// </summary>
        protected async Task ShowSimpleCancelConfirmationDialogMessage(List<string> logMessages, [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "")
        {
            CommonDialogConfig commonDialogConfig = new CommonDialogConfig(LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureYouWantToCancel, "");

            List<DialogButton> buttons = new List<DialogButton>
            {

                new DialogButton
                {
                    ButtonText = LanguageResources.NoUppercase,
                },

                new DialogButton
                {
                    ButtonText = LanguageResources.YesUppercase,
                    ButtonAction = async () =>
                    {
                        // CanNavigate is false while GoBackAsync runs and set back to true after
                        // it finishes.
                        CanNavigate = false;
                        // methodName is filled in by CallerMemberName with the calling method's
                        // name; the page is logged as the BaseViewModel type name, not the derived
                        // class.
                        foreach (string message in logMessages) Logger.LogEvent(message, methodName, typeof(BaseViewModel).ToString());
                        await NavigationService.GoBackAsync();
                        CanNavigate = true;
                    }
                }
            };

            commonDialogConfig.Buttons = buttons;

            INavigationParameters param = new NavigationParameters
            {
                { "commonDialogConfig", commonDialogConfig }
            };

            await NavigationService.NavigateAsync("CommonDialog", param);
        }

        /// <summary>
        /// Same dialog as the list overload, logging a single message when the user confirms.
        /// </summary>
        protected async Task ShowSimpleCancelConfirmationDialogMessage(string logMessage, [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "")
        {
            CommonDialogConfig commonDialogConfig = new CommonDialogConfig(LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureYouWantToCancel, "");

            List<DialogButton> buttons = new List<DialogButton>
            {

                new DialogButton
                {
                    ButtonText = LanguageResources.NoUppercase,
                },

                new DialogButton
                {
                    ButtonText = LanguageResources.YesUppercase,
                    ButtonAction = async () =>
                    {
                        CanNavigate = false;
                        Logger.LogEvent(logMessage, methodName, typeof(BaseViewModel).ToString());
                        await NavigationService.GoBackAsync();
                        CanNavigate = true;
                    }
                }
            };

            commonDialogConfig.Buttons = buttons;

            INavigationParameters param = new NavigationParameters
            {
                { "commonDialogConfig", commonDialogConfig }
            };

            await NavigationService.NavigateAsync("CommonDialog", param);
        }

        /// <summary>
        /// Hands the return to the App instance; any exception is logged and not rethrown, so
        /// callers continue.
        /// </summary>
        protected async Task GoBackToRootOrOverview(Guid siteIdToSelect = default(Guid), bool showApplianceList = false, bool showLoading = true)
        {
            try
            {
                await (Prism.PrismApplicationBase.Current as App).GoBackToRootOrOverview(_dialogs, siteIdToSelect, showApplianceList, showLoading);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Reads the zones cached under "Zones" plus the site id, updates each appliance's
        /// IsConnected flag from the command results, writes the list back and returns it.
        /// </summary>
        protected async Task<List<DirectZone>> UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(DirectApplianceCommandResponse commandResponse, bool filterByZoneId = false, Guid zoneId = default(Guid))
        {
            // A missing key or a cache error becomes an empty list through Catch, so zones is null
            // only when null itself was stored.
            List<DirectZone> zones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{commandResponse.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

            if (zones != null)
            {
                List<DirectAppliance> appliances;

                if (filterByZoneId)
                {
                    DirectZone currentZone = zones.FirstOrDefault(x => x.Id == zoneId);

                    // When filtering by an unknown zone id, no appliance is updated, but the zones
                    // are still written back unchanged.
                    appliances = currentZone?.DirectAppliances ?? new List<DirectAppliance>();
                }
                else
                {
                    // Without a filter, the appliances of every zone are updated.
                    appliances = zones.SelectMany(x => x.DirectAppliances).ToList();
                }

                foreach (DirectAppliance appliance in appliances)
                {
                    try
                    {
                        // An appliance is connected only when a result with its id exists and is
                        // not an exception: with appliances A, B and C and results for A (success)
                        // and B (exception), A becomes true while B and C become false.
                        DirectApplianceCommandResult commandResult = commandResponse.DirectApplianceCommandResults.FirstOrDefault(x => x.ApplianceId == appliance.Id);

                        if (commandResult != null && !commandResult.IsException)
                        {
                            appliance.IsConnected = true;
                        }
                        else
                        {
                            appliance.IsConnected = false;
                        }
                    }
                    catch
                    {
                        // Any failure while matching counts as disconnected.
                        appliance.IsConnected = false;
                    }
                }

                // The whole zone list is written back, so zones outside the filter keep their
                // existing flags.
                await BlobCache.LocalMachine.InsertObject($"Zones{commandResponse.SiteId}", zones);
            }

            return zones;
        }

        /// <summary>
        /// Opens the dialog page named after the DialogMessageWithImage or DialogMessageNoImage
        /// view and passes the message under "messageToDisplay".
        /// </summary>
        protected async Task ShowDialogMessage(DialogMessage message, bool withImage = true)
        {
            INavigationParameters navParams = new NavigationParameters();
            navParams.Add("messageToDisplay", message);

            if (withImage)
            {
                // The null-conditional operator lets a null message still produce a log line.
                Logger.LogEvent("Navigating to: DialogMessageWithImage, Dialog message type: " + message?.Id + ".");
                await NavigationService.NavigateAsync(nameof(DialogMessageWithImage), navParams);
            }
            else
            {
                Logger.LogEvent("Navigating to: DialogMessageNoImage, Dialog message type: " + message?.Id + ".");
                await NavigationService.NavigateAsync(nameof(DialogMessageNoImage), navParams);
            }
        }

        //toast methods
        protected void ShowToastMessage(string message, int duration = 5000, string icon = "ic_danger")
        {
            // Only queues the toast on the main thread, so the caller is never delayed; the 500 ms
            // wait happens inside the queued lambda, and any failure is silently ignored.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    ToastConfig toastConfig = new ToastConfig(message);
                    toastConfig.SetDuration(duration);
                    toastConfig.SetPosition(ToastPosition.Top);
                    toastConfig.SetIcon(icon);
                    _dialogs.Toast(toastConfig);

                    await Task.Delay(500);
                }
                catch
                {
                }
            });
        }

        //subscribe to settings changes
        private void SubscribeToMessageCenterMessages()
        {
            try
            {
                // The flag stops a second subscription for this instance.
                if (!_subscribedToMessages)
                {
                    // The message name is the type name, so senders must use
                    // "ShowHideEnvironmentMessage" as the message string.
                    MessagingCenter.Subscribe<ShowHideEnvironmentMessage>(
                    this,
                    nameof(ShowHideEnvironmentMessage),
                    ShowHideEnvironmentOverlay);

                    _subscribedToMessages = true;
                }
            }
            catch
            {
            }
        }

        private void UnsubscribeFromMessageCenterMessages()
        {
            try
            {
                if (_subscribedToMessages)
                {
                    MessagingCenter.Unsubscribe<ShowHideEnvironmentMessage>(
                    this,
                    nameof(ShowHideEnvironmentMessage));

                    // Resetting the flag lets a later subscribe call register again.
                    _subscribedToMessages = false;
                }
            }
            catch
            {
            }
        }

        private void ShowHideEnvironmentOverlay(ShowHideEnvironmentMessage sender)
        {
            try
            {
                // The message content is not used; visibility comes from the
                // "ShowEnvironmentOverlay" preference, which defaults to true when unset.
                EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        #endregion

    }
}

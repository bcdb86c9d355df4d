/*
 * Runs the app's lifecycle on Prism. OnInitialized registers licensing, starts App Center,
 * preloads images in the background, sets up the Akavache caches and shows LoadingPage. OnStart
 * and OnResume then check the minimum app version, pick the first screen from the cached user and
 * cached site list, and start background refreshes of the unread count, user record, user status,
 * feature toggles and URLs. Static fields hold session state that other code reads, and private
 * flags stop each MessagingCenter subscription from being added twice. Push registration keeps its
 * registration id and handle in Preferences, and SignOutUser clears that state before trying to
 * navigate to the login page.
 */
using Acr.UserDialogs;
using Akavache;
using QuaraRia.BLE;
using QuaraRia.Common;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using QuaraRia.Common.Utils;
using QuaraRia.Configuration;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using QuaraRia.ViewModels;
using QuaraRia.Views;
using FFImageLoading;
using FFImageLoading.Transformations;
using MobileControls;
using MobileControls.Common;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using Logger = MobileControls.Common.Utils.Logger;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Prism;
using Prism.Common;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Unity;
using Rg.Plugins.Popup.Services;
using Syncfusion.Licensing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using TimeZoneConverter;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace QuaraRia
{
    public partial class App : PrismApplication
    {
        
        #region Local Variables
        /// <summary>
        /// Service references are resolved lazily from the Prism container, so every method that
        /// uses one checks for null first. LoadConfiguration can also fill _configuration, and then
        /// OnInitialized skips resolving it.
        /// </summary>
        private IAPIService _apiService;
        private IAuthenticationService _authenticationService;
        private IConfiguration _configuration;
        private IFeatureTogglesService _featureTogglesService;
        #endregion

        #region Public Variables and Singletons
        public static object ParentActivityOrWindow = null;
        public static bool AccountIsSocialLogin;
        /// <summary>
        /// Holds a Windows time zone id. The two conversion helpers below turn it into an IANA id,
        /// and when that translation or the lookup throws they fall back to another result instead
        /// of failing.
        /// </summary>
        public static string TimeZoneForSelectedSite = string.Empty;
        /// <summary>
        /// Set true by OnStart when the cached user has an id, and false at the end of SignOutUser.
        /// It gates CheckUserStatus and the refreshes done on resume.
        /// </summary>
        public bool IsLoggedIn = false;
        /// <summary>
        /// Only OnStart sets this, from the cached user's id. It is reset to empty when no user is
        /// cached.
        /// </summary>
        public static string CurrentUserId = String.Empty;
        /// <summary>
        /// Read by OnStart and OnResume to open the notifications view in place of the normal
        /// landing page. Both reset it to false after acting on it.
        /// </summary>
        public static bool OpenNotificationPage = false;
        /// <summary>
        /// Refreshed from Authentication on every start and every resume, before the language is
        /// set.
        /// </summary>
        public static bool SocialLoginOnly = false;
        public static string UserCountry = string.Empty;
        /// <summary>
        /// True only when the cached user has a phone number and no email address.
        /// </summary>
        public static bool IsMobileUser = false;
        #endregion

        #region Local Variables
        /// <summary>
        /// Stays true while SignOutUser runs, so a push handle that arrives in the middle of a
        /// sign-out is not registered against the user who is leaving.
        /// </summary>
        private bool _signingOut = false;
        /// <summary>
        /// These flags make subscribing and unsubscribing idempotent, so OnStart and OnResume can
        /// both call the subscribe methods without adding duplicate handlers.
        /// </summary>
        private bool _subscribedToMessages = false;
        private bool _subscribedToNotificationRegistrationMessages = false;
        /// <summary>
        /// Holds the result of the last feature-toggle check made in RefreshTogglesandNavigate.
        /// </summary>
        private bool _navigatetopage = false;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public App() : this(null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public App(IPlatformInitializer initializer)
            : base(initializer)
        {
        }

        /// <summary>
        /// Gets the date time for site time zone.
        /// </summary>
        /// <returns>The date time for site time zone.</returns>
        /// <param name="dateTime">Date time.</param>
        public static DateTime GetDateTimeForSiteTimeZone(DateTime dateTime)
        {
            // Converts a UTC value into the selected site's local time. For example, with a London
            // site id, 12:00 UTC in July becomes 13:00. ConvertTimeFromUtc treats a value of
            // Unspecified kind as UTC and throws for Local kind. Any exception, including a bad or
            // empty zone id, returns the input unchanged.
            try
            {
                // TZConvert maps the Windows id to its IANA equivalent, because
                // FindSystemTimeZoneById on iOS and Android looks up IANA ids.
                var siteTimeZone = TimeZoneInfo.FindSystemTimeZoneById(TZConvert.WindowsToIana(TimeZoneForSelectedSite));

                DateTime siteTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime, siteTimeZone);

                return siteTime;
            }
            catch
            {
                return dateTime;
            }
        }

        /// <summary>
        /// Gets the utc date time for site time zone.
        /// </summary>
        /// <returns>The utc date time for site time zone.</returns>
        /// <param name="dateTime">Date time.</param>
        public static DateTime GetUtcDateTimeForSiteTimeZone(DateTime dateTime)
        {
            // Converts the site's local time back to UTC. ConvertTimeToUtc reads a value of
            // Unspecified kind as being in the site zone. It throws for kind mismatches and for
            // local times that fall in a daylight-saving gap.
            try
            {
                var siteTimeZone = TimeZoneInfo.FindSystemTimeZoneById(TZConvert.WindowsToIana(TimeZoneForSelectedSite));

                DateTime siteTime = TimeZoneInfo.ConvertTimeToUtc(dateTime, siteTimeZone);

                return siteTime;
            }
            catch
            {
                // The fallback uses the device's own time zone rather than the site's. When the
                // two zones differ, the result differs from a successful site conversion.
                return dateTime.ToUniversalTime();
            }
        }

        /// <summary>
        /// Registers this App instance as the subscriber for the two notification messages. The
        /// flag guard means repeated calls from OnStart and OnResume add each handler only once.
        /// UnsubscribeFromMessageCenterMessages removes both handlers and clears the flag.
        /// </summary>
        public void SubscribeToMessageCenterMessages()
        {
            try
            {
                if (!_subscribedToMessages)
                {
                    // Opening a notification routes to OpenAtNotifications, which moves the work
                    // to the main thread because it navigates.
                    MessagingCenter.Subscribe<OpenNotificationMessage>(this, "OpenNotificationMessage", (sender) =>
                    {
                        OpenAtNotifications();
                    }, null);

                    // Each received notification raises the stored unread count by one through
                    // NotificationReceived.
                    MessagingCenter.Subscribe<NotificationReceivedMessage>(this, "NotificationRecieved", NotificationReceived, null);
                    _subscribedToMessages = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Subscribes once to new push handles from the platform. SignOutUser leaves this
        /// subscription in place, so handles that arrive after a later sign-in are still
        /// registered. Handles that arrive while _signingOut is set are dropped.
        /// </summary>
        public void SubscribeToNotificationRegistration()
        {
            try
            {
                if (!_subscribedToNotificationRegistrationMessages)
                {
                    MessagingCenter.Subscribe<PushNotificationRegistrationMessage, string>(this, "PNSHandelRecieved", async (sender, args) =>
                    {
                        if (!_signingOut)
                        {
                            await RegisterTokenWithAzurePushNotificationServices(args);
                        }
                    }, null);

                    _subscribedToNotificationRegistrationMessages = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// The order matters. The sign-out flag is set first, unregistration starts, modals and
        /// popups are cleared, then local properties, authentication and caches. The finally block
        /// attempts navigation to login even when earlier steps throw.
        /// </summary>
        public async Task SignOutUser()
        {
            try
            {
                try
                {
                    _signingOut = true;
                    // The unregistration task is started but not awaited, so it runs alongside the
                    // steps below while they proceed.
                    var t1 = UnregisterWithAzurePushNotificationServices();

                    try
                    {
                        //Clear any modals
                        await ClearModalStack();
                        // Popups are cleared after the modal stack, and only when at least one
                        // popup exists.
                        if (PopupNavigation.Instance.PopupStack.Any())
                        {
                            await NavigationService.ClearPopupStackAsync(null, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                    // Drops the cached BLE target device, so no device selection is held over into
                    // the next sign-in.
                    BLECache.TargetBLEDevice = null;

                    //Clear the application properties
                    Xamarin.Forms.Application.Current.Properties.Clear();
                    // Persists the now-empty properties dictionary, so the cleared state survives
                    // an app restart.
                    await Xamarin.Forms.Application.Current.SavePropertiesAsync();


                    try
                    {
                        if (_authenticationService == null)
                        {
                            // Resolved on first use. Any failure here or in SignOutAsync is
                            // swallowed so the cache clearing below still runs.
                            _authenticationService = Container.Resolve<IAuthenticationService>();
                        }

                        await _authenticationService.SignOutAsync();
                    }
                    catch { }
                    // LocalMachine holds the cached "Sites" list that OnStart and
                    // GoBackToRootOrOverview read. Invalidating it means the next user starts
                    // without the previous user's sites.
                    await BlobCache.LocalMachine.InvalidateAll();
                    await BlobCache.UserAccount.Invalidate("CurrentUser");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
            finally
            {
                try
                {
                    // The leading slash makes Prism reset the navigation stack, so no page from
                    // the signed-in session stays behind the login page.
                    await NavigationService.NavigateAsync("/NavigationPage/LoginSignup");
                    UnsubscribeFromMessageCenterMessages();
                    IsLoggedIn = false;
                    // Zeroes the stored count, any in-app listeners and the platform badge in one
                    // call.
                    UpdateUnreadNotificationBadges(0);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                
                // Cleared only after navigation and unsubscribing have been tried, so handles that
                // arrive during any of the sign-out steps are ignored.
                _signingOut = false;
            }
        }

        /// <summary>
        /// Resets navigation to MainPage on the given tab, and passes a site when siteIdToSelect
        /// matches a site in the cached list. The default Guid means no site is sent. If the main
        /// page has no navigation stack yet, nothing happens. Any exception triggers a retry
        /// without parameters.
        /// </summary>
        public async Task GoBackToRootOrOverview(IUserDialogs dialogs, Guid siteIdToSelect = new Guid(), bool showApplianceList = false, bool showLoading = true, string tab = "SitesPageNew")
        {
            try
            {
                NavigationParameters param = null;

                if (siteIdToSelect != Guid.Empty)
                {
                    // Catch replaces a missing key or failed read with an empty list, so the
                    // lookup below finds nothing rather than throwing.
                    var listOfSites = await (BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>())));

                    if (listOfSites != null)
                    {
                        var site = listOfSites.FirstOrDefault(x => x.Id == siteIdToSelect);
                        // A site is passed only when it is found and has a real id. Otherwise
                        // param stays null and MainPage opens without a selected site.
                        if(site != null && site.Id != Guid.Empty)
                        {
                            var navParams = new NavigationParameters();
                            navParams.Add("selectedSite", site);
                            param = navParams;
                        }
                    }
                }

                // Each null-conditional step makes the whole expression null when any link is
                // missing. Because null > 0 is false, navigation is skipped before the app has a
                // main page.
                if (Xamarin.Forms.Application.Current?.MainPage?.Navigation?.NavigationStack?.Count > 0)
                {
                    
                    // The loading dialog is created with showLoading as its show flag, and it is
                    // disposed when the using block ends.
                    using (var loader = dialogs.Loading(LanguageResources.Loading, null, null, showLoading))
                    {
                        await Task.Delay(250);
                        if (PopupNavigation.Instance.PopupStack.Any())
                        {
                            // Popups are cleared before modals, and then the absolute URI rebuilds
                            // the stack with the requested tab.
                            await NavigationService.ClearPopupStackAsync(null, false);
                        }

                        await ClearModalStack();

                        var result = await NavigationService.NavigateAsync("/NavigationPage/MainPage?selectedTab=" + tab, param);
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.LogException(ex);
                //In case our main page is null or something happens
                await NavigationService.NavigateAsync("/NavigationPage/MainPage?selectedTab=" + tab);
            }
        }

        /// <summary>
        /// Starts a background refresh of the app URLs and returns at once. Because StartNew
        /// receives an async lambda, its task finishes at the lambda's first await. Later failures
        /// are only logged by the inner catch, and the outer catch sees only synchronous errors.
        /// </summary>
        public void UpdateUrls()
        {
            try
            {
                if (_apiService == null)
                {
                    _apiService = Container.Resolve<IAPIService>();
                }

                //Fire and forget
                Task.Factory.StartNew(async () =>
                {
                    try
                    {

                        // This first result only decides whether to continue. The list that gets
                        // stored comes from the second call below.
                        List<MobileAppUrl> urls = await _apiService.GetAppUrls();

                        if (urls != null)
                        {
                            IBlobCache urlLocalDb = BlobCache.UserAccount;

                            var urlsCache = await _apiService.GetAppUrls();

                            //Have our DB
                            await urlLocalDb.InsertObject("MobileAppUrlCache", urlsCache);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, this, "Error returning urls on start.");
                    }    
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Fetches the unread count in the background, and only when the cached user has an id. On
        /// success the badges are updated through UpdateUnreadNotificationBadges.
        /// </summary>
        public void CheckForNotificiations()
        {
            try
            {
                if (_apiService == null)
                {
                    _apiService = Container.Resolve<IAPIService>();
                }

                //Fire and forget
                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        var currentUser = await Authentication.GetUserFromCache();

                        if (!string.IsNullOrEmpty(currentUser.Id))
                        {
                            var unreadCount = await _apiService.GetUnreadNotificationCount();
                            UpdateUnreadNotificationBadges(unreadCount);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Access, token and cancellation failures are ignored rather than logged,
                        // so a token problem on startup does not flood the log.
                        if(ex is NoAccessException || ex is TokenFetchException || ex is TaskCanceledException)
                        {
                            //Issue with token so we don't want to try this call (Should sort itself out on the next token fetch)
                        }
                        else
                        {
                            Logger.LogException(ex);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Pushes one count to three places: Preferences, which NotificationReceived reads back to
        /// increment; MessagingCenter, for in-app listeners; and the platform notification helper.
        /// For example, a stored 3 becomes 4 when the next notification arrives.
        /// </summary>
        public void UpdateUnreadNotificationBadges(int unreadCount)
        {
            try
            {
                Preferences.Set("UnreadNotifications", unreadCount);
                MessagingCenter.Send(new UnreadNotificationCountMessage { UnreadNotifications = unreadCount }, "UnreadNotificationCountMessage");
                DependencyService.Get<INotificationHelper>().UpdateNotificationCount(unreadCount);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Adds or updates the server-side record for this mobile app user in the background, only
        /// for a cached user with an id. Unlike CheckForNotificiations, a NoAccessException here is
        /// logged.
        /// </summary>
        public void UpdateAppUser()
        {
            try
            {
                if (_apiService == null)
                {
                    _apiService = Container.Resolve<IAPIService>();
                }

                //Fire and forget
                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        var currentUser = await Authentication.GetUserFromCache();

                        if (!string.IsNullOrEmpty(currentUser.Id))
                        {
                            await _apiService.AddOrUpdateMobileAppUserRecord();
                        }
                    }
                    catch (Exception ex)
                    {
                        if(ex is TokenFetchException || ex is TaskCanceledException)
                        {
                            //Issue with token so we don't want to try this call (Should sort itself out on the next token fetch)
                        }
                        else
                        {
                            Logger.LogException(ex);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Returns null on any failure. Callers compare versions only for a non-empty result, so a
        /// failed lookup never blocks the app.
        /// </summary>
        public async Task<string> GetMinimumMobileAppVersion()
        {
            try
            {
                if (_apiService == null)
                {
                    _apiService = Container.Resolve<IAPIService>();
                }

                return await _apiService.GetMinimumAppVersionByMobileAppName();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Runs only while a user is signed in. The status check itself runs on a pool thread so
        /// OnStart and OnResume are not held up.
        /// </summary>
        public void CheckUserStatus()
        {
            try
            {
                if (IsLoggedIn)
                {
                    if (_apiService == null)
                    {
                        _apiService = Container.Resolve<IAPIService>();
                    }

                    Task.Factory.StartNew(CheckUserStatusInternal);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Refreshes the cached user with the server's copy, then signs out when IsActive is 0 or 2
        /// or the server has no record. Token and cancellation errors are ignored, as in the other
        /// background refreshes.
        /// </summary>
        private async Task CheckUserStatusInternal()
        {
            try
            {
                var foundUser = await _apiService.GetUserDetails();

                //If we have a user then update our cache
                if (foundUser != null)
                {
                    await Authentication.UpdateUserInCache(foundUser);

                    if (foundUser.IsActive == 0 || foundUser.IsActive == 2 || foundUser.NoDbRecord)
                    {
                        Logger.LogEvent("User is Blocked or Deleted - signing out", "CheckUserStatus", typeof(App).ToString());
                        // SignOutUser navigates, so it is sent to the main thread from this pool
                        // thread.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await SignOutUser();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is TokenFetchException || ex is TaskCanceledException)
                {
                    //Issue with token so we don't want to try this call (Should sort itself out on the next token fetch)
                }
                else
                {
                    Logger.LogException(ex);
                }
            }
        }

        #region Overrides
        /// <summary>
        /// On Initialized override
        /// </summary>
        protected override async void OnInitialized()
        {
            // This is async void, so exceptions after the first await cannot reach Prism and are
            // caught here. XAML resources and the controls library are set up before anything
            // else. App Center is started before the first event is logged. Both caches are ready
            // before LoadingPage is shown.
            try
            {
                //for syncfusion control licencing
                SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY");

                // Loads the XAML resources before any page is created.
                InitializeComponent();

                MobileControls.MobileControls.Init(this, NavigationService);
                // LoadConfiguration may already have set this field. Otherwise the registered
                // instance is resolved so App Center can read its settings.
                if(_configuration == null)
                {
                    _configuration = Container.Resolve<IConfiguration>();
                }
                AppCenter.Start(_configuration.AppCenterConfig, typeof(Analytics), typeof(Crashes));
                Logger.LogEvent("App initalizing", "OnStart", typeof(App).ToString());

                // Only queues image preloading on a background task and returns at once.
                InitalizeApp();

                //Initalize Xamarin Cache (Platform Defaults)
                Akavache.Registrations.Start("BrisaroWiFi");

                //Initalize Cache
                BlobCache.EnsureInitialized();
                // Values read back from the cache then have Unspecified kind.
                // GetDateTimeForSiteTimeZone treats such values as UTC, and
                // GetUtcDateTimeForSiteTimeZone treats them as site-local, instead of throwing as
                // it would for Local kind.
                BlobCache.ForcedDateTimeKind = DateTimeKind.Unspecified;
                Logger.LogEvent("App initalization finished", "OnStart", typeof(App).ToString());

                try
                {
                    // LoadingPage stays until OnStart navigates to the update, login or main page.
                    await NavigationService.NavigateAsync("/NavigationPage/LoadingPage");
                }
                catch (Exception ex)
                {
                    Logger.LogEvent("Could not load loading page: " + ex.Message, "OnInitialized", typeof(App).ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// On Start Override
        /// </summary>
        protected override async void OnStart()
        {


            // Subscribes to push handles first, then attaches the connectivity handler. Removing
            // the handler before adding it keeps a single handler even if it was still attached.
            // The rest of the method decides the first screen and starts background work.
            base.OnStart();
            try
            {
                SubscribeToNotificationRegistration();

                //Add connection changed
                try
                {
                    Connectivity.ConnectivityChanged -= ConnectivityChanged;
                    Connectivity.ConnectivityChanged += ConnectivityChanged;
                }
                catch
                {
                    Connectivity.ConnectivityChanged += ConnectivityChanged;
                }

                // Before we do anything get Social Login Only?
                SocialLoginOnly = await Authentication.IsUserCountrySocialOnlyLogin();

                //Set language
                SetLanguage();

                //If we have a user in the cache then we can navigate to the main page
                var currentUser = await Authentication.GetUserFromCache();
                // A phone-only account, with no email, is treated as a mobile user.
                IsMobileUser = string.IsNullOrEmpty(currentUser.EmailAddress) && !string.IsNullOrEmpty(currentUser.PhoneNumber);

                // Analytics and crash reporting follow the consent stored on the cached user.
                await Analytics.SetEnabledAsync(currentUser.AgreedToLogging);
                await Crashes.SetEnabledAsync(currentUser.AgreedToLogging);

                //Min check here
                var minVersion = await GetMinimumMobileAppVersion();

                // For example, installed 2.3.0 against a minimum of 2.4: the minor part 3 is less
                // than 4, so UpdateAppPage is shown and no refreshes start. A version string that
                // Version cannot parse throws, and the outer catch then sends the user to login.
                if (!string.IsNullOrEmpty(minVersion) && (new Version(AppInfo.VersionString) < new Version(minVersion)))
                {
                    await NavigationService.NavigateAsync("/NavigationPage/UpdateAppPage");
                }
                else
                {
                    // No cached user id means no session, so the user goes to login, and only the
                    // toggle, URL and security checks below run.
                    if (string.IsNullOrEmpty(currentUser.Id))
                    {
                        //Not logged in
                        IsLoggedIn = false;
                        CurrentUserId = String.Empty;
                        await NavigationService.NavigateAsync("/NavigationPage/LoginSignup");
                    }
                    else
                    {
                        IsLoggedIn = true;
                        CurrentUserId = currentUser.Id;

                        //Set the default site to show
                        NavigationParameters param = null;


                        try
                        {
                            //If we have sites in cache navigate straight to site
                            var listOfSites = BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>())).Wait();

                            if (listOfSites != null)
                            {
                                if (listOfSites.Count == 1)
                                {
                                    var site = listOfSites.First();
                                    var navParams = new NavigationParameters();
                                    navParams.Add("selectedSite", site);
                                    param = navParams;
                                }
                                else
                                {
                                    var defaultSite = listOfSites.FirstOrDefault(x => x.IsDefault);

                                    if (defaultSite != null && defaultSite.Id != Guid.Empty)
                                    {
                                        var navParams = new NavigationParameters();
                                        navParams.Add("selectedSite", defaultSite);
                                        param = navParams;
                                    }
                                }
                            }
                        }
                        catch
                        {
                            //Ignore any faults in that
                        }


                        // A pending notification launch takes priority over the chosen site and
                        // opens SettingsPage with loadNotifications set. The flag is then cleared
                        // so a later resume does not repeat this.
                        if (OpenNotificationPage)
                        {
                            var navParams = new NavigationParameters();
                            navParams.Add("loadNotifications", true);
                            var navParam = navParams;
                            await NavigationService.NavigateAsync("/NavigationPage/MainPage?selectedTab=SettingsPage", navParam);
                            OpenNotificationPage = false;
                        }
                        else
                        {
                            var result = await NavigationService.NavigateAsync("/NavigationPage/MainPage?selectedTab=SitesPageNew", param);
                        }


                        // Runs the handler directly because the event only fires on a change. An
                        // app that starts offline would otherwise never show the no-internet
                        // popup.
                        ConnectivityChanged(this, null);

                        if (IsLoggedIn)
                        {
                            // Starts the message subscriptions and the three background refreshes
                            // for the signed-in user.
                            SubscribeToMessageCenterMessages();
                            CheckForNotificiations();
                            UpdateAppUser();
                            CheckUserStatus();
                        }
                    }

                    // Toggles and URLs are refreshed on both the login path and the main-page
                    // path. Only the update-required branch skips them.
                    RefreshTogglesandNavigate();

                    //Fire and Forget
                    UpdateUrls();

                    //Check Security
                    DependencyService.Get<IDeviceSecurity>().HasDeviceBeenCompromised();
                }
            }
            catch (Exception ex)
            {
                // Any failure during startup, including a bad version string, ends on the login
                // page.
                Logger.LogException(ex);
                await NavigationService.NavigateAsync("/NavigationPage/LoginSignup");
            }
        }
        /// <summary>
        /// On Sleep override
        /// </summary>
        protected override void OnSleep()
        {

            //Flush all databases to disk.
            base.OnSleep();
            // Wait blocks until each cache is written to disk. The connectivity handler is
            // detached while the app is backgrounded. If a flush throws, the later flushes and the
            // handler removal are skipped, and OnResume's remove-then-add still leaves a single
            // handler.
            try
            {
                BlobCache.LocalMachine.Flush().Wait();
                BlobCache.InMemory.Flush().Wait();
                BlobCache.UserAccount.Flush().Wait();
                Connectivity.ConnectivityChanged -= ConnectivityChanged;
            }
            catch
            {
                //goes here if we don't get flushed correctly, but we don't really care as will be done on next wake up anyway
            }
        }

        /// <summary>
        /// On Resume override - When the app is reopened and brought to the forground
        /// </summary>
        protected override async void OnResume()
        {
            // Mirrors part of OnStart: it refreshes consent, the connectivity handler, the
            // social-login flag and the language, and checks connectivity now. When an update is
            // required and UpdateAppPage is not already on top, it navigates there and returns
            // before any refresh or toggle check.
            base.OnResume();
            try
            {
                var currentUser = await Authentication.GetUserFromCache();
                await Analytics.SetEnabledAsync(currentUser.AgreedToLogging);
                await Crashes.SetEnabledAsync(currentUser.AgreedToLogging);

                try
                {
                    Connectivity.ConnectivityChanged -= ConnectivityChanged;
                    Connectivity.ConnectivityChanged += ConnectivityChanged;
                }
                catch
                {
                    Connectivity.ConnectivityChanged += ConnectivityChanged;
                }


                // Before we do anything get Social Login Only?
                SocialLoginOnly = await Authentication.IsUserCountrySocialOnlyLogin();
                SetLanguage();

                ConnectivityChanged(this, null);

                //Min check here
                string minVersion = await GetMinimumMobileAppVersion();

                if (!string.IsNullOrEmpty(minVersion) && (new Version(AppInfo.VersionString) < new Version(minVersion)))
                {
                    // Only the top page of the stack is compared, so the update page is not pushed
                    // a second time while it is showing.
                    var currentStack = PrismApplicationBase.Current.MainPage.Navigation.NavigationStack;
                    bool isShowing = false;
                    if (currentStack.Count > 0)
                    {
                        isShowing = currentStack[currentStack.Count - 1].GetType() == typeof(UpdateAppPage);
                    }

                    if (!isShowing)
                    {
                        await NavigationService.NavigateAsync("NavigationPage/UpdateAppPage");
                        return;
                    }
                }

                // A pending notification open, when NotificationsPage is not already on top,
                // returns to MainPage on its default tab. The finally block clears the flag even
                // if the check or navigation throws.
                if (IsLoggedIn)
                {
                    if (OpenNotificationPage)
                    {
                        try
                        {
                            bool notificationPageShowing = false;
                            var currentStack = PrismApplicationBase.Current.MainPage.Navigation.NavigationStack;
                            if (currentStack.Count > 0)
                            {
                                notificationPageShowing = currentStack[currentStack.Count - 1].GetType() == typeof(NotificationsPage);
                            }

                            if (!notificationPageShowing)
                            {
                                await GoBackToRootOrOverview(UserDialogs.Instance);
                            }
                        }
                        catch
                        {
                        }
                        finally
                        {
                            OpenNotificationPage = false;
                        }
                    }


                    // Subscriptions are idempotent, so calling this on every resume adds no
                    // duplicate handlers.
                    SubscribeToMessageCenterMessages();

                    CheckForNotificiations();
                    UpdateAppUser();

                    CheckUserStatus();
                }

                // Runs whether or not a user is signed in, the same as in OnStart.
                RefreshTogglesandNavigate();

            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// MSAL Logger for console output
        /// </summary>
        /// <param name="level"></param>
        /// <param name="message"></param>
        /// <param name="containsPii"></param>
        private static void Log(LogLevel level, string message, bool containsPii)
        {
            // Writes MSAL log lines to the console, and shows lines flagged as containing personal
            // data in red until ResetColor.
            if (containsPii)
            {
                System.Console.ForegroundColor = System.ConsoleColor.Red;
            }
            System.Console.WriteLine($"MSAL!!!!!! - {level} {message}");
            System.Console.ResetColor();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Called at app start
        /// </summary>
        private void InitalizeApp()
        {
            // Fire and forget as we don't need to wait here for the app to start
            Task.Factory.StartNew(() =>
            {
                // Warms the FFImageLoading cache off the UI thread. The null-conditionals skip any
                // image silently when the service or a resource is missing. Exceptions are only
                // logged, because nothing waits on this task.
                try
                {
                    ImageService.Instance?.LoadCompiledResource("temp_circle")?.Preload();

                    ImageService.Instance?.LoadCompiledResource("shades")?.Preload();

                    ImageService.Instance?.LoadCompiledResource("logo_login")?.Preload();

                    // The tinted copy is preloaded with a transformation, so it gets its own cache
                    // entry apart from the plain "temp_circle" loaded above.
                    var temp = ImageService.Instance?.LoadCompiledResource("temp_circle");
                    temp?.Transformations.Add(new TintTransformation() {EnableSolidColor = true, HexColor = "#FFFDFDFD" });
                    temp?.Preload();

                    ImageService.Instance?.LoadCompiledResource("ic_schedule_white")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_eco_white")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_comfort_white")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_away_white")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_away_solid")?.Preload();

                    ImageService.Instance?.LoadCompiledResource("ic_schedule_solid")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_comfort_solid")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_eco_solid")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_away_solid")?.Preload();

                    ImageService.Instance?.LoadCompiledResource("ic_small_away")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_small_eco")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_small_comfort")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_small_off")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_small_away")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_small_normal")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_small_override")?.Preload();

                    ImageService.Instance?.LoadCompiledResource("ic_hub_status_ok")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_hub_status_issue")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_hub_status_off")?.Preload();

                    ImageService.Instance?.LoadCompiledResource("ic_back_white")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_add_dots_white")?.Preload();

                    ImageService.Instance?.LoadCompiledResource("ic_small_temp_white")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_small_time")?.Preload();
                    ImageService.Instance?.LoadCompiledResource("ic_small_dots")?.Preload();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "Error preloading images");
                }
            });
        }

        /// <summary>
        /// Handles an opened notification on the main thread. When NotificationsPage is not already
        /// on top, it returns to MainPage on the SettingsPage tab. If navigation throws, the flag
        /// stays set, and the next resume acts on it.
        /// </summary>
        private void OpenAtNotifications()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    bool notificationPageShowing = false;
                    var currentStack = PrismApplicationBase.Current.MainPage.Navigation.NavigationStack;
                    if(currentStack.Count > 0)
                    {
                        notificationPageShowing = currentStack[currentStack.Count-1].GetType() == typeof(NotificationsPage);
                    }

                    if (!notificationPageShowing)
                    {
                        await GoBackToRootOrOverview(UserDialogs.Instance, tab: "SettingsPage");
                    }
                    OpenNotificationPage = false;
                }
                catch(Exception ex)
                {
                    Logger.LogException(ex);
                }
            });
        }

        /// <summary>
        /// Increments from the stored count, with 0 when none is stored, so the first notification
        /// sets the badge to 1.
        /// </summary>
        private void NotificationReceived(object sender)
        {
            try
            {
                UpdateUnreadNotificationBadges(Preferences.Get("UnreadNotifications", 0) + 1);

            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Removes both MessagingCenter subscriptions when the object is finalized. All exceptions
        /// are swallowed, because an exception that escapes a finalizer ends the process.
        /// </summary>
        ~App()
        {
            try
            {
                UnsubscribeFromMessageCenterMessages();
                UnsubscribeFromNoificationRegistrationMessageCenterMessages();
            }
            catch { }
        }

        /// <summary>
        /// Called by SignOutUser and the finalizer. The flag check makes a second call a no-op and
        /// lets a later sign-in subscribe again.
        /// </summary>
        private void UnsubscribeFromMessageCenterMessages()
        {
            try
            {
                if (_subscribedToMessages)
                {
                    MessagingCenter.Unsubscribe<OpenNotificationMessage>(this, "OpenNotificationMessage");
                    MessagingCenter.Unsubscribe<NotificationReceivedMessage>(this, "NotificationRecieved");
                    _subscribedToMessages = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Only the finalizer calls this, so push-handle registration survives sign-out.
        /// </summary>
        private void UnsubscribeFromNoificationRegistrationMessageCenterMessages()
        {
            try
            {
                if (_subscribedToNotificationRegistrationMessages)
                {
                    MessagingCenter.Unsubscribe<PushNotificationRegistrationMessage, string>(this, "PNSHandelRecieved");
                    _subscribedToNotificationRegistrationMessages = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Load the configuration
        /// </summary>
        /// <param name="containerRegistry"></param>
        private void LoadConfiguration(IContainerRegistry containerRegistry)
        {
            //Set our configuration from the config.json file
            Stream streamConfig = Assembly.GetAssembly(typeof(IConfiguration)).GetManifestResourceStream("QuaraRia.Configuration.config.json");

            // The resource name must match the assembly's embedded path. If the resource is
            // missing or the JSON deserializes to null, nothing is registered and _configuration
            // stays null.
            if (streamConfig == null)
            {
                return;
            }

            using (var sw = new System.IO.StreamReader(streamConfig))
            {
                var config = sw.ReadToEnd();

                Configuration.Configuration configuration = JsonConvert.DeserializeObject<Configuration.Configuration>(config);
                if (configuration == null)
                {
                    return;
                }

                // Registers the deserialized object as the single IConfiguration and also keeps it
                // in the field, so OnInitialized does not have to resolve it.
                containerRegistry.RegisterInstance<IConfiguration>(configuration);

                _configuration = configuration;
            }
        }


        /// <summary>
        /// Shows a no-internet modal when the connection drops. OnStart and OnResume also call it
        /// directly with null arguments to check the current state. Because it is async void,
        /// errors are logged here rather than returned to the event source.
        /// </summary>
        private async void ConnectivityChanged(object sender, EventArgs args)
        {
            try
            {
                bool noInternetConnectionPopupShowing = false;
                var modalStack = PrismApplicationBase.Current.MainPage.Navigation.ModalStack;
                if (modalStack.Count > 0)
                {
                    // Checks only the top modal, so a second popup is not stacked over one that is
                    // already showing.
                    noInternetConnectionPopupShowing = modalStack[modalStack.Count - 1].GetType() == typeof(PopupNoInternet);
                }

                // Any NetworkAccess other than Internet, such as Local or ConstrainedInternet,
                // counts as offline here.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet && !noInternetConnectionPopupShowing)
                {
                    // Connection to internet is not available
                    await PrismApplicationBase.Current.MainPage.Navigation.PushModalAsync(new PopupNoInternet());
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Registers a new platform push handle for the cached signed-in user. When the handle
        /// equals the stored one, nothing is sent. Otherwise the stored registration id, or empty
        /// on first use, is sent with the new handle, and the returned id and the handle are saved.
        /// </summary>
        private async Task RegisterTokenWithAzurePushNotificationServices(string pPnsHandel)
        {
            try
            {
                //Get the current user
                var currentUser = await Authentication.GetUserFromCache();

                //If we are logged in then unregister/register devices
                if (!String.IsNullOrWhiteSpace(currentUser.Id))
                {
                    if (_apiService == null)
                    {
                        _apiService = Container.Resolve<IAPIService>();
                    }

                    // Reads the values saved by the previous registration. Unregistration resets
                    // them to empty, so the next handle always counts as new.
                    var registrationId = Preferences.Get("AzureNotificationToken", string.Empty);
                    var pnsHandle = Preferences.Get("pnsHandle", string.Empty);

                    //Only update if the push notification handle changes
                    if (pnsHandle != pPnsHandel)
                    {
                        registrationId = await _apiService.RegisterForNotificationsAndGetRegistrationId(registrationId, pPnsHandel);

                        Preferences.Set("AzureNotificationToken", registrationId);
                        Preferences.Set("pnsHandle", pPnsHandel);

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Platform unregistration always runs first, even with no cached user. The server is asked
        /// to unregister only when a user id and a stored registration id both exist, and both
        /// stored preferences are then cleared.
        /// </summary>
        private async Task UnregisterWithAzurePushNotificationServices()
        {
            try
            {
                //Remove in native code
                DependencyService.Get<INotificationHelper>().UnregisterForPushNotifications();

                //Get the current user
                var currentUser = await Authentication.GetUserFromCache();

                //If we are logged in then unregister/register devices
                if (!String.IsNullOrWhiteSpace(currentUser.Id))
                {
                    if (_apiService == null)
                    {
                        _apiService = Container.Resolve<IAPIService>();
                    }

                    var registrationId = Preferences.Get("AzureNotificationToken", string.Empty);

                    if (!string.IsNullOrEmpty(registrationId))
                    {
                        await _apiService.UnregisterFromNotificationsByRegistrationId(registrationId);
                        Preferences.Set("AzureNotificationToken", string.Empty);
                        Preferences.Set("pnsHandle", string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Applies one CultureInfo to both the resource strings and the platform locale, so text
        /// and formatting stay in step.
        /// </summary>
        private void SetLanguage()
        {
            try
            {
                var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                LanguageResources.Culture = ci;
                DependencyService.Get<ILocalize>().SetLocale(ci);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Reads the modal count once and pops that many times without animation. The count is
        /// fixed up front because the stack shrinks with each pop. Every exception is swallowed, so
        /// callers can clear modals before any page exists.
        /// </summary>
        private async Task ClearModalStack()
        {
            try
            {
                var nav = Application.Current?.MainPage?.Navigation;

                if (nav != null)
                {
                    int modalCount = nav.ModalStack.Count();
                    for (int i = 0; i < modalCount; i++)
                    {
                        // If any link in this chain is null, awaiting the null task throws a
                        // NullReferenceException, which the last catch below absorbs.
                        await Application.Current?.MainPage?.Navigation?.PopModalAsync(false);
                    }
                }
            }
            catch (IndexOutOfRangeException)
            {
                //Ignore as it means there are no modals to pop
            }
            catch (ArgumentOutOfRangeException)
            {
                //Ignore as it means there are no modals to pop
            }
            catch
            {
                //Just in case there are not modals and the app hasn't been navigated yet
            }
        }

        /// <summary>
        /// The service is resolved outside the try, so a resolve failure reaches OnStart's or
        /// OnResume's catch. On the main thread, the toggle "QuaraRiaNoLongerSupported" is
        /// refreshed and read. If it is active and AppNoLongerSupportedPage is not on top, the app
        /// navigates there. If it is inactive while that page is on top, it returns to MainPage.
        /// </summary>
        private void RefreshTogglesandNavigate()
        {
            if (_featureTogglesService == null)
            {
                _featureTogglesService = Container.Resolve<IFeatureTogglesService>();
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await _featureTogglesService.RefreshAsync();

                    var status = await _featureTogglesService.GetStatusAsync("QuaraRiaNoLongerSupported");

                    _navigatetopage = (status == EToggleStatus.Active);

                    var currentStack = PrismApplicationBase.Current.MainPage.Navigation.NavigationStack;
                    bool isShowing = false;
                    if (currentStack.Count > 0)
                    {
                        isShowing = currentStack[currentStack.Count - 1].GetType() == typeof(AppNoLongerSupportedPage);
                    }

                    if (_navigatetopage)
                    {
                        if (!isShowing)
                        {
                            await NavigationService.NavigateAsync("/NavigationPage/AppNoLongerSupportedPage");
                        }
                    }
                    else
                    {
                        if (isShowing)
                        {
                            await GoBackToRootOrOverview(UserDialogs.Instance);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Token, access and cancellation failures are ignored, so the current page
                    // stays as it is until the next start or resume checks again.
                    if (ex is NoAccessException || ex is TokenFetchException || ex is TaskCanceledException)
                    {
                        //Issue with token so we don't want to try this call (Should sort itself out on the next token fetch)
                    }
                    else
                    {
                        Logger.LogException(ex);
                    }
                }
            });
        }
        #endregion
    }
}

/*
 * Drives a page with two states, a sorted list of sites and an overview of one site's zones, and
 * switches between them through ShowSiteOverview rather than by navigating. Sites come from the
 * Akavache "Sites" entry and the API through GetSites. Zones are read from the cached
 * "Zones{siteId}" entry first, then loaded from the server and written back to that entry. Site
 * and zone overrides are written to the cached zones and shown at once, then sent to the API in a
 * background task. One shared CancellationTokenSource is cancelled and replaced before each
 * background load or override, so a run that a newer one has replaced drops its results.
 * Navigation commands share the CanNavigate flag so that repeated taps do nothing while one is
 * running.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;
using Prism.Navigation;
using QuaraRia.Interfaces;
using System.Threading.Tasks;
using MobileControls.Common.Utils;
using Xamarin.Essentials;
using System.Collections.ObjectModel;
using QuaraRia.Model;
using Xamarin.Forms;
using QuaraRia.Resx;
using QuaraRia.Views;
using QuaraRia.Common;
using Akavache;
using System.Reactive.Linq;
using Plugin.BLE.Abstractions.Contracts;
using QuaraRia.Configuration;
using System.Linq;
using QuaraRia.Common.Constants;
using Acr.UserDialogs;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// Sites page view model.
    /// </summary>
    public class SitesPageNewViewModel : TabBaseViewModel
    {
        #region Services

        /// <summary>
        /// Reads sites and zones and sends site and zone overrides.
        /// </summary>
        private readonly IAPIService _apiService;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Asked for the "QuaraRiaNoLongerSupported" toggle, which decides whether the app is sent
        /// to AppNoLongerSupportedPage.
        /// </summary>
        private IFeatureTogglesService _featureTogglesService;

        #endregion

        #region Private Fields

        /// <summary>
        /// Set from the feature toggle status. It is true when the "no longer supported" toggle is
        /// Active.
        /// </summary>
        private bool _navigatetopage = false;
        private bool _allZonesInSameMode;
        private bool _hasMoreThanOneSite;
        private bool _hasNoSites;
        private bool _hasNoZones;
        private DirectSite _selectedSite;
        private DirectZone _selectedZone;

        private ObservableCollection<DirectSite> _sites;
        private ObservableCollection<DirectZone> _zones;

        /// <summary>
        /// Holds the mode shared by every zone, or -1 when the zones differ or no zone has
        /// appliances. UpdateDisplay for zones keeps it in step with AllZonesInSameMode.
        /// </summary>
        private int _allZonesMode = -1;
        private bool _atLeastOneZoneHasAppliances = false;

        /// <summary>
        /// False shows the sites list and true shows the overview of SelectedSite. Back handling,
        /// resume and activation all branch on it.
        /// </summary>
        private bool _showSiteOverview = false;

        /// <summary>
        /// Copy of tokenSource.Token, which background lambdas read when they start.
        /// CancelRunningTaskAndCreateNewToken replaces both fields together.
        /// </summary>
        private CancellationToken token;
        private CancellationTokenSource tokenSource;

        #endregion

        #region Public Properties

        public ICommand OpenSiteSettingsCommand { get; set; }
        public ICommand OpenAddSiteCommand { get; set; }
        public ICommand SiteSelectedCommand { get; set; }

        /// <summary>
        /// Gets or sets the list of sites.
        /// </summary>
        /// <value>The list of sites.</value>
        public ObservableCollection<DirectSite> Sites
        {
            get => _sites;
            set => SetProperty(ref _sites, value);
        }

        /// <summary>
        /// Gets or sets the selected site.
        /// </summary>
        /// <value>The selected site.</value>
        public DirectSite SelectedSite
        {
            get => _selectedSite;
            set => SetProperty(ref _selectedSite, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has no sites.
        /// </summary>
        /// <value><c>true</c> if this instance has no sites; otherwise, <c>false</c>.</value>
        public bool HasNoSites
        {
            get => _hasNoSites;

            set => SetProperty(ref _hasNoSites, value);
        }

        /// <summary>
        /// Gets the list of zones.
        /// </summary>
        /// <value>The list of zones.</value>
        public ObservableCollection<DirectZone> Zones
        {
            get => _zones;
            set => SetProperty(ref _zones, value);
        }

        /// <summary>
        /// Screen reader fragments, exposed so that the view can compose spoken text around zone
        /// modes and times.
        /// </summary>
        public string AtText => ScreenReaderLanguageResources.At;
        public string SetToText => ScreenReaderLanguageResources.SetTo;

        /// <summary>
        /// Gets or sets the selected zone.
        /// </summary>
        /// <value>The selected zone.</value>
        public DirectZone SelectedZone
        {
            get => _selectedZone;
            set => SetProperty(ref _selectedZone, value);
        }

        public ICommand RefreshZonesAndAppliancesCommand { get; set; }
        public ICommand ZoneSelectedCommand { get; set; }
        public ICommand SwitchSiteCommand { get; set; }
        public ICommand AddProductZoneCommand { get; set; }
        public ICommand OpenOverridePopupCommand { get; set; }
        public ICommand OpenNowOverridePopupCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has no zones.
        /// </summary>
        /// <value><c>true</c> if this instance has no zones; otherwise, <c>false</c>.</value>
        public bool HasNoZones
        {
            get => _hasNoZones;

            set => SetProperty(ref _hasNoZones, value);
        }

        public bool AllZonesInSameMode
        {
            get => _allZonesInSameMode;

            set => SetProperty(ref _allZonesInSameMode, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether there is more than one site - i.e. the switch site button should be displayed.
        /// </summary>
        /// <value><c>true</c> if this instance has more than one site; otherwise, <c>false</c>.</value>
        public bool HasMoreThanOneSite
        {
            get => _hasMoreThanOneSite;

            set => SetProperty(ref _hasMoreThanOneSite, value);
        }

        /// <summary>
        /// Property for navigating to NoLongerSupportedPage
        /// </summary>
        public bool NavigateToPage
        {
            get => _navigatetopage;

            set => SetProperty(ref _navigatetopage, value);
        }

        /// <summary>
        /// Holds the shared CurrentMode of all zones when AllZonesInSameMode is true, and -1
        /// otherwise.
        /// </summary>
        public int AllZonesMode
        {
            get => _allZonesMode;

            set => SetProperty(ref _allZonesMode, value);
        }

        /// <summary>
        /// True when the flattened appliances of all zones hold at least one item. Only then is the
        /// common mode worked out.
        /// </summary>
        public bool AtLeastOneZoneHasAppliances
        {
            get => _atLeastOneZoneHasAppliances;

            set => SetProperty(ref _atLeastOneZoneHasAppliances, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SitesPageNewViewModel"/> is showing the site overview page.
        /// </summary>
        /// <value><c>true</c> if showing site overview; otherwise, <c>false</c>.</value>
        public bool ShowSiteOverview
        {
            get => _showSiteOverview;
            set => SetProperty(ref _showSiteOverview, value);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SitesPageNewViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">The <see cref="INavigationService"/> service instance.</param>
        /// <param name="apiService">The API service.</param>
        /// <param name="configuration">The configuration service.</param>
        /// <param name="featureTogglesService">The featuretoggle service</param>
        public SitesPageNewViewModel(
            INavigationService navigationService,
            IAPIService apiService,
            IConfiguration configuration,
            IFeatureTogglesService featureTogglesService)
            : base(navigationService)
        {
            // Services come in through the constructor. The feature toggle service is the only one
            // kept in a non-readonly field.
            _apiService = apiService;
            _configuration = configuration;
            _featureTogglesService = featureTogglesService;

            // Each command runs an async void or void handler, so exceptions are caught inside
            // each handler and never reach the command.
            OpenSiteSettingsCommand = new Command(ExecuteOpenSiteSettingsCommand);
            OpenAddSiteCommand = new Command(ExecuteOpenAddSite);
            SiteSelectedCommand = new Command(ExecuteSiteSelectedCommand);

            RefreshZonesAndAppliancesCommand = new Command(ExecuteRefreshZonesAndAppliancesCommand);

            ZoneSelectedCommand = new Command(ExecuteZoneSelectedCommand);

            OpenAddSiteCommand = new Command(ExecuteOpenAddSite);
            AddProductZoneCommand = new Command(ExecuteAddProductZoneCommand);

            OpenOverridePopupCommand = new Command(ExecuteOpenOverridePopupCommand);
            OpenNowOverridePopupCommand = new Command(ExecuteOpenNowOverridePopupCommand);
            SwitchSiteCommand = new Command(ExecuteSwitchSiteCommand);

            // Both handlers are added here and removed again in Destroy, so an instance whose
            // Destroy has run no longer reacts to activation.
            IsActiveChanged += HandleIsActiveTrue;
            IsActiveChanged += HandleIsActiveFalse;

            // The first token source exists before any command can run, so every background
            // operation finds a non-null source to cancel.
            tokenSource = new CancellationTokenSource();
            token = tokenSource.Token;

            Environment = _configuration.EnvironmentOverlay;
            // The environment overlay shows unless the "ShowEnvironmentOverlay" preference has
            // been stored as false.
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
        }

        #endregion

        /// <summary>
        /// Gets the sites from server and update display.
        /// </summary>
        /// <returns>The sites from server and update display.</returns>
        public async Task GetSitesFromServerAndUpdateDisplay()
        {
            // Public entry point that fetches the sites from the API and rebuilds Sites. Unlike
            // GetSites, it neither reads nor writes the cache.
            Logger.LogEvent("Executing GetSitesFromServerAndUpdateDisplay.");

            try
            {
                // When there is no internet connection, GetSitesFromServer throws
                // NoInternetException, and it lands in HandleError with every other failure.
                var sites = await GetSitesFromServer();
                UpdateDisplay(sites);
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(GetSitesFromServerAndUpdateDisplay), nameof(SitesPageNewViewModel));
            }
        }

        #region Event Handlers

        /// <summary>
        /// Runs once when the page is created. A valid "selectedSite" parameter opens the overview
        /// straight away.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("selectedSite"))
                {
                    SelectedSite = parameters.GetValue<DirectSite>("selectedSite");

                    // A site with an empty Guid counts as no selection, so the list stays visible.
                    if (SelectedSite != null && SelectedSite.Id != Guid.Empty)
                    {
                        Logger.CurrentSelectedSiteId = SelectedSite.Id.ToString();
                        // Passes false so that no zone load starts here. Zones are loaded later,
                        // when OnNavigatedTo or activation calls GetZonesAndAppliances.
                        NavigateToOverviewPage(false);
                    }
                }

                // Started on the main thread without being awaited, so Initialize returns before
                // the toggle check ends.
                RefreshTogglesandNavigate();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), nameof(SitesPageNewViewModel));
            }
        }

        /// <summary>
        /// Page completely navigated to and needs to update information.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // Clears the zone selection each time the page is shown again, so a returning zone
                // page leaves no row selected.
                SelectedZone = null;

                if (parameters.ContainsKey("selectedSite"))
                {
                    SelectedSite = parameters.GetValue<DirectSite>("selectedSite");
                    Logger.CurrentSelectedSiteId = SelectedSite?.Id.ToString();

                    // "fromSelectSite" marks a switch made on the SelectSite page. The old site's
                    // zones are cleared before the new site's zones load, so they never show under
                    // the new site.
                    if (parameters.ContainsKey("fromSelectSite"))
                    {
                        Zones = new ObservableCollection<DirectZone>();
                        GetZonesAndAppliances();
                    }
                }

                // Replaces SelectedSite with the entry of the same Id from the cached sites list.
                // If that entry is missing, the passed instance is kept.
                if (parameters.ContainsKey("loadSiteFromCache") && SelectedSite != null && parameters.GetValue<bool>("loadSiteFromCache"))
                {
                    // The Catch turns any error from the cache read, such as a missing key, into
                    // an empty list, so the lookup below never throws on a cold cache.
                    var cachedSitesZone = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites")
                                .Catch(Observable.Return(new List<DirectSite>()));

                    if (cachedSitesZone == null)
                    {
                        cachedSitesZone = new List<DirectSite>();
                    }

                    var site = cachedSitesZone.FirstOrDefault(x => x.Id == SelectedSite.Id);
                    if (site != null)
                    {
                        SelectedSite = site;
                    }
                }

                // Override dialogs return their choice here. The SiteOverride mode applies to
                // every zone of the site, and any other mode applies to the single zone in
                // data.ZoneId.
                if (parameters.ContainsKey("overridePopupResult"))
                {
                    var data = parameters.GetValue<OverridePopupResult>("overridePopupResult");
                    if (data.OverridePopupMode == OverridePopupMode.SiteOverride)
                    {
                        await ApplySiteOverride(data.Mode, data.OverrideDateTo);
                    }
                    else
                    {
                        await ApplyZoneOverride(data.ZoneId, data.Mode, data.OverrideDateTo);
                    }
                }

                // The toggle check runs on each visit as well as in Initialize, so a toggle turned
                // on while the app runs still redirects.
                RefreshTogglesandNavigate();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), nameof(SitesPageNewViewModel));
            }
        }

        /// <summary>
        /// Cancels any background zone load or override before tearing down, so that none of them
        /// updates this view model after it is destroyed.
        /// </summary>
        public override void Destroy()
        {
            try
            {
                tokenSource?.Cancel();
            }
            catch (Exception ex)
            {
                Logger.LogEvent($"Could not cancel token source. {ex.Message}", nameof(Destroy), nameof(SitesPageNewViewModel));
            }

            base.Destroy();

            IsActiveChanged -= HandleIsActiveTrue;
            IsActiveChanged -= HandleIsActiveFalse;
        }

        /// <summary>
        /// Rebuilds Sites sorted by Name. Example: with 3 sites, HasNoSites is false and
        /// HasMoreThanOneSite is true. With 1 site both are false. With null, the lifted comparison
        /// null &gt; 1 is false, HasNoSites is true and Sites becomes empty.
        /// </summary>
        public void UpdateDisplay(List<DirectSite> sites)
        {
            Logger.LogEvent("Executing UpdateDisplay. (Sites List)");

            try
            {
                HasNoSites = sites == null || sites.Count < 1;
                HasMoreThanOneSite = sites?.Count > 1;

                if (sites != null)
                {
                    Sites = new ObservableCollection<DirectSite>(sites.OrderBy(x => x.Name));
                }
                else
                {
                    Sites = new ObservableCollection<DirectSite>();
                }

                Logger.LogEvent($"Successfully updated display. Number of Sites: {Sites?.Count}.");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(UpdateDisplay));
            }
        }

        /// <summary>
        /// Any NetworkAccess value other than Internet, including constrained access, throws
        /// NoInternetException before the API is called. Callers pass that exception to HandleError
        /// or to the GetSites error callback.
        /// </summary>
        public async Task<List<DirectSite>> GetSitesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet");
            }

            Logger.LogEvent("Calling API to get Sites from server");
            var result = await _apiService.GetSites();
            // The result may be null. The logged count is then blank, and UpdateDisplay treats
            // null as no sites.
            Logger.LogEvent($"Successfully got Sites from server. Number of Sites: {result?.Count}.");
            return result;
        }

        /// <summary>
        /// Handles the event when application resuming.
        /// </summary>
        public override void OnResume()
        {
            Logger.LogEvent("Executing OnResume.");

            base.OnResume();

            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (ShowSiteOverview)
                    {
                        GetZonesAndAppliances();
                    }
                    else
                    {
                        GetSites(true);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(OnResume), nameof(SitesPageNewViewModel));
            }
        }

        /// <summary>
        /// Public zone refresh that goes straight to the server and skips the cache. It takes a
        /// fresh token first, so any load or override already running is cancelled.
        /// </summary>
        public async Task GetZonesFromServerAndUpdateDisplay()
        {
            Logger.LogEvent("Executing GetZonesFromServerAndUpdateDisplay.");

            try
            {
                CancelRunningTaskAndCreateNewToken();
                // The token is captured before the await. If another operation replaces the source
                // meanwhile, the old source is cancelled and the check below throws.
                var capturedtoken = tokenSource.Token;

                var zones = await GetZonesAndAppliancesFromServer();

                // A cancelled run throws OperationCanceledException. The catch below swallows it
                // without an error, so only the newest run updates Zones.
                capturedtoken.ThrowIfCancellationRequested();

                UpdateDisplay(zones);
            }
            catch (Exception ex)
            {
                if (!(ex is OperationCanceledException))
                {
                    HandleError(ex, nameof(GetZonesFromServerAndUpdateDisplay), nameof(SitesPageNewViewModel));
                }
            }
        }

        /// <summary>
        /// Fetches the zones of SelectedSite, which must not be null because its Id is read
        /// directly. The caller is responsible for storing the result in the cache.
        /// </summary>
        public async Task<List<DirectZone>> GetZonesAndAppliancesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet");
            }

            Logger.LogEvent($"Calling API to get zones for site. Site Id: {SelectedSite?.Id}.");
            var zones = await _apiService.GetZonesForSite(SelectedSite.Id);

            Logger.LogEvent($"Local storage updated successfully. Site Id: {SelectedSite?.Id}. Number of zones returned: {zones?.Count}.");
            return zones;
        }

        /// <summary>
        /// Executes the refresh zones and appliances command.
        /// </summary>
        /// <param name="obj">Object.</param>
        public void ExecuteRefreshZonesAndAppliancesCommand(object obj)
        {
            Logger.LogEvent($"Executing {nameof(ExecuteRefreshZonesAndAppliancesCommand)}. Site Id: {SelectedSite?.Id}.");

            try
            {
                GetZonesAndAppliances();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteRefreshZonesAndAppliancesCommand));
            }
        }

        /// <summary>
        /// Back acts on the page state. From the sites list it leaves the page, and from a site
        /// overview it returns to the list in place.
        /// </summary>
        public async void ExecuteBackCommand()
        {
            Logger.LogEvent("User has pressed the back button.");

            try
            {
                if (!ShowSiteOverview)
                {
                    Logger.LogEvent("Navigating back from SitesPageNewViewModel.");
                    await NavigationService.GoBackAsync();
                }
                else
                {
                    ExecuteBackToSitesList();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteBackCommand));
            }
        }

        /// <summary>
        /// Returning to the list cancels the running zone work first, so a late zone result cannot
        /// fill Zones after it has been cleared.
        /// </summary>
        public void ExecuteBackToSitesList()
        {
            Logger.LogEvent("Executing ExecuteBackToSitesList.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    if (ShowSiteOverview)
                    {
                        CancelRunningTaskAndCreateNewToken();
                        // Forces a fresh site fetch. The cached list is still shown at once, and
                        // the server result replaces it when it arrives.
                        GetSites(true);
                        ShowSiteOverview = false;
                        SelectedSite = null;
                        SelectedZone = null;
                        Zones = new ObservableCollection<DirectZone>();

                        // Logger context ids are cleared so that later log entries are not tagged
                        // with the site and zone just left.
                        Logger.CurrentSelectedSiteId = string.Empty;
                        Logger.CurrentSelectedZoneId = string.Empty;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteBackToSitesList));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Runs on the main thread because it reads MainPage's navigation stack and may navigate.
        /// The callers do not wait for it.
        /// </summary>
        void RefreshTogglesandNavigate()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await _featureTogglesService.RefreshAsync();
                    var status = await _featureTogglesService.GetStatusAsync("QuaraRiaNoLongerSupported");
                    NavigateToPage = status == Constants.EToggleStatus.Active;

                    // Looks at the top page of the stack, so the redirect is skipped when
                    // AppNoLongerSupportedPage already shows and no second copy is pushed.
                    var pagestack = Prism.PrismApplicationBase.Current.MainPage.Navigation.NavigationStack;
                    bool isShowing = false;
                    if (pagestack.Count > 0)
                    {
                        isShowing = pagestack[pagestack.Count - 1].GetType() == typeof(QuaraRia.Views.AppNoLongerSupportedPage);
                    }

                    if (NavigateToPage)
                    {
                        if (!isShowing)
                        {
                            // The leading slash makes this an absolute Prism navigation, which
                            // replaces the navigation stack with a NavigationPage hosting
                            // AppNoLongerSupportedPage.
                            await NavigationService.NavigateAsync("/NavigationPage/AppNoLongerSupportedPage");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // These three exception types end the check silently. Every other exception is
                    // logged.
                    if (ex is NoAccessException ||
                        ex is TokenFetchException ||
                        ex is TaskCanceledException)
                    {
                        return;
                    }

                    Logger.LogException(ex, $"RefreshTogglesandNavigate", typeof(App).ToString());
                }
            });
        }

        /// <summary>
        /// A variant that only updates NavigateToPage and never navigates. An UNDEFINED status
        /// leaves the current value unchanged instead of setting it to false.
        /// </summary>
        private async Task RefreshFeatureToggles()
        {
            try
            {
                await _featureTogglesService.RefreshAsync();
                var status = await _featureTogglesService.GetStatusAsync("QuaraRiaNoLongerSupported");

                if (status != EToggleStatus.UNDEFINED)
                {
                    NavigateToPage = status == Constants.EToggleStatus.Active;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, $"RefreshFeatureToggles", typeof(App).ToString());
            }
        }

        /// <summary>
        /// Handles the is active property true
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Arguments.</param>
        private async void HandleIsActiveTrue(object sender, EventArgs args)
        {
            if (IsActive)
            {
                try
                {
                    if (ShowSiteOverview)
                    {
                        // In the overview, zones are reloaded for the still-selected site, and the
                        // site list is also refreshed in the background so that returning to it
                        // shows current data.
                        Logger.CurrentSelectedSiteId = SelectedSite?.Id.ToString();
                        Logger.CurrentSelectedZoneId = string.Empty;
                        SelectedZone = null;

                        GetZonesAndAppliances();
                        GetSites(true);
                    }
                    else
                    {
                        Logger.CurrentSelectedSiteId = string.Empty;
                        Logger.CurrentSelectedZoneId = string.Empty;
                        SelectedSite = null;

                        // Cached sites set HasNoSites at once, so an empty state can show before
                        // the forced server fetch in GetSites finishes.
                        var cachedSites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites")
                                .Catch(Observable.Return(new List<DirectSite>()));

                        HasNoSites = cachedSites == null || cachedSites.Count < 1;
                        GetSites(true);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(HandleIsActiveTrue));
                }
            }
        }

        /// <summary>
        /// Subscribed in the constructor and removed in Destroy alongside HandleIsActiveTrue.
        /// </summary>
        private void HandleIsActiveFalse(object sender, EventArgs args)
        {
            // Intentionally left blank
        }

        /// <summary>
        /// Executes the open site settings command
        /// </summary>
        /// <param name="obj">Object.</param>
        private async void ExecuteOpenSiteSettingsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    if (obj is DirectSite)
                    {
                        SelectedSite = obj as DirectSite;
                    }

                    Logger.CurrentSelectedSiteId = SelectedSite?.Id.ToString();
                    Logger.LogEvent($"User has pressed open Site settings button. Site Id: {SelectedSite?.Id}.");

                    if (SelectedSite != null)
                    {
                        var param = new NavigationParameters
                    {
                        { "SelectedSite", SelectedSite.Clone() }
                    };

                        await NavigationService.NavigateAsync("SiteSettingsPage", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenSiteSettingsCommand));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// obj is expected to be the tapped DirectSite. A different type gives a null SelectedSite,
        /// which still opens the overview state with a null site.
        /// </summary>
        private void ExecuteSiteSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    SelectedSite = obj as DirectSite;
                    Logger.CurrentSelectedSiteId = SelectedSite?.Id.ToString();

                    Logger.LogEvent($"User has selected a Site. Site Id: {SelectedSite?.Id}.");
                    NavigateToOverviewPage();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSiteSelectedCommand));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Switches this page into the overview state. There is no page navigation. loadList false
        /// leaves zone loading to a later call.
        /// </summary>
        private void NavigateToOverviewPage(bool loadList = true)
        {
            Logger.LogEvent($"Executing {nameof(NavigateToOverviewPage)}. Site Id: {SelectedSite?.Id}. Show site overview: {ShowSiteOverview}. Load List: {loadList}.");

            try
            {
                // The selected site's time zone name is stored on App before the overview shows. A
                // null site stores null.
                App.TimeZoneForSelectedSite = SelectedSite?.TimeZoneName;
                ShowSiteOverview = true;

                if (loadList)
                {
                    GetZonesAndAppliances();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(NavigateToOverviewPage));
            }
        }

        /// <summary>
        /// Opens AddEditSite with "loadFromCache" set to true.
        /// </summary>
        private async void ExecuteOpenAddSite(object obj)
        {
            Logger.LogEvent("User has pressed add Site button.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                {
                    { "loadFromCache", true }
                };

                    await NavigationService.NavigateAsync("AddEditSite", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenAddSite));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Uses Akavache GetAndFetchLatest on "Sites". The cached list is emitted first. If the
        /// predicate allows, GetSitesFromServer runs and its result is emitted too and stored.
        /// UpdateDisplay can therefore run twice.
        /// </summary>
        private void GetSites(bool force = false)
        {
            Logger.LogEvent("Executing GetSites.");

            var cache = BlobCache.LocalMachine;

            try
            {
                cache.GetAndFetchLatest(
                    "Sites",
                    () => GetSitesFromServer(),
                    offset =>
                    {
                        // offset is the time the cached entry was written. Example: an entry
                        // written 25 hours ago gives 25 h, which is over 24 h, so a fetch happens
                        // even without force.
                        var elapsed = DateTimeOffset.Now - offset;

                        var result = force || (elapsed > new TimeSpan(hours: 24, minutes: 0, seconds: 0));
                        return result;
                    })

                .Subscribe(
                    sites => {
                        UpdateDisplay(sites);
                    }
                    ,
                    err => HandleError(err, nameof(GetSites), nameof(SitesPageNewViewModel).ToString()));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(GetSites));
            }
        }

        /// <summary>
        /// Opens SelectSite in SiteOverview mode with the current site's Id. The chosen site
        /// returns through OnNavigatedTo with "selectedSite" and "fromSelectSite". A null
        /// SelectedSite throws, and the exception is logged.
        /// </summary>
        private async void ExecuteSwitchSiteCommand(object obj)
        {
            Logger.LogEvent($"User has selected the switch site button. Current Site Id: {SelectedSite?.Id}.");
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                {
                    { "selectSiteMode", SelectSiteMode.SiteOverview },
                    { "currentSiteId", SelectedSite.Id }
                };

                    await NavigationService.NavigateAsync("SelectSite", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSwitchSiteCommand));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteOpenOverridePopupCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The parameter must be a string, and a different type throws
                    // InvalidCastException, which is logged. "1" applies Timer straight away with
                    // no end date and no dialog. "2", "3" and "4" open the dialog for Eco, Comfort
                    // and Away.
                    var overrideMode = (string)obj;

                    if (overrideMode == "1")
                    {
                        Logger.LogEvent($"User has selected the timer button. Site Id: {SelectedSite?.Id}.");
                        await ApplySiteOverride(ApplianceMode.Timer, null);
                        return;
                    }

                    OverrideMode siteOverrideMode;
                    switch (overrideMode)
                    {
                        case "2":
                            Logger.LogEvent($"User has selected the eco button. Site Id: {SelectedSite?.Id}.");
                            siteOverrideMode = OverrideMode.Eco;
                            break;
                        case "3":
                            Logger.LogEvent($"User has selected the comfort button. Site Id: {SelectedSite?.Id}.");
                            siteOverrideMode = OverrideMode.Comfort;
                            break;
                        case "4":
                            Logger.LogEvent($"User has selected the away button. Site Id: {SelectedSite?.Id}.");
                            siteOverrideMode = OverrideMode.Away;
                            break;
                        default:
                            // An unknown value ends here. The catch below logs it and the finally
                            // clears the navigation lock.
                            throw new Exception($"Invalid button selected: {overrideMode}.");
                    }

                    var param = new NavigationParameters
                {
                    { "overrideMode", siteOverrideMode },
                    { "overridePopupMode", OverridePopupMode.SiteOverride }
                };

                    // The dialog's choice comes back through OnNavigatedTo as
                    // "overridePopupResult", which calls ApplySiteOverride.
                    await NavigationService.NavigateAsync("DialogOverride", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenOverridePopupCommand));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Sets the mode on every cached zone of the site and shows the result before the server
        /// answers, then sends the request in a background task. Offline, it returns without
        /// changing anything.
        /// </summary>
        private async Task ApplySiteOverride(ApplianceMode mode, DateTime? overrideEndDate)
        {
            Logger.LogEvent($"Executing {nameof(ApplySiteOverride)}. Site Id: {SelectedSite?.Id}. Mode: {mode}. {(overrideEndDate.HasValue ? $"Until: {overrideEndDate}." : string.Empty)}");

            // Cancels any running zone load, so it cannot overwrite these changes with stale
            // server data after the cache write below.
            CancelRunningTaskAndCreateNewToken();

            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    return;
                }

                var cachedSitesZone = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedSite.Id}")
                        .Catch(Observable.Return(new List<DirectZone>()));

                if (cachedSitesZone != null)
                {
                    foreach (var directZone in cachedSitesZone)
                    {
                        if (directZone.DirectZoneSetting != null)
                        {
                            // Zones without a DirectZoneSetting are skipped. Without an end date,
                            // a zone keeps its existing OverrideDateTo.
                            directZone.DirectZoneSetting.CurrentMode = (short)mode;

                            if (overrideEndDate.HasValue)
                            {
                                // The cached end date is converted to UTC for the site's time
                                // zone. The API request below carries overrideEndDate as it was
                                // passed.
                                directZone.DirectZoneSetting.OverrideDateTo = App.GetUtcDateTimeForSiteTimeZone(overrideEndDate.Value);
                            }
                        }
                    }

                    await BlobCache.LocalMachine.InsertObject($"Zones{SelectedSite.Id}", cachedSitesZone);
                }

                UpdateDisplay(cachedSitesZone);

                // The returned task is discarded. The token passed here only stops the lambda from
                // starting if it is already cancelled, and later cancellation is seen through
                // capturedToken.
                _ = Task.Factory.StartNew(async () =>
                    {
                        // Read when the lambda starts, so this run keeps checking the token that
                        // was current then, even if a later call replaces the field.
                        var capturedToken = token;

                        try
                        {
                            Logger.LogEvent($"Calling API to apply site override. Site Id: {SelectedSite?.Id}. Mode: {mode}. {(overrideEndDate.HasValue ? $"Until: {overrideEndDate}." : string.Empty)}.");
                            var response = await _apiService.ApplySiteOverride(
                            new SiteOverrideRequest
                            {
                                SiteId = SelectedSite.Id,
                                Mode = (short)mode,
                                OverrideDateTo = overrideEndDate
                            });

                            Logger.LogEvent($"Successfully returned from API. Site Id: {SelectedSite?.Id}. Mode: {mode}. {(overrideEndDate.HasValue ? $"Until: {overrideEndDate}." : string.Empty)}.");

                            // When a newer operation has taken over while the API call ran, the
                            // response is dropped before it reaches the cache or the display.
                            capturedToken.ThrowIfCancellationRequested();

                            // The command response is passed to
                            // UpdateConnectionStateOfAppliancesInCacheFromCommandResponse, and the
                            // zone list that method returns is what gets displayed.
                            var updatedZonesAndAppliances = await UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(response);

                            Device.BeginInvokeOnMainThread(() =>
                        {
                            UpdateDisplay(updatedZonesAndAppliances);
                        });
                        }
                        catch (Exception ex)
                        {
                            if (!(ex is OperationCanceledException))
                            {
                                Logger.LogException(ex, nameof(ApplySiteOverride));
                            }
                        }

                    }, token);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ApplySiteOverride));
            }
        }

        /// <summary>
        /// Opens AddZoneAppliance for the current site's Id. A null SelectedSite throws, and the
        /// exception is logged.
        /// </summary>
        private async void ExecuteAddProductZoneCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the add product/zone button. Site Id: {SelectedSite?.Id}.");
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                {
                    { "siteId", SelectedSite.Id }
                };
                    await NavigationService.NavigateAsync("AddZoneAppliance", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteAddProductZoneCommand));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteZoneSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The loading mask stays up for at least the 500 ms delay and until
                    // NavigateAsync completes. Disposing it at the end of the using block removes
                    // it.
                    using (_dialogs.Loading(LanguageResources.Loading, null, null, true, MaskType.Black))
                    {
                        await Task.Delay(500);

                        // obj is expected to be the tapped DirectZone. Any other type passes a
                        // null zone to ZoneOverviewPage.
                        SelectedZone = obj as DirectZone;
                        Logger.CurrentSelectedZoneId = SelectedZone?.Id.ToString();
                        Logger.LogEvent($"User has selected a zone. Site Id: {SelectedSite?.Id}. Zone Id: {SelectedZone?.Id}.");

                        var param = new NavigationParameters
                    {
                        { "selectedZone", SelectedZone }
                    };

                        await NavigationService.NavigateAsync("ZoneOverviewPage", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteZoneSelectedCommand));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Same flow as ApplySiteOverride but for one zone. Only the cached zone whose Id matches
        /// zoneId is changed. If none matches, the list is written back and shown unchanged.
        /// </summary>
        private async Task ApplyZoneOverride(Guid zoneId, ApplianceMode mode, DateTime? overrideEndDate)
        {
            Logger.LogEvent($"Executing {nameof(ApplyZoneOverride)}. Site Id: {SelectedSite?.Id}. Zone Id: {SelectedZone?.Id}. Mode: {mode}. {(overrideEndDate.HasValue ? $"Until: {overrideEndDate}." : string.Empty)}.");

            // A zone override also cancels any running zone load or site override, because each of
            // them writes to the same cached zone list.
            CancelRunningTaskAndCreateNewToken();

            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    return;
                }

                var cachedSitesZone = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedSite.Id}")
                        .Catch(Observable.Return(new List<DirectZone>()));

                if (cachedSitesZone != null)
                {
                    var directZone = cachedSitesZone.FirstOrDefault(x => x.Id == zoneId);
                    if (directZone?.DirectZoneSetting != null)
                    {
                        directZone.DirectZoneSetting.CurrentMode = (short)mode;

                        if (overrideEndDate.HasValue)
                        {
                            directZone.DirectZoneSetting.OverrideDateTo = App.GetUtcDateTimeForSiteTimeZone(overrideEndDate.Value);
                        }
                    }

                    await BlobCache.LocalMachine.InsertObject($"Zones{SelectedSite.Id}", cachedSitesZone);
                }

                UpdateDisplay(cachedSitesZone);

                // Unlike the site override, this task starts without a token and calls
                // UpdateDisplay directly, which moves itself onto the main thread.
                _ = Task.Factory.StartNew(async () =>
                    {
                        var capturedToken = token;

                        try
                        {
                            Logger.LogEvent($"Calling API to apply zone override. Site Id: {SelectedSite?.Id}. Zone Id: {SelectedZone?.Id}. Mode: {mode}. {(overrideEndDate.HasValue ? $"Until: {overrideEndDate}." : string.Empty)}.");
                            var response = await _apiService.ApplyZoneOverride(
                            new ZoneOverrideRequest
                            {
                                SiteId = SelectedSite.Id,
                                ZoneId = zoneId,
                                Mode = (short)mode,
                                OverrideDateTo = overrideEndDate
                            });

                            Logger.LogEvent($"API returned successfully. Updating cache. Site Id: {SelectedSite?.Id}.Zone Id: {SelectedZone?.Id}. Mode: {mode}. {(overrideEndDate.HasValue ? $"Until: {overrideEndDate}." : string.Empty)}.");

                            // Drops the response when a newer operation cancelled this token
                            // during the API call.
                            capturedToken.ThrowIfCancellationRequested();

                            // Passing true and zoneId applies the command response to that zone
                            // only.
                            var updatedZonesAndAppliances = await UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(response, true, zoneId);

                            UpdateDisplay(updatedZonesAndAppliances);
                        }
                        catch (Exception ex)
                        {
                            if (!(ex is OperationCanceledException))
                            {
                                Logger.LogException(ex, nameof(ApplyZoneOverride));
                            }
                        }

                    });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ApplyZoneOverride));
            }
        }

        private async void ExecuteOpenNowOverridePopupCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The parameter is unboxed to a Guid zone id. A different type throws
                    // InvalidCastException, which is logged, and no dialog opens.
                    var zoneId = (Guid)obj;
                    Logger.LogEvent($"User has pressed the Now Override popup button for a zone. Site Id: {SelectedSite?.Id}. Zone Id: {zoneId}.");

                    // allowModeSelection lets the dialog pick the mode. OnNavigatedTo later sends
                    // its result to ApplyZoneOverride, because the popup mode is not SiteOverride.
                    var param = new NavigationParameters
                {
                    { "zoneId", zoneId },
                    { "allowModeSelection", true },
                    { "overridePopupMode", OverridePopupMode.ZoneOverrride }
                };

                    await NavigationService.NavigateAsync("DialogOverride", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenNowOverridePopupCommand));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Cache first, then server. Cached zones show at once when the cache has any, then the
        /// server list is stored under "Zones{siteId}" and shown. All of this runs in the
        /// background and replaces any earlier load.
        /// </summary>
        private void GetZonesAndAppliances()
        {
            Logger.LogEvent($"Executing {nameof(ExecuteRefreshZonesAndAppliancesCommand)}. Site Id: {SelectedSite?.Id}.");

            CancelRunningTaskAndCreateNewToken();

            _ = Task.Factory.StartNew(async () =>
                {
                    // SelectedSite.Id is read inside the lambda, so the load uses the site
                    // selected when the task runs.
                    var capturedToken = token;

                    // Cancellation is checked before the server call and before the cache write,
                    // so a superseded load never writes another site's zones into the cache.
                    try
                    {
                        // Get zones from cache
                        var cachedSitesZone = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedSite.Id}")
                            .Catch(Observable.Return(new List<DirectZone>()));

                        // UpdatePage
                        if (cachedSitesZone != null && cachedSitesZone.Count > 0)
                        {
                            // An empty cache shows nothing here, so an empty zone state only
                            // appears once the server has answered.
                            UpdateDisplay(cachedSitesZone);
                        }

                        // Get zones from server
                        capturedToken.ThrowIfCancellationRequested();
                        var serverZones = await GetZonesAndAppliancesFromServer();

                        // Update cache
                        capturedToken.ThrowIfCancellationRequested();
                        await BlobCache.LocalMachine.InsertObject($"Zones{SelectedSite.Id}", serverZones);

                        // Update State
                        UpdateDisplay(serverZones);
                    }
                    catch (Exception ex)
                    {
                        if (!(ex is OperationCanceledException))
                        {
                            // Real failures, such as no internet, reach HandleError. Cancellation
                            // by a newer operation is silent.
                            HandleError(ex, nameof(GetZonesAndAppliances), nameof(SitesPageNewViewModel));
                        }
                    }
                }
                , token);
        }

        /// <summary>
        /// Every caller goes through BeginInvokeOnMainThread here, so background tasks may call it
        /// directly. Zones are sorted by PredefinedZone.Order, then by the predefined name, or by
        /// ZoneName for zones without a predefined zone.
        /// </summary>
        private void UpdateDisplay(List<DirectZone> zonesAndAppliances)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // A null or empty list sets HasNoZones. A null list also clears Zones and the
                    // common mode in the else branch below.
                    HasNoZones = zonesAndAppliances == null || zonesAndAppliances.Count < 1;
                    if (zonesAndAppliances != null)
                    {
                        Zones = new ObservableCollection<DirectZone>(zonesAndAppliances.OrderBy(x => x.PredefinedZone?.Order).ThenBy(x => x.PredefinedZone != null ? x.PredefinedZone?.Name : x.ZoneName));

                        try
                        {
                            // Any zone with a null DirectAppliances or DirectZoneSetting throws in
                            // this block. The inner catch then resets the common mode to false and
                            // -1, while Zones keeps the list already set.
                            AtLeastOneZoneHasAppliances = zonesAndAppliances.SelectMany(x => x.DirectAppliances).Any();
                            if (AtLeastOneZoneHasAppliances)
                            {
                                var states = zonesAndAppliances.Select(x => x.DirectZoneSetting).ToList();
                                // First() cannot fail here: appliances exist, so at least one zone
                                // exists.
                                var firstSetting = states.First();

                                // Example: modes 2, 2, 2 give AllZonesInSameMode true and
                                // AllZonesMode 2. Modes 2, 3 give false and -1.
                                AllZonesInSameMode = states.All(s => s.CurrentMode == firstSetting.CurrentMode);
                                if (AllZonesInSameMode)
                                {
                                   AllZonesMode = firstSetting.CurrentMode;
                                }
                                else
                                {
                                    AllZonesMode = -1;
                                }
                            }
                            else
                            {
                                AllZonesInSameMode = false;
                                AllZonesMode = -1;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.LogException(ex, nameof(UpdateDisplay));
                            AllZonesInSameMode = false;
                            AllZonesMode = -1;
                        }
                    }
                    else
                    {
                        Zones = new ObservableCollection<DirectZone>();
                        AllZonesInSameMode = false;
                        AllZonesMode = -1;
                    }

                    Logger.LogEvent($"Successfully updated display. Site Id: {SelectedSite?.Id}. Number of zones: {Zones.Count}.");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(UpdateDisplay));
                }
            });
        }

        /// <summary>
        /// Cancels whatever background zone load or override is running and installs a new source
        /// and token for the next one. If Cancel throws, the failure is logged and a new source is
        /// still created.
        /// </summary>
        private void CancelRunningTaskAndCreateNewToken()
        {
            try
            {
                try
                {
                    tokenSource?.Cancel();
                }
                catch (Exception ex)
                {
                    Logger.LogEvent($"Could not cancel token source. {ex.Message}", nameof(CancelRunningTaskAndCreateNewToken), nameof(SitesPageNewViewModel));
                }

                // Create new token
                tokenSource = new CancellationTokenSource();
                // token is updated together with tokenSource because background lambdas read this
                // field, not the source.
                token = tokenSource.Token;
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(CancelRunningTaskAndCreateNewToken), nameof(SitesPageNewViewModel));
            }
        }

        #endregion
    }
}

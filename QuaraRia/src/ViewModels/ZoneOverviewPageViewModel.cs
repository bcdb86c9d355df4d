/*
 * Backs the page for one heating zone: it shows the zone's current mode and target temperature,
 * lists its appliances sorted by name, and lets the user apply an override, edit the eco or
 * comfort temperature, toggle the key lock, open schedules and act on a single appliance. Most
 * changes follow one pattern. The zone list cached in BlobCache.LocalMachine under "Zones" plus
 * the site id is edited first, SelectedZone becomes the edited entry and UpdateDisplay redraws,
 * then the API call runs on a background task that is not awaited. UpdateDisplay turns
 * DirectZoneSetting into the bound flags, subtitle, temperature index and colours, and posts them
 * to the main thread. Server refreshes and overrides share one cancellation token source, replaced
 * on each such request and cancelled in Destroy, so a reply to an older request is dropped. Most
 * commands use CanNavigate as a guard so a second tap while one is running is ignored.
 */
using Acr.UserDialogs;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using QuaraRia.Views;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class ZoneOverviewPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Every server call in this class goes through this service: zone fetch, zone override,
        /// eco and comfort temperature updates, zone lock and appliance deletion.
        /// </summary>
        private readonly IAPIService _apiService;
        /// <summary>
        /// Used here only for the error message that RemoveAppliance passes to HandleError when a
        /// delete fails.
        /// </summary>
        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Not set directly: the Appliances setter recomputes it from the number of appliances each
        /// time the list is replaced.
        /// </summary>
        private int _applianceListHeight = 0;
        private ObservableCollection<DirectAppliance> _appliances;
        /// <summary>
        /// The three colour fields start at the same value, which
        /// UpdateBackgroundColourBasedOnTempIndex restores whenever the zone is in neither eco nor
        /// comfort mode.
        /// </summary>
        private Color _backgroundColor = Color.FromHex("#FF2F3F51");
        private int _currentModeTemp;
        private bool _displayModeImage = false;
        private bool _displayOverrideDetails = false;
        private bool _displayScheduleDetails;
        private Color _endColor = Color.FromHex("#FF2F3F51");
        private bool _inComfortMode;
        private bool _inEcoMode;
        private bool _inEditTempMode;
        private bool _isRefreshing = false;
        private bool _lockToggleValue;
        private string _nextModeChangeString;
        private string _pageSubtitle;
        private DirectAppliance _selectedAppliance;
        /// <summary>
        /// An index into _temperatureList, not a temperature; with the list starting at 7, index i
        /// means i + 7 degrees, so 21 degrees is index 14.
        /// </summary>
        private int _selectedTemperatureIndex;
        private DirectZone _selectedZone;
        private Color _startColor = Color.FromHex("#FF2F3F51");
        /// <summary>
        /// Filled once by the constructor with 7 to 30 in ascending order (24 entries); the
        /// clamping in UpdateDisplay and ExecuteBackCommand treats the first and last entries as
        /// the minimum and maximum.
        /// </summary>
        private List<int> _temperatureList = new List<int>();
        /// <summary>
        /// Always the Token of the current tokenSource; the two are replaced together in
        /// CancelRunningTaskAndCreateNewToken, and background tasks read this field when they start
        /// running.
        /// </summary>
        private CancellationToken token;
        private CancellationTokenSource tokenSource;

        public ZoneOverviewPageViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            // Each command wraps a private handler; the view binds to the ICommand properties
            // declared below.
            BackCommand = new Command(ExecuteBackCommand);
            RefreshZoneCommand = new Command(ExecuteRefreshZoneCommand);
            EnterEditTempModeCommand = new Command(ExecuteEnterEditModeCommand);
            TemperatureChangedCommand = new Command(ExecuteTemperatureChangedCommand);
            SpeakTemperatureCommand = new Command(ExecuteSpeakTemperatureCommand);
            OpenOverridePopupCommand = new Command(ExecuteOpenOverridePopupCommand);
            SetTemperatureCommand = new Command(ExecuteSetTemperatureCommand);
            ZoneSettingsCommand = new Command(ExecuteZoneSettingsCommand);
            ChangeScheduleCommand = new Command(ExecuteChangeScheduleCommand);
            OpenApplianceContextCommand = new Command(ExecuteOpenApplianceContextCommand);
            OpenCurrentScheduleCommand = new Command(ExecuteOpenCurrentScheduleCommand);
            OpenOverridePopupFromCurrentOverrideCommand = new Command(ExecuteOpenOverridePopupFromCurrentOverrideCommand);
            ToggleLockCommand = new Command(ExecuteToggleLockCommand);

            //Build temperature list.  Min temperature is 7.  Max temperature is 30.  We will allow this to be set from 7c to 30c.
            for (var i = 7; i <= 30; i++)
            {
                // Because the list starts at 7 and steps by 1, a temperature's index is
                // temperature minus 7: 7 is index 0 and 30 is index 23.
                _temperatureList.Add(i);
            }

            // Gives token a value before the first background task is queued; Destroy and
            // CancelRunningTaskAndCreateNewToken later cancel whichever source is current.
            tokenSource = new CancellationTokenSource();
            token = tokenSource.Token;
        }

        public ICommand TemperatureChangedCommand { get; set; }
        public ICommand OpenOverridePopupCommand { get; set; }
        public ICommand OpenOverridePopupFromCurrentOverrideCommand { get; set; }
        public ICommand SetTemperatureCommand { get; set; }
        public ICommand ChangeScheduleCommand { get; set; }
        public ICommand OpenApplianceContextCommand { get; set; }
        public ICommand OpenCurrentScheduleCommand { get; set; }
        public ICommand SpeakTemperatureCommand { get; set; }
        public ICommand ToggleLockCommand { get; set; }


        public DirectZone SelectedZone
        {
            get { return _selectedZone; }
            set
            {
                // Replaced wholesale rather than edited in place whenever a cached or server copy
                // arrives; UpdateDisplay must run afterwards for the bound properties to follow
                // it.
                SetProperty(ref _selectedZone, value);
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                // Cleared in the finally blocks of Initialize, OnNavigatedTo and
                // ExecuteRefreshZoneCommand as soon as they return, while any server refresh they
                // started may still be running.
                SetProperty(ref _isRefreshing, value);
            }
        }

        public ObservableCollection<DirectAppliance> Appliances
        {
            get { return _appliances; }
            set 
            { 
                SetProperty(ref _appliances, value);
                // Height is 68 per appliance, so three appliances give 204 and a null list gives
                // 0; it is updated on every assignment, including from UpdateDisplay and
                // RefreshAppliancesFromCache.
                ApplianceListHeight = (value != null) ? value.Count * 68 : 0;
            }
        }

        public DirectAppliance SelectedAppliance
        {
            get { return _selectedAppliance; }
            set
            {
                // Set from the command parameter in ExecuteOpenApplianceContextCommand and cleared
                // when a new zone arrives; the rename, move, change-WiFi, delete and details
                // actions read it when tapped.
                SetProperty(ref _selectedAppliance, value);
            }
        }

        public int SelectedTemperatureIndex
        {
            get { return _selectedTemperatureIndex; }
            // Written by UpdateDisplay and ExecuteBackCommand after clamping, so the value they
            // store always lies between 0 and 23.
            set { SetProperty(ref _selectedTemperatureIndex, value); }
        }

        public bool LockToggleValue
        {
            get { return _lockToggleValue; }
            set
            {
                // The code here writes it only when a lock change fails, setting it back to the
                // opposite of the value the user asked for.
                SetProperty(ref _lockToggleValue, value);
            }
        }

        public ICommand RefreshZoneCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand EnterEditTempModeCommand { get; set; }
        public ICommand ZoneSettingsCommand { get; set; }

        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set { SetProperty(ref _backgroundColor, value); }
        }

        public Color StartColor
        {
            get { return _startColor; }
            set { SetProperty(ref _startColor, value); }
        }

        public string CurrentlyInText
        {
            // Read-only screen reader text, taken from the resources on every read.
            get { return ScreenReaderLanguageResources.CurrentlyIn; }
        }

        public string KeyLockAudio
        {
            get
            {
                // Joins two resource strings with a space into one spoken phrase.
                return $"{LanguageResources.ActivateKeyLock} {LanguageResources.OnAllHeatersInTheZone}";
            }
        }

        public Color EndColor
        {
            get { return _endColor; }
            set { SetProperty(ref _endColor, value); }
        }

        public List<int> TemperatureList
        {
            get { return _temperatureList; }
            // The clamping code indexes the first and last entries, so a replacement list must not
            // be empty and must be sorted ascending.
            set { SetProperty(ref _temperatureList, value); }
        }

        public bool InEditTempMode
        {
            get { return _inEditTempMode; }
            set
            {
                // While true, ExecuteSetTemperatureCommand saves the picked index,
                // ExecuteBackCommand cancels the edit, and the temperature-changed and speak
                // commands respond; they ignore input otherwise.
                SetProperty(ref _inEditTempMode, value);
            }
        }

        public bool DisplayModeImage
        {
            get { return _displayModeImage; }
            set { SetProperty(ref _displayModeImage, value); }
        }

        public bool DisplayScheduleDetails
        {
            get { return _displayScheduleDetails; }
            set { SetProperty(ref _displayScheduleDetails, value); }
        }

        public bool DisplayOverrideDetails
        {
            get { return _displayOverrideDetails; }
            set { SetProperty(ref _displayOverrideDetails, value); }
        }

        public string PageSubtitle
        {
            get { return _pageSubtitle; }
            set { SetProperty(ref _pageSubtitle, value); }
        }

        public string NextModeChangeString
        {
            get { return _nextModeChangeString; }
            set { SetProperty(ref _nextModeChangeString, value); }
        }

        private string _untilNextModeChangeString;
        public string UntilNextModeChangeString
        {
            get { return _untilNextModeChangeString; }
            set { SetProperty(ref _untilNextModeChangeString, value); }
        }

        public int ApplianceListHeight
        {
            get { return _applianceListHeight; }
            set { SetProperty(ref _applianceListHeight, value); }
        }

        public bool InEcoMode
        {
            get { return _inEcoMode; }
            set
            {
                // Set only by UpdateDisplay; ExecuteSetTemperatureCommand uses it to choose
                // between the eco and the comfort temperature, and the colour method uses it to
                // choose the gradient.
                SetProperty(ref _inEcoMode, value);
            }
        }

        public bool InComfortMode
        {
            get { return _inComfortMode; }
            set
            {
                SetProperty(ref _inComfortMode, value);
            }
        }

        public int CurrentModeTemp
        {
            get { return _currentModeTemp; }
            // Holds the clamped temperature from UpdateDisplay, or the value just saved in
            // ExecuteSetTemperatureCommand, and is what ExecuteBackCommand restores the picker to.
            set { SetProperty(ref _currentModeTemp, value); }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // Only acts when a zone is passed; the previous appliance choice is cleared before
                // the new zone is stored.
                if (parameters.ContainsKey("selectedZone"))
                {
                    SelectedAppliance = null;
                    SelectedZone = parameters.GetValue<DirectZone>("selectedZone");
                    // Stored as a string for log context, or null when no zone was passed;
                    // ExecuteBackCommand sets it to an empty string when leaving the page.
                    Logger.CurrentSelectedZoneId = SelectedZone?.Id.ToString();
                    // Draws the passed-in zone at once, then RefreshZoneFromServer replaces it in
                    // the background when the server replies. UpdateDisplay dereferences
                    // SelectedZone, so a missing zone value throws and the exception is only
                    // logged.
                    UpdateDisplay();
                    RefreshZoneFromServer();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Each recognised parameter is handled on its own and in this order, so one navigation
        /// can, for example, both apply a popup result and refresh from the cache. As async void,
        /// it keeps every exception inside its own try block.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                //Refresh page based on parameters
                if (parameters.ContainsKey("selectedZone"))
                {
                    SelectedAppliance = null;
                    SelectedZone = parameters.GetValue<DirectZone>("selectedZone");
                    UpdateDisplay();
                }
                // Only a result in ZoneOverrrideModePreselected mode is applied here; a result in
                // any other popup mode is read and ignored.
                if (parameters.ContainsKey("overridePopupResult"))
                {
                    var result = parameters.GetValue<OverridePopupResult>("overridePopupResult");
                    if (result.OverridePopupMode == OverridePopupMode.ZoneOverrrideModePreselected) //If applying zone settings, send override request to server then refresh zone.
                    {
                        await ApplyZoneOverride(result.Mode, result.OverrideDateTo);
                    }
                }
                // The key must be present and its value true; a false value is treated the same as
                // a missing key.
                if (parameters.ContainsKey("returningFromSchedulePeriods") && parameters.GetValue<bool>("returningFromSchedulePeriods"))
                {
                    await RefreshZoneFromCache();
                }
                if (parameters.ContainsKey("refreshAppliances") && parameters.GetValue<bool>("refreshAppliances"))
                {
                    await RefreshAppliancesFromCache();
                }
                if (parameters.ContainsKey("refreshFromServer") && parameters.GetValue<bool>("refreshFromServer"))
                {
                    // Not awaited: the server refresh runs in the background and redraws on the
                    // main thread when the reply comes.
                    RefreshZoneFromServer();
                }
            }
            catch (Exception ex)
            {
                // The catch block resets the flag through the main thread, and the finally block
                // also resets it directly on the calling thread.
                Device.BeginInvokeOnMainThread(() => 
                {
                    IsRefreshing = false;
                });
                Logger.LogException(ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        public override void Destroy()
        {
            try
            {
                // Cancelling makes any running override or refresh task discard its reply at its
                // cancellation check. A failure to cancel is logged and base.Destroy still runs.
                tokenSource?.Cancel();
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Could not cancel token source. " + ex.Message);
            }

            base.Destroy();
        }

        /// <summary>
        /// The refresh runs on its own background task, so the finally block clears IsRefreshing as
        /// soon as that task is queued, not when the reply arrives.
        /// </summary>
        public void ExecuteRefreshZoneCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the refresh zone button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

            try
            {
                IsRefreshing = true;

                RefreshZoneFromServer();
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshing = false;
                });
                Logger.LogException(ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        public override void OnResume()
        {
            Logger.LogEvent($"Executing {nameof(OnResume)}. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");
            base.OnResume();

            try
            {
                // Refetches the zone each time the app resumes; only errors raised while queuing
                // the refresh reach HandleError here, as the task catches its own.
                RefreshZoneFromServer();
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// The parameter is a string button code. "1" applies Timer mode at once with no end date,
        /// while "2", "3" and "4" open the override popup preset to Eco, Comfort or Away.
        /// </summary>
        private async void ExecuteOpenOverridePopupCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var mode = (string)obj;

                    if (mode == "1")
                    {
                        Logger.LogEvent($"User has selected the {ApplianceMode.Timer} button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone.Id}.");
                        await ApplyZoneOverride(ApplianceMode.Timer);
                    }
                    else
                    {
                        OverrideMode modeToOverrideTo;

                        switch (mode)
                        {
                            case "2":
                                Logger.LogEvent($"User has selected the {OverrideMode.Eco} button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone.Id}.");
                                modeToOverrideTo = OverrideMode.Eco;
                                break;
                            case "3":
                                Logger.LogEvent($"User has selected the {OverrideMode.Comfort} button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone.Id}.");
                                modeToOverrideTo = OverrideMode.Comfort;
                                break;
                            case "4":
                                Logger.LogEvent($"User has selected the {OverrideMode.Away} button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone.Id}.");
                                modeToOverrideTo = OverrideMode.Away;
                                break;
                            default:
                                // Any other code throws; the catch below logs it and the finally
                                // block still restores CanNavigate.
                                throw new Exception($"Invalid button selected: {mode}. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone.Id}.");
                        }

                        // The popup receives the preselected mode, the zone id and the current
                        // setting. If navigation back here carries an overridePopupResult in this
                        // popup mode, OnNavigatedTo passes its mode and end date to
                        // ApplyZoneOverride.
                        NavigationParameters param = new NavigationParameters
                        {
                            {"overrideMode", modeToOverrideTo},
                            {"zoneId", SelectedZone.Id},
                            {"overridePopupMode", OverridePopupMode.ZoneOverrrideModePreselected},
                            {"currentZoneSetting", SelectedZone.DirectZoneSetting}
                        };
                        await NavigationService.NavigateAsync("DialogOverride", param);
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
        /// Opens the same popup as the mode buttons, preset to the family of the zone's current
        /// mode. The three eco modes map to Eco, the three comfort modes to Comfort and the three
        /// away modes to Away.
        /// </summary>
        private async void ExecuteOpenOverridePopupFromCurrentOverrideCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Requires SelectedZone and its DirectZoneSetting to be non-null; otherwise
                    // the exception is logged and nothing opens.
                    var mode = SelectedZone.DirectZoneSetting.CurrentMode;
                    // Any current mode outside the listed cases, such as Schedule, keeps this Eco
                    // default.
                    var modeToOverrideTo = OverrideMode.Eco;

                    switch (mode)
                    {
                        case (short)OverrideMode.Eco://Override --> Eco
                        case (short)OverrideMode.EcoCountDown:
                        case (short)OverrideMode.EcoFrostFree:
                            Logger.LogEvent($"User has selected the current override option.  Opening override popup in eco mode. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.");
                            modeToOverrideTo = OverrideMode.Eco;
                            break;
                        case (short)OverrideMode.Comfort://Override --> Comfort
                        case (short)OverrideMode.ComfortCountDown:
                        case (short)OverrideMode.ComfortFrostFree:
                            Logger.LogEvent($"User has selected the current override option.  Opening override popup in comfort mode. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.");
                            modeToOverrideTo = OverrideMode.Comfort;
                            break;
                        case (short)OverrideMode.OverrideAway:
                        case (short)OverrideMode.RelationshipAwayGOOD:
                        case (short)OverrideMode.RelationshipAwayWARNING:
                            Logger.LogEvent($"User has selected the current override option.  Opening override popup in away mode. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.");
                            modeToOverrideTo = OverrideMode.Away;
                            break;
                    }

                    NavigationParameters param = new NavigationParameters
                    {
                        {"overrideMode", modeToOverrideTo},
                        {"zoneId", SelectedZone.Id},
                        {"overridePopupMode", OverridePopupMode.ZoneOverrrideModePreselected},
                        {"currentZoneSetting", SelectedZone.DirectZoneSetting}
                    };
                    await NavigationService.NavigateAsync("DialogOverride", param);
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
        /// Applies an override optimistically. The cached zone is updated and redrawn first, then
        /// the API is called in the background. overrideEndDate is null for Timer mode and for a
        /// popup result without an end date, in which case the cached OverrideDateTo is left as it
        /// was.
        /// </summary>
        private async Task ApplyZoneOverride(ApplianceMode mode, DateTime? overrideEndDate = null)
        {
            try
            {
                Logger.LogEvent($"Executing {nameof(ApplyZoneOverride)}. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Mode: {mode}. {(overrideEndDate.HasValue ? $"Until: {overrideEndDate}." : string.Empty)}");
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    // Offline, it returns before touching the cache or the display, so nothing on
                    // screen changes.
                    return;
                }

                // Cancels any running server refresh, so an older server copy cannot replace the
                // optimistic state written below.
                CancelRunningTaskAndCreateNewToken();

                //Check cache for zone
                var zones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));
                // The Catch turns a failed cache read, such as a missing key, into an empty list;
                // a zone not found in the list skips the cache write and leaves SelectedZone as it
                // is.
                if (zones != null)
                {
                    var zone = zones.FirstOrDefault(x => x.Id == SelectedZone.Id);
                    if (zone != null)
                    {
                        if (zone.DirectZoneSetting != null)
                        {
                            zone.DirectZoneSetting.CurrentMode = (short)mode;
                            if (overrideEndDate.HasValue)
                            {
                                // The cache stores the end date after
                                // App.GetUtcDateTimeForSiteTimeZone converts it, while the API
                                // request below sends overrideEndDate exactly as passed in.
                                zone.DirectZoneSetting.OverrideDateTo = App.GetUtcDateTimeForSiteTimeZone(overrideEndDate.Value);
                            }
                        }

                        await BlobCache.LocalMachine.InsertObject($"Zones{SelectedZone.SiteId}", zones);

                        // The edited cache entry becomes SelectedZone, so UpdateDisplay draws the
                        // new mode before the server has answered.
                        SelectedZone = zone;
                    }
                }

                // newSetting true makes the voice-over say "set to" rather than "currently in"; it
                // is spoken only when accessibility is enabled.
                UpdateDisplay(true, true);

                // Not awaited. Passing token means a task cancelled before it starts never runs,
                // and exceptions inside are caught by the lambda itself.
                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        // The field is read when the task starts, so a later
                        // CancelRunningTaskAndCreateNewToken or Destroy cancels the source behind
                        // this copy.
                        var liveToken = token;
                        Logger.LogEvent($"Calling API to apply zone override. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Mode: {mode}. {(overrideEndDate.HasValue ? $"Until: {overrideEndDate}." : string.Empty)}");
                        var responseFromCommand = await _apiService.ApplyZoneOverride(new ZoneOverrideRequest()
                        {
                            SiteId = SelectedZone.SiteId,
                            ZoneId = SelectedZone.Id,
                            Mode = (short)mode,
                            OverrideDateTo = overrideEndDate
                        });
                        Logger.LogEvent($"Api returned successfully.");

                        // If a newer refresh or override, or Destroy, cancelled the source while
                        // the API call was pending, the response is dropped here. The catch below
                        // ignores that cancellation silently.
                        liveToken.ThrowIfCancellationRequested();

                        // Hands the command response and the zone id to the shared helper; the
                        // true argument is passed through unchanged.
                        await UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(responseFromCommand, true, SelectedZone.Id);
                    }
                    catch (Exception ex)
                    {
                        if (ex is OperationCanceledException) { }
                        else
                        {
                            HandleError(ex, nameof(ApplyZoneOverride), null, SelectedZone.SiteId);
                        }
                    }
                }, token);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Saves the temperature picked in edit mode to whichever of eco or comfort the zone is
        /// showing. Outside edit mode the press only toggles CanNavigate.
        /// </summary>
        private async void ExecuteSetTemperatureCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the set temperature button. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    if (InEditTempMode)
                    {
                        // The picker index maps straight to a temperature: index 14 gives 21.
                        var tempSelected = TemperatureList[SelectedTemperatureIndex];

                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            // Offline, it returns with edit mode still on and nothing saved; the
                            // finally block still restores CanNavigate.
                            return;
                        }

                        //Check cache for zone
                        var zones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));
                        if (zones != null)
                        {
                            var zone = zones.FirstOrDefault(x => x.Id == SelectedZone.Id);
                            if (zone != null)
                            {
                                if (zone.DirectZoneSetting != null)
                                {
                                    // The target follows the flags UpdateDisplay set. When neither
                                    // is set, as in away, off or a schedule without a current
                                    // period, the cache is rewritten unchanged.
                                    if (InEcoMode)
                                    {
                                        zone.DirectZoneSetting.EcoTemp = (short)tempSelected;
                                    }
                                    else if (InComfortMode)
                                    {
                                        zone.DirectZoneSetting.ComfortTemp = (short)tempSelected;
                                    }
                                }

                                await BlobCache.LocalMachine.InsertObject($"Zones{SelectedZone.SiteId}", zones);

                                SelectedZone = zone;
                            }
                        }

                        // UpdateDisplay then recomputes CurrentModeTemp from SelectedZone. If the
                        // zone was not in the cache, SelectedZone still holds the old
                        // temperatures, so the old value is shown again.
                        CurrentModeTemp = tempSelected;
                        UpdateDisplay();

                        // Edit mode ends as soon as the change is queued, before the server has
                        // confirmed it.
                        InEditTempMode = false;

                        //Update on API
                        Task.Factory.StartNew(async () =>
                        {
                            try
                            {
                                // This task gets no cancellation token, so a later server refresh
                                // or Destroy does not stop it or drop its response.
                                DirectApplianceCommandResponse responseFromCommand;
                                // InEcoMode is read when the task runs. Anything other than eco,
                                // comfort included, goes to the comfort temperature endpoint.
                                if (InEcoMode)
                                {
                                    Logger.LogEvent($"Calling API to update zone eco temperature. Mode: Eco. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}. New Temperature: {tempSelected}.");
                                    responseFromCommand = await _apiService.UpdateZoneEcoTemperature(new UpdateZoneTempRequest()
                                    {
                                        SiteId = SelectedZone.SiteId,
                                        ZoneId = SelectedZone.Id,
                                        NewTemperature = (short)tempSelected
                                    });
                                }
                                else
                                {
                                    Logger.LogEvent($"Calling API to update zone comfort temperature. Mode: Comfort. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}. New Temperature: {tempSelected}.");
                                    responseFromCommand = await _apiService.UpdateZoneComfortTemperature(new UpdateZoneTempRequest()
                                    {
                                        SiteId = SelectedZone.SiteId,
                                        ZoneId = SelectedZone.Id,
                                        NewTemperature = (short)tempSelected
                                    });
                                }

                                await UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(responseFromCommand, true, SelectedZone.Id);
                            }
                            catch (Exception ex)
                            {
                                HandleError(ex, nameof(ApplyZoneOverride), null, SelectedZone.SiteId);
                            }
                        });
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
        /// In edit mode the back button cancels the edit, restoring the picker to CurrentModeTemp;
        /// otherwise it leaves the page.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the back button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    if (InEditTempMode)
                    {
                        InEditTempMode = false;

                        // Clamps CurrentModeTemp into 7 to 30 before looking it up, so a value
                        // such as 35 becomes 30 and selects index 23.
                        if(CurrentModeTemp < TemperatureList[0])
                        {
                            CurrentModeTemp = TemperatureList[0];
                        }
                        if (CurrentModeTemp > TemperatureList[TemperatureList.Count - 1])
                        {
                            CurrentModeTemp = TemperatureList[TemperatureList.Count - 1];
                        }

                        // After clamping the value is always in the list, so this yields
                        // CurrentModeTemp minus 7.
                        SelectedTemperatureIndex = TemperatureList.IndexOf(TemperatureList.FirstOrDefault(x => x == CurrentModeTemp));
                        UpdateDisplay();
                    }
                    else
                    {
                        // Clears the zone context that Initialize set for logging.
                        Logger.CurrentSelectedZoneId = string.Empty;
                        Logger.LogEvent($"Navigating back from ZoneOverviewPageViewModel.");

                        await NavigationService.GoBackAsync();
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
        /// Opens zone settings with a clone, so edits made there do not change the SelectedZone
        /// object held here.
        /// </summary>
        private async void ExecuteZoneSettingsCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the open zone settings button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    NavigationParameters param = new NavigationParameters
                    {
                        { "selectedZone", SelectedZone.Clone() }
                    };
                    await NavigationService.NavigateAsync("ZoneSettingsPage", param);
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Shows a context menu of five appliance actions for the tapped appliance, passed as obj.
        /// </summary>
        private async void ExecuteOpenApplianceContextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The dialog is named after this method, anchored at the bottom, with a cancel
                    // entry.
                    var request = new ContextDialogConfig(nameof(ExecuteOpenApplianceContextCommand))
                    {
                        VerticalOptions = LayoutOptions.End,
                        ShowCancel = true,
                        CancelText = LanguageResources.Cancel
                    };

                    var dialogItems = new ObservableCollection<ContextDialogItem>();
                    // Each item's action is a closure that reads SelectedAppliance and
                    // SelectedZone when it is tapped, not when it is built.
                    dialogItems.Add(new ContextDialogItem() 
                    { 
                        Text = LanguageResources.Rename,
                        Action = async () =>
                        {
                            NavigationParameters param = new NavigationParameters
                            {
                                { "selectedAppliance", SelectedAppliance.Clone() },
                                { "siteId", SelectedZone.SiteId }
                            };
                            await NavigationService.NavigateAsync("RenameAppliance", param);
                        }
                    });
                    dialogItems.Add(new ContextDialogItem() 
                    { 
                        Text = LanguageResources.MoveToAnotherZone,
                        Action = async () =>
                        {
                            //Navigate to select zone page
                            NavigationParameters param = new NavigationParameters
                            {
                                { "siteId", SelectedZone.SiteId },
                                { "selectZoneMode", SelectZoneMode.MoveSingleAppliance },
                                { "selectedAppliances", new List<string> { SelectedAppliance.Id } },
                                { "currentZoneId", SelectedZone.Id }
                            };
                            await NavigationService.NavigateAsync("SelectZone", param);
                        }
                    });
                    dialogItems.Add(new ContextDialogItem() 
                    { 
                        Text = LanguageResources.ChangeWiFiConnection,
                        Action = async () => 
                        {
                            // The edit request is copied from the selected appliance with
                            // TakeOwnershipFromCurrentPrimaryUser false.
                            var addApplianceRequest = new AddApplianceRequest()
                            {
                                TakeOwnershipFromCurrentPrimaryUser = false,
                                ApplianceFriendlyName = SelectedAppliance.FriendlyName,
                                BLEIdentifier = SelectedAppliance.BLEIdentifier,
                                Id = SelectedAppliance.Id,
                                SecurityCode = SelectedAppliance.SecurityCode,
                                ZoneId = SelectedAppliance.ZoneId,
                                SiteId = SelectedZone.SiteId,
                                ProductModelName = SelectedAppliance.ProductModelName
                            };
                            // Passed through the in-memory cache under "AddApplianceRequest"
                            // rather than as a navigation parameter; only the page type and site
                            // id go in the parameters.
                            await BlobCache.InMemory.InsertObject<AddApplianceRequest>("AddApplianceRequest", addApplianceRequest);

                            NavigationParameters param = new NavigationParameters
                            {
                                { "pageType", AddEditApplianceBLEPageType.EditAppliance },
                                { "siteId", SelectedZone.SiteId }
                            };
                            await NavigationService.NavigateAsync("AddEditApplianceBLE", param);
                        }
                    });
                    dialogItems.Add(new ContextDialogItem() { 
                        Text = LanguageResources.DeleteFromSite,
                        Action = async () =>
                        {
                             // Delete asks for confirmation first. The dialog's buttons are built
                             // below and sent inside the config.
                             var config = new CommonDialogConfig(LanguageResources.DeleteApplianceTitle, LanguageResources.DeleteApplianceDetail, "", nameof(ExecuteOpenApplianceContextCommand))
                             {
                                Image = "gr_adv"
                             };

                            var configButtons = new List<DialogButton>();
                            // The cancel button has no action.
                            configButtons.Add(new DialogButton()
                            {
                                ButtonText = LanguageResources.CancelUppercase,
                            });
                            configButtons.Add(new DialogButton()
                            {
                                ButtonText = LanguageResources.YesDeleteUppercase,
                                ButtonAction = async () =>
                                {
                                    // CanNavigate stays false for the whole delete and is restored
                                    // in the finally block even if RemoveAppliance throws.
                                    CanNavigate = false;

                                    try
                                    {
                                        await RemoveAppliance();
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }
                                },
                                TextColor = Color.FromHex("#FFE4385C"),
                                IsBold = true
                            });
                            config.Buttons = configButtons;

                            NavigationParameters param = new NavigationParameters
                            {
                                { "commonDialogConfig", config }
                            };
                            INavigationParameters commonDialogParamApplianceId = param;
                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
                        }
                    });
                    dialogItems.Add(new ContextDialogItem() { 
                        Text = LanguageResources.ApplianceDetails,
                        Action = async () =>
                        {
                            // Navigate to appliance details
                             NavigationParameters param = new NavigationParameters
                             {
                                { "selectedAppliance", SelectedAppliance.Clone() }
                             };
                             await NavigationService.NavigateAsync("ApplianceDetailsPage", param);
                        }
                    });
                    request.ContextItems = dialogItems;

                    INavigationParameters param2 = new NavigationParameters
                    {
                        { "config", request }
                    };
                    await NavigationService.NavigateAsync("CommonContextDialog", param2);
                    // SelectedAppliance is assigned from obj only after NavigateAsync for the
                    // context dialog has completed. The item actions above read it when they run.
                    SelectedAppliance = (DirectAppliance)obj;
                    Logger.LogEvent($"User has selected an appliance. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Appliance Id: {SelectedAppliance?.Id}.");
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the zone's current schedule with the current day as an index counted from Monday.
        /// </summary>
        private async void ExecuteOpenCurrentScheduleCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the open current schedule button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Schedule Id: {SelectedZone?.DirectZoneSetting?.ScheduleId}");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // currentDay turns DayOfWeek, where Sunday is 0, into a Monday-based index in
                    // the site's time zone: (day + 6) % 7 gives Monday 0, Wednesday 2 and Sunday
                    // 6.
                    NavigationParameters param = new NavigationParameters
                    {
                        { "selectedSchedule", SelectedZone.DirectZoneSetting.DirectSchedule },
                        { "currentDay", ((int)App.GetDateTimeForSiteTimeZone(DateTime.UtcNow).DayOfWeek + 6) % 7 }
                    };
                    await NavigationService.NavigateAsync("ScheduleDetailsPage", param);
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens schedule selection in ChangeZoneSchedule mode with the site, zone and current
        /// schedule ids; SelectedZone.DirectZoneSetting must be non-null.
        /// </summary>
        private async void ExecuteChangeScheduleCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the change schedule button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Current Schedule Id: {SelectedZone?.DirectZoneSetting?.ScheduleId}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    NavigationParameters param = new NavigationParameters
                    {
                        { "selectScheduleMode", SelectScheduleMode.ChangeZoneSchedule },
                        { "siteId", SelectedZone.SiteId },
                        { "zoneId", SelectedZone.Id },
                        { "currentScheduleId", SelectedZone.DirectZoneSetting.ScheduleId }
                    };
                    await NavigationService.NavigateAsync("SelectSchedule", param);
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// obj is the picker index as an int. Outside edit mode the change does not alter the
        /// colours, and a parameter of another type throws and is only logged.
        /// </summary>
        private void ExecuteTemperatureChangedCommand(object obj)
        {
            try
            {
                //Update background colour based on temperature index
                if (InEditTempMode)
                {
                    UpdateBackgroundColourBasedOnTempIndex((int)obj);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Speaks the temperature at the given picker index, only in edit mode.
        /// </summary>
        private void ExecuteSpeakTemperatureCommand(object obj)
        {
            try
            {
                //Speak temperature
                if (InEditTempMode)
                {
                    // The index maps to a temperature in the same way as the picker: index 3
                    // announces 10.
                    var tempSelected = TemperatureList[(int)obj];
                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{tempSelected.ToString()} {ScreenReaderLanguageResources.Selected}");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Only switches the page into edit mode; saving and cancelling are done by
        /// ExecuteSetTemperatureCommand and ExecuteBackCommand.
        /// </summary>
        private void ExecuteEnterEditModeCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the temperature number - entering edit temperature mode. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    InEditTempMode = true;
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
        /// Applies a key lock change to the whole zone: the cache first, then the API in the
        /// background.
        /// </summary>
        private async void ExecuteToggleLockCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the toggle lock button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                // obj is the switch's new value and must be a bool.
                var newValue = (bool)obj;

                try
                {
                    // Does nothing when the requested value already matches
                    // IsApplianceChildLocked.
                    if (SelectedZone.DirectZoneSetting.IsApplianceChildLocked != newValue)
                    {
                        // The server and cache take the lock as a short: true gives 1 and false
                        // gives 0.
                        short lockStatus = newValue ? (short)1 : (short)0;

                        //Display loading dialog
                        using (_dialogs.Loading(LanguageResources.Saving, maskType: MaskType.Black))
                        {
                            //Check cache for zone
                            var zones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));
                            // The loading dialog covers only the cache read and write. The API
                            // call is merely queued inside the using block, so the dialog closes
                            // before the server replies.
                            if (zones != null)
                            {
                                var zone = zones.FirstOrDefault(x => x.Id == SelectedZone.Id);
                                if (zone != null)
                                {
                                    if (zone.DirectZoneSetting != null)
                                    {
                                        zone.DirectZoneSetting.LockStatus = lockStatus;
                                    }

                                    await BlobCache.LocalMachine.InsertObject($"Zones{SelectedZone.SiteId}", zones);

                                    SelectedZone = zone;
                                }
                            }

                            // Not awaited and not given the token, so refreshes do not cancel it.
                            // Errors inside go to HandleError and do not reach the revert in the
                            // outer catch.
                            Task.Factory.StartNew(async () =>
                            {
                                try
                                {
                                    Logger.LogEvent($"Calling API to update lock status of zone {SelectedZone.Id} to {newValue}.");
                                    var responseFromCommand = await _apiService.UpdateZoneLock(new UpdateZoneLockRequest()
                                    {
                                        SiteId = SelectedZone.SiteId,
                                        ZoneId = SelectedZone.Id,
                                        LockStatus = lockStatus
                                    });
                                    Logger.LogEvent("Successfully returned from API.");

                                    await UpdateConnectionStateOfAppliancesInCacheFromCommandResponse(responseFromCommand, true, SelectedZone.Id);
                                }
                                catch (Exception ex)
                                {
                                    HandleError(ex, nameof(ExecuteToggleLockCommand), null, SelectedZone.SiteId);
                                }
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    LockToggleValue = !newValue; //If user has thrown an error, then revert back to original value
                    // Only failures in the cache step reach here; the switch is reverted before
                    // the error is shown.
                    HandleError(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        
        /// <summary>
        /// Deletes SelectedAppliance on the server first and then from the cached zone, then
        /// reloads the list. With no selected appliance it does nothing.
        /// </summary>
        private async Task RemoveAppliance()
        {
            try
            {
                if (SelectedAppliance != null)
                {
                    //Display loading dialog
                    using (_dialogs.Loading(LanguageResources.Deleting, maskType: MaskType.Black))
                    { 
                        // The appliance id goes both in the parameter and in a minimal
                        // DirectAppliance holding only that id.
                        var parameter = new DirectApplianceParameter()
                        {
                            SiteId = SelectedZone.SiteId,
                            Id = SelectedAppliance.Id,
                            DirectAppliance = new DirectAppliance()
                            {
                                Id = SelectedAppliance.Id
                            }
                        };

                        Logger.LogEvent($"Calling API to delete appliance from zone.  Appliance Id: {SelectedAppliance?.Id}.  Zone Id: {SelectedZone?.Id}.  Site Id: {SelectedZone.SiteId}");
                        // If the server call throws, the cache is left untouched and the catch
                        // shows the delete error message.
                        await _apiService.DeleteAppliance(parameter);
                        Logger.LogEvent($"Appliance removed from zone - updating cache.  Appliance Id: {SelectedAppliance?.Id}");

                        var zones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));
                        var zone = zones.FirstOrDefault(x => x.Id == SelectedZone.Id); 
                        // Replaces the cached appliance list with one that excludes every entry
                        // with the deleted id. Any exception here also goes to HandleError with
                        // the delete error message.
                        zone.DirectAppliances = zone.DirectAppliances.Where(x => x.Id != SelectedAppliance.Id).ToList();
                        await BlobCache.LocalMachine.InsertObject($"Zones{SelectedZone.SiteId}", zones);

                        if (IsAccessbilityEnabled)
                        {
                            // Announces the deleted appliance's name when accessibility is
                            // enabled.
                            DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{SelectedAppliance.FriendlyName} {ScreenReaderLanguageResources.Deleted}");
                        }

                        //Refresh page
                        await RefreshAppliancesFromCache();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(RemoveAppliance), 
                    _dialogMessages.DeleteAppliance_Error, 
                    SelectedZone.SiteId);
            }
        }

        /// <summary>
        /// Fetches the zone from the server on a background task and redraws when it arrives. Any
        /// earlier override or refresh is cancelled first so only the newest reply is applied.
        /// </summary>
        private void RefreshZoneFromServer()
        {
            CancelRunningTaskAndCreateNewToken();

            Task t = Task.Factory.StartNew(async () =>
            {
                try
                {
                    // The token field is copied once the task starts running, so a later
                    // replacement cancels the source behind this copy.
                    var capturedToken = token;

                    Logger.LogEvent($"Calling API to get zone information. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");
                    var zoneReturned = await _apiService.GetZone(SelectedZone.SiteId, SelectedZone.Id);
                    Logger.LogEvent($"Successfully returned from API.  Updating display. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

                    //Update selected zone (on main thread)
                    if (zoneReturned != null)
                    {
                        // A null reply leaves the current display as it is. A cancelled request
                        // stops here and the catch below ignores it silently.
                        capturedToken.ThrowIfCancellationRequested();

                        // SelectedZone and the bound properties are set on the main thread because
                        // this code runs on a pool thread.
                        Device.BeginInvokeOnMainThread(() => 
                        {
                            SelectedZone = zoneReturned;
                            // Speaks "currently in" rather than "set to" when accessibility is
                            // enabled.
                            UpdateDisplay(false, true);
                        });
                    }
                }
                catch (Exception ex)
                {
                    if (ex is OperationCanceledException) { }
                    else
                    {
                        HandleError(ex, nameof(RefreshZoneFromServer), null, SelectedZone.SiteId);
                    }
                }
            }, token);
        }

        /// <summary>
        /// Reloads SelectedZone from the cached zone list without contacting the server or
        /// speaking. If the zone is missing from the cache, the current state is kept.
        /// </summary>
        private async Task RefreshZoneFromCache()
        {
            try
            {
                Logger.LogEvent($"Executing {nameof(RefreshZoneFromCache)}. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

                var zones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));
                var zone = zones.FirstOrDefault(x => x.Id == SelectedZone.Id);

                if (zone != null)
                {
                    Logger.LogEvent($"Successfully got zone from cache.  Updating display. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.");
                    SelectedZone = zone;
                    UpdateDisplay();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Reloads only the appliance list from the cache, sorted by FriendlyName. A cached zone
        /// without appliances gives empty lists.
        /// </summary>
        private async Task RefreshAppliancesFromCache()
        {
            try
            {
                Logger.LogEvent($"Executing {nameof(RefreshAppliancesFromCache)}. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.");

                var zones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));
                var zone = zones.FirstOrDefault(x => x.Id == SelectedZone.Id);

                if (zone != null)
                {
                    if (zone.DirectAppliances != null)
                    {
                        var applianceList = zone.DirectAppliances.OrderBy(x => x.FriendlyName).ToList();
                        Appliances = new ObservableCollection<DirectAppliance>(applianceList);
                        // SelectedZone gets the same sorted list, so a later UpdateDisplay draws
                        // the same appliances.
                        SelectedZone.DirectAppliances = applianceList;
                    }
                    else
                    {
                        Appliances = new ObservableCollection<DirectAppliance>();
                        SelectedZone.DirectAppliances = new List<DirectAppliance>();
                    }
                    Logger.LogEvent($"Successfully got appliances from cache. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}. Number of Appliances: {SelectedZone?.DirectAppliances?.Count}.");
                }
                else
                {
                    Logger.LogEvent($"Could not get appliances from cache.  Zone is null. Zone Id: {SelectedZone?.Id}. Site Id: {SelectedZone?.SiteId}.");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Turns SelectedZone.DirectZoneSetting into every bound display value. Values are worked
        /// out on the calling thread and assigned on the main thread. SelectedZone and its
        /// DirectAppliances must be non-null.
        /// </summary>
        private void UpdateDisplay(bool newSetting = false, bool doVoiceOver = false)
        {
            Logger.LogEvent($"Executing {nameof(UpdateDisplay)}. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");
            // Stays 0 for off, for a schedule without a current period and for modes not handled
            // below; the clamp later turns it into 7, index 0.
            var temp = 0;
            var directZoneSetting = SelectedZone.DirectZoneSetting;
            var pageSubtitle = string.Empty;
            var displayOverrideDetails = false;
            var displayModeImageRatherThanTemp = false;
            var displayScheduleDetails = false;
            var nextModeChangeString = string.Empty;
            var untilNextModeChangeString = string.Empty;
            var inEcoMode = false;
            var inComfortMode = false;

            if (directZoneSetting != null)
            {
                nextModeChangeString = directZoneSetting.NextPeriodString;
                // Defaults to "Until" plus the next period string; the countdown and timer modes
                // replace both strings below.
                untilNextModeChangeString = $"{LanguageResources.Until} {nextModeChangeString}";

                switch (directZoneSetting.CurrentMode)
                {
                    // Under a schedule the shown temperature, subtitle and eco or comfort flag
                    // follow the current period's mode, and the schedule details are shown.
                    case (short)OverrideMode.Schedule://Schedule
                        displayScheduleDetails = true;
                        var currentPeriod = directZoneSetting.DirectSchedule?.CurrentPeriod;
                        if (currentPeriod != null)
                        {
                            switch (currentPeriod.Mode)
                            {
                                case (short)ApplianceMode.Away://  Away
                                    // Away always shows 7 with the mode image instead of the
                                    // number.
                                    temp = 7;
                                    displayModeImageRatherThanTemp = true;
                                    pageSubtitle = LanguageResources.InAwayModeAllAppliancesAreSetTo7Degrees;
                                    break;
                                case (short)ApplianceMode.Eco://  Eco
                                    temp = directZoneSetting.EcoTemp;
                                    pageSubtitle = LanguageResources.SelectTheEcoTemperature;
                                    inEcoMode = true;
                                    break;
                                case (short)ApplianceMode.Comfort://  Comfort
                                    temp = directZoneSetting.ComfortTemp;
                                    pageSubtitle = LanguageResources.SelectTheComfortTemperature;
                                    inComfortMode = true;
                                    break;
                                // Off shows the mode image; temp stays 0 and becomes 7 after the
                                // clamp.
                                case (short)ApplianceMode.Off://  Off
                                    displayModeImageRatherThanTemp = true;
                                    pageSubtitle = LanguageResources.ProductsAreSwitchedOff;
                                    break;
                            }
                        }
                        break;
                    // The three away override modes all show 7 with the away subtitle and no
                    // override details.
                    case (short)OverrideMode.OverrideAway://Override --> Away
                    case (short)OverrideMode.RelationshipAwayWARNING:
                    case (short)OverrideMode.RelationshipAwayGOOD:
                        temp = 7;
                        displayModeImageRatherThanTemp = true;
                        pageSubtitle = LanguageResources.InAwayModeAllAppliancesAreSetTo7Degrees;
                        break;
                    // Override modes show the override details and set the flag that
                    // ExecuteSetTemperatureCommand uses to pick the temperature to edit.
                    case (short)OverrideMode.Comfort://Override --> Comfort
                    case (short)OverrideMode.ComfortCountDown:
                    case (short)OverrideMode.ComfortFrostFree:
                        temp = directZoneSetting.ComfortTemp;
                        pageSubtitle = LanguageResources.SelectTheComfortTemperature;
                        displayOverrideDetails = true;
                        inComfortMode = true;
                        break;
                    case (short)OverrideMode.Eco://Override --> Eco
                    case (short)OverrideMode.EcoCountDown:
                    case (short)OverrideMode.EcoFrostFree:
                        temp = directZoneSetting.EcoTemp;
                        pageSubtitle = LanguageResources.SelectTheEcoTemperature;
                        displayOverrideDetails = true;
                        inEcoMode = true;
                        break;
                }

                // CurrentMode is compared as a raw short against the two countdown modes and the
                // value of ApplianceMode.Timer; any of them shows "Continuous" in place of an end
                // time.
                if (directZoneSetting.CurrentMode == (short)OverrideMode.EcoCountDown || directZoneSetting.CurrentMode == (short)OverrideMode.ComfortCountDown || directZoneSetting.CurrentMode == (short)ApplianceMode.Timer)
                {
                    nextModeChangeString = LanguageResources.Continuous;
                    untilNextModeChangeString = LanguageResources.Continuous;
                }
            }

            // Captures the locals computed above; every bound property is assigned inside this
            // main-thread block.
            Device.BeginInvokeOnMainThread(() => 
            {
                // Rebuilt on every redraw, sorted by FriendlyName, which also recomputes
                // ApplianceListHeight.
                Appliances = new ObservableCollection<DirectAppliance>(SelectedZone.DirectAppliances.OrderBy(x => x.FriendlyName).ToList());

                //On main thread
                if(temp < TemperatureList[0])
                {
                    temp = TemperatureList[0];
                }
                if (temp > TemperatureList[TemperatureList.Count - 1])
                {
                    temp = TemperatureList[TemperatureList.Count - 1];
                }
                // After clamping, the index is temp minus 7: a comfort temperature of 21 selects
                // 14, and an eco temperature of 5 becomes 7 and selects 0.
                SelectedTemperatureIndex = TemperatureList.IndexOf(TemperatureList.FirstOrDefault(x => x == temp));
                DisplayModeImage = displayModeImageRatherThanTemp;
                DisplayOverrideDetails = displayOverrideDetails;
                PageSubtitle = pageSubtitle;
                DisplayScheduleDetails = displayScheduleDetails;
                NextModeChangeString = nextModeChangeString;
                UntilNextModeChangeString = untilNextModeChangeString;
                InEcoMode = inEcoMode;
                InComfortMode = inComfortMode;
                CurrentModeTemp = temp;
                // Runs after InEcoMode and InComfortMode are set, because the colour method reads
                // them.
                UpdateBackgroundColourBasedOnTempIndex(SelectedTemperatureIndex);

                Logger.LogEvent($"Successfully updated display. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}.");

                // Only ApplyZoneOverride and RefreshZoneFromServer ask for voice-over, and it is
                // spoken only when accessibility is enabled.
                if (IsAccessbilityEnabled && doVoiceOver)
                {
                    DoVoiceOver(newSetting);
                }
            });
        }

        /// <summary>
        /// Builds and speaks one sentence: zone name, "currently in" or "set to", the mode name and
        /// when it ends.
        /// </summary>
        private void DoVoiceOver(bool newSetting = false)
        {            
            //Set time of date
            var dateTimeString = NextModeChangeString;
            // If NextModeChangeString parses as a date, it is phrased relative to now. For
            // example, at 10:00 a change at 08:00 today reads as tomorrow at 08:00:00, and one at
            // 18:00 reads as until 18:00:00.
            if (DateTime.TryParse(dateTimeString, out var nextModeChangeDate))
            {
                var now = DateTime.Now;
                if (nextModeChangeDate.Date == now.Date)
                {
                    //Same day - today
                    if (nextModeChangeDate < now)
                    {
                        dateTimeString = $"{LanguageResources.Until} {LanguageResources.Tomorrow}, {ScreenReaderLanguageResources.At} {nextModeChangeDate.TimeOfDay}";
                    }
                    else
                    {
                        dateTimeString = $"{LanguageResources.Until} {nextModeChangeDate.TimeOfDay}";
                    }
                }
                else if (nextModeChangeDate.Date == now.AddDays(1).Date)
                {
                    //One day away - tomorrow
                    dateTimeString = $"{LanguageResources.Until} {LanguageResources.Tomorrow}, {ScreenReaderLanguageResources.At} {nextModeChangeDate.TimeOfDay}";
                }
                else
                {
                    // More than a day away, the full date and time are spoken in the current
                    // culture's "F" pattern.
                    dateTimeString = $"{LanguageResources.Until} {nextModeChangeDate.ToString("F")}";
                }
            }
            else
            {
                // Text that does not parse as a date, including a null string, is spoken as
                // "Continuous".
                dateTimeString = LanguageResources.Continuous;
            }

            var currentSetting = string.Empty;
            // Uses the same mode groups as UpdateDisplay; a mode not listed leaves the setting
            // text empty.
            switch (SelectedZone.DirectZoneSetting.CurrentMode)
            {
                case (short)OverrideMode.Schedule://Schedule
                    var currentPeriod = SelectedZone.DirectZoneSetting.DirectSchedule?.CurrentPeriod;
                    if (currentPeriod != null)
                    {
                        switch (currentPeriod.Mode)
                        {
                            case (short)ApplianceMode.Away://  Away
                                currentSetting = ScreenReaderLanguageResources.AwayMode;
                                break;
                            case (short)ApplianceMode.Eco://  Eco
                                currentSetting = ScreenReaderLanguageResources.EcoMode;
                                break;
                            case (short)ApplianceMode.Comfort://  Comfort
                                currentSetting = ScreenReaderLanguageResources.ConfortMode;
                                break;
                            case (short)ApplianceMode.Off://  Off
                                currentSetting = LanguageResources.ProductsAreSwitchedOff;
                                break;
                        }
                    }
                    break;
                case (short)OverrideMode.OverrideAway://Override --> Away
                case (short)OverrideMode.RelationshipAwayWARNING:
                case (short)OverrideMode.RelationshipAwayGOOD:
                    currentSetting = ScreenReaderLanguageResources.AwayMode;
                    break;
                case (short)OverrideMode.Comfort://Override --> Comfort
                case (short)OverrideMode.ComfortCountDown:
                case (short)OverrideMode.ComfortFrostFree:
                    currentSetting = ScreenReaderLanguageResources.ConfortMode;
                    break;
                case (short)OverrideMode.Eco://Override --> Eco
                case (short)OverrideMode.EcoCountDown:
                case (short)OverrideMode.EcoFrostFree:
                    currentSetting = ScreenReaderLanguageResources.EcoMode;
                    break;
            }

            // newSetting false says "currently in", as after a server refresh; true says "set to",
            // as after an override.
            if (!newSetting)
            {
                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{SelectedZone.ZoneName} {ScreenReaderLanguageResources.CurrentlyIn} {currentSetting} {dateTimeString}");
            }
            else
            {
                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{SelectedZone.ZoneName} {ScreenReaderLanguageResources.SetTo} {currentSetting} {dateTimeString}");
            }
        }

        /// <summary>
        /// In eco or comfort mode the background comes from TemperatureColourList at the
        /// temperature index and the gradient uses fixed colours; otherwise all three colours
        /// return to their defaults.
        /// </summary>
        private void UpdateBackgroundColourBasedOnTempIndex(int tempIndex)
        {
            if (InEcoMode || InComfortMode)
            {
                StartColor = Color.FromHex("#FF2D0861");
                EndColor = Color.FromHex("#102D0861");

                // An index beyond the colour list uses its last entry, so the list may be shorter
                // than the 24 temperatures.
                if (tempIndex >= Common.Constants.Constants.TemperatureColourList.Count)
                {
                    tempIndex = Common.Constants.Constants.TemperatureColourList.Count - 1;
                }

                BackgroundColor = Color.FromHex(Common.Constants.Constants.TemperatureColourList[tempIndex]);
            }
            else
            {
                BackgroundColor = Color.FromHex("#FF2F3F51");
                StartColor = Color.FromHex("#FF2F3F51");
                EndColor = Color.FromHex("#FF2F3F51");
            }
        }

        /// <summary>
        /// Cancels the shared source, so running tasks drop their replies at their cancellation
        /// checks, then installs a new source and token for the next task.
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
                    Logger.LogEvent("Could not cancel token source. " + ex.Message);
                }

                // A new source is created even if cancelling the old one threw, so the next task
                // never starts on a cancelled token.
                tokenSource = new CancellationTokenSource();
                token = tokenSource.Token;
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }
    }
}

/*
 * Drives a zone picker for one site that serves four flows chosen by a navigation parameter:
 * copying a schedule to several zones, moving one or several appliances to another zone, and
 * moving appliances out of a zone before deleting it. Initialize stores the site, the current
 * zone, the mode and its payload (a schedule or a list of appliance ids) and sets the headings.
 * OnNavigatedTo then loads zones through the Akavache local cache entry "Zones" plus the site id,
 * fetching from the API when the entry is stale or a refresh is forced. Tapping a zone either
 * toggles its selection or runs the move (and, for deletion, the delete) against the API, then
 * patches that same cache entry so later reads match the server. SaveCommand applies the schedule
 * to the toggled zones, and all three commands share the base CanNavigate flag so a tap during a
 * running command is ignored.
 */
using Acr.UserDialogs;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Newtonsoft.Json;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// Holds per-visit state read once from navigation parameters; every API call and cache key
    /// below depends on _siteId, _currentZoneId and _selectZoneMode being set by Initialize first.
    /// </summary>
    public class SelectZoneViewModel : BaseViewModel
    {
        readonly IAPIService _apiService;
        /// <summary>
        /// Supplies the error texts shown when a move fails or a schedule save fails.
        /// </summary>
        readonly DialogMessages _dialogMessages;

        //Variables
        bool _hasNoZones;
        bool _isRefreshing;
        string _noZoneDetail;
        DirectZone _selectedZone;
        SelectZoneMode _selectZoneMode;
        bool _showTitle;
        string _subtitle;
        string _title;
        ObservableCollection<DirectZone> _zones;
        /// <summary>
        /// Also forms the cache key "Zones{siteId}" shared by loading, moving, deleting and saving.
        /// </summary>
        Guid _siteId = Guid.Empty;
        /// <summary>
        /// The zone the appliances are moved from, or the zone to be deleted; when set, it is
        /// filtered out of the list of choices.
        /// </summary>
        Guid _currentZoneId;
        /// <summary>
        /// Filled only in CopyScheduleTo mode; its Id and ScheduleName are read by
        /// ExecuteSaveCommand.
        /// </summary>
        DirectSchedule _selectedSchedule;
        /// <summary>
        /// Starts as an empty list so modes that never supply appliance ids, such as
        /// CopyScheduleTo, still have a list whose Count can be checked.
        /// </summary>
        List<string> _selectedAppliances = new List<string>();
        /// <summary>
        /// Bound to each zone row; the command parameter is cast to DirectZone in
        /// ExecuteZoneSelectedCommand.
        /// </summary>
        public ICommand ZoneSelectedCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        public ICommand SaveCommand { get; set; }

        /// <summary>
        /// Replaced with a new collection on every cache or server result instead of being edited
        /// in place, so the binding sees a single property change.
        /// </summary>
        public ObservableCollection<DirectZone> Zones
        {
            get { return _zones; }
            set { SetProperty(ref _zones, value); }
        }
        /// <summary>
        /// Set from the tapped row and used as the target zone by MoveAppliances and, for its
        /// SiteId, by DeleteZone.
        /// </summary>
        public DirectZone SelectedZone
        {
            get { return _selectedZone; }
            set { SetProperty(ref _selectedZone, value); }
        }
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        public string Subtitle
        {
            get { return _subtitle; }
            set { SetProperty(ref _subtitle, value); }
        }
        public string NoZoneDetail
        {
            get { return _noZoneDetail; }
            set { SetProperty(ref _noZoneDetail, value); }
        }
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }
        /// <summary>
        /// Recomputed after every load from the final Zones count, including the filtered and null
        /// cases.
        /// </summary>
        public bool HasNoZones
        {
            get { return _hasNoZones; }
            set { SetProperty(ref _hasNoZones, value); }
        }

        /// <summary>
        /// True only when at least one zone remains after the current zone is filtered out.
        /// </summary>
        public bool ShowTitle
        {
            get { return _showTitle; }
            set { SetProperty(ref _showTitle, value); }
        }

        /// <summary>
        /// The handlers are async void behind plain Commands, so each one catches its own
        /// exceptions; nothing awaits them.
        /// </summary>
        public SelectZoneViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            _apiService = apiService;
            ZoneSelectedCommand = new Command(ExecuteZoneSelectedCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
            SaveCommand = new Command(ExecuteSaveCommand);
        }

        /// <summary>
        /// Runs before OnNavigatedTo, which is why the ids and mode are stored here: the zone load
        /// started later reads _siteId and _currentZoneId. A missing "selectZoneMode" leaves the
        /// enum at its default and the headings unset.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            if (parameters.ContainsKey("currentZoneId"))
            {
                _currentZoneId = parameters.GetValue<Guid>("currentZoneId");
            }
            if (parameters.ContainsKey("siteId"))
            {
                _siteId = parameters.GetValue<Guid>("siteId");
            }
            if (parameters.ContainsKey("currentZoneId"))
            {
                _currentZoneId = parameters.GetValue<Guid>("currentZoneId");
            }

            // The mode decides both the headings and which payload is read from the parameters;
            // only CopyScheduleTo reads a schedule, the other three read appliance ids.
            if (parameters.ContainsKey("selectZoneMode"))
            {
                _selectZoneMode = parameters.GetValue<SelectZoneMode>("selectZoneMode");
                switch (_selectZoneMode)
                {
                    case SelectZoneMode.CopyScheduleTo:
                        Title = Resx.LanguageResources.SetScheduleForZones;
                        Subtitle = Resx.LanguageResources.SelectTheZonesToApplyScheduleTo;
                        // ExecuteSaveCommand reads this schedule's Id and name, so CopyScheduleTo
                        // navigation has to pass "selectedSchedule".
                        _selectedSchedule = parameters.GetValue<DirectSchedule>("selectedSchedule");
                        NoZoneDetail = Resx.LanguageResources.NoZonesInSite;
                        break;

                    case SelectZoneMode.MoveSingleAppliance:
                        Title = Resx.LanguageResources.MoveAppliance;
                        Subtitle = Resx.LanguageResources.SelectTheZoneYouWantToMoveTheApplianceTo;
                        _selectedAppliances = parameters.GetValue<List<string>>("selectedAppliances");
                        NoZoneDetail = Resx.LanguageResources.NoOtherZonesDetail;
                        break;

                    case SelectZoneMode.MoveMultipleAppliances:
                        {
                            Title = Resx.LanguageResources.MoveAppliances;
                            Subtitle = Resx.LanguageResources.SelectTheZoneYouWantToMoveTheAppliancesTo;
                            _selectedAppliances = parameters.GetValue<List<string>>("selectedAppliances");
                            NoZoneDetail = Resx.LanguageResources.NoOtherZonesDetail;
                        }
                        break;
                    // Deleting a zone first moves its appliances elsewhere, so this mode shows the
                    // same headings and reads the same appliance list as the multi-appliance move.
                    case SelectZoneMode.DeleteZone:
                        {
                            Title = Resx.LanguageResources.MoveAppliances;
                            Subtitle = Resx.LanguageResources.SelectTheZoneYouWantToMoveTheAppliancesTo;
                            _selectedAppliances = parameters.GetValue<List<string>>("selectedAppliances");
                            NoZoneDetail = Resx.LanguageResources.NoOtherZonesDetail;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Starts the load only when this navigation carries both "siteId" and "selectZoneMode";
        /// force is true so the server is asked every time, while any cached list is shown first.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (parameters.ContainsKey("siteId") && parameters.ContainsKey("selectZoneMode"))
                {
                    GetZonesAndAppliances(true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Gets zones and their appliances from the cloud.  Throws <see cref="NoInternetException"/> if  no access to cloud.
        /// </summary>
        /// <returns></returns>
        public async Task<List<DirectZone>> GetZonesAndAppliancesFromServer()
        {
            // Checked before any API call; when called from the cache fetch, this exception
            // reaches the subscription's error callback rather than a try block.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet");
            }

            Logger.LogEvent($"Calling API to get zones for site. Site Id: {_siteId}.");
            List<DirectZone> zones = await _apiService.GetZonesForSite(_siteId);
            // The null-conditional keeps logging from throwing on a null response; the null list
            // is returned as-is and the subscriber handles it.
            Logger.LogEvent($"Api returned successfully. Number of zones: {zones?.Count}");

            return zones;
        }

        void GetZonesAndAppliances(bool force = false)
        {
            // Fire-and-forget: the method returns once the subscription is set up, and the results
            // arrive later on the callbacks.
            Logger.LogEvent($"Executing {nameof(GetZonesAndAppliances)}. Site Id: {_siteId}");
            // GetAndFetchLatest can emit twice, first the cached list and then the freshly fetched
            // one, so the callback below rebuilds Zones on each emission. Fetch failures come
            // through the error callback; this catch only sees exceptions thrown while setting up
            // the call.
            try
            {
                //Get from local storage from blobcache.  Blobcache will automatically update local storage by calling 
                //callback if no local storage or if date for local storage is older than interval.
                Akavache.BlobCache.LocalMachine.GetAndFetchLatest(
                    $"Zones{_siteId}",
                    fetchFunc: () => GetZonesAndAppliancesFromServer(),
                    fetchPredicate: offset =>
                    {
                        // offset is when the cache entry was stored. Example: stored 30 hours ago
                        // gives 30h > 24h, so it fetches; stored 2 hours ago with force false
                        // keeps the cached list only.
                        TimeSpan timeSinceFetch = DateTimeOffset.Now - offset;
                        var predicate = force || (timeSinceFetch > new TimeSpan(24, 0, 0));
                        return predicate;
                    })
                        .Subscribe((zonesAndAppliances) =>
                        {
                            // A null result from the cache or the API is shown as an empty list
                            // rather than leaving the previous one.
                            if (zonesAndAppliances != null)
                            {
                                // Removes the source zone so appliances cannot be moved into the
                                // zone they already sit in, and a zone being deleted is not
                                // offered as its own target.
                                if (_currentZoneId != Guid.Empty)
                                {
                                    zonesAndAppliances = zonesAndAppliances.Where(x => x.Id != _currentZoneId).ToList();
                                }
                                // Worked after filtering: a site whose only zone is the current
                                // zone gives a count of 0, so the title is hidden.
                                ShowTitle = zonesAndAppliances.Count > 0;
                                Zones = new ObservableCollection<DirectZone>(zonesAndAppliances);
                                // The collection holds the same DirectZone objects, so setting
                                // subtexts after building Zones still reaches the rows. Example: 1
                                // appliance gives "1 " plus the singular word, 3 give "3 " plus
                                // the plural.
                                foreach (DirectZone zone in zonesAndAppliances)
                                {
                                    zone.ZoneSubText = $"{zone.DirectAppliances.Count} {(zone.DirectAppliances.Count == 1 ? Resx.LanguageResources.ProductLowercase : Resx.LanguageResources.ProductsLowercase)}";
                                }
                            }
                            else
                            {
                                ShowTitle = false;
                                Zones = new ObservableCollection<DirectZone>();
                            }
                            // Uses Zones instead of the local list so the null branch, which
                            // yields an empty collection, also sets HasNoZones.
                            if (Zones.Count < 1)
                            {
                                HasNoZones = true;
                            }
                            else
                            {
                                HasNoZones = false;
                            }
                            Logger.LogEvent($"Displaying {Zones.Count} zones. Site Id: {_siteId}");

                        }, err =>
                        {
                            // Cache read errors and fetch errors such as NoInternetException are
                            // reported through the base HandleError.
                            HandleError(err, source: nameof(GetZonesAndAppliances));
                        });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Behaviour depends on the mode: CopyScheduleTo only toggles a row, the move modes call
        /// the API at once, and DeleteZone moves and then deletes.
        /// </summary>
        async void ExecuteZoneSelectedCommand(object obj)
        {
            // The flag is cleared for the whole command and restored in finally, so taps while
            // saving or navigating are dropped.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {

                    // The command parameter must be a DirectZone; any other type throws here and
                    // is logged by the catch below.
                    SelectedZone = (DirectZone)obj;
                    Logger.LogEvent($"User has selected zone {SelectedZone?.Id}. Select Zone Mode: {_selectZoneMode}. Site Id: {SelectedZone?.SiteId}.");
                    switch (_selectZoneMode)
                    {
                        case SelectZoneMode.CopyScheduleTo:
                            // No API call in this mode; the toggled IsSelected flags are collected
                            // later by ExecuteSaveCommand. When a screen reader is active, the new
                            // state is announced with the zone name.
                            if (!SelectedZone.IsSelected)
                            {
                                SelectedZone.IsSelected = true;
                                if (IsAccessbilityEnabled)
                                {
                                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{SelectedZone.ZoneName} {Resx.ScreenReaderLanguageResources.Selected}");
                                }
                            }
                            else
                            {
                                SelectedZone.IsSelected = false;
                                if (IsAccessbilityEnabled)
                                {
                                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{SelectedZone.ZoneName} {Resx.ScreenReaderLanguageResources.Unselected}");
                                }
                            }

                            break;

                        case SelectZoneMode.MoveSingleAppliance:
                        case SelectZoneMode.MoveMultipleAppliances:
                            {
                                // With no appliance ids the tap does nothing and no dialog is
                                // shown.
                                if (_selectedAppliances.Count > 0)
                                {
                                    // The loading dialog is disposed at the end of the using
                                    // block, including when an exception leaves it early.
                                    using (_dialogs.Loading(Resx.LanguageResources.Saving))
                                    {
                                        //Move selected appliances to zone. 
                                        if (await MoveAppliances())
                                        {
                                            //Success. Navigate to move success screen.
                                            NavigationParameters param = new NavigationParameters
                                            {
                                                {"zoneName", _selectedZone.ZoneName}
                                            };

                                            // The success page type follows the number of ids
                                            // moved: 2 or more give MultipleAppliances, exactly 1
                                            // gives SingleAppliance.
                                            if (_selectedAppliances.Count > 1)
                                            {
                                                param.Add("moveApplianceSuccessMode",
                                                    MoveApplianceSuccessPageType.MultipleAppliances);
                                            }
                                            else
                                            {
                                                param.Add("moveApplianceSuccessMode",
                                                    MoveApplianceSuccessPageType.SingleAppliance);
                                            }

                                            // The "../" prefix in Prism removes this page before
                                            // pushing the success page, so going back from success
                                            // skips the picker.
                                            await NavigationService.NavigateAsync("../MoveApplianceSuccess", param);
                                        }
                                        else
                                        {
                                            //Show error
                                            if (_selectZoneMode == SelectZoneMode.MoveSingleAppliance)
                                            {
                                                // The error text follows the mode that started the
                                                // move; MoveAppliances has already reported the
                                                // exception through HandleError.
                                                await ShowSimpleDialogMessage(_dialogMessages.ChangeApplianceZoneError, true);
                                            }
                                            else if (_selectZoneMode == SelectZoneMode.MoveMultipleAppliances)
                                            {
                                                await ShowSimpleDialogMessage(_dialogMessages.ChangeZoneForAppliancesError, true);
                                            }
                                        }
                                    }
                                }
                                break;
                            }

                        case SelectZoneMode.DeleteZone:
                            {
                                // Needs both a source zone to delete and appliances to move out of
                                // it; otherwise the tap is ignored.
                                if (_currentZoneId != Guid.Empty && _selectedAppliances.Count > 0)
                                {
                                    using (_dialogs.Loading(Resx.LanguageResources.Saving))
                                    {

                                        //Move selected appliances to zone. Delete zone.
                                        bool result = await MoveAppliances();
                                        // The zone is deleted only after the move succeeded, so a
                                        // failed move leaves both the zone and its appliances
                                        // where they were.
                                        if (result)
                                        {
                                            //Delete zone
                                            if (await DeleteZone())
                                            {
                                                NavigationParameters param = new NavigationParameters
                                                {
                                                    { "zoneName", _selectedZone.ZoneName },
                                                    {"siteId", _selectedZone.SiteId },
                                                    {"moveApplianceSuccessMode", MoveApplianceSuccessPageType.ZoneDeletedAppliancesMoved }
                                                };
                                                await NavigationService.NavigateAsync("../MoveApplianceSuccess", param);
                                            }
                                            else
                                            {
                                                // Reached when the appliances were moved but the
                                                // delete failed, leaving a partial state that the
                                                // dialog text describes.
                                                CommonDialogConfig config = new CommonDialogConfig(Resx.LanguageResources.CouldNotDeleteZone, Resx.LanguageResources.AppliancesRemovedButZoneNotDeleted, $"", nameof(ExecuteZoneSelectedCommand));
                                                config.Image = "gr_pop_error";
                                                config.Buttons = new List<DialogButton>
                                            {
                                                new DialogButton
                                                {
                                                    ButtonText = Resx.LanguageResources.OKUppercase,
                                                    ButtonAction = async ()=>
                                                    {
                                                        // The OK button goes back with refreshAppliances set
                                                        // to true, since the previous page's appliance list
                                                        // no longer matches the server.
                                                        NavigationParameters param = new NavigationParameters
                                                        {
                                                            { "refreshAppliances", true }
                                                        };
                                                        Logger.LogEvent($"Navigating back from {nameof(SelectZoneViewModel)}.  Site Id: {_siteId}", nameof(OnNavigatedTo));
                                                        await NavigationService.GoBackAsync(param);
                                                    }

                                                }
                                            };

                                                NavigationParameters commonDialogParam = new NavigationParameters
                                            {
                                                {"commonDialogConfig", config }
                                            };
                                                // Opens the shared dialog page, which receives the
                                                // whole configuration, including the button action,
                                                // through the parameter.
                                                await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);

                                            }
                                        }
                                        else
                                        {
                                            //Move appliances failed
                                            //show error
                                            await ShowSimpleDialogMessage(_dialogMessages.ChangeZoneForAppliancesError, true);
                                        }
                                    }
                                }

                                break;
                            }

                    }
                }
                catch (Exception ex)
                {
                    // Exceptions not handled by MoveAppliances or DeleteZone are only logged, and
                    // the user stays on this page.
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Returns true once the API call succeeds, even if the cache cannot be patched; any
        /// exception is reported through HandleError and yields false.
        /// </summary>
        async Task<bool> MoveAppliances()
        {
            bool result = false;
            try
            {
                UpdateZoneForAppliancesRequest req = new UpdateZoneForAppliancesRequest
                {
                    SiteId = _siteId,
                    NewZoneId = _selectedZone.Id,
                    ApplianceIds = _selectedAppliances
                };
                // Moves every id in _selectedAppliances from _currentZoneId to SelectedZone in one
                // request.
                Logger.LogEvent($"Calling API to move appliances {string.Join(",", _selectedAppliances)} from zone {_currentZoneId} to zone {SelectedZone.Id}. Site Id: {SelectedZone?.SiteId}.");
                await _apiService.UpdateZoneForAppliances(req);
                Logger.LogEvent($"Successfully moved appliances in cloud. Updating cache", "MoveAppliances");

                //Update local storage
                List<DirectZone> zones = (await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_siteId}")
                    .Catch(Observable.Return(new List<DirectZone>())));

                // A missing cache entry becomes an empty list through Catch, so both lookups give
                // null and the cache is left unpatched.
                DirectZone currentZone = zones.FirstOrDefault(x => x.Id == _currentZoneId);
                DirectZone selectedZone = zones.FirstOrDefault(x => x.Id == SelectedZone.Id);
                // The server already holds the change, so the method still reports success; the
                // next forced load brings the cache up to date.
                if (currentZone == null || selectedZone == null)
                {
                    return true;
                }
                // Ids not found in the source zone are skipped, so stale ids do not throw.
                foreach (string id in _selectedAppliances)
                {
                    var appliance = currentZone.DirectAppliances.FirstOrDefault(x => x.Id == id);
                    if (appliance == null)
                    {
                        continue;
                    }
                    appliance.ZoneId = selectedZone.Id;
                    appliance.ZoneName = selectedZone.ZoneName;
                }
                // Must run before the source list is filtered below. Example: source holds A, B, C
                // and A, C are selected, so the target gains A and C and the source keeps B.
                selectedZone.DirectAppliances.AddRange(currentZone.DirectAppliances.Where(x => _selectedAppliances.Contains(x.Id)).ToList());
                currentZone.DirectAppliances = currentZone.DirectAppliances.Where(x => !_selectedAppliances.Contains(x.Id)).ToList();

                // Writes the whole list back under the same key that GetAndFetchLatest reads, so
                // the next cached emission already shows the move.
                await Akavache.BlobCache.LocalMachine.InsertObject($"Zones{_siteId}", zones);
                Logger.LogEvent($"Local storage updated successfully.", "MoveAppliances");
                result = true;
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(MoveAppliances), nameof(SelectZoneViewModel), null, _siteId);
            }
            return result;
        }

        /// <summary>
        /// Returns false and reports through HandleError on any failure; the cache is patched only
        /// after the API call succeeds.
        /// </summary>
        async Task<bool> DeleteZone()
        {
            var result = false;

            try
            {
                // Deletes _currentZoneId; the site id is taken from the tapped target zone.
                DeleteDirectZoneRequest req = new DeleteDirectZoneRequest
                {
                    SiteId = SelectedZone.SiteId,
                    Id = _currentZoneId
                };
                Logger.LogEvent($"Calling API to delete zone {_currentZoneId}. Site Id: {SelectedZone?.SiteId}. Zone Id: {_currentZoneId}.");
                await _apiService.DeleteZone(req);
                Logger.LogEvent($"Successfully deleted zone in cloud. Updating cache. Site Id: {SelectedZone?.SiteId}. Zone deleted: {_currentZoneId}.");

                // The cache key here is built from SelectedZone.SiteId; a missing entry becomes an
                // empty list, which is then written back.
                List<DirectZone> zones = await Akavache.BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedZone.SiteId}")
                    .Catch(Observable.Return(new List<DirectZone>() as List<DirectZone>));

                // Drops only the deleted zone; the moved appliances were already added to the
                // target zone by MoveAppliances.
                zones = zones.Where(x => x.Id != _currentZoneId).ToList();
                await Akavache.BlobCache.LocalMachine.InsertObject($"Zones{SelectedZone.SiteId}", zones);
                Logger.LogEvent($"Local storage updated successfully.");
                result = true;
            }
            catch (Exception ex)
            {
                HandleError(ex, source: nameof(DeleteZone));
            }
            return result;

        }

        /// <summary>
        /// Logs before the CanNavigate check, so an ignored tap is still logged.
        /// </summary>
        async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent("User has pressed the back button. Navigating back from SelectZoneViewModel.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    //Exit page
                    await NavigationService.GoBackAsync();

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
        /// Acts only in CopyScheduleTo mode and only when at least one zone is toggled; in every
        /// other case the tap does nothing.
        /// </summary>
        async void ExecuteSaveCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    //save changes to zone schedule

                    SelectZoneMode mode = _selectZoneMode;
                    if (mode == SelectZoneMode.CopyScheduleTo)
                    {
                        // Collects the ids of the rows toggled by ExecuteZoneSelectedCommand.
                        var selectedZones = Zones.Where(x => x.IsSelected).Select(x => x.Id).ToList();
                        //Save
                        //Send message to API 
                        if (selectedZones.Count >= 1)
                        {
                            UpdateScheduleForZonesRequest req = new UpdateScheduleForZonesRequest
                            {
                                NewScheduleId = _selectedSchedule.Id,
                                ZoneIds = selectedZones,
                                SiteId = _siteId,
                            };


                            using (_dialogs.Loading(Resx.LanguageResources.Saving))
                            {
                                Logger.LogEvent($"Calling API to update schedule for zones {string.Join(",", selectedZones)}.  New schedule Id: {_selectedSchedule.Id}");
                                await _apiService.UpdateScheduleForZones(req);
                                // Past this point the server has the new schedule, so a failure
                                // while patching the cache still leads to the error handler below.
                                Logger.LogEvent($"Zone schedules updated in cloud - updating cache", "DeleteZone");
                                List<DirectZone> zones = (await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_siteId}")
                                    .Catch(Observable.Return(new List<DirectZone>() as List<DirectZone>)));

                                // Only cached zones whose ids were selected are patched; selected
                                // zones missing from the cache are skipped.
                                var updatedZones = zones.Where(x => selectedZones.Contains(x.Id)).ToList();

                                foreach (DirectZone zone in updatedZones)
                                {
                                    // Both the schedule id and the full schedule object are set,
                                    // so cached readers of either see the new schedule.
                                    zone.DirectZoneSetting.ScheduleId = _selectedSchedule.Id;
                                    zone.DirectZoneSetting.DirectSchedule = _selectedSchedule;
                                }

                                await Akavache.BlobCache.LocalMachine.InsertObject($"Zones{_siteId}", zones);
                                // The zone names come from the on-screen Zones list rather than
                                // the cache, so they match what the user picked.
                                NavigationParameters param = new NavigationParameters
                                {
                                    {"scheduleName", _selectedSchedule.ScheduleName  },
                                    {"zoneNames", Zones.Where(x=>x.IsSelected).Select(x=>x.ZoneName).ToList() }
                                };

                                await NavigationService.NavigateAsync("../SetScheduleSuccess", param);
                            }

                        }
                    }

                }
                catch (Exception ex)
                {
                    // Reports with the schedule-change error text and stays on this page so the
                    // user can retry.
                    HandleError(ex, source: nameof(ExecuteSaveCommand), message: _dialogMessages.ChangeZoneScheduleError);
                    //Stop on this page
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}

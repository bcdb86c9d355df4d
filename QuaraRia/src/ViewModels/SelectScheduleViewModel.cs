/*
 * Shows a list of schedules in one of three modes chosen by navigation parameters: taking a day
 * from another schedule, changing which schedule one zone uses, or copying the current schedule
 * over others. Initialize stores the site, zone, current schedule and mode, and sets the headings.
 * OnNavigatedTo loads the list through the Akavache cache and filters it for the mode. Tapping a
 * schedule either returns it to the previous page, reassigns the zone on the server and in the
 * cached zones, or toggles a tick. Save opens a confirmation dialog whose Yes button runs
 * OverwriteSchedules, and the shared CanNavigate flag stops a command from starting while another
 * is still running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Windows.Input;
using QuaraRia.Common.Constants;
using MobileControls.Common.Utils;
using Prism.Navigation;
using QuaraRia.Common;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using Akavache;
using QuaraRia.Resx;
using MobileControls.Models;
using Xamarin.Essentials;
using MobileControls.Sizers;
using FFImageLoading.Forms;
using MobileControls.Common;
using QuaraRia.Common.DependancyService;
using System.Reactive.Linq;
using Rg.Plugins.Popup.Services;
using Prism.Services;
using Acr.UserDialogs;
using MobileControls.Model.ControlModels;

namespace QuaraRia.ViewModels
{
    public class SelectScheduleViewModel : BaseViewModel
    {
        /// <summary>
        /// Used to load the schedules and to send the zone-update and overwrite requests.
        /// </summary>
        private readonly IAPIService _apiService;
        /// <summary>
        /// Supplies the error texts given to HandleError and the title and detail of the overwrite
        /// confirmation.
        /// </summary>
        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Id of the schedule the page was opened for. It is left out of the list in every mode and
        /// is the copy source in copy mode. Initialize writes the field directly, so no change
        /// notification is raised there.
        /// </summary>
        private Guid _currentScheduleId;
        private bool _hasNoOtherSchedules;
        private bool _isRefreshing;
        private ObservableCollection<DirectSchedule> _schedules;
        private DirectSchedule _selectedSchedule;
        /// <summary>
        /// Set in Initialize and read by the headings, the list filter, the tap handler and
        /// OverwriteSchedules; if the parameter is absent it keeps the enum's default value.
        /// </summary>
        private SelectScheduleMode _selectScheduleMode;
        private bool _showTitle;
        /// <summary>
        /// Site whose schedules are shown and whose cached zones, under the key "Zones" plus this
        /// id, are edited.
        /// </summary>
        private Guid _siteId;
        private string _subtitle;
        private string _title;
        /// <summary>
        /// Only used in ChangeZoneSchedule mode, as the single zone in the update request and the
        /// cached zone to change.
        /// </summary>
        private Guid _zoneId;
        /// <summary>
        /// Full object for _currentScheduleId, looked up each time the list loads; it is null until
        /// then or when no loaded schedule has that id. It supplies the confirmation text, the
        /// copied periods and the schedule stored on reassigned zones.
        /// </summary>
        private DirectSchedule _currentSchedule;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="navigationService">Navigation Service.</param>
        /// <param name="apiService">API Service.</param>
        public SelectScheduleViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _apiService = apiService;
            _dialogMessages = dialogMessages;

            // The commands have no CanExecute; each handler guards itself with CanNavigate
            // instead.
            ScheduleSelectedCommand = new Command(ExecuteScheduleSelectedCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
            SaveCommand = new Command(ExecuteSaveCommand);
        }

        public ICommand ScheduleSelectedCommand { get; set; }

        public ICommand CloseCommand { get; set; }
        
        public ICommand SaveCommand { get; set; }

        /// <summary>
        /// Replaced with a new collection on every load rather than edited in place, so the change
        /// notification refreshes the bound list.
        /// </summary>
        public ObservableCollection<DirectSchedule> Schedules
        {
            get => _schedules;
            set => SetProperty(ref _schedules, value);
        }

        /// <summary>
        /// Shares its backing field with the direct write in Initialize.
        /// </summary>
        public Guid CurrentScheduleId
        {
            get => _currentScheduleId;
            set => SetProperty(ref _currentScheduleId, value);
        }

        public DirectSchedule SelectedSchedule
        {
            get => _selectedSchedule;
            set => SetProperty(ref _selectedSchedule, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Subtitle
        {
            get => _subtitle;
            set => SetProperty(ref _subtitle, value);
        }

        /// <summary>
        /// Set to whether the filtered list has any entry.
        /// </summary>
        public bool ShowTitle
        {
            get => _showTitle;
            set => SetProperty(ref _showTitle, value);
        }

        /// <summary>
        /// GetSchedules sets this to false when a load finishes or fails.
        /// </summary>
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        /// <summary>
        /// Set after every load to whether Schedules is empty.
        /// </summary>
        public bool HasNoOtherSchedules
        {
            get => _hasNoOtherSchedules;
            set => SetProperty(ref _hasNoOtherSchedules, value);
        }
        
        /// <summary>
        /// Initialises the prism parameters.
        /// </summary>
        /// <param name="parameters"></param>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Every key is optional. A missing key leaves its field as it was, which is Guid.Empty
            // or the default mode on first use.
            if (parameters.ContainsKey("siteId"))
            {
                _siteId = parameters.GetValue<Guid>("siteId");
            }
            
            if (parameters.ContainsKey("zoneId"))
            {
                _zoneId = parameters.GetValue<Guid>("zoneId");
            }

            if (parameters.ContainsKey("currentScheduleId"))
            {
                _currentScheduleId = parameters.GetValue<Guid>("currentScheduleId");
            }
            
            if (parameters.ContainsKey("selectScheduleMode"))
            {
                _selectScheduleMode = parameters.GetValue<SelectScheduleMode>("selectScheduleMode");

                // A mode not listed here leaves Title and Subtitle unchanged.
                switch (_selectScheduleMode)
                {
                    case SelectScheduleMode.ImportSchedule:
                        
                        Title = LanguageResources.ImportSchedulePlan;
                        Subtitle = LanguageResources.FromWhichScheduleDoYouWantToImportTheSelectedDay;
                        break;
                    
                    case SelectScheduleMode.ChangeZoneSchedule:
                        
                        Title = LanguageResources.ChangeZoneSchedule;
                        Subtitle = LanguageResources.SelectTheSheduleYouWantToApply;
                        break;
                    
                    case SelectScheduleMode.CopyScheduleToOtherSchedules:
                        
                        Title = LanguageResources.CopyScheduleTo;
                        Subtitle = LanguageResources.SelectTheShedulesYouWantToOverwrite;
                        break;
                }
            }
        }

        /// <summary>
        /// On page navigated to.
        /// </summary>
        /// <param name="parameters">Navigation parameters.</param>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            
            try
            {
                // The list is loaded only when these parameters carry the mode, and force makes it
                // ask the server whatever the cache's age.
                if (parameters.ContainsKey("selectScheduleMode"))
                {
                    GetSchedules(true);
                }
            }
            catch (Exception ex)
            {
                // Only exceptions raised while starting the load arrive here; failures of the load
                // itself go to the error callback in GetSchedules.
                Logger.LogException(ex);
            }
        }
        
        /// <summary>
        /// Gets schedules from cloud.
        /// </summary>
        /// <returns>List of schedules.</returns>
        public async Task<List<DirectSchedule>> GetSchedulesFromServer()
        {
            // Anything short of full Internet access throws NoInternetException, which travels
            // through GetAndFetchLatest to the error callback in GetSchedules.
            var connection = Connectivity.NetworkAccess;
            
            if (connection != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet");
            }

            Logger.LogEvent($"Calling API to get schedules for sites. Site Id: {_siteId}.");
            
            // Returns schedules for all sites; GetSchedules narrows them to _siteId.
            var sites = await _apiService.GetAllSchedulesForSites();

            Logger.LogEvent($"Successfully returned from API. Site Id: {_siteId}.");
            
            return sites;
        }

        /// <summary>
        /// Gets a list of schedules, then uses a cached version if refresh time is within threshold.
        /// </summary>
        /// <param name="force">Force refresh.</param>
        private void GetSchedules(bool force = false)
        {
            Logger.LogEvent($"Executing {nameof(GetSchedules)}. Site Id: {_siteId}. Page Mode: {_selectScheduleMode}.");

            // The "Schedules" entry in this store is shared with OverwriteSchedules, which
            // rewrites it after a copy.
            var blob = BlobCache.LocalMachine;

            try
            {
                // With Akavache, GetAndFetchLatest first emits the cached value if there is one,
                // then, when the predicate allows, calls the server, stores the result and emits
                // it too. The subscriber can therefore run twice, and each run rebuilds Schedules
                // from the data it receives.
                blob.GetAndFetchLatest(
                        "Schedules",
                        () => GetSchedulesFromServer(),
                        offset =>
                        {
                            // offset is when the cached entry was created. Example: cached 30
                            // hours ago gives 30h > 24h, so it refreshes; cached 2 hours ago with
                            // force false does not.
                            var elapsed = DateTimeOffset.Now - offset;
                            var refresh = force || elapsed > new TimeSpan(24, 0, 0); // 24 hours.
                            return refresh;
                        })
                    .Subscribe(schedules =>
                        {
                            // A null result, from the cache or the server, shows an empty list.
                            if (schedules != null)
                            {
                                if (_currentScheduleId != Guid.Empty)
                                {
                                    // Looked up before filtering because every mode's filter
                                    // removes this schedule; FirstOrDefault gives null when no
                                    // schedule matches.
                                    _currentSchedule = schedules.FirstOrDefault(x => x.Id == _currentScheduleId);
                                }

                                switch (_selectScheduleMode)
                                {
                                    case SelectScheduleMode.ImportSchedule:
                                    case SelectScheduleMode.ChangeZoneSchedule:

                                        // Default schedule goes first.
                                        var defaultSchedules = schedules
                                            .Where(x => x.IsDefault && x.Id != CurrentScheduleId).ToList();

                                        // Remove read only schedules and default.
                                        schedules = schedules.Where(x => x.SiteId == _siteId && x.Id != _currentScheduleId && !x.IsReadOnly).ToList();
                                        
                                        // The final sort below still orders by IsDefault and then
                                        // by name, whatever the insertion order.
                                        schedules.InsertRange(0, defaultSchedules);
                                        
                                        break;
                                    
                                    case SelectScheduleMode.CopyScheduleToOtherSchedules:
                                        
                                        // Remove all schedules that do not belong to the current site.
                                        schedules = schedules.Where(x => x.SiteId == _siteId && x.Id != _currentScheduleId && !x.IsLocked).ToList();

                                        break;
                                }

                                // For a mode not listed in the switch, the count and the list come
                                // from the unfiltered schedules.
                                ShowTitle = schedules.Count > 0;

                                // Example: Zeta (default), Beta and Alpha become Zeta, Alpha,
                                // Beta.
                                Schedules = new ObservableCollection<DirectSchedule>(schedules
                                    .OrderByDescending(x => x.IsDefault)
                                    .ThenBy(x => x.ScheduleName));
                            }
                            else
                            {
                                ShowTitle = false;
                                Schedules = new ObservableCollection<DirectSchedule>();
                            }

                            // Schedules was set in both branches just above, so it is not null
                            // here.
                            HasNoOtherSchedules = Schedules.Count < 1;

                            IsRefreshing = false;
                                    
                            Logger.LogEvent($"Successfully displayed list of schedules. Number of Schedules: {Schedules?.Count}. Site Id: {_siteId}. Page Mode: {_selectScheduleMode}.");
                        },
                        err =>
                        {
                            // Receives load failures, including NoInternetException from
                            // GetSchedulesFromServer.
                            IsRefreshing = false;
                            
                            HandleError(err, nameof(GetSchedules), nameof(SelectScheduleViewModel).ToString());
                        });
            }
            catch (Exception ex)
            {
                // Only catches exceptions thrown while setting up the subscription.
                IsRefreshing = false;
                
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Called on schedule selected command.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteScheduleSelectedCommand(object obj)
        {
            // CanNavigate is shared by all three commands, so a second tap is ignored while one
            // action is still running; the finally block resets it.
            if (CanNavigate)
            {
                CanNavigate = false;
                
                try
                {
                    // A parameter that is not a DirectSchedule throws here and is caught below;
                    // null passes the cast.
                    var selectedSchedule = (DirectSchedule) obj;
                    
                    Logger.LogEvent($"User has selected a schedule. Selected Schedule Id: {selectedSchedule?.Id}. Site Id: {_siteId}. Page Mode: {_selectScheduleMode}.");
                    
                    SelectedSchedule = selectedSchedule;

                    var scheduleMode = _selectScheduleMode;
                    
                    switch (scheduleMode)
                    {
                        case SelectScheduleMode.ImportSchedule:

                            // Navigate back.
                            var importScheduleNavParams = new NavigationParameters
                            {
                                {
                                    "importFromSchedule", selectedSchedule
                                }
                            };

                            Logger.LogEvent($"Navigating back from SelectScheduleViewModel.");
                            await NavigationService.GoBackAsync(importScheduleNavParams);
                            break;
                        
                        case SelectScheduleMode.ChangeZoneSchedule:

                            // Override schedule for select zone.
                            var request = new UpdateScheduleForZonesRequest
                            {
                                NewScheduleId = _selectedSchedule.Id,
                                SiteId = _siteId,
                                ZoneIds = new List<Guid> {  _zoneId }
                            };

                            // The loading dialog is disposed in the finally block whether the API
                            // call or the cache update fails.
                            var loading = _dialogs.Loading(LanguageResources.Saving);

                            try
                            {
                                Logger.LogEvent($"Calling API to update schedule for zone {_zoneId}. New Schedule Id: {selectedSchedule?.Id}. Site Id: {_siteId}.");
                                
                                // Call API.
                                await _apiService.UpdateScheduleForZones(request);
                                
                                Logger.LogEvent($"Zone schedule updated in cloud. Updating cache.");

                                // Update cache.
                                var zones = (await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_siteId}").Catch(Observable.Return(new List<DirectZone>())));

                                // Update zones.
                                var zone = zones.FirstOrDefault(x => x.Id == _zoneId);
                                // The cached zone object is changed in place, and the whole list
                                // is then written back under the same key.
                                zone.DirectZoneSetting.ScheduleId = _selectedSchedule.Id;
                                zone.DirectZoneSetting.DirectSchedule = _selectedSchedule;
                                
                                await BlobCache.LocalMachine.InsertObject($"Zones{_siteId}", zones);

                                Logger.LogEvent($"Local storage updated successfully.");
                                
                                // Navigate back.
                                var updatedNavParams = new NavigationParameters
                                {
                                    {
                                        "selectedZone", zone
                                    }
                                };

                                // The updated zone goes back to the previous page under
                                // "selectedZone".
                                await NavigationService.GoBackAsync(updatedNavParams);
                            }
                            finally
                            {
                                loading.Dispose();
                            }

                            break;
                        
                        case SelectScheduleMode.CopyScheduleToOtherSchedules:

                            // Copy mode only toggles the tick on the tapped schedule; nothing is
                            // sent until Save. When accessibility is on, the new state is spoken
                            // with the schedule's name.
                            if (!SelectedSchedule.IsSelected)
                            {
                                SelectedSchedule.IsSelected = true;
                                
                                if (IsAccessbilityEnabled)
                                {
                                    DependencyService.Get<IAccessibilityExtensions>()
                                        .SendAccessibilityText(
                                            $"{SelectedSchedule.ScheduleName} {ScreenReaderLanguageResources.Selected}");
                                }
                            }
                            else
                            {
                                SelectedSchedule.IsSelected = false;
                                
                                if (IsAccessbilityEnabled)
                                {
                                    DependencyService.Get<IAccessibilityExtensions>()
                                        .SendAccessibilityText(
                                            $"{SelectedSchedule.ScheduleName} {ScreenReaderLanguageResources.Unselected}");
                                }
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(ExecuteScheduleSelectedCommand), nameof(SelectScheduleViewModel),
                        _selectScheduleMode == SelectScheduleMode.ChangeZoneSchedule
                            ? _dialogMessages.ChangeZoneScheduleError
                            : null);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Close command.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close button. Navigating back from {nameof(SelectScheduleViewModel)}. Site Id: {_siteId}. Page Mode: {_selectScheduleMode}.");
            
            // Navigate back.
            if (CanNavigate)
            {
                CanNavigate = false;
                
                try
                {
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
        /// Save command.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteSaveCommand(object obj)
        {
            // Save opens the confirmation only when at least one schedule is ticked; otherwise it
            // does nothing and CanNavigate is reset.
            if (CanNavigate)
            {
                CanNavigate = false;
                
                try
                {
                    // Navigate.
                    if (Schedules != null && Schedules.Any(x => x.IsSelected))
                    {
                        Logger.LogEvent($"User has pressed the save button. Confirming schedule override. Site Id: {_siteId}. Mode: {_selectScheduleMode}.");

                        // The detail text is formatted with the current schedule's name as its
                        // first argument.
                        var config = new CommonDialogConfig(_dialogMessages.OverwriteSchedule_Confirmation.Title, string.Format(_dialogMessages.OverwriteSchedule_Confirmation.Detail, _currentSchedule.ScheduleName), "", nameof(ExecuteSaveCommand));

                        var configButtons = new List<DialogButton>();

                        // The No button has no action and only closes the dialog.
                        configButtons.Add(new DialogButton
                        {
                            ButtonText = LanguageResources.NoUppercase
                        });
                        // The overwrite runs only from this Yes button.
                        configButtons.Add(new DialogButton
                        {
                            ButtonText = LanguageResources.YesUppercase,
                            ButtonAction = async () =>
                            {
                                // Confirm override.
                                await OverwriteSchedules();
                            },
                            TextColor = Color.FromHex("#FF72246C"),
                            IsBold = true,
                        });

                        config.Buttons = configButtons;

                        // The dialog page reads its configuration from the "commonDialogConfig"
                        // key.
                        var commonDialogParamApplianceId = new NavigationParameters
                        {
                            {"commonDialogConfig", config}
                        };

                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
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
        /// Sends the copy request to the server, then updates the cache to match. Zones whose
        /// schedule was overwritten are moved to the current schedule, and the overwritten
        /// schedules get copies of the current schedule's periods. It then opens the success page.
        /// Modes other than CopyScheduleToOtherSchedules do nothing.
        /// </summary>
        private async Task OverwriteSchedules()
        {
            Logger.LogEvent($"Executing {nameof(OverwriteSchedules)}. Site Id: {_siteId}. Schedule Id: {_currentSchedule?.Id}. Mode: {_selectScheduleMode}.");
            
            try
            {
                var scheduleMode = _selectScheduleMode;
                
                switch (scheduleMode)
                {
                    case SelectScheduleMode.CopyScheduleToOtherSchedules:
                        
                        // Ids of the ticked schedules; when there are none, the method returns
                        // before any API call.
                        var selectedSchedules = Schedules.Where(x => x.IsSelected).Select(x => x.Id).ToList();

                        if (selectedSchedules.Count < 1)
                        {
                            return;
                        }

                        var overwriteRequest = new OverwriteSchedulesRequest
                        {
                            ScheduleId = _currentScheduleId,
                            SiteId = _siteId,
                            ScheduleIdsToOverwrite = selectedSchedules
                        };

                        // Disposed in the finally block below, whether the request, the cache
                        // writes or the navigation fails.
                        var loading = _dialogs.Loading(LanguageResources.Saving);

                        try
                        {
                            Logger.LogEvent($"Calling API to overwrite schedules. Site Id: {_siteId}. Schedule Id: {_currentSchedule?.Id}. Schedules to overwrite: {string.Join(",", selectedSchedules)}");
                            
                            await _apiService.OverwriteSchedules(overwriteRequest);
                            
                            Logger.LogEvent($"Schedules overwritten in cloud. Site Id: {_siteId}. Updating cache.");
                        
                            // Overwrite zones in cache.
                            var zones = (await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_siteId}").Catch(Observable.Return(new List<DirectZone>())));

                            if (zones == null)
                            {
                                zones = new List<DirectZone>();
                            }
                        
                            // Example: current X, ticked [B, C]; a zone on B moves to X and a zone
                            // on D is left alone.
                            var zonesToReplace = zones.Where(x => selectedSchedules.Contains(x.DirectZoneSetting.ScheduleId))
                                .ToList();
                        
                            foreach (var zone in zonesToReplace)
                            {
                                zone.DirectZoneSetting.ScheduleId = _currentScheduleId;
                                zone.DirectZoneSetting.DirectSchedule = _currentSchedule;
                            }
                        
                            await BlobCache.LocalMachine.InsertObject($"Zones{_siteId}", zones);

                            // Overwrite schedules in cache.
                            var schedules = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules")
                                .Catch(Observable.Return(new List<DirectSchedule>()));

                            // Cached schedules whose ids were not ticked are written back
                            // unchanged.
                            var schedulesToReplace = schedules.Where(x => selectedSchedules.Contains(x.Id))
                                .ToList();
                        
                            foreach (var schedule in schedulesToReplace)
                            {
                                // Each overwritten schedule gets new period objects that carry its
                                // own ScheduleId plus the source's DayOfWeek, Mode and StartTime;
                                // if _currentSchedule is null, the periods become null.
                                schedule.DirectSchedulePeriods = _currentSchedule?.DirectSchedulePeriods.Select(x => new DirectSchedulePeriod
                                {
                                    ScheduleId = schedule.Id,
                                    DayOfWeek = x.DayOfWeek,
                                    Mode = x.Mode,
                                    StartTime = x.StartTime
                                }).ToList();
                            }

                            // Writes the whole list back under "Schedules", the key GetSchedules
                            // reads.
                            await BlobCache.LocalMachine.InsertObject("Schedules", schedules);
                            
                            Logger.LogEvent($"Local storage updated successfully. Site Id: {_siteId}.");
                        
                            // The success page receives the source schedule's name and the names
                            // of the ticked schedules.
                            var enableClosePopupNavParams = new NavigationParameters
                            {
                                {
                                    "scheduleName", _currentSchedule.ScheduleName
                                },
                                {
                                    "scheduleNames", Schedules.Where(x => x.IsSelected)
                                        .Select(x => x.ScheduleName).ToList()
                                }
                            };

                            // The "../" prefix makes Prism remove this page from the stack before
                            // opening the success page.
                            await NavigationService.NavigateAsync("../CopyScheduleSuccess", enableClosePopupNavParams);
                        }
                        finally
                        {
                            loading.Dispose();
                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors from the API, the cache or the navigation are shown with the
                // CouldNotCopySchedule message.
                HandleError(ex, nameof(OverwriteSchedules), "SchedulesListViewModel", _dialogMessages.CouldNotCopySchedule);
            }
        }
    }
}

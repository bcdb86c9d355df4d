/*
 * View model for a tab that lists schedules grouped by site, using the Akavache local cache key
 * "Schedules" as the first source and the API as the refresh source. Loads start from tab
 * activation, a navigation carrying "UpdateSchedules", the refresh command or an iOS resume, and
 * all of them end in UpdateListItems, which rebuilds SiteSchedules and HasNoSchedules. Selecting a
 * schedule opens its details page. The context command builds a menu that can assign, copy or
 * delete the schedule. The navigating commands share the CanNavigate flag so a second tap is
 * ignored while one is in progress.
 */
using QuaraRia.Common.Constants;
using QuaraRia.Configuration;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using MobileControls.Common;
using MobileControls.Common.Utils;
using MobileControls.Models;
using MobileControls.Model.ControlModels;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class SchedulesListViewModel : TabBaseViewModel
    {
        private readonly IAPIService _apiService;
        private readonly IConfiguration _configuration;
        private readonly DialogMessages _dialogMessages;
        private bool _hasNoSchedules;
        private bool _isRefreshing;
        private DirectSchedule _selectedSchedule;
        /// <summary>
        /// Bound list of groups, each keyed by a site name and holding that site's schedules in
        /// display order; replaced as a whole on every update rather than edited in place.
        /// </summary>
        private ObservableCollection<Grouping<string, DirectSchedule>> _siteSchedules;

        #region Commands

        public ICommand RefreshSchedulesCommand { get; set; }
        public ICommand AddScheduleCommand { get; set; }
        public ICommand ScheduleSelectedCommand { get; set; }
        public ICommand ShowContextCommand { get; set; }

        #endregion

        #region Properties

        public ObservableCollection<Grouping<string, DirectSchedule>> SiteSchedules
        {
            get => _siteSchedules;
            set => SetProperty(ref _siteSchedules, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public bool HasNoSchedules
        {
            get => _hasNoSchedules;
            set => SetProperty(ref _hasNoSchedules, value);
        }

        public DirectSchedule SelectedSchedule
        {
            get => _selectedSchedule;
            set => SetProperty(ref _selectedSchedule, value);
        }

        #endregion

        public SchedulesListViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages, IConfiguration configuration) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            _configuration = configuration;

            // Each command receives the tapped item as its parameter, which the selection and
            // context handlers cast to DirectSchedule.
            RefreshSchedulesCommand = new Command(ExecuteRefreshSchedulesCommand);
            AddScheduleCommand = new Command(ExecuteAddScheduleCommand);
            ScheduleSelectedCommand = new Command(ExecuteScheduleSelectedCommand);
            ShowContextCommand = new Command(ExecuteShowContextCommand);

            // IsActiveChanged fires on both activation and deactivation, so HandleIsActiveTrue
            // checks IsActive itself, and HandleIsActiveFalse has an empty body.
            IsActiveChanged += HandleIsActiveTrue;
            IsActiveChanged += HandleIsActiveFalse;

            Environment = _configuration.EnvironmentOverlay;
            // Shows the environment overlay when the preference has never been stored, because the
            // default passed here is true.
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // Only the presence of the key matters; its value is ignored. force is false, so
                // cached data younger than 24 hours is shown without calling the server.
                if (parameters.ContainsKey("UpdateSchedules"))
                {
                    GetSchedulesForSites(false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        public async Task GetSchedulesFromServerAndUpdateDisplay()
        {
            Logger.LogEvent("Executing GetSchedulesFromServerAndUpdateDisplay.");

            try
            {
                // Errors are passed to HandleError, including the NoInternetException thrown by
                // GetSiteSchedulesFromServer.
                var schedules = await GetSiteSchedulesFromServer();
                UpdateListItems(schedules);
            }
            catch (Exception e)
            {
                HandleError(e, nameof(GetSchedulesFromServerAndUpdateDisplay), nameof(SchedulesListViewModel));
            }
        }

        public async Task<List<DirectSchedule>> GetSiteSchedulesFromServer()
        {
            // Any access level other than full Internet, such as constrained or local-only, counts
            // as offline. When this runs as the fetch function in GetAndFetchLatest, the exception
            // reaches that subscription's error handler.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet) throw new NoInternetException("No internet");

            Logger.LogEvent("Calling API to get schedules for sites");
            var schedules = await _apiService.GetAllSchedulesForSites();
            // A null result logs an empty count and is returned unchanged; UpdateListItems treats
            // it as no schedules.
            Logger.LogEvent($"Successfully returned from API with list of schedules. Number of schedules: {schedules?.Count}.");

            return schedules;
        }

        public void ExecuteRefreshSchedulesCommand(object obj)
        {
            Logger.LogEvent("User has pressed the refresh schedules button.");

            try
            {
                IsRefreshing = true;
                // GetSchedulesForSites only subscribes and returns, so the finally block below
                // runs before any data arrives. The subscription callback clears IsRefreshing
                // again when results come in.
                GetSchedulesForSites(true);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        public override void OnResume()
        {
            Logger.LogEvent("Executing OnResume.");
            base.OnResume();
            try
            {
                // The refresh on resume is limited to iOS and is forced, so the server is queried
                // whatever the age of the cache.
                if (Device.RuntimePlatform == "iOS")
                {
                    GetSchedulesForSites(true);
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, MethodBase.GetCurrentMethod()?.Name, MethodBase.GetCurrentMethod()?.DeclaringType?.Name);
            }
        }

        private async void HandleIsActiveTrue(object sender, EventArgs args)
        {
            if (!IsActive) return;

            try
            {
                // Clearing the selection lets the same row be chosen again after returning to the
                // tab.
                SelectedSchedule = null;
                // Catch replaces a missing key or failed cache read with an empty list, so a first
                // run shows the empty state instead of throwing.
                var schedules = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));
                if (schedules == null) schedules = new List<DirectSchedule>();
                // Sets the empty state from the cache straight away. The server result delivered
                // through GetSchedulesForSites may later change it.
                HasNoSchedules = schedules.Count < 1;

                // Forced, so each activation fetches from the server even when the cache is fresh.
                GetSchedulesForSites(true);
            }
            catch (Exception e)
            {
                Logger.LogException(e, "HandleIsActiveTrue", nameof(SchedulesListViewModel));
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        private void HandleIsActiveFalse(object sender, EventArgs args)
        {

        }

        private void GetSchedulesForSites(bool force = false)
        {
            Logger.LogEvent("Executing GetSchedulesForSites.");
            // GetAndFetchLatest first emits the cached list, if there is one. It then calls the
            // predicate with the time the entry was stored, and when that returns true it runs
            // GetSiteSchedulesFromServer, writes the result to the cache and emits it. The
            // subscriber can therefore run twice.
            BlobCache.LocalMachine.GetAndFetchLatest("Schedules", GetSiteSchedulesFromServer,
                    offset =>
                    {
                        var elapsed = DateTimeOffset.Now - offset;
                        // With force false, an entry stored 30 hours ago gives 30h > 24h and is
                        // refetched, while one stored 2 hours ago is not. An entry exactly 24
                        // hours old is still treated as current.
                        var outdated = force || elapsed > new TimeSpan(24, 0, 0);
                        return outdated;
                    })
                .Subscribe(siteschedules =>
                {
                    // Runs for each emission, cached or fetched. Failures from the fetch or cache
                    // go to the error lambda on the Subscribe call, which routes them to
                    // HandleError.
                    IsRefreshing = false;

                    try
                    {
                        UpdateListItems(siteschedules);
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e, nameof(GetSchedulesForSites), nameof(SchedulesListViewModel).ToString(), "");
                    }
                }, err => HandleError(err, nameof(GetSchedulesForSites), nameof(SchedulesListViewModel).ToString()));
        }

        private void UpdateListItems(List<DirectSchedule> schedules)
        {
            Logger.LogEvent("Executing UpdateListItems.");

            try
            {
                // Null and empty input both lead to an empty collection and HasNoSchedules = true.
                if (schedules != null && schedules.Count > 0)
                {
                    // Read-only schedules are dropped. OrderByDescending on a bool puts IsDefault
                    // = true first, then the rest are sorted by site name and schedule name. For
                    // example, a default schedule at site "Zed" appears before a non-default one
                    // at site "Alpha".
                    var schedulesWithSite = schedules.Where(x => !x.IsReadOnly).OrderByDescending(schedule => schedule.IsDefault).ThenBy(schedule => schedule.SiteName).ThenBy(schedule => schedule.ScheduleName);
                    // The key includes SiteId, so two sites with the same name form separate
                    // groups with the same header. GroupBy keeps groups in the order of their
                    // first element, so a site with a default schedule comes first, and all its
                    // other schedules join that same group.
                    var bySite = schedulesWithSite.GroupBy(schedule => new { schedule.SiteId, schedule.SiteName }).Select(scheduleGroup => new Grouping<string, DirectSchedule>(scheduleGroup.Key.SiteName, scheduleGroup));
                    SiteSchedules = new ObservableCollection<Grouping<string, DirectSchedule>>(bySite);
                    // Can be true even when schedules is non-empty, if every schedule was
                    // read-only.
                    HasNoSchedules = SiteSchedules == null || SiteSchedules.Count < 1;
                }
                else
                {
                    SiteSchedules = new ObservableCollection<Grouping<string, DirectSchedule>>();
                    HasNoSchedules = SiteSchedules == null || SiteSchedules.Count < 1;
                }

                // The logged count is the raw input count, including read-only schedules that were
                // filtered out.
                Logger.LogEvent($"Successfully updated list items. Number of schedules: {schedules?.Count}.", nameof(GetSiteSchedulesFromServer));
                Console.WriteLine(schedules);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        private async void ExecuteAddScheduleCommand(object obj)
        {
            Logger.LogEvent("User has pressed the add schedule button.");

            // Guard against double taps. The finally block resets the flag even if navigation
            // throws.
            if (!CanNavigate) return;
            CanNavigate = false;

            try
            {
                // The site picker is opened in Schedule mode, as the first step of adding a
                // schedule.
                NavigationParameters param = new NavigationParameters
                {
                    {"selectSiteMode", SelectSiteMode.Schedule}
                };
                await NavigationService.NavigateAsync("SelectSite", param);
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

        private async void ExecuteScheduleSelectedCommand(object obj)
        {
            if (!CanNavigate) return;
            CanNavigate = false;

            try
            {
                // A non-DirectSchedule parameter throws InvalidCastException, which is caught and
                // logged. A null parameter passes the cast and OpenScheduleDetails then does
                // nothing.
                var schedule = (DirectSchedule) obj;
                Logger.LogEvent($"User has selected a schedule. Selected Schedule Id: {schedule?.Id}.");
                SelectedSchedule = (DirectSchedule) obj;
                await OpenScheduleDetails();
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

        private async Task OpenScheduleDetails()
        {
            Logger.LogEvent($"Executing {nameof(OpenScheduleDetails)}. Selected Schedule Id: {SelectedSchedule?.Id}.");

            if (SelectedSchedule != null)
            {
                // The loading dialog stays up until navigation completes and is dismissed when the
                // using block disposes it.
                using (_dialogs.Loading(LanguageResources.Loading))
                {
                    await Task.Delay(200);

                    NavigationParameters param = new NavigationParameters
                    {
                        {"selectedSchedule", SelectedSchedule}
                    };

                    await NavigationService.NavigateAsync("ScheduleDetailsPage", param);
                }
            }
        }

        private async Task SelectZonesToAssignScheduleTo()
        {
            Logger.LogEvent($"Executing {nameof(SelectZonesToAssignScheduleTo)}. Selected Schedule Id: {SelectedSchedule?.Id}.");

            if (SelectedSchedule != null)
            {
                // With a known site, the zone picker for that site opens directly. Without one,
                // the user picks a site first in ApplyScheduleTo mode, and siteId is passed as
                // null.
                if (SelectedSchedule.SiteId != null)
                {
                    NavigationParameters param = new NavigationParameters
                    {
                        {"selectZoneMode", SelectZoneMode.CopyScheduleTo},
                        {"selectedSchedule", _selectedSchedule},
                        {"siteId", _selectedSchedule.SiteId}
                    };
                    await NavigationService.NavigateAsync("SelectZoneMulti", param);
                }
                else
                {
                    NavigationParameters param = new NavigationParameters
                    {
                        {"selectSiteMode", SelectSiteMode.ApplyScheduleTo},
                        {"selectedSchedule", _selectedSchedule},
                        {"siteId", _selectedSchedule.SiteId}
                    };

                    await NavigationService.NavigateAsync("SelectSite", param);
                }
            }
        }

        private async Task SelectSchedulesToCopyScheduleTo()
        {
            Logger.LogEvent($"Executing {nameof(SelectSchedulesToCopyScheduleTo)}. Selected Schedule Id: {SelectedSchedule?.Id}.");

            if (SelectedSchedule != null)
            {
                // With a known site, the picker shows that site's schedules and receives the
                // current Id. Without a site, a site is chosen first in CopyScheduleTo mode.
                if (SelectedSchedule.SiteId != null)
                {
                    NavigationParameters param = new NavigationParameters
                    {
                        {"selectScheduleMode", SelectScheduleMode.CopyScheduleToOtherSchedules},
                        {"currentScheduleId", _selectedSchedule.Id},
                        {"siteId", _selectedSchedule.SiteId}
                    };

                    await NavigationService.NavigateAsync("SelectScheduleMulti", param);
                }
                else
                {
                    NavigationParameters param = new NavigationParameters
                    {
                        {"selectSiteMode", SelectSiteMode.CopyScheduleTo},
                        {"selectedSchedule", _selectedSchedule},
                        {"siteId", _selectedSchedule.SiteId}
                    };

                    await NavigationService.NavigateAsync("SelectSite", param);
                }
            }
        }

        private async void ExecuteShowContextCommand(object obj)
        {
            if (!CanNavigate) return;
            CanNavigate = false;

            try
            {
                // A null parameter makes schedule.Id throw NullReferenceException, which is logged
                // by the catch below.
                DirectSchedule schedule = (DirectSchedule)obj;
                Logger.LogEvent($"User has pressed the show context button. Selected Schedule Id: {schedule.Id}. Is Default: {schedule.IsDefault}.");

                SelectedSchedule = (DirectSchedule) obj;

                ContextDialogConfig contextConfig = new ContextDialogConfig(nameof(ExecuteShowContextCommand));
                ObservableCollection<ContextDialogItem> contextItems = new ObservableCollection<ContextDialogItem>();

                // Default schedules are labelled View and others Edit, but both items run the same
                // OpenScheduleDetails action.
                if (schedule.IsDefault)
                {
                    contextItems.Add(new ContextDialogItem()
                    {
                        Text = LanguageResources.ViewSchedule,
                        Action = async () =>
                        {
                            await OpenScheduleDetails();
                        }
                    });
                }
                else
                {
                    contextItems.Add(new ContextDialogItem()
                    {
                        Text = LanguageResources.EditSchedule,
                        Action = async () =>
                        {
                            await OpenScheduleDetails();
                        }
                    });
                }

                // Menu order: view or edit, set for zones, copy to, then delete for non-default
                // schedules only.
                contextItems.Add(new ContextDialogItem()
                {
                    Text = LanguageResources.SetScheduleForZones,
                    Action = async () =>
                    {
                        await SelectZonesToAssignScheduleTo();
                    }
                });

                contextItems.Add(new ContextDialogItem()
                {
                    Text = LanguageResources.CopyScheduleTo,
                    Action = async () =>
                    {
                        await SelectSchedulesToCopyScheduleTo();
                    }
                });

                // Deletion needs a confirmation dialog. The No button has no action, so choosing
                // it only closes the dialog.
                if (!schedule.IsDefault)
                {
                    contextItems.Add(new ContextDialogItem()
                    {
                        Text = LanguageResources.DeleteSchedule,
                        Action = async () =>
                        {
                            CommonDialogConfig config = new CommonDialogConfig(LanguageResources.DeleteSchedule, LanguageResources.AreYouSureYouWantToDeleteTheSchedule, "", nameof(ExecuteShowContextCommand));

                            List<DialogButton> configButtons = new List<DialogButton>();
                            configButtons.Add(new DialogButton() { ButtonText = LanguageResources.NoUppercase });
                            // DeleteSchedule reads SelectedSchedule when Yes is pressed, not when
                            // the menu was built.
                            configButtons.Add(new DialogButton() { ButtonText = LanguageResources.YesDeleteUppercase, ButtonAction = async () =>
                            {
                                await DeleteSchedule();
                            }, TextColor = Color.FromHex("#FFE4385C"), IsBold = true });

                            config.Buttons = configButtons;

                            NavigationParameters commonDialogParamApplianceId = new NavigationParameters
                            {
                                { "commonDialogConfig", config }
                            };
                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
                        }
                    });
                }

                contextConfig.ContextItems = contextItems;
                contextConfig.ShowCancel = true;
                contextConfig.CancelText = LanguageResources.Cancel;

                NavigationParameters param = new NavigationParameters
                {
                    { "config", contextConfig }
                };

                // CanNavigate is reset once this navigation is awaited, so the menu actions run
                // later outside this guard.
                await NavigationService.NavigateAsync("CommonContextDialog", param);
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        private async Task DeleteSchedule()
        {
            try
            {
                // A default schedule or one without a SiteId is never deleted here, whatever the
                // menu offered.
                if (SelectedSchedule != null && !SelectedSchedule.IsDefault && SelectedSchedule.SiteId != null)
                {
                    // Without Internet the method returns silently, with no dialog and no cache
                    // change.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet) return;

                    using (_dialogs.Loading(LanguageResources.Deleting))
                    {
                        Logger.LogEvent($"Calling API to delete schedule. Selected Schedule Id: {SelectedSchedule?.Id}.");
                        // The cache is changed only after the API call returns. If it throws, the
                        // cache is left as it was, and HandleError shows CouldNotDeleteSchedule.
                        await _apiService.DeleteSchedule(SelectedSchedule);

                        Logger.LogEvent($"Schedule deleted in cloud - updating cache. Schedule deleted: {SelectedSchedule?.Id}.");

                        // Remove from cached list
                        var schedules = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));
                        // A missing cache entry becomes an empty list here, and that empty list is
                        // what gets written back.
                        schedules = schedules.Where(x => x.Id != SelectedSchedule.Id).ToList();

                        // Rewriting the cache means the next GetAndFetchLatest emits a list
                        // without the deleted schedule, even before a server fetch.
                        await BlobCache.LocalMachine.InsertObject("Schedules", schedules);

                        // The display is refreshed from the filtered list, without another server
                        // call.
                        UpdateListItems(schedules);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(DeleteSchedule), nameof(SchedulesListViewModel), _dialogMessages.CouldNotDeleteSchedule);
            }
        }
    }
}

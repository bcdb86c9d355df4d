/*
 * Drives a modal picker page that lists either time zones, a site's schedules or predefined zone
 * names, chosen by the "pickerType" navigation parameter. OnNavigatedTo reads the parameters, sets
 * a title and calls one loader, which fills ListItems from the local Akavache cache. The time zone
 * and zone name loaders fall back to the API when the cache is empty and then store the result for
 * 24 hours. A loader may preselect an entry and invoke SelectedIndexChangedAction, and OK or
 * Cancel pops the page, with OK returning the selected item and the picker type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class DialogSFPickerViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only for the server fetches of time zones and predefined zones; schedules are read
        /// from the cache alone.
        /// </summary>
        private readonly IAPIService _apiService;

        private bool _isRefreshing;

        private ObservableCollection<ListItem> _listItems;

        private PickerType _pickerType;

        private ListItem _selectedListItem;

        private int _selectedListItemIndex;

        private string _title;

        public DialogSFPickerViewModel(INavigationService navigationService, IAPIService apiService) : base(
            navigationService)
        {
            _apiService = apiService;
            CancelCommand = new Command(ExecuteCancelCommand);
            OKCommand = new Command(ExecuteOkCommand);
        }

        /// <summary>
        /// Invoked after SelectedListItem and SelectedListItemIndex have been set from the code, so
        /// the view can respond to a preselection it did not make itself.
        /// </summary>
        public Action SelectedIndexChangedAction { get; set; }
        public ICommand CancelCommand { get; set; }

        public ICommand OKCommand { get; set; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public PickerType PickerType
        {
            get => _pickerType;
            set => SetProperty(ref _pickerType, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public ObservableCollection<ListItem> ListItems
        {
            get => _listItems;
            set => SetProperty(ref _listItems, value);
        }

        public ListItem SelectedListItem
        {
            get => _selectedListItem;
            set => SetProperty(ref _selectedListItem, value);
        }

        public int SelectedListItemIndex
        {
            get => _selectedListItemIndex;
            set => SetProperty(ref _selectedListItemIndex, value);
        }

        /// <summary>
        /// The handler is async void, so every failure is caught and logged here rather than thrown
        /// to the caller. If "pickerType" is missing, nothing is loaded and IsRefreshing keeps its
        /// value.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("pickerType"))
                {
                    // Set before loading; each loader sets it back to false on both success and
                    // failure.
                    IsRefreshing = true;
                    PickerType = parameters.GetValue<PickerType>("pickerType");

                    switch (PickerType)
                    {
                        case PickerType.Timezone:

                            Title = LanguageResources.SelectYourTimezone;
                            var selectedTimeZone = string.Empty;

                            // A missing or unreadable "selectedTimeZone" leaves the empty string,
                            // which GetTimezones treats as "preselect nothing".
                            if (parameters.ContainsKey("selectedTimeZone"))
                                try
                                {
                                    selectedTimeZone = parameters.GetValue<string>("selectedTimeZone");
                                }
                                catch
                                {
                                    // ignored
                                }

                            await GetTimezones(selectedTimeZone);
                            break;
                        case PickerType.Schedules:
                            var siteId = parameters.GetValue<Guid>("siteId");
                            
                            Title = LanguageResources.SelectTheScheduleYouWantToCopy;
                            await GetSchedules(siteId);
                            break;
                        case PickerType.ZoneName:

                            Title = LanguageResources.SelectAZoneName;

                            // Both values go to GetPredefinedZones, where the selected id is kept
                            // out of the exclusion list so the current choice stays visible.
                            var selectedPredefinedZoneId = parameters.GetValue<int?>("selectedPredefinedZoneId");

                            var predefinedZoneIdsToExclude =
                                parameters.GetValue<List<int>>("predefinedZoneIdsToExlude");

                            await GetPredefinedZones(selectedPredefinedZoneId, predefinedZoneIdsToExclude);
                            break;
                    }

                    // This check runs after the switch for every picker type, and it compares the
                    // Guid's string form with ListItem.Id. It only finds a match for lists whose
                    // ids are Guid strings, as in the schedule list. Any failure here is ignored,
                    // so the list that was loaded stays.
                    if (parameters.ContainsKey("selectedSchedule"))
                    {
                        try
                        {
                            var selectedSchedule = parameters.GetValue<Guid>("selectedSchedule");
                            var selectedListItem =
                                _listItems.FirstOrDefault(x => x.Id == selectedSchedule.ToString());
                            if (selectedListItem != null)
                            {
                                SelectedListItem = selectedListItem;
                                SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
                                SelectedIndexChangedAction?.Invoke();
                            }
                        }
                        catch
                        {
                            // ignored
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IsRefreshing = false;
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Throws NoInternetException when the device has no internet access. Callers catch that
        /// exception along with every other one, log it and leave ListItems unchanged.
        /// </summary>
        public async Task<List<Timezone>> GetTimezonesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");

            Logger.LogEvent("Calling API to get Timezones from server");
            var timeZones = await _apiService.GetTimezones();
            Logger.LogEvent("Successfully returned from API");

            return timeZones;
        }

        /// <summary>
        /// The list is sorted by Order here, so the copy that GetPredefinedZones caches keeps the
        /// same order when it is read back.
        /// </summary>
        public async Task<List<PredefinedZone>> GetPredefinedZonesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");

            Logger.LogEvent("Calling API to get PredefinedZones from server");
            var predefinedZones = await _apiService.GetPredefinedZones();
            Logger.LogEvent("Successfully returned from API");

            return predefinedZones.OrderBy(x => x.Order).ToList();
        }

        /// <summary>
        /// Builds the list only from the cached "Schedules" entry and never calls the server. Only
        /// entries for the given site that are not read-only are kept, sorted by name, and four
        /// fixed entries are placed in front of them.
        /// </summary>
        private async Task GetSchedules(Guid siteId)
        {
            try
            {
                Logger.LogEvent($"Executing {nameof(GetSchedules)}. Site Id: {siteId}.");

#pragma warning disable 4014
                // Catch turns any cache error, such as a missing key, into an empty list, so a
                // missing cache gives a list with only the four fixed entries.
                var cachedItem = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules")
#pragma warning restore 4014
                    .Catch(Observable.Return(new List<DirectSchedule>()));

                if (cachedItem != null)
                {
                    var schedules = cachedItem.Where(x => x.SiteId == siteId && x.IsReadOnly == false)
                        .OrderBy(x => x.ScheduleName).ToList();

                    var listItems = schedules.Select(schedule =>
                        new ListItem
                        {
                            DisplayName = schedule.ScheduleName,
                            Id = schedule.Id.ToString()
                        });

                    var listItemsList = listItems.ToList();

                    // Each insert goes to index 0, so the fixed entries come out in reverse order
                    // of insertion. With cached schedules "B" and "A", the result is None,
                    // Default24Away, Default24, Default24Off, A, B.
                    listItemsList.Insert(0,
                        new ListItem
                        {
                            DisplayName = LanguageResources.Default24Off,
                            Id = "95799C85-8AC6-4053-9C86-6C778AF333D3"
                        });

                    listItemsList.Insert(0,
                        new ListItem
                        {
                            DisplayName = LanguageResources.Default24,
                            Id = "2C280CEA-AF96-4C0B-9974-5D13B3EC5138"
                        });

                    listItemsList.Insert(0,
                        new ListItem
                        {
                            DisplayName = LanguageResources.Default24Away,
                            Id = "D29C9A5C-2DE5-42BB-B977-AD8418D6317B"
                        });

                    // Guid.Empty stands for "no schedule" and is always the first row.
                    listItemsList.Insert(0,
                        new ListItem
                        {
                            DisplayName = LanguageResources.None,
                            Id = Guid.Empty.ToString()
                        });


                    ListItems = new ObservableCollection<ListItem>(listItemsList);
                }
                else
                {
                    ListItems = new ObservableCollection<ListItem>();
                }

                IsRefreshing = false;
            }
            catch (Exception ex)
            {
                IsRefreshing = false;
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Matches the preselection against DisplayName, not Id, so the caller must pass the
        /// displayed name of the time zone.
        /// </summary>
        private async Task GetTimezones(string selectedTimeZone = "")
        {
            try
            {
                Logger.LogEvent("Executing GetTimezones. Time Zone to preselect: " + selectedTimeZone + ".");

#pragma warning disable 4014
                // An error or a missing key becomes an empty list, which the check below treats
                // the same as an empty cache.
                var cachedItem = await BlobCache.LocalMachine.GetObject<List<Timezone>>("Timezones")

#pragma warning restore 4014
                    .Catch(Observable.Return(new List<Timezone>()));

                // Only a missing or empty cache triggers a server call. A cached list, even one
                // that is out of date, is used until its 24-hour expiry removes it.
                if (cachedItem == null || cachedItem.Count < 1)
                {
                    var timezones = await GetTimezonesFromServer();

#pragma warning disable 4014
                    // The fresh list is cached for 24 hours, so later openings within that time
                    // skip the network.
                    await BlobCache.LocalMachine.InsertObject("Timezones", timezones,
#pragma warning restore 4014
                        TimeSpan.FromHours(24));

                    cachedItem = timezones;
                }

                // ExtraInfo carries the time zone value next to its display name, so whoever reads
                // the returned item gets both.
                var listItems = cachedItem.Select(item => new ListItem
                {
                    Id = item.Id,
                    DisplayName = item.DisplayName,
                    ExtraInfo = item.TimeZone
                }).ToList();

                if (cachedItem != null)
                {
                    ListItems = new ObservableCollection<ListItem>(listItems);
                }
                else
                {
                    ListItems = new ObservableCollection<ListItem>();
                }

                // Errors in the preselection are swallowed so that a loaded list is still shown
                // without a selection.
                try
                {
                    if (selectedTimeZone != string.Empty)
                    {
                        var selectedListItem =
                            ListItems.FirstOrDefault(x => x.DisplayName == selectedTimeZone);
                        if (selectedListItem != null)
                        {
                            SelectedListItem = selectedListItem;
                            SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
                            SelectedIndexChangedAction?.Invoke();
                        }
                    }
                }
                catch
                {
                    //Ignore
                }

                IsRefreshing = false;
            }
            catch (Exception ex)
            {
                IsRefreshing = false;
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Both parameters are optional. With neither given, all zones appear in server Order and
        /// nothing is preselected.
        /// </summary>
        private async Task GetPredefinedZones(int? selectedPredefinedZoneId = null,
            List<int> predefinedZoneIdsToExclude = null)
        {
            try
            {
                Logger.LogEvent("Executing GetPredefinedZones.");

                var cachedItem = await BlobCache.LocalMachine
                    .GetObject<List<PredefinedZone>>("PredefinedZones")
                    .Catch(Observable.Return(new List<PredefinedZone>()));

                List<PredefinedZone> predefinedZonesResult = null;
                // Same cache-or-server rule as for time zones: an empty or missing
                // "PredefinedZones" entry leads to an API call, and the result is cached for 24
                // hours.
                if (cachedItem == null || cachedItem.Count < 1)
                {
                    var predefinedZones = await GetPredefinedZonesFromServer();

#pragma warning disable 4014
                    await BlobCache.LocalMachine.InsertObject("PredefinedZones", predefinedZones,
#pragma warning restore 4014
                        TimeSpan.FromHours(24));

                    predefinedZonesResult = predefinedZones;
                }
                else
                {
                    predefinedZonesResult = cachedItem;
                }

                var listItems = predefinedZonesResult.Select(item => new ListItem
                {
                    Id = item.Id.ToString(),
                    DisplayName = item.Name
                }).ToList();

                if (listItems != null)
                {
                    // Removing the selected id from the exclusions keeps the current choice in the
                    // list. For example, with selection 3, exclusions [2, 3, 5] and zones 1 to 5,
                    // the exclusions become [2, 5], the list shows 1, 3, 4, and 3 is preselected
                    // at index 1.
                    if (selectedPredefinedZoneId != null && predefinedZoneIdsToExclude != null)
                    {
                        predefinedZoneIdsToExclude.RemoveAll(x => x == selectedPredefinedZoneId);
                    }

                    // Convert.ToInt32 turns each Id back into a number. It works because every Id
                    // was just built from the zone's integer Id.
                    if (predefinedZoneIdsToExclude != null)
                        listItems = listItems.Where(x => !predefinedZoneIdsToExclude.Any(y =>
                                y == Convert.ToInt32(x.Id)))
                            .ToList();

                    ListItems = new ObservableCollection<ListItem>(listItems);
                }
                else
                {
                    ListItems = new ObservableCollection<ListItem>();
                }

                try
                {
                    // The lookup compares ids as strings, using the same ToString form that built
                    // ListItem.Id above.
                    if (selectedPredefinedZoneId != null)
                    {
                        var selectedListItem =
                            ListItems.FirstOrDefault(x => x.Id == selectedPredefinedZoneId.ToString());
                        if (selectedListItem != null)
                        {
                            SelectedListItem = selectedListItem;
                            SelectedListItemIndex = ListItems.IndexOf(selectedListItem);
                            SelectedIndexChangedAction?.Invoke();
                        }
                    }
                }
                catch
                {
                    //Ignore
                }

                IsRefreshing = false;
            }
            catch (Exception ex)
            {
                IsRefreshing = false;
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// SelectedListItem may be null when nothing was chosen, and it is passed back as it is.
        /// The "pickerType" entry lets the previous page tell which picker returned the result.
        /// </summary>
        private async void ExecuteOkCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed the OK button. Selected Picker Item: {SelectedListItem?.DisplayName}. Picker Type: {PickerType}.");

            // The CanNavigate guard stops repeated taps from starting a second GoBackAsync while
            // one is still running. The finally block resets it even when navigation fails.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                    {
                        {"selectedPickerItem", SelectedListItem},
                        {"pickerType", PickerType}
                    };

                    await NavigationService.GoBackAsync(param);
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
        /// Goes back without parameters, so the previous page gets no "selectedPickerItem" entry.
        /// It uses the same CanNavigate guard as OK.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent("User has pressed the cancel button.");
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
    }
}

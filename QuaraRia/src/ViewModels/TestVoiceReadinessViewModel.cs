using Acr.UserDialogs;
using QuaraRia.Common.Constants;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common.Utils;
using Xamarin.Forms;
using Xamarin.Essentials;
using Prism.Common;
using Prism.Navigation;
using Akavache;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// Drives the voice readiness page. It runs the test when navigated to with "runTest", lists
    /// site and zone rows, lets the user rename sites and pick predefined zones for zones, then
    /// either saves and retests or opens "VoiceLinkAccount" once no row reports an error.
    /// CanNavigate is the shared guard that stops overlapping commands.
    /// </summary>
    public class TestVoiceReadinessViewModel : BaseViewModel
    {
        #region Props

        /// <summary>
        /// The API service.
        /// </summary>
        private readonly IAPIService _apiService;

        /// <summary>
        /// The dialog messages instance.
        /// </summary>
        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// The selected zone GUID from the picker.
        /// </summary>
        private Guid _selectedZoneId = Guid.Empty;

        /// <summary>
        /// The voice test results, for the listview.
        /// </summary>
        private ObservableCollection<VoiceTestResult> _voiceTestResults;

        /// <summary>
        /// True if the user does not have any sites.
        /// </summary>
        private bool _hasNoSites;

        /// <summary>
        /// True if the user has results to display.
        /// </summary>
        private bool _hasResults;

        /// <summary>
        /// True if there was an error running the test.
        /// </summary>
        private bool _errorRunningTest;

        /// <summary>
        /// True if all sites are ready to test.
        /// </summary>
        private bool _allSitesReady;

        /// <summary>
        /// The text for the next button on the footer.
        /// </summary>
        private string _nextButtonText;

        #endregion Props

        #region Commands

        /// <summary>
        /// The back button command.
        /// </summary>
        public ICommand BackCommand { get; set; }

        /// <summary>
        /// The open picker command.
        /// </summary>
        public ICommand OpenPickerCommand { get; set; }

        /// <summary>
        /// The next button command.
        /// </summary>
        public ICommand NextCommand { get; set; }

        /// <summary>
        /// The save and re-run test command.
        /// </summary>
        public ICommand RunTestAgainCommand { get; set; }

        #endregion Commands

        #region Propeties

        /// <summary>
        /// The voice test result objects to display.
        /// </summary>
        public ObservableCollection<VoiceTestResult> VoiceTestResults
        {
            get => _voiceTestResults;
            set => SetProperty(ref _voiceTestResults, value);
        }

        /// <summary>
        /// Indicates if the user does not have any sites.
        /// </summary>
        public bool HasNoSites
        {
            get => _hasNoSites;
            set => SetProperty(ref _hasNoSites, value);
        }

        /// <summary>
        /// Indicates if the user has results to display.
        /// </summary>
        public bool HasResults
        {
            get => _hasResults;
            set => SetProperty(ref _hasResults, value);
        }

        /// <summary>
        /// Indicates if there was an error running the tests.
        /// </summary>
        public bool ErrorRunningTest
        {
            get => _errorRunningTest;
            set => SetProperty(ref _errorRunningTest, value);
        }

        /// <summary>
        /// Indicates if all sites are ready to test.
        /// </summary>
        public bool AllSitesReady
        {
            get => _allSitesReady;
            set => SetProperty(ref _allSitesReady, value);
        }

        /// <summary>
        /// The text for the next button on the footer.
        /// </summary>
        public string NextButtonText
        {
            get => _nextButtonText;
            set => SetProperty(ref _nextButtonText, value);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The class constructor.
        /// </summary>
        /// <param name="navigationService"></param>
        public TestVoiceReadinessViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            // Commands are created once here and keep the same instances for the life of the view
            // model.
            _apiService = apiService;
            BackCommand = new Command(ExecuteBackCommand);
            OpenPickerCommand = new Command(ExecuteOpenPickerCommand);
            NextCommand = new Command(ExecuteNextCommand);
            RunTestAgainCommand = new Command(ExecuteRunTestAgainCommand);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Execute method for the OnNavigatedTo event.
        /// </summary>
        /// <param name="parameters"></param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // check to see if we need to run the test, for example user has been to link account, and then pressed back
                if (parameters.ContainsKey("runTest"))
                {
                    // Only the presence of the "runTest" key matters; its value is never read. The
                    // test runs before any picker result is applied, so a fresh result list is in
                    // place first.
                    await RunVoiceReadinessTest();
                }

                // check if we are navigating the arriving when user has selected a predefined zone name from a picker (zone name picker only)
                if (parameters.ContainsKey("pickerType"))
                {
                    PickerType pickerType = parameters.GetValue<PickerType>("pickerType");
                    ListItem itemSelected = parameters.GetValue<ListItem>("selectedPickerItem");

                    // The picker sends back "pickerType" and "selectedPickerItem". The row to
                    // update is the one whose ZoneId ExecuteOpenPickerCommand stored in
                    // _selectedZoneId before opening the picker, so that field must still hold it
                    // when the page is returned to.
                    switch (pickerType)
                    {
                        case PickerType.ZoneName:

                            VoiceTestResult zoneSelected = VoiceTestResults.FirstOrDefault(x => x.ZoneId == _selectedZoneId);
                            // The picker item's Id was built from an int with ToString in
                            // GetPredefinedZones, so converting it back gives the same
                            // PredefinedZone Id.
                            zoneSelected.NewPredefinedZone = new PredefinedZone { Id = Convert.ToInt32(itemSelected.Id), Name = itemSelected.DisplayName };
                            // Clearing the stored id means a later return from the picker can only
                            // update a row chosen by a new picker open.
                            _selectedZoneId = Guid.Empty;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // This is an async void override, so no caller can observe an exception from the
                // awaited calls. Everything is logged here instead.
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Get the predefined zone list from the server
        /// </summary>
        public async Task<List<PredefinedZone>> GetPredefinedZonesFromServer()
        {
            // log the event
            Logger.LogEvent($"Calling API to get PredefinedZones from server. Selected Zone Id: {_selectedZoneId}.", nameof(GetPredefinedZonesFromServer), "DialogSFPickerViewModel");

            // check we have an internet connection
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // GetPredefinedZones catches this and returns an empty list, so the picker flow
                // continues with no zones.
                throw new NoInternetException("No internet");
            }

            // get from the server
            List<PredefinedZone> predefinedZones = await _apiService.GetPredefinedZones();

            Logger.LogEvent($"Successfully returned from API. Number of predefined zones: {predefinedZones?.Count}", nameof(GetPredefinedZonesFromServer), "DialogSFPickerViewModel");

            // Order decides the picker order. The sorted list is what gets cached, so cached reads
            // keep this order.
            return predefinedZones.OrderBy(x => x.Order).ToList();
        }

        /// <summary>
        /// Run the voice readiness test, and get the results.
        /// </summary>
        private async Task RunVoiceReadinessTest()
        {
            // log the event
            Logger.LogEvent($"Executing RunVoiceReadinessTest.");

            // The UI flags are reset before the call, so no state from an earlier run stays
            // visible. AllSitesReady is true only when VoiceTestResults is non-null and has zero
            // error rows; with a null list, null == 0 is false. The one-second delay runs inside
            // the using block, so the loading dialog stays up for that time before it is disposed.
            // Any exception, including a null response, sets ErrorRunningTest. The dialog is
            // already disposed by the time the catch block runs.
            try
            {
                // reset the flags which are used to control the UI
                HasResults = false;
                HasNoSites = false;
                ErrorRunningTest = false;

                // display dialog to user
                using (_dialogs.Loading(LanguageResources.RunningTest, null, null, true, MaskType.Black))
                {
                    // log
                    Logger.LogEvent("Calling API to run voice readiness test.");

                    // call api
                    VoiceTestResponse response = await _apiService.RunVoiceReadinessTest();

                    // check that we got sites back
                    if (response.NumberOfSites > 0)
                    {
                        // log
                        Logger.LogEvent($"Successfully returned from API. Number of Sites: {response?.NumberOfSites}.");

                        // set whether all sites are ready
                        AllSitesReady = response.VoiceTestResults?.Count(x => x.IsError) == 0;

                        // set the next button text
                        NextButtonText = AllSitesReady ? LanguageResources.LinkYourAccountsUppercase : LanguageResources.UpdateAndRetestUppercase;

                        // succesful response from api
                        HasResults = true;

                        // update the listview items
                        UpdateListItems(response.VoiceTestResults);

                        // wait to allow for a better UI experience
                        await Task.Delay(1000);
                    }
                    else
                    {
                        // log
                        Logger.LogEvent("Successfully returned from API but user has no sites.");

                        // no sites a returned
                        HasNoSites = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // set flag to display things appropriately on the UI
                ErrorRunningTest = true;

                // log the error
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Update any list items as required.
        /// </summary>
        /// <param name="voiceTestResults"></param>
        private void UpdateListItems(List<VoiceTestResult> voiceTestResults)
        {
            // log the event
            Logger.LogEvent("Executing UpdateListItems.");

            try
            {
                // check we have items to display
                if (voiceTestResults != null && voiceTestResults.Count > 0)
                {
                    // A site row is flagged when it errors itself or when any Zone row with the
                    // same SiteId errors. For example, site 5 with no error of its own and zones
                    // 5a (ok) and 5b (error) gets SiteHasAtLeast1Error = true. The flag is set on
                    // the same objects that go into the new collection, so bound rows see it from
                    // the start.
                    IEnumerable<VoiceTestResult> sites = voiceTestResults.Where(x => x.TestRowType == EVoiceTestRowType.Site);
                    // iterate over each site
                    foreach (VoiceTestResult site in sites)
                    {
                        // indicate if zones under the site have errors
                        site.SiteHasAtLeast1Error = site.IsError || voiceTestResults.Any(x => x.SiteId == site.SiteId && x.TestRowType == EVoiceTestRowType.Zone && x.IsError);
                    }
                    // The collection is replaced rather than cleared and refilled, so the view
                    // gets a single property change for VoiceTestResults.
                    VoiceTestResults = new ObservableCollection<VoiceTestResult>(voiceTestResults);
                }
                else
                {
                    // Null or empty input still gives a non-null collection, so the Where calls
                    // over VoiceTestResults in the picker and save paths have something to run on.
                    VoiceTestResults = new ObservableCollection<VoiceTestResult>();
                }

                // log
                Logger.LogEvent($"Display updated.  Voice test result returned with {voiceTestResults?.Count(x => x.IsError)} error(s)");

                Console.WriteLine(voiceTestResults);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Back cpmmabd method.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteBackCommand(object obj)
        {
            // log the event
            Logger.LogEvent("User has pressed the back button.");

            // check we can navigate
            if (CanNavigate)
            {
                // flag we can navigate, to prevent duplicate navigations on fast taps
                CanNavigate = false;

                // CanNavigate is set to false before the await and restored in finally, so a
                // second tap during navigation is ignored, even when navigation throws.
                try
                {
                    // log the event
                    Logger.LogEvent($"Navigating back from TestVoiceReadinessViewModel.");

                    // move back
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    // flag we can now allow further naviagtions
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Display a picker containing predefined zones.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteOpenPickerCommand(object obj)
        {
            // check we can navigate
            if (CanNavigate)
            {
                // flag we can navigate, to prevent duplicate navigations on fast taps
                CanNavigate = false;

                try
                {
                    // The command parameter is the tapped row. Anything else is ignored, and the
                    // finally block still restores CanNavigate after the early return.
                    VoiceTestResult commandParam = (obj as VoiceTestResult);
                    if (commandParam == null)
                    {
                        return;
                    }

                    _selectedZoneId = commandParam.ZoneId;

                    // log the event
                    Logger.LogEvent($"User has pressed the open zone name picker button. Selected Zone Id: {_selectedZoneId}.");

                    // get the list of zones that have already been added (to exclude from the picker list)
                    List<VoiceTestResult> listOfZones = VoiceTestResults.Where(x => x.SiteId == commandParam.SiteId)?.ToList();
                    // This takes every row of the tapped row's site, the site row included. Only
                    // rows with a PredefinedZone or NewPredefinedZone contribute ids below.
                    if (listOfZones == null)
                    {
                        listOfZones = new List<VoiceTestResult>();
                    }

                    // determine which predefined zones we need to exclude from the picker list
                    List<int> predefinedZoneIdsToExclude = listOfZones.Where(x => x.NewPredefinedZone != null).Select(x => x.NewPredefinedZone.Id).ToList();
                    // Both newly chosen and already saved predefined zones are excluded. If the
                    // exclusion count reaches the number of available zones (for example 3
                    // excluded of 3), the picker is skipped and a message is shown. An empty zone
                    // list from a failed fetch meets this check as soon as one id is excluded.
                    predefinedZoneIdsToExclude.AddRange(listOfZones.Where(x => x.PredefinedZone != null).Select(x => x.PredefinedZone.Id).ToList());

                    // get the predefined zones
                    ObservableCollection<ListItem> predefinedZones = await GetPredefinedZones();

                    // check if the user has already added all predefined zones for this site
                    if (predefinedZoneIdsToExclude.Count > 0 && predefinedZoneIdsToExclude.Count >= predefinedZones.Count)
                    {
                        // if they have added all, there is not much point showing the picker
                        await ShowSimpleDialogMessage(_dialogMessages.AddZone_NoMorePredefindedZones, true);

                        // Returning here still runs the finally block, so CanNavigate is restored.
                        return;
                    }

                    // add the navigation parameters
                    NavigationParameters param = new NavigationParameters
                    {
                        { "pickerType", PickerType.ZoneName },
                        { "selectedPredefinedZoneId", commandParam.NewPredefinedZone?.Id },
                        { "predefinedZoneIdsToExlude", predefinedZoneIdsToExclude }
                    };


                    // navigate
                    await NavigationService.NavigateAsync("DialogSFPicker", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    // flag we can now allow further naviagtions
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Get the predefined zone list from the local machine, or from the server, and convert to list items for the picker.
        /// </summary>
        private async Task<ObservableCollection<ListItem>> GetPredefinedZones()
        {
            // log the event
            Logger.LogEvent($"Executing GetPredefinedZones.");

            // Local cache is read first. A missing or failed key is turned into an empty list by
            // Catch, and an empty list counts as a miss, so both fall through to the server. A
            // server result is cached for 24 hours, so edits on the server can take up to a day to
            // appear. Any failure, including no internet, ends in the catch below and yields an
            // empty list rather than an exception.
            try
            {
                // get from local storage first
                List<PredefinedZone> predefinedZones = await BlobCache.LocalMachine.GetObject<List<PredefinedZone>>("PredefinedZones")
                    .Catch(Observable.Return(new List<PredefinedZone>()));

                // check if we got a result from local storage
                if (predefinedZones == null || predefinedZones.Count < 1)
                {
                    // try calling the api
                    predefinedZones = await GetPredefinedZonesFromServer();

                    // save the response to local storage
                    await BlobCache.LocalMachine.InsertObject("PredefinedZones", predefinedZones, TimeSpan.FromHours(24));

                    // log the event
                    Logger.LogEvent($"Local storage updated successfully with {predefinedZones?.Count} predefined zones");
                }

                // convert to the list items required by the picker
                List<ListItem> predefinedZoneListItems = predefinedZones.Select(item => new ListItem { Id = item.Id.ToString(), DisplayName = item.Name }).ToList();

                // convert to observable collection
                return new ObservableCollection<ListItem>(predefinedZoneListItems);
            }
            catch (Exception ex)
            {
                // log the error
                Logger.LogException(ex, nameof(GetPredefinedZones), "DialogSFPickerViewModel");

                // return the list even though it's empty
                return new ObservableCollection<ListItem>();
            }
        }

        /// <summary>
        /// Next button command method.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteNextCommand(object obj)
        {
            // log the event
            Logger.LogEvent("Executing ExecuteNextCommand.");
            // ValidateAndSaveChanges does its own CanNavigate guarding and catches its own
            // exceptions, so this async void handler has nothing left to handle.
            await ValidateAndSaveChanges();
        }

        /// <summary>
        /// Validate and save changes to API.
        /// </summary>
        /// <returns></returns>
        private async Task ValidateAndSaveChanges()
        {
            // log the event
            Logger.LogEvent($"Executing {nameof(ValidateAndSaveChanges)}. All Sites Ready: {AllSitesReady}.");

            // check we can navigate
            if (CanNavigate)
            {
                // flag we can navigate, to prevent duplicate navigations on fast taps
                CanNavigate = false;

                try
                {
                    // AllSitesReady comes from the last test result, not from edits made since.
                    // Edits made while every site is ready are not saved on this path.
                    if (AllSitesReady)
                    {
                        // log the event
                        Logger.LogEvent($"All Sites Ready - opening link account page");

                        // link account now!
                        await NavigationService.NavigateAsync("VoiceLinkAccount");
                    }
                    else
                    {
                        // Each site's name after saving is its NewSiteName if one was entered,
                        // else its current SiteName. For example, sites "Home" and "Office" with
                        // Office renamed to "Home" give ["Home", "Home"]. Distinct then gives 1,
                        // which is not 2, so the save is refused. The comparison is
                        // case-sensitive, so "home" and "Home" count as different.
                        List<string> allSiteNamesAfterSaving = VoiceTestResults.Where(x => x.IsSite && !string.IsNullOrEmpty(x.NewSiteName))?.Select(x => x.NewSiteName)?.ToList();
                        allSiteNamesAfterSaving.AddRange(VoiceTestResults.Where(x => x.IsSite && string.IsNullOrEmpty(x.NewSiteName))?.Select(x => x.SiteName)?.ToList());

                        // site names must be unique, so check
                        if (allSiteNamesAfterSaving.Distinct().Count() == allSiteNamesAfterSaving.Count)
                        {
                            await SaveAndRerunTest();
                        }
                        else
                        {
                            // log
                            Logger.LogEvent($"Voice test error - site names are not unique");

                            // display message to user
                            await ShowSimpleDialogMessage(_dialogMessages.TestVoice_SiteNamesNotUnique, true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures from saving, retesting or navigating all end here. The user gets
                    // the save-error message, and CanNavigate is restored in finally.
                    Logger.LogException(ex, nameof(ExecuteNextCommand), nameof(TestVoiceReadinessViewModel));

                    // display message to user
                    await ShowSimpleDialogMessage(_dialogMessages.TestVoice_ErrorSavingChanges, true);
                }
                finally
                {
                    // flag we can now allow further naviagtions
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Save the changes to the API and re-run the test.
        /// </summary>
        /// <returns></returns>
        private async Task SaveAndRerunTest()
        {
            // log the event
            Logger.LogEvent("Executing SaveAndRerunTest.");

            // display dialog to user
            using (_dialogs.Loading(LanguageResources.SavingAndRunningTest, null, null, true, MaskType.Black))
            {
                // build up the updates to apply
                List<VoiceTestChange> updates = VoiceTestResults.Where(x => !string.IsNullOrEmpty(x.NewSiteName) || x.NewPredefinedZone != null)
                    .Select(x => new VoiceTestChange
                    {
                        SiteId = x.SiteId,
                        NewSiteName = x.NewSiteName,
                        ZoneId = x.ZoneId,
                        NewPredefinedZone = x.NewPredefinedZone,
                        TestRowType = x.TestRowType
                    }).ToList();

                // A null result from the API leaves AllSitesReady false, since null == 0 is false.
                // UpdateListItems then shows an empty list. The one-second delay keeps the loading
                // dialog up, as in RunVoiceReadinessTest.
                if (updates != null)
                {
                    // log
                    Logger.LogEvent($"Calling API to apply changes and rerun voice test.");

                    // call api
                    List<VoiceTestResult> voiceTestResults = await _apiService.ApplyChangesAndRerunVoiceTest(updates);

                    // log
                    Logger.LogEvent($"Returned from API successfully.  Voice test result returned with {voiceTestResults?.Count(x => x.IsError)} error(s).");

                    // set whether all sites are ready
                    AllSitesReady = voiceTestResults?.Count(x => x.IsError) == 0;

                    // set the next button text
                    NextButtonText = AllSitesReady ? LanguageResources.LinkYourAccountsUppercase : LanguageResources.UpdateAndRetestUppercase;

                    // succesful response from api
                    HasResults = true;

                    // display the updated results
                    UpdateListItems(voiceTestResults);

                    // wait to allow for a better UI experience
                    await Task.Delay(1000);
                }
                else
                {
                    // log
                    Logger.LogEvent($"User has not made any changes.");
                }
            }
        }

        /// <summary>
        /// Repeat command method.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteRunTestAgainCommand(object obj)
        {
            // log the event
            Logger.LogEvent("User has pressed the run test again button.");

            // check we can navigate
            if (CanNavigate)
            {
                // flag we can navigate, to prevent duplicate navigations on fast taps
                CanNavigate = false;

                // RunVoiceReadinessTest shows its own loading dialog and sets ErrorRunningTest on
                // failure. This guard only stops a second run from starting while one is in
                // progress.
                try
                {
                    // repeat the test
                    await RunVoiceReadinessTest();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "RunTestAgainCommand", nameof(TestVoiceReadinessViewModel));
                }
                finally
                {
                    // flag we can now allow further naviagtions
                    CanNavigate = true;
                }
            }
        }
        #endregion
    }
}

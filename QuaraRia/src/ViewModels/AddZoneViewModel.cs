/*
 * Drives a page that creates a zone for a site or renames an existing one, using Prism navigation
 * and the Akavache local cache. Initialize reads the navigation parameters and chooses create or
 * edit mode. OnNavigatedTo shows the first-run info cards and applies the value chosen in the
 * zone-name picker. The picker and icon commands write into the shared ZoneDetails object, and
 * ExecuteNextCommand checks it against the cached zones of the site, calls the API, writes the
 * result back under Zones plus the site id, and navigates on. Every command sets CanNavigate to
 * false while it runs and back to true in a finally block, so taps during an await are ignored.
 */
using Acr.UserDialogs;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using MobileControls.Common.Utils;
using MobileControls.Models;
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
    public class AddZoneViewModel : BaseViewModel
    {
        #region Public Properties
        /// <summary>
        /// Carries the chosen icon string to subscribers of IconSelectedEvent.
        /// </summary>
        public class IconSelectedEventArgs : EventArgs
        {
            public string Item { get; set; }
        }
        /// <summary>
        /// Declared as a plain EventHandler, so a subscriber receives EventArgs and has to cast it
        /// to IconSelectedEventArgs to read Item.
        /// </summary>
        public event EventHandler IconSelectedEvent;
        #endregion

        #region Private fields
        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Set from the fromAddAppliance parameter. When true, the close button goes straight back
        /// with no confirmation, and the flag is passed on to the success page after a create.
        /// </summary>
        private bool _fromAddAppliance = false;
        /// <summary>
        /// True only when Initialize received a selectedZone. It switches the page texts, the
        /// duplicate check, the API call (update instead of create) and the error message shown on
        /// failure.
        /// </summary>
        private bool _isEditMode;
        private bool _isPredefinedZoneSelected;
        private string _nextButtonText = Resx.LanguageResources.CreateZone;
        private string _pageTitleText = Resx.LanguageResources.CreateZoneTitle;
        /// <summary>
        /// Counts failed save attempts on this page instance and is sent with each create request.
        /// It starts at 0 and rises by one for each exception caught in ExecuteNextCommand,
        /// whichever branch threw.
        /// </summary>
        private int _retryCount;

        /// <summary>
        /// Starts as an empty zone so Initialize can set SiteId even when no existing zone is
        /// passed in. In edit mode it is replaced by the passed zone.
        /// </summary>
        private DirectZone _zoneDetails = new DirectZone();
        #endregion

        #region Constructor
        /// <summary>
        /// The commands are created once here, and each handler receives the command parameter as
        /// obj.
        /// </summary>
        public AddZoneViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
            IconSelectedCommand = new Command(ExecuteIconSelectedCommand);
            ShowInfocardsCommand = new Command(ExecuteShowInfocardsCommand);
            OpenPickerCommand = new Command(ExecuteOpenPickerCommand);
        }
        #endregion


        #region Public Commands
        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand IconSelectedCommand { get; set; }
        public ICommand ShowInfocardsCommand { get; set; }
        public ICommand OpenPickerCommand { get; set; }

        #endregion

        #region Public Properties
        public DirectZone ZoneDetails
        {
            get => _zoneDetails;
            set => SetProperty(ref _zoneDetails, value);
        }
        public string NextButtonText
        {
            get => _nextButtonText;
            set => SetProperty(ref _nextButtonText, value);
        }
        public string PageTitleText
        {
            get => _pageTitleText;
            set => SetProperty(ref _pageTitleText, value);
        }
        public bool IsEditMode
        {
            get => _isEditMode;
            set => SetProperty(ref _isEditMode, value);
        }
        public bool IsPredefinedZoneSelected
        {
            get => _isPredefinedZoneSelected;
            set => SetProperty(ref _isPredefinedZoneSelected, value);
        }
        #endregion

        #region Overriden Methods
        /// <summary>
        /// The preference key joins ShowZoneInfoCards with the current user id, so user 42 gives
        /// ShowZoneInfoCards42. A missing key reads as true, so a user who has never seen the cards
        /// starts with CanNavigate false until OnNavigatedTo resets it.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                if (Preferences.Get(string.Format("ShowZoneInfoCards{0}", App.CurrentUserId), true))
                {
                    CanNavigate = false;
                }
                else
                {
                    CanNavigate = true;
                }

                // selectedZone has to be applied before siteId. It replaces ZoneDetails, so a
                // SiteId set first would be lost along with the old object.
                if (parameters.ContainsKey("selectedZone"))
                {
                    ZoneDetails = parameters.GetValue<DirectZone>("selectedZone");
                }
                if (parameters.ContainsKey("siteId"))
                {
                    ZoneDetails.SiteId = parameters.GetValue<Guid>("siteId");
                }
                if (parameters.ContainsKey("fromAddAppliance"))
                {
                    _fromAddAppliance = parameters.GetValue<bool>("fromAddAppliance");
                }
                // The presence of selectedZone alone marks edit mode, and the button and title
                // switch to the rename texts.
                if (parameters.ContainsKey("selectedZone"))
                {
                    IsEditMode = true;
                    NextButtonText = Resx.LanguageResources.SaveChanges;
                    PageTitleText = Resx.LanguageResources.RenameZone;
                }
            }
            catch (Exception ex)
            {
                // A failure while reading parameters is only logged, and the page keeps whatever
                // was set before the throw.
                Logger.LogException(ex);
            }

        }
        /// <summary>
        /// A picker result is read here through the pickerType and selectedPickerItem parameters.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (Preferences.Get(string.Format("ShowZoneInfoCards{0}", App.CurrentUserId), true))
                {
                    CanNavigate = false;
                }
                else
                {
                    CanNavigate = true;
                }

                // Info cards open on their own only in create mode and only while the preference
                // is still true. The preference is written false once NavigateAsync completes, so
                // each user sees them automatically only once.
                if (!IsEditMode && Preferences.Get(string.Format("ShowZoneInfoCards{0}", App.CurrentUserId), true))
                {
                    var navigationParams = new NavigationParameters();
                    navigationParams.Add("cardsList", InfoCardLists.AddZoneInfoCards);
                    Logger.LogEvent(string.Format("Navigating to {0}. Info card type: {1}. Site Id: {2}. Zone Id: {3}", "InfoCardPageViewModel", "AddZoneInfoCards", ZoneDetails?.SiteId, IsEditMode ? ZoneDetails?.Id.ToString() : "NEW ZONE"));
                    await NavigationService.NavigateAsync("InfoCardPage", navigationParams);
                    Preferences.Set(string.Format("ShowZoneInfoCards{0}", App.CurrentUserId), false);
                }
                // Only the ZoneName picker type is handled; any other type falls through with
                // nothing changed.
                if (parameters.ContainsKey("pickerType"))
                {
                    var itemSelected = parameters.GetValue<ListItem>("selectedPickerItem");
                    PickerType pickerType = parameters.GetValue<PickerType>("pickerType");
                    switch (pickerType)
                    {
                        case PickerType.ZoneName:
                            // Uses the cached PredefinedZone with the matching numeric id. If the
                            // cache entry is missing or unreadable, Catch gives an empty list; if
                            // the id is not found, a minimal PredefinedZone is built from the list
                            // item's id and display name. A non-numeric item Id makes
                            // Convert.ToInt32 throw, and the catch below logs it.
                            var predefinedZones = await BlobCache.LocalMachine.GetObject<List<PredefinedZone>>("PredefinedZones").Catch(Observable.Return(new List<PredefinedZone>()));
                            var predefinedZone = predefinedZones.FirstOrDefault(x => x.Id == Convert.ToInt32(itemSelected.Id));
                            if (predefinedZone != null)
                            {
                                ZoneDetails.PredefinedZone = predefinedZone;
                                ZoneDetails.PredefinedZoneId = predefinedZone.Id;
                            }
                            else
                            {
                                ZoneDetails.PredefinedZone = new PredefinedZone()
                                {
                                    Id = Convert.ToInt32(itemSelected.Id),
                                    Name = itemSelected.DisplayName,
                                };
                                ZoneDetails.PredefinedZoneId = Convert.ToInt32(itemSelected.Id);
                            }
                            // Set after either branch, marking that a predefined zone has been
                            // chosen.
                            IsPredefinedZoneSelected = true;
                            break;
                        default:
                            break;
                    }
                }



            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // CanNavigate is restored here on every path, including edit mode, where
                // Initialize may have set it to false without any cards being shown.
                CanNavigate = true;
            }
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// Throws NoInternetException when offline and makes no call. Otherwise it returns the
        /// server list sorted ascending by Order, so the order of the picker follows Order and not
        /// the order the server sent.
        /// </summary>
        public async Task<List<PredefinedZone>> GetPredefinedZonesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet");
            }

            Logger.LogEvent("Calling API to get PredefinedZones from server.");
            var response = await _apiService.GetPredefinedZones();
            Logger.LogEvent($"Successfully returned from API. Number of predefined zones: {response.Count}");
            return response.OrderBy(x => x.Order).ToList();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// obj is the picker name sent by the view and is compared with enum member names through
        /// nameof. Only ZoneName is acted on; any other name is logged and nothing else happens.
        /// </summary>
        private async void ExecuteOpenPickerCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    string PickerName = obj.ToString();

                    Logger.LogEvent(string.Format("User has pressed the open {0} picker button. Site Id: {1}. Zone Id: {2}", PickerName, ZoneDetails?.SiteId, IsEditMode ? ZoneDetails?.Id.ToString() : "NEW ZONE"));
                    switch (PickerName)
                    {
                        case nameof(PickerType.ZoneName):
                            // A missing or unreadable cache entry yields an empty list through
                            // Catch, and a stored null is replaced too, so the lines below always
                            // have a list.
                            var zones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>(string.Format("Zones{0}", ZoneDetails.SiteId)).Catch(Observable.Return(new List<DirectZone>()));
                            if (zones == null)
                            {
                                zones = new List<DirectZone>();
                            }

                            // Collects the predefined zone ids already used by the zones of this
                            // site, skipping zones with no PredefinedZoneId, so the picker can
                            // leave them out.
                            var predefinedZoneIdsInUse = zones.Where(x => x.PredefinedZoneId.HasValue).Select(x => x.PredefinedZoneId.Value).ToList();


                            var items = await GetPredefinedZones();
                            // Outside edit mode, a dialog replaces the picker when the site
                            // already uses at least as many predefined zones as exist. For
                            // example, 5 ids in use against 5 items shows the dialog, while 0 in
                            // use against 0 items still opens the picker because the count must be
                            // above 0. If loading failed, items is empty, so any site with one
                            // used id gets the dialog.
                            if (predefinedZoneIdsInUse.Count > 0 && predefinedZoneIdsInUse.Count >= items.Count && !IsEditMode)
                            {
                                await ShowSimpleDialogMessage(_dialogMessages.AddZone_NoMorePredefindedZones);
                            }
                            else
                            {
                                var navigationParams = new NavigationParameters();
                                navigationParams.Add("pickerType", PickerType.ZoneName);
                                // The current selection is sent along with the ids to exclude;
                                // PredefinedZoneId is null for a new zone that has no choice yet.
                                navigationParams.Add("selectedPredefinedZoneId", ZoneDetails.PredefinedZoneId);
                                navigationParams.Add("predefinedZoneIdsToExlude", predefinedZoneIdsInUse);

                                await NavigationService.NavigateAsync("DialogSFPicker", navigationParams);
                            }
                            break;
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
        /// Reads the predefined zones from the cache and calls the server only when the cached list
        /// is missing, null or empty. Each zone becomes a ListItem whose Id is the numeric id as a
        /// string, which OnNavigatedTo converts back with Convert.ToInt32.
        /// </summary>
        private async Task<ObservableCollection<ListItem>> GetPredefinedZones()
        {
            Logger.LogEvent(String.Format("Executing {0}. Site Id: {1}.", "GetPredefinedZones", ZoneDetails?.SiteId));
            try
            {

                List<PredefinedZone> preDefZones = await BlobCache.LocalMachine.GetObject<List<PredefinedZone>>("PredefinedZones").Catch(Observable.Return(new List<PredefinedZone>()));
                if (preDefZones == null || preDefZones.Count < 1)
                {
                    var newlist = await GetPredefinedZonesFromServer();
                    preDefZones = newlist;
                    // The fresh list is stored with a one-day expiry, so after that the next call
                    // fetches it from the server again.
                    await BlobCache.LocalMachine.InsertObject("PredefinedZones", preDefZones, TimeSpan.FromDays((1)));
                }

                var res = preDefZones.Select(item => new ListItem
                {
                    Id = item.Id.ToString(),
                    DisplayName = item.Name
                }).ToList();

                var items = new ObservableCollection<ListItem>(res);
                return items;

            }
            catch (Exception ex)
            {
                // Any failure, including NoInternetException from the server call, is logged and
                // gives an empty collection instead of an exception.
                Logger.LogException(ex);
                var items = new ObservableCollection<ListItem>();
                return items;
            }
        }

        /// <summary>
        /// Coming from add appliance, the page goes back at once. Otherwise it opens the
        /// CommonDialog page with No and Yes buttons, and only the Yes action navigates back.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (_fromAddAppliance)
                    {
                        Logger.LogEvent(string.Format("Navigating back from {0}. Site Id: {1}. Zone Id: {2}", "AddZoneViewModel", ZoneDetails?.SiteId, IsEditMode ? ZoneDetails?.Id.ToString() : "NEW ZONE"));
                        await NavigationService.GoBackAsync();
                    }
                    else
                    {
                        var commonDialogConfig = new CommonDialogConfig(_dialogMessages.ConfirmCancel.Title, _dialogMessages.ConfirmCancel.Detail, "", "ExecuteCloseCommand");

                        var buttons = new List<MobileControls.Model.ControlModels.DialogButton>();
                        buttons.Add(new MobileControls.Model.ControlModels.DialogButton() { ButtonText = Resx.LanguageResources.NoUppercase });
                        // The Yes action sets and resets CanNavigate on its own, because it runs
                        // whenever the dialog invokes it and not inside this method's try block.
                        buttons.Add(new MobileControls.Model.ControlModels.DialogButton()
                        {
                            ButtonText = Resx.LanguageResources.YesUppercase,
                            ButtonAction = async () =>
                            {
                                CanNavigate = false;
                                try
                                {
                                    Logger.LogEvent(string.Format("User has canceled adding/editing zone. Site Id: {0}. Zone Id: {1}", ZoneDetails?.SiteId, IsEditMode ? ZoneDetails?.Id.ToString() : "NEW ZONE"));
                                    await NavigationService.GoBackAsync();
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }
                            }
                        });
                        commonDialogConfig.Buttons = buttons;



                        NavigationParameters navigationParams = new NavigationParameters();
                        navigationParams.Add("commonDialogConfig", commonDialogConfig);
                        await NavigationService.NavigateAsync("CommonDialog", navigationParams);
                    }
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
        }
        /// <summary>
        /// Opens the same info cards as the first run, on demand and in either mode, without
        /// changing the preference. The tap is logged before the CanNavigate check, so ignored taps
        /// are logged too.
        /// </summary>
        private async void ExecuteShowInfocardsCommand(object obj)
        {
            Logger.LogEvent(string.Format("User has pressed show info card button. Site Id: {0}. Zone Id: {1}.", ZoneDetails?.SiteId, IsEditMode ? ZoneDetails?.Id.ToString() : "NEW ZONE"));
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var navigationParams = new NavigationParameters();
                    navigationParams.Add("cardsList", InfoCardLists.AddZoneInfoCards);
                    await NavigationService.NavigateAsync("InfoCardPage", navigationParams);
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
        /// Runs synchronously: it stores the icon string on ZoneDetails and raises
        /// IconSelectedEvent with the same string. An exception from the assignment or from a
        /// handler is logged by the catch.
        /// </summary>
        private void ExecuteIconSelectedCommand(object obj)
        {
            Logger.LogEvent(string.Format("User has selected an icon for zone. Site Id: {0}. Zone Id: {1}. Zone Icon: {2}", ZoneDetails?.SiteId, IsEditMode ? ZoneDetails?.Id.ToString() : "NEW ZONE", obj));
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {


                    ZoneDetails.Icon = obj.ToString();
                    IconSelectedEvent(this, new IconSelectedEventArgs { Item = obj.ToString() });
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
        /// Saves in four steps: validate, check for a duplicate predefined zone in the cached list,
        /// call the API while a loading dialog shows, then update the cache and navigate. Any
        /// exception reaches the outer catch, which raises _retryCount and reports through
        /// HandleError with the rename or add message.
        /// </summary>
        private async void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent(string.Format("User has pressed the next button. Site Id: {0}. Zone Id: {1}", ZoneDetails?.SiteId, IsEditMode ? ZoneDetails?.Id.ToString() : "NEW ZONE"));
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Both a passing ValidateProperty and a non-null PredefinedZoneId are needed;
                    // otherwise the attempt is only logged.
                    if (ZoneDetails.ValidateProperty("PredefinedZoneId") && ZoneDetails.PredefinedZoneId.HasValue)
                    {
                        var zones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>(string.Format("Zones{0}", ZoneDetails.SiteId)).Catch(Observable.Return(new List<DirectZone>()));
                        if (zones == null)
                        {
                            zones = new List<DirectZone>();
                        }

                        var predefinedZoneAlreadyExists = false;
                        // Only zones with a non-null ZoneName count as existing. In edit mode the
                        // zone being edited is excluded by Id: with cached zones A (predefined 3)
                        // and B (predefined 5), editing A and keeping 3 passes, while choosing 5
                        // counts as a duplicate.
                        if (IsEditMode)
                        {
                            predefinedZoneAlreadyExists = zones.Any(x => x.ZoneName is not null && x.PredefinedZoneId == ZoneDetails.PredefinedZoneId && x.Id != ZoneDetails.Id);
                        }
                        else
                        {
                            predefinedZoneAlreadyExists = zones.Any(x => x.ZoneName is not null && x.PredefinedZoneId == ZoneDetails.PredefinedZoneId);
                        }
                        if (!predefinedZoneAlreadyExists)
                        {
                            // The loading dialog is disposed in the finally below on every
                            // outcome, including a throw from the API.
                            var _progressDialog = this._dialogs.Loading(Resx.LanguageResources.Saving, null, null, true, MaskType.Black);

                            try
                            {
                                // When offline nothing is sent: the dialog is shown and dismissed,
                                // and the command ends with no message.
                                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                                {
                                    if (IsEditMode)
                                    {
                                        Logger.LogEvent(string.Format("Calling API to update Zone. Site Id: {0}. Zone Id: {1}.", ZoneDetails?.SiteId, ZoneDetails?.Id));
                                        await _apiService.UpdateZone(new AddEditDirectZone()
                                        {
                                            Id = ZoneDetails.Id,
                                            ZoneName = ZoneDetails.ZoneName,
                                            Icon = ZoneDetails.Icon,
                                            IconColor = ZoneDetails.IconColor,
                                            PredefinedZoneId = ZoneDetails.PredefinedZoneId,
                                            SiteId = ZoneDetails.SiteId
                                        });

                                        Logger.LogEvent(string.Format("Successfully returned from API. Updating cache. Site Id: {0}. Zone Id: {1}.",
                                            ZoneDetails?.SiteId, ZoneDetails?.PredefinedZoneId));
                                        // The cache is read again rather than reusing the earlier
                                        // list. The matching zone gets the new name and predefined
                                        // zone, and the list is written back with no expiry.
                                        var zoneList = await BlobCache.LocalMachine.GetObject<List<DirectZone>>(string.Format("Zones{0}", ZoneDetails.SiteId)).Catch(Observable.Return(new List<DirectZone>()));
                                        var zoneToUpdate = zoneList.FirstOrDefault(x => x.Id == ZoneDetails.Id);
                                        zoneToUpdate.ZoneName = ZoneDetails.ZoneName;
                                        zoneToUpdate.PredefinedZoneId = ZoneDetails.PredefinedZoneId;
                                        zoneToUpdate.PredefinedZone = ZoneDetails.PredefinedZone;
                                        await BlobCache.LocalMachine.InsertObject(string.Format("Zones{0}", ZoneDetails.SiteId), zoneList);
                                        Logger.LogEvent(string.Format("Local storage updated successfully. Site Id: {0}. Zone Id: {1}.",
                                            ZoneDetails?.SiteId, ZoneDetails?.PredefinedZoneId));
                                        var navigationParameters = new NavigationParameters();
                                        navigationParameters.Add("selectedZone", zoneToUpdate);
                                        Logger.LogEvent("Navigating back from AddZoneViewModel.");
                                        // The updated cached zone goes back to the previous page
                                        // as selectedZone.
                                        await NavigationService.GoBackAsync(navigationParameters);
                                    }
                                    else
                                    {
                                        Logger.LogEvent(string.Format("Calling API to create zone. Site Id: {0}. Zone Id: NEW ZONE", ZoneDetails.SiteId));
                                        var response = await _apiService.CreateZone(new AddZoneRequest() { ZoneDetails = new AddEditDirectZone() { Id = ZoneDetails.Id, ZoneName = ZoneDetails.ZoneName, Icon = ZoneDetails.Icon, IconColor = ZoneDetails.IconColor, PredefinedZoneId = ZoneDetails.PredefinedZoneId, SiteId = ZoneDetails.SiteId }, RetryCount = _retryCount });

                                        // On a non-null response, the selected PredefinedZone is
                                        // attached before the zone is appended to the list read at
                                        // the start of this command and cached.
                                        if (response is not null)
                                        {
                                            Logger.LogEvent(string.Format("Zone created in cloud - updating cache. Site Id: {0}. Zone Id: {1}", response?.SiteId, response?.Id.ToString()));
                                            response.PredefinedZone = ZoneDetails.PredefinedZone;
                                            zones.Add(response);
                                            await BlobCache.LocalMachine.InsertObject(string.Format("Zones{0}", ZoneDetails.SiteId), zones);
                                            Logger.LogEvent(string.Format("Local storage updated successfully. Site Id: {0}. Zone Id: {1}.", ZoneDetails?.SiteId, response.Id.ToString()));
                                            var navigationParameters = new NavigationParameters();
                                            navigationParameters.Add("zoneAdded", response);
                                            navigationParameters.Add("fromAddAppliance", _fromAddAppliance);
                                            navigationParameters.Add("siteId", ZoneDetails.SiteId);
                                            // The ../ prefix makes Prism remove this page as it
                                            // opens AddZoneSuccess, passing the new zone, the
                                            // fromAddAppliance flag and the site id.
                                            await NavigationService.NavigateAsync("../AddZoneSuccess", navigationParameters);
                                        }
                                        else
                                        {
                                            Logger.LogEvent(string.Format("Could not create zone in cloud - API returned null. Site Id: {0}", ZoneDetails.SiteId));
                                            // A null response becomes an exception, so the outer
                                            // catch counts a retry and shows the add error
                                            // message.
                                            throw new Exception(string.Format("Error adding zone - API returned null. Site Id: {0}. Zone Id: {1}.", ZoneDetails?.SiteId, ZoneDetails?.PredefinedZoneId));
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                _progressDialog?.Dispose();
                                _progressDialog = null;
                            }
                        }
                        else
                        {
                            Logger.LogEvent(string.Format("Zone name already exists. Zone Name: {0}. Site Id: {1}. Zone Id: {2}.", ZoneDetails?.ZoneName,
                                            ZoneDetails?.SiteId, ZoneDetails?.PredefinedZoneId));
                            // A duplicate shows a dialog and makes no API call.
                            await ShowSimpleDialogMessage(_dialogMessages.AddZone_ZoneNameAlreadyExists);
                        }
                    }
                    else
                    {

                        Logger.LogEvent(string.Format("Validation failed. Site Id: {0}. Zone Id: {1}.", ZoneDetails?.SiteId, ZoneDetails?.PredefinedZoneId));

                    }
                }
                catch (Exception ex)
                {
                    // Each caught failure raises the count by one, so the next create request on
                    // this page carries the number of earlier failed attempts. Edit mode passes
                    // the zone Id to HandleError, and create mode passes Guid.Empty.
                    _retryCount = _retryCount + 1;
                    HandleError(ex, "ExecuteNextCommand", "AddZoneViewModel", IsEditMode ? _dialogMessages.AddZone_ErrorOccurredRenamingZone : _dialogMessages.AddZone_ErrorOccurredAddingZone, IsEditMode ? ZoneDetails.Id : Guid.Empty);

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        #endregion

    }
}

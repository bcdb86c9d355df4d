/*
 * Drives a page for creating a new site or editing an existing one. Initialize switches to edit
 * mode when a "site" parameter arrives, and OnNavigatedTo shows the add-site info cards once per
 * user, applies a timezone returned from the picker page, or resolves a starting timezone from the
 * cache, the server or the device. The Next command rejects a name already used by another cached
 * site, asks for location permission and tries to read coordinates. It then creates the site
 * through the API or updates it, and rewrites the "Sites" list in the Akavache local cache. The
 * picker, the timezone lookup and the location step all write into the shared SiteDetails object
 * before either save call reads it, and CanNavigate keeps commands from running twice while a
 * navigation or save is under way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using QuaraRia.Common.Utils;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Common;
using Prism.Navigation;
using TimeZoneConverter;
using Xamarin.Essentials;
using Xamarin.Forms;
using MobileControls.Common.DependancyService;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// Each button command returns early while CanNavigate is false, sets it false itself and sets
    /// it back to true in a finally block, so a second tap during a save or navigation is ignored.
    /// </summary>
    public class AddEditSiteViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;
        private bool _isEditMode;
        private bool _isTimezoneSelected;
        /// <summary>
        /// Starts as an empty site so the form has an object to bind to in add mode; Initialize
        /// replaces it with the passed-in site in edit mode.
        /// </summary>
        private DirectSite _siteDetails = new DirectSite();
        /// <summary>
        /// The button label defaults to the create text and is switched to the save-changes text
        /// only when Initialize enters edit mode.
        /// </summary>
        private string _nextButtonText = LanguageResources.CreateSite;
        /// <summary>
        /// Grows by one after each failed create attempt in ProceedSiteRegistration and is sent as
        /// RetryCount with the next create request; nothing in this class resets it.
        /// </summary>
        private int _retryCount;

        public AddEditSiteViewModel(INavigationService navigationService, IAPIService apiService,
            DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
            OpenPickerCommand = new Command(ExecuteOpenPickerCommand);
            ShowInfocardsCommand = new Command(ExecuteShowInfocardsCommand);
        }

        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand OpenPickerCommand { get; set; }
        public ICommand MoreFieldsCommand { get; set; }
        public ICommand ShowInfocardsCommand { get; set; }

        public DirectSite SiteDetails
        {
            get => _siteDetails;
            set => SetProperty(ref _siteDetails, value);
        }

        public bool IsTimezoneSelected
        {
            get => _isTimezoneSelected;
            set => SetProperty(ref _isTimezoneSelected, value);
        }

        public bool IsEditMode
        {
            get => _isEditMode;
            set => SetProperty(ref _isEditMode, value);
        }

        public string NextButtonText
        {
            get => _nextButtonText;
            set => SetProperty(ref _nextButtonText, value);
        }

        /// <summary>
        /// Decides between add and edit mode before the page is shown. CanNavigate stays false
        /// while the per-user info-card preference is still true, so commands are blocked until
        /// OnNavigatedTo has either shown the cards or finished its setup.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // The preference key includes the current user id and defaults to true, so each
                // user sees the info cards once even when several accounts use the same device.
                if (Preferences.Get($"ShowSiteInfoCards{App.CurrentUserId}", true)) CanNavigate = false;
                else CanNavigate = true;

                // A "site" parameter is the only signal for edit mode; without it the view model
                // keeps the empty DirectSite and the create wording.
                if (parameters.ContainsKey("site"))
                {
                    IsEditMode = true;

                    var site = parameters.GetValue<DirectSite>("site");

                    //if name properties are numerical set it to blank. 
                    //for some reason if the name is numeral for example 123 the USE OF LETTERS MESSAGE is shown to the user.
                    if (!System.Text.RegularExpressions.Regex.IsMatch(site.Name, "^[a-zA-Z ]+$",
                            System.Text.RegularExpressions.RegexOptions.CultureInvariant))
                    {
                        site.Name = string.Empty;
                    }

                    SiteDetails = site;

                    NextButtonText = LanguageResources.SaveChanges;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Runs every time the page comes into view, including on return from the info cards and
        /// the timezone picker, and picks one of three paths: show the info cards, apply a picker
        /// result, or load the timezone. The finally block sets CanNavigate back to true on all
        /// three paths, the early returns included.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (Preferences.Get($"ShowSiteInfoCards{App.CurrentUserId}", true)) CanNavigate = false;
                else CanNavigate = true;

                // Only new sites show the cards automatically. The preference is cleared after
                // navigation, so the next time OnNavigatedTo runs, on return from the cards, it
                // falls through to the timezone loading below.
                if (!IsEditMode && Preferences.Get($"ShowSiteInfoCards{App.CurrentUserId}", true))
                {
                    var param = new NavigationParameters
                    {
                        {"cardsList", InfoCardLists.AddSiteInfoCards}
                    };

                    Logger.LogEvent(
                        "Navigating to InfoCardPageViewModel. Info card type: AddSiteInfoCards.");
                    await NavigationService.NavigateAsync("InfoCardPage", param);

                    Preferences.Set($"ShowSiteInfoCards{App.CurrentUserId}", false);
                    return;
                }

                // A "pickerType" parameter means the page is being shown again after
                // DialogSFPicker closed. The chosen item overwrites the site's timezone, and the
                // method returns so LoadFromCache does not replace the user's choice with a
                // default.
                if (parameters.ContainsKey("pickerType"))
                {
                    var pickerType = parameters.GetValue<PickerType>("pickerType");
                    var itemSelected = parameters.GetValue<ListItem>("selectedPickerItem");

                    switch (pickerType)
                    {
                        case PickerType.Timezone:
                            // The picker item carries the display text in DisplayName, the zone
                            // name in ExtraInfo and a numeric id as a string. Convert.ToInt32
                            // throws on a non-numeric id, and that exception is logged by the
                            // catch below.
                            SiteDetails.Timezone = itemSelected.DisplayName;
                            SiteDetails.TimeZoneName = itemSelected.ExtraInfo;
                            SiteDetails.TimeZoneId = Convert.ToInt32(itemSelected.Id);
                            IsTimezoneSelected = true;
                            break;

                        default:
                            break;
                    }

                    return;
                }
                
                // Reached on a plain visit with no picker result. In edit mode the site's stored
                // timezone id is used; in add mode the device timezone is used.
                await LoadFromCache();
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

        /// <summary>
        /// Opens the picker page chosen by the command parameter's text. Only "Timezone" is
        /// handled, and it passes the current display text so the picker can mark it; any other
        /// value does nothing.
        /// </summary>
        private async void ExecuteOpenPickerCommand(object obj)
        {
            try
            {
                var pickerType = obj.ToString();

                Logger.LogEvent($"User has pressed the open picker button. Picker Type: {obj}. Site Id: {SiteDetails?.Id ?? Guid.Empty}");

                switch (pickerType)
                {
                    case "Timezone":
                        var navParams = new NavigationParameters
                        {
                            {"pickerType", PickerType.Timezone},
                            {"selectedTimeZone", SiteDetails.Timezone}
                        };
                        await NavigationService.NavigateAsync("DialogSFPicker", navParams);

                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Lets the user reopen the same add-site info cards at any time. Unlike OnNavigatedTo, it
        /// does not check or change the per-user preference.
        /// </summary>
        private async void ExecuteShowInfocardsCommand(object obj)
        {
            try
            {
                Logger.LogEvent($"User has pressed the open info card button. Site Id: {SiteDetails?.Id ?? Guid.Empty}");
                
                var param = new NavigationParameters
                {
                    {"cardsList", InfoCardLists.AddSiteInfoCards}
                };
                await NavigationService.NavigateAsync("InfoCardPage", param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Throws NoInternetException when the device has no internet access rather than calling
        /// the API; GetTimezones catches it and falls back to the GMT default.
        /// </summary>
        public async Task<List<Timezone>> GetTimezonesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");

            Logger.LogEvent("Calling API to get timezones");
            var timezones = await _apiService.GetTimezones();
            Logger.LogEvent("Successfully returned from API.");

            return timezones;
        }

        /// <summary>
        /// Asks for confirmation before leaving the page. Both branches build the same two-button
        /// dialog and differ only in where the texts come from: resource strings in edit mode and
        /// the injected DialogMessages in add mode.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close button. Site Id: {SiteDetails?.Id ?? Guid.Empty}");
            if (!CanNavigate) return;

            try
            {
                CanNavigate = false;

                if (IsEditMode)
                {
                    var commonDialogConfig = new CommonDialogConfig(LanguageResources.AreYouSureTitle,
                        LanguageResources.AreYouSureYouWantToCancel, "", nameof(ExecuteCloseCommand));
                    var buttons = new List<DialogButton>();
                    // The "No" button has no action set here, so choosing it leaves the user on
                    // the form.
                    buttons.Add(new DialogButton {ButtonText = LanguageResources.NoUppercase});
                    buttons.Add(new DialogButton
                    {
                        ButtonText = LanguageResources.YesUppercase,
                        ButtonAction = async () =>
                        {
                            CanNavigate = false;
                            try
                            {
                                Logger.LogEvent("Navigating back from AddEditSiteViewModel.");
                                await NavigationService.GoBackAsync();
                            }
                            finally
                            {
                                CanNavigate = true;
                            }
                        }
                    });
                    commonDialogConfig.Buttons = buttons;

                    var param = new NavigationParameters();
                    param.Add("commonDialogConfig", commonDialogConfig);
                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                else
                {
                    var commonDialogConfig = new CommonDialogConfig(_dialogMessages.AddSite_ConfirmCancelAddProcess.Title,
                        _dialogMessages.AddSite_ConfirmCancelAddProcess.Detail, "", nameof(ExecuteCloseCommand));
                    var buttons = new List<DialogButton>();
                    buttons.Add(new DialogButton {ButtonText = LanguageResources.NoUppercase});
                    buttons.Add(new DialogButton
                    {
                        ButtonText = LanguageResources.YesUppercase,
                        ButtonAction = async () =>
                        {
                            CanNavigate = false;
                            try
                            {
                                Logger.LogEvent("Navigating back from AddEditSiteViewModel.");
                                await NavigationService.GoBackAsync();
                            }
                            finally
                            {
                                CanNavigate = true;
                            }
                        }
                    });
                    commonDialogConfig.Buttons = buttons;

                    var param = new NavigationParameters();
                    param.Add("commonDialogConfig", commonDialogConfig);
                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // Runs once the confirmation dialog has been opened, not when it is answered, so
                // the form is usable again behind the dialog.
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Validates the name, gathers location if allowed, and then creates or updates the site.
        /// Every save path calls ProceedSiteRegistration in add mode and RenameSite in edit mode.
        /// Any exception not handled inside those two methods is logged and shown as the
        /// adding-site error, even in edit mode.
        /// </summary>
        private async void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the next button. Site Id: {SiteDetails?.Id ?? Guid.Empty}");
            if (!CanNavigate) return;

            try
            {
                CanNavigate = false;

                // A missing or unreadable "Sites" cache entry becomes an empty list, so the
                // duplicate check simply finds no match.
                var sites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites")
                    .Catch(Observable.Return(new List<DirectSite>()));
                if (sites == null) sites = new List<DirectSite>();

                var isExists = false;
                // Names are compared after trimming and without regard to case, so " farm a "
                // clashes with an existing "Farm A". In edit mode the site being edited is skipped
                // by Id, so saving it under its own name is not treated as a duplicate.
                if (IsEditMode) isExists = sites.Any(x => x.Name != null && x.Name.Trim().Equals(SiteDetails.Name.Trim(), StringComparison.OrdinalIgnoreCase) && x.Id != SiteDetails.Id);
                else isExists = sites.Any(x => x.Name != null && x.Name.Trim().Equals(SiteDetails.Name.Trim(), StringComparison.OrdinalIgnoreCase));

                if (!isExists)
                {
                    using (_dialogs.Loading(LanguageResources.Saving))
                    {
                        PermissionStatus status;
                        //if we don't have location permission, skip location  
                        //if location is not null, populate lat and longitude
                        if ((status = await PermissionsExtension.CheckAndRequestLocationPermission()) ==
                            PermissionStatus.Granted)
                        {
                            await SetLatitudeAndLongitudeValues();

                            // Latitude is still null after SetLatitudeAndLongitudeValues has used
                            // up its attempts. The user can give up and save without a location,
                            // or dismiss the dialog and press Next again.
                            if (SiteDetails.Latitude == null)
                            {
                            
                                var commonDialogConfig1 = new CommonDialogConfig(
                                    LanguageResources.UnableToGetLocationTitle,
                                    LanguageResources.UnableToGetLocationDetail,
                                    "",
                                    nameof(ExecuteNextCommand));
                                var buttons = new List<DialogButton>();
                                // This button has no action set, so "try again" means the user
                                // presses Next again, which repeats the permission check and
                                // location attempts.
                                buttons.Add(new DialogButton {ButtonText = LanguageResources.NoTryAgainUppercase});
                                buttons.Add(new DialogButton
                                {
                                    ButtonText = LanguageResources.YesContinueUppercase,
                                    ButtonAction = async () =>
                                    {
                                        using (_dialogs.Loading(LanguageResources.Saving))
                                        {
                                            if (!IsEditMode)
                                                await ProceedSiteRegistration();
                                            else
                                                await RenameSite();
                                        }
                                    }
                                });
                                commonDialogConfig1.Buttons = buttons;
                                // Tapping outside is disabled so the dialog can only be left
                                // through one of its two buttons.
                                commonDialogConfig1.CloseWhenBackgroundIsClicked = false;
                                var param1 = new NavigationParameters();
                                param1.Add("commonDialogConfig", commonDialogConfig1);
                                await NavigationService.NavigateAsync("CommonDialog", param1);
                            }
                            else
                            {
                                if (!IsEditMode)
                                    await ProceedSiteRegistration();
                                else
                                    await RenameSite();
                            }
                        }
                        else if (status == PermissionStatus.Denied)
                        {

                            // When permission is denied, the user can still save without a
                            // location through "Not now", or go to settings to grant it and then
                            // press Next again.
                            var commonDialogConfig = new CommonDialogConfig(LanguageResources.EnableLocationServicesTitle,
                                LanguageResources.EnableLocationServicesDetail, "", nameof(ExecuteNextCommand));
                            var buttons = new List<DialogButton>();
                            buttons.Add(new DialogButton
                            {
                                ButtonText = LanguageResources.NotNow,
                                ButtonAction = async () =>
                                {
                                    // Hides the on-screen keyboard before the loading indicator
                                    // and the save take over the screen.
                                    Xamarin.Forms.DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                                    using (_dialogs.Loading(LanguageResources.Saving))
                                    {
                                        if (!IsEditMode)
                                            await ProceedSiteRegistration();
                                        else
                                            await RenameSite();
                                    }
                                }
                            });
                            buttons.Add(new DialogButton
                            {
                                ButtonText = LanguageResources.Settings,
                                TextColor = Color.FromHex("#FF4D3A83"),
                                ButtonAction = () =>
                                {
                                    // On Android, the Settings button first checks the device-wide
                                    // location switch. If it is off, the location service is
                                    // enabled through ILocationService; if it is already on, the
                                    // app settings page is opened so the per-app permission can be
                                    // changed. Other platforms always open the app settings.
                                    if (Device.RuntimePlatform == "Android")
                                    {
                                        bool gps = Xamarin.Forms.DependencyService.Get<ILocationService>().IsGlobalLocationServiceEnabled();

                                        if (!gps)
                                            Xamarin.Forms.DependencyService.Get<ILocationService>().EnableLocationService();
                                        else
                                            Xamarin.Forms.DependencyService.Get<IAppSettings>().OpenAppSettings();
                                    }
                                    else
                                        Xamarin.Forms.DependencyService.Get<IAppSettings>().OpenAppSettings();

                                    return Task.CompletedTask;
                                },
                                IsBold = true
                            });

                            commonDialogConfig.Buttons = buttons;
                            commonDialogConfig.CloseWhenBackgroundIsClicked = false;
                            var param = new NavigationParameters();
                            param.Add("commonDialogConfig", commonDialogConfig);
                            await NavigationService.NavigateAsync("CommonDialog", param);
                        }
                        else
                        {
                            // Reached for statuses other than Granted and Denied; the site is
                            // saved with whatever coordinates SiteDetails already holds.
                            if (!IsEditMode)
                                await ProceedSiteRegistration();
                            else
                                await RenameSite();
                        }
                    }
                }
                else
                {
                    Logger.LogEvent(
                        $"Cannot create/update site, site name already exists. Site Name: {SiteDetails?.Name}. Site Id: {SiteDetails?.Id ?? Guid.Empty}");

                    // A duplicate name stops the flow before any permission request or API call.
                    await ShowSimpleDialogMessage(_dialogMessages.SiteNameAlreadyExists);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                await ShowSimpleDialogMessage(_dialogMessages.AddSite_ErrorOccurredAddingSite);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Tries up to four times to read the device position, each time at best accuracy with a
        /// 10-second timeout, and stops at the first success. Every failure is logged and clears
        /// both coordinates, so a null Latitude after the loop means all four attempts failed.
        /// </summary>
        private async Task SetLatitudeAndLongitudeValues()
        {
            Logger.LogEvent(
                $"Executing SetLatitudeAndLongitudeValues. Site Id: {SiteDetails?.Id ?? Guid.Empty}");
            
            //sometimes the location service throws the error "Position unavailable"
            //repeat the process for a max of 4 times
            var locationAttempts = 0;
            do
            {
                locationAttempts++;
                try
                {
                    var request =
                        new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(10));
                    var location = await Geolocation.GetLocationAsync(request);

                    SiteDetails.Latitude = location.Latitude;
                    SiteDetails.Longitude = location.Longitude;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    SiteDetails.Latitude = null;
                    SiteDetails.Longitude = null;
                }
            } while (SiteDetails.Latitude == null && locationAttempts < 4);
        }

        /// <summary>
        /// Creates the site through the API and adds the returned site to the cached list. On
        /// success it opens the AddSiteSuccess page with the new site's id. Every failure,
        /// including no internet or a null response, is passed to HandleError with the adding-site
        /// message, and _retryCount goes up by one.
        /// </summary>
        private async Task ProceedSiteRegistration()
        {
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    throw new NoInternetException("No internet");

                Logger.LogEvent("Calling API to create site.");
                var response = await _apiService.CreateSite(new AddSiteRequest
                {
                    SiteDetails = new AddEditDirectSite
                    {
                        Id = SiteDetails.Id,
                        Name = SiteDetails.Name,
                        Latitude = SiteDetails.Latitude,
                        Longitude = SiteDetails.Longitude,
                        TimeZoneId = SiteDetails.TimeZoneId
                    },
                    RetryCount = _retryCount
                });

                if (response != null)
                {
                    Logger.LogEvent($"Site created in cloud. Updating cache. Site Id: {response?.Id}.");
                    var user = await Authentication.GetUserFromCache();

                    var sites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites")
                        .Catch(Observable.Return(new List<DirectSite>()));
                    if (sites == null) sites = new List<DirectSite>();

                    // The returned site is stored as Offline, with the primary user's email taken
                    // from the cached user.
                    response.ConnectionState = (int) ConnectionState.Offline;
                    response.PrimaryUserEmail = user?.EmailAddress;
                    // The timezone display text and zone name are copied from the form, because
                    // the create request sends only TimeZoneId.
                    response.Timezone = SiteDetails.Timezone;
                    response.TimeZoneName = SiteDetails.TimeZoneName;

                    sites.Add(response);
                    // The whole list is written back under the same "Sites" key, so later
                    // duplicate checks on this device include the new site.
                    await BlobCache.LocalMachine.InsertObject("Sites", sites);
                    Logger.LogEvent($"Local storage updated successfully. Site Id: {response?.Id}.");

                    var navParams = new NavigationParameters();
                    navParams.Add("siteId", response.Id);
                    await NavigationService.NavigateAsync("AddSiteSuccess", navParams);
                }
                else
                {
                    Logger.LogEvent($"Error adding site - API returned null");
                    throw new Exception("Error adding site - API returned null");
                }
            }
            catch (Exception ex)
            {
                _retryCount++;
                HandleError(ex, nameof(ProceedSiteRegistration), nameof(AddEditSiteViewModel),
                    _dialogMessages.AddSite_ErrorOccurredAddingSite);
            }
        }

        /// <summary>
        /// Sends the edited name, coordinates and timezone id to the API, then updates the matching
        /// cached site by Id. It goes back with a "site" parameter so the previous page receives
        /// the updated object. Failures go to HandleError with the renaming-site message.
        /// </summary>
        private async Task RenameSite()
        {
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    throw new NoInternetException("No internet");

                Logger.LogEvent($"Calling API to update site. Site Id: {SiteDetails?.Id}.");
                await _apiService.UpdateSite(new AddEditDirectSite
                {
                    Id = SiteDetails.Id,
                    Name = SiteDetails.Name,
                    Latitude = SiteDetails.Latitude,
                    Longitude = SiteDetails.Longitude,
                    TimeZoneId = SiteDetails.TimeZoneId
                });
                Logger.LogEvent($"Successfully returned from API.  Updating cache. Site Id: {SiteDetails?.Id}.");

                var sites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites")
                    .Catch(Observable.Return(new List<DirectSite>()));

                var site = sites.FirstOrDefault(h => h.Id == SiteDetails.Id);
                site.Name = SiteDetails.Name;
                
                //For timezone changes
                site.Timezone = SiteDetails.Timezone;
                site.TimeZoneId = SiteDetails.TimeZoneId;

                await BlobCache.LocalMachine.InsertObject("Sites", sites);
                Logger.LogEvent($"Local storage updated successfully. Site Id: {SiteDetails?.Id}.");

                var param = new NavigationParameters();
                param.Add("site", site);

                Logger.LogEvent("Navigating back from AddEditSiteViewModel.");
                await NavigationService.GoBackAsync(param);
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(RenameSite), nameof(AddEditSiteViewModel),
                    _dialogMessages.AddSite_ErrorOccurredRenamingSite);
            }
        }

        #region Load from cache

        /// <summary>
        /// Passes the site's timezone id, or 0 when it is null, so a new site with no id takes the
        /// device-timezone path in GetTimezones.
        /// </summary>
        private async Task LoadFromCache()
        {
            try
            {
                await GetTimezones(SiteDetails.TimeZoneId.GetValueOrDefault());
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Fills in the site's timezone from the timezone list. It reads the list from the
        /// "Timezones" cache, or from the server when the cache is empty, and saves a server result
        /// back to the cache. An id greater than zero is looked up directly; otherwise the device's
        /// IANA zone is converted to a Windows zone name and matched. Every failure ends in the
        /// outer catch, which applies the fixed GMT values below.
        /// </summary>
        private async Task GetTimezones(int timeZoneToSelect, bool force = false)
        {
            try
            {
                Logger.LogEvent($"Executing GetTimezones. Site Id: {SiteDetails?.Id ?? Guid.Empty}.");
                
                var timezones = await BlobCache.LocalMachine.GetObject<List<Timezone>>("Timezones")
                    .Catch(Observable.Return(new List<Timezone>()));

                // An empty or unreadable cache triggers a server call under a loading indicator.
                // Later visits reuse the cached list without going to the network.
                if (!timezones.Any())
                {
                    using (_dialogs.Loading(LanguageResources.Loading))
                    {
                        timezones = await GetTimezonesFromServer();

                        await BlobCache.LocalMachine.InsertObject("Timezones", timezones);
                    }
                }

                if (timeZoneToSelect > 0)
                {
                    // Timezone ids are stored as strings, so the integer is converted to text for
                    // the comparison.
                    var tzItem = timezones.FirstOrDefault(x => x.Id == timeZoneToSelect.ToString());

                    if (tzItem != null)
                    {
                        SiteDetails.Timezone = tzItem.DisplayName;
                        SiteDetails.TimeZoneName = tzItem.TimeZone;
                        SiteDetails.TimeZoneId = Convert.ToInt32(tzItem.Id);
                        IsTimezoneSelected = true;
                    }
                    else
                    {
                        SiteDetails.Timezone = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London";
                        SiteDetails.TimeZoneName = "GMT Standard Time";
                        SiteDetails.TimeZoneId = 48;

                        Logger.LogEvent(
                            $"Could not find timezone with ID: {timeZoneToSelect}. - USING DEFAULT GMT",
                            nameof(GetTimezones), nameof(AddEditSiteViewModel).ToString());
                    }
                }
                else
                {
                    try
                    {
                        // TZConvert maps the device's IANA id to a Windows id, for example
                        // "Europe/London" to "GMT Standard Time", which is then compared with each
                        // item's TimeZone field.
                        var timeZoneInfo = TZConvert.IanaToWindows(
                            DependencyService.Get<Common.DependancyService.ITimezone>().GetTimeZone());
                        var tzItem = timezones.FirstOrDefault(x => x.TimeZone == timeZoneInfo);

                        if (tzItem != null)
                        {
                            SiteDetails.Timezone = tzItem.DisplayName;
                            SiteDetails.TimeZoneName = tzItem.TimeZone;
                            SiteDetails.TimeZoneId = Convert.ToInt32(tzItem.Id);
                            IsTimezoneSelected = true;
                        }
                        else
                        {
                            // No match is turned into an exception so it joins the conversion
                            // failures in the catch below.
                            throw new Exception($"Could not find timezone name: {timeZoneInfo}.");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);

                        // Rethrown with the site id added, so the outer catch logs a single
                        // message and applies the GMT default.
                        throw new Exception(
                            $"Could not find timezone: {ex.Message}. Site Id: {SiteDetails?.Id ?? Guid.Empty}");
                    }
                }
                
                Logger.LogEvent($"Successfully received timezones. Site Id: {SiteDetails?.Id ?? Guid.Empty}.");
            }
            catch (Exception ex)
            {
                // With no SiteDetails object there is nothing to fill in, so the failure is only
                // logged. Otherwise the fixed GMT values are applied, and IsTimezoneSelected is
                // not set.
                if (SiteDetails == null)
                {
                    Logger.LogException(ex);
                }
                else
                {
                    SiteDetails.Timezone = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London";
                    SiteDetails.TimeZoneName = "GMT Standard Time";
                    SiteDetails.TimeZoneId = 48;

                    Logger.LogEvent($"Could not load system timezone. - USING DEFAULT GMT {ex.Message}.",
                        nameof(GetTimezones), nameof(AddEditSiteViewModel).ToString());
                }
            }
        }
        #endregion
    }
}

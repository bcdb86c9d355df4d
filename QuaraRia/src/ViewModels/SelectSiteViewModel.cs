/*
 * A site-picker page whose title, filtering and behaviour on selection depend on a mode passed in
 * navigation parameters. Initialize reads the mode and any schedule or current site id;
 * OnNavigatedTo then starts GetSites, which reads the "Sites" entry of the Akavache cache,
 * refreshes it from the API and publishes a filtered, name-sorted Sites collection. Tapping a site
 * runs ExecuteSiteSelectedCommand, which opens the invite-user dialog or moves to the schedule,
 * zone or overview pages depending on the mode. The mode must be set before sites arrive, because
 * the result filter reads it. Both commands share the CanNavigate flag so that only one navigation
 * runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using Microsoft.AppCenter.Crashes;
using MobileControls.Assets.FontAwesome;
using MobileControls.Common;
using MobileControls.Common.Utils;
using MobileControls.Models;
using Newtonsoft.Json;
using Plugin.BLE.Abstractions.Extensions;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class SelectSiteViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;
        private bool _hasNoSites;
        private bool _isRefreshing;
        /// <summary>
        /// Set only in the ApplyScheduleTo and CopyScheduleTo modes, which later pass this schedule
        /// on to the next page.
        /// </summary>
        private DirectSchedule _selectedSchedule;
        private DirectSite _selectedSite;
        private SelectSiteMode _selectSiteMode;
        private bool _showTitle;
        private ObservableCollection<DirectSite> _sites;
        /// <summary>
        /// Guid.Empty means no site is left out of the list; only SiteOverview mode sets another
        /// value.
        /// </summary>
        private Guid _currentSiteId;

        private string _subtitle;
        private string _title;
        /// <summary>
        /// Both buttons start visible; only the two schedule-copy modes change ShowBackButton.
        /// </summary>
        private bool _showBackButton = true;
        private bool _showCloseButton = true;

        public SelectSiteViewModel(INavigationService navigationService, IAPIService apiService,
            DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            // The page passes the tapped DirectSite as the command parameter, which
            // ExecuteSiteSelectedCommand casts back.
            SiteSelectedCommand = new Command(ExecuteSiteSelectedCommand);
            BackCommand = new Command(ExecuteBackCommand);
        }

        public ICommand SiteSelectedCommand { get; set; }
        public ICommand BackCommand { get; set; }


        public ObservableCollection<DirectSite> Sites
        {
            get => _sites;
            set => SetProperty(ref _sites, value);
        }

        public DirectSite SelectedSite
        {
            get => _selectedSite;
            set => SetProperty(ref _selectedSite, value);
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

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public bool ShowBackButton
        {
            get => _showBackButton;
            set => SetProperty(ref _showBackButton, value);
        }

        public bool ShowCloseButton
        {
            get => _showCloseButton;
            set => SetProperty(ref _showCloseButton, value);
        }

        public bool HasNoSites
        {
            get => _hasNoSites;
            set => SetProperty(ref _hasNoSites, value);
        }

        public bool ShowTitle
        {
            get => _showTitle;
            set => SetProperty(ref _showTitle, value);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Without a mode key no title or subtitle is set and _selectSiteMode keeps its default
            // value.
            if (parameters.ContainsKey("selectSiteMode"))
            {
                _selectSiteMode = parameters.GetValue<SelectSiteMode>("selectSiteMode");

                switch (_selectSiteMode)
                {
                    case SelectSiteMode.User:

                        Title = LanguageResources.InviteUser;
                        Subtitle = LanguageResources.PleaseSelectTheSiteToAddTheUserTo;
                        break;
                    case SelectSiteMode.SiteOverview:

                        Title = LanguageResources.SelectSite;
                        Subtitle = LanguageResources.SelectTheSiteYouWantToView;
                        if (parameters.ContainsKey("currentSiteId"))
                        {
                            // The id is kept so that GetSites can remove the site the user is
                            // already viewing.
                            _currentSiteId = parameters.GetValue<Guid>("currentSiteId");
                        }

                        break;
                    case SelectSiteMode.Schedule:

                        Title = LanguageResources.SelectSite;
                        Subtitle = LanguageResources.SelectTheSiteYouWantToAddAScheduleTo;
                        break;
                    case SelectSiteMode.ApplyScheduleTo:

                        Title = LanguageResources.SetScheduleForZones;
                        Subtitle = LanguageResources.FirstSelectTheSite;
                        _selectedSchedule = parameters.GetValue<DirectSchedule>("selectedSchedule");
                        // The schedule-copy flows offer only a close button, while the other modes
                        // keep the back button.
                        ShowBackButton = false;
                        ShowCloseButton = true;
                        break;
                    case SelectSiteMode.CopyScheduleTo:
                        Title = LanguageResources.CopySchedule;
                        Subtitle = LanguageResources.FirstSelectTheSiteCopySchedule;
                        _selectedSchedule = parameters.GetValue<DirectSchedule>("selectedSchedule");
                        ShowBackButton = false;
                        ShowCloseButton = true;
                        break;
                }
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);

                if (parameters.ContainsKey("selectSiteMode"))
                {
                    // IsRefreshing is cleared again by every completion path in GetSites.
                    IsRefreshing = true;
                    // GetSites returns before any data arrives; the subscription updates the bound
                    // properties later.
                    GetSites(true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), nameof(SelectSiteViewModel));
            }
        }

        /// <summary>
        /// Serves as the fetch function for the cache, so the NoInternetException thrown here
        /// reaches the error callback of the GetSites subscription rather than any caller.
        /// </summary>
        public async Task<List<DirectSite>> GetSitesFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                throw new NoInternetException("No internet");

            Logger.LogEvent("Calling API to get sites", nameof(GetSitesFromServer), nameof(SelectSiteViewModel));
            var sites = await _apiService.GetSites();


            Logger.LogEvent($"Successfully returned from API. Number of Sites: {sites?.Count}.",
                nameof(GetSitesFromServer), nameof(SelectSiteViewModel));
            // May be null if the API returns no list; the subscriber handles that case.
            return sites;
        }

        private void GetSites(bool force = false)
        {
            Logger.LogEvent("Executing GetSites.", nameof(GetSites), nameof(SelectSiteViewModel));

            var blobCache = Akavache.BlobCache.LocalMachine;
            try
            {
                // GetAndFetchLatest can emit twice, first any cached list and then the fresh one,
                // so the subscriber must cope with running more than once.
                blobCache.GetAndFetchLatest("Sites", GetSitesFromServer,
                        offset =>
                        {
                            // The predicate receives the time the cached entry was written and
                            // decides whether to call the API. Example: with force false, an entry
                            // 25 hours old gives an elapsed time over 24 hours and is refetched,
                            // while one 3 hours old is not. OnNavigatedTo always passes true, so
                            // it always fetches.
                            var elapsed = DateTimeOffset.Now - offset;
                            var returnValue = force || elapsed > new TimeSpan(24, 0, 0);

                            return returnValue;
                        })
                    .Subscribe(sites =>
                        {
                            // A null list gives an empty collection, but HasNoSites and ShowTitle
                            // keep their earlier values.
                            if (sites != null)
                            {
                                switch (_selectSiteMode)
                                {
                                    case SelectSiteMode.User:
                                        // Inviting users only offers sites where the user's role
                                        // name is exactly "Primary".
                                        sites = sites.Where(h => h.RoleName == "Primary").ToList();
                                        break;
                                }

                                // The exclusion runs in every mode, but only SiteOverview mode
                                // sets the id.
                                if (_currentSiteId != Guid.Empty)
                                {
                                    sites = sites.Where(x => x.Id != _currentSiteId).ToList();
                                    Logger.LogEvent($"Will be excluding current site {_currentSiteId} from list.",
                                        nameof(GetSites), nameof(SelectSiteViewModel));
                                }

                                // Example: three sites, one of them the current site, leave two
                                // rows, HasNoSites false and ShowTitle true.
                                HasNoSites = !sites.Any();
                                ShowTitle = sites.Any();
                                // A new collection is assigned rather than the old one refilled,
                                // so SetProperty raises a change for the whole list.
                                Sites = new ObservableCollection<DirectSite>(sites.OrderBy(x => x.Name));
                            }
                            else
                            {
                                Sites = new ObservableCollection<DirectSite>();
                            }

                            // Cleared after each emission, so the spinner already stops when the
                            // cached list appears, before the fresh one arrives.
                            IsRefreshing = false;
                            Logger.LogEvent(
                                $"Successfully displayed sites. Number of sites displayed: {Sites?.Count}.",
                                nameof(GetSites), nameof(SelectSiteViewModel));
                        },
                        err =>
                        {
                            // Errors from the fetch, such as the no-internet exception, end the
                            // stream here and also stop the spinner.
                            IsRefreshing = false;
                            HandleError(err, nameof(GetSites), nameof(SelectSiteViewModel));
                        });
            }
            catch (Exception ex)
            {
                // This catch only sees exceptions thrown while setting up the subscription; errors
                // during the fetch go to the error callback above.
                IsRefreshing = false;
                Logger.LogException(ex, nameof(GetSites), nameof(SelectSiteViewModel));
            }
        }

        private async void ExecuteSiteSelectedCommand(object obj)
        {
            // Taps that arrive while a navigation is still running are ignored until the finally
            // block resets the flag.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // A parameter that is not a DirectSite makes the cast throw, and the catch
                    // below logs the exception.
                    var site = (DirectSite)obj;
                    Logger.LogEvent($"User has selected a site. Site Id: {site?.Id}. Page Mode: {_selectSiteMode}.",
                        nameof(ExecuteSiteSelectedCommand), nameof(SelectSiteViewModel));
                    switch (_selectSiteMode)
                    {
                        case SelectSiteMode.User:
                            //Ask for email
                            var siteInvitation = new DirectSiteInvitation();
                            siteInvitation.SiteId = site.Id;

                            var emailEntry = CommonDialogContentTypes.GetEntry();
                            emailEntry.Placeholder = LanguageResources.EmailAddress;
                            emailEntry.EntryLabel = LanguageResources.InviteUserPlaceholder;
                            emailEntry.IsEmail = true;

                            var emailDialog = new CommonDialogConfig(emailEntry, nameof(ExecuteSiteSelectedCommand));
                            emailDialog.TitleText = LanguageResources.InviteUser;

                            var buttons = new List<MobileControls.Model.ControlModels.DialogButton>();

                            buttons.Add(new MobileControls.Model.ControlModels.DialogButton
                            {
                                ButtonText = LanguageResources.Cancel,
                                ButtonAction = () =>
                                {
                                    // Cancel only records the typed address for the log; it sends
                                    // nothing.
                                    siteInvitation.EmailAddress = emailEntry.EntryText?.Trim();
                                    Logger.LogEvent(
                                        $"User has pressed the Cancel button. User: {siteInvitation.EmailAddress}, Site: {site.Id}",
                                        nameof(ExecuteSiteSelectedCommand), nameof(SelectSiteViewModel));
                                    return Task.CompletedTask;
                                }
                            });

                            buttons.Add(new MobileControls.Model.ControlModels.DialogButton
                            {
                                ButtonText = LanguageResources.SendInvite,
                                Style = (Style)Application.Current.Resources["popupButtonLabelPurpleNoHeight"],
                                ButtonAction = async () =>
                                {
                                    // The keyboard is hidden before the loading overlay appears.
                                    DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                                    try
                                    {
                                        Logger.LogEvent(
                                            $"User has pressed the OK button.  User: {siteInvitation.EmailAddress}, Site: {site.Id}",
                                            nameof(ExecuteSiteSelectedCommand), nameof(SelectSiteViewModel));
                                        siteInvitation.EmailAddress = emailEntry.EntryText?.Trim();

                                        // Disposing the loading handle closes the overlay once the
                                        // result is handled, including after the navigation back
                                        // or an error dialog.
                                        using (_dialogs.Loading(LanguageResources.Saving))
                                        {
                                            // The result is a plain int matched against the enum
                                            // values; a value with no case shows no message and
                                            // only the log entry below.
                                            var siteInvitationResult = await SendInvitation(siteInvitation);

                                            switch (siteInvitationResult)
                                            {
                                                case (int) SiteInvitationResult.Success:
                                                    //Go back to Users list

                                                    var usersparam = new NavigationParameters();
                                                    // Tells the previous page to reload its users after
                                                    // a successful invite.
                                                    usersparam.Add("loadUsers", true);

                                                    Logger.LogEvent(
                                                        "Navigating back from SelectSiteViewModel.",
                                                        "OnNavigatedTo", nameof(SelectSiteViewModel));
                                                    // The log names OnNavigatedTo as the source, not
                                                    // this method.
                                                    await NavigationService.GoBackAsync(usersparam);
                                                    break;
                                                case (int) SiteInvitationResult.InternalServerError:
                                                    await ShowSimpleDialogMessage(
                                                        _dialogMessages.AddUser_ErrorOccurred);
                                                    break;
                                                case (int) SiteInvitationResult.UserAlreadyHasAccess:
                                                    await ShowSimpleDialogMessage(
                                                        _dialogMessages.AddUser_YouAlreadyHaveAccess);
                                                    break;
                                                case (int) SiteInvitationResult.InviteAlreadyPending:
                                                    await ShowSimpleDialogMessage(
                                                        _dialogMessages.AddUser_InviteAlreadyPending);
                                                    break;
                                                case (int) SiteInvitationResult.EmailAlreadyAdded:
                                                    await ShowSimpleDialogMessage(
                                                        _dialogMessages.AddUser_UserAlreadyHasAccess);
                                                    break;
                                            }


                                            Logger.LogEvent(
                                                $"Hub invitation returned from API OK.  User: {siteInvitation.EmailAddress}, Site: {site.Id}",
                                                nameof(ExecuteSiteSelectedCommand), nameof(SelectSiteViewModel));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogException(ex, nameof(ExecuteSiteSelectedCommand),
                                            nameof(SelectSiteViewModel));
                                        // Any exception, including a failed API call, shows the
                                        // same generic error as an InternalServerError result.
                                        await ShowSimpleDialogMessage(_dialogMessages.AddUser_ErrorOccurred);
                                    }
                                },
                                ValidateContent = true
                            });
                            emailDialog.Buttons = buttons;

                            var param = new NavigationParameters();
                            param.Add("commonDialogConfig", emailDialog);
                            // The dialog opens as its own page with its config passed in; this
                            // method finishes once that navigation completes, so CanNavigate is
                            // reset before the user presses a dialog button.
                            await NavigationService.NavigateAsync("CommonDialog", param);

                            break;
                        case SelectSiteMode.Schedule:

                            var scheduleParam = new NavigationParameters();
                            scheduleParam.Add("siteId", site.Id);
                            // The new schedule page receives only the chosen site's id.
                            await NavigationService.NavigateAsync("AddSchedule", scheduleParam);

                            break;
                        case SelectSiteMode.SiteOverview:


                            // The overview navigation is queued on the main thread and not
                            // awaited, so the finally block runs first and exceptions inside the
                            // lambda are not caught by the catch below.
                            Device.BeginInvokeOnMainThread(async () =>
                                await GoBackToRootOrOverview(site.Id));

                            break;
                        case SelectSiteMode.ApplyScheduleTo:
                            var copyScheduleToParam = new NavigationParameters();
                            copyScheduleToParam.Add("siteId", site.Id);
                            // ApplyScheduleTo mode opens the zone picker in its CopyScheduleTo
                            // mode, handing over the schedule received in Initialize.
                            copyScheduleToParam.Add("selectZoneMode", SelectZoneMode.CopyScheduleTo);
                            copyScheduleToParam.Add("selectedSchedule", _selectedSchedule);
                            // The "../" prefix makes Prism remove this page from the stack as the
                            // next page is pushed, so going back skips the site picker.
                            await NavigationService.NavigateAsync("../SelectZoneMulti", copyScheduleToParam);

                            break;
                        case SelectSiteMode.CopyScheduleTo:
                            var overwriteScheduleParam = new NavigationParameters();
                            overwriteScheduleParam.Add("siteId", site.Id);
                            overwriteScheduleParam.Add("selectScheduleMode",
                                SelectScheduleMode.CopyScheduleToOtherSchedules);
                            // Relies on _selectedSchedule having been set in Initialize for this
                            // mode; passing the id lets the next page treat that schedule as the
                            // source of the copy.
                            overwriteScheduleParam.Add("currentScheduleId", _selectedSchedule.Id);
                            await NavigationService.NavigateAsync("../SelectScheduleMulti", overwriteScheduleParam);

                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSiteSelectedCommand), nameof(SelectSiteViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }


        /// <summary>
        /// The back press is logged even when CanNavigate blocks the navigation.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent(
                "User has pressed the back button. Navigating back from SelectSiteViewModel.",
                nameof(ExecuteBackCommand), nameof(SelectSiteViewModel));
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Failures from GoBackAsync are logged only, and the flag is still reset in
                    // finally.
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteBackCommand), nameof(SelectSiteViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Returns the API's integer result code, which the caller compares with
        /// SiteInvitationResult values.
        /// </summary>
        private async Task<int> SendInvitation(DirectSiteInvitation siteInvitation)
        {
            // With no internet the API is not called and the InternalServerError code is returned,
            // so the user sees the generic error message.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return (int) SiteInvitationResult.InternalServerError;

            Logger.LogEvent(
                $"Calling API to invite user to site. Email Address: {siteInvitation?.EmailAddress}. Site Id: {siteInvitation?.SiteId}.",
                nameof(SendInvitation), nameof(SelectSiteViewModel));
            var result = await _apiService.InviteUserToSite(siteInvitation);
            // Casting the code to the enum logs its name, or the bare number when no member
            // matches.
            Logger.LogEvent(
                $"Successfully returned from API. Result: {(SiteInvitationResult) result}. Email Address: {siteInvitation?.EmailAddress}. Site Id: {siteInvitation?.SiteId}.",
                nameof(SendInvitation), nameof(SelectSiteViewModel));
            return result;
        }
    }
}

/*
 * Drives a page that lists the users of the account's sites, grouped by site, and lets the holder
 * of a site's Primary role remove users or invite new ones by email. User lists are read from the
 * local Akavache cache under "SiteUsers" and refreshed from the API through GetAndFetchLatest.
 * Each result flows into UpdateDisplay, which labels roles, marks deletable rows, sorts and groups
 * them and sets the empty-state and add-button flags, using the cached "Sites" list to decide
 * which sites are primary. Navigation parameters choose the mode: "site" restricts the page to one
 * site, "removeUser" deletes the user picked earlier through the delete dialog, and "loadUsers"
 * rebuilds the view. CanNavigate is cleared while a navigation or delete runs, and the command
 * handlers ignore presses until it is set again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using QuaraRia.Views;
using MobileControls.Common;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class UsersPageViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Starts false, so the add button stays hidden until OnNavigatedTo or UpdateDisplay
        /// decides from the site roles.
        /// </summary>
        private bool _allowAdd = false;
        /// <summary>
        /// Set to true only in OnNavigatedTo when a "site" parameter arrives, and nothing here sets
        /// it back, so single-site mode lasts for the life of this view model.
        /// </summary>
        private bool _fromEditSite = false;
        private bool _hasNoUsers;
        private bool _hasPrimarySites;
        private bool _isRefreshing;
        /// <summary>
        /// Default empty-state text; it is replaced with the single-site or no-sites variant
        /// depending on the mode.
        /// </summary>
        private string _noUserDetail = LanguageResources.NoUserDetail;
        /// <summary>
        /// Read only in single-site mode, by the flag logic, by the per-site filter in
        /// UpdateDisplay and by the invitation dialog.
        /// </summary>
        private DirectSite _selectedSite;
        /// <summary>
        /// Written by ExecuteDeleteUserCommand before the confirmation dialog opens, then read by
        /// OnNavigatedTo when the dialog returns with "removeUser".
        /// </summary>
        private DirectSiteUser _selectedUser;
        /// <summary>
        /// Each group is keyed by site name and holds that site's users in display order.
        /// </summary>
        private ObservableCollection<Grouping<string, DirectSiteUser>> _siteUsers;

        /// <summary>
        /// The command handlers are async void, so each one catches its own exceptions instead of
        /// letting them escape to the caller.
        /// </summary>
        public UsersPageViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            RefreshUsersCommand = new Command(ExecuteRefreshUsersCommand);
            DeleteUserCommand = new Command(ExecuteDeleteUserCommand);
            NavigateToAddUserCommand = new Command(LaunchAddUserToSitePage);
        }

        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand RefreshUsersCommand { get; set; }
        public ICommand DeleteUserCommand { get; set; }
        public ICommand NavigateToAddUserCommand { get; set; }
        public ObservableCollection<Grouping<string, DirectSiteUser>> SiteUsers
        {
            get => _siteUsers;
            set => SetProperty(ref _siteUsers, value);
        }
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }
        public bool HasNoUsers
        {
            get => _hasNoUsers;
            set => SetProperty(ref _hasNoUsers, value);
        }
        public DirectSiteUser SelectedUser
        {
            get => _selectedUser;
            set => SetProperty(ref _selectedUser, value);
        }
        public bool HasPrimarySites
        {
            get => _hasPrimarySites;
            set => SetProperty(ref _hasPrimarySites, value);
        }
        public DirectSite SelectedSite
        {
            get => _selectedSite;
            set => SetProperty(ref _selectedSite, value);
        }
        public bool FromEditSite
        {
            get => _fromEditSite;
            set => SetProperty(ref _fromEditSite, value);
        }
        public string NoUserDetail
        {
            get => _noUserDetail;
            set => SetProperty(ref _noUserDetail, value);
        }
        public bool AllowAdd
        {
            get => _allowAdd;
            set => SetProperty(ref _allowAdd, value);
        }
        /// <summary>
        /// Throws NoInternetException when there is no Internet access. As the fetch function of
        /// GetAndFetchLatest, that exception reaches the observable's error path and HandleError.
        /// It does not write to the cache itself, and the list is returned as the API gave it.
        /// </summary>
        public async Task<List<DirectSiteUser>> GetSiteUsersFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet) throw new NoInternetException("No internet");

            Logger.LogEvent("Calling API get users for Site", nameof(GetSiteUsersFromServer), nameof(UsersPageViewModel));
            var users = await _apiService.GetAllUsersForSites();

            Logger.LogEvent($"Successfully returned from API. Number of users. {users?.Count}.", nameof(GetSiteUsersFromServer), nameof(UsersPageViewModel));

            return users;
        }
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // The delete runs before the "loadUsers" block, so a single return from the dialog
                // can delete and then reload, and the reload reads the cache DeleteUser has just
                // rewritten.
                if (parameters.ContainsKey("removeUser") && parameters.GetValue<bool>("removeUser"))
                {
                    try
                    {
                        CanNavigate = false;
                        await DeleteUser(SelectedUser);
                    }

                    finally
                    {
                        // Reset in finally so a failed delete does not leave the page spinning or
                        // with navigation blocked.
                        IsRefreshing = false;
                        CanNavigate = true;
                    }
                }

                if (parameters.ContainsKey("loadUsers") && parameters.GetValue<bool>("loadUsers"))
                {
                    // Clears the selection so a later "removeUser" cannot act on a user chosen
                    // during an earlier visit.
                    SelectedUser = null;
                    // Catch swaps in an empty list when the key is missing or the read fails. The
                    // null checks below still cover a null stored in the cache.
                    List<DirectSiteUser> users = await BlobCache.LocalMachine.GetObject<List<DirectSiteUser>>("SiteUsers").Catch(Observable.Return(new List<DirectSiteUser>()));
                    List<DirectSite> sites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>()));
                    // Single-site mode. For example, for a site whose RoleName is "Primary" and
                    // which has no cached users with its Id, HasNoUsers, AllowAdd and
                    // HasPrimarySites all become true, so the page shows the empty state and the
                    // add button.
                    if (parameters.ContainsKey("site"))
                    {
                        FromEditSite = true;
                        SelectedSite = parameters.GetValue<DirectSite>("site");
                        NoUserDetail = LanguageResources.NoUserDetailSingleSite;
                        HasNoUsers = users == null || users.All(x => x.SiteId != SelectedSite.Id);
                        AllowAdd = SelectedSite.RoleName == "Primary";
                        HasPrimarySites = SelectedSite.RoleName == "Primary";
                    }
                    else
                    {
                        // All-sites mode: adding is offered only when at least one cached site has
                        // the Primary role.
                        HasNoUsers = users == null || users.Count < 1;
                        HasPrimarySites = sites != null && sites.Any(h => h.RoleName == "Primary");
                        if (HasPrimarySites)
                        {
                            NoUserDetail = LanguageResources.NoUserDetail;
                            AllowAdd = true;
                        }
                        else
                        {
                            NoUserDetail = LanguageResources.NoUserDetailNoSites;
                            AllowAdd = false;
                        }
                    }
                    // The flags above come from the cache, so the page can render at once. The
                    // forced fetch then replaces them through UpdateDisplay when data arrives.
                    GetUsersForSites(true);
                    users = null;
                    sites = null;
                }

            }
            catch(Exception err)
            {
                Logger.LogException(err, nameof(OnNavigatedTo), nameof(UsersPageViewModel));
            }
        }
        public void ExecuteRefreshUsersCommand(object obj)
        {
            Logger.LogEvent("User has pressed the refresh users button.", nameof(ExecuteRefreshUsersCommand), nameof(UsersPageViewModel));
            try
            {
                IsRefreshing = true;
                // GetUsersForSites only subscribes and returns, so the finally clears IsRefreshing
                // straight away. The subscription clears it again on each result, and fetch errors
                // go to HandleError rather than to this catch.
                GetUsersForSites(true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteRefreshUsersCommand), nameof(UsersPageViewModel));
            }
            finally
            {
                IsRefreshing = false;
            }
        }
        /// <summary>
        /// Bypasses the cache: it fetches directly and renders the result without storing it under
        /// "SiteUsers". Any failure, including no Internet, goes to HandleError.
        /// </summary>
        public async Task GetUsersFromServerAndUpdateDisplay()
        {

            Logger.LogEvent("Executing GetUsersFromServerAndUpdateDisplay.", nameof(GetUsersFromServerAndUpdateDisplay), nameof(UsersPageViewModel));
            try
            {
                var users = await GetSiteUsersFromServer();
                UpdateDisplay(users);
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(GetUsersFromServerAndUpdateDisplay), nameof(UsersPageViewModel));
            }

        }
        public override void OnResume()
        {
            Logger.LogEvent("Executing OnResume.", nameof(OnResume), nameof(UsersPageViewModel));
            base.OnResume();
            try
            {
                // Forces a fetch on every resume, whatever the age of the cached list.
                GetUsersForSites(true);
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(OnResume), nameof(UsersPageViewModel));
            }


        }
        private async void BackToSettingsPage(object obj)
        {
            // The CanNavigate check stops a double tap from going back twice. It is restored in
            // finally even when GoBackAsync throws.
            if (CanNavigate)
            {
                Logger.LogEvent("User has pressed the back to settings page button. Navigating back from UsersPageViewModel.",
                    nameof(BackToSettingsPage), nameof(UsersPageViewModel));
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(BackToSettingsPage), nameof(UsersPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        private void GetUsersForSites(bool force = false)
        {
            Logger.LogEvent("Executing GetUsersForSites.", nameof(GetUsersForSites), nameof(UsersPageViewModel));

            // GetAndFetchLatest emits the cached list if one exists, then calls
            // GetSiteUsersFromServer when the predicate reports stale data, stores the result
            // under "SiteUsers" and emits it as well. The onNext handler can therefore run twice
            // for one call.
            BlobCache.LocalMachine.GetAndFetchLatest(
                    "SiteUsers",
                    GetSiteUsersFromServer,
                     offset =>
                    {
                        // The offset is when the cached entry was written. With force false, an
                        // entry cached 25 hours ago gives an elapsed time over 24 hours and is
                        // refetched, while one cached 3 hours ago is only replayed. With force
                        // true a fetch always happens.
                        var elapsed = DateTimeOffset.Now - offset;
                        var isDataStale = force || elapsed > new TimeSpan(24,0,0);
                        return isDataStale;
                    })
                .Subscribe(
                    siteusers =>
                        {
                            // Cleared on every emission, both the cached and the fresh one.
                            IsRefreshing = false;
                            UpdateDisplay(siteusers);}
                    ,
                    err => HandleError(err,nameof(GetUsersForSites), nameof(UsersPageViewModel).ToString())

                    );
        }
        /// <summary>
        /// Works synchronously and mutates the passed users in place, setting CanDelete and
        /// RoleType before grouping them.
        /// </summary>
        private void UpdateDisplay(List<DirectSiteUser> users)
        {
            try
            {
                Logger.LogEvent($"Executing {nameof(UpdateDisplay)}. Number of users for all sites: {users?.Count}.", nameof(UpdateDisplay), nameof(UsersPageViewModel));

                if (users != null && users.Count > 0)
                {
                    // Wait blocks until the cache read finishes. A missing "Sites" entry yields an
                    // empty list, so sitesPrimary is empty and no row gets CanDelete set.
                    List<DirectSite> sites = BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>())).Wait();
                    if (sites == null) sites = new List<DirectSite>();
                    // Ids of the sites where the current account holds the Primary role. These are
                    // the only sites whose users may be removed.
                    List<Guid> sitesPrimary = sites.Where(x => x.RoleName == "Primary").Select(x => x.Id).ToList();

                    IEnumerable<Grouping<string, DirectSiteUser>> _sortedUsers;
                    foreach (var user in users)
                    {
                        // Pending invitations are labelled as sent invitations whatever their
                        // role, and Secondary users are labelled as users. Both become deletable
                        // only on a primary site. Every other row is labelled Owner, and its
                        // CanDelete is left as it was.
                        if (user.IsPendingInvitation)
                        {
                            if (sitesPrimary.Contains(user.SiteId))
                            {
                                user.CanDelete = true;
                            }
                            user.RoleType = LanguageResources.InvitationSent;
                        }
                        else if (user.RoleName == "Secondary")
                        {
                            if (sitesPrimary.Contains(user.SiteId))
                            {
                                user.CanDelete = true;
                            }
                            user.RoleType = LanguageResources.User;
                        }
                        else
                        {
                            user.RoleType = LanguageResources.Owner;
                        }

                    }
                    // LINQ OrderBy is a stable sort, so the second OrderBy sorts by RoleName while
                    // keeping LastName order within equal roles. GroupBy keeps the order in which
                    // groups first appear. The key includes SiteId, so two sites with the same
                    // name stay separate even though only the name is shown.
                    _sortedUsers = users
                        .OrderBy(user => user.LastName)
                        .OrderBy(user => user.RoleName)
                        .GroupBy(user => new { user.SiteId, user.SiteName })
                        .Select(userGroup => new Grouping<string, DirectSiteUser>(userGroup.Key.SiteName, userGroup));
                    // Single-site mode rebuilds the groups from just the selected site's users,
                    // which normally gives one group.
                    if (FromEditSite)
                    {
                        List<DirectSiteUser> siteUsers = users.Where(h => h.SiteId == SelectedSite.Id).ToList();
                        _sortedUsers = siteUsers
                        .OrderBy(user => user.LastName)
                        .OrderBy(user => user.RoleName)
                        .GroupBy(user => new { user.SiteId, user.SiteName })
                        .Select(userGroup => new Grouping<string, DirectSiteUser>(userGroup.Key.SiteName, userGroup));
                    }
                    SiteUsers = new ObservableCollection<Grouping<string, DirectSiteUser>>(_sortedUsers);
                }
                else
                {
                    // A null or empty list still replaces SiteUsers with an empty collection, so
                    // the page never keeps stale rows.
                    SiteUsers = new ObservableCollection<Grouping<string, DirectSiteUser>>();
                }
                try
                {
                    // Flags are recomputed from the list just shown. In all-sites mode
                    // HasPrimarySites is not recomputed here and keeps the value OnNavigatedTo
                    // took from the cached sites.
                    if (FromEditSite)
                    {
                        NoUserDetail = LanguageResources.NoUserDetailSingleSite;
                        // For example, with 5 users of which none has SelectedSite.Id, HasNoUsers
                        // is true even though other sites have users.
                        HasNoUsers = users == null || users.All(x => x.SiteId != SelectedSite.Id);
                        AllowAdd = SelectedSite.RoleName == "Primary";
                        HasPrimarySites = SelectedSite.RoleName == "Primary";

                        Logger.LogEvent($"Successfully updated display. Number of users in site: {SiteUsers?.Count}.  Site Id: {SelectedSite?.Id}", nameof(UpdateDisplay), nameof(UsersPageViewModel));
                    }
                    else
                    {
                        HasNoUsers = users == null || users.Count < 1;
                        if (HasPrimarySites)
                        {
                            NoUserDetail = LanguageResources.NoUserDetail;
                            AllowAdd = true;
                        }
                        else
                        {
                            NoUserDetail = LanguageResources.NoUserDetailNoSites;
                            AllowAdd = false;
                        }
                        Logger.LogEvent($"Successfully updated display. Number of users: {SiteUsers?.Count}.", nameof(UpdateDisplay), nameof(UsersPageViewModel));
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(GetUsersForSites), nameof(UsersPageViewModel));
                }

                Console.WriteLine(users);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(UpdateDisplay), nameof(UsersPageViewModel));
            }

        }
        /// <summary>
        /// obj is the row the command was bound to. If it is not a DirectSiteUser, SelectedUser
        /// becomes null. Nothing is deleted here: the dialog page gets the user, and the delete
        /// happens in OnNavigatedTo when it returns "removeUser" as true.
        /// </summary>
        private async void ExecuteDeleteUserCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {

                    SelectedUser = obj as DirectSiteUser;

                    Logger.LogEvent($"User has pressed the delete user button. User Id: {SelectedUser?.UserId}.", nameof(ExecuteDeleteUserCommand), nameof(UsersPageViewModel));
                    var param = new NavigationParameters();
                    param.Add("siteUser", SelectedUser);
                    await NavigationService.NavigateAsync(nameof(DialogDeleteUser), param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteDeleteUserCommand), nameof(UsersPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        private async Task DeleteUser(DirectSiteUser user)
        {
            // Offline, the method returns without calling the API or showing a message, so the
            // cache and the display stay as they were.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return;
            }

            try
            {
                // The Acr.UserDialogs loading overlay is disposed when the using block ends, which
                // also happens when an exception leaves it.
                using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                {
                    Logger.LogEvent($"Calling API to delete user from Site. User Id: {user?.UserId}. Site Id: {user?.SiteId}.", nameof(DeleteUser), nameof(UsersPageViewModel));
                    var userDeleted = await _apiService.RemoveUserFromSite(user);

                    // When the API returns false, the cache and the display are left unchanged and
                    // only a log entry is written.
                    if (userDeleted)
                    {
                        Logger.LogEvent($"Successfully returned from API. User deleted: {user?.UserId}. Site Id: {user?.SiteId}. Updating cache.", nameof(DeleteUser), nameof(UsersPageViewModel));

                        var users = await BlobCache.LocalMachine.GetObject<List<DirectSiteUser>>("SiteUsers").Catch(Observable.Return(new List<DirectSiteUser>()));

                        // Counts the cached entries for the deleted user's site to choose how the
                        // cache is trimmed.
                        var count = users.Count(x => x.SiteId == user.SiteId);
                        // With two or fewer entries for the site, every entry of that site is
                        // dropped, so its group disappears. For example, an owner plus one user
                        // gives count 2, and both rows go. With three or more entries, only the
                        // matching entry is removed.
                        if (count <= 2)
                        {
                            users = users.Where(x => x.SiteId != user.SiteId).ToList();
                        }
                        else
                        {

                            DirectSiteUser userToRemove;
                            // Entries with no UserId are matched by email within the same site.
                            // Otherwise the match uses UserId and SiteId.
                            if (string.IsNullOrEmpty(user.UserId))
                            {
                                userToRemove = users.FirstOrDefault(x => x.Email == user.Email && x.SiteId == user.SiteId);
                                users = users.Where(x => x.Email != user.Email).ToList();
                            }
                            else
                            {
                                userToRemove = users.FirstOrDefault(x => x.UserId == user.UserId && x.SiteId == user.SiteId);
                            }

                            if (userToRemove != null)
                            {
                                users.Remove(userToRemove);
                            }
                        }

                        // Rewriting the key also resets its timestamp, so a later non-forced
                        // GetAndFetchLatest within 24 hours replays this trimmed list instead of
                        // refetching.
                        await BlobCache.LocalMachine.InsertObject("SiteUsers", users);

                        Logger.LogEvent($"Local storage updated successfully. User Id: {user?.UserId}. Site Id: {user?.SiteId}.", nameof(DeleteUser), nameof(UsersPageViewModel));

                        UpdateDisplay(users);
                    }
                    else
                    {
                        Logger.LogEvent($"Site user could not be deleted - API returned false. User Id: {user?.UserId}. Site Id: {user?.SiteId}.", nameof(DeleteUser), nameof(UsersPageViewModel));
                    }
                }
            }
            catch (Exception ex)
            {
                // Passes the delete-specific message, so a failure during the API call or the
                // cache update is reported to the user as a delete error.
                HandleError(ex, nameof(DeleteUser),nameof(UsersPageViewModel),_dialogMessages.DeleteUser_Error);
            }
        }
        private async void LaunchAddUserToSitePage(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // In single-site mode the invite dialog opens directly for SelectedSite.
                    // Otherwise the user first picks a site on the SelectSite page, opened in User
                    // mode.
                    if (FromEditSite)
                    {
                        Logger.LogEvent($"User has pressed the add user button.  Site Id: {SelectedSite?.Id}", nameof(LaunchAddUserToSitePage), nameof(UsersPageViewModel));

                        // The invitation object is shared by both button actions. Its email is
                        // filled from the trimmed entry text only when a button is pressed.
                        var siteInvitation = new DirectSiteInvitation();
                        siteInvitation.SiteId = SelectedSite.Id;

                        var emailEntry = CommonDialogContentTypes.GetEntry();
                        emailEntry.Placeholder = LanguageResources.EmailAddress;
                        emailEntry.EntryLabel = LanguageResources.InviteUserPlaceholder;
                        emailEntry.IsEmail = true;

                        var emailDialog = new CommonDialogConfig(emailEntry, nameof(LaunchAddUserToSitePage));
                        emailDialog.TitleText = LanguageResources.InviteUser;

                        var buttons = new List<DialogButton>();
                        buttons.Add(new DialogButton
                        {
                            ButtonText = LanguageResources.Cancel,
                            ButtonAction = () =>
                            {
                                // Cancel copies the email only so it can be logged; nothing is
                                // sent to the API.
                                siteInvitation.EmailAddress = emailEntry.EntryText?.Trim();
                                Logger.LogEvent($"User has pressed the Cancel button. User: {siteInvitation.EmailAddress}, Site: {SelectedSite.Id}", nameof(LaunchAddUserToSitePage), nameof(UsersPageViewModel));
                                return Task.CompletedTask;
                            }
                        });
                        buttons.Add(new DialogButton
                        {
                            ButtonText = LanguageResources.SendInvite,
                            Style = (Style)Application.Current.Resources["popupButtonLabelPurpleNoHeight"],
                            ButtonAction = async () =>
                            {
                                DependencyService.Get<Common.DependancyService.IKeyboardHelper>().HideKeyboard();
                                try
                                {
                                    Logger.LogEvent($"User has pressed the OK button.  User: {siteInvitation.EmailAddress}, Site: {SelectedSite.Id}", nameof(LaunchAddUserToSitePage), nameof(UsersPageViewModel));

                                    siteInvitation.EmailAddress = emailEntry.EntryText?.Trim();
                                    using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                                    {
                                        // The overlay stays up for the whole call and the dialog
                                        // that follows, and is disposed when the using block ends.
                                        var siteInvitationResult = await SendInvitation(siteInvitation);

                                        // A result of 1 triggers a forced refresh so the new
                                        // invitation shows up. Results 0, 2, 3 and 4 each show
                                        // their own message, and any other value shows nothing.
                                        switch (siteInvitationResult)
                                        {
                                            case 1:
                                                GetUsersForSites(true);
                                                break;
                                            case 0:
                                                await ShowSimpleDialogMessage(_dialogMessages.AddUser_ErrorOccurred, true);
                                                break;
                                            case 4:
                                                await ShowSimpleDialogMessage(_dialogMessages.AddUser_YouAlreadyHaveAccess, true);
                                                break;
                                            case 2:
                                                await ShowSimpleDialogMessage(_dialogMessages.AddUser_InviteAlreadyPending, true);
                                                break;
                                            case 3:
                                                await ShowSimpleDialogMessage(_dialogMessages.AddUser_UserAlreadyHasAccess, true);
                                                break;
                                        }
                                        Logger.LogEvent($"Hub invitation returned from API OK.  User: {siteInvitation.EmailAddress}, Site: {SelectedSite.Id}", nameof(LaunchAddUserToSitePage), nameof(UsersPageViewModel));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogException(ex, nameof(LaunchAddUserToSitePage), nameof(UsersPageViewModel));
                                    // Any exception from the send, including one from the refresh
                                    // or a message dialog, is reported with the generic add-user
                                    // error.
                                    await ShowSimpleDialogMessage(_dialogMessages.AddUser_ErrorOccurred, true);
                                }
                            },
                            ValidateContent = true
                        });

                        emailDialog.Buttons = buttons;

                        var param = new NavigationParameters();
                        param.Add("commonDialogConfig", emailDialog);

                        // The dialog page receives the whole config, with its entry, title and
                        // buttons, and runs the chosen button's action.
                        await NavigationService.NavigateAsync(nameof(CommonDialog), param);
                    }
                    else
                    {
                        Logger.LogEvent($"User has pressed the add user button.  Loading sites page for user to select site to add user to.", nameof(LaunchAddUserToSitePage), nameof(UsersPageViewModel));
                        var param = new NavigationParameters();
                        param.Add("selectSiteMode",SelectSiteMode.User);
                        await NavigationService.NavigateAsync(nameof(SelectSite),param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(LaunchAddUserToSitePage), nameof(UsersPageViewModel));
                }
                finally
                {
                    // Restored in finally, so a failure to open either page does not leave the add
                    // button permanently disabled.
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Returns 0 when offline, the same value the caller treats as a generic error. The API
        /// result is cast to SiteInvitationResult only to produce readable log text.
        /// </summary>
        private async Task<int> SendInvitation(DirectSiteInvitation siteInvitation)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return 0;
            }

            Logger.LogEvent($"Calling API to invite user to site. Email Address: {siteInvitation?.EmailAddress}. Site Id: {siteInvitation?.SiteId}.", nameof(SendInvitation), nameof(UsersPageViewModel));

            var result = await _apiService.InviteUserToSite(siteInvitation);

            Logger.LogEvent($"Successfully returned from API. Result: {(SiteInvitationResult)result}. Email Address: {siteInvitation?.EmailAddress}. Site Id: {siteInvitation?.SiteId}.", nameof(SendInvitation), nameof(UsersPageViewModel));

            return result;
        }
    }
}

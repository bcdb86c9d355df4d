/*
 * Lists the users of one site to whom ownership can be handed, and carries out the handover.
 * Initialize reads the site from the navigation parameters, sets the subtitle and starts a
 * background refresh. The refresh fetches users from the API, caches the full list under
 * "SiteUsers" in Akavache's LocalMachine store, filters it to this site and publishes it to
 * SiteUsers on the main thread. UserSelectedCommand stores the chosen user in SelectedUser and
 * opens a confirmation dialog; a later navigation carrying "transferOwnership" runs
 * TransferOwnership, which calls the API and rewrites cached "Sites" and "SiteUsers" roles.
 * SelectedSite and SelectedUser are shared state that these later steps read.
 */
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Common.Utils;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common.Constants;
using MobileControls.Common.Utils;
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
    public class TransferOwnershipPageViewModel : BaseViewModel
    {
        readonly IAPIService _apiService;
        /// <summary>
        /// Supplies the error text shown when a transfer fails.
        /// </summary>
        readonly DialogMessages _dialogMessages;

        bool _hasNoUsers;
        bool _isRefreshing;
        /// <summary>
        /// Set only in Initialize, and stays null until a "site" parameter arrives; the filter and
        /// TransferOwnership both read its Id.
        /// </summary>
        DirectSite _selectedSite;
        /// <summary>
        /// Assigned by ExecuteUserSelectedCommand and cleared in Initialize; TransferOwnership
        /// takes the target SiteId, UserId, Email and FullName from it.
        /// </summary>
        DirectSiteUser _selectedUser;
        bool _showSubtitle;
        ObservableCollection<DirectSiteUser> _siteUsers;
        string _subtitle;

        public TransferOwnershipPageViewModel(INavigationService navigationService,
            IAPIService apiService,
            DialogMessages dialogMessages) : base(navigationService)
        {
            _apiService = apiService;
            _dialogMessages = dialogMessages;

            // Each command wraps an instance method, so the bound view reaches this class's state
            // only through these handlers.
            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            RefreshUsersCommand = new Command(ExecuteRefreshUsersCommand);
            UserSelectedCommand = new Command(ExecuteUserSelectedCommand);
        }

        #region Commands

        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand RefreshUsersCommand { get; set; }
        public ICommand UserSelectedCommand { get; set; }

        #endregion

        #region Bound Properties

        /// <summary>
        /// Always replaced with a new collection rather than edited in place, so SetProperty raises
        /// a change notification on every refresh.
        /// </summary>
        public ObservableCollection<DirectSiteUser> SiteUsers
        {
            get
            {
                return _siteUsers;
            }
            set
            {
                SetProperty(ref _siteUsers, value);
            }
        }

        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                SetProperty(ref _isRefreshing, value);
            }
        }

        /// <summary>
        /// True when the filtered list is null or empty; RefreshUsersFromServer also copies its
        /// negation into ShowSubtitle.
        /// </summary>
        public bool HasNoUsers
        {
            get
            {
                return _hasNoUsers;
            }
            set
            {
                SetProperty(ref _hasNoUsers, value);
            }
        }

        public bool ShowSubtitle
        {
            get
            {
                return _showSubtitle;
            }
            set
            {
                SetProperty(ref _showSubtitle, value);
            }
        }

        public DirectSiteUser SelectedUser
        {
            get
            {
                return _selectedUser;
            }
            set
            {
                SetProperty(ref _selectedUser, value);
            }
        }

        public DirectSite SelectedSite
        {
            get
            {
                return _selectedSite;
            }
            set
            {
                SetProperty(ref _selectedSite, value);
            }
        }

        public string Subtitle
        {
            get
            {
                return _subtitle;
            }

            set
            {
                SetProperty(ref _subtitle, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A public awaitable entry that runs the same refresh as the commands, sending any
        /// exception to HandleError instead of letting it escape.
        /// </summary>
        public async Task GetUsersFromServerAndUpdateDisplay()
        {
            Logger.LogEvent($"Executing {nameof(GetUsersFromServerAndUpdateDisplay)}. Site Id: {SelectedSite?.Id}.", nameof(GetUsersFromServerAndUpdateDisplay), nameof(TransferOwnershipPageViewModel));

            try
            {
                await RefreshUsersFromServer();
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(GetUsersFromServerAndUpdateDisplay), nameof(TransferOwnershipPageViewModel));
            }
        }

        /// <summary>
        /// Does nothing but reset the refresh flags when Connectivity reports no internet access,
        /// so offline the list keeps its previous contents.
        /// </summary>
        private async Task RefreshUsersFromServer()
        {
            Logger.LogEvent($"Executing {nameof(RefreshUsersFromServer)}. Site Id: {SelectedSite?.Id}.", nameof(RefreshUsersFromServer), nameof(TransferOwnershipPageViewModel));

            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    Logger.LogEvent($"Calling API to refresh users from server. Site Id: {SelectedSite?.Id}.", nameof(RefreshUsersFromServer), nameof(TransferOwnershipPageViewModel));
                    // The response covers users of every site; narrowing to SelectedSite happens
                    // after caching.
                    var siteusers = await _apiService.GetAllUsersForSites();

                    Logger.LogEvent($"Successfully returned from API and updating local storage. Site Id: {SelectedSite?.Id}.", nameof(RefreshUsersFromServer), nameof(TransferOwnershipPageViewModel));

                    // The unfiltered list is cached so TransferOwnership can later read it, change
                    // roles and write it back whole.
                    await BlobCache.LocalMachine.InsertObject("SiteUsers", siteusers);
                    Logger.LogEvent($"Local storage updated successfully. Site Id: {SelectedSite?.Id}.", nameof(RefreshUsersFromServer), nameof(TransferOwnershipPageViewModel));

                    // The filter and the bound-property updates are posted to the main thread
                    // because they change what the view shows.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsRefreshing = false;

                        if (siteusers != null)
                        {
                            // Show only users that ownership can be transferred to, i.e. registered users of this site other than the primary user
                            siteusers = siteusers
                                .Where(x => x.SiteId == SelectedSite.Id
                                    && !x.IsPendingInvitation
                                    && x.RoleName != "Primary")
                                .ToList();
                        }

                        UpdateListItems(siteusers);

                        // Example: a site with a primary user, one pending invitation and one
                        // secondary user yields a one-item list and HasNoUsers false. A null
                        // response yields an empty collection and HasNoUsers true.
                        HasNoUsers = siteusers == null || siteusers.Count < 1;
                    });
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(RefreshUsersFromServer), nameof(TransferOwnershipPageViewModel));
            }
            finally
            {
                // Runs after success, failure and the offline case alike, so the spinner is always
                // cleared.
                ShowSubtitle = !HasNoUsers;
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Fire-and-forget: StartNew returns as soon as the async lambda is scheduled and nothing
        /// awaits it, so callers continue at once and errors are handled inside.
        /// </summary>
        private void GetUsersForSites()
        {
            Logger.LogEvent($"Executing {nameof(GetUsersForSites)}. Site Id: {SelectedSite?.Id}.", nameof(GetUsersForSites), nameof(TransferOwnershipPageViewModel));

            Task.Factory.StartNew(async () =>
            {
                try
                {
                    await RefreshUsersFromServer();
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(GetUsersForSites), nameof(TransferOwnershipPageViewModel));
                }
                finally
                {
                    // IsRefreshing is cleared on the main thread even when the refresh threw, so
                    // the pull-to-refresh indicator cannot stay on.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        IsRefreshing = false;
                    });
                }
            });
        }

        /// <summary>
        /// Posts its work to the main thread itself, so it may be called from any thread;
        /// exceptions are logged rather than rethrown.
        /// </summary>
        private void UpdateListItems(List<DirectSiteUser> users)
        {
            Logger.LogEvent($"Executing {nameof(UpdateListItems)}. Site Id: {SelectedSite?.Id}.", nameof(UpdateListItems), nameof(TransferOwnershipPageViewModel));

            Device.BeginInvokeOnMainThread(() => {
                try
                {
                    if (users != null && users.Count > 0)
                    {
                        foreach (var user in users)
                        {
                            // Every listed user gets the same localized label, since the primary
                            // user has already been filtered out.
                            user.RoleType = LanguageResources.User;
                        }

                        SiteUsers = new ObservableCollection<DirectSiteUser>(users);
                    }
                    else
                    {
                        // A null or empty input still yields an empty collection rather than null,
                        // so the bound list always has a source.
                        SiteUsers = new ObservableCollection<DirectSiteUser>();
                    }

                    Logger.LogEvent($"Successfully got list of site users. Site Id: {SelectedSite?.Id}. Number of Users: {SiteUsers?.Count}.", nameof(UpdateListItems), nameof(TransferOwnershipPageViewModel));

                    Console.WriteLine(users);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(UpdateListItems), nameof(TransferOwnershipPageViewModel));
                }
            });
        }

        /// <summary>
        /// Only acts when a "site" parameter is present; without it the page keeps no site and no
        /// refresh starts.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("site"))
                {
                    SelectedSite = parameters.GetValue<DirectSite>("site");
                    Subtitle = string.Format(LanguageResources.TransferOwnershipSubtitle, SelectedSite.Name);
                    // Clears any user chosen on an earlier visit so a stale target cannot be
                    // transferred to.
                    SelectedUser = null;

                    // Start refreshing when index page loads.
                    IsRefreshing = true;

                    // Get a list of users that are loaded into the list view only on this page is loaded.
                    GetUsersForSites();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), nameof(TransferOwnershipPageViewModel));
            }
        }

        /// <summary>
        /// Only the presence of the "transferOwnership" key matters; its value is never read. Being
        /// async void, exceptions are caught here because none would reach the caller.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (parameters.ContainsKey("transferOwnership"))
                {
                    await TransferOwnership();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), nameof(TransferOwnershipPageViewModel));
            }
        }

        /// <summary>
        /// Follows the same path as Initialize: set the spinner first, then start the background
        /// refresh.
        /// </summary>
        public void ExecuteRefreshUsersCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the refresh users button. Site Id: {SelectedSite?.Id}.", nameof(ExecuteRefreshUsersCommand), nameof(TransferOwnershipPageViewModel));

            try
            {
                // Start refreshing.
                IsRefreshing = true;

                GetUsersForSites();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteRefreshUsersCommand), nameof(TransferOwnershipPageViewModel));
            }
        }

        /// <summary>
        /// CanNavigate is cleared before the await and restored in finally, so further taps while
        /// the dialog is opening are ignored.
        /// </summary>
        public async void ExecuteUserSelectedCommand(object obj)
        {
            Logger.LogEvent($"User has selected a site user to transfer ownership to. Site Id: {SelectedSite?.Id}. User Id: {SelectedUser?.UserId}.", nameof(ExecuteUserSelectedCommand), nameof(TransferOwnershipPageViewModel));

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // If the command parameter is not a DirectSiteUser, SelectedUser becomes null
                    // and the dialog receives null under "siteUser".
                    SelectedUser = obj as DirectSiteUser;

                    var param = new NavigationParameters { { "siteUser", SelectedUser } };

                    await NavigationService.NavigateAsync("DialogTransferOwnership", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteUserSelectedCommand), nameof(TransferOwnershipPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Uses the same CanNavigate guard as ExecuteUserSelectedCommand so a double tap cannot pop
        /// two pages.
        /// </summary>
        async void BackToSettingsPage(object obj)
        {
            Logger.LogEvent($"User has pressed the back to settings page button. Site Id: {SelectedSite?.Id}.", nameof(BackToSettingsPage), nameof(TransferOwnershipPageViewModel));


            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(BackToSettingsPage), nameof(TransferOwnershipPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Needs SelectedUser from the user-selection step and SelectedSite from Initialize; every
        /// failure, including the status codes turned into exceptions, ends in HandleError with the
        /// transfer-specific message.
        /// </summary>
        async Task TransferOwnership()
        {
            Logger.LogEvent($"Executing {nameof(TransferOwnership)}. Site Id: {SelectedUser?.SiteId}. User Id: {SelectedUser?.UserId}.", nameof(TransferOwnership), nameof(TransferOwnershipPageViewModel));

            try
            {
                // The loading dialog is disposed when the using block exits, whether by success or
                // by a thrown exception.
                using (var progress = _dialogs.Loading(LanguageResources.Saving))
                {
                    // new Guid throws a FormatException if UserId is not a GUID string, which the
                    // catch below reports like any other failure.
                    var newRequest = new TransferOwnershipRequest
                    {
                        SiteId = SelectedUser.SiteId,
                        ToUserId = new Guid(SelectedUser.UserId),
                    };
                    Logger.LogEvent($"Calling API to transfer ownership of site. Site Id: {SelectedUser?.SiteId}. User Id: {SelectedUser?.UserId}.", nameof(TransferOwnership), nameof(TransferOwnershipPageViewModel));

                    // The integer result is matched against SiteTransferStatus values cast to int.
                    int result = await _apiService.TransferOwnership(newRequest);
                    switch (result)
                    {
                        case (int)SiteTransferStatus.Success:
                            Logger.LogEvent($"Successfully returned from API  Ownership transferred. Site Id: {SelectedUser?.SiteId}. New Primary User Id: {SelectedUser?.UserId}.", nameof(TransferOwnership), nameof(TransferOwnershipPageViewModel));

                            // Update local sites
                            var sites = await BlobCache.LocalMachine.GetObject<List<DirectSite>>("Sites").Catch(Observable.Return(new List<DirectSite>()));
                            var site = sites.FirstOrDefault(h => h.Id == SelectedSite.Id);
                            // The signed-in user's role on this site becomes Secondary and the new
                            // primary's email is recorded, so local state matches the server
                            // without a refetch.
                            site.RoleName = "Secondary";
                            site.PrimaryUserEmail = SelectedUser.Email;
                            await BlobCache.LocalMachine.InsertObject("Sites", sites);

                            // Update local users
                            var siteusers = await BlobCache.LocalMachine.GetObject<List<DirectSiteUser>>("SiteUsers").Catch(Observable.Return(new List<DirectSiteUser>()));

                            // siteUsers holds the same objects as siteusers, so role changes made
                            // through it are saved when the full list is written back.
                            var siteUsers = siteusers
                                    .Where(x => x.SiteId == SelectedSite.Id
                                        && !x.IsPendingInvitation)
                                    .ToList();

                            var currentPrimary = siteUsers.FirstOrDefault(x => x.RoleName == "Primary");

                            // Guid.ToString gives the lowercase hyphenated form, so a cached
                            // UserId matches only if it is stored in that same form.
                            var newPrimary = siteUsers.FirstOrDefault(x => x.UserId == newRequest.ToUserId.ToString());

                            // Either lookup may find nothing in the cache; each role change is
                            // skipped on its own in that case.
                            if (currentPrimary != null)
                            {
                                currentPrimary.RoleName = "Secondary";
                            }

                            if (newPrimary != null)
                            {
                                newPrimary.RoleName = "Primary";
                            }

                            // The whole list, including other sites' users, is written back so no
                            // cached entries are lost.
                            await BlobCache.LocalMachine.InsertObject("SiteUsers", siteusers);

                            Logger.LogEvent($"Local storage updated successfully.", nameof(TransferOwnership), nameof(TransferOwnershipPageViewModel));


                            var navParam = new NavigationParameters
                            {
                                { "userName", SelectedUser.FullName },
                                { "SelectedSite", site }
                            };
                            // The relative "../" path removes this page as it opens the success
                            // page, so going back from there skips the user list.
                            await NavigationService.NavigateAsync("../TransferOwnershipSuccess", navParam);
                            break;

                        // Failure codes are raised as exceptions so they share the catch block's
                        // logging and error dialog.
                        case (int)SiteTransferStatus.NotCurrentPrimary:
                            Logger.LogEvent($"Transfer ownership failed - current user is not primary user. Site Id: {SelectedUser?.SiteId}.", nameof(TransferOwnership), nameof(TransferOwnershipPageViewModel));

                            throw new Exception($"User requesting transfer ownership is not primary user. Site Id: {SelectedUser?.SiteId}.");

                        case (int)SiteTransferStatus.UserDoesNotExist:
                            Logger.LogEvent($"Transfer ownership failed - user to transfer to does not exist. Site Id: {SelectedUser?.SiteId}. To User Id: {SelectedUser?.UserId}.", nameof(TransferOwnership), nameof(TransferOwnershipPageViewModel));

                            throw new Exception($"User does not exist. Site Id: {SelectedUser?.SiteId}. User Id: {SelectedUser?.UserId}.");

                        // Any code outside the known statuses is treated as a failure and reported
                        // with its value.
                        default:
                            Logger.LogEvent($"Transfer ownership failed - unknown result code: {result}. Site Id: {SelectedUser?.SiteId}. To User Id: {SelectedUser?.UserId}.", nameof(TransferOwnership), nameof(TransferOwnershipPageViewModel));

                            throw new Exception($"Transfer ownership request failed.  Unknown code returned from API. Code:{result}. Site Id: {SelectedUser?.SiteId}. To User Id: {SelectedUser?.UserId}.");
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(TransferOwnership), nameof(TransferOwnershipPageViewModel), _dialogMessages.ErrorOccurredTransferringOwnership);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        #endregion
    }
}

/*
 * Drives the notifications list page: it shows notifications newest first, marks them read,
 * deletes them singly or in bulk, and answers site invitations. Notifications are read through the
 * Akavache `BlobCache.LocalMachine` entry "Notifications", so cached items show at once, and the
 * fetch is done by `GetNotificationsFromServer`, whose result `GetAndFetchLatest` also writes back
 * to the cache. Single-item actions (open, mark read, delete, respond to invite) all work on the
 * shared `SelectedNotification`, so it must be set before they run, including when a popup result
 * comes back through `OnNavigatedTo`. Delete mode instead works on each item's `IsSelected` flag,
 * and `Title` plus the app badge are recomputed from the unread count after every list change.
 * While the page is shown it listens for "NotificationRecieved" messages, and
 * `_refreshAfterCurrentAction` holds back a refresh that arrives during delete mode or another
 * action until that action ends.
 */
using Akavache;
using Acr.UserDialogs;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using QuaraRia.Common.Utils;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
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
    public class NotificationsPageViewModel : BaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// Server access used for fetching, marking read, deleting (one or many) and answering site
        /// invitations.
        /// </summary>
        private readonly IAPIService _apiService;

        /// <summary>
        /// Supplies the message configurations passed to `ShowSimpleDialogMessage` and
        /// `HandleError` for invite and delete failures.
        /// </summary>
        private readonly DialogMessages _dialogMessages;

        private bool _hasNoNotifications;
        /// <summary>
        /// True while the list is in multi-select delete mode; while set, incoming message
        /// refreshes are held back and taps toggle `IsSelected` instead of opening.
        /// </summary>
        private bool _inDeleteMode = false;
        private bool _isRefreshing;
        /// <summary>
        /// Guards `SubscribeToMessages` so repeated navigations to the page register the
        /// MessagingCenter callback once; cleared by `UnsubscribeFromMessages`.
        /// </summary>
        private bool _isSubscribedToMessages = false;
        /// <summary>
        /// Starts with the same "0 " text that every list rebuild resets it to.
        /// </summary>
        private string _notificationsSelected = "0 " + LanguageResources.SelectedNotifications;
        private ObservableCollection<Notification> _notifications;
        /// <summary>
        /// Set by `RefreshNotifications` when a message arrives during delete mode or while
        /// `CanNavigate` is false; acted on in `OnNavigatedTo` and at the end of
        /// `DeleteAllSelected`, and cleared each time the list is rebuilt.
        /// </summary>
        private bool _refreshAfterCurrentAction = false;
        /// <summary>
        /// Target of the single-item actions; `MarkNotificationRead`, `OpenNotification`,
        /// `DeleteNotification`, `RespondToInvite` and the single-delete confirmation all read it
        /// rather than taking a parameter.
        /// </summary>
        private Notification _selectedNotification;
        private string _selectAllText = LanguageResources.SelectAll;
        private string _title = LanguageResources.Notifications;
        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Stores the injected services and binds each command to its handler.
        /// </summary>
        public NotificationsPageViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            _apiService = apiService;

            //Commands
            BackCommand = new Command(ExecuteBackCommand);
            // These commands have no can-execute predicate; the handlers that need it guard
            // against double taps themselves through `CanNavigate`.
            EnterDeleteModeCommand = new Command(ExecuteEnterDeleteModeCommand);
            NotificationSelectedCommand = new Command(ExecuteNotificationSelectedCommand);
            RefreshNotificationsCommand = new Command(ExecuteRefreshNotificationsCommand);
            NotificationOptionsCommand = new Command(ExecuteNotificationOptionsCommand);
            DeleteAllSelectedCommand = new Command(ExecuteDeleteAllSelectedCommand);
            SelectAllCommand = new Command(ExecuteSelectAllCommand);
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets or sets the back command.
        /// </summary>
        /// <value>The back command.</value>
        public ICommand BackCommand { get; set; }

        /// <summary>
        /// Gets or sets the delete command.
        /// </summary>
        /// <value>The delete command.</value>
        public ICommand EnterDeleteModeCommand { get; set; }

        /// <summary>
        /// Gets or sets the notification selected command.
        /// </summary>
        /// <value>The notification selected command.</value>
        public ICommand NotificationSelectedCommand { get; set; }

        /// <summary>
        /// Gets or sets the refresh notifications command.
        /// </summary>
        /// <value>The refresh notifications command.</value>
        public ICommand RefreshNotificationsCommand { get; set; }

        /// <summary>
        /// Gets or sets the notification options command.
        /// </summary>
        /// <value>The notification options command.</value>
        public ICommand NotificationOptionsCommand { get; set; }

        /// <summary>
        /// Gets or sets the Delete all items.
        /// </summary>
        /// <value>The Delete all selected command.</value>
        public ICommand DeleteAllSelectedCommand { get; set; }

        /// <summary>
        /// Gets or sets the Select all items command.
        /// </summary>
        /// <value>The Select all command.</value>
        public ICommand SelectAllCommand { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [in delete mode].
        /// </summary>
        /// <value><c>true</c> if [in delete mode]; otherwise, <c>false</c>.</value>
        public bool InDeleteMode
        {
            get => _inDeleteMode;
            set => SetProperty(ref _inDeleteMode, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is refreshing.
        /// </summary>
        /// <value><c>true</c> if this instance is refreshing; otherwise, <c>false</c>.</value>
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has no notifications.
        /// </summary>
        /// <value><c>true</c> if this instance has no notifications; otherwise, <c>false</c>.</value>
        public bool HasNoNotifications
        {
            get => _hasNoNotifications;
            set => SetProperty(ref _hasNoNotifications, value);
        }

        /// <summary>
        /// Gets or sets the notifications.
        /// </summary>
        /// <value>The notifications.</value>
        public ObservableCollection<Notification> Notifications
        {
            get => _notifications;
            // Most changes replace the whole collection, so the view rebinds; `DeleteNotification`
            // and `DeleteAllSelected` also remove items from the current instance in place.
            set => SetProperty(ref _notifications, value);
        }

        /// <summary>
        /// Gets or sets the selected notification.
        /// </summary>
        /// <value>The selected notification.</value>
        public Notification SelectedNotification
        {
            get => _selectedNotification;
            set => SetProperty(ref _selectedNotification, value);
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Gets or sets the notifications selected.
        /// </summary>
        /// <value>The notifications selected.</value>
        public string NotificationsSelected
        {
            get => _notificationsSelected;
            // Always built as the count followed by the localized suffix, e.g. three ticked items
            // gives "3 " plus `SelectedNotifications`.
            set => SetProperty(ref _notificationsSelected, value);
        }

        /// <summary>
        /// Gets or sets the selectAll string.
        /// </summary>
        /// <value>SelectAllText.</value>
        public string SelectAllText
        {
            get => _selectAllText;
            // Shows `DeselectAll` when every item is ticked and `SelectAll` otherwise, kept in
            // step by the selection handlers.
            set => SetProperty(ref _selectAllText, value);
        }

        #endregion Public Properties
        #region Public Methods

        /// <summary>
        /// Drops the message subscription so pushed notifications no longer refresh the list once
        /// the page is left; `OnNavigatedTo` subscribes again on return.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedFrom(parameters);
                UnsubscribeFromMessages();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Runs on every arrival at the page, including returns from dialogs: it first acts on any
        /// popup result, then optionally loads the cache, then refreshes the badge and finally
        /// applies a refresh held back earlier.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                SubscribeToMessages();

                // The popup result acts on `SelectedNotification`, which is still set from when
                // the notification was opened or its options were shown.
                if (parameters.ContainsKey("notificationPopupResult"))
                {
                    NotificationPopupResult contextResult = parameters.GetValue<NotificationPopupResult>("notificationPopupResult");

                    switch (contextResult)
                    {
                        case NotificationPopupResult.Delete:
                            await ShowConfirmationDialog();
                            break;

                        case NotificationPopupResult.RejectInvite:
                            await RespondToInvite(false);
                            break;

                        case NotificationPopupResult.AcceptInvite:
                            await RespondToInvite(true);
                            break;
                    }
                }
                // Only a true `loadNotifications` value loads the cache; `LoadFromCache` also
                // starts a forced server fetch.
                if (parameters.ContainsKey("loadNotifications") && parameters.GetValue<bool>("loadNotifications"))
                {
                    await LoadFromCache();
                }
                // Recomputed even when nothing was loaded, because a popup action above may have
                // changed read state or removed an item.
                UpdateMessageCountOnBadge();

                // A notification message that arrived while another action was running is applied
                // here with a forced fetch.
                if(_refreshAfterCurrentAction)
                {
                    GetNotifications(true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Used as the fetch function for `GetAndFetchLatest` in `GetNotifications`; throws
        /// `NoInternetException` when offline instead of returning an empty list, so that caller
        /// reports the error through its error handler and keeps the cached items.
        /// </summary>
        public async Task<List<Notification>> GetNotificationsFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet");
            }

            Logger.LogEvent("Calling API to get notifications from server");

            var notifications = await _apiService.GetNotifications();

            // The null-conditional keeps the log line working if the API returns null; callers
            // treat null as an empty list.
            Logger.LogEvent($"Successfully returned from API. Number of Notifications: {notifications?.Count}.");

            return notifications;
        }

        /// <summary>
        /// Marks `SelectedNotification` read in memory, and when online also on the server and in
        /// the "Notifications" cache; API or cache failures go to `HandleError`.
        /// </summary>
        public async Task MarkNotificationRead()
        {
            Logger.LogEvent("Executing MarkNotificationRead.");

            try
            {
                if (SelectedNotification != null)
                {
                    // Set before the connectivity check, so offline the item shows as read locally
                    // while the server and cache stay unchanged.
                    SelectedNotification.IsRead = true;

                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        //API Call to mark notification as read
                        Logger.LogEvent($"Calling API to mark notification as read. Notification Id: {SelectedNotification.Id}.");

                        await _apiService.MarkNotificationRead(SelectedNotification.Id);

                        Logger.LogEvent($"Successfully marked notification as read. Notification Id: {SelectedNotification.Id}");

                        //Update notification caches
                        var notifications = await BlobCache.LocalMachine.GetObject<List<Notification>>("Notifications").Catch(Observable.Return(new List<Notification>()));

                        // The cached entry is matched by Id, not by reference, so the flag is set
                        // on the item that will be stored.
                        var existingNotification = notifications.FirstOrDefault(x => x.Id == SelectedNotification.Id);
                        if (existingNotification != null)
                        {
                            existingNotification.IsRead = true;
                        }

                        await BlobCache.LocalMachine.InsertObject("Notifications", notifications);

                        Logger.LogEvent($"Local storage updated successfully. Notification marked as read. Notification Id: {SelectedNotification.Id}");
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// `GetNotifications` only subscribes and returns, so `IsRefreshing` drops back to false in
        /// the finally before any data arrives; the subscriber sets it false again when results
        /// come in.
        /// </summary>
        public void ExecuteRefreshNotificationsCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the refresh notifications button");

            try
            {
                IsRefreshing = true;
                GetNotifications(true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Opens a context menu for one notification with "Open", "Mark read" (only when unread)
        /// and "Delete", plus a cancel entry; `CanNavigate` stays false until the navigation call
        /// returns, which blocks double taps.
        /// </summary>
        public async void ExecuteNotificationOptionsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // An argument that is not a `Notification` leaves this null, and the `IsRead`
                    // check below then throws into the catch, so no menu opens.
                    SelectedNotification = obj as Notification;

                    Logger.LogEvent("User has pressed the notification options button. Notification Id: " + SelectedNotification?.Id + ".");

                    // The string passed here is only an identifier for the dialog configuration.
                    var contextConfig = new ContextDialogConfig("ExecuteNotificationOptionsCommand");
                    var contextItems = new ObservableCollection<ContextDialogItem>
                    {
                        new ContextDialogItem
                        {
                            Text = LanguageResources.Open,
                            Action = async () =>
                            {
                                await OpenNotification();
                            },
                            Style = (Style)App.Current.Resources["boldPurpleContextBottomButtonLabelNoHeight"]
                        }
                    };

                    // Already-read notifications get no mark-read entry, so the menu has two or
                    // three items before cancel.
                    if (!SelectedNotification.IsRead)
                    {
                        contextItems.Add(
                            new ContextDialogItem
                            {
                                Text = LanguageResources.MarkNotificationRead,
                                Action = async () =>
                                {
                                    await MarkNotificationRead();
                                }
                            }
                        );
                    }

                    contextItems.Add(
                        new ContextDialogItem
                        {
                            Text = LanguageResources.DeleteNotification,
                            Action = async () =>
                            {
                                // Outside delete mode, the confirmation's yes action deletes
                                // `SelectedNotification` through `DeleteNotification(true)`,
                                // unless more than one item is still ticked.
                                await ShowConfirmationDialog();
                            }
                        }
                    );

                    contextConfig.ContextItems = contextItems;
                    contextConfig.ShowCancel = true;
                    contextConfig.CancelText = LanguageResources.Cancel;

                    var param = new NavigationParameters
                    {
                        {"config", contextConfig }
                    };

                    // The menu entries run their actions later from the dialog page, after this
                    // method has released `CanNavigate`.
                    await NavigationService.NavigateAsync("CommonContextDialog", param);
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
        /// Fetches straight from the server without reading the cache, and hands the list to
        /// `UpdateDisplay`; no internet and API errors both end in `HandleError`.
        /// </summary>
        public async Task GetNotificationsFromServerAndUpdateDisplay()
        {
            Logger.LogEvent("Executing GetNotificationsFromServerAndUpdateDisplay.");
            try
            {
                var notifications = await GetNotificationsFromServer();
                UpdateDisplay(notifications);

            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Rebuilds the bound list from a fetched result: null becomes an empty collection, and the
        /// selection text, empty flag and badge are reset to match.
        /// </summary>
        public void UpdateDisplay(List<Notification> notifications)
        {
            Logger.LogEvent("Executing UpdateDisplay.");
            try
            {
                HasNoNotifications = notifications == null || notifications.Count < 1;

                if (notifications == null)
                {
                    Notifications = new ObservableCollection<Notification>();
                }
                else
                {
                    // Sorted newest first by `CreatedOn`; items created at 09:00, 11:00 and 10:00
                    // display as 11:00, 10:00, 09:00.
                    Notifications = new ObservableCollection<Notification>(notifications.OrderByDescending(item => item.CreatedOn).ToList());
                }

                NotificationsSelected = "0 " + LanguageResources.SelectedNotifications;
                HasNoNotifications = notifications == null || notifications.Count < 1;
                UpdateMessageCountOnBadge();
                Logger.LogEvent($"Successfully updated display. Number of notifications: {Notifications?.Count}.");
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
            finally
            {
                // Runs even when rebuilding fails, so a held-back refresh is dropped once any
                // rebuild has been attempted.
                _refreshAfterCurrentAction = false;
                IsRefreshing = false;
            }
        }
        /// <summary>
        /// Forces a server fetch whenever the app resumes, whatever the age of the cache.
        /// </summary>
        public override void OnResume()
        {
            Logger.LogEvent("Executing OnResume.");

            base.OnResume();

            try
            {
                GetNotifications(true);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Shows the cached list right away, then starts a forced fetch whose results replace it.
        /// </summary>
        private async Task LoadFromCache()
        {
            Logger.LogEvent("Executing LoadFromCache.");

            try
            {
                // Cleared so no single-item action can act on a notification from before the
                // reload.
                SelectedNotification = null;

                //Load existing data while retrieving new from server
                var notifications = await BlobCache.LocalMachine.GetObject<ObservableCollection<Notification>>("Notifications").Catch(Observable.Return(new ObservableCollection<Notification>()));

                Notifications = notifications;

                // Covers a cache entry that deserializes to null.
                if (Notifications == null)
                {
                    Notifications = new ObservableCollection<Notification>();
                }

                // Cached items appear in their stored order here; they are sorted only when the
                // `GetNotifications` subscriber rebuilds the list.
                HasNoNotifications = Notifications.Count < 1;

                GetNotifications(true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // Set false while the fetch started above may still be running.
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Registers `RefreshNotifications` for "NotificationRecieved" messages once per
        /// subscription; the message name and sender type must match exactly what the sender uses,
        /// or the callback never fires.
        /// </summary>
        private void SubscribeToMessages()
        {
            try
            {
                if (!_isSubscribedToMessages)
                {
                    MessagingCenter.Subscribe<NotificationReceivedMessage>(this, "NotificationRecieved", RefreshNotifications);

                    _isSubscribedToMessages = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Removes the registration made in `SubscribeToMessages`, using the same sender type and
        /// message name, and clears the guard flag.
        /// </summary>
        private void UnsubscribeFromMessages()
        {
            try
            {
                if (_isSubscribedToMessages)
                {
                    MessagingCenter.Unsubscribe<NotificationReceivedMessage>(this, "NotificationRecieved");

                    _isSubscribedToMessages = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// MessagingCenter callback: refreshes at once only when not in delete mode and no other
        /// action holds `CanNavigate`; otherwise it sets the flag so the list is not replaced while
        /// the user is ticking items or another action is running.
        /// </summary>
        private void RefreshNotifications(object obj)
        {
            Logger.LogEvent($"User has pressed the refresh notifications button. InDeleteMode: {InDeleteMode}. Can Navigate: {CanNavigate}.");

            try
            {
                if (!InDeleteMode && CanNavigate)
                {
                    GetNotifications(true);
                }
                else
                {
                    _refreshAfterCurrentAction = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
        
        /// <summary>
        /// Sends the user's accept or reject for the site invitation in `SelectedNotification`,
        /// using the cached user's Id; offline it does nothing. Result 1 (sent) shows the access
        /// dialog when accepted, then deletes the notification; 2 (invite gone) shows a message and
        /// deletes; 3 (already has access) just deletes; any other value marks it read and shows a
        /// failure message.
        /// </summary>
        private async Task RespondToInvite(bool inviteResponse)
        {
            Logger.LogEvent("Executing RespondToInvite.");

            try
            {
                var user = await Authentication.GetUserFromCache();
                DirectSiteInvitationResponse invResponse = new DirectSiteInvitationResponse
                {
                    SiteId = SelectedNotification.SiteId,
                    SecondaryUserId = user.Id,
                    InvitationAccepted = inviteResponse
                };

                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // The loading overlay stays up until the using block ends, covering the API
                    // call and the follow-up dialogs and deletion.
                    using (_dialogs.Loading(LanguageResources.Saving))
                    {
                        Logger.LogEvent($"Calling Api to respond to Site invite. Site Id: {SelectedNotification?.SiteId}. Invitation Accepted: {inviteResponse}. Notification Id: {SelectedNotification?.Id}.");

                        var result = await _apiService.RespondToSiteInvite(invResponse);

                        Logger.LogEvent($"Successfully returned from API. Site Id: {SelectedNotification?.SiteId}. Invitation Accepted: {inviteResponse}. Notification Id: {SelectedNotification?.Id}.");

                        switch (result)
                        {
                            case 1:
                                Logger.LogEvent($"Invitation response sent OK. Site Id: { SelectedNotification?.SiteId}. Invitation Accepted: {inviteResponse}. Notification Id: {SelectedNotification?.Id}.");
                                if (inviteResponse)
                                {
                                    // `ShowSiteAccessDialog` is async void and not awaited, so the
                                    // deletion below starts while that dialog is opening.
                                    ShowSiteAccessDialog();
                                }
                                
                                await DeleteNotification();
                                break;

                            case 2:
                                Logger.LogEvent($"Invite no longer exists. Site Id: {SelectedNotification?.SiteId}. Invitation Accepted: {inviteResponse}. Notification Id: {SelectedNotification.Id}.");
                                await ShowSimpleDialogMessage(_dialogMessages.InviteNoLongerExists, true);
                                
                                await DeleteNotification();
                                break;

                            case 3:
                                Logger.LogEvent($"User already has access. Site Id: {SelectedNotification?.SiteId}. Invitation Accepted: {inviteResponse}. Notification Id: {SelectedNotification.Id}.");
                                await DeleteNotification();
                                break;

                            default:
                                Logger.LogEvent($"Could not send invite response. Result: { result }. Site Id: { SelectedNotification?.SiteId}. Invitation Accepted: {inviteResponse}. Notification Id: {SelectedNotification.Id}.");
                                // Marking it read takes it out of the unread badge count even
                                // though the response was not delivered.
                                await MarkNotificationRead();
                                await ShowSimpleDialogMessage(_dialogMessages.CouldNotSendInviteResponse, true);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including a null cached user or selection, are reported with the
                // invite failure message.
                HandleError(ex, nameof(RespondToInvite), nameof(NotificationsPageViewModel), _dialogMessages.CouldNotSendInviteResponse);
            }
        }

        /// <summary>
        /// Uses Akavache `GetAndFetchLatest`, which emits the cached list if there is one and then,
        /// when the predicate allows, the server list, storing that result under the same key. The
        /// subscriber can therefore run twice, each time rebuilding the bound collection. Every
        /// call in this class passes `force` as true.
        /// </summary>
        private void GetNotifications(bool force = false)
        {
            Logger.LogEvent("Executing GetNotifications.");

            BlobCache.LocalMachine.GetAndFetchLatest(
                "Notifications",
                GetNotificationsFromServer,
                offset =>
                {
                    // `offset` is when the cached entry was written; with `force` false, an entry
                    // written 25 hours ago gives 25h > 24h and triggers a fetch, while one written
                    // 2 hours ago is used alone.
                    var elapsed = DateTimeOffset.Now - offset;

                    var refreshCriteria = force || elapsed > new TimeSpan(24, 0, 0);

                    return refreshCriteria;
                })
                .Subscribe(notifications =>
                {
                    try
                    {
                        HasNoNotifications = notifications == null || notifications.Count < 1;

                        if (notifications == null)
                        {
                            Notifications = new ObservableCollection<Notification>();
                        }
                        else
                        {
                            Notifications = new ObservableCollection<Notification>(notifications.OrderByDescending(item => item.CreatedOn).ToList());
                        }

                        NotificationsSelected = "0 " + LanguageResources.SelectedNotifications;
                        HasNoNotifications = notifications == null || notifications.Count < 1;
                        UpdateMessageCountOnBadge();
                    }
                    finally
                    {
                        // Clears the held-back refresh and the spinner after each emission,
                        // whether it came from the cache or the server.
                        _refreshAfterCurrentAction = false;
                        IsRefreshing = false;
                    }
                },
                err => HandleError(err, nameof(GetNotifications), nameof(NotificationsPageViewModel)));
        }

        /// <summary>
        /// In delete mode the back action leaves delete mode and clears all ticks instead of
        /// navigating; otherwise it goes back a page.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    if (InDeleteMode)
                    {
                        Logger.LogEvent("User has pressed the back button. Cancelling delete mode.");

                        // Cancel enter delete mode
                        InDeleteMode = false;
                        // The `Select` lambda sets `IsSelected` false on each item as a side
                        // effect, and `ToList` forces it to run before the new collection is
                        // built; a null list becomes empty.
                        Notifications = Notifications != null ? new ObservableCollection<Notification>(Notifications.Select(c => { c.IsSelected = false; return c; }).ToList()) : new ObservableCollection<Notification>();
                        // After the reset above this always evaluates to zero.
                        NotificationsSelected = $"{Notifications.Count(h => h.IsSelected == true)} {LanguageResources.SelectedNotifications}";
                        SelectedNotification = null;
                    }
                    else
                    {
                        Logger.LogEvent("Navigating back from NotificationsPageViewModel.");

                        // Go back to previous page
                        await NavigationService.GoBackAsync();
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Enters multi-select delete mode; the state changes are posted to the main thread.
        /// </summary>
        private void ExecuteEnterDeleteModeCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the delete button.");

            if (CanNavigate)
            {
                CanNavigate = false;
                // The finally runs right after posting, so `CanNavigate` is released before the
                // queued block runs.
                try
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        SelectedNotification = null;
                        InDeleteMode = true;
                        // Wraps the same items in a new collection so the view rebinds; ticks left
                        // on items are kept and counted in the next line.
                        Notifications = Notifications != null ? new ObservableCollection<Notification>(Notifications) : new ObservableCollection<Notification>();
                        NotificationsSelected = $"{Notifications.Count(h => h.IsSelected == true)} {LanguageResources.SelectedNotifications}";
                        SelectAllText = LanguageResources.SelectAll;
                    });
                }
                finally
                {
                    CanNavigate = true;
                }
            }

        }

        /// <summary>
        /// In delete mode a tap toggles the item's tick, announces the new state when a screen
        /// reader is on, and recounts; outside delete mode it opens the notification.
        /// </summary>
        private async void ExecuteNotificationSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (InDeleteMode)
                    {
                        var notification = obj as Notification;
                        // The log wording is chosen before the toggle below, so it describes the
                        // change being made.
                        Logger.LogEvent("User has " + (notification != null && notification.IsSelected ? "deselected" : "selected") + ". a notification. Notification Id: " + notification?.Id + ".");

                        // If delete is engaged, disregard selection and set notification map
                        if (notification != null)
                        {
                            notification.IsSelected = !notification.IsSelected;

                            if (IsAccessbilityEnabled)
                            {
                                if (notification.IsSelected)
                                {
                                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText(ScreenReaderLanguageResources.Selected);
                                }
                                else
                                {
                                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText(ScreenReaderLanguageResources.Unselected);
                                }
                            }
                        }

                        // With 5 items and 4 ticked, ticking the fifth gives 5 == 5, so the button
                        // reads "Deselect all" and the text "5 …"; an empty list also gives 0 == 0
                        // and "Deselect all".
                        var selectedCount = Notifications.Count(c => c.IsSelected);
                        SelectAllText = selectedCount == Notifications.Count ? LanguageResources.DeselectAll : LanguageResources.SelectAll;
                        NotificationsSelected = $"{selectedCount} {LanguageResources.SelectedNotifications}";
                    }
                    else
                    {
                        // Open Notification
                        SelectedNotification = obj as Notification;

                        await OpenNotification();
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
        /// Marks the notification read without waiting for the call (it handles its own errors),
        /// then opens the notification dialog, passing the item; `SelectedNotification` stays set
        /// for any popup result handled in `OnNavigatedTo`.
        /// </summary>
        private async Task OpenNotification()
        {
            Logger.LogEvent("Executing OpenNotification. Notification Id: " + SelectedNotification?.Id + ".");

            if (SelectedNotification != null)
            {
                if(!SelectedNotification.IsRead)
                {
                    _ = MarkNotificationRead();
                }

                var param = new NavigationParameters
                {
                    { "notification", SelectedNotification }
                };

                await NavigationService.NavigateAsync("DialogNotification", param);
            }
        }

        /// <summary>
        /// Deletes `SelectedNotification` when online: it is removed from the bound list first,
        /// then from the server, then from the cache by Id; offline nothing happens. `doVoiceOver`
        /// is true only from the single-delete confirmation.
        /// </summary>
        private async Task DeleteNotification(bool doVoiceOver = false)
        {
            Logger.LogEvent("Executing DeleteNotification.");


            try
            {

                if (SelectedNotification != null)
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        if (IsAccessbilityEnabled && doVoiceOver)
                        {
                            DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{ScreenReaderLanguageResources.Notification} {ScreenReaderLanguageResources.Deleted}");
                        }

                        // Removed before the API call, so if the call fails the item is gone from
                        // the view but stays in the cache, and the error goes to `HandleError`.
                        Notifications.Remove(SelectedNotification);
                        HasNoNotifications = Notifications.Count < 1;

                        //API Call to delete notification
                        Logger.LogEvent("Calling API to delete notification. Notification Id: " + SelectedNotification?.Id + ".");

                        await _apiService.DeleteNotification(SelectedNotification.Id);

                        Logger.LogEvent("Successfully deleted notification. Notification Id: " + SelectedNotification?.Id + ".  Updating cache.");
                        // A missing cache key yields an empty list, so the write below stores an
                        // empty list.
                        var notifications = await BlobCache.LocalMachine.GetObject<List<Notification>>("Notifications").Catch(Observable.Return(new List<Notification>()));

                        notifications = notifications.Where(x => x.Id != SelectedNotification.Id)?.ToList();

                        await BlobCache.LocalMachine.InsertObject("Notifications", notifications);

                        Logger.LogEvent("Local storage updated successfully. Notification deleted. Notification Id: " + SelectedNotification?.Id);

                        // Called last, so the title and badge reflect the shortened list.
                        UpdateMessageCountOnBadge();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Counts unread items in the bound list and pushes the count to both the page title and
        /// the app-wide badge; a null list counts as zero.
        /// </summary>
        private void UpdateMessageCountOnBadge()
        {
            try
            {
                var newFeedbacks = Notifications != null ? Notifications.Count(x => x.IsRead == false) : 0;

                Logger.LogEvent($"Executing {nameof(UpdateMessageCountOnBadge)}.  New notification count: {newFeedbacks}");

                // With 3 unread the title is "3 " plus `NewNotifications`; with none it is the
                // plain `Notifications` title.
                Title = newFeedbacks > 0 ? $"{newFeedbacks} {LanguageResources.NewNotifications}" : LanguageResources.Notifications;

                (Application.Current as App).UpdateUnreadNotificationBadges(newFeedbacks);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Toggles all ticks: if every item is ticked (including an empty list, where 0 == 0) all
        /// are cleared, otherwise all are set; e.g. 2 of 5 ticked becomes 5 of 5 with "Deselect
        /// all".
        /// </summary>
        private void ExecuteSelectAllCommand(object obj)
        {
            try
            {
                var selectedCount = Notifications.Count(c => c.IsSelected);

                Logger.LogEvent($"User has pressed the {(selectedCount == Notifications.Count ? "Deselect" : "Select")} all notifications button.");

                // Perform select all/deselect all action
                if (selectedCount == Notifications.Count)
                {
                    // As in the back handler, the `Select` lambda changes each item's `IsSelected`
                    // as a side effect, and `ToList` runs it before the new collection is built.
                    Notifications = new ObservableCollection<Notification>(Notifications.Select(c => { c.IsSelected = false; return c; }).ToList());
                    SelectAllText = LanguageResources.SelectAll;
                }
                else
                {
                    Notifications = new ObservableCollection<Notification>(Notifications.Select(c => { c.IsSelected = true; return c; }).ToList());
                    SelectAllText = LanguageResources.DeselectAll;
                }
                NotificationsSelected = $"{Notifications.Count(h => h.IsSelected == true)} {LanguageResources.SelectedNotifications}";
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // Releases `CanNavigate` even though this handler never takes it.
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Asks for confirmation only when at least one item is ticked; otherwise it shows the
        /// nothing-selected message. A null list throws, and the exception is logged.
        /// </summary>
        private async void ExecuteDeleteAllSelectedCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the delete all selected notifications button");

            try
            {
                // Make sure at least one has been selected to delete
                var notificationsHaveBeenSelected = Notifications.Any(x => x.IsSelected == true);

                if (notificationsHaveBeenSelected)
                {
                    await ShowConfirmationDialog();
                }
                else
                {
                    await ShowSimpleDialogMessage(_dialogMessages.Notifications_NothingSelectedToDelete, false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Deletes every ticked notification when online: the view is updated and delete mode left
        /// before one bulk API call, then the cache is trimmed by Id. Offline, or with nothing
        /// ticked, it changes nothing.
        /// </summary>
        private async Task DeleteAllSelected()
        {
            Logger.LogEvent("Executing DeleteAllSelected.");

            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    if (Notifications != null)
                    {
                        var selectedNotifications = Notifications.Where(x => x.IsSelected == true).ToList();

                        if (selectedNotifications.Count > 0)
                        {
                            // Ids are captured before removal, since they are needed for both the
                            // API call and the cache cleanup.
                            var selectedNotificationIds = selectedNotifications.Select(x => x.Id).ToList();

                            //Remove from grid display
                            foreach (var selectedNotification in selectedNotifications)
                            {
                                Notifications.Remove(selectedNotification);
                            }

                            if (IsAccessbilityEnabled)
                            {
                                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{LanguageResources.Notifications} {ScreenReaderLanguageResources.Deleted}");
                            }

                            NotificationsSelected = "0 " + LanguageResources.SelectedNotifications;
                            InDeleteMode = false;
                            HasNoNotifications = Notifications == null || Notifications.Count < 1;
                            // A new collection over the remaining items makes the view rebind
                            // after the in-place removals.
                            Notifications = new ObservableCollection<Notification>(Notifications);
                            UpdateMessageCountOnBadge();

                            //API Call to delete selected notifications
                            Logger.LogEvent($"Calling API to delete multiple notifications. Number of Notifications: {selectedNotificationIds.Count}.");

                            await _apiService.DeleteMultipleNotifications(selectedNotificationIds);

                            Logger.LogEvent("Successfully returned from API. Notifications deleted.  Updating cache.");
                            //Remove from cache
                            var notifications = await BlobCache.LocalMachine.GetObject<List<Notification>>("Notifications").Catch(Observable.Return(new List<Notification>()));
                            // A missing cache key yields an empty list here, which is then stored.
                            notifications.RemoveAll(x => selectedNotificationIds.Contains(x.Id));

                            await BlobCache.LocalMachine.InsertObject("Notifications", notifications);

                            Logger.LogEvent("Local storage updated successfully. Notifications deleted");

                            // Applies a notification message that was held back because it arrived
                            // during delete mode.
                            if (_refreshAfterCurrentAction)
                            {
                                GetNotifications(true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(ExecuteDeleteAllSelectedCommand), nameof(NotificationsPageViewModel));
            }
            finally
            {
                CanNavigate = true;

            }
        }

        /// <summary>
        /// With more than one item ticked, it shows plural wording and the yes action always
        /// bulk-deletes. Otherwise it shows singular wording, and the yes action bulk-deletes in
        /// delete mode (one ticked item, e.g.) or deletes `SelectedNotification` outside it. In
        /// both cases the "No" button has no action and only closes the dialog.
        /// </summary>
        private async Task ShowConfirmationDialog()
        {
            try
            {
                var selectedNotifications = Notifications.Where(x => x.IsSelected == true).ToList();
                // With exactly one ticked item in delete mode this is false, so that case takes
                // the singular wording below.
                if (selectedNotifications.Count > 1)
                {
                    Logger.LogEvent($"Executing {nameof(ShowConfirmationDialog)}. Number of notifications selected to delete: {selectedNotifications.Count}");

                    var config = new CommonDialogConfig(
                        LanguageResources.DeleteNotifications,
                        LanguageResources.DeleteMultiNotifications,
                        string.Empty,
                        nameof(ShowConfirmationDialog))
                    {
                        Image = "adv",
                        Buttons = new List<DialogButton>
                        {
                            new DialogButton
                            {
                                ButtonText = LanguageResources.NoUppercase
                            },
                            new DialogButton
                            {
                                ButtonText = LanguageResources.YesUppercase,

                                // action for confirm delete
                                ButtonAction = async () =>
                                {
                                    await DeleteAllSelected();
                                }
                            }
                        }
                    };

                    var commonDialogParamApplianceId = new NavigationParameters
                    {
                        { "commonDialogConfig", config }
                    };

                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
                }
                else
                {
                    Logger.LogEvent($"Executing ShowConfirmationDialog. Notification selected {SelectedNotification?.Id}");

                    var config = new CommonDialogConfig(
                        LanguageResources.DeleteNotification,
                        LanguageResources.DeleteSingleNotification,
                        string.Empty,
                        nameof(ShowConfirmationDialog))
                    {
                        Image = "adv",
                        Buttons = new List<DialogButton>
                        {
                            new DialogButton
                            {
                                ButtonText = LanguageResources.NoUppercase
                            },
                            new DialogButton
                            {
                                ButtonText = LanguageResources.YesUppercase,

                                // action for confirm delete
                                ButtonAction = async () =>
                                {
                                    // `InDeleteMode` is read when the button is pressed, not when
                                    // the dialog was built.
                                    if (InDeleteMode)
                                    {
                                        await DeleteAllSelected();
                                    }
                                    else
                                    {
                                        await DeleteNotification(true);
                                    }
                                }
                            }
                        }
                    };

                    var commonDialogParamApplianceId = new NavigationParameters
                    {
                        { "commonDialogConfig", config }
                    };

                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Shown after an accepted invite: "OK" just closes, while the second button returns to the
        /// root or overview page. This method is async void, so its caller continues without
        /// waiting.
        /// </summary>
        private async void ShowSiteAccessDialog()
        {
            Logger.LogEvent($"Executing {nameof(ShowSiteAccessDialog)}. Site Id: {SelectedNotification?.SiteId}. Notification Id: {SelectedNotification?.Id}.");

            try
            {
                var config = new CommonDialogConfig(
                    LanguageResources.SiteAccess,
                    LanguageResources.SiteAccessGranted,
                    string.Empty,
                    nameof(ShowSiteAccessDialog))
                {
                    Buttons = new List<DialogButton>
                    {
                        new DialogButton
                        {
                            ButtonText = LanguageResources.OKUppercase
                        },
                        new DialogButton
                        {
                            ButtonText = LanguageResources.GoToSites,

                            // action for go to Sites
                            ButtonAction = () =>
                            {
                                // The navigation is posted to the main thread and the action
                                // returns a completed task at once, without waiting for that
                                // navigation.
                                Device.BeginInvokeOnMainThread(async () => await GoBackToRootOrOverview());

                                return Task.CompletedTask;
                            },
                            TextColor = Color.FromHex("#FF4D3A83"),
                            IsBold = true
                        }
                    }
                };

                var commonDialogParamApplianceId = new NavigationParameters
                {
                    { "commonDialogConfig", config }
                };

                await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        #endregion Private Methods
    }
}

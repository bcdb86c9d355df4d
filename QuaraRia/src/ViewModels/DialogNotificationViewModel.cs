/*
 * Shows a single notification and reports the user's choice to the previous page through a
 * notificationPopupResult parameter. Initialize stores the notification passed in and turns on the
 * invitation buttons only for site invitations. The close, close-and-delete and accept or reject
 * commands then navigate back, and plain close sends no result at all. Every command checks and
 * resets the shared CanNavigate flag and logs exceptions instead of letting them escape.
 */
using MobileControls.Common.Utils;
using Prism.Navigation;
using System.Windows.Input;
using Xamarin.Forms;
using QuaraRia.Model;
using QuaraRia.Common.Constants;

namespace QuaraRia.ViewModels
{
    public class DialogNotificationViewModel : BaseViewModel
    {
        #region fields

        private QuaraRia.Model.Notification _notification;
        /// <summary>
        /// Controls whether the accept and reject buttons are visible; it is false unless the
        /// notification is a site invitation.
        /// </summary>
        private bool _showInvitationButtons;

        #endregion fields

        #region constructors

        public DialogNotificationViewModel(INavigationService navigationService) : base(navigationService)
        {
            CancelCommand = new Command(ExecuteCancelCommand);
            InvitationButtonTappedCommand = new Command(ExecuteInvitationButtonTappedCommand);
            CloseAndDeleteCommand = new Command(ExecuteCloseAndDeleteCommand);
        }

        #endregion constructors

        #region commands

        public ICommand CancelCommand { get; set; }
        public ICommand InvitationButtonTappedCommand { get; set; }
        public ICommand CloseAndDeleteCommand { get; set; }

        #endregion commands

        #region properties
        public Notification Notification { get => _notification; set => SetProperty(ref _notification, value); }
        public bool ShowInvitationButtons { get => _showInvitationButtons; set => SetProperty(ref _showInvitationButtons, value); }

        #endregion properties

        #region methods
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            // Any exception while reading the parameter or its type is logged and is not rethrown
            // to the navigation call.
            try
            {
                if (parameters.ContainsKey("notification"))
                {
                    Notification = parameters.GetValue<QuaraRia.Model.Notification>("notification");
                    // Example: a SiteInvitation notification sets this to true, and any other type
                    // sets it to false.
                    ShowInvitationButtons = Notification.NotificationType == QuaraRia.Common.Constants.NotificationType.SiteInvitation;
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Handles the close button being tapped
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            // Logged before the guard; Notification?.Id keeps the log line valid when no
            // notification was passed in.
            Logger.LogEvent("User has pressed the close button. Notification Id: " + Notification?.Id + ".");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Goes back with no parameters, so unlike the other handlers the caller
                    // receives no notificationPopupResult key.
                    await NavigationService.GoBackAsync();
                }
                catch (System.Exception ex)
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
        /// Handles the close and delete button being tapped
        /// </summary>
        private async void ExecuteCloseAndDeleteCommand(object obj)
        {
            Logger.LogEvent("User has pressed the close and delete button. Notification Id: " + Notification?.Id + ".");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters();
                    // Delete is the only result this handler sends back.
                    param.Add("notificationPopupResult", NotificationPopupResult.Delete);
                    await NavigationService.GoBackAsync(param);
                }
                catch (System.Exception ex)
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
        /// Handles the invitation buttons being tapped
        /// </summary>
        private async void ExecuteInvitationButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The parameter text selects the result: "Accept" maps to AcceptInvite and
                    // "Reject" to RejectInvite. Any other value matches no case, so the dialog
                    // stays open and CanNavigate is simply restored.
                    var result = obj.ToString();
                    Logger.LogEvent($"User has pressed the {obj} invite button. Notification Id: {Notification?.Id}.");
                    switch (result)
                    {
                        case "Accept":
                            var param = new NavigationParameters();
                            param.Add("notificationPopupResult", NotificationPopupResult.AcceptInvite);
                            await NavigationService.GoBackAsync(param);

                            break;
                        case "Reject":
                            var rejectparam = new NavigationParameters();
                            rejectparam.Add("notificationPopupResult", NotificationPopupResult.RejectInvite);
                            await NavigationService.GoBackAsync(rejectparam);
                            break;
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion methods
    }
}

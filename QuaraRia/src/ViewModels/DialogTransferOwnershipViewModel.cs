/*
 * Runs a confirmation dialog for handing a site over to another user. Initialize reads the user
 * passed under the "siteUser" navigation key and builds the detail text from that user's full name
 * and site name. Cancel goes back with no parameters, while confirming goes back with
 * "transferOwnership" set to true. The calling page therefore learns the choice only from the
 * parameters it receives. Both commands share the inherited CanNavigate flag, so a tap made while
 * a navigation is still running is ignored.
 */
using QuaraRia.Model;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class DialogTransferOwnershipViewModel : BaseViewModel
    {
        #region Fields
        private string _detailText;
        private DirectSiteUser _siteUser;

        #endregion Fields


        #region Constructors
        public DialogTransferOwnershipViewModel(INavigationService navigationService) : base(navigationService)
        {
            #region Commands 
            // Neither command has a CanExecute check, so repeated taps are blocked inside the
            // handlers through CanNavigate.
            CancelCommand = new Command(ExecuteCancelCommand);
            TransferOwnershipCommand = new Command(ExecuteTransferOwnershipCommand);
            #endregion Commands 
        }
        #endregion Constructors


        #region Commands 

        public ICommand CancelCommand { get; set; }
        public ICommand TransferOwnershipCommand { get; set; }

        #endregion Commands


        #region Properties       

        /// <summary>
        /// Site User object who should get the ownership for the given site.
        /// </summary>
        public DirectSiteUser SiteUser
        {
            get { return _siteUser; }
            set { SetProperty(ref _siteUser, value); }
        }
        /// <summary>
        /// Detail text
        /// </summary>
        public string DetailText
        {
            get { return _detailText; }
            set { SetProperty(ref _detailText, value); }
        }
        #endregion Properties


        #region Overrides

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="parameters"></param>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                // If the key is absent, SiteUser and DetailText stay null, and the log lines in
                // the handlers use ?. to allow for that.
                if (parameters.ContainsKey("siteUser"))
                {
                    SiteUser = parameters.GetValue<DirectSiteUser>("siteUser");
                    // SiteUser must be set before this format call. If it is null, reading
                    // FullName throws, the catch below logs the error, and DetailText stays unset.
                    DetailText = string.Format(Resx.LanguageResources.TransferOwnershipDetail, SiteUser.FullName, SiteUser.SiteName);
                }
            }
            catch (Exception ex)
            {
                MobileControls.Common.Utils.Logger.LogException(ex);
            }
        }
        #endregion Overrides

        #region Command Execute
        /// <summary>
        /// Cancel Command Clicked
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteCancelCommand(object obj)
        {
            MobileControls.Common.Utils.Logger.LogEvent($"User has pressed the cancel button. Site Id: {SiteUser?.SiteId}. User Id: {SiteUser?.UserId}.");
            if (CanNavigate)
            {
                // The flag is cleared before the await, so a second tap during the asynchronous
                // back navigation skips this block.
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    MobileControls.Common.Utils.Logger.LogException(ex);
                }
                finally
                {
                    // Restoring the flag in finally keeps both buttons working after GoBackAsync
                    // throws.
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Transfer Ownership Command Click
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteTransferOwnershipCommand(object obj)
        {
            MobileControls.Common.Utils.Logger.LogEvent($"User has pressed the transfer ownership button. Site Id: {SiteUser?.SiteId}. User Id: {SiteUser?.UserId}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Cancel sends no parameters, so the previous page should treat a missing key
                    // as no transfer.
                    NavigationParameters param = new NavigationParameters
                    {
                        { "transferOwnership", true }
                    };
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    MobileControls.Common.Utils.Logger.LogException(ex);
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

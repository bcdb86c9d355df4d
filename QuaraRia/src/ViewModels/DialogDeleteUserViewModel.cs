/*
 * Backs the dialog that confirms removing a user's access to a site. Initialize takes the
 * DirectSiteUser from the "siteUser" parameter and builds DetailText by formatting the localized
 * detail string with the user's full name and site name. Cancel goes back with no parameters,
 * while remove access goes back with "removeUser" set to true, leaving the removal itself to the
 * caller. Both handlers log the user and site ids and use the CanNavigate flag to ignore repeat
 * taps.
 */
using QuaraRia.Model;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Resx = QuaraRia.Resx;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class DialogDeleteUserViewModel : BaseViewModel
    {
        #region --- Private Variables ---

        private string _detailText;
        private DirectSiteUser _siteUser;

        #endregion --- Private Variables ---

        #region --- Constructor ---

        /// <summary>
        /// Initializes new instance of the <see cref="DialogDeleteUserViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">navigation service</param>
        public DialogDeleteUserViewModel(INavigationService navigationService) : base(navigationService)
        {
            CancelCommand = new Command(ExecuteCancelCommand);
            RemoveAccessCommand = new Command(ExecuteRemoveAccessCommand);
        }

        #endregion --- Constructor ---

        #region --- Public properties ---

        public ICommand CancelCommand { get; set; }

        public ICommand RemoveAccessCommand { get; set; }

        /// <summary>
        /// Null until Initialize finds "siteUser"; the handlers log through null-conditional
        /// access, so they still run without it.
        /// </summary>
        public DirectSiteUser SiteUser
        {
            get { return _siteUser; }
            set { SetProperty(ref _siteUser, value); }
        }

        public string DetailText
        {
            get { return _detailText; }
            set { SetProperty(ref _detailText, value); }
        }

        #endregion --- Public properties ---

        #region --- Public methods ---

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("siteUser"))
                {
                    SiteUser = parameters.GetValue<DirectSiteUser>("siteUser");
                    // The detail string's first placeholder takes the full name and its second the
                    // site name; a failure here is logged and leaves DetailText unset.
                    DetailText = string.Format(Resx.LanguageResources.RemoveSiteAccessDetail, SiteUser.FullName, SiteUser.SiteName);
                }
            }
            catch(Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        #endregion Public methods

        #region --- Private Helpers ---

        /// <summary>
        /// Execute user pressing the cancel button.
        /// </summary>
        /// <param name="obj">object</param>
        private async void ExecuteCancelCommand(object obj)
        {
            // Logged before the CanNavigate check, so ignored taps are still recorded.
            Logger.LogEvent($"User has pressed the cancel button. User Id: {SiteUser?.UserId}. Site Id: {SiteUser?.SiteId}.");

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

        /// <summary>
        /// Execute user pressing the remove access button.
        /// </summary>
        /// <param name="obj">object</param>
        private async void ExecuteRemoveAccessCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the remove access button. User Id: {SiteUser?.UserId}. Site Id: {SiteUser?.SiteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Only the flag goes back, not the user; a plain back navigation without it is
                    // how the caller sees a cancel.
                    var navigationParams = new NavigationParameters
                    {
                        { "removeUser", true }
                    };

                    await NavigationService.GoBackAsync(navigationParams);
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

        #endregion --- Private Helpers ---
    }
}

/*
 * Shows a completion message after a transfer of ownership and, on close, returns to the previous
 * page with the site it was given. Initialize fills the message from a localized template using
 * the "userName" parameter and stores the "SelectedSite" parameter. The close command later sends
 * that stored site back, so Initialize must run first for a site to be returned.
 */
using System;
using System.Windows.Input;
using FFImageLoading;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class TransferOwnershipSuccessViewModel : BaseViewModel
    {
        private string _detailedMessage;
        /// <summary>
        /// Set only when Initialize finds "SelectedSite"; otherwise it stays null and null is
        /// passed back on close.
        /// </summary>
        private Model.DirectSite _site;

        public TransferOwnershipSuccessViewModel(INavigationService navigationService) : base(navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
        }

        public ICommand CloseCommand { get; set; }

        public string DetailedMessage
        {
            get => _detailedMessage;
            set => SetProperty(ref _detailedMessage, value);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // Each null-conditional step means a missing image service or resource skips the
                // preload instead of throwing.
                ImageService.Instance?.LoadCompiledResource("temp_circle")?.Preload();

                if (parameters.ContainsKey("userName"))
                {
                    // Without a "userName" key the message is never set and keeps its previous
                    // value.
                    DetailedMessage = string.Format(Resx.LanguageResources.TransferOwnershipCompleteDetail,
                        parameters.GetValue<string>("userName"));
                }

                if (parameters.ContainsKey("SelectedSite"))
                {
                    _site = parameters.GetValue<Model.DirectSite>("SelectedSite");
                }
             
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }


        /// <summary>
        /// CanNavigate blocks repeated taps while navigating, and the finally block restores it
        /// even when navigation throws.
        /// </summary>
        private void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var navPara = new NavigationParameters();
                    // The site is sent back under the same key it arrived with, so the previous
                    // page can read it the same way.
                    navPara.Add("SelectedSite", _site);
                    
                    Logger.LogEvent("Navigating back from TransferOwnershipSuccessViewModel.");
                    NavigationService.GoBackAsync(navPara);
                }
                catch (Exception ex) {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

    }
}

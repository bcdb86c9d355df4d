/*
 * When the user presses the update button, the app store is opened through the platform's
 * IOpenAppStoreHelper, resolved via DependencyService. CanNavigate stays cleared during the
 * awaited launch, so further presses are ignored until it completes or fails.
 */
using System;
using System.Windows.Input;
using QuaraRia.Common.DependancyService;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class UpdateAppPageViewModel : BaseViewModel
    {
        public UpdateAppPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonCommand = new Command(ExecuteButtonCommand);
        }

        public ICommand ButtonCommand { get; set; }

        private async void ExecuteButtonCommand(object obj)
        {
            // Logged before the CanNavigate check, so ignored presses are recorded too.
            Logger.LogEvent("User has pressed the update app button.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                   await DependencyService.Get<IOpenAppStoreHelper>().Launch();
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

    }
}

/*
 * Backs an error dialog with three actions. Try again and cancel both go back without parameters,
 * so the previous page cannot tell them apart. Need help opens the URL returned by
 * Constants.GetUrl("HelpUrl") in the browser. All three share the base CanNavigate flag, so only
 * one action runs at a time, and a failure is logged instead of thrown.
 */
using QuaraRia.Common.Constants;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class DialogApplianceBLEConnectionErrorViewModel : BaseViewModel
    {
        public DialogApplianceBLEConnectionErrorViewModel(INavigationService navigationService) : base(navigationService)
        {
            TryAgainCommand = new Command(ExecuteTryAgainCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
            // The Task-returning handler is wrapped in an async lambda, and null is passed as its
            // unused argument.
            NeedHelpCommand = new Command(async () => await ExecuteNeedHelpCommand(null));
        }

        public ICommand TryAgainCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public ICommand NeedHelpCommand { get; set; }

        private async void ExecuteTryAgainCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the try again button");

            // Clearing CanNavigate blocks repeated taps while GoBackAsync is pending, and the
            // finally block restores it.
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

        private async Task ExecuteNeedHelpCommand(object obj)
        {
            Logger.LogEvent("User has pressed the need help button. Launching HelpUrl in browser.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The URL is fetched first and then parsed; a malformed string makes the Uri
                    // constructor throw, and that exception is logged below.
                    await Browser.OpenAsync(new Uri(await Constants.GetUrl("HelpUrl")));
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

        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the cancel button");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // This does the same as try again and passes no parameters.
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
    }
}

using System;
using System.Windows.Input;
using QuaraRia.Common.DependancyService;

using MobileControls.Common.Utils;

using Prism.Navigation;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// View model for the AppNoLongerSupportedPage
    /// </summary>
    public class AppNoLongerSupportedPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Initialises a new intance of the <see cref="AppNoLongerSupportedPageViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">INavigationService instance.</param>
        public AppNoLongerSupportedPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            ButtonCommand = new Command(ExecuteButtonCommand);
        }

        /// <summary>
        /// Gets or sets the command that handles a click of the button on the page.
        /// </summary>
        public ICommand ButtonCommand { get; set; }

        /// <summary>
        /// Method that handles a click of the Button.
        /// </summary>
        /// <param name="obj">null.</param>
        private async void ExecuteButtonCommand(object obj)
        {
            Logger.LogEvent("User has pressed the open app center button.", nameof(ExecuteButtonCommand), nameof(AppNoLongerSupportedPageViewModel), string.Empty);

            // CanNavigate guards against re-entry, so repeated taps while the store is opening are
            // ignored rather than opening it twice.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Exceptions are caught here because an async void handler has no caller to
                    // receive them.
                    await DependencyService.Get<IOpenAppStoreHelper>().OpenCapaConnect();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteButtonCommand), nameof(AppNoLongerSupportedPageViewModel), string.Empty);
                }
                finally
                {
                    // Reset in finally so the button works again even after a failed open.
                    CanNavigate = true;
                }
            }
        }
    }
}

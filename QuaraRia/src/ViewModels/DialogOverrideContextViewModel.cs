/*
 * Offers override duration choices and returns the selected index to the previous page as
 * contextItemSelected. The choice handler turns the tapped item's parameter into an integer, logs
 * a readable label for it and navigates back, while cancel navigates back with no parameters. Both
 * handlers share the CanNavigate flag, so only one runs at a time.
 */
using MobileControls.Common.Utils;
using Prism.Navigation;
using System.Windows.Input;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class DialogOverrideContextViewModel : BaseViewModel
    {
        #region constructors

        public DialogOverrideContextViewModel(INavigationService navigationService) : base(navigationService)
        {
            ContextItemTappedCommand = new Command(ExecuteContextItemTappedCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
        }

        #endregion constructors

        #region commands

        public ICommand ContextItemTappedCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        #endregion commands

        #region methods

        /// <summary>
        /// Handles the user tapping a menu item - 0=continuous, 1=until next schedule change, 2=until date
        /// </summary>
        private async void ExecuteContextItemTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                // The two conditionals build the log label: 0 gives Continuous, 1 gives
                // UntilNextScheduleChange, 2 gives UntilDate and any other number gives Unknown.
                // Example: for 1, untilString is Unknown, but untilNextScheduleString replaces it
                // with UntilNextScheduleChange.
                var untilString = (System.Convert.ToInt32(obj) == 2) ? "UntilDate" : "Unknown";
                var untilNextScheduleString = (System.Convert.ToInt32(obj) == 1) ? "UntilNextScheduleChange" : untilString;
                Logger.LogEvent($"User has pressed the {((System.Convert.ToInt32(obj) == 0) ? "Continuous" : untilNextScheduleString)} button.");
                try
                {
                    var param = new NavigationParameters();
                    // The raw integer is returned, including values outside 0 to 2, and the caller
                    // interprets it.
                    param.Add("contextItemSelected", System.Convert.ToInt32(obj));

                    await NavigationService.GoBackAsync(param);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Handles the cancel button being tapped
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent("User has pressed the cancel button.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // No parameters are passed, so the caller receives no contextItemSelected key.
                    await NavigationService.GoBackAsync();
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

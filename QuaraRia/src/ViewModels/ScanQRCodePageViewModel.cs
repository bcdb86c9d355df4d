/*
 * Backs a QR-code scanning page. A scan result is returned to the previous page as text. Back,
 * refocus and torch commands are guarded against re-entry by CanNavigate. Initialize asks the
 * platform whether a torch exists. Refocusing and toggling the torch are done by actions that the
 * view model only invokes, so they do nothing until something assigns them.
 */
using System;
using System.Windows.Input;
using QuaraRia.Common.DependancyService;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;
using ZXing;

namespace QuaraRia.ViewModels
{
    public class ScanQRCodePageViewModel : BaseViewModel
    {
        #region - Constructor -

        public ScanQRCodePageViewModel(INavigationService navigationService) : base(navigationService)
        {
            BackCommand = new Command(ExecuteBackCommand);
            RefocusCommand = new Command(ExecuteRefocusCommand);
            ToggleTorchCommand = new Command(ExecuteToggleTorchCommand);
        }

        #endregion

        #region - Fields -

        /// <summary>
        /// Stays null until ScanCommand is first read, at which point the command is built and
        /// cached here.
        /// </summary>
        private ICommand _scanCommand;
        private bool _hasTorch;

        #endregion

        #region - Properties -

        /// <summary>
        /// Takes a ZXing Result. CanExecute always returns true, so every scan result is passed to
        /// ExecuteScanCommand.
        /// </summary>
        public ICommand ScanCommand => _scanCommand ??= new Command<Result>(ExecuteScanCommand, CanExecuteScanCommand);

        /// <summary>
        /// Assigned from outside this class. If left unset, the refocus and torch commands log but
        /// change nothing, because they invoke through ?.
        /// </summary>
        public Action RefocusScanningAction { get; set; }

        public Action ToggleTorchAction { get; set; }

        public ICommand BackCommand { get; set; }

        public ICommand RefocusCommand { get; set; }

        public ICommand ToggleTorchCommand { get; set; }

        public bool HasTorch
        {
            get => _hasTorch;
            set => SetProperty(ref _hasTorch, value);
        }

        #endregion

        #region - Life cycle -

        public override void Initialize(INavigationParameters parameters)
        {
            try
            {
                // The value comes from the platform's IDeviceConfiguration. If that lookup or call
                // throws, the error is logged and HasTorch stays false.
                HasTorch = DependencyService.Get<IDeviceConfiguration>().HasTorch();
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, this);
            }
        }

        #endregion

        #region - Functions -

        private bool CanExecuteScanCommand(Result obj) => true;

        private async void ExecuteScanCommand(Result obj)
        {
            Logger.LogEvent("Navigating back from ScanQRCodePageViewModel. Code scanned: " + obj?.Text);
            // Returns the scanned text to the previous page under "qr_code"; if obj is null, the
            // value passed back is null.
            await NavigationService.GoBackAsync(new NavigationParameters {{"qr_code", obj?.Text}});
        }

        private async void ExecuteBackCommand(object obj)
        {
            // Skips the call if another guarded command is still running, so a double tap cannot
            // navigate back twice.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Logger.LogEvent("User has pressed the back button");
                    await NavigationService.GoBackAsync();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteRefocusCommand(object obj)
        {
            // Uses CanNavigate only as a re-entry flag here, since no navigation happens; it is
            // restored in finally even if the action throws.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    RefocusScanningAction?.Invoke();
                    Logger.LogEvent("User has pressed refocus button.");
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteToggleTorchCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    ToggleTorchAction?.Invoke();
                    Logger.LogEvent("User has pressed torch button.");
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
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

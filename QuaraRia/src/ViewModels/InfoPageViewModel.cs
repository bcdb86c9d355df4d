using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using QuaraRia.Common.Constants;
using QuaraRia.Configuration;
using QuaraRia.Resx;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Logger = MobileControls.Common.Utils.Logger;

namespace QuaraRia.ViewModels
{
    public class InfoPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Each tap must come less than ToleranceInMs after the previous one, so the limit applies
        /// to each gap and not to the whole run.
        /// </summary>
        private const int NumberOfTapsRequired = 5;
        private const int ToleranceInMs = 1000;
        private readonly IConfiguration _configuration;
        private string _versionNumber;
        /// <summary>
        /// Null means no run is in progress, so the next tap is accepted without a gap check.
        /// </summary>
        private DateTime? lastTap = null;
        private byte numberOfTaps = 0;

        public InfoPageViewModel(
            INavigationService navigationService,
            IConfiguration configuration) :
            base(navigationService)
        {
            _configuration = configuration;

            NavigateBackToSettingsCommand = new Command(BackToSettingsPage);
            HideShowEnvironmentOverlayCommand = new Command(ExecuteHideShowEnvironmentOverlayCommand);
        }

        public ICommand NavigateBackToSettingsCommand { get; set; }
        public ICommand HideShowEnvironmentOverlayCommand { get; set; }
        public string VersionNumber
        {
            get => _versionNumber;
            set => SetProperty(ref _versionNumber, value);
        }
        /// <summary>
        /// Built again on each read, so the year follows the device clock at display time.
        /// </summary>
        public string CopyrightInfo => $"©{DateTime.Now.ToString("yyyy")} {LanguageResources.CopyrightInfo}";

        public string CompanyAddressText =>
            $"{ScreenReaderLanguageResources.CompanyAddress}, {LanguageResources.CompanyAddressLine1}, {LanguageResources.CompanyAddressLine2}, {LanguageResources.CompanyAddressLine3}, {LanguageResources.CompanyAddressLine4}";

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Builds the label on arrival, so it matches the stored preference before any tap.
            UpdateVersionNumber();
        }

        protected void ShowToast(string message, int duration = 5000)
        {
            Logger.LogEvent($"Executing ShowToast. Message: {message}", nameof(ShowToast));
            // The toast is shown on the UI thread, so callers may be on any thread, and any
            // failure inside is swallowed.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // ShowToast
                    ToastConfig toastConfig = new ToastConfig(message);
                    toastConfig.SetDuration(5000);
                    toastConfig.SetPosition(ToastPosition.Top);
                    toastConfig.Icon = "ic_small_danger_white";
                    _dialogs.Toast(toastConfig);
                    await Task.Delay(2000);
                }
                catch { }
            });
        }

        private void UpdateVersionNumber()
        {
            Logger.LogEvent($"Execute UpdateVersionNumber. Version: v:{AppInfo.VersionString}.", nameof(UpdateVersionNumber));
            try
            {
                // Defaults to true when the preference was never set, so a fresh install shows the
                // version followed by the environment label.
                if (Preferences.Get("ShowEnvironmentOverlay", true))
                {
                    VersionNumber = $"v {AppInfo.VersionString} {_configuration.EnvironmentOverlay}";
                }

                else
                {
                    VersionNumber = $"v {AppInfo.VersionString}";
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(UpdateVersionNumber));
            }


        }

        private async void BackToSettingsPage(object obj)
        {
            Logger.LogEvent("User has pressed the back to settings button. Navigating back from InfoPageViewModel.", nameof(BackToSettingsPage));

            // Blocks a second press from starting another back navigation while GoBackAsync is
            // pending.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(BackToSettingsPage));
                }
                finally
                {
                    // Runs even when navigation throws, so the button is not left disabled.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// For example, the first tap finds lastTap null and sets the count to 1. Taps two to four,
        /// each under 1000 ms after the one before, raise it to 4. A fifth such tap finds 4,
        /// toggles the preference and resets the count.
        /// </summary>
        private void ExecuteHideShowEnvironmentOverlayCommand(object obj)
        {
            // Check for validity of number of taps
            if (lastTap == null || (DateTime.Now - (DateTime)lastTap).TotalMilliseconds < ToleranceInMs)
            {
                if (numberOfTaps == NumberOfTapsRequired - 1)
                {
                    try
                    {
                        // Logs the negated current value, which is the state about to be written.
                        Logger.LogEvent($"User has pressed the hide show environment overlay button. Changing shown status to: {!Preferences.Get("ShowEnvironmentOverlay", true)}.", nameof(ExecuteHideShowEnvironmentOverlayCommand));

                        if (Preferences.Get("ShowEnvironmentOverlay", true))
                        {
                            Preferences.Set("ShowEnvironmentOverlay", false);

                            ShowToast(LanguageResources.EnvironmentOverlayWillBeHiddenIfApplicable);

                            // Sent with the type name as its message key, so a receiver must
                            // subscribe with that same key to get the new state.
                            MessagingCenter.Send(new ShowHideEnvironmentMessage()
                            {
                                ShowEnvironmentOverlay = false
                            }, nameof(ShowHideEnvironmentMessage));
                        }

                        else
                        {
                            Preferences.Set("ShowEnvironmentOverlay", true);

                            ShowToast(LanguageResources.EnvironmentOverlayWillShowIfApplicable);

                            MessagingCenter.Send(new ShowHideEnvironmentMessage()
                            {
                                ShowEnvironmentOverlay = true
                            }, nameof(ShowHideEnvironmentMessage));
                        }

                        // Rebuilds the label from the value just written, so the environment label
                        // appears or disappears at once.
                        UpdateVersionNumber();
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e, nameof(ExecuteHideShowEnvironmentOverlayCommand));
                    }
                    finally
                    {
                        CanNavigate = true;
                    }

                    // Also resets after a failed toggle, so the next change again needs five taps.
                    numberOfTaps = 0;
                    lastTap = null;
                }

                else
                {
                    numberOfTaps++;
                    lastTap = DateTime.Now;
                }
            }

            else
            {
                // After a gap of 1000 ms or more, this tap starts a new run as its first tap
                // instead of being discarded.
                numberOfTaps = 1;
                lastTap = DateTime.Now;
            }
        }
    }
}

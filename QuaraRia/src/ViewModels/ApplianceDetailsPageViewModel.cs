/*
 * Shows one appliance received through navigation and lets the user go back. Initialize copies the
 * appliance from the navigation parameters into SelectedAppliance. The back command logs the
 * press, then navigates back while CanNavigate is held false.
 */
using System;
using System.Windows.Input;
using QuaraRia.Interfaces;
using QuaraRia.Model;

using MobileControls.Common.Utils;

using Prism.Navigation;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class ApplianceDetailsPageViewModel : BaseViewModel
    {
        private DirectAppliance _selectedAppliance;

        public ApplianceDetailsPageViewModel(INavigationService navigationService, IAPIService apiService)
            : base(navigationService)
        {
            BackButtonCommand = new Command(ExecuteBackButtonCommand);
        }

        public ICommand BackButtonCommand { get; set; }

        public DirectAppliance SelectedAppliance
        {
            get => _selectedAppliance;
            set => SetProperty(ref _selectedAppliance, value);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // When the key is missing, SelectedAppliance keeps its earlier value, which is null on
            // first load.
            if (parameters.ContainsKey("selectedAppliance"))
            {
                SelectedAppliance = parameters.GetValue<DirectAppliance>("selectedAppliance");
            }
        }

        private async void ExecuteBackButtonCommand(object obj)
        {
            Logger.LogEvent("User pressed the back button.", nameof(ExecuteBackButtonCommand), nameof(ApplianceDetailsPageViewModel), string.Empty);
            // CanNavigate acts as a guard, so a second tap while GoBackAsync is still running is
            // ignored.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Logger.LogEvent("Navigating back from ApplianceDetailsPageViewModel.", nameof(ExecuteBackButtonCommand), nameof(ApplianceDetailsPageViewModel), string.Empty);
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    // Failures are logged, not rethrown, because this async void handler has no
                    // caller to observe them.
                    Logger.LogException(ex, nameof(ExecuteBackButtonCommand), nameof(ApplianceDetailsPageViewModel), string.Empty);
                }
                finally
                {
                    // Reset in finally so the button works again even after a failed navigation.
                    CanNavigate = true;
                }
            }
        }
    }
}

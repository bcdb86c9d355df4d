/*
 * Shows the result of a successful appliance addition and offers two ways on. Initialize reads the
 * added appliance and the site id from the navigation parameters, and the two commands use them
 * for logging and for the next navigation. Close and "add another" both first remove the cached
 * AddApplianceRequest from Akavache's in-memory cache. Close then returns to the navigation root,
 * while "add another" opens AddApplianceVerifyPage for the same site. Each command runs only while
 * CanNavigate is true, clears it during its work and restores it in a finally block.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using Akavache;
using QuaraRia.Model;
using FFImageLoading;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class AddApplianceSuccessViewModel : BaseViewModel
    {
        private DirectAppliance _applianceDetails;

        /// <summary>
        /// Stays Guid.Empty unless Initialize finds a "siteId" parameter, and that value is what
        /// gets logged and passed on.
        /// </summary>
        private Guid _siteId;

        public AddApplianceSuccessViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
            AddApplianceCommand = new Command(ExecuteAddApplianceCommand);
        }

        public ICommand CloseCommand { get; set; }

        public ICommand AddApplianceCommand { get; set; }

        public DirectAppliance ApplianceDetails
        {
            get => _applianceDetails;
            set
            {
                SetProperty(ref _applianceDetails, value);
            }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // The null-conditional calls skip the preload quietly if the image service or the
                // resource lookup returns null.
                ImageService.Instance?.LoadCompiledResource("temp_circle")?.Preload();

                // A missing key leaves ApplianceDetails null, which is why the close log reads Id
                // and ZoneId through "?.".
                if (parameters.ContainsKey("applianceAdded"))
                {
                    ApplianceDetails = parameters.GetValue<DirectAppliance>("applianceAdded");
                }

                if (parameters.ContainsKey("siteId"))
                {
                    _siteId = parameters.GetValue<Guid>("siteId");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close button. Appliance Id: {ApplianceDetails?.Id}. Site Id: {_siteId}. Zone Id: {ApplianceDetails?.ZoneId}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Removes only the entry keyed by the type name, "AddApplianceRequest", so a
                    // new add flow does not start from the old request.
                    await BlobCache.InMemory.InvalidateObject<AddApplianceRequest>(typeof(AddApplianceRequest).Name);

                    await NavigationService.GoBackToRootAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    // Restoring the flag in finally keeps both buttons usable after a failed cache
                    // call or navigation.
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteAddApplianceCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the add another appliance button. Site Id: {_siteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await BlobCache.InMemory.InvalidateObject<AddApplianceRequest>(typeof(AddApplianceRequest).Name);

                    // Forwards the same site id, or Guid.Empty if none was received, so the next
                    // appliance is added to this site.
                    NavigationParameters navParam = new NavigationParameters { { "siteId", _siteId } };

                    await NavigationService.NavigateAsync("AddApplianceVerifyPage", navParam);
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

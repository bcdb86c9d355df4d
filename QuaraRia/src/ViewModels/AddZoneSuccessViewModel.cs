/*
 * Shows the result of adding a zone and decides where the next button leads. Initialize reads the
 * site id, the added zone and a flag telling whether the flow started from adding an appliance. It
 * then enlarges the zone's icon name and sets the button label from that flag. The next command
 * goes back, passing "fromZoneSuccess" only in the appliance case.
 */
using QuaraRia.Common.Constants;
using QuaraRia.Common.Utils;
using QuaraRia.Model;
using FFImageLoading;
using Prism.Navigation;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using MobileControls.Common.Utils;
using QuaraRia.Resx;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// AddZoneSuccessViewModel is view model for AddZoneSuccessView
    /// </summary>
    public class AddZoneSuccessViewModel : BaseViewModel
    {
        private DirectZone _zoneDetails;

        private Guid _siteId;

        /// <summary>
        /// False unless the caller passes "fromAddAppliance"; it chooses both the button label and
        /// the back parameters.
        /// </summary>
        private bool _fromAddAppliance = false;

        private string _nextButtonText = LanguageResources.NextUppercase;

        public AddZoneSuccessViewModel(INavigationService navigationService) : base(navigationService)
        {
            NextCommand = new Command(ExecuteNextCommand);
        }

        public ICommand NextCommand { get; set; }

        public string NextButtonText
        {
            get => _nextButtonText;
            set => SetProperty(ref _nextButtonText, value);
        }

        public DirectZone ZoneDetails {
            get => _zoneDetails;
            set => SetProperty(ref _zoneDetails, value);
        }
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // Warms FFImageLoading's cache for this image; the null-conditional calls make the
                // step do nothing if the service or loader is unavailable.
                FFImageLoading.ImageService.Instance?.LoadCompiledResource("temp_circle")?.Preload();

                if (parameters.ContainsKey("siteId"))
                {
                    _siteId = parameters.GetValue<Guid>("siteId");
                }

                if (parameters.ContainsKey("zoneAdded"))
                {
                    ZoneDetails = parameters.GetValue<DirectZone>("zoneAdded");
                    // Inserts "big_" after the third character, so "ic_sofa" becomes
                    // "ic_big_sofa"; a null icon or one shorter than three characters throws and
                    // is logged below, leaving the button label at its default.
                    ZoneDetails.Icon = ZoneDetails.Icon.Insert(3, "big_");
                }

                if (parameters.ContainsKey("fromAddAppliance"))
                {
                    _fromAddAppliance = parameters.GetValue<bool>("fromAddAppliance");
                }

                // NEXT when more of the appliance flow follows, DONE otherwise.
                NextButtonText = _fromAddAppliance ? LanguageResources.NextUppercase : LanguageResources.DoneUppercase;
            }
            catch (Exception ex)
            {
                ex.LogException();
            }
        }

        /// <summary>
        /// Method to handle the next button command
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (_fromAddAppliance)
                    {
                        var param = new NavigationParameters
                        {
                            { "fromZoneSuccess",  true }
                        };
                        "Navigating back from AddZoneSuccessViewModel.".LogEvent();
                        // The flag lets the previous page know it was returned to from this
                        // success page.
                        await NavigationService.GoBackAsync(param);
                    }
                    else
                    {
                        "Navigating back from AddZoneSuccessViewModel.".LogEvent();
                        await NavigationService.GoBackAsync();
                    }
                }
                catch (Exception ex)
                {
                    ex.LogException();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using QuaraRia.Resx;
using FFImageLoading;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// The view model for SetScheduleSuccessView
    /// </summary>
    public class SetScheduleSuccessViewModel : BaseViewModel
    {
        private string _detailedMessage;
        private string _scheduleName;
        private string _zoneNames;

        /// <summary>
        /// Instantiate
        /// </summary>
        /// <param name="navigationService">Service to handle navigation between views</param>
        public SetScheduleSuccessViewModel(INavigationService navigationService) : base(navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
        }

        /// <summary>
        /// Command to run when the Close button is clicked
        /// </summary>
        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// Detailed message to show the user
        /// </summary>
        public string DetailedMessage
        {
            get => _detailedMessage;
            set => SetProperty(ref _detailedMessage, value);
        }

        /// <summary>
        /// Triggered when the navigation attempt is finished
        /// </summary>
        /// <param name="parameters">Handles passing parameters between views when navigating</param>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // This has its own try so that a failed preload does not stop the message from
                // being built.
                try
                {
                    ImageService.Instance?.LoadCompiledResource("temp_circle")?.Preload();
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex, "Error preloading images", "SetScheduleSuccessViewModel");
                }

                if (parameters.ContainsKey("scheduleName"))
                {
                    _scheduleName = "'" + parameters.GetValue<string>("scheduleName") + "'";

                    // Without zoneNames, _zoneNames keeps its earlier value, which is null on
                    // first use.
                    if (parameters.ContainsKey("zoneNames"))
                    {
                        List<string> zoneNamesList = parameters.GetValue<List<string>>("zoneNames");

                        // A null list throws here, and the outer catch logs it, so DetailedMessage
                        // is never set.
                        if (zoneNamesList.Count > 1)
                        {
                            // Joins every name except the last with commas, then adds the last
                            // after " & ", e.g. ["Kitchen", "Hall", "Loft"] gives "Kitchen, Hall &
                            // Loft".
                            _zoneNames = string.Join(", ", zoneNamesList.ToArray(), 0, zoneNamesList.Count - 1)
                                         + " & " + zoneNamesList.LastOrDefault();
                        }
                        else
                        {
                            // One name is used as it is. An empty list gives null, which
                            // string.Format renders as empty text.
                            _zoneNames = zoneNamesList.FirstOrDefault();
                        }
                    }

                    DetailedMessage = string.Format(LanguageResources.ScheduleAppliedDetail, _scheduleName, _zoneNames);
                }
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, "Initialize", "SetScheduleSuccessViewModel");
            }
        }

        /// <summary>
        /// Close the page when the close icon is clicked
        /// </summary>
        /// <param name="obj">Passed from the ICommand interface. We do not use it.</param>
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent("User has pressed the close button. Navigating back from SetScheduleSuccessViewModel.",
                "ExecuteCloseCommand", "SetScheduleSuccessViewModel");

            if (CanNavigate)
            {
                // Blocks repeated taps from starting a second back navigation. The finally block
                // turns it back on even if navigation throws.
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex, "ExecuteCloseCommand", "SetScheduleSuccessViewModel");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}

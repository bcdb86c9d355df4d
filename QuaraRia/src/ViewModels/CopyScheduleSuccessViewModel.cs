/*
 * Builds the confirmation text shown after a schedule copy and sends the user back to the previous
 * page when it is closed. Initialize reads the source name from the "scheduleName" parameter and
 * an optional "scheduleNames" list, then formats both into the ScheduleCopiedDetail resource
 * string bound through DetailedMessage. The close command passes a flag back to the previous page
 * and uses the shared CanNavigate guard.
 */
using QuaraRia.Resx;
using FFImageLoading;
using FFImageLoading.Work;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class CopyScheduleSuccessViewModel : BaseViewModel
    {
        private string _detailedMessage;
        private string _scheduleName;
        private string _scheduleNames;

        public CopyScheduleSuccessViewModel(INavigationService navigationService) : base(navigationService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
        }

        public ICommand CloseCommand { get; set; }

        public string DetailedMessage
        {
            get => _detailedMessage;
            set => SetProperty(ref _detailedMessage, value);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // Preload resources
                ImageService.Instance
                    ?.LoadCompiledResource("temp_circle")
                    ?.Preload();

                // DetailedMessage is only set when "scheduleName" is present; otherwise it stays
                // at its previous value, null on first use.
                if (parameters.ContainsKey("scheduleName"))
                {
                    // The source name is wrapped in single quotes, so Kitchen becomes 'Kitchen'.
                    _scheduleName = $"'{parameters.GetValue<string>("scheduleName")}'";
                    // If "scheduleNames" is absent, _scheduleNames keeps its old value and the
                    // format fills that slot with it.
                    if (parameters.ContainsKey("scheduleNames"))
                    {
                        var scheduleNames = parameters.GetValue<System.Collections.Generic.List<string>>("scheduleNames");

                        // For ["A","B","C"], Join over indexes 0 to 1 gives "A, B", then " & C" is
                        // appended to give "A, B & C". An empty list takes the else branch, and
                        // FirstOrDefault gives null, which string.Format writes as empty.
                        if (scheduleNames.Count > 1)
                        {
                            // Seperate names with , and add & before last schedule name e.g Name1, Name2, Name3 & Name4
                            _scheduleNames = string.Join(", ", scheduleNames.ToArray(), 0, scheduleNames.Count - 1) + " & " + scheduleNames.LastOrDefault();
                        }
                        else
                        {
                            // Only one schedule has been selected so get only schedule
                            _scheduleNames = scheduleNames.FirstOrDefault();
                        }
                    }

                    // Set message to be displayed
                    DetailedMessage = string.Format(LanguageResources.ScheduleCopiedDetail, _scheduleName, _scheduleNames);
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the page still opens with whatever
                // message was already set.
                Logger.LogException(ex);
            }
        }

        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close button. Navigating back from {nameof(CopyScheduleSuccessViewModel)}.");

            // Clearing CanNavigate stops repeated taps from starting a second GoBackAsync while
            // one is pending, and the finally block turns it back on even if navigation throws.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters();

                    // The previous page receives true under the "UpdateSchedules" key.
                    param.Add("UpdateSchedules", true);

                    await NavigationService.GoBackAsync(param);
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

/*
 * Shows a confirmation message for resetting one day's schedule and returns the user's answer to
 * the previous page. Initialize reads the day index passed in, turns it into a localized day name
 * and formats the question. The button command later sends that same index back together with a
 * yes or no flag, so Initialize must have run for the returned index to mean anything.
 */
using QuaraRia.Resx;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System.Windows.Input;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class DialogMessageResetDayScheduleViewModel : BaseViewModel
    {
        #region fields

        /// <summary>
        /// Formatted confirmation text bound by the view; it is set only in Initialize.
        /// </summary>
        private string _messageText;
        /// <summary>
        /// Day index from the caller, 0 for Monday through 6 for Sunday, kept so it can be returned
        /// unchanged with the answer.
        /// </summary>
        private int _day;

        #endregion fields

        #region constructors

        public DialogMessageResetDayScheduleViewModel(INavigationService navigationService) : base(navigationService)
        {
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        }

        #endregion constructors

        #region commands

        public ICommand ButtonTappedCommand { get; set; }

        #endregion commands

        #region properties
        public string MessageText { get => _messageText; set => SetProperty(ref _messageText, value); }
        #endregion properties

        #region methods

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            if (parameters.ContainsKey("selectedDay"))
            {
                // The parameter is read as a short and widened into the int field. Values outside
                // 0 to 6 match no case below and leave dayText empty, so the message is formatted
                // with a blank day name.
                _day = parameters.GetValue<short>("selectedDay");
                var dayText = string.Empty;
                // Example: a selectedDay of 2 picks LanguageResources.Wednesday, which fills the
                // placeholder in the localized question below.
                switch (_day)
                {
                    case 0:
                        dayText = LanguageResources.Monday;
                        break;

                    case 1:
                        dayText = LanguageResources.Tuesday;
                        break;

                    case 2:
                        dayText = LanguageResources.Wednesday;
                        break;

                    case 3:
                        dayText = LanguageResources.Thursday;
                        break;

                    case 4:
                        dayText = LanguageResources.Friday;
                        break;

                    case 5:
                        dayText = LanguageResources.Saturday;
                        break;

                    case 6:
                        dayText = LanguageResources.Sunday;
                        break;
                }
                MessageText = string.Format(LanguageResources.AreYourSureYouWantToResetTheDaySchedule, dayText);
            }
        }

        /// <summary>
        /// Handles the button being tapped
        /// </summary>
        private async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                // Cleared for the duration of the navigation so a second tap is skipped by the
                // check above; the finally block restores it even when GoBackAsync throws.
                CanNavigate = false;
                try
                {
                    // The tap parameter decides the answer: text that parses as true means reset,
                    // while false or unparsable text leaves resetDay false and counts as cancel.
                    Logger.LogEvent($"User has pressed the {(bool.TryParse(obj.ToString(), out bool resetDay) && resetDay ? "reset day" : "cancel reset")} button. Day: {_day}.");
                    
                    var param = new NavigationParameters();
                    param.Add("resetDaySchedule", resetDay);
                    param.Add("selectedDay", _day);
                    await NavigationService.GoBackAsync(param);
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

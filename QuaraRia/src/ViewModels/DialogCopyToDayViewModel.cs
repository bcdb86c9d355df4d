/*
 * Backs a dialog where the user picks the other days a plan is copied to. Initialize reads the
 * source day from the "currentDay" parameter and seeds the selection with it. Each day tap toggles
 * a day in that selection and republishes it as Days. The copy command removes the source day and
 * returns a CopyToDaysPopupResult to the previous page. _dayList is the working selection, and
 * Days is a fresh snapshot of it built after each change. Cancel goes back with no parameters, and
 * both exits use the base CanNavigate flag to ignore repeat taps while navigation runs.
 */
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using QuaraRia.Model;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class DialogCopyToDayViewModel : BaseViewModel
    {
        #region --- Private Variables ---

        /// <summary>
        /// Source day from the caller; it sits in the selection so it shows as chosen, can never be
        /// toggled off, and is removed before the result is sent.
        /// </summary>
        private short _currentDay;
        /// <summary>
        /// Working selection in tap order: days are appended on select and removed on unselect, and
        /// the Contains check in the tap handler keeps taps from adding duplicates.
        /// </summary>
        private readonly List<short> _dayList = new List<short>();
        private ObservableCollection<short> _days = new ObservableCollection<short>();

        #endregion --- Private Variables ---

        #region --- Constructor ---

        /// <summary>
        /// Initializes new instance of the <see cref="DialogCopyToDayViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">navigation service</param>
        public DialogCopyToDayViewModel(INavigationService navigationService) : base(navigationService)
        {
            // Each command receives the bound command parameter as its object argument; only the
            // day command reads it.
            CancelCommand = new Command(ExecuteCancelCommand);
            CopyPlanCommand = new Command(ExecuteCopyPlanCommand);
            DaySelectedCommand = new Command(ExecuteDaySelectedCommand);
        }

        #endregion --- Constructor ---

        #region --- Public properties ---

        public ICommand CancelCommand { get; set; }

        public ICommand CopyPlanCommand { get; set; }

        public ICommand DaySelectedCommand { get; set; }

        /// <summary>
        /// Replaced wholesale rather than edited in place, so every change goes through SetProperty
        /// and raises the notice the view binds to.
        /// </summary>
        public ObservableCollection<short> Days
        {
            get { return _days; }
            set { SetProperty(ref _days, value); }
        }

        #endregion --- Public properties ---

        #region --- Public methods ---

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // Without "currentDay", _currentDay stays 0 and the selection stays empty; a
                // failed typed read is logged and also leaves it empty.
                if (parameters.ContainsKey("currentDay"))
                {
                    _currentDay = parameters.GetValue<short>("currentDay");
                    _dayList.Add(_currentDay);
                    Days = new ObservableCollection<short>(_dayList);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        #endregion Public methods

        #region --- Private Helpers ---

        /// <summary>
        /// Execute user pressing the cancel button.
        /// </summary>
        /// <param name="obj">object</param>
        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the cancel button.");

            // CanNavigate is cleared before awaiting and restored in finally, so a second tap
            // while the page pops is ignored and the flag comes back even if navigation throws.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.GoBackAsync();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Execute user pressing the Copy Plan button.
        /// </summary>
        /// <param name="obj">object</param>
        private async void ExecuteCopyPlanCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Drops the source day so the result lists only target days; e.g. with current
                    // day 2 and taps on 4 and 6, _dayList goes from [2, 4, 6] to [4, 6].
                    _dayList.Remove(_currentDay);
                    Logger.LogEvent($"User has pressed the copy plan button. Current Day: {_currentDay}. Days to copy to: {string.Join(", ", _dayList)}.");

                    // The caller gets this same list instance as ToDays, together with FromDay,
                    // under the "copyToDaysPopupResult" key.
                    var navigationParams = new NavigationParameters
                    {
                        { "copyToDaysPopupResult", new CopyToDaysPopupResult{ToDays = _dayList, FromDay = _currentDay} }
                    };
                    await NavigationService.GoBackAsync(navigationParams);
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

        /// <summary>
        /// Execute user pressing the day.
        /// </summary>
        /// <param name="obj">object</param>
        private void ExecuteDaySelectedCommand(object obj)
        {
            try
            {
                // The tapped parameter may arrive as a string or a number; a value that cannot
                // convert to short throws and is only logged.
                var day = Convert.ToInt16(obj);

                // Tapping the source day does nothing, so it always stays selected.
                if (day == _currentDay)
                {
                    return;
                }

                // Toggle: a chosen day is removed, otherwise it is appended; e.g. tapping 4 twice
                // leaves the list as it started.
                if (_dayList.Contains(day))
                {
                    _dayList.Remove(day);

                    if (IsAccessbilityEnabled)
                    {
                        // Screen readers hear the weekday text looked up by the raw day value,
                        // followed by the localized unselected word.
                        DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{Constants.ShortToWeekDayText[day]} {Resx.ScreenReaderLanguageResources.Unselected}");
                    }

                    Logger.LogEvent($"User unselected day {day}");
                }
                else
                {
                    _dayList.Add(day);

                    if (IsAccessbilityEnabled)
                    {
                        DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{Constants.ShortToWeekDayText[day]} {Resx.ScreenReaderLanguageResources.Selected}");
                    }

                    Logger.LogEvent($"User has selected day {day}.");
                }
                // A new collection is built from the list rather than editing Days, so the view is
                // notified through the property setter.
                Days = new ObservableCollection<short>(_dayList);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        #endregion --- Private Helpers ---
    }
}

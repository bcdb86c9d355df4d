/*
 * Drives a dialog where the user picks both the start time and the mode of a schedule period, then
 * hands the choice back to the page that opened it. Initialize reads the popup mode, period, day,
 * existing start times and first-period flag from the navigation parameters into private fields,
 * and seeds SelectedTime and SelectedMode from them. The select-time command opens the shared
 * CommonDialog with a time picker whose OK button writes back into SelectedTime, while the mode
 * command sets SelectedMode from a button number. Confirm rejects a start time that is already in
 * the list; otherwise it packs everything into an AddEditSchedulePeriodPopupResult and navigates
 * back with it. Every command checks and clears the inherited CanNavigate flag, so a tap while
 * another action is still running is ignored.
 */
using System;
using System.Collections.Generic;
using Prism.Navigation;
using Xamarin.Forms;
using System.Windows.Input;
using QuaraRia.Resx;
using QuaraRia.Model;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using MobileControls.Models;
using MobileControls.Model.ControlModels;
using System.Threading.Tasks;
using MobileControls.Common;
using Prism;
using MobileControls.Common.Utils;

namespace QuaraRia.ViewModels
{
    public class DialogSchedulePeriodModeAndTimeViewModel : BaseViewModel
    {
        /// <summary>
        /// The four commands are created once here for the view to bind to. DialogMessages supplies
        /// the warning texts that the select-time and confirm commands show.
        /// </summary>
        public DialogSchedulePeriodModeAndTimeViewModel(INavigationService navigationService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            SelectModeCommand = new Command(ExecuteSelectModeCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
            ConfirmPeriodCommand = new Command(ExecuteConfirmPeriodCommand);
            SelectTimeCommand = new Command(ExecuteSelectTimeCommand);
        }

        public ICommand SelectModeCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand ConfirmPeriodCommand { get; set; }
        public ICommand SelectTimeCommand { get; set; }

        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Holds the value whose whole minutes become the period start in
        /// ExecuteConfirmPeriodCommand. Every set also reformats SelectedTimeString, so 450 minutes
        /// shows as "07:30". The hh specifier takes only the hours component, so any whole days in
        /// the value are not shown.
        /// </summary>
        public TimeSpan SelectedTime
        {
            get { return _selectedTime; }
            set
            {
                SetProperty(ref _selectedTime, value);
                SelectedTimeString = value.ToString(@"hh\:mm");
                RaisePropertyChanged(nameof(SelectedTimeString));
            }
        }

        public string SelectedTimeString
        {
            get { return _selectedTimeString; }
            set
            {
                SetProperty(ref _selectedTimeString, value);
            }
        }
        /// <summary>
        /// Holds the mode as a short cast from ScheduleMode. It starts as Eco from its field
        /// initializer and is cast back to ScheduleMode when the result is built.
        /// </summary>
        public short SelectedMode
        {
            get { return _selectedMode; }
            set { SetProperty(ref _selectedMode, value); }
        }

        /// <summary>
        /// Parameters are read in a fixed order, so later ones win. Add mode first resets the time
        /// to 00:00, a passed period then replaces it with its own start time and mode, and a
        /// returned picker time overrides both. An exception is logged and swallowed, and any
        /// fields set before it keep their values.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("schedulePeriodTimePopupMode"))
                {
                    _schedulePeriodTimePopupMode = parameters.GetValue<SchedulePeriodTimePopupMode>("schedulePeriodTimePopupMode");
                    if (_schedulePeriodTimePopupMode == SchedulePeriodTimePopupMode.Add)
                    {
                        SelectedTime = TimeSpan.FromMinutes(0);
                    }
                }
                if (parameters.ContainsKey("selectedSchedulePeriod"))
                {
                    _selectedSchedulePeriod = parameters.GetValue<DirectSchedulePeriod>("selectedSchedulePeriod");
                    // StartTime is taken as minutes after midnight, so 450 gives 07:30.
                    SelectedTime = TimeSpan.FromMinutes(_selectedSchedulePeriod.StartTime);
                    SelectedMode = _selectedSchedulePeriod.Mode;
                }
                if (parameters.ContainsKey("selectedDay"))
                {
                    _selectedDay = parameters.GetValue<short>("selectedDay");
                }
                if (parameters.ContainsKey("existingTimesInSchedule"))
                {
                    // Replaces the default empty list. Without this key the duplicate check in
                    // ExecuteConfirmPeriodCommand never finds a match.
                    _existingTimesInSchedule = parameters.GetValue<List<short>>("existingTimesInSchedule");
                }
                if (parameters.ContainsKey("isFirstPeriod"))
                {
                    // When true, ExecuteSelectTimeCommand shows a message instead of opening the
                    // picker, so the start time can't be changed here; the mode command does not
                    // check this flag.
                    _isFirstPeriod = parameters.GetValue<bool>("isFirstPeriod");
                }

                //This is a special case of the time being returned in the parameters.
                if (parameters.ContainsKey("timePickerType"))
                {
                    var selectedTime = parameters.GetValue<TimeSpan>("selectedTime");
                    SelectedTime = selectedTime;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), nameof(DialogSchedulePeriodModeAndTimeViewModel));
            }
        }

        /// <summary>
        /// This should only be called when the time picker has closed.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // Only a return that carries the timePickerType key updates the time; other
                // returns to this page leave SelectedTime as it was.
                if (parameters.ContainsKey("timePickerType"))
                {
                    var selectedTime = parameters.GetValue<TimeSpan>("selectedTime");
                    SelectedTime = selectedTime;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), nameof(DialogSchedulePeriodModeAndTimeViewModel));
            }
        }

        /// <summary>
        /// CanNavigate stays false while the picker dialog is being opened, so repeated taps are
        /// ignored. The finally block restores it even when navigation throws.
        /// </summary>
        private async void ExecuteSelectTimeCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the select time button. Is First Period: {_isFirstPeriod}. Time to preselect: {SelectedTime}. Is Quarter Hour: false", nameof(ExecuteSelectTimeCommand), nameof(DialogSchedulePeriodModeAndTimeViewModel));

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    if (_isFirstPeriod)
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.EditSchedulePeriod_CannotEditStartTimeOfFirstPeriod, true);
                    }
                    else
                    {
                        TimePickerContent timePicker = CommonDialogContentTypes.GetTimePicker();
                        // Preselects the current value, so opening and then cancelling the picker
                        // leaves the time unchanged.
                        timePicker.SelectedTime = SelectedTime;

                        CommonDialogConfig dialogConfig = new CommonDialogConfig(timePicker, nameof(ExecuteSelectTimeCommand));

                        List<DialogButton> buttons = new List<DialogButton>();
                        // The Cancel button has no action, so closing with it keeps the previous
                        // SelectedTime.
                        buttons.Add(new DialogButton { ButtonText = LanguageResources.Cancel });
                        // OK casts the picker's value to TimeSpan and writes it through the
                        // SelectedTime setter, which also refreshes SelectedTimeString.
                        buttons.Add(new DialogButton
                        {
                            ButtonText = LanguageResources.OKUppercase,
                            ButtonAction = () => { SelectedTime = (TimeSpan)timePicker.SelectedTime; return Task.CompletedTask; },
                            Style = (Style)Application.Current.Resources["boldPurpleContextBottomButtonLabelNoHeight"]
                        });
                        dialogConfig.Buttons = buttons;
                        // CommonDialog reads its content and buttons from the commonDialogConfig
                        // parameter.
                        NavigationParameters param = new NavigationParameters { { "commonDialogConfig", dialogConfig } };
                        await NavigationService.NavigateAsync("CommonDialog", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSelectTimeCommand), nameof(DialogSchedulePeriodModeAndTimeViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Goes back with no parameters, so the opening page receives no
        /// AddEditSchedulePeriodPopupResult.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the cancel button.", nameof(ExecuteCancelCommand), nameof(DialogSchedulePeriodModeAndTimeViewModel));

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
        /// Converts the chosen time to whole minutes since midnight, truncating any seconds: 07:30
        /// gives 450. That number is checked against the existing start times before anything is
        /// returned.
        /// </summary>
        private async void ExecuteConfirmPeriodCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the confirm period button. Time already exists? {_existingTimesInSchedule.Contains((short)_selectedTime.TotalMinutes)}. Selected Time: {SelectedTime}. Mode : {((ScheduleMode)SelectedMode)}. Day: {_selectedDay}.", nameof(ExecuteConfirmPeriodCommand), nameof(DialogSchedulePeriodModeAndTimeViewModel));

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // A time already in the list only shows a warning and keeps the dialog open,
                    // so the user can pick again.
                    if (_existingTimesInSchedule.Contains((short)_selectedTime.TotalMinutes))
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.AddSchedulePeriod_StartTimeAlreadyExists, true);
                    }
                    else
                    {
                        // Carries the original period, which is null when none was passed,
                        // together with the new minutes, mode, day and popup mode.
                        AddEditSchedulePeriodPopupResult popupResult = new AddEditSchedulePeriodPopupResult
                        {
                            TimeSelectedInMinutes = (short)_selectedTime.TotalMinutes,
                            SchedulePeriodTimePopupMode = _schedulePeriodTimePopupMode,
                            SelectedSchedulePeriod = _selectedSchedulePeriod,
                            SelectedMode = (ScheduleMode)SelectedMode,
                            SelectedDay = _selectedDay
                        };
                        NavigationParameters param = new NavigationParameters { { "addEditSchedulePeriodPopupResult", popupResult } };
                        // The result travels back to the previous page under the
                        // addEditSchedulePeriodPopupResult key.
                        await NavigationService.GoBackAsync(param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteConfirmPeriodCommand), nameof(DialogSchedulePeriodModeAndTimeViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Runs synchronously, so CanNavigate is cleared only for the length of this call. The
        /// button number comes from the command parameter through Convert.ToInt32, so numbers and
        /// numeric strings both work. A value that fails to convert or matches no case is logged by
        /// the inner catch, and SelectedMode keeps its old value.
        /// </summary>
        private void ExecuteSelectModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    try
                    {

                        //Get the button number
                        int buttonSelected = Convert.ToInt32(obj);
                        Logger.LogEvent($"User has selected {((ScheduleMode)buttonSelected)} mode", nameof(ExecuteSelectModeCommand), nameof(DialogSchedulePeriodModeAndTimeViewModel));
                        

                        switch (buttonSelected)
                        {
                            case (int)ScheduleMode.Eco:
                                SelectedMode = (short)ScheduleMode.Eco;
                                // When accessibility is on, the new selection is announced through
                                // the platform screen reader service.
                                if (IsAccessbilityEnabled)
                                {
                                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{ScreenReaderLanguageResources.EcoMode} {ScreenReaderLanguageResources.Selected}");
                                }
                                break;
                            case (int)ScheduleMode.Comfort:
                                SelectedMode = (short)ScheduleMode.Comfort;
                                if (IsAccessbilityEnabled)
                                {
                                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{ScreenReaderLanguageResources.ConfortMode} {ScreenReaderLanguageResources.Selected}");
                                }
                                break;
                            case (int)ScheduleMode.Away:
                                SelectedMode = 0;
                                if (IsAccessbilityEnabled)
                                {
                                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{ScreenReaderLanguageResources.AwayMode} {ScreenReaderLanguageResources.Selected}");
                                }
                                break;
                            case (int)ScheduleMode.Shutdown:
                                SelectedMode = (short)ScheduleMode.Away;
                                if (IsAccessbilityEnabled)
                                {
                                    DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{ScreenReaderLanguageResources.OffMode} {ScreenReaderLanguageResources.Selected}");
                                }
                                break;
                            default:
                                throw new Exception($"Invalid override mode: {buttonSelected}.");
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, nameof(ExecuteSelectModeCommand), nameof(DialogSchedulePeriodModeAndTimeViewModel));
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        //Private fields and properties.
        private bool _isFirstPeriod;
        /// <summary>
        /// Defaults to an empty list, so Contains in the confirm command works even when the caller
        /// passes no existing times.
        /// </summary>
        private List<short> _existingTimesInSchedule = new List<short>();
        private SchedulePeriodTimePopupMode _schedulePeriodTimePopupMode;
        private short _selectedDay;
        private DirectSchedulePeriod _selectedSchedulePeriod;
        private TimeSpan _selectedTime;
        /// <summary>
        /// Matches the text of a zero SelectedTime until the setter first runs.
        /// </summary>
        private string _selectedTimeString = "00:00";
        private short _selectedMode = (short)ScheduleMode.Eco;
    }
}

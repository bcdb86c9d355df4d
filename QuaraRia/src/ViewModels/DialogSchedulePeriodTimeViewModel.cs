/*
 * Drives a dialog that picks only the start time of a schedule period for a given day, in either
 * add or edit popup mode. Initialize fills private fields and SelectedTime from the navigation
 * parameters. The select-time command opens the shared CommonDialog with a time picker whose OK
 * button writes back into SelectedTime. Confirm converts the time to minutes and refuses a value
 * already among the existing start times; otherwise it returns an AddEditSchedulePeriodPopupResult
 * to the previous page. Every command uses the inherited CanNavigate flag to keep navigations from
 * overlapping.
 */
using System;
using System.Collections.Generic;
using Prism.Navigation;
using Xamarin.Forms;
using System.Windows.Input;
using MobileControls.Models;
using QuaraRia.Resx;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using System.Threading.Tasks;
using QuaraRia.Model;
using Prism;
using QuaraRia.Common.Constants;
using MobileControls.Common;

namespace QuaraRia.ViewModels
{
    public class DialogSchedulePeriodTimeViewModel : BaseViewModel
    {
        /// <summary>
        /// DialogMessages provides the warning text shown when the chosen start time is already
        /// taken.
        /// </summary>
        public DialogSchedulePeriodTimeViewModel(INavigationService navigationService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            CancelCommand = new Command(ExecuteCancelCommand);
            ConfirmPeriodCommand = new Command(ExecuteConfirmPeriodCommand);
            SelectTimeCommand = new Command(ExecuteSelectTimeCommand);
        }

        public ICommand CancelCommand { get; set; }
        public ICommand ConfirmPeriodCommand { get; set; }
        public ICommand SelectTimeCommand { get; set; }

        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Every set also rewrites SelectedTimeString in hh:mm form and raises its change, so the
        /// bound label follows: 13 hours 5 minutes shows as "13:05".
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
        /// Later keys override earlier ones. Add mode resets the time to midnight, a passed period
        /// then sets it from its StartTime minutes, and a picker time under timePickerType wins
        /// over both. Failures are logged and swallowed, so fields read before the error keep their
        /// values.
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
                    // StartTime is minutes after midnight, so 1080 opens the dialog at 18:00.
                    SelectedTime = TimeSpan.FromMinutes(_selectedSchedulePeriod.StartTime);
                }
                if (parameters.ContainsKey("selectedDay"))
                {
                    _selectedDay = parameters.GetValue<short>("selectedDay");
                }
                if (parameters.ContainsKey("existingTimesInSchedule"))
                {
                    // Without this key the list stays empty and no start time is ever rejected as
                    // a duplicate.
                    _existingTimesInSchedule = parameters.GetValue<List<short>>("existingTimesInSchedule");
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
                Logger.LogException(ex, nameof(Initialize), nameof(DialogSchedulePeriodTimeViewModel));
            }
        }

        /// <summary>
        /// This should only be called when the clock has closed.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // Only a return that carries timePickerType changes the time; other returns leave
                // it alone.
                if (parameters.ContainsKey("timePickerType"))
                {
                    var selectedTime = parameters.GetValue<TimeSpan>("selectedTime");
                    SelectedTime = selectedTime;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), nameof(DialogSchedulePeriodTimeViewModel));
            }
        }

        /// <summary>
        /// There is no first-period check here, so the picker opens whenever CanNavigate allows. It
        /// starts at the current SelectedTime. Cancel has no action and keeps that time, while OK
        /// copies the picker value back through the SelectedTime setter.
        /// </summary>
        private async void ExecuteSelectTimeCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the select time button. Picker Type: {ETimePickerType.OneTime}. Time to preselect: {SelectedTime}. Is Quarter Hour: false", nameof(ExecuteSelectTimeCommand), nameof(DialogSchedulePeriodTimeViewModel));

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    TimePickerContent timePicker = CommonDialogContentTypes.GetTimePicker();
                    timePicker.SelectedTime = SelectedTime;

                    CommonDialogConfig dialogConfig = new CommonDialogConfig(timePicker, nameof(ExecuteSelectTimeCommand));

                    List<DialogButton> buttons = new List<DialogButton>();
                    buttons.Add(new DialogButton { ButtonText = LanguageResources.Cancel });
                    buttons.Add(new DialogButton
                    {
                        ButtonText = LanguageResources.OKUppercase,
                        ButtonAction = () => { SelectedTime = (TimeSpan)timePicker.SelectedTime; return Task.CompletedTask; },
                        Style = (Style)Application.Current.Resources["boldPurpleContextBottomButtonLabelNoHeight"]
                    });
                    dialogConfig.Buttons = buttons;
                    NavigationParameters param = new NavigationParameters { { "commonDialogConfig", dialogConfig } };
                    // CommonDialog takes its time picker and buttons from the commonDialogConfig
                    // parameter.
                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSelectTimeCommand), nameof(DialogSchedulePeriodTimeViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Goes back without a result, so the opening page receives no
        /// AddEditSchedulePeriodPopupResult.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the cancel button.", nameof(ExecuteCancelCommand), nameof(DialogSchedulePeriodTimeViewModel));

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
        /// The duplicate check and the result both use whole minutes since midnight, with seconds
        /// dropped by the short cast: 06:45 gives 405.
        /// </summary>
        private async void ExecuteConfirmPeriodCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    if (_existingTimesInSchedule.Contains((short)_selectedTime.TotalMinutes))
                    {
                        // Uses ?. because _selectedSchedulePeriod is null whenever Initialize
                        // received no selectedSchedulePeriod key.
                        Logger.LogEvent($"Start Time already exists. Selected Time: {_selectedTime}. Selected Day: {_selectedDay}. Mode: {_selectedSchedulePeriod?.Mode}.", nameof(ExecuteConfirmPeriodCommand), nameof(DialogSchedulePeriodTimeViewModel));
                        
                        await ShowSimpleDialogMessage(_dialogMessages.AddSchedulePeriod_StartTimeAlreadyExists, true);
                    }
                    else
                    {
                        Logger.LogEvent($"User has pressed the confirm period button. Selected Time: {_selectedTime}. Selected Day: {_selectedDay}. Mode: {_selectedSchedulePeriod?.Mode}.", nameof(ExecuteConfirmPeriodCommand), nameof(DialogSchedulePeriodTimeViewModel));
                        
                        // No mode is set here. The original period, null when none was passed,
                        // travels back with the new minutes, the day and the popup mode.
                        AddEditSchedulePeriodPopupResult popupResult = new AddEditSchedulePeriodPopupResult
                        {
                            TimeSelectedInMinutes = (short)_selectedTime.TotalMinutes,
                            SchedulePeriodTimePopupMode = _schedulePeriodTimePopupMode,
                            SelectedSchedulePeriod = _selectedSchedulePeriod,
                            SelectedDay = _selectedDay
                        };
                        NavigationParameters param = new NavigationParameters { { "addEditSchedulePeriodPopupResult", popupResult } };
                        await NavigationService.GoBackAsync(param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteConfirmPeriodCommand), nameof(DialogSchedulePeriodTimeViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        //Private fields and properties.
        private SchedulePeriodTimePopupMode _schedulePeriodTimePopupMode;        
        private short _selectedDay;        
        private DirectSchedulePeriod _selectedSchedulePeriod;
        private TimeSpan _selectedTime;
        /// <summary>
        /// Starts empty, so Contains in ExecuteConfirmPeriodCommand works when no list was passed.
        /// </summary>
        private List<short> _existingTimesInSchedule = new List<short>();
        private string _selectedTimeString = "00:00";
    }
}

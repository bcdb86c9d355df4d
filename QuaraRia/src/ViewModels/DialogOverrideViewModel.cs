/*
 * Backs a popup where the user picks an override mode and how long it lasts, for the whole site or
 * for one zone, and hands the choice back to the page that opened it. Initialize reads the launch
 * parameters. These fix the popup mode, may preset the override mode and zone, and may prefill the
 * duration and end time from the zone's current setting. The user then chooses a mode, a duration
 * from a context dialog, and a date and time through the shared CommonDialog pickers, whose
 * results return through OK button actions or through OnNavigatedTo. ExecuteConfirmPeriodCommand
 * turns mode plus duration into one ApplianceMode, refuses an end time already past in the site's
 * time zone, and goes back with an OverridePopupResult. All six commands share the CanNavigate
 * flag, so only one of them navigates at a time.
 */
using QuaraRia.Common.Constants;
using QuaraRia.Common.Utils;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// Holds the user's choices in bindable properties until one of the confirming commands packs
    /// them into an OverridePopupResult.
    /// </summary>
    public class DialogOverrideViewModel : BaseViewModel
    {
        /// <summary>
        /// Message set used for the past-end-time warning and the generic error dialog.
        /// </summary>
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Starting display text only; the constructor overwrites it through SelectedDate with the
        /// site-time date one hour ahead.
        /// </summary>
        private string _selectedDateString = DateTime.Today.ToString("dd MMMM yyyy");
        private bool _modeSelectionVisible;
        /// <summary>
        /// Holds an OverrideDuration cast to int; ExecuteConfirmPeriodCommand matches it against
        /// the casts of Continuous, UntilNextScheduleChange and UntilDate and throws on any other
        /// value.
        /// </summary>
        private int _selectedOverrideDuration = 0;
        /// <summary>
        /// Placeholder until the constructor sets SelectedTime, which rewrites this string.
        /// </summary>
        private string _selectedTimeString = "00:00";

        /// <summary>
        /// Only its year, month and day are used when the end time is built, so any time part
        /// carried in from a picker entry has no effect there.
        /// </summary>
        private DateTime _selectedDate;
        private TimeSpan _selectedTime;
        /// <summary>
        /// Target zone, read only in the two zone popup modes; in site mode it is never set but is
        /// still copied into the result.
        /// </summary>
        private Guid _zoneId;
        private OverrideMode _overrideMode;
        private OverridePopupMode _overridePopupMode;
        /// <summary>
        /// The zone's state as passed in at launch, used only by Initialize to prefill duration and
        /// end time.
        /// </summary>
        private DirectZoneSetting _currentZoneSetting;

        /// <summary>
        /// Defaults the end point to one hour from now in the site's time zone, so the date and
        /// time pickers open on a future time.
        /// </summary>
        public DialogOverrideViewModel(INavigationService navigationService, DialogMessages dialogMessages) : base(navigationService)
        {
            this._dialogMessages = dialogMessages;

            OpenContextCommand = new Command(ExecuteOpenContextCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
            ConfirmPeriodCommand = new Command(ExecuteConfirmPeriodCommand);
            SelectModeCommand = new Command(ExecuteSelectModeCommand);
            SelectTimeCommand = new Command(ExecuteSelectTimeCommand);
            SelectDateCommand = new Command(ExecuteSelectDateCommand);

            // UTC is converted to site time before the hour is added, so the default follows the
            // site's clock rather than the phone's. Example: site time 23:40:15 gives tomorrow's
            // date and 00:40.
            DateTime oneHourAhead = App.GetDateTimeForSiteTimeZone(DateTime.UtcNow).AddHours(1);
            var start = oneHourAhead.TimeOfDay;

            SelectedDate = oneHourAhead.Date;
            // Seconds are dropped so the default matches what the hh:mm display shows; 14:37:52
            // becomes 14:37:00.
            SelectedTime = new TimeSpan(start.Hours, start.Minutes, 0);
        }
        public ICommand OpenContextCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand ConfirmPeriodCommand { get; set; }
        public ICommand SelectModeCommand { get; set; }
        public ICommand SelectDateCommand { get; set; }
        public ICommand SelectTimeCommand { get; set; }
        /// <summary>
        /// Bound to the duration choice; it is changed by the context dialog items and by the
        /// prefill in Initialize.
        /// </summary>
        public int SelectedOverrideDuration
        {
            get { return _selectedOverrideDuration; }
            set { SetProperty(ref _selectedOverrideDuration, value); }
        }

        /// <summary>
        /// Setting the date also refreshes the formatted string used for display, so both bindings
        /// stay in step whichever path changes the date: constructor, Initialize, picker OK action
        /// or OnNavigatedTo.
        /// </summary>
        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                SetProperty(ref _selectedDate, value); // For binding
                SelectedDateString = value.ToString("dd MMMM yyyy"); // For displaying
                RaisePropertyChanged("SelectedDateString");
            }
        }

        public string SelectedDateString
        {
            get { return _selectedDateString; }
            set { SetProperty(ref _selectedDateString, value); }
        }

        /// <summary>
        /// Same pairing as SelectedDate: the TimeSpan serves logic and the picker, the hh:mm string
        /// the display. Only the hours and minutes parts appear, so 9 h 5 min shows as 09:05 and a
        /// day part would not be shown.
        /// </summary>
        public TimeSpan SelectedTime
        {
            get { return _selectedTime; }
            set
            {
                SetProperty(ref _selectedTime, value); // For binding
                SelectedTimeString = value.ToString(@"hh\:mm"); // For displaying
                RaisePropertyChanged("SelectedTimeString");
            }
        }

        public string SelectedTimeString
        {
            get { return _selectedTimeString; }
            set { SetProperty(ref _selectedTimeString, value); }
        }

        public OverrideMode OverrideMode
        {
            get { return _overrideMode; }
            set { SetProperty(ref _overrideMode, value); }
        }

        public OverridePopupMode OverridePopupMode
        {
            get { return _overridePopupMode; }
            set { SetProperty(ref _overridePopupMode, value); }
        }

        /// <summary>
        /// True only while the mode buttons are on show; set from the launch parameter and cleared
        /// once a non-timer mode is chosen.
        /// </summary>
        public bool ModeSelectionVisible
        {
            get { return _modeSelectionVisible; }
            set { SetProperty(ref _modeSelectionVisible, value); }
        }

        /// <summary>
        /// Without an overridePopupMode key nothing is read and every default from the constructor
        /// stays.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("overridePopupMode"))
                {
                    // The popup mode decides which other keys are read: site override reads
                    // overrideMode, plain zone override reads allowModeSelection and zoneId, and
                    // the preselected zone variant reads overrideMode, zoneId and, if present,
                    // currentZoneSetting.
                    OverridePopupMode = parameters.GetValue<OverridePopupMode>("overridePopupMode");
                    var allowModeSelection = false;
                    DateTime overrideDate;

                    switch (OverridePopupMode)
                    {
                        case OverridePopupMode.SiteOverride:
                            OverrideMode = parameters.GetValue<OverrideMode>("overrideMode");
                            break;
                        case OverridePopupMode.ZoneOverrride:
                            allowModeSelection = parameters.GetValue<bool>("allowModeSelection");
                            _zoneId = parameters.GetValue<Guid>("zoneId");
                            break;
                        case OverridePopupMode.ZoneOverrrideModePreselected:
                            OverrideMode = parameters.GetValue<OverrideMode>("overrideMode");
                            _zoneId = parameters.GetValue<Guid>("zoneId");

                            // Prefill happens only when the caller sends the zone's current
                            // setting; the duration comes from matching the zone's current
                            // appliance mode to the preset override mode. Example: Eco with
                            // current mode EcoTimed gives UntilDate and copies the cached end
                            // time, while current mode ComfortNow matches no branch under Eco and
                            // the duration keeps its value.
                            if (parameters.ContainsKey("currentZoneSetting"))
                            {
                                _currentZoneSetting = parameters.GetValue<DirectZoneSetting>("currentZoneSetting");

                                switch (OverrideMode)
                                {
                                    case OverrideMode.Away:

                                        if (_currentZoneSetting.CurrentMode == (int)ApplianceMode.AwayConstant)
                                        {
                                            SelectedOverrideDuration = (int)OverrideDuration.Continuous;
                                        }
                                        else if (_currentZoneSetting.CurrentMode == (int)ApplianceMode.AwayNow)
                                        {
                                            SelectedOverrideDuration = (int)OverrideDuration.UntilNextScheduleChange;
                                        }
                                        else if (_currentZoneSetting.CurrentMode == (int)ApplianceMode.AwayTimed)
                                        {
                                            SelectedOverrideDuration = (int)OverrideDuration.UntilDate;

                                            // The cached end time is cast to DateTime and
                                            // converted to site time before being split into date
                                            // and time, so the pickers show the end as the site
                                            // sees it. Any exception here is caught and logged at
                                            // the end of the method.
                                            var overrideCachedDate = (DateTime)_currentZoneSetting.OverrideDateTo;
                                            overrideDate = App.GetDateTimeForSiteTimeZone(overrideCachedDate);

                                            SelectedDate = overrideDate.Date;
                                            SelectedTime = overrideDate.TimeOfDay;
                                        }
                                        break;
                                    case OverrideMode.Eco:
                                        if (_currentZoneSetting.CurrentMode == (int)ApplianceMode.EcoConstant)
                                        {
                                            SelectedOverrideDuration = (int)OverrideDuration.Continuous;
                                        }
                                        else if (_currentZoneSetting.CurrentMode == (int)ApplianceMode.EcoNow)
                                        {
                                            SelectedOverrideDuration = (int)OverrideDuration.UntilNextScheduleChange;
                                        }
                                        else if (_currentZoneSetting.CurrentMode == (int)ApplianceMode.EcoTimed)
                                        {
                                            SelectedOverrideDuration = (int)OverrideDuration.UntilDate;

                                            var overrideCachedDate = (DateTime)_currentZoneSetting.OverrideDateTo;
                                            overrideDate = App.GetDateTimeForSiteTimeZone(overrideCachedDate);

                                            SelectedDate = overrideDate.Date;
                                            SelectedTime = overrideDate.TimeOfDay;
                                        }
                                        break;
                                    case OverrideMode.Comfort:
                                        if (_currentZoneSetting.CurrentMode == (int)ApplianceMode.ComfortConstant)
                                        {
                                            SelectedOverrideDuration = (int)OverrideDuration.Continuous;
                                        }
                                        else if (_currentZoneSetting.CurrentMode == (int)ApplianceMode.ComfortNow)
                                        {
                                            SelectedOverrideDuration = (int)OverrideDuration.UntilNextScheduleChange;
                                        }
                                        else if (_currentZoneSetting.CurrentMode == (int)ApplianceMode.ComfortTimed)
                                        {
                                            SelectedOverrideDuration = (int)OverrideDuration.UntilDate;

                                            var overrideCachedDate = (DateTime)_currentZoneSetting.OverrideDateTo;
                                            overrideDate = App.GetDateTimeForSiteTimeZone(overrideCachedDate);

                                            SelectedDate = overrideDate.Date;
                                            SelectedTime = overrideDate.TimeOfDay;
                                        }
                                        break;
                                }
                            }
                            break;
                        default:
                            // An unknown popup mode is thrown and caught just below, so it is only
                            // logged and the popup opens with defaults.
                            throw new Exception("Invalid override popup mode: " + OverridePopupMode.ToString());
                    }

                    // Only the plain zone mode can set this; the other modes leave the mode
                    // buttons hidden.
                    if (allowModeSelection)
                    {
                        ModeSelectionVisible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Initialize");
            }
        }

        /// <summary>
        /// Receives parameters when navigation lands on this popup, such as on return from a picker
        /// dialog, in addition to the OK button actions that set the same properties directly.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // The presence of timePickerType marks a return from the time picker; the value
                // itself is read from the selectedTime key.
                if (parameters.ContainsKey("timePickerType") == true)
                {
                    // Getting parameters from common dialog time picker
                    var newTime = parameters.GetValue<TimeSpan>("selectedTime");

                    SelectedTime = newTime;
                }

                // Getting parameters from common dialog date picker
                if (parameters.ContainsKey("pickerSelectedDate") == true)
                {
                    SelectedDate = parameters.GetValue<DateTime>("pickerSelectedDate");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo");
            }
        }

        /// <summary>
        /// Opens the shared CommonDialog with a date picker over a fixed list of dates. Clearing
        /// CanNavigate keeps a second tap from opening another dialog while this one is pushed; the
        /// finally restores it even when navigation throws.
        /// </summary>
        private async void ExecuteSelectDateCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the select date button. Date to preselect: {SelectedDate}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var datePicker = CommonDialogContentTypes.GetDatePicker();

                    // The list starts from today as given by the helper for the selected site's
                    // time zone.
                    DateTime currentHubDate = DateTimeHelper.GetDateTimeForHubOrSiteTimeZone(DateTime.Today.AddDays(0), App.TimeZoneForSelectedSite);

                    var dateCollection = new ObservableCollection<DateTime>();
                    // Offers 255 consecutive days from that start. Where a day matches the current
                    // selection, the SelectedDate value itself replaces the computed one, so the
                    // picker's selected item is one of its entries. If SelectedDate lies outside
                    // this window, no entry matches it.
                    for (var i = 0; i < 255; i++)
                    {
                        if (currentHubDate.AddDays(i).Date != SelectedDate.Date)
                            dateCollection.Add(currentHubDate.AddDays(i));
                        else
                            dateCollection.Add(SelectedDate);
                    }

                    datePicker.DateCollection = dateCollection;
                    datePicker.SelectedDate = SelectedDate;

                    var dialogConfig = new CommonDialogConfig(datePicker, "ExecuteSelectDateCommand");
                    // Cancel carries no action, so it leaves the date untouched; OK copies the
                    // picker's choice into SelectedDate, which also refreshes the display string.
                    dialogConfig.Buttons = new List<DialogButton>
                    {
                        // Cancel button on bottom
                        new DialogButton { ButtonText = LanguageResources.Cancel },
                        // OK button on bottom
                        new DialogButton { ButtonText = LanguageResources.OKUppercase, Style = (Style)Application.Current.Resources["boldPurpleContextBottomButtonLabelNoHeight"], ButtonAction = (() => { SelectedDate = (DateTime)datePicker.SelectedDate; return Task.CompletedTask; }) }
                    };

                    var param = new NavigationParameters();
                    // The dialog reads its configuration from the commonDialogConfig key.
                    param.Add("commonDialogConfig", dialogConfig);

                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteSelectDateCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Same pattern as the date command, with a time picker preset to SelectedTime and no list
        /// of values.
        /// </summary>
        private async void ExecuteSelectTimeCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the select time button. Time to preselect: {SelectedTime}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var timePicker = CommonDialogContentTypes.GetTimePicker();
                    timePicker.SelectedTime = SelectedTime;

                    var dialogConfig = new CommonDialogConfig(timePicker, "ExecuteSelectTimeCommand");
                    // Only OK writes the chosen TimeSpan back; closing with Cancel keeps the
                    // previous time.
                    dialogConfig.Buttons = new List<DialogButton>
                    {
                        // Cancel button on bottom
                        new DialogButton { ButtonText = LanguageResources.Cancel },
                        // OK button on bottom
                        new DialogButton { ButtonText = LanguageResources.OKUppercase, ButtonAction = (() => { SelectedTime = (TimeSpan)timePicker.SelectedTime; return Task.CompletedTask; }), Style = (Style)Application.Current.Resources["boldPurpleContextBottomButtonLabelNoHeight"] }
                    };

                    var param = new NavigationParameters();
                    param.Add("commonDialogConfig", dialogConfig);

                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteSelectTimeCommand");
                }
                finally { CanNavigate = true; }
            }
        }

        /// <summary>
        /// Offers the three durations in a context dialog. Each item's action only stores its
        /// OverrideDuration as an int; nothing is confirmed until ExecuteConfirmPeriodCommand runs.
        /// </summary>
        private async void ExecuteOpenContextCommand(object obj)
        {
            Logger.LogEvent("User has pressed the override duration button - opening options.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Initiate config object
                    var contextConfig = new ContextDialogConfig("ExecuteOpenContextCommand");

                    // Create list of buttons
                    var contextItems = new ObservableCollection<ContextDialogItem>();
                    contextItems.Add(new ContextDialogItem
                    {
                        Text = LanguageResources.Continuous,
                        Action = () =>
                        {
                            SelectedOverrideDuration = (int)OverrideDuration.Continuous;
                            return Task.CompletedTask;
                        }
                    });
                    contextItems.Add(new ContextDialogItem
                    {
                        Text = LanguageResources.UntilNextScheduleChange,
                        Action = () =>
                        {
                            SelectedOverrideDuration = (int)OverrideDuration.UntilNextScheduleChange;
                            return Task.CompletedTask;
                        }
                    });
                    contextItems.Add(new ContextDialogItem
                    {
                        Text = LanguageResources.UntilDate,
                        Action = () =>
                        {
                            SelectedOverrideDuration = (int)OverrideDuration.UntilDate;
                            return Task.CompletedTask;
                        }
                    });

                    // Add list of buttons to dialog
                    contextConfig.ContextItems = contextItems;

                    // Create parameters for the navigation - Content is required
                    var param = new NavigationParameters();
                    // The context dialog reads its configuration from the config key.
                    param.Add("config", contextConfig);

                    await NavigationService.NavigateAsync("CommonContextDialog", param);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Goes back without parameters, so the opening page receives no OverridePopupResult.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent("User has pressed the cancel button.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try { await NavigationService.GoBackAsync(); }
                finally { CanNavigate = true; }
            }
        }

        /// <summary>
        /// Maps the chosen mode and duration to a single ApplianceMode and returns it to the
        /// opening page.
        /// </summary>
        private async void ExecuteConfirmPeriodCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Zone id and popup mode are copied as they stand, whatever popup mode this
                    // is.
                    var overridePopupResult = new OverridePopupResult
                    {
                        ZoneId = _zoneId,
                        OverridePopupMode = OverridePopupMode
                    };

                    // Mode and duration form a 3 by 3 table: Continuous gives the Constant mode,
                    // UntilNextScheduleChange the Now mode and UntilDate the Timed mode of Eco,
                    // Comfort or Away. Any other mode or duration throws and ends in the error
                    // dialog below.
                    switch (_overrideMode)
                    {
                        case (OverrideMode.Eco):
                            switch (SelectedOverrideDuration)
                            {
                                case ((int)OverrideDuration.Continuous):
                                    overridePopupResult.Mode = ApplianceMode.EcoConstant;
                                    break;
                                case ((int)OverrideDuration.UntilNextScheduleChange):
                                    overridePopupResult.Mode = ApplianceMode.EcoNow;
                                    break;
                                case ((int)OverrideDuration.UntilDate):
                                    overridePopupResult.Mode = ApplianceMode.EcoTimed;

                                    // Only the timed modes get an end time, built from the picked
                                    // day plus hours and minutes. Example: a picked day with time
                                    // 18:30 gives that day at 18:30:00.
                                    overridePopupResult.OverrideDateTo = new DateTime(
                                        SelectedDate.Year, SelectedDate.Month, SelectedDate.Day,
                                        SelectedTime.Hours, SelectedTime.Minutes, 0); // Don't set seconds

                                    break;
                                default:
                                    throw new Exception($"Invalid override duration: {SelectedOverrideDuration}.");
                            }
                            break;
                        case (OverrideMode.Comfort):
                            switch (SelectedOverrideDuration)
                            {
                                case ((int)OverrideDuration.Continuous):
                                    overridePopupResult.Mode = ApplianceMode.ComfortConstant;
                                    break;
                                case ((int)OverrideDuration.UntilNextScheduleChange):
                                    overridePopupResult.Mode = ApplianceMode.ComfortNow;
                                    break;
                                case ((int)OverrideDuration.UntilDate):
                                    overridePopupResult.Mode = ApplianceMode.ComfortTimed;
                                    overridePopupResult.OverrideDateTo = new DateTime(
                                        SelectedDate.Year, SelectedDate.Month, SelectedDate.Day,
                                        SelectedTime.Hours, SelectedTime.Minutes, 0); // Don't set seconds
                                    break;
                                default:
                                    throw new Exception($"Invalid override duration: {SelectedOverrideDuration}.");
                            }
                            break;
                        case (OverrideMode.Away):
                            switch (SelectedOverrideDuration)
                            {
                                case ((int)OverrideDuration.Continuous):
                                    overridePopupResult.Mode = ApplianceMode.AwayConstant;
                                    break;
                                case ((int)OverrideDuration.UntilNextScheduleChange):
                                    overridePopupResult.Mode = ApplianceMode.AwayNow;
                                    break;
                                case ((int)OverrideDuration.UntilDate):
                                    overridePopupResult.Mode = ApplianceMode.AwayTimed;
                                    overridePopupResult.OverrideDateTo = new DateTime(
                                        SelectedDate.Year, SelectedDate.Month, SelectedDate.Day,
                                        SelectedTime.Hours, SelectedTime.Minutes, 0); // Don't set seconds
                                    break;
                                default:
                                    throw new Exception($"Invalid override duration: {SelectedOverrideDuration}.");
                            }
                            break;
                        default:
                            throw new Exception($"Invalid override mode: {(int)_overrideMode}.");
                    }
                    
                    // A timed result whose end lies before the current site time is refused with a
                    // warning, and the popup stays open. Because seconds are zeroed, the current
                    // minute already counts as past: at site time 10:15:30 a chosen 10:15 gives
                    // 10:15:00, which is earlier.
                    if(overridePopupResult.OverrideDateTo != null && overridePopupResult.OverrideDateTo < App.GetDateTimeForSiteTimeZone(DateTime.UtcNow))
                    {
                        Logger.LogEvent($"User has selected an override end date in the the past: {overridePopupResult.OverrideDateTo}");
                        await ShowSimpleDialogMessage(_dialogMessages.OverrideEndDateShouldBeInTheFuture, true);
                    }
                    else
                    {
                        // The result goes back under the overridePopupResult key, the same key
                        // ExecuteSelectModeCommand uses for the timer choice.
                        var param = new NavigationParameters();
                        param.Add("overridePopupResult", overridePopupResult);

                        Logger.LogEvent($"User has pressed the confirm period button. Override Mode Selected: {OverrideMode}. Duration: {(OverrideDuration)SelectedOverrideDuration}.");

                        await NavigationService.GoBackAsync(param);
                    }                    
                }
                catch (Exception ex)
                {
                    // Any exception from the mapping or navigation shows the generic error dialog
                    // before logging, and the popup stays open.
                    await ShowSimpleDialogMessage(_dialogMessages.ErrorApplyingOverride, true);
                    Logger.LogException(ex, "ExecuteConfirmPeriodCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Handles the mode buttons; the command parameter goes through Convert.ToInt32, so the
        /// view may pass the DialogButtonType value as a number or as a numeric string.
        /// </summary>
        private async void ExecuteSelectModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var buttonSelected = Convert.ToInt32(obj);

                    switch (buttonSelected)
                    {
                        // Timer needs no duration, so it returns at once with ApplianceMode.Timer
                        // and no end time.
                        case (int)DialogButtonType.Timer:
                            Logger.LogEvent("User has selected the timer button.");

                            var overridePopupResult = new OverridePopupResult
                            {
                                ZoneId = _zoneId,
                                Mode = ApplianceMode.Timer,
                                OverridePopupMode = OverridePopupMode
                            };

                            var param = new NavigationParameters();
                            param.Add("overridePopupResult", overridePopupResult);

                            await NavigationService.GoBackAsync(param);
                            break;
                        // Eco, Comfort and Away only record the mode and hide the buttons, leaving
                        // duration, date and time for ExecuteConfirmPeriodCommand.
                        case (int)DialogButtonType.Eco:
                            Logger.LogEvent("User has selected the eco button.");

                            // Set eco selection and show duration options
                            OverrideMode = OverrideMode.Eco;
                            ModeSelectionVisible = false;
                            break;
                        case (int)DialogButtonType.Comfort:
                            Logger.LogEvent("User has selected the comfort button.");

                            // Set comfort selection and show duration options
                            OverrideMode = OverrideMode.Comfort;
                            ModeSelectionVisible = false;
                            break;
                        case (int)DialogButtonType.Away:
                            Logger.LogEvent("User has selected the away button.");

                            // Set away selection and show duration options
                            OverrideMode = OverrideMode.Away;
                            ModeSelectionVisible = false;
                            break;
                        default:
                            // An unknown button value throws and shows the generic error dialog.
                            throw new Exception($"Invalid override mode: {buttonSelected}.");
                    }
                }
                catch (Exception ex)
                {
                    await ShowSimpleDialogMessage(_dialogMessages.ErrorApplyingOverride, true);
                    Logger.LogException(ex, "ExecuteSelectModeCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}

/*
 * Backs the page for viewing and editing one heating schedule's periods, one weekday at a time.
 * Initialize takes the schedule and keeps a snapshot of its periods for later resets.
 * OnNavigatedTo applies whatever result a popup or dialog returned: an added or edited period, a
 * day copied to other days, a day imported from another schedule, or a day reset. Each edit
 * changes DirectSchedule.DirectSchedulePeriods in place, sets the unsaved flag and rebuilds the
 * displayed list and gauge through LoadPeriodsForSelectedDay. Saving checks that every weekday has
 * a period, sends all periods to the API, updates the local Akavache cache and navigates back.
 */
using Acr.UserDialogs;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Model.AdviceModels;
using QuaraRia.Resx;
using QuaraRia.Services;
using Microsoft.AppCenter.Crashes;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Rg.Plugins.Popup.Contracts;
using Syncfusion.SfGauge.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// Commands share the inherited CanNavigate flag: each clears it while running and sets it
    /// again in a finally block, so a second tap during navigation is ignored instead of opening a
    /// second dialog.
    /// </summary>
    public class ScheduleDetailsPageViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;
        private bool _allowAddPeriod;
        /// <summary>
        /// Set from the "fromAdd" navigation parameter; when true, GoBack returns to the navigation
        /// root instead of the previous page.
        /// </summary>
        private bool _fromAdd = false;

        private DirectSchedule _directSchedule;
        private bool _hasPeriods;
        private bool _isRefreshing;
        /// <summary>
        /// Set by every method that changes the schedule's periods and never cleared here;
        /// ExecuteBackCommand reads it to decide whether to ask before leaving.
        /// </summary>
        private bool _hasUnsavedChanges = false;
        private ObservableCollection<DirectSchedulePeriod> _periods;
        /// <summary>
        /// Snapshot of the schedule's periods taken in Initialize; ResetScheduleForSelectedDay
        /// restores a day from it.
        /// </summary>
        private List<DirectSchedulePeriod> _originalDirectSchedulePeriods = new List<DirectSchedulePeriod>();
        private DirectSchedulePeriod _selectedSchedulePeriod;

        /// <summary>
        /// Bars for the day gauge, rebuilt by UpdateGauge after every reload.
        /// </summary>
        private List<LinearPointer> _periodPointers = new List<LinearPointer>();
        /// <summary>
        /// Weekday being shown, as the same short number stored in DirectSchedulePeriod.DayOfWeek;
        /// filters every per-day query in this class.
        /// </summary>
        private short _selectedDay = 0;
        /// <summary>
        /// Each command is bound to its handler here; the handlers are private and reached only
        /// through these commands or through popup results in OnNavigatedTo.
        /// </summary>
        public ScheduleDetailsPageViewModel(INavigationService navigationService,
                                            IAPIService apiService,
                                            DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            OpenWeeklySummaryCommand = new Command(ExecuteOpenWeeklySummaryCommand);
            DaySelectedCommand = new Command(ExecuteDaySelectedCommand);
            AddSchedulePeriodCommand = new Command(ExecuteAddSchedulePeriodCommand);
            BackCommand = new Command(ExecuteBackCommand);
            ChangePeriodCommand = new Command(ExecuteChangePeriodCommand);
            DeletePeriodCommand = new Command(ExecuteDeletePeriodCommand);
            ResetCommand = new Command(ExecuteResetCommand);
            CopyDayCommand = new Command(ExecuteCopyDayCommand);
            ImportDayCommand = new Command(ExecuteImportDayCommand);
            SaveCommand = new Command(ExecuteSaveCommand);
        }

        public ICommand OpenWeeklySummaryCommand { get; set; }
        public ICommand DaySelectedCommand { get; set; }
        public ICommand DeletePeriodCommand { get; set; }
        public ICommand ChangePeriodCommand { get; set; }
        public ICommand ResetCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand CopyDayCommand { get; set; }
        public ICommand ImportDayCommand { get; set; }
        public ICommand AddSchedulePeriodCommand { get; set; }
        public DirectSchedule DirectSchedule
        {
            get => _directSchedule;
            set => SetProperty(ref _directSchedule, value);
        }

        public List<DirectSchedulePeriod> OriginalDirectSchedulePeriods
        {
            get => _originalDirectSchedulePeriods;
            set => SetProperty(ref _originalDirectSchedulePeriods, value);
        }

        public DirectSchedulePeriod SelectedSchedulePeriod
        {
            get => _selectedSchedulePeriod;
            set => SetProperty(ref _selectedSchedulePeriod, value);
        }

        public ObservableCollection<DirectSchedulePeriod> Periods
        {
            get => _periods;
            set => SetProperty(ref _periods, value);
        }
        /// <summary>
        /// Screen reader prefix text bound by the view.
        /// </summary>
        public string StartsAtText => ScreenReaderLanguageResources.StartsAt;
        public string ForText => ScreenReaderLanguageResources.For;
        public List<LinearPointer> PeriodPointers
        {
            get => _periodPointers;
            set => SetProperty(ref _periodPointers, value);
        }
        public short SelectedDay
        {
            get => _selectedDay;
            set => SetProperty(ref _selectedDay, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public bool AllowAddPeriod
        {
            get => _allowAddPeriod;
            set => SetProperty(ref _allowAddPeriod, value);
        }
        public bool HasPeriods
        {
            get => _hasPeriods;
            set => SetProperty(ref _hasPeriods, value);
        }

        /// <summary>
        /// Runs before OnNavigatedTo on first arrival. The snapshot is built from what Clone
        /// returns, not from the live list, so later edits to the live list leave the snapshot as
        /// it was on arrival.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            if (parameters.ContainsKey("currentDay"))
                SelectedDay = parameters.GetValue<short>("currentDay");
            if (parameters.ContainsKey("selectedSchedule"))
            {
                DirectSchedule = parameters.GetValue<DirectSchedule>("selectedSchedule");
                // The reset snapshot is taken only when a schedule arrives, so it holds the
                // periods as they were when the page opened.
                OriginalDirectSchedulePeriods = new List<DirectSchedulePeriod>(DirectSchedule.DirectSchedulePeriods.Clone());
            }
        }

        /// <summary>
        /// Every popup that this page opens returns here with its result in the parameters. Each
        /// key is checked independently, so one navigation could carry several results; they are
        /// applied in the order written. CanNavigate is set true in finally, whatever happened,
        /// because the commands' own finally blocks may already have run when the popup opened.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("fromAdd"))
                {
                    _fromAdd = parameters.GetValue<bool>("fromAdd");
                }

                if (parameters.ContainsKey("selectedSchedule"))
                {
                    // The first display of periods happens here, not in Initialize, so the list is
                    // built once the page is shown.
                    LoadPeriodsForSelectedDay();
                }

                if (parameters.ContainsKey("copyToDaysPopupResult"))
                {
                    var copyToDaysPopupResult = parameters.GetValue<CopyToDaysPopupResult>("copyToDaysPopupResult");
                    // The popup's FromDay and ToDays drive the copy; the current SelectedDay is
                    // not used.
                    CopyCurrentDayPeriodsToSelectedDays(copyToDaysPopupResult.FromDay, copyToDaysPopupResult.ToDays);
                }

                if (parameters.ContainsKey("importFromSchedule"))
                {
                    var importFromSchedule = parameters.GetValue<DirectSchedule>("importFromSchedule");
                    ReplaceCurrentDayPeriodsWithPeriodsFromSelectedSchedule(importFromSchedule);
                }

                // The period popup reports whether it was opened to add or to edit; the mode
                // chooses between inserting a new period and changing the one picked in
                // ExecuteChangePeriodCommand.
                if (parameters.ContainsKey("addEditSchedulePeriodPopupResult"))
                {
                    var addEditSchedulePeriodPopupResult = parameters.GetValue<AddEditSchedulePeriodPopupResult>("addEditSchedulePeriodPopupResult");
                    switch (addEditSchedulePeriodPopupResult.SchedulePeriodTimePopupMode)
                    {
                        case SchedulePeriodTimePopupMode.Add:
                            InsertPeriodForSelectedDay(addEditSchedulePeriodPopupResult.SelectedDay, addEditSchedulePeriodPopupResult.TimeSelectedInMinutes, addEditSchedulePeriodPopupResult.SelectedMode);
                            // After the insert the day's count includes the new period, so the
                            // announcement gives that count as the period's number; e.g. a day
                            // that had three periods announces period 4.
                            if (IsAccessbilityEnabled)
                            {
                                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{ScreenReaderLanguageResources.Period} {DirectSchedule.DirectSchedulePeriods.Where(x => x.DayOfWeek == SelectedDay).Count()} {ScreenReaderLanguageResources.Added} " +
                                $"{ScreenReaderLanguageResources.And} {ScreenReaderLanguageResources.SetTo} {Constants.ShortToModeText[(short)addEditSchedulePeriodPopupResult.SelectedMode]} {ScreenReaderLanguageResources.At} {TimeSpan.FromMinutes(addEditSchedulePeriodPopupResult.TimeSelectedInMinutes)}");
                            }
                            break;
                        case SchedulePeriodTimePopupMode.Edit:
                            // SelectedSchedulePeriod is set by ExecuteChangePeriodCommand and
                            // cleared by day changes, reloads and the add command, so an edit
                            // result is applied only while a period is still selected.
                            if (SelectedSchedulePeriod != null)
                            {
                                // The announced number is the period's position plus one among the
                                // day's entries in the schedule list, counted after the update.
                                UpdateSelectedPeriod(addEditSchedulePeriodPopupResult.SelectedSchedulePeriod, addEditSchedulePeriodPopupResult.TimeSelectedInMinutes,
                                    addEditSchedulePeriodPopupResult.SelectedMode);
                                DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{ScreenReaderLanguageResources.Period} {DirectSchedule.DirectSchedulePeriods.Where(x => x.DayOfWeek == SelectedDay).ToList().IndexOf(addEditSchedulePeriodPopupResult.SelectedSchedulePeriod) + 1} " +
                                        $"{ScreenReaderLanguageResources.SetTo} {Constants.ShortToModeText[(short)addEditSchedulePeriodPopupResult.SelectedMode]} {ScreenReaderLanguageResources.At} {TimeSpan.FromMinutes(addEditSchedulePeriodPopupResult.TimeSelectedInMinutes)}");
                            }
                            break;
                    }
                }

                // The reset dialog returns both a confirmation flag and the day it was opened for;
                // the reset uses that day, not SelectedDay.
                if (parameters.ContainsKey("resetDaySchedule") && parameters.GetValue<bool>("resetDaySchedule"))
                {
                    ResetScheduleForSelectedDay(parameters.GetValue<short>("selectedDay"));
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);

            }
            finally
            {
                CanNavigate = true;
            }

        }


        /// <summary>
        /// The command parameter is converted with Convert.ToInt16, so a boxed number or a numeric
        /// string such as "3" both become day 3. The selected period is always cleared, but the
        /// list is rebuilt only when the day actually changes.
        /// </summary>
        private void ExecuteDaySelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    SelectedSchedulePeriod = null;
                    var dayOfWeek = Convert.ToInt16(obj);
                    Logger.LogEvent($"User has selected a day. Selected Day: {dayOfWeek}. Schedule Id: {DirectSchedule.Id}");

                    var changed = dayOfWeek != SelectedDay;
                    SelectedDay = dayOfWeek;
                    if (changed) LoadPeriodsForSelectedDay();
                    if (IsAccessbilityEnabled)
                    {
                        DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{Constants.ShortToWeekDayText[dayOfWeek]} {ScreenReaderLanguageResources.Selected}");
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// With unsaved changes it opens the shared CommonDialog with two buttons, discard (go
        /// back) and save (which goes back after a successful save); otherwise it goes straight
        /// back. The log line reads DirectSchedule.Id before the CanNavigate check.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the back button. Has unsaved changes: {_hasUnsavedChanges}. Schedule Id: {DirectSchedule.Id}");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (_hasUnsavedChanges)
                    {

                        var config = new CommonDialogConfig(LanguageResources.UnsavedChanges, LanguageResources.UnsavedChangesDetail, "", nameof(ExecuteBackCommand));
                        var configButtons = new List<DialogButton>
                        {
                            new DialogButton
                            {
                                ButtonText = LanguageResources.DiscardChanges, ButtonAction = async () => { await GoBack(); }
                            },
                            new DialogButton
                            {
                                ButtonText = LanguageResources.SaveChanges, ButtonAction = async () => { await SaveSchedulePeriods(); }
                            }
                        };

                        config.Buttons = configButtons;

                        var param = new NavigationParameters {
                            { "commonDialogConfig", config }
                        };

                        await NavigationService.NavigateAsync("CommonDialog", param);
                    }
                    else
                    {
                        await GoBack();
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// When the page was opened from the add flow, it unwinds to the navigation root; otherwise
        /// it returns one page with "returningFromSchedulePeriods" set so the previous page can
        /// tell where it came back from.
        /// </summary>
        private async Task GoBack()
        {
            if (_fromAdd)
            {
                await NavigationService.GoBackToRootAsync();
            }
            else
            {
                var param = new NavigationParameters {
                    { "returningFromSchedulePeriods", true }
                };
                Logger.LogEvent("Navigating back from ScheduleDetailsPageViewModel.");
                await NavigationService.GoBackAsync(param);
            }

        }

        /// <summary>
        /// Opens the weekly view with the schedule object itself, including any unsaved edits.
        /// </summary>
        private async void ExecuteOpenWeeklySummaryCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the open weekly summary button. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        { "selectedSchedule", _directSchedule }
                    };
                    await NavigationService.NavigateAsync("DialogScheduleWeeklyView", param);

                }
                catch (Exception e)
                {
                    Logger.LogException(e);

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the period popup in Add mode for the current day with the start times already used
        /// on that day, e.g. [360, 1020] for periods at 06:00 and 17:00. The result comes back
        /// through OnNavigatedTo.
        /// </summary>
        private async void ExecuteAddSchedulePeriodCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the add schedule period button. Selected day:{SelectedDay}. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    SelectedSchedulePeriod = null;
                    var existingTimesInSchedule = Periods.Select(x => x.StartTime).ToList();

                    var param = new NavigationParameters
                    {
                        { "selectedDay", SelectedDay },
                        { "schedulePeriodTimePopupMode", SchedulePeriodTimePopupMode.Add },
                        { "existingTimesInSchedule", existingTimesInSchedule }
                    };

                    await NavigationService.NavigateAsync("DialogSchedulePeriodModeAndTime", param);

                }
                catch (Exception e)
                {
                    Logger.LogException(e);

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the copy dialog with the current day; its CopyToDaysPopupResult is applied in
        /// OnNavigatedTo.
        /// </summary>
        private async void ExecuteCopyDayCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the copy day button. Selected day:{SelectedDay}. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        { "currentDay", SelectedDay }
                    };

                    await NavigationService.NavigateAsync("DialogCopyToDay", param);
                }
                catch (Exception e)
                {
                    Logger.LogException(e);

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens schedule selection in import mode for the same site, passing the current
        /// schedule's Id; the chosen schedule returns as "importFromSchedule".
        /// </summary>
        private async void ExecuteImportDayCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the import day button. Selected day:{SelectedDay}. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        { "selectScheduleMode", SelectScheduleMode.ImportSchedule },
                        { "siteId", DirectSchedule.SiteId },
                        { "currentScheduleId", DirectSchedule.Id }
                    };

                    await NavigationService.NavigateAsync("SelectSchedule", param);
                }
                catch (Exception e)
                {
                    Logger.LogException(e);

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the displayed periods for SelectedDay, sorted by start time in minutes from
        /// midnight. For each period it works out the time until the next one starts, or until 1440
        /// (midnight) for the last, and stores it as short text and as screen reader text. Only the
        /// first (earliest) period is shown as not deletable, and adding is allowed while the day
        /// has fewer than 8 periods and the schedule is not locked. Every edit method calls this
        /// after changing the schedule.
        /// </summary>
        private void LoadPeriodsForSelectedDay()
        {
            // The list is replaced with an empty one first, so the view is cleared even if the
            // rest of the method throws.
            Periods = new ObservableCollection<DirectSchedulePeriod>();
            SelectedSchedulePeriod = null;
            IsRefreshing = true;
            try
            {
                var dayPeriods = DirectSchedule.DirectSchedulePeriods.Where(x => x.DayOfWeek == SelectedDay).OrderBy(x => x.StartTime).ToList();

                for (var i = 0; i < dayPeriods.Count; i++)
                {
                    var time = TimeSpan.FromMinutes(dayPeriods[i].StartTime);
                    var day = TimeSpan.FromMinutes(1440);
                    var lastPeriod = i == dayPeriods.Count - 1;
                    int hours = 0;
                    int min = 0;

                    TimeSpan timeUntilNext;
                    if (lastPeriod)
                    {
                        // The last period runs to midnight. Example: a last start of 1320 (22:00)
                        // gives 1440 - 1320 = 120 minutes, so hours 2 and min 0.
                        timeUntilNext = day - time;
                        // Only a start of 0 on the last period makes a full 24-hour span, whose
                        // Days is 1 and Hours 0; this branch sets 24 hours directly instead.
                        if (timeUntilNext.Days == 1)
                        {
                            hours = 24;
                        }
                        else
                        {
                            timeUntilNext.Add(TimeSpan.FromMinutes(1));
                            hours = timeUntilNext.Hours;
                            min = timeUntilNext.Minutes;
                        }

                        // Hours and minutes are added only when greater than zero; e.g. 2 hours
                        // and 0 minutes gives "2" plus the hours resource followed by " :".
                        dayPeriods[i].FormattedTimeUntilForVoice = (hours > 0 ? $"{hours}{ScreenReaderLanguageResources.Hours}" : string.Empty)
                            + " :" + (min > 0 ? $" & {min}{ScreenReaderLanguageResources.Minutes}" : string.Empty);
                    }
                    else
                    {
                        // Example: starts of 360 and 1320 give 1320 - 360 = 960 minutes for the
                        // first period, so hours 16 and min 0.
                        var nextStartTime = TimeSpan.FromMinutes(dayPeriods[i + 1].StartTime);
                        timeUntilNext = nextStartTime - time;
                        if (timeUntilNext.Days == 1)
                        {
                            hours = 24;
                        }
                        else
                        {
                            timeUntilNext.Add(TimeSpan.FromMinutes(1));
                            hours = timeUntilNext.Hours;
                            min = timeUntilNext.Minutes;
                        }

                        dayPeriods[i].FormattedTimeUntilForVoice = (hours > 0 ? $"{hours}{ScreenReaderLanguageResources.Hours}" : string.Empty)
                            + " :" + (min > 0 ? $" & {min}{ScreenReaderLanguageResources.Minutes}" : string.Empty);
                    }


                    // Short on-screen form; 16 hours and 30 minutes gives "16h 30m", and 2 hours
                    // with no minutes gives "2h " with a trailing space.
                    var timeUntilText = (hours > 0 ? $"{hours}{"h"}" : string.Empty) + " " + (min > 0 ? $"{min}{"m"}" : string.Empty);

                    dayPeriods[i].FormattedTimeUntilNextPeriod = timeUntilText;
                    // Index 0 is the earliest period after sorting, so the day's first period is
                    // never shown as deletable; ExecuteDeletePeriodCommand enforces the same rule.
                    dayPeriods[i].AllowDelete = !DirectSchedule.IsLocked && i > 0;
                }
                HasPeriods = dayPeriods.Count > 0;
                // Caps a day at 8 periods; at 8 the add button is disabled.
                AllowAddPeriod = (!DirectSchedule.IsLocked) && dayPeriods.Count < 8;
                Periods = new ObservableCollection<DirectSchedulePeriod>(dayPeriods);
                UpdateGauge();
            }
            catch (Exception e)
            {
                Logger.LogException(e);

            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Builds one bar per displayed period, ending where the next period starts or at 1440 for
        /// the last, and coloured by the period's mode with a default colour for other modes.
        /// Example: periods at 360 (Eco) and 1320 (Comfort) give bars ending at 1320 in the Eco
        /// colour and 1440 in the Comfort colour.
        /// </summary>
        private void UpdateGauge()
        {
            try
            {
                var linearPointers = new List<LinearPointer>();
                for (var i = 0; i < Periods.Count; i++)
                {
                    var lastPeriod = i == Periods.Count - 1;
                    // Value is the end of the period, not its start; the gauge itself is not shown
                    // here.
                    linearPointers.Add(new BarPointer
                    {
                        Value = lastPeriod ? 1440 : Periods[i + 1].StartTime,
                        Color = Periods[i].Mode switch
                        {
                            (short)ScheduleMode.FrostProtection => Color.FromHex($"#E4385C"),
                            (short)ScheduleMode.Eco => Color.FromHex($"90A6CE"),
                            (short)ScheduleMode.Comfort => Color.FromHex($"85B987"),
                            _ => Color.FromHex($"868686")
                        },
                        CornerRadiusType =  lastPeriod ?  CornerRadiusType.BothCurve : CornerRadiusType.Start,
                        CornerRadius = 6,
                        Thickness = 12,

                    });
                }
                // After reversing, the list runs from the bar ending at 1440 down to the first
                // period's bar; in the example above it becomes [1440 Comfort, 1320 Eco].
                linearPointers.Reverse();
                PeriodPointers = linearPointers;
            }
            catch (Exception e)
            {
                Logger.LogException(e, "UpdateGauge", "ScheduleDetailsPageViewModel");
            }
        }

        /// <summary>
        /// Opens the period popup in Edit mode for the tapped period; nothing happens on a locked
        /// schedule, and the early return still runs the finally block, so CanNavigate is restored.
        /// </summary>
        private async void ExecuteChangePeriodCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (DirectSchedule.IsLocked)
                    {
                        return;
                    }

                    var schedulePeriod = (DirectSchedulePeriod)obj;
                    SelectedSchedulePeriod = schedulePeriod;
                    Logger.LogEvent($"User has pressed the change period button. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.  Period Start Time: {SelectedSchedulePeriod.StartTime}");

                    // The edited period's own start time is left out of the used times, so it can
                    // keep its current time.
                    var existingTimesInSchedule = Periods.Where(x => x != schedulePeriod).Select(x => x.StartTime).ToList();


                    var param = new NavigationParameters
                    {
                        { "selectedSchedulePeriod", schedulePeriod },
                        { "selectedDay", SelectedDay },
                        { "schedulePeriodTimePopupMode", SchedulePeriodTimePopupMode.Edit },
                        { "existingTimesInSchedule", existingTimesInSchedule },
                        { "isFirstPeriod", schedulePeriod == Periods[0] },
                    };

                    await NavigationService.NavigateAsync("DialogSchedulePeriodModeAndTime", param);
                }
                catch (Exception e)
                {
                    Logger.LogException(e);

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }



        /// <summary>
        /// Applies an Edit result from the period popup by changing the matching period's start
        /// time and mode in place within the schedule list, then rebuilds the display so the new
        /// time is re-sorted.
        /// </summary>
        private void UpdateSelectedPeriod(DirectSchedulePeriod selectedPeriod, short selectedTime, ScheduleMode selectedMode)
        {
            Logger.LogEvent($"Executing {nameof(UpdateSelectedPeriod)}. Selected Time:{selectedTime}. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}. Selected Mode: {selectedMode}.");
            var periodToUpdate = DirectSchedule.DirectSchedulePeriods.Find(x => x == selectedPeriod);
            periodToUpdate.StartTime = selectedTime;
            periodToUpdate.Mode = (short)selectedMode;
            _hasUnsavedChanges = true;
            LoadPeriodsForSelectedDay();
        }
        /// <summary>
        /// Replaces the given day's periods with copies from the snapshot taken in Initialize. The
        /// snapshot's entries are not added directly; what Clone returns is added, so later edits
        /// act on those objects rather than on the snapshot. Other days are left alone.
        /// </summary>
        private void ResetScheduleForSelectedDay(short selectedDay)
        {
            Logger.LogEvent($"Executing {nameof(ResetScheduleForSelectedDay)}. Selected Day: {SelectedDay}. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.");
            var currentPeriods = DirectSchedule.DirectSchedulePeriods.Where(x => x.DayOfWeek == selectedDay).ToList();
            var originalPeriods = OriginalDirectSchedulePeriods.Where(x => x.DayOfWeek == selectedDay).ToList();

            // The day's periods are collected into a list first because removing from
            // DirectSchedulePeriods while enumerating it directly would throw.
            foreach (var currentPeriod in currentPeriods)
            {
                DirectSchedule.DirectSchedulePeriods.Remove(currentPeriod);
            }
            foreach (var originalPeriod in originalPeriods)
            {
                DirectSchedule.DirectSchedulePeriods.Add(originalPeriod.Clone());
            }
            _hasUnsavedChanges = true;
            LoadPeriodsForSelectedDay();
        }

        /// <summary>
        /// For each target day, deletes that day's periods and adds new period objects copied from
        /// fromDay with DayOfWeek set to the target. Example: fromDay 1 with two periods and toDays
        /// [2, 3] leaves days 2 and 3 with two new periods each.
        /// </summary>
        private void CopyCurrentDayPeriodsToSelectedDays(short fromDay, List<short> toDays)
        {
            Logger.LogEvent($"Executing {nameof(CopyCurrentDayPeriodsToSelectedDays)}. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}. From day: {fromDay}. To Days: {string.Join(", ", toDays)}.");
            foreach (var day in toDays)
            {
                DirectSchedule.DirectSchedulePeriods.RemoveAll(x => x.DayOfWeek == day);

                // The source periods are read again on each pass, after the target day has been
                // cleared.
                var periodsToCopy = DirectSchedule.DirectSchedulePeriods.Where(x => x.DayOfWeek == fromDay).ToList();
                foreach (var toCopy in periodsToCopy)
                {
                    DirectSchedule.DirectSchedulePeriods.Add(new DirectSchedulePeriod
                    {
                        DayOfWeek = day,
                        Mode = toCopy.Mode,
                        ScheduleId = toCopy.ScheduleId,
                        StartTime = toCopy.StartTime
                    });
                }
            }

            _hasUnsavedChanges = true;
            LoadPeriodsForSelectedDay();
        }

        /// <summary>
        /// Swaps only SelectedDay's periods for those of the same weekday in another schedule;
        /// other days keep their periods. The copies take their ScheduleId from the source period,
        /// not from this schedule.
        /// </summary>
        private void ReplaceCurrentDayPeriodsWithPeriodsFromSelectedSchedule(DirectSchedule copyFromDirectSchedule)
        {
            Logger.LogEvent($"Executing {nameof(ReplaceCurrentDayPeriodsWithPeriodsFromSelectedSchedule)}. Site Id: {DirectSchedule?.SiteId}. From Schedule Id: {copyFromDirectSchedule.Id}. To Schedule Id: {DirectSchedule?.Id}");

            DirectSchedule.DirectSchedulePeriods.RemoveAll(x => x.DayOfWeek == SelectedDay);
            var periodsToCopy = copyFromDirectSchedule.DirectSchedulePeriods.Where(x => x.DayOfWeek == SelectedDay).ToList();
            foreach (var periodToCopy in periodsToCopy)
            {
                DirectSchedule.DirectSchedulePeriods.Add(new DirectSchedulePeriod
                {
                    DayOfWeek = SelectedDay,
                    Mode = periodToCopy.Mode,
                    ScheduleId = periodToCopy.ScheduleId,
                    StartTime = periodToCopy.StartTime
                });
            }


            _hasUnsavedChanges = true;
            LoadPeriodsForSelectedDay();
        }

        /// <summary>
        /// Adds an Add result from the popup as a new period owned by this schedule. It is appended
        /// to the end of the list; LoadPeriodsForSelectedDay sorts by start time when displaying.
        /// </summary>
        private void InsertPeriodForSelectedDay(short selectedDay, short selectedTime, ScheduleMode selectedMode)
        {
            Logger.LogEvent($"Executing {nameof(InsertPeriodForSelectedDay)}. Day Of Week: {selectedDay}. Time: {selectedTime}. Mode: {selectedMode}.  Schedule Id: {DirectSchedule?.Id}");
            var newPeriod = new DirectSchedulePeriod
            {
                DayOfWeek = selectedDay,
                StartTime = selectedTime,
                Mode = (short)selectedMode,
                ScheduleId = DirectSchedule.Id
            };

            _hasUnsavedChanges = true;
            DirectSchedule.DirectSchedulePeriods.Add(newPeriod);
            LoadPeriodsForSelectedDay();
        }
        /// <summary>
        /// Removes a tapped period unless the schedule is locked or the period is the day's
        /// earliest (Periods[0]), matching the AllowDelete flag set during reload. The announcement
        /// is built before removal so the period still has a position.
        /// </summary>
        private void ExecuteDeletePeriodCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (DirectSchedule.IsLocked)
                    {
                        return;
                    }

                    var periodToDelete = (DirectSchedulePeriod)obj;
                    if (periodToDelete == Periods[0])
                    {
                        return;
                    }

                    Logger.LogEvent($"User has pressed the delete period button. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.  Period start time: {periodToDelete?.StartTime}");

                    if (IsAccessbilityEnabled)
                    {
                        DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{ScreenReaderLanguageResources.Period} {DirectSchedule.DirectSchedulePeriods.Where(x => x.DayOfWeek == SelectedDay).ToList().IndexOf(periodToDelete) + 1} {ScreenReaderLanguageResources.Deleted}");
                    }

                    // Removes from the schedule's full list; the displayed Periods is rebuilt
                    // right after.
                    DirectSchedule.DirectSchedulePeriods.Remove(periodToDelete);

                    _hasUnsavedChanges = true;
                    LoadPeriodsForSelectedDay();
                }
                catch (Exception e)
                {
                    Logger.LogException(e);

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Only opens the confirmation dialog; the reset itself runs in OnNavigatedTo when the
        /// dialog returns "resetDaySchedule" set to true with the day.
        /// </summary>
        private async void ExecuteResetCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the reset button. Day Of Week: {SelectedDay}. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        { "selectedDay", SelectedDay }
                    };

                    await NavigationService.NavigateAsync("DialogMessageResetDaySchedule", param);
                }
                catch (Exception e)
                {
                    Logger.LogException(e);

                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// There is no catch here; SaveSchedulePeriods handles its own errors and this method only
        /// guards and restores CanNavigate.
        /// </summary>
        private async void ExecuteSaveCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the save button. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await SaveSchedulePeriods();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Saves the whole schedule, not only the current day. Without internet access it returns
        /// without saving or showing a message. It refuses to save while any weekday has no period,
        /// then calls the API, rewrites the cached schedule list and the site's cached zones so
        /// other pages read the new periods, and navigates back. Any exception, including a null
        /// SiteId when its Value is read, goes to HandleError with the update-failed message.
        /// </summary>
        private async Task SaveSchedulePeriods()
        {
            Logger.LogEvent($"Executing {nameof(SaveSchedulePeriods)}. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}.");

            IProgressDialog progressDialog = null;
            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    return;
                }

                // The loading dialog is disposed in finally, so it closes on every exit, including
                // the early returns.
                progressDialog = _dialogs.Loading(LanguageResources.Saving, maskType: MaskType.Black);

                //Ensure that every day has at least one time
                var missingDays = new List<string>();
                // Days 0 to 6 are cast to the Days enum; a day counts as missing when no period
                // has that DayOfWeek. With an empty period list all seven days are reported.
                for (int i = 0; i < 7; i++)
                {
                    if (DirectSchedule != null && DirectSchedule.DirectSchedulePeriods.All(x => x.DayOfWeek != i))
                    {
                        var day = (Days)i;
                        switch (day)
                        {
                            case Days.Monday:
                                missingDays.Add(LanguageResources.Monday);
                                break;
                            case Days.Tuesday:
                                missingDays.Add(LanguageResources.Tuesday);
                                break;
                            case Days.Wednesday:
                                missingDays.Add(LanguageResources.Wednesday);
                                break;
                            case Days.Thursday:
                                missingDays.Add(LanguageResources.Thursday);
                                break;
                            case Days.Friday:
                                missingDays.Add(LanguageResources.Friday);
                                break;
                            case Days.Saturday:
                                missingDays.Add(LanguageResources.Saturday);
                                break;
                            case Days.Sunday:
                                missingDays.Add(LanguageResources.Sunday);
                                break;
                        }
                    }
                }

                if (missingDays.Any())
                {
                    var resetDaysMessageBox = _dialogMessages.CouldNotUpdateSchedule_DayMissingSchedule;
                    // The missing day names are joined into the detail text, e.g. two missing days
                    // give their two names separated by ", ".
                    resetDaysMessageBox.Detail = string.Format(LanguageResources.AllDaysMustHaveOneScheduleDetail, string.Join(", ", missingDays));
                    await ShowSimpleDialogMessage(resetDaysMessageBox);
                    return;
                }

                Logger.LogEvent($"Calling API to update schedule periods. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}");
                // Sends every period of the schedule in one request; the cache is touched only
                // after this call succeeds.
                await _apiService.UpdateSchedulePeriods(new UpdateSchedulePeriodsRequest
                {
                    SiteId = DirectSchedule.SiteId.Value,
                    ScheduleId = DirectSchedule.Id,
                    Periods = DirectSchedule.DirectSchedulePeriods

                });

                //In order to keep from having to do this again, this is the MVP way to update the next page when it loads back.  Lots of room for improvement here.
                Logger.LogEvent($"Successfully returned from API.  Updating cache. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}");
                // A missing or unreadable "Schedules" entry is turned into an empty list by Catch,
                // so the save continues. The cached entry with this schedule's Id is removed and
                // the edited schedule is appended, keeping one entry per Id.
                var copiedSchedules = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));
                var schedules = copiedSchedules ?? new List<DirectSchedule>();
                schedules = schedules.Where(x => x.Id != DirectSchedule.Id).ToList();
                schedules.Add(DirectSchedule);
                await BlobCache.LocalMachine.InsertObject("Schedules", schedules);

                // Zones are cached per site under "Zones" plus the site Id, e.g. site 12 uses
                // "Zones12"; a missing entry also becomes an empty list.
                var copiedZones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>(string.Format("Zones{0}", DirectSchedule.SiteId.Value)).Catch(Observable.Return(new List<DirectZone>()));
                var zones = copiedZones ?? new List<DirectZone>();
                // Every cached zone whose setting points at this schedule gets the edited schedule
                // object, and the whole zone list is written back.
                var scheduleZones = zones.Where(x => x.DirectZoneSetting.ScheduleId == DirectSchedule.Id).ToList();
                foreach (var item in scheduleZones)
                {
                    item.DirectZoneSetting.DirectSchedule = DirectSchedule;
                }

                await BlobCache.LocalMachine.InsertObject(string.Format("Zones{0}", DirectSchedule.SiteId.Value), zones);

                Logger.LogEvent($"Local storage updated successfully. Site Id: {DirectSchedule?.SiteId}. Schedule Id: {DirectSchedule?.Id}");
                // Navigation back happens only after the API call and both cache writes succeed;
                // on failure the page stays open with the error shown.
                await GoBack();
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(SaveSchedulePeriods), nameof(ScheduleDetailsPageViewModel), _dialogMessages.CouldNotUpdateSchedule);
            }
            finally
            {
                progressDialog?.Dispose();
                progressDialog = null;
            }
        }
    }
}

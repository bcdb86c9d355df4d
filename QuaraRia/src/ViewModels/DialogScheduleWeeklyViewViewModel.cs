/*
 * Shows a read-only weekly view of one schedule as seven bar gauges, one per day. Navigation hands
 * in the schedule, and Initialize copies its name and periods into bindable properties. It then
 * calls UpdateGauges, which calls GetPointersForDay once per day index to replace each day's
 * pointer list. Each pointer is a coloured bar built from one period's start and the next period's
 * start. The close command navigates back and uses CanNavigate to block overlapping navigation.
 */
using QuaraRia.Common.Constants;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using Prism.Navigation;
using MobileControls.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Syncfusion.SfGauge.XForms;

namespace QuaraRia.ViewModels
{
  public class DialogScheduleWeeklyViewViewModel : BaseViewModel
  {
    #region Private members

    DirectSchedule _directSchedule;
    string _title;
    /// <summary>
    /// Starts empty so GetPointersForDay and the bindings see an empty list, not null, before
    /// Initialize sets a schedule.
    /// </summary>
    private List<DirectSchedulePeriod> _directSchedulePeriods = new List<DirectSchedulePeriod>();
    /// <summary>
    /// Each day's list starts empty, so that day's gauge has no bars until UpdateGauges assigns it.
    /// </summary>
    private List<LinearPointer> _periodPointersFri = new List<LinearPointer>();
    private List<LinearPointer> _periodPointersMon = new List<LinearPointer>();
    private List<LinearPointer> _periodPointersSat = new List<LinearPointer>();
    private List<LinearPointer> _periodPointersSun = new List<LinearPointer>();
    private List<LinearPointer> _periodPointersThurs = new List<LinearPointer>();
    private List<LinearPointer> _periodPointersTue = new List<LinearPointer>();
    private List<LinearPointer> _periodPointersWed = new List<LinearPointer>();

    #endregion Private members

    #region Constructor

    public DialogScheduleWeeklyViewViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages)
      : base(navigationService)
    {
      CloseCommand = new Command(ExecuteCloseCommand);
    }

    #endregion Constructor

    #region Properties

    public ICommand CloseCommand { get; set; }

    public DirectSchedule DirectSchedule
    {
      get => _directSchedule;
      set => SetProperty(ref _directSchedule, value);
    }

    public string Title
    {
      get => _title;
      set => SetProperty(ref _title, value);
    }

    public List<DirectSchedulePeriod> DirectSchedulePeriods
    {
      get { return _directSchedulePeriods; }
      set { SetProperty(ref _directSchedulePeriods, value); }
    }

    public List<LinearPointer> PeriodPointersMon
    {
      get { return _periodPointersMon; }
      set { SetProperty(ref _periodPointersMon, value); }
    }

    public List<LinearPointer> PeriodPointersTue
    {
      get { return _periodPointersTue; }
      set { SetProperty(ref _periodPointersTue, value); }
    }

    public List<LinearPointer> PeriodPointersWed
    {
      get { return _periodPointersWed; }
      set { SetProperty(ref _periodPointersWed, value); }
    }

    public List<LinearPointer> PeriodPointersThurs
    {
      get { return _periodPointersThurs; }
      set { SetProperty(ref _periodPointersThurs, value); }
    }

    public List<LinearPointer> PeriodPointersFri
    {
      get { return _periodPointersFri; }
      set { SetProperty(ref _periodPointersFri, value); }
    }

    public List<LinearPointer> PeriodPointersSat
    {
      get { return _periodPointersSat; }
      set { SetProperty(ref _periodPointersSat, value); }
    }

    public List<LinearPointer> PeriodPointersSun
    {
      get { return _periodPointersSun; }
      set { SetProperty(ref _periodPointersSun, value); }
    }

    #endregion Properties

    #region Public methods

    public override void Initialize(INavigationParameters parameters)
    {
      base.Initialize(parameters);

      // Without the "selectedSchedule" key nothing is set and every day's gauge stays empty.
      if (parameters.ContainsKey("selectedSchedule"))
      {
        DirectSchedule = parameters.GetValue<DirectSchedule>("selectedSchedule");
        // The gauges are built from this list and not read straight from DirectSchedule.
        DirectSchedulePeriods = new List<DirectSchedulePeriod>(DirectSchedule.DirectSchedulePeriods.Clone());
        Title = DirectSchedule.ScheduleName;
        UpdateGauges();
      }
    }

    #endregion Public methods

    #region Command handlers

    private async void ExecuteCloseCommand(object obj)
    {
      Logger.LogEvent($"User has pressed the close button. {DirectSchedule?.Id}.", nameof(ExecuteCloseCommand), nameof(DialogScheduleWeeklyViewViewModel), "", "D:\\a\\1\\s\\QuaraRia\\Code\\QuaraRia\\QuaraRia\\ViewModels\\DialogScheduleWeeklyViewViewModel.cs");

      // A second tap while GoBackAsync is still running finds CanNavigate false and does nothing,
      // so the dialog is not popped twice.
      if (CanNavigate)
      {
        CanNavigate = false;

        try
        {
          await NavigationService.GoBackAsync();
        }
        catch (Exception e)
        {
          Logger.LogException(e, nameof(ExecuteCloseCommand), nameof(DialogScheduleWeeklyViewViewModel), "", "D:\\a\\1\\s\\QuaraRia\\Code\\QuaraRia\\QuaraRia\\ViewModels\\DialogScheduleWeeklyViewViewModel.cs");
        }
        finally
        {
          // This runs after success or a logged failure, so the close button works again either
          // way.
          CanNavigate = true;
        }
      }
    }

    #endregion Command Handlers

    #region Helper functions

    private void UpdateGauges()
    {
      // If one day throws, only the exception is logged. Days assigned before it keep their new
      // lists and later days keep their old ones.
      try
      {
        // Day indexes 0 to 6 map in order to Monday through Sunday and must match the DayOfWeek
        // values in the periods.
        PeriodPointersMon = GetPointersForDay(0);
        PeriodPointersTue = GetPointersForDay(1);
        PeriodPointersWed = GetPointersForDay(2);
        PeriodPointersThurs = GetPointersForDay(3);
        PeriodPointersFri = GetPointersForDay(4);
        PeriodPointersSat = GetPointersForDay(5);
        PeriodPointersSun = GetPointersForDay(6);
      }
      catch (Exception ex)
      {
        Logger.LogException(ex, nameof(UpdateGauges), nameof(DialogScheduleWeeklyViewViewModel), "", "D:\\a\\1\\s\\QuaraRia\\Code\\QuaraRia\\QuaraRia\\ViewModels\\DialogScheduleWeeklyViewViewModel.cs");
      }
    }

    private List<LinearPointer> GetPointersForDay(short selectedDay)
    {
      List<LinearPointer> linearPointers = new List<LinearPointer>();
      // Sorting by StartTime makes each period end where the next one in the list begins. The bar
      // values depend on this order.
      List<DirectSchedulePeriod> periodForSelectedDay =
          DirectSchedulePeriods.Where(x => x.DayOfWeek == selectedDay)
          .OrderBy(x => x.StartTime).ToList();

      for (int i = 0; i < periodForSelectedDay.Count; i++)
      {
        // For a day with periods starting at 0, 360 and 1080, the bar values are 360, 1080 and
        // 1440. Only the 1080 bar counts as the last period and gets rounded ends.
        bool isLastPeriod = i == periodForSelectedDay.Count - 1;

        var pointer = new BarPointer()
        {
          Value = (!isLastPeriod)
            ? periodForSelectedDay[i + 1].StartTime
            : 1440,
          Color = periodForSelectedDay[i].Mode == 2
           ? Color.FromHex("#E4385C")
            : periodForSelectedDay[i].Mode == 0
                ? Color.FromHex("90A6CE")
                : periodForSelectedDay[i].Mode == 1
                    ? Color.FromHex("85B987")
                    : Color.FromHex("868686"),
        CornerRadiusType = isLastPeriod ? CornerRadiusType.BothEnds : CornerRadiusType.Start,
          CornerRadius = 6d,
          Thickness = 12,
        };
        linearPointers.Add(pointer);
      }

      // After reversing, the list runs from the largest Value down to the smallest. In the example
      // it becomes 1440, 1080, 360. A day with no periods returns an empty list.
      linearPointers.Reverse();
      return linearPointers;
    }

    #endregion Helper functions
  }
}

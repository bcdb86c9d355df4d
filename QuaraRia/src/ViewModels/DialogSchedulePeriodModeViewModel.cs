/*
 * Drives a dialog that picks only the mode of an existing schedule period. Initialize stores the
 * period passed under selectedSchedulePeriod. Pressing a mode button returns that same period,
 * with the chosen ScheduleMode, to the previous page inside an EditScheduleModePopupResult; cancel
 * goes back with nothing. Both commands share the inherited CanNavigate flag, so a second tap
 * during navigation is ignored.
 */
using System;
using Prism.Navigation;
using Xamarin.Forms;
using System.Windows.Input;
using MobileControls.Common.Utils;
using QuaraRia.Resx;
using QuaraRia.Model;
using QuaraRia.Common.Constants;

namespace QuaraRia.ViewModels
{
    public class DialogSchedulePeriodModeViewModel : BaseViewModel
    {
        public DialogSchedulePeriodModeViewModel(INavigationService navigationService) : base(navigationService)
        {
            SelectModeCommand = new Command(ExecuteSelectModeCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
        }

        public ICommand SelectModeCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("selectedSchedulePeriod"))
                {
                    // Stays null when the key is missing and is still passed back unchanged in the
                    // result.
                    _selectedSchedulePeriod = parameters.GetValue<DirectSchedulePeriod>("selectedSchedulePeriod");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), nameof(DialogSchedulePeriodModeViewModel));
            }
        }

        /// <summary>
        /// Returns without parameters, so the opener gets no EditScheduleModePopupResult.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the cancel button.", nameof(ExecuteCancelCommand), nameof(DialogSchedulePeriodModeViewModel));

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
        /// A valid button closes this dialog at once: the number from Convert.ToInt32 picks the
        /// mode, which goes straight into the result. An unknown number throws before the result is
        /// built, is logged, and leaves the dialog open.
        /// </summary>
        private async void ExecuteSelectModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    //Get the button number
                    int buttonSelected = Convert.ToInt32(obj);
                    ScheduleMode mode = ScheduleMode.Eco;

                    switch (buttonSelected)
                    {
                        case (int)ScheduleMode.Eco:
                            Logger.LogEvent("User has selected a eco mode.", nameof(ExecuteSelectModeCommand), nameof(DialogSchedulePeriodModeViewModel));
                            mode = ScheduleMode.Eco;
                            break;
                        case (int)ScheduleMode.Comfort:
                            Logger.LogEvent("User has selected a comfort mode.", nameof(ExecuteSelectModeCommand), nameof(DialogSchedulePeriodModeViewModel));
                            mode = ScheduleMode.Comfort;
                            break;
                        case (int)ScheduleMode.Away:
                            Logger.LogEvent("User has selected a away mode.", nameof(ExecuteSelectModeCommand), nameof(DialogSchedulePeriodModeViewModel));
                            mode = ScheduleMode.Away;
                            break;
                        case (int)ScheduleMode.Shutdown:
                            Logger.LogEvent("User has selected a off mode.", nameof(ExecuteSelectModeCommand), nameof(DialogSchedulePeriodModeViewModel));
                            mode = ScheduleMode.Shutdown;
                            break;
                        default:
                            throw new Exception("Invalid override mode: " + buttonSelected);
                    }

                    // Sent back under the editScheduleModePopupResult key for the opening page to
                    // read.
                    EditScheduleModePopupResult popupResult = new EditScheduleModePopupResult();
                    popupResult.SelectedSchedulePeriod = _selectedSchedulePeriod;
                    popupResult.Mode = mode;
                    NavigationParameters param = new NavigationParameters { { "editScheduleModePopupResult", popupResult } };

                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSelectModeCommand), nameof(DialogSchedulePeriodModeViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        //Private fields and properties.
        private DirectSchedulePeriod _selectedSchedulePeriod;
    }
}

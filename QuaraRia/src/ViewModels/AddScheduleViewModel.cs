/*
 * Backs the screen that starts a new schedule for a site. Initialize stamps the incoming site id
 * onto the shared AddScheduleRequest. The picker command opens a schedule picker, and the chosen
 * schedule comes back through OnNavigatedTo into the request's copy-from fields. The next command
 * validates the request, rejects a name already used in the site's cached schedules, creates the
 * schedule through the API, appends it to the cached list and opens its details page. The close
 * command asks for confirmation before leaving, and every command is gated by the shared
 * CanNavigate flag so repeated taps start only one navigation.
 */
using Acr.UserDialogs;
using QuaraRia.Common.Constants;
using QuaraRia.Common.Utils;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common.Utils;
using Prism.Common;
using Xamarin.Essentials;
using MobileControls.Models;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using MobileControls.Model.ControlModels;
using Akavache;

namespace QuaraRia.ViewModels
{
    public class AddScheduleViewModel : BaseViewModel
    {
        #region ... Private Variables ...
        private readonly IAPIService _apiService;
        private Guid _siteId;
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Created up front so Initialize and the picker result can write into it before the page
        /// binds, without a null check.
        /// </summary>
        private AddScheduleRequest _addScheduleRequest = new AddScheduleRequest();
        #endregion

        #region ... Public Variables ...        
        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }
        public ICommand OpenPickerCommand { get; set; }
        /// <summary>
        /// Single object that collects the user's input, the site id, the copy-from choice and the
        /// retry count, and is sent as-is to CreateSchedule.
        /// </summary>
        public AddScheduleRequest AddScheduleRequest
        {
            get => _addScheduleRequest;
            set => SetProperty(ref _addScheduleRequest, value);
        }

        /// <summary>The page's "copy from" label and entry, handed over by AddSchedule on iOS.</summary>
        public Xamarin.Forms.Label copyPlanFrom;
        public Xamarin.Forms.Entry copySchedule;
        #endregion

        #region ... Constructor ...
        public AddScheduleViewModel(INavigationService navigationService,
            IAPIService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            CloseCommand = new Xamarin.Forms.Command(ExecuteCloseCommand);
            NextCommand = new Xamarin.Forms.Command(ExecuteNextCommand);
            OpenPickerCommand = new Xamarin.Forms.Command(ExecuteOpenPickerCommand);
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Set up parameters
            if (parameters.ContainsKey("siteId"))
            {
                // Without a "siteId" parameter _siteId stays Guid.Empty and the request's SiteId
                // is left unset.
                _siteId = parameters.GetValue<Guid>("siteId");
                AddScheduleRequest.SiteId = _siteId;
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // Set up parameters coming back from SF control pop ups
                if (parameters.ContainsKey("pickerType"))
                {
                    var pickerType = parameters.GetValue<PickerType>("pickerType");
                    var selectedPickerItem = parameters.GetValue<ListItem>("selectedPickerItem");

                    switch (pickerType)
                    {
                        case PickerType.Schedules:
                            // The display name is kept for the UI and the Id string is parsed to a
                            // Guid; a malformed Id makes the constructor throw, which the catch
                            // below logs.
                            AddScheduleRequest.CopyScheduleFromName = selectedPickerItem.DisplayName;
                            AddScheduleRequest.CopyScheduleFromId = new Guid(selectedPickerItem.Id);
                            // Returning inside the try still runs the finally, so CanNavigate is
                            // reset on this path too.
                            return;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // Re-enables the commands after a round trip to the picker, which set CanNavigate
                // to false before navigating away.
                CanNavigate = true;
            }
        }
        #endregion

        #region ... Methods ...

        /// <summary>
        /// Handle the method to see the SF Picker
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteOpenPickerCommand(object obj)
        {
            // Logs the tap before the CanNavigate guard, so ignored double taps are logged as
            // well.
            Logger.LogEvent($"User has pressed the 'Copy schedule from' picker button. Site Id: {_siteId}. Picker Type: {PickerType.Schedules}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The current CopyScheduleFromId is sent as "selectedSchedule" along with the
                    // site id, and the picker reports its choice back under "pickerType" and
                    // "selectedPickerItem", which OnNavigatedTo reads.
                    NavigationParameters param = new NavigationParameters
                    {
                        { "pickerType", PickerType.Schedules },
                        { "selectedSchedule", AddScheduleRequest.CopyScheduleFromId },
                        { "siteId", _siteId }
                    };

                    await NavigationService.NavigateAsync(nameof(Views.DialogSFPicker), param);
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
        /// Close this add screen
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close button. Site Id: {_siteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Confirm cancel creating the schedule
                    CommonDialogConfig config = new CommonDialogConfig(
                        _dialogMessages.ConfirmCancel.Title,
                        _dialogMessages.ConfirmCancel.Detail,
                        "",
                        nameof(ExecuteCloseCommand));

                    List<DialogButton> configButtons = new List<DialogButton>();
                    // The "No" button has no action, so choosing it only dismisses the dialog and
                    // leaves the entered data in place.
                    configButtons.Add(new DialogButton { ButtonText = LanguageResources.NoUppercase });
                    configButtons.Add(new DialogButton
                    {
                        ButtonText = LanguageResources.YesUppercase,
                        ButtonAction = async delegate ()
                        {
                            // The outer finally has already re-enabled navigation once the dialog
                            // opened, so the flag is cleared again here to block other commands
                            // while leaving.
                            CanNavigate = false;
                            try
                            {
                                // If cancelled , go back to main page
                                await NavigationService.NavigateAsync("/NavigationPage/MainPage?selectedTab=SchedulesList");
                            }
                            finally
                            {
                                CanNavigate = true;
                            }
                        },
                    });
                    config.Buttons = configButtons;

                    var commonDialogParamApplianceId = new NavigationParameters
                    {
                        { "commonDialogConfig", config }
                    };
                    // Control returns here once the dialog is shown, not when a button is pressed;
                    // the "Yes" action runs later on its own.
                    await NavigationService.NavigateAsync(nameof(QuaraRia.Views.CommonDialog), commonDialogParamApplianceId);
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
        /// Goes to next page (schedule detail page) as long as validation and API calls are accepted
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the next button. Site Id: {_siteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The non-short-circuit & runs both validations even when the first fails, so
                    // errors for name and description are both raised at once.
                    if (AddScheduleRequest.ValidateProperty(nameof(AddScheduleRequest.ScheduleName)) &
                        AddScheduleRequest.ValidateProperty(nameof(AddScheduleRequest.ScheduleDescription)))
                    {
                        // Now check for duplicate names
                        var schedules = await BlobCache.LocalMachine.GetObject<List<DirectSchedule>>("Schedules").Catch(Observable.Return(new List<DirectSchedule>()));

                        if (schedules == null) schedules = new List<DirectSchedule>();

                        // Only schedules of this site are compared, trimmed and
                        // case-insensitively; for example an existing " Weekday " matches a new
                        // "weekday", while the same name under another site does not.
                        bool scheduleNameMatch = (schedules.Where(x => x.SiteId == _siteId)
                            .Any(x => x.ScheduleName != null && x.ScheduleName.Trim().Equals(AddScheduleRequest.ScheduleName.Trim(),
                                StringComparison.OrdinalIgnoreCase)));

                        // Schedule name not a match
                        if (!scheduleNameMatch)
                        {
                            // Check network availability
                            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                            {
                                // Show Progress Dialog
                                var progressDialog = _dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black);

                                // The inner finally closes the progress dialog whether the API
                                // call succeeds, returns null or throws, before the outer catch
                                // handles the error.
                                try
                                {
                                    // Call API to create schedule now return created schedule. We need the ID to manage the outcome of the flow pages 
                                    Logger.LogEvent($"Calling API to create schedule. Site Id: { _siteId }.");
                                    DirectSchedule scheduleResponse = await _apiService.CreateSchedule(AddScheduleRequest);

                                    // Add the returned created object to the locally cached site list
                                    if (scheduleResponse != null)
                                    {
                                        Logger.LogEvent($"Successfully returned from API, schedule created in cloud. Updating cache. Site Id: { _siteId }. New Schedule Id: { scheduleResponse.Id }.");

                                        // The full list that was read, covering every site, is
                                        // written back under the same key, so the new schedule
                                        // counts in later duplicate checks.
                                        schedules.Add(scheduleResponse);

                                        // Save to local storage
                                        await BlobCache.LocalMachine.InsertObject("Schedules", schedules);

                                        Logger.LogEvent($"Local storage updated successfully. Site Id: { _siteId }. Schedule Id: { scheduleResponse.Id }.");

                                        // Navigate to page to create the schedule

                                        NavigationParameters parameters = new NavigationParameters
                                        {
                                            { "selectedSchedule", scheduleResponse },
                                            {"fromAdd", true }
                                        };

                                        // "fromAdd" is sent alongside the created schedule, whose
                                        // Id is needed by the following flow pages.
                                        await NavigationService.NavigateAsync(nameof(Views.ScheduleDetailsPage), parameters);
                                    }
                                    else
                                    {
                                        Logger.LogEvent($"Schedule could not be created in cloud - API returned NULL");
                                        // Turns a null response into an exception so it takes the
                                        // same path as a failed API call: retry count, HandleError
                                        // and re-enabling navigation.
                                        throw new Exception("Schedule not returned from API");
                                    }
                                }
                                finally
                                {
                                    progressDialog?.Dispose();
                                }
                            }
                        }
                        else // name match
                        {
                            Logger.LogEvent($"Schedule name already exists.  Name: {AddScheduleRequest?.ScheduleName}");
                            await ShowSimpleDialogMessage(_dialogMessages.ScheduleNameAlreadyExists);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Counts failed attempts on the request object itself, so the count travels
                    // with the next CreateSchedule call.
                    AddScheduleRequest.RetryCount += 1;
                    // Handle errors specifically
                    HandleError(ex, nameof(ExecuteNextCommand), nameof(AddScheduleViewModel), _dialogMessages.AddSchedule_ErrorOccurredAddingSchedule);
                    // The finally still runs after this return, so navigation is re-enabled after
                    // an error.
                    return;
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion
    }
}

/*
 * Runs the add-appliance request inside a progress dialog. On navigation it reads the pending
 * request from Akavache's in-memory cache, moves Progress through 10, 25, 50, 75 and 100 with
 * short pauses, calls the API, and maps its result code to an AddApplianceDialogResult. The
 * request must be stored under "AddApplianceRequest" before this page is shown. If the lookup or
 * the API call fails, the catch closes the dialog with ConnectionToApplianceError.
 * CloseDialogWithResult returns the result and any appliance from the API to the previous page.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using MobileControls.Common.Utils;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class DialogAddApplianceViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        private double _progress;
        private string _progressLabel;
        /// <summary>
        /// This starts as an empty request so the logging lines have an object before the cached
        /// request replaces it.
        /// </summary>
        private AddApplianceRequest _addApplianceRequest = new AddApplianceRequest();
        /// <summary>
        /// This is only set when the result code is 1; on every other path it stays null and is
        /// still sent back as "appliance".
        /// </summary>
        private DirectAppliance _applianceReturnedFromApi;

        public DialogAddApplianceViewModel(INavigationService navigationService, IAPIService apiService) : base(navigationService)
        {
            this._apiService = apiService;
        }

        public double Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public string ProgressLabel
        {
            get => _progressLabel;
            set => SetProperty(ref _progressLabel, value);
        }

        public AddApplianceRequest AddApplianceRequest
        {
            get => _addApplianceRequest;
            set => SetProperty(ref _addApplianceRequest, value);
        }

        /// <summary>
        /// Because this is async void, nothing awaits it, and the try/catch here is the only place
        /// where lookup or API failures are handled.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // Get add appliance request from Akavache
                AddApplianceRequest = await BlobCache.InMemory.GetObject<AddApplianceRequest>("AddApplianceRequest");

                // Set progress to 10% - indicates process has started
                Progress = 10;
                // Each pause gives the progress bar time to show a step before the next value is
                // set.
                await Task.Delay(300);

                // Add the appliance
                await AddAppliance();
            }
            catch (Exception ex)
            {
                // An exception from AddAppliance is thrown before its own CloseDialogWithResult
                // runs, so the dialog is closed only once. For example, a null appliance with
                // result code 1 ends here as ConnectionToApplianceError.
                HandleError(ex);

                CloseDialogWithResult(AddApplianceDialogResult.ConnectionToApplianceError);
            }
        }

        private async Task AddAppliance()
        {
            // This default is what is returned when there is no internet: the dialog stops at 25
            // and closes with ValidationErrorOccurred without calling the API.
            var dialogResult = AddApplianceDialogResult.ValidationErrorOccurred;

            // Set progress to 25% - indicates process is progressing
            Progress = 25;
            await Task.Delay(300);

            // Ensure the user has an internet connection
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Set progress to 50% - indicates process is progressing
                Progress = 50;
                await Task.Delay(300);

                Logger.LogEvent($"Calling API to add appliance: {AddApplianceRequest?.Id}. Site Id: {AddApplianceRequest?.SiteId}. Zone Id: {AddApplianceRequest?.ZoneId}.");

                // Add the appliance to the zone or site
                VerifyOrAddDirectApplianceResult apiResult = await _apiService.AddAppliance(AddApplianceRequest);

                // Set progress to 75% - indicates process is progressing
                Progress = 75;
                await Task.Delay(300);

                // Result successful
                switch (apiResult.ResultCode)
                {
                    // Successfully added appliance
                    case 1:
                        // Check the appliance isn't null 
                        if (apiResult.DirectAppliance is null)
                        {
                            // Give an error as we're expecting an appliance back
                            throw new Exception($"Appliance result from API is null - even though result was successful. Site Id: {AddApplianceRequest?.SiteId}. Zone Id: {AddApplianceRequest?.ZoneId}. Appliance Id: {AddApplianceRequest?.Id}.");
                        }

                        // This line is reached only when the returned appliance is not null.
                        Logger.LogEvent($"Appliance added successfully. ApplianceId: {AddApplianceRequest?.Id}. Site Id: {AddApplianceRequest?.SiteId}. Zone Id: {AddApplianceRequest?.ZoneId}.");
                        dialogResult = AddApplianceDialogResult.ApplianceAddedSuccessfully;

                        // Store details from api in global
                        _applianceReturnedFromApi = apiResult.DirectAppliance;

                        // Set to 100% - waits for 1 second to ensure message from success result stays displayed before closing the dialog
                        Progress = 100;
                        // The one-second pause keeps the 100 state visible before the dialog
                        // closes.
                        await Task.Delay(1000);

                        break;
                    // Appliance ID or PIN wrong
                    case 0:
                        Logger.LogEvent($"Appliance ID and PIN invalid. Appliance Id: {AddApplianceRequest?.Id}. Site Id: {AddApplianceRequest?.SiteId}. Zone Id: {AddApplianceRequest?.ZoneId}.");
                        // Code 0 means the ID or PIN was rejected.
                        dialogResult = AddApplianceDialogResult.ValidationErrorOccurred;

                        break;
                    // Connection to server or appliance error occured
                    default:
                        // Any code other than 0 or 1 is reported as a connection error.
                        dialogResult = AddApplianceDialogResult.ConnectionToApplianceError;

                        Logger.LogEvent($"Appliance could not be added to zone/site.  Result from server: {apiResult.ResultCode}. ApplianceID: {AddApplianceRequest?.Id}. SiteID: {AddApplianceRequest?.SiteId}. Zone Id: {AddApplianceRequest?.ZoneId}.");
                        break;
                }
            }

            // Every path that does not throw ends here.
            CloseDialogWithResult(dialogResult);
        }

        private void CloseDialogWithResult(AddApplianceDialogResult result)
        {
            Logger.LogEvent($"Executing {nameof(CloseDialogWithResult)}.  Result: {result}. Site Id: {AddApplianceRequest?.SiteId}. Zone Id: {AddApplianceRequest?.ZoneId}. Appliance Id: {AddApplianceRequest?.Id}.");

            // Navigation is queued on the UI thread and not awaited, so this method returns before
            // the dialog closes. Exceptions inside the lambda are not caught by either caller.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var param = new NavigationParameters();

                param.Add("addApplianceDialogResult", result);
                param.Add("appliance", _applianceReturnedFromApi);

                await NavigationService.GoBackAsync(param);
            });
        }
    }
}

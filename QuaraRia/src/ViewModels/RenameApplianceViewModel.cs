/*
 * Lets the user rename a selected appliance and save the new name both to the server and to the
 * locally cached zone list. Initialize reads the site id and the appliance from the navigation
 * parameters. Next validates the name and checks the cached zones for a duplicate. It then calls
 * the API, updates the cache and navigates back with a refresh flag. Close asks for confirmation
 * before leaving. Both commands use CanNavigate as a flag that blocks a second run while one is in
 * progress, and they restore it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using Prism.Navigation;
using Xamarin.Forms;
using CommonDialogConfig = MobileControls.Models.CommonDialogConfig;
using DialogButton = MobileControls.Model.ControlModels.DialogButton;
using LanguageResources = QuaraRia.Resx.LanguageResources;

namespace QuaraRia.ViewModels
{
    public class RenameApplianceViewModel : BaseViewModel
    {
        #region - Constructor -

        public RenameApplianceViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
        }

        #endregion

        #region - Fields -

        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Keeps its default value when no "siteId" parameter arrives; it is also part of the cache
        /// key "Zones{siteId}" used to read and write this site's zones.
        /// </summary>
        private Guid _siteId;
        /// <summary>
        /// Starts as an empty instance so the commands have an object to read and validate even if
        /// "selectedAppliance" is never passed.
        /// </summary>
        private DirectAppliance _directAppliance = new DirectAppliance();

        #endregion

        #region - Properties -

        public ICommand CloseCommand { get; set; }

        public ICommand NextCommand { get; set; }

        public DirectAppliance DirectAppliance
        {
            get => _directAppliance;
            set => SetProperty(ref _directAppliance, value);
        }

        #endregion

        #region - Life cycle -

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // Both parameters are optional; a missing key leaves the current value in place.
                if (parameters.ContainsKey("siteId"))
                {
                    _siteId = parameters.GetValue<Guid>("siteId");
                }

                if (parameters.ContainsKey("selectedAppliance"))
                {
                    DirectAppliance = parameters.GetValue<DirectAppliance>("selectedAppliance");
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception);
            }
            finally
            {
                // Runs in finally so the commands are usable even when reading a parameter threw.
                CanNavigate = true;
            }
        }

        #endregion

        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($@"User has pressed the close button. Site Id: {_siteId}. Appliance Id: {DirectAppliance?.Id}.");
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The dialog text comes from the injected ConfirmCancel message.
                    var config = new CommonDialogConfig(_dialogMessages.ConfirmCancel.Title, _dialogMessages.ConfirmCancel.Detail, "", "ExecuteCloseCommand");

                    // The first button has no ButtonAction, so choosing it runs nothing here; only
                    // the second one navigates back, and it does so without saving.
                    var configButtons = new List<DialogButton>
                    {
                        new DialogButton {ButtonText = LanguageResources.NoUppercase},
                        new DialogButton
                        {
                            ButtonText = LanguageResources.YesUppercase,
                            ButtonAction = async () =>
                            {
                                // Blocks other commands while going back and re-enables them
                                // afterwards, even if GoBackAsync throws.
                                CanNavigate = false;
                                try
                                {
                                    Logger.LogEvent($@"Navigating back from {nameof(RenameApplianceViewModel)}. Appliance Id: {DirectAppliance?.Id}.  Site Id: {_siteId}");
                                    await NavigationService.GoBackAsync();
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }
                            }
                        }
                    };

                    config.Buttons = configButtons;

                    var commonDialogParamApplianceId = new NavigationParameters {{"commonDialogConfig", config}};

                    // The dialog page receives the whole config, including its buttons, under the
                    // "commonDialogConfig" key.
                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    // Re-enables the commands once NavigateAsync returns, whether opening the
                    // dialog succeeded or was logged as a failure.
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent($@"User has pressed the next button. Appliance Id: {DirectAppliance?.Id}. Site Id: {_siteId}.");
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Stops here, after only logging, when FriendlyName fails the model's own
                    // validation.
                    if (DirectAppliance.ValidateProperty(nameof(DirectAppliance.FriendlyName)))
                    {
                        // Catch turns any failure to read the cache into an empty list. When
                        // nothing is cached, no duplicate can be found and the save goes ahead.
                        var zonesCacheResult = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_siteId}").Catch(Observable.Return(new List<DirectZone>()));
                        var zones = zonesCacheResult ?? new List<DirectZone>();
                        // The flattened list holds the same appliance objects that zones holds, so
                        // a name changed through it is saved when zones is written back.
                        var appliances = zones.SelectMany(x => x.DirectAppliances).ToList();

                        // Names are compared after trimming and without regard to case, and the
                        // edited appliance itself is skipped. For example, "Kitchen " against
                        // another appliance's "kitchen" counts as a duplicate, but against its own
                        // Id it does not. Cached entries with a null name never match.
                        if (!appliances.Any(x => x.FriendlyName != null && x.FriendlyName.Trim().Equals(DirectAppliance.FriendlyName.Trim(), StringComparison.OrdinalIgnoreCase) && x.Id != DirectAppliance.Id))
                        {
                            var dialog = _dialogs.Loading(LanguageResources.Saving);

                            try
                            {
                                // The API receives a new DirectAppliance that carries only Id,
                                // FriendlyName and ZoneId.
                                var apiParameter = new DirectApplianceParameter
                                {
                                    SiteId = _siteId,
                                    Id = DirectAppliance.Id,
                                    DirectAppliance = new DirectAppliance
                                    {
                                        Id = DirectAppliance.Id,
                                        FriendlyName = DirectAppliance.FriendlyName,
                                        ZoneId = DirectAppliance.ZoneId
                                    }
                                };

                                Logger.LogEvent($@"Calling API to update appliance name. New Appliance Name: {apiParameter.DirectAppliance?.FriendlyName}. Appliance Id: {DirectAppliance?.Id}. Site Id: {_siteId}.");
                                await _apiService.RenameAppliance(apiParameter);
                                Logger.LogEvent($@"Successfully returned from API. New Appliance Name: {apiParameter.DirectAppliance?.FriendlyName}. Appliance Id: {DirectAppliance?.Id}. Site Id: {_siteId}.");

                                // The cache is changed only after RenameAppliance returns. If the
                                // call throws, control jumps to the catch and the cached names
                                // stay as they were.
                                var updateDirectAppliance = appliances.FirstOrDefault(x => x.Id == DirectAppliance.Id);

                                if (updateDirectAppliance != null)
                                {
                                    updateDirectAppliance.FriendlyName = DirectAppliance.FriendlyName;
                                }

                                // Writes the whole zone list back under the same key it was read
                                // from.
                                await BlobCache.LocalMachine.InsertObject($"Zones{_siteId}", zones);

                                Logger.LogEvent($@"Local storage updated successfully. Appliance Id: {DirectAppliance?.Id}. Site Id: {_siteId}.");

                                // Tells the previous page, through "refreshAppliances" = true,
                                // that a name changed.
                                var navigationParams = new NavigationParameters {{"refreshAppliances", true}};
                                Logger.LogEvent($@"Navigating back from {nameof(RenameApplianceViewModel)}.");
                                await NavigationService.GoBackAsync(navigationParams);
                            }
                            finally
                            {
                                // Closes the saving indicator whether the save finished or threw.
                                dialog?.Dispose();
                            }
                        }
                        else
                        {
                            Logger.LogEvent($@"Validation failed.  Appliance name already exists: {DirectAppliance.FriendlyName}. Appliance Id: {DirectAppliance?.Id}. Site Id: {_siteId}.");
                            await ShowSimpleDialogMessage(_dialogMessages.ApplianceNameAlreadyExists);
                        }
                    }
                    else
                    {
                        Logger.LogEvent($@"Validation failed.  Appliance Name: {DirectAppliance.FriendlyName}. Appliance Id: {DirectAppliance?.Id}. Site Id: {_siteId}.");
                    }
                }
                catch (Exception exception)
                {
                    // Any failure while reading the cache, saving, writing or navigating is passed
                    // to HandleError together with the rename error message and the site id.
                    HandleError(exception, nameof(ExecuteNextCommand), nameof(RenameApplianceViewModel), _dialogMessages.ErrorOccurredRenamingAppliance, _siteId);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}

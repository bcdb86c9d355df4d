/*
 * Drives the step where the user names a new appliance. On navigation it can restore a pending
 * add-appliance request from Akavache's in-memory cache. The next command validates the friendly
 * name and rejects names already used by appliances cached for the site. It then writes the
 * request back to the in-memory cache and navigates to the BLE add/edit page. The close command
 * opens a confirmation dialog whose Yes action clears cached requests and returns to the root
 * page. Both commands and Initialize share the CanNavigate flag, so a second tap is ignored while
 * a navigation is still in progress.
 */
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Model;
using QuaraRia.Resx;
using QuaraRia.Views;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class AddApplianceNameViewModel : BaseViewModel
    {
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Request bound to the page; it is replaced wholesale when a cached request is loaded, so
        /// bindings follow the new instance through SetProperty.
        /// </summary>
        private AddApplianceRequest _addApplianceRequest = new AddApplianceRequest();
        public AddApplianceNameViewModel(INavigationService navigationService,
                                         DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
        }

        #region PAGE PROPERTIES
        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }

        public AddApplianceRequest AddApplianceRequest
        {
            get => _addApplianceRequest;
            set => SetProperty(ref _addApplianceRequest, value);
        }

        private string _nextButtonText = LanguageResources.SaveName;
        public string NextButtonText
        {
            get => _nextButtonText;
            set => SetProperty(ref _nextButtonText, value);
        }
        #endregion PAGE PROPERTIES

        /// <summary>
        /// Used as part of the zones cache key and passed on to the next page; it is assigned only
        /// in LoadFromCache.
        /// </summary>
        private Guid _siteId;

        /// <summary>
        /// Loads from cache only when the "loadFromCache" parameter exists and is true. The finally
        /// block re-enables CanNavigate whether or not the load ran or failed.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("loadFromCache") && parameters.GetValue<bool>("loadFromCache"))
                {
                    await LoadFromCache();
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
        /// Reads the object stored under "AddApplianceRequest" by ExecuteNextCommand. If the read
        /// throws, for example because the key is absent, the exception is logged and the current
        /// request and site id stay unchanged.
        /// </summary>
        private async Task LoadFromCache()
        {
            try
            {
                var addApplianceRequest = await BlobCache.InMemory.GetObject<AddApplianceRequest>("AddApplianceRequest");
                AddApplianceRequest = addApplianceRequest;
                // Clears validation errors carried over in the cached object, so old messages do
                // not reappear on return to this page.
                AddApplianceRequest?.Errors?.Errors?.Clear();
                _siteId = addApplianceRequest.SiteId;
                Logger.LogEvent($"Successfully loaded add appliance request from cache. " +
                    $"Appliance Id: {AddApplianceRequest?.Id}. Site Id: {AddApplianceRequest?.SiteId}.");
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }

        #region COMMANDS
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close button. Appliance Id: {AddApplianceRequest?.Id}. Site Id: {AddApplianceRequest?.SiteId}.");
            // Skips the command entirely while another navigation holds the flag.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // show a dialog to the user, give a choice to continue creating or remove device completely 
                    CommonDialogConfig config = new CommonDialogConfig(
                        LanguageResources.AreYouSureTitle,
                        LanguageResources.AreYouSureYouWantToCancel, "", "ExecuteCloseCommand");
                    List<DialogButton> configButtons = new List<DialogButton>(new DialogButton[] {
                        new DialogButton{ButtonText = LanguageResources.NoUppercase},
                        new DialogButton {ButtonText = LanguageResources.YesUppercase, ButtonAction = async () =>
                            {
                                // Removes every cached AddApplianceRequest, so a later flow cannot
                                // restore this abandoned one.
                                await BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>();

                                Logger.LogEvent("Navigating back to root from AddApplianceNameViewModel.");
                                await NavigationService.GoBackToRootAsync();
                            }
                        }});
                    config.Buttons = configButtons;

                    var commonDialogParamApplianceId = new NavigationParameters
                    {
                        { "commonDialogConfig", config },
                    };
                    // The flag is restored once the dialog page is shown; the Yes action runs
                    // later, outside this try block.
                    await NavigationService.NavigateAsync(nameof(CommonDialog), commonDialogParamApplianceId);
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

        private async void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the next button button. Appliance Name: {AddApplianceRequest?.ApplianceFriendlyName}. Appliance Id: {AddApplianceRequest?.Id}. Site Id: {AddApplianceRequest?.SiteId}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // When the name fails validation, nothing is navigated and the flag is simply
                    // restored.
                    if (AddApplianceRequest.ValidateProperty(nameof(AddApplianceRequest.ApplianceFriendlyName)))
                    {
                        // Catch substitutes an empty list when the zones key is missing or
                        // unreadable, so the duplicate check then finds no existing names.
                        var directZones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_siteId}")
                            .Catch(Observable.Return(new List<DirectZone>()));
                        var directAppliances = directZones?.SelectMany(x => x.DirectAppliances)?.ToList();

                        // The comparison trims both names and ignores case. For example, " Kitchen
                        // " and "kitchen" count as a duplicate. Appliances whose name is null
                        // never match.
                        if (!directAppliances.Any(x => x.FriendlyName?.Trim().Equals(AddApplianceRequest.ApplianceFriendlyName.Trim(), StringComparison.OrdinalIgnoreCase) == true))
                        {
                            // Saved under the same key LoadFromCache reads, so the request can be
                            // restored when this page is reopened with loadFromCache set.
                            await BlobCache.InMemory.InsertObject("AddApplianceRequest", AddApplianceRequest);

                            // pass the site ID, the page type and the appliance ID to the next page
                            var navigationParameters = new NavigationParameters()
                            {
                                { "siteId", _siteId},
                                { "pageType", AddEditApplianceBLEPageType.AddAppliance},
                                { "applianceId", AddApplianceRequest.Id}
                            };

                            // go to add edit appliance ble screen with pagetype of addAppliance 
                            await NavigationService.NavigateAsync($"../{nameof(AddEditApplianceBLE)}", navigationParameters);
                        }
                        else
                        {
                            // The name matches an appliance already cached for the site, so the
                            // user stays on this page.
                            await ShowSimpleDialogMessage(_dialogMessages.ApplianceNameAlreadyExists, true);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
                finally
                {
                    // Runs after success, rejection or an exception, so the buttons never stay
                    // disabled.
                    CanNavigate = true;
                }
            }
        }
        #endregion COMMANDS
    }
}

/*
 * Drives a settings page for one zone, which it receives as the "selectedZone" navigation
 * parameter. When asked, it reloads the zone's appliance list from the Akavache local cache. Each
 * command opens another page: add appliance, move appliances, rename, set temperature, open help
 * in the browser, or go back. Deleting uses one or two CommonDialog pages, then RemoveZone calls
 * the API, rewrites the cached zone list for the site and returns to the root page. All commands
 * share the base class's CanNavigate flag, clearing it while they run and restoring it in finally,
 * so repeated taps are ignored.
 */
using Acr.UserDialogs;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class ZoneSettingsPageViewModel : BaseViewModel
    {
        #region Variables
        /// <summary>
        /// Used only by RemoveZone to delete the zone through the API.
        /// </summary>
        private readonly IAPIService _apiService;
        /// <summary>
        /// Supplies DeleteZone_Error, the message RemoveZone hands to HandleError when deletion
        /// fails.
        /// </summary>
        private readonly DialogMessages _dialogMessages;
        #endregion

        private DirectZone _selectedZone;
        #region Constructor
        /// <summary>
        /// Command takes a synchronous delegate, so the Task-returning help method is wrapped in an
        /// async lambda. The other handlers are async void methods that receive the command
        /// parameter. The services are stored after the commands are built; a command cannot run
        /// before the constructor returns, so this order has no effect.
        /// </summary>
        public ZoneSettingsPageViewModel(INavigationService navigationService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService)
        {
            NavigateToHelpCommand = new Command(async () =>
            {
                await ExecuteNavigateToHelpCommand(null);
            });
            NavigateBackToZoneCommand = new Command(BackToZonePage);
            DeleteZoneCommand = new Command(ExecuteDeleteZoneCommand);
            AddApplianceCommand = new Command(ExecuteAddApplianceCommand);
            SetZoneTemperatureCommand = new Command(ExecuteSetZoneTemperatureCommand);
            MoveApplianceCommand = new Command(ExecuteMoveApplianceCommand);
            RenameZoneCommand = new Command(ExecuteRenameZoneCommand);
            _apiService = apiService;
            _dialogMessages = dialogMessages;
        }
        #endregion
        #region Commands
        public ICommand NavigateToHelpCommand { get; set; }

        public ICommand NavigateBackToZoneCommand { get; set; }

        public ICommand DeleteZoneCommand { get; set; }

        public ICommand SetZoneTemperatureCommand { get; set; }

        public ICommand AddApplianceCommand { get; set; }

        public ICommand MoveApplianceCommand { get; set; }

        public ICommand RenameZoneCommand { get; set; }
        #endregion
        #region Variable Bindings
        /// <summary>
        /// Zone the page binds to and passes on to the pages the commands open. It is assigned
        /// through the base class's SetProperty, so bindings are notified when a new zone arrives
        /// from navigation.
        /// </summary>
        public DirectZone SelectedZone
        {
            get { return _selectedZone; }
            set { SetProperty(ref _selectedZone, value); }
        }
        #endregion

        #region Page Life Cycle Events
        /// <summary>
        /// Runs on each arrival at the page, including returns from pages it opened. The zone is
        /// read before the refresh because the cache lookup uses SelectedZone's SiteId and Id; if
        /// both keys come together, the new zone is the one refreshed. Being async void, it catches
        /// and logs every exception so none escapes to the caller.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (parameters.ContainsKey("selectedZone"))
                    SelectedZone = parameters.GetValue<DirectZone>("selectedZone");
                if (parameters.ContainsKey("refreshAppliances"))
                    await RefreshAppliancesFromCache();
            }
            catch (Exception ex)
            {
                ex.LogException("OnNavigatedTo");
            }
        }

        /// <summary>
        /// Copies the cached appliances of the same zone onto SelectedZone. The cache key is
        /// "Zones" followed by the site id, so site 42 reads "Zones42", the same key RemoveZone
        /// rewrites. If the key is missing or the read fails, Catch substitutes an empty list, no
        /// zone matches, and the current appliances are left unchanged. A null SelectedZone throws
        /// inside the try and is only logged.
        /// </summary>
        private async Task RefreshAppliancesFromCache()
        {
            Logger.LogEvent($"Executing {nameof(RefreshAppliancesFromCache)}. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");
            try
            {
                //Getting the local data for zone
                var zoneList = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{SelectedZone.SiteId}").Catch(Observable.Return(new List<DirectZone>()));
                var localZone = zoneList.FirstOrDefault(x => x.Id == SelectedZone.Id);
                if (localZone != null)
                {
                    //if Directappliance is null then assigning any empty list to avoid crash
                    if (localZone.DirectAppliances != null)
                    {
                        // Sorts alphabetically by FriendlyName; OrderBy is stable, so appliances
                        // with equal names keep their cached order.
                        var appliances = localZone.DirectAppliances.OrderBy(x => x.FriendlyName).ToList();

                        SelectedZone.DirectAppliances = appliances;
                    }
                    else
                    {
                        SelectedZone.DirectAppliances = new List<DirectAppliance>();
                    }
                }
            }
            catch (Exception ex)
            {
                ex.LogException("RefreshAppliancesFromCache");
            }
        }
        #endregion

        #region Bridge Methods
        /// <summary>
        /// Opens AddApplianceVerifyPage with the site id and a "fromZoneSettings" flag. CanNavigate
        /// is cleared before the await and restored in finally. A second tap during navigation is
        /// therefore ignored, and a failed navigation does not leave the commands locked.
        /// </summary>
        private async void ExecuteAddApplianceCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the add appliance button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        { "fromZoneSettings", true },
                        { "siteId", SelectedZone.SiteId }
                    };
                    await NavigationService.NavigateAsync(nameof(Views.AddApplianceVerifyPage), param);
                }
                catch (Exception ex)
                {
                    ex.LogException("ExecuteAddApplianceCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Returns Task so the constructor's lambda can await it. The URL is fetched asynchronously
        /// under the key "HelpUrl". If that value is not a valid absolute URI, the Uri constructor
        /// throws, and the exception is caught and logged like a browser failure.
        /// </summary>
        private async Task ExecuteNavigateToHelpCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the help button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent($"Launching HelpUrl in browser.");
                    await Browser.OpenAsync(new Uri(await Constants.GetUrl("HelpUrl")));
                }
                catch (Exception ex)
                {
                    ex.LogException("ExecuteNavigateToHelpCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Passes SelectedZone itself, not a clone, as "currentZone" to MoveAppliancesPage.
        /// </summary>
        private async void ExecuteMoveApplianceCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the move appliance button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        { "currentZone", SelectedZone },
                    };
                    await NavigationService.NavigateAsync(nameof(Views.MoveAppliancesPage), param);
                }
                catch (Exception ex)
                {
                    ex.LogException("ExecuteMoveApplianceCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Renaming reuses the AddZone page. It passes the result of SelectedZone.Clone() instead
        /// of the bound instance. A zone sent back under "selectedZone" is picked up by
        /// OnNavigatedTo.
        /// </summary>
        private async void ExecuteRenameZoneCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the rename zone button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                          { "selectedZone", SelectedZone.Clone() }
                    };
                    await NavigationService.NavigateAsync(nameof(Views.AddZone), param);
                }
                catch (Exception ex)
                {
                    ex.LogException("ExecuteRenameZoneCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The first dialog offers Cancel and Delete Zone. The Delete Zone action then branches
        /// three ways. With no appliances it deletes at once. With more than one it shows a plural
        /// warning, and with exactly one a singular warning. Each warning lets the user delete the
        /// zone with its appliances or move them through SelectZone. The outer finally restores
        /// CanNavigate as soon as the dialog page has been navigated to, so each button action
        /// manages the flag itself.
        /// </summary>
        private async void ExecuteDeleteZoneCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the delete zone button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The Cancel button is given no ButtonAction, so it only carries its text.
                    var config = new CommonDialogConfig(LanguageResources.DeleteZone, LanguageResources.DeleteZoneDetail, "", "ExecuteDeleteZoneCommand")
                    {
                        Buttons = new List<DialogButton>
                        {
                            new DialogButton
                            {
                                 ButtonText = LanguageResources.Cancel
                            },
                            new DialogButton
                            {
                                 ButtonText = LanguageResources.DeleteZone,
                                  ButtonAction = async () =>
                                  {
                                     // This action runs later, after the outer finally has already
                                     // restored CanNavigate, so it clears the flag again for its
                                     // own duration.
                                     CanNavigate = false;
                                     try
                                     {
                                        //checking if there is atleast one appliance in the zone it gives a warning dialog for moving appliances
                                        if (SelectedZone.HasAppliances)
                                        {
                                            //if there is more than one appliance then Multiple appliances warning is given
                                            if (SelectedZone.DirectAppliances.Count > 1)
                                            {
                                                // The second dialog's title is the MoveAppliances
                                                // text with a question mark appended.
                                                var config2 = new CommonDialogConfig(
                                                $"{LanguageResources.MoveAppliances}?",
                                                string.Format(LanguageResources.DeletingAppliancesDetail, SelectedZone.NumberOfAppliances).ToString(), "", "ExecuteDeleteZoneCommand");
                                                config2.Image = "gr_adv";
                                                var configButtons2 = new List<DialogButton>
                                                {
                                                  new DialogButton
                                                  {
                                                       ButtonText = LanguageResources.DeleteTheAppliances,
                                                       ButtonAction = async () =>
                                                       {
                                                           // Deleting along with the appliances goes straight
                                                           // to RemoveZone, with no further confirmation.
                                                           await RemoveZone(SelectedZone);
                                                       }
                                                  },
                                                  new DialogButton
                                                  {
                                                       ButtonText = LanguageResources.MoveToAnotherZone,
                                                       ButtonAction = async () =>
                                                       {
                                                           CanNavigate = false;
                                                           try
                                                           {
                                                                // Collects the id of every appliance in the zone so
                                                                // SelectZone can move all of them, not a chosen
                                                                // subset.
                                                                var applianceIds = new List<string>();
                                                                foreach (var appliance in SelectedZone.DirectAppliances)
                                                                {
                                                                    applianceIds.Add(appliance.Id);
                                                                }
                                                                // SelectZoneMode.DeleteZone and the current zone id
                                                                // go to SelectZone together with the site and the
                                                                // appliance ids.
                                                                var param2 = new NavigationParameters
                                                                {
                                                                    {"siteId", SelectedZone.SiteId},
                                                                    { "selectZoneMode", SelectZoneMode.DeleteZone },
                                                                    { "selectedAppliances", applianceIds},
                                                                    { "currentZoneId", SelectedZone.Id }
                                                                };
                                                               // CanNavigate is restored in finally even if this
                                                               // navigation throws. There is no catch here, so an
                                                               // exception goes to whatever invoked the button
                                                               // action.
                                                               await NavigationService.NavigateAsync(nameof(Views.SelectZone), param2);
                                                           }
                                                           finally
                                                           {
                                                               CanNavigate = true;
                                                           }
                                                       },
                                                       TextColor = Color.FromHex("#FF72246C"),
                                                       IsBold= true
                                                  }
                                                };
                                                config2.Buttons = configButtons2;
                                                var param = new NavigationParameters
                                                {
                                                    { "commonDialogConfig", config2 }
                                                };
                                                // The second dialog is opened from inside the first
                                                // dialog's button action as another CommonDialog
                                                // navigation.
                                                await NavigationService.NavigateAsync(nameof(Views.CommonDialog), param);
                                            }
                                            //if there is one appliance, then giving warning dialog for moving one appliance
                                            else
                                            {
                                                // Same structure as the plural branch, but with
                                                // singular texts and no count formatted in.
                                                var config2 = new CommonDialogConfig(
                                                $"{LanguageResources.MoveAppliance}?",
                                                LanguageResources.DeletingAppliancesSingleDetail, "", "ExecuteDeleteZoneCommand");
                                                config2.Image = "gr_adv";
                                                var configButtons2 = new List<DialogButton>
                                                {
                                                  new DialogButton
                                                  {
                                                       ButtonText = LanguageResources.DeleteTheAppliance,
                                                       ButtonAction = async () =>
                                                       {
                                                           // As in the plural branch, choosing delete removes
                                                           // the zone immediately.
                                                           await RemoveZone(SelectedZone);
                                                       }
                                                  },
                                                  new DialogButton
                                                  {
                                                       ButtonText = LanguageResources.MoveToAnotherZone,
                                                       ButtonAction = async () =>
                                                       {
                                                           CanNavigate = false;
                                                           try
                                                           {
                                                                // Builds the same parameters as the plural branch;
                                                                // with one appliance the id list has a single entry.
                                                                var applianceIds = new List<string>();
                                                                foreach (var appliance in SelectedZone.DirectAppliances)
                                                                {
                                                                    applianceIds.Add(appliance.Id);
                                                                }
                                                                var param = new NavigationParameters
                                                                {
                                                                    {"siteId", SelectedZone.SiteId},
                                                                    { "selectZoneMode", SelectZoneMode.DeleteZone },
                                                                    { "selectedAppliances", applianceIds},
                                                                    { "currentZoneId", SelectedZone.Id }
                                                                };
                                                               await NavigationService.NavigateAsync(nameof(Views.SelectZone), param);
                                                           }
                                                           finally
                                                           {
                                                               CanNavigate = true;
                                                           }
                                                       },
                                                       TextColor = Color.FromHex("#FF72246C"),
                                                       IsBold= true
                                                  }
                                                };
                                                config2.Buttons = configButtons2;
                                                var param2 = new NavigationParameters
                                                {
                                                    { "commonDialogConfig", config2 }
                                                };
                                                await NavigationService.NavigateAsync(nameof(Views.CommonDialog), param2);
                                            }
                                            
                                        }
                                        else
                                        {
                                            // A zone with no appliances is deleted without a
                                            // second dialog.
                                            await RemoveZone(SelectedZone);
                                        }
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }
                                  },
                                  TextColor =Color.FromHex("#FFE4385C"),
                                  IsBold = true
                            }
                    } };
                    // Applies the same image to the first dialog as to the warning dialogs.
                    config.Image = "gr_adv";
                    var commonDialogParamApplianceId = new NavigationParameters
                    {
                        { "commonDialogConfig", config }
                    };

                    // Opens the first confirmation dialog. Everything after this happens in the
                    // button actions defined above.
                    await NavigationService.NavigateAsync(nameof(Views.CommonDialog), commonDialogParamApplianceId);
                }
                catch (Exception ex)
                {
                    ex.LogException("ExecuteDeleteZoneCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The command parameter goes through Convert.ToInt32, so an int or a numeric string both
        /// work; for example, "1" becomes 1 and selects Comfort. A null parameter converts to 0 and
        /// selects Eco. A non-numeric string throws FormatException, which is caught and logged.
        /// Any number other than 0 or 1 matches no case and does nothing.
        /// </summary>
        private async void ExecuteSetZoneTemperatureCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var mode = Convert.ToInt32(obj);
                    // The raw number is cast to UpdateTemperatureMode only for logging, so the log
                    // shows the enum name for a defined value.
                    Logger.LogEvent($"User has pressed the set zone temperature button. Mode: {(UpdateTemperatureMode)mode}. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");
                    switch (mode)
                    {
                        // Mode 0 opens SetZoneTemperaturePage in Eco mode, the away-from-home
                        // hours, for the current zone.
                        case 0:
                            //Away from home hours
                            var param0 = new NavigationParameters
                                {
                                    { "updateTemperatureMode", UpdateTemperatureMode.Eco },
                                    {"selectedZone", SelectedZone }
                                };
                            await NavigationService.NavigateAsync(nameof(Views.SetZoneTemperaturePage), param0);
                            break;
                        // Mode 1 opens the same page in Comfort mode, the sleep hours.
                        case 1:
                            //Sleep hours
                            var param1 = new NavigationParameters
                                {
                                    { "updateTemperatureMode", UpdateTemperatureMode.Comfort },
                                    {"selectedZone", SelectedZone }
                                };
                            await NavigationService.NavigateAsync(nameof(Views.SetZoneTemperaturePage), param1);
                            break;

                    }
                }
                catch (Exception ex)
                {
                    ex.LogException("ExecuteSetZoneTemperatureCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Goes back one page and hands the current zone, with any refreshed appliances, to the
        /// previous page as "selectedZone".
        /// </summary>
        private async void BackToZonePage(object obj)
        {
            Logger.LogEvent($"User has pressed the back to zone page button. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        {"selectedZone", SelectedZone}
                    };
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    ex.LogException("BackToZonePage");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        #endregion

        #region Service Methods

        /// <summary>
        /// Deletes the zone in a fixed order: server first, then local cache, then navigation. The
        /// request is built from zoneToRemove, while the null check, logs and screen-reader text
        /// use SelectedZone; every caller here passes SelectedZone.
        /// </summary>
        private async Task RemoveZone(DirectZone zoneToRemove)
        {
            Logger.LogEvent($"Executing {nameof(RemoveZone)}. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");
            try
            {
                if(SelectedZone != null)
                {
                    // The loading overlay stays up for the using block and is disposed on leaving
                    // it, including when an exception escapes.
                    using (_dialogs.Loading(LanguageResources.Deleting, null, null, true, MaskType.Black))
                    {
                        var zone = new DeleteDirectZoneRequest
                        {
                            Id = zoneToRemove.Id,
                            SiteId = zoneToRemove.SiteId
                        };
                        Logger.LogEvent($"Calling API to delete zone. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");
                        // If the API call throws, the cache is left untouched and no navigation
                        // happens; the catch below reports the error.
                        await _apiService.DeleteZone(zone);
                        Logger.LogEvent($"Successfully returned from API - zone deleted. Site Id: {SelectedZone?.SiteId}. Zone Id: {SelectedZone?.Id}. Zone Name: {SelectedZone?.ZoneName}.");
                        //Updating local storage
                        var zoneList = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{zoneToRemove.SiteId}").Catch(Observable.Return(new List<DirectZone>()));


                        // Keeps every zone except the deleted one. If the cache holds zones A, B
                        // and C and B is deleted, A and C are written back.
                        zoneList = zoneList.Where(x => x.Id != zoneToRemove.Id).ToList();
                        await BlobCache.LocalMachine.InsertObject($"Zones{zoneToRemove.SiteId}", zoneList);
                        Logger.LogEvent($"Local storage updated successfully- going back to root.");
                        // Only when accessibility is enabled, the screen reader announces the zone
                        // name followed by the localised "Deleted".
                        if (IsAccessbilityEnabled)
                        {
                            DependencyService.Get<Common.DependancyService.IAccessibilityExtensions>().SendAccessibilityText($"{SelectedZone.ZoneName} {ScreenReaderLanguageResources.Deleted}");
                        }
                        // Returns to the root page rather than the previous one.
                        await NavigationService.GoBackToRootAsync();
                    }
                }
                else
                {
                    // A null zone is only logged; the user sees no dialog.
                    Logger.LogEvent($"Could not delete zone.  {nameof(SelectedZone)} is null.");
                }

            }
            catch (Exception ex)
            {
                // HandleError receives the method name, page name and the localised delete-failure
                // message.
                HandleError(ex, nameof(RemoveZone), "ZoneSettingsPage", _dialogMessages.DeleteZone_Error);
            }

        }



        #endregion
    }
}

/*
 * A Prism view model for the step of adding an appliance where the user picks the zone it goes
 * into. On navigation it can restore the in-progress AddApplianceRequest from Akavache's in-memory
 * cache and load the site's zones from the LocalMachine cache, which is keyed by "Zones" plus the
 * site id. When a dialog result comes back, it appends the new appliance to the selected zone's
 * cached list and moves to the success page. Every command checks CanNavigate, clears it while it
 * works and sets it back in finally, so taps made during that time are ignored. Selecting a zone
 * and adding a zone both write the request to the in-memory cache before navigating, and
 * LoadFromCache reads it back from there.
 */
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Common.Utils;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// Holds the state that OnNavigatedTo and the command handlers share: the current request, the
    /// chosen zone and the zone list bound by the view.
    /// </summary>
    public class AddApplianceToZoneViewModel : BaseViewModel
    {
        #region Properties
        /// <summary>
        /// Supplies the error text shown when adding the appliance fails.
        /// </summary>
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Starts as an empty request so reads made before LoadFromCache do not hit null;
        /// LoadFromCache replaces the whole object.
        /// </summary>
        private AddApplianceRequest _addApplianceRequest = new AddApplianceRequest();
        private ObservableCollection<DirectZone> _availableZones;
        private bool _hasNoZones;
        private bool _isRefreshing;
        private DirectZone _selectedZone;
        public ICommand CloseCommand { get; set; }
        public AddApplianceRequest AddApplianceRequest
        {
            get { return _addApplianceRequest; }
            set { SetProperty(ref _addApplianceRequest, value); }
        }
        /// <summary>
        /// Set only by LoadFromCache; the rest of the class reads AddApplianceRequest.SiteId
        /// instead.
        /// </summary>
        private Guid _siteId;
        public ICommand ZoneSelectedCommand { get; set; }
        public ICommand AddAZoneCommand { get; set; }
        public ICommand ZoneHelpCommand { get; set; }
        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set { SetProperty(ref _isRefreshing, value); }
        }
        public bool HasNoZones
        {
            get { return _hasNoZones; }
            set { SetProperty(ref _hasNoZones, value); }
        }
        /// <summary>
        /// Set by ExecuteZoneSelectedCommand; OnNavigatedTo uses its Id to find which cached zone
        /// receives the new appliance, so it must still be set when the dialog result arrives.
        /// </summary>
        public DirectZone SelectedZone
        {
            get { return _selectedZone; }
            set { SetProperty(ref _selectedZone, value); }
        }
        public ObservableCollection<DirectZone> AvailableZones
        {
            get { return _availableZones; }
            set { SetProperty(ref _availableZones, value); }
        }
        #endregion

        public AddApplianceToZoneViewModel(INavigationService navigationService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            CloseCommand = new Command(ExecuteCloseCommand);
            AddAZoneCommand = new Command(ExecuteAddAZoneCommand);
            ZoneSelectedCommand = new Command(ExecuteZoneSelectedCommand);
            ZoneHelpCommand = new Command(ExecuteZoneHelpCommand);
        }

        /// <summary>
        /// Loading and result handling are independent steps: the first if/else if decides whether
        /// to restore or reload data, and then an AddApplianceDialogResult parameter, if present,
        /// is processed on top of that.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                //Load from cache (e.g. when app resumes after being terminated when updating append during OTA)
                if (parameters.ContainsKey(NavigationParams.LoadFromCache))
                {
                    // The request is restored only when the key is present and true; if the key is
                    // present but false, the FromZoneSuccess branch is skipped as well, because it
                    // is an else if.
                    if (parameters.GetValue<bool>(NavigationParams.LoadFromCache))
                    {
                        // The order is required, because GetZonesAndAppliances builds its cache
                        // key from AddApplianceRequest.SiteId, which only holds the saved site
                        // after LoadFromCache.
                        await LoadFromCache();
                        await GetZonesAndAppliances();
                    }
                }
                //We're loading to be save, in case something happens and the view model is destroyed while we're on 
                //the create zone/success screen
                else if (parameters.ContainsKey(NavigationParams.FromZoneSuccess) && parameters.GetValue<bool>(NavigationParams.FromZoneSuccess))
                {
                    await GetZonesAndAppliances();
                }
                //Else the user has just come here after adding a zone/appliance, so no need to get everything
                //from cache, onNavigatedTo we'll take care of any dialogs being shown

                if (parameters.ContainsKey(NavigationParams.AddApplianceDialogResult))
                {
                    var dialogResult = parameters.GetValue<AddApplianceDialogResult>(NavigationParams.AddApplianceDialogResult);
                    try
                    {
                        // Blocks the commands while the cache update and navigation are running.
                        CanNavigate = false;

                        if (dialogResult == AddApplianceDialogResult.ApplianceAddedSuccessfully)
                        {
                            try
                            {
                                //Add appliance
                                var appliance = parameters.GetValue<DirectAppliance>(NavigationParams.Appliance);
                                // Catch turns a missing key or a failed read into an empty list,
                                // so a site with nothing cached reaches the throw below instead of
                                // surfacing a cache exception; the null check covers a stored
                                // null.
                                var zonesList = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{AddApplianceRequest.SiteId}").Catch(Observable.Return(new List<DirectZone>()));
                                if (zonesList == null)
                                {
                                    zonesList = new List<DirectZone>();
                                }

                                // If SelectedZone is null, reading its Id throws and ends up in
                                // the catch below like any other failure.
                                var selectedZone = zonesList.FirstOrDefault(z => z.Id == SelectedZone.Id);
                                if (selectedZone != null)
                                {
                                    // A new DirectAppliance is built from the passed one, with
                                    // IsConnected set to true, and that copy is what gets stored.
                                    selectedZone.DirectAppliances.Add(new DirectAppliance() 
                                    { 
                                        Id = appliance.Id, 
                                        FriendlyName = appliance.FriendlyName,
                                        SecurityCode = appliance.SecurityCode,
                                        ZoneName = appliance.ZoneName,
                                        ZoneId = appliance.ZoneId,
                                        BLEIdentifier = appliance.BLEIdentifier,
                                        ProductModelName = appliance.ProductModelName,
                                        IsConnected = true
                                    });
                                }
                                else
                                {
                                    // Throwing sends a zone missing from the cache through the
                                    // same retry-count and error-dialog path as other failures.
                                    throw new Exception($"Zone could not be loaded from cache: SelectedZoneId: {SelectedZone.Id}");
                                }
                                // The whole list is written back under the same key, so the next
                                // GetZonesAndAppliances call counts the new appliance in its zone.
                                await BlobCache.LocalMachine.InsertObject($"Zones{AddApplianceRequest.SiteId}", zonesList);

                                // The success page receives the appliance under the literal key
                                // "applianceAdded", together with the site id.
                                var navParams = new NavigationParameters
                                {
                                    { "applianceAdded", appliance },
                                    { NavigationParams.SiteId, AddApplianceRequest.SiteId }
                                };
                                await NavigationService.NavigateAsync(ViewUris.AddApplianceSuccess, navParams);
                            }
                            catch (Exception ex)
                            {
                                // RetryCount goes up by one for each failed attempt, both here and
                                // when the dialog reports anything other than success.
                                AddApplianceRequest.RetryCount++;
                                Logger.LogException(ex);
                                await ShowSimpleDialogMessage(_dialogMessages.AddAppliance_ErrorOccurredAddingAppliance, true);
                            }
                        }
                        else
                        {
                            AddApplianceRequest.RetryCount++;
                            await ShowSimpleDialogMessage(_dialogMessages.AddAppliance_ErrorOccurredAddingAppliance, true);
                        }
                    }
                    finally
                    {
                        CanNavigate = true;
                    }                    
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed; because the method is async void, nothing
                // else would observe them.
                Logger.LogException(ex);
            }
            finally
            {
                // Runs on every path, so CanNavigate is true when the method ends, even when no
                // dialog result was passed.
                CanNavigate = true;
            }
        }
        #region Methods 

        /// <summary>
        /// Reads back the request saved by ExecuteAddAZoneCommand or ExecuteZoneSelectedCommand. If
        /// the read fails, for example because the key is absent, the error is logged and the
        /// current request and _siteId stay as they were.
        /// </summary>
        private async Task LoadFromCache()
        {
            Logger.LogEvent("Executing LoadFromCache.");
            try
            {
                var appliance = await BlobCache.InMemory.GetObject<AddApplianceRequest>(DataKeys.AddApplianceRequest);
                // Validation errors carried over in the saved request are cleared; each level is
                // null-checked, so a request without errors passes through.
                appliance.Errors?.Errors?.Clear();
                AddApplianceRequest = appliance;
                _siteId = appliance.SiteId;
                Logger.LogEvent($"Successfully loaded add appliance request from cache. Appliance Id: {AddApplianceRequest?.Id}. Site Id: {AddApplianceRequest?.SiteId}.");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Pushes a confirmation dialog page whose "No" button has no action, so choosing it only
        /// closes the dialog and leaves this page as it is.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close button. Appliance Id: {AddApplianceRequest?.Id}. Site Id: {AddApplianceRequest?.SiteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var config = new CommonDialogConfig(LanguageResources.AreYouSureTitle, 
                        LanguageResources.AreYouSureYouWantToCancel, string.Empty, nameof(ExecuteCloseCommand))
                    {
                        Buttons = new List<DialogButton>{ new DialogButton
                            {
                                ButtonText = LanguageResources.NoUppercase
                            },
                            new DialogButton
                            {
                                ButtonText = LanguageResources.YesUppercase,
                                ButtonAction = async () =>
                                {
                                    CanNavigate = false;
                                    try
                                    {
                                        await BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>();

                                        Logger.LogEvent("Navigating back to root from AddApplianceToZoneViewModel.");
                                        await NavigationService.GoBackToRootAsync();
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }
                                }
                            }
                        }
                    };

                    var commonDialogParamApplianceId = new NavigationParameters
                    {
                        { NavigationParams.CommonDialogConfig, config }
                    };

                    await NavigationService.NavigateAsync(ViewUris.CommonDialog, commonDialogParamApplianceId);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    // CanNavigate comes back as soon as the dialog page has been pushed, not when
                    // the user answers; the "Yes" action sets the flag on its own.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the add-zone flow, passing FromAddAppliance and the site id so that flow knows
        /// which site it is working for.
        /// </summary>
        private async void ExecuteAddAZoneCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the add zone button. Appliance Id: {AddApplianceRequest?.Id}. Site Id: {AddApplianceRequest?.SiteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Saved before navigating so that LoadFromCache can restore the request if
                    // this view model is rebuilt.
                    await BlobCache.InMemory.InsertObject(DataKeys.AddApplianceRequest, AddApplianceRequest);
                    var param = new NavigationParameters
                    {
                        { NavigationParams.FromAddAppliance, true },
                        { NavigationParams.SiteId, AddApplianceRequest.SiteId }
                    };
                    await NavigationService.NavigateAsync(ViewUris.AddZone, param);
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

        private async void ExecuteZoneSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // A parameter that is not a DirectZone makes SelectedZone null; the assignment
                    // to ZoneId below then throws, the exception is logged and no navigation
                    // happens.
                    SelectedZone = obj as DirectZone;
                    Logger.LogEvent($"User has selected a zone. Zone Id: {SelectedZone?.Id}. Appliance Id: {AddApplianceRequest?.Id}. Site Id: {AddApplianceRequest?.SiteId}.");
                    AddApplianceRequest.ZoneId = SelectedZone.Id;

                    // The request is cached with the chosen ZoneId before the add dialog opens, so
                    // LoadFromCache can restore it with that zone.
                    await BlobCache.InMemory.InsertObject(DataKeys.AddApplianceRequest, AddApplianceRequest);
                    await NavigationService.NavigateAsync(ViewUris.DialogAddAppliance);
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
        /// Opens the info card page with the add-zone help cards.
        /// </summary>
        private async void ExecuteZoneHelpCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the help button. Appliance Id: {AddApplianceRequest?.Id}. Site Id: {AddApplianceRequest?.SiteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                    {
                        { NavigationParams.CardsList, InfoCardLists.AddZoneInfoCards }
                    };
                    await NavigationService.NavigateAsync(ViewUris.InfoCardPage, param);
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
        /// Reads the site's zone list from the LocalMachine cache, adds a product count to each
        /// zone, sorts the zones by name and publishes them in AvailableZones, with IsRefreshing
        /// true while this runs.
        /// </summary>
        private async Task GetZonesAndAppliances()
        {
            Logger.LogEvent($"Executing {nameof(GetZonesAndAppliances)}. Appliance Id: {AddApplianceRequest?.Id}. Site Id: {AddApplianceRequest?.SiteId}.");

            try
            {
                IsRefreshing = true;

                var zonesList = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{AddApplianceRequest.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                if (zonesList != null)
                {
                    foreach (var z in zonesList)
                    {
                        // For example, a zone holding 1 appliance gets "1 " followed by
                        // ProductLowercase, while 0 or 3 appliances use ProductsLowercase.
                        z.ZoneSubText = $"{z.DirectAppliances.Count} {(z.DirectAppliances.Count == 1 ? LanguageResources.ProductLowercase : LanguageResources.ProductsLowercase)}";
                    }

                    // A new collection replaces the old one, so the view rebinds to it instead of
                    // receiving item-by-item changes.
                    AvailableZones = new ObservableCollection<DirectZone>(zonesList.OrderBy(x => x.ZoneName).ToList());
                    // AvailableZones is never null at this point, so HasNoZones is true exactly
                    // when the cached list is empty.
                    HasNoZones = AvailableZones == null || AvailableZones.Count < 1;
                }

                Logger.LogEvent($"Successfully received zones and appliances from local storage.  Number of zones: {zonesList?.Count}.  Appliance Id: {AddApplianceRequest?.Id}. Site Id: {AddApplianceRequest?.SiteId}.");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // Cleared in finally so the refresh indicator stops even if reading or sorting
                // throws.
                IsRefreshing = false;
            }
        }
        #endregion
    }
}

/*
 * Lets the user pick appliances in one zone and move them to another zone. Initialize takes the
 * zone from the navigation parameters, loads that zone's appliances from the local Akavache cache
 * keyed by site, and clears the selection. Each tap on an appliance toggles its IsSelected flag
 * and adds or removes its Id in AppliancesSelected. SelectZoneCommand then hands that list, with
 * the site and zone Ids, to the SelectZone page. Both navigation commands share the CanNavigate
 * flag, so only one navigation runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common.Utils;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    public class MoveAppliancesPageViewModel : BaseViewModel
    {
        ObservableCollection<DirectAppliance> _appliances;
        DirectZone _currentZone;
        bool _hasNoAppliances;
        /// <summary>
        /// Holds appliance Ids, not objects, in tap order. This list is what gets passed to
        /// SelectZone, so it has to stay in step with each appliance's IsSelected flag.
        /// </summary>
        List<string> _appliancesSelected = new List<string>();
        bool _isRefreshing;
        bool _showTitle;
        public MoveAppliancesPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            ApplianceSelectedCommand = new Command(ExecuteApplianceSelectedCommand);
            SelectZoneCommand = new Command(ExecuteSelectZoneCommand);
            NavigateBackToZoneCommand = new Command(ExecuteNavigateBackToZoneCommand);
        }
        public ICommand ApplianceSelectedCommand { get; set; }
        public ICommand SelectZoneCommand { get; set; }
        public ICommand NavigateBackToZoneCommand { get; set; }
        public bool IsRefreshing { get => _isRefreshing; set => SetProperty(ref _isRefreshing, value); }
        public DirectZone CurrentZone
        {
            get => _currentZone;
            set => SetProperty(ref _currentZone, value);
        }
        public ObservableCollection<DirectAppliance> Appliances
        {
            get => _appliances;
            set => SetProperty(ref _appliances, value);
        }
        public List<string> AppliancesSelected
        {
            get => _appliancesSelected;
            set => SetProperty(ref _appliancesSelected, value);
        }
        public bool ShowTitle { get => _showTitle; set => SetProperty(ref _showTitle, value); }
        public bool HasNoAppliances { get => _hasNoAppliances; set => SetProperty(ref _hasNoAppliances, value); }
        /// <summary>
        /// Without a currentZone parameter nothing is loaded and Appliances stays null.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                if (parameters.ContainsKey("currentZone"))
                {
                    CurrentZone = parameters.GetValue<DirectZone>("currentZone");

                    // The selection is reset after the cache load, so each visit starts with no
                    // Ids selected.
                    await RefreshAppliancesFromCache();
                    AppliancesSelected = new List<string>();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }
        public void ExecuteApplianceSelectedCommand(object obj)
        {
            var appliance = (DirectAppliance)obj;

            // The wording is chosen from the state before the toggle below, so an appliance that
            // is currently selected is logged as being unselected.
            Logger.LogEvent($"User has {(appliance?.IsSelected == true ? "unselected" : "selected")} an appliance. " +
                                $"Appliance Id: {appliance?.Id}. " +
                                $"Zone Id: {CurrentZone?.Id}. Site Id: {CurrentZone?.SiteId}.");

            if (appliance != null)
            {
                // IsSelected is flipped and the Id list updated in the same branch. Removal is
                // guarded by Contains, so an Id that is not in the list is left alone.
                if (appliance.IsSelected)
                {
                    appliance.IsSelected = false;
                    // When accessibility is on, the appliance name plus a localized selected or
                    // unselected word is announced through a platform dependency service.
                    if (IsAccessbilityEnabled)
                    {
                        DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{appliance.FriendlyName} {ScreenReaderLanguageResources.Unselected}");
                    }
                    if (AppliancesSelected.Contains(appliance.Id))
                    {
                        AppliancesSelected.Remove(appliance.Id);
                    }
                }
                else
                {
                    appliance.IsSelected = true;
                    if (IsAccessbilityEnabled)
                    {
                        DependencyService.Get<IAccessibilityExtensions>().SendAccessibilityText($"{appliance.FriendlyName} {ScreenReaderLanguageResources.Selected}");
                    }
                    AppliancesSelected.Add(appliance.Id);
                }
            }

        }
        public async void ExecuteSelectZoneCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the select zone button. " +
                $"Zone Id: {CurrentZone?.Id}. " +
                $"Site Id: {CurrentZone?.SiteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // With nothing selected the button does nothing, though CanNavigate is still
                    // cleared and then restored.
                    if (AppliancesSelected.Count > 0)
                    {
                        var param = new NavigationParameters
                        {
                            {"selectZoneMode", SelectZoneMode.MoveMultipleAppliances },
                            { "selectedAppliances", AppliancesSelected },
                            { "siteId", CurrentZone.SiteId },
                            { "currentZoneId", CurrentZone.Id}
                        };
                        // The ../ prefix makes Prism drop this page from the stack as it opens
                        // SelectZone, so going back from SelectZone skips this selection screen.
                        await NavigationService.NavigateAsync("../SelectZone", param);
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
        /// Uses the same CanNavigate guard as SelectZone: a second tap during the await is ignored,
        /// and finally re-enables navigation even if GoBackAsync throws.
        /// </summary>
        public async void ExecuteNavigateBackToZoneCommand()
        {
            Logger.LogEvent($"User has pressed the back to zone button. Navigating back from {nameof(MoveAppliancesPageViewModel)}. " +
                $"Zone Id: {CurrentZone?.Id}. " +
                $"Site Id: {CurrentZone?.SiteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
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
        async Task RefreshAppliancesFromCache()
        {
            Logger.LogEvent($"Executing {nameof(RefreshAppliancesFromCache)}. " +
                $"Zone Id: {CurrentZone?.Id}. " +
                $"Site Id: {CurrentZone?.SiteId}.");
            try
            {
                // Zones are cached per site under the key Zones followed by the site Id. Any error
                // from the cache read, such as a missing key, becomes an empty list, so the page
                // shows no appliances instead of failing.
                var allZones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{CurrentZone.SiteId}")
                                               .Catch(Observable.Return(new List<DirectZone>()));

                // The cached copy of the current zone is looked up by Id, so the list reflects the
                // cache rather than the DirectZone object passed in.
                var zone = allZones.FirstOrDefault(x => x.Id == CurrentZone.Id);

                if (zone?.DirectAppliances != null)
                {
                    // Example: cached appliances Oven, Boiler and Cooker become Boiler, Cooker,
                    // Oven, with ShowTitle true. An empty cached list gives ShowTitle false.
                    var appliancesList = zone.DirectAppliances.OrderBy(x => x.FriendlyName).ToList();
                    ShowTitle = appliancesList.Count > 0;
                    Appliances = new ObservableCollection<DirectAppliance>(appliancesList);
                }
                else
                {
                    ShowTitle = false;
                    Appliances = new ObservableCollection<DirectAppliance>();
                }
                
                // HasNoAppliances is computed after both branches, so it is true both for an empty
                // cached list and for a zone missing from the cache.
                HasNoAppliances = Appliances.Count < 1;

                Logger.LogEvent($"Successfully got appliances from cache. " +
                    $"Zone Id: {CurrentZone?.Id}. " +
                    $"Site Id: {CurrentZone?.SiteId}. " +
                    $"Number of Appliances: {CurrentZone?.DirectAppliances?.Count}.");
            }
            catch (Exception e)
            {
                Logger.LogException(e);
            }
        }
    }
}

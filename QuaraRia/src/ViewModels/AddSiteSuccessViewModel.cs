/*
 * Drives the confirmation screen shown after a site is added, offering to add a product or to
 * close. Initialize preloads an image and stores the site id. OnNavigatedTo then reads that site's
 * cached zones to record whether zones or appliances already exist. The add command opens the
 * appliance verify page for the site, and close hands the site id to GoBackToRootOrOverview on the
 * main thread. Both commands share the CanNavigate guard against repeated taps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Akavache;
using QuaraRia.Interfaces;
using QuaraRia.Model;
using FFImageLoading;
using MobileControls.Common.Utils;
using MobileControls.Controls;
using MobileControls.Interfaces;
using MobileControls.Model.APIResponse;
using MobileControls.Model.ControlModels;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using static QuaraRia.Common.Constants.ApplicationConstants;
using Command = Xamarin.Forms.Command;

namespace QuaraRia.ViewModels
{
    public class AddSiteSuccessViewModel : BaseViewModel
    {
        #region ... Private Variables ...
        private Guid _siteId;
        /// <summary>
        /// Both flags start false and keep that value if the cache read in OnNavigatedTo fails or
        /// the site has no zones.
        /// </summary>
        private bool _hasZonesAlready = false;
        private bool _hasAppliancesAlready = false;
        #endregion

        #region ... Constructor ...
        public AddSiteSuccessViewModel(INavigationService navigationService) : base(navigationService)
        {
            AddProductCommand = new Command(ExecuteAddProductCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
        }
        #endregion

        #region ... Public Variables ...
        public ICommand AddProductCommand { get; set; }
        public ICommand CloseCommand { get; set; }
        #endregion

        #region ... Methods ...
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (parameters.ContainsKey("siteId"))
            {
                try
                {
                    // Prism calls Initialize before OnNavigatedTo on the first navigation, so
                    // _siteId is already set when it builds the "Zones" cache key; a missing or
                    // unreadable entry becomes an empty list.
                    var zones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_siteId}").Catch(Observable.Return(new List<DirectZone>()));

                    if (zones == null) zones = new List<DirectZone>();

                    _hasZonesAlready = zones.Count > 0;
                    // With two cached zones that have no appliances, for example, _hasZonesAlready
                    // becomes true and _hasAppliancesAlready false; a single appliance in any zone
                    // sets it true.
                    _hasAppliancesAlready = zones.Any(x => x.DirectAppliances.Count > 0);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Preload the image required
            try
            {
                // The null-conditional calls and the catch mean a failed preload is only logged
                // and never stops the page from initializing.
                ImageService.Instance?.LoadCompiledResource("temp_circle")?.Preload();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            // Set up parameters
            if (parameters.ContainsKey("siteId"))
            {
                _siteId = parameters.GetValue<Guid>("siteId");
            }
        }

        /// <summary>
        /// Add First Appliance
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteAddProductCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the add another product button. Site Id: {_siteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Only the site id is passed on, so the appliance flow continues for the site
                    // just added.
                    NavigationParameters param = new NavigationParameters
                    {
                        {"siteId",_siteId }
                    };
                    await NavigationService.NavigateAsync(nameof(QuaraRia.Views.AddApplianceVerifyPage), param);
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
        /// Close and return back to site details
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the close product button. Site Id: {_siteId}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Bug in prism:  Prism.Plugin.Popups 1.1.5 doesnt support await for Popup navigation 
                    // It will work as long as you run it within context of the UI thread.
                    // https://www.scottlogic.com/blog/2019/10/23/prism-and-mvvm.html
                    Device.BeginInvokeOnMainThread(async () => await GoBackToRootOrOverview(_siteId));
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
        #endregion
    }
}

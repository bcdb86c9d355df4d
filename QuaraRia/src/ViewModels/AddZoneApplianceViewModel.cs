/*
 * Drives a page that offers to add a zone or an appliance to one site, with help and close
 * actions. Initialize stores the site id from the navigation parameters, and OnNavigatedTo uses
 * that id to read the site's cached zone list and record whether any zones or appliances exist.
 * Each button handler logs the press and runs only while CanNavigate is true. It clears the flag
 * for the length of its async work and restores it in a finally block, so a second tap during
 * navigation is ignored. The zone and appliance buttons replace this page with the next step and
 * pass the site id along.
 */
using QuaraRia.Common.Constants;
using QuaraRia.Common.Utils;
using Prism.Navigation;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using MobileControls.Common.Utils;
using Akavache;
using QuaraRia.Resx;
using System.Collections.Generic;
using QuaraRia.Model;
using System.Reactive.Linq;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// AddZoneApplianceViewModel is view model for AddZoneApplianceView
    /// </summary>
    public class AddZoneApplianceViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplies the title and detail text of the confirm-cancel dialog shown by the close
        /// button.
        /// </summary>
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Site whose zones are read and which is forwarded to the next pages; stays Guid.Empty if
        /// Initialize got no "siteId" parameter.
        /// </summary>
        private Guid _siteId;

        /// <summary>
        /// True when the cached zone list for the site has at least one entry; set in
        /// OnNavigatedTo.
        /// </summary>
        private bool _hasZonesAlready = false;

        /// <summary>
        /// True when at least one cached zone holds one or more appliances.
        /// </summary>
        private bool _hasAppliancesAlready = false;

        public AddZoneApplianceViewModel(INavigationService navigationService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            // The help handler returns a Task, so it is wrapped in an async lambda; the other
            // handlers are async void and bind directly.
            NeedHelpCommand = new Command(async () => await ExecuteNeedHelpCommand(null));
            CloseCommand = new Command(ExecuteCloseCommand);
            SelectZoneCommand = new Command(ExecuteSelectZoneCommand);
            SelectApplianceCommand = new Command(ExecuteSelectApplianceCommand);
        }

        public ICommand NeedHelpCommand { get; set; }

        public ICommand CloseCommand { get; set; }

        public ICommand SelectZoneCommand { get; set; }

        public ICommand SelectApplianceCommand { get; set; }

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            // Only overwrite _siteId when the caller supplied one.
            if (parameters.ContainsKey("siteId"))
            {
                _siteId = parameters.GetValue<Guid>("siteId");
            }
        }

        /// <summary>
        /// Declared async void because it overrides a void navigation callback; every error is
        /// caught below so none escapes to the caller.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("siteId"))
                {
                    try
                    {
                        // The cache key is "Zones" followed by the site Guid; Catch turns any read
                        // failure, including a missing key, into an empty list, so the flags below
                        // end up false instead of the call throwing.
                        List<DirectZone> cachedBlobData = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{_siteId}")
                            .Catch(Observable.Return(new List<DirectZone>()));

                        List<DirectZone> getZoneData = cachedBlobData;

                        // Guards against a null stored under the key, which Catch would not
                        // replace.
                        if (getZoneData == null)
                        {
                            getZoneData = new List<DirectZone>(); 
                        }

                        // For example, two zones where only one holds an appliance give true for
                        // both flags; an empty list gives false for both.
                        _hasZonesAlready = getZoneData.Count > 0;
                        _hasAppliancesAlready = getZoneData.Any(x => x.DirectAppliances.Count > 0);
                    }
                    catch (Exception ex)
                    {
                        ex.LogException();
                    }
                }

            }
            catch (Exception ex)
            {
                ex.LogException();
            }
            finally
            {
                // Re-enables the buttons once the cache check finishes, whatever its outcome.
                CanNavigate = true;
            }
        }

        /// <summary>
        ///  Method to handle need help button
        /// </summary>
        /// <param name="obj">commandParameter from XAML file</param>
        private async Task ExecuteNeedHelpCommand(object obj)
        {
            $"User has pressed the help button. Launching AddZoneApplianceURL in browser. Site Id: {_siteId}.".LogEvent();

            // Skips the press while another navigation or browser launch is in progress.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    //Launch help article URL in the browser
                    await Browser.OpenAsync(new Uri(await Constants.GetUrl("AddZoneApplianceURL")));
                }
                catch (Exception ex)
                {
                    ex.LogException();
                }
                finally
                {
                    // Restored after the browser call returns or fails, so the help button works
                    // again.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        ///  Method to handle close button
        /// </summary>
        /// <param name="obj">commandParameter from XAML file</param>
        private async void ExecuteCloseCommand(object obj)
        {
            $"User has pressed the close button. Site Id: {_siteId}.".LogEvent();

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {

                    
                        // The dialog is built in code and handed to the CommonDialog page as a
                        // navigation parameter instead of being shown directly.
                        var config = new MobileControls.Models.CommonDialogConfig(_dialogMessages.ConfirmCancel.Title,
                                                                                  _dialogMessages.ConfirmCancel.Detail,
                                                                                  string.Empty, nameof(ExecuteCloseCommand));

                        List<MobileControls.Model.ControlModels.DialogButton> configButtons = new List<MobileControls.Model.ControlModels.DialogButton>();
                        // The No button has no action, so choosing it just leaves the user on this
                        // page.
                        configButtons.Add(new MobileControls.Model.ControlModels.DialogButton { ButtonText = LanguageResources.NoUppercase });
                        // The Yes action runs later, when the dialog invokes it, after the outer
                        // finally has already restored CanNavigate, so it clears the flag again
                        // itself around GoBackAsync.
                        configButtons.Add(new MobileControls.Model.ControlModels.DialogButton { ButtonText = LanguageResources.YesUppercase,
                                                                                                ButtonAction = async () => {
                                                                                                    CanNavigate = false;
                                                                                                    try
                                                                                                    {
                                                                                                        "Navigating back from AddZoneApplianceViewModel.".LogEvent();
                                                                                                        await NavigationService.GoBackAsync();
                                                                                                    }
                                                                                                    finally
                                                                                                    {
                                                                                                        CanNavigate = true;
                                                                                                    }
                                                                                                }
                        });

                        config.Buttons = configButtons;
                    
                    var commonDialogParamApplianceId = new NavigationParameters
                                                                {
                                                                    { "commonDialogConfig", config}
                                                                };

                    // Returns once the dialog page has been navigated to; the outer finally then
                    // re-enables this page's buttons.
                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
                }
                catch (Exception ex)
                {
                    ex.LogException();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Command to handle the AddZone button
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteSelectZoneCommand(object obj)
        {
            $"User has pressed the add zone button. Site Id: {_siteId}.".LogEvent();

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        { "siteId", _siteId}
                    };

                    // The "../" prefix makes Prism remove this page and push AddZone in its place,
                    // so going back from AddZone does not return to this chooser.
                    await NavigationService.NavigateAsync("../AddZone", param);
                }
                catch (Exception ex)
                {
                    ex.LogException();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Command to handle the AddAppliance button
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteSelectApplianceCommand(object obj)
        {
            $"User has pressed the add appliance button. Site Id: {_siteId}.".LogEvent();

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters
                    {
                        { "siteId", _siteId}
                    };

                    // Same replacement pattern for the appliance flow, again carrying the site id.
                    await NavigationService.NavigateAsync("../AddApplianceVerifyPage", param);
                }
                catch (Exception ex)
                {
                    ex.LogException();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}

using Akavache;
using QuaraRia.BLE;
using QuaraRia.Common.Constants;
using QuaraRia.Common.Utils;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common;
using MobileControls.Common.Utils;
using MobileControls.Models;
using MobileControls.Models.Interfaces;
using Prism.Navigation;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// View model for editing an appliance's Wi-Fi SSID, proxy and static IP settings. It sends
    /// them on through DialogConnectingToAppliance with the BLEWriteCharacteristics dialog type.
    /// </summary>
    public class EditApplianceNetworkViewModel : BaseViewModel
    {
        private readonly DialogMessages _dialogMessages;
        private bool _isStaticIPVisible;
        private bool _showPassword;
        private int _sSIDMaxLength;
        /// <summary>
        /// Starting with an empty instance lets UpdateStaticProxyDisplay and ValidateFields run
        /// before any settings are passed in.
        /// </summary>
        private ApplianceNetworkSettings _applianceNetworkSettings = new ApplianceNetworkSettings();
        private bool _isProxyVisible = false;
        /// <summary>
        /// These starting texts match what UpdateStaticProxyDisplay produces when every proxy and
        /// static IP field is blank.
        /// </summary>
        private string _proxyLabelText = LanguageResources.None;
        private string _staticIPLabelText = LanguageResources.Auto;

        /// <summary>
        /// Constructor for the EditApplianceNetworkViewModel.
        /// </summary>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="dialogMessages">The dialog messages.</param>
        public EditApplianceNetworkViewModel(INavigationService navigationService,
                                             DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            HelpCommand = new Command(ExecuteHelpCommand);
            NextCommand = new Command(ExecuteNextCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
            BackCommand = new Command(ExecuteBackCommand);
            ExpandSectionCommand = new Command(ExecuteExpandSectionCommand);
            // Toggling the flag only switches how the password text is shown. The stored password
            // is not changed.
            ShowHidePasswordCommand = new Command(() => ShowPassword = !ShowPassword);
        }

        #region Properties

        /// <summary>
        /// Gets or sets the help command.
        /// </summary>
        public ICommand HelpCommand { get; set; }

        /// <summary>
        /// Gets or sets the next command.
        /// </summary>
        public ICommand NextCommand { get; set; }

        /// <summary>
        /// Gets or sets the back command.
        /// </summary>
        public ICommand BackCommand { get; set; }

        /// <summary>
        /// Gets or sets the close command.
        /// </summary>
        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// Gets or sets the expand section command.
        /// </summary>
        public ICommand ExpandSectionCommand { get; set; }

        /// <summary>
        /// Gets or sets the proxy title tapped action.
        /// </summary>
        public Action ProxyTitleTappedAction { get; set; }

        /// <summary>
        /// Gets or sets the static IP title tapped action.
        /// </summary>
        public Action StaticIPTitleTappedAction { get; set; }

        /// <summary>
        /// Gets or sets the show/hide password command.
        /// </summary>
        public ICommand ShowHidePasswordCommand { get; set; }

        /// <summary>
        /// Gets or sets the appliance network settings.
        /// </summary>
        public ApplianceNetworkSettings ApplianceNetworkSettings
        {
            get
            {
                return _applianceNetworkSettings;
            }
            set
            {
                SetProperty(ref _applianceNetworkSettings, value);
            }
        }

        /// <summary>
        /// Gets or sets the text for the proxy.
        /// Will depend if the appliance has this enabled/disabled.
        /// </summary>
        public string ProxyLabelText
        {
            get
            {
                return _proxyLabelText;
            }
            set
            {
                SetProperty(ref _proxyLabelText, value);
            }
        }

        /// <summary>
        /// Gets or sets the text for the static IP.
        /// Will depend if the appliance has this enabled/disabled.
        /// </summary>
        public string StaticIPLabelText
        {
            get
            {
                return _staticIPLabelText;
            }
            set
            {
                SetProperty(ref _staticIPLabelText, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the password is shown or hidden.
        /// </summary>
        public bool ShowPassword
        {
            get
            {
                return _showPassword;
            }
            set
            {
                SetProperty(ref _showPassword, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the proxy fields are visible or not.
        /// </summary>
        public bool IsProxyVisible
        {
            get
            {
                return _isProxyVisible;
            }
            set
            {
                SetProperty(ref _isProxyVisible, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the static IP fields are visible or not.
        /// </summary>
        public bool IsStaticIPVisible
        {
            get
            {
                return _isStaticIPVisible;
            }
            set
            {
                SetProperty(ref _isStaticIPVisible, value);
            }
        }

        /// <summary>
        /// Gets or sets the SSID max length.
        /// </summary>
        public int SSIDMaxLength
        {
            get
            {
                return _sSIDMaxLength;
            }
            set
            {
                SetProperty(ref _sSIDMaxLength, value);
            }
        }

        #endregion Properties

        /// <summary>
        /// Handles the initialization of the view model.
        /// </summary>
        /// <param name="parameters">The parameters for the view model.</param>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // When the key is absent, the settings created with the field stay in place, so
                // later reads of its properties do not hit a null object.
                if (parameters.ContainsKey("networkSettings"))
                {
                    ApplianceNetworkSettings networkSettings = parameters.GetValue<ApplianceNetworkSettings>("networkSettings");

                    ApplianceNetworkSettings = networkSettings;
                }

                // The SSID limit depends only on this flag: 32 characters when BLECache reports
                // the firmware allows an MTU request, otherwise 20.
                SSIDMaxLength = BLECache.FirmwareVersionAllowsMTURequest ? 32 : 20;
            }
            catch (Exception ex)
            {
                // Failures are logged only. Properties set before the exception keep their new
                // values.
                MobileControls.Common.Utils.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// When the page appears.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // This runs on every arrival, including returns from WifiList, so the labels
                // follow whatever settings are current. The labels do not depend on the SSID, so
                // refreshing before the SSID update is harmless.
                UpdateStaticProxyDisplay();

                // Get the selected WiFi SSID
                if (parameters.ContainsKey("wifiSSID"))
                {
                    // The selected SSID overwrites any SSID that came in with networkSettings.
                    string selectedSSID = parameters.GetValue<string>("wifiSSID");

                    ApplianceNetworkSettings.SSID = selectedSSID;
                }

                // Check the connection result from the DialogConnectingToAppliance page
                if (parameters.ContainsKey("connectionResult"))
                {
                    // This blocks every command handler while the connection result is handled.
                    // The finally block below clears the flag even if caching or navigation
                    // throws.
                    CanNavigate = false;

                    try
                    {
                        // Every result other than ConnectionSucceeded falls through to the error
                        // dialog.
                        ConnectToApplianceResult result = parameters.GetValue<ConnectToApplianceResult>("connectionResult");

                        // We are finished now and should update the UI with the appliance that has been connected.
                        if (result == ConnectToApplianceResult.ConnectionSucceeded)
                        {
                            // Get the add appliance request from the cache
                            AddApplianceRequest addApplianceRequest = await BlobCache.InMemory.GetObject<AddApplianceRequest>("AddApplianceRequest");

                            // GetObject throws for a missing key, and the outer catch logs that. A
                            // cached null skips everything below, including the "../../"
                            // navigation, so the page stays open. On success the app pops two
                            // pages with refreshAppliances set.
                            if (addApplianceRequest != null)
                            {
                                // Reconnect to any appliances that have been closed to ensure they still have an active connection
                                Task closeTask = CloseActiveBleConnectionsIfAny(true);

                                // Get the list of zones from the cache
                                List<DirectZone> zones = await BlobCache.LocalMachine.GetObject<List<DirectZone>>($"Zones{addApplianceRequest.SiteId}").Catch(Observable.Return(new List<DirectZone>()));

                                // A missing Zones entry is turned into an empty list by the Catch
                                // above, so the cache update is skipped instead of throwing.
                                // Navigation back still happens either way.
                                if (zones != null && zones.Any())
                                {
                                    // Find the zone this new appliance belongs to
                                    DirectZone zone = zones.FirstOrDefault(x => x.Id == addApplianceRequest.ZoneId);

                                    if (zone != null)
                                    {
                                        // Find the newly added appliance
                                        DirectAppliance appliance = zone.DirectAppliances.FirstOrDefault(x => x.Id == addApplianceRequest.Id);

                                        // Changing IsConnected only alters the deserialized copy
                                        // of the zone list. The InsertObject call below writes the
                                        // whole list back under the same site key so the flag
                                        // persists.
                                        if (appliance != null)
                                        {
                                            // All good now, update the connection status.
                                            appliance.IsConnected = true;

                                            // Update the zones list in the cache
                                            await BlobCache.LocalMachine.InsertObject<List<DirectZone>>($"Zones{addApplianceRequest.SiteId}", zones);
                                        }
                                    }
                                }

                                // Navigate back to install
                                await NavigationService.NavigateAsync($"../../", new NavigationParameters { { "refreshAppliances", true } });
                            }
                        }
                        else
                        {
                            // Something has gone wrong connecting to the appliance. Show the error dialog and navigate back.
                            CommonDialogConfig config = new CommonDialogConfig(LanguageResources.CantConnectToApplianceBLETitle, LanguageResources.CantConnectToApplianceDetail, "", nameof(OnNavigatedTo))
                            {
                                Image = "gr_pop_hub_error",
                                Buttons = new List<MobileControls.Model.ControlModels.DialogButton>
                                {
                                    // OK button
                                    new MobileControls.Model.ControlModels.DialogButton { ButtonText = LanguageResources.OKUppercase, ButtonAction = async () => {
                                            // OK goes back one page only, unlike the two-page pop
                                            // used after a successful connection.
                                            Logger.LogEvent("Navigating back from EditApplianceNetworkViewModel.");

                                            await NavigationService.GoBackAsync();
                                        }
                                    }
                                },
                                CloseWhenBackgroundIsClicked = false
                            };

                            NavigationParameters commonDialogParamApplianceId = new NavigationParameters { { "commonDialogConfig", config } };

                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
                        }
                    }
                    finally
                    {
                        // This runs after both the success path and the error dialog.
                        CanNavigate = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MobileControls.Common.Utils.Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Executes the back command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent("User has pressed the back button. Navigating back from EditApplianceNetworkViewModel.");

            // Taps made while a navigation is still in flight are dropped. The finally block
            // resets the flag so a failed navigation cannot lock the page.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Set that the BLE connection needs to close on the install appliance page
                    NavigationParameters param = new NavigationParameters
                    {
                        { "closeBLEConnection", true }
                    };

                    // GoBackAsync returns to the previous page with closeBLEConnection set.
                    await NavigationService.GoBackAsync(param);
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
        /// Executes the help command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private async void ExecuteHelpCommand(object obj)
        {
            Logger.LogEvent("User has pressed the help button. Navigating to InfoCardPageViewModel. " +
                $"Info card type: {nameof(InfoCardLists.EditApplianceNetworkInfoCards)}.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = new NavigationParameters
                    {
                        { "cardsList", InfoCardLists.EditApplianceNetworkInfoCards }
                    };

                    // The help page receives the info card list specific to this screen.
                    await NavigationService.NavigateAsync("InfoCardPage", param);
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
        /// Executes the expand section command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private async void ExecuteExpandSectionCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the expand/collapse section button. Section tapped: {obj}");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // A null parameter throws here, and the catch below logs it. Values other than
                    // the three section names only refresh the labels. The view's command
                    // parameters must match these strings exactly.
                    if (obj.ToString() == "SSID")
                    {
                        NavigationParameters param = new NavigationParameters
                        {
                            { "returnSelectedNetworkToPreviousPage", true }
                        };

                        // The returnSelectedNetworkToPreviousPage flag asks WifiList to come back
                        // here. The chosen network then arrives as wifiSSID in OnNavigatedTo.
                        await NavigationService.NavigateAsync("WifiList", param);
                    }
                    else if (obj.ToString() == "Proxy")
                    {
                        // The view assigns these actions. When one is unset, tapping that section
                        // does nothing beyond refreshing the labels.
                        ProxyTitleTappedAction?.Invoke();
                    }
                    else if (obj.ToString() == "StaticIP")
                    {
                        StaticIPTitleTappedAction?.Invoke();
                    }

                    // Refresh the display to the user
                    UpdateStaticProxyDisplay();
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
        /// Updates the static and proxy fields displayed to the user.
        /// </summary>
        private void UpdateStaticProxyDisplay()
        {
            Logger.LogEvent($"Executing {nameof(UpdateStaticProxyDisplay)}.");

            // Any static IP, gateway, subnet or DNS field that is not null, empty or whitespace
            // makes the label StaticIP. For example, setting only DnsServer1 gives StaticIP, and
            // leaving all five blank gives Auto.
            StaticIPLabelText =
                !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.StaticIP) ||
                !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.StaticIPGateway) ||
                !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.StaticIPSubnet) ||
                !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.DnsServer1) ||
                !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.DnsServer2)
                    ? LanguageResources.StaticIP
                    : LanguageResources.Auto;

            // The same rule applies to the proxy. Entering only a proxy username is enough to show
            // ManualProxy.
            ProxyLabelText =
                !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyAddress) ||
                !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyPort) ||
                !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyUsername) ||
                !string.IsNullOrWhiteSpace(ApplianceNetworkSettings.ProxyPassword)
                    ? LanguageResources.ManualProxy
                    : LanguageResources.None;
        }

        /// <summary>
        /// Executes the next command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private async void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent("User has pressed the next button");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The length check runs only after ValidateFields passes, and only on Android.
                    // For example, a 25-character SSID is rejected when the limit is 20 but
                    // accepted when it is 32.
                    if (ValidateFields())
                    {
                        // Extra validation to ensure the SSID is not too long for some Android phones
                        if (ApplianceNetworkSettings.SSID.Length > SSIDMaxLength && Device.RuntimePlatform == Device.Android)
                        {
                            Logger.LogEvent($"SSID is too long");

                            // Show error saying the WiFi name is too long
                            await ShowSimpleDialogMessage(_dialogMessages.WiFiNameTooLong, true);

                            // Returning inside the try still runs the finally block, so
                            // CanNavigate is reset and the page stays usable after the error
                            // dialog.
                            return;
                        }

                        // Ask the user to confirm what they are connecting and enter their password
                        EntryContent passwordEntry = CommonDialogContentTypes.GetEntry();
                        passwordEntry.Placeholder = LanguageResources.Password;
                        passwordEntry.IsPassword = true;
                        passwordEntry.AutoCapitalFirstLetter = false;
                        passwordEntry.MaxLength = SSIDMaxLength;

                        CommonDialogConfig commonDialogConfig = new CommonDialogConfig(content: passwordEntry, callerMethodName: nameof(ExecuteNextCommand))
                        {
                            TitleText = LanguageResources.WifiPassword,
                            Buttons = new List<MobileControls.Model.ControlModels.DialogButton>
                            {
                                // Cancel button
                                new MobileControls.Model.ControlModels.DialogButton { ButtonText = LanguageResources.Cancel },
                                // Connect button
                                new MobileControls.Model.ControlModels.DialogButton { ButtonText = LanguageResources.Connect, Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["popupButtonLabelPurpleNoHeight"], ButtonAction = async () => {
                                        // Set the WiFi password
                                        ApplianceNetworkSettings.WifiPassword = passwordEntry.EntryText;

                                        // The password is written onto the same settings object
                                        // that is passed on. DialogConnectingToAppliance later
                                        // reports back through the connectionResult parameter,
                                        // which OnNavigatedTo handles.
                                        NavigationParameters param = new NavigationParameters
                                        {
                                            { "connectToApplianceDialogType", ConnectToApplianceDialogType.BLEWriteCharacteristics },
                                            { "networkSettings", ApplianceNetworkSettings }
                                        };

                                        await NavigationService.NavigateAsync("DialogConnectingToAppliance", param);

                                        Logger.LogEvent("User entered WiFi password. Starting to send to appliance");
                                    }, 
                                    ValidateContent = true
                                }
                            },
                            CloseWhenBackgroundIsClicked = false
                        };

                        // Display the dialog
                        NavigationParameters commonDialogParam = new NavigationParameters
                        {
                            { "commonDialogConfig", commonDialogConfig }
                        };

                        // The Connect action does not check CanNavigate itself. Its
                        // ValidateContent flag is set on that button.
                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);

                    }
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
        /// Validates the fields.
        /// </summary>
        /// <returns>Is the content valid?</returns>
        private bool ValidateFields()
        {
            Logger.LogEvent($"Executing {nameof(ValidateFields)}.");

            // Check the required fields are filled
            bool validSSID = false;
            bool areProxyStaticValid = false;

            // A non-empty SSID is accepted here without calling ValidateProperty. Only an empty or
            // null SSID goes through the model's rule, and that rule alone decides validSSID.
            if (string.IsNullOrEmpty(ApplianceNetworkSettings.SSID))
            {
                Logger.LogEvent($"SSID is too long");

                validSSID = ApplianceNetworkSettings.ValidateProperty(nameof(ApplianceNetworkSettings.SSID));
            }
            else
            {
                validSSID = true;
            }

            // The && chain stops at the first property that fails, so later fields are not
            // validated on that pass. The order here decides which proxy or static IP field is
            // checked first.
            areProxyStaticValid = ApplianceNetworkSettings.ValidateProperty(nameof(ApplianceNetworkSettings.ProxyAddress)) &&
                                  ApplianceNetworkSettings.ValidateProperty(nameof(ApplianceNetworkSettings.ProxyPort)) &&
                                  ApplianceNetworkSettings.ValidateProperty(nameof(ApplianceNetworkSettings.StaticIP)) &&
                                  ApplianceNetworkSettings.ValidateProperty(nameof(ApplianceNetworkSettings.StaticIPGateway)) &&
                                  ApplianceNetworkSettings.ValidateProperty(nameof(ApplianceNetworkSettings.StaticIPSubnet)) &&
                                  ApplianceNetworkSettings.ValidateProperty(nameof(ApplianceNetworkSettings.DnsServer1)) &&
                                  ApplianceNetworkSettings.ValidateProperty(nameof(ApplianceNetworkSettings.DnsServer2));

            Logger.LogEvent($"Validation complete. SSID valid: {validSSID}. Proxy and Static valid: {areProxyStaticValid}.");

            // Both the SSID and the proxy/static checks always run before this combine, so both
            // results are logged.
            return validSSID && areProxyStaticValid;
        }

        /// <summary>
        /// Executes the close command.
        /// </summary>
        /// <param name="obj">The object.</param>
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent("User has pressed the close button.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The Yes action only runs when the user taps it in the dialog. The finally
                    // block below resets CanNavigate as soon as showing the dialog returns.
                    CommonDialogConfig config =
                        new CommonDialogConfig(_dialogMessages.ConfirmCancel.Title, _dialogMessages.ConfirmCancel.Detail, "", nameof(ExecuteCloseCommand))
                        {
                            Buttons = new List<MobileControls.Model.ControlModels.DialogButton>
                        {
                            new MobileControls.Model.ControlModels.DialogButton
                            {
                                ButtonText = LanguageResources.NoUppercase
                            },
                            new MobileControls.Model.ControlModels.DialogButton
                            {
                                ButtonText = LanguageResources.YesUppercase,
                                ButtonAction = async () =>
                                {
                                    // The button action runs on its own, outside the try/finally
                                    // of ExecuteCloseCommand. It therefore sets and clears
                                    // CanNavigate itself.
                                    CanNavigate = false;
                                    try
                                    {
                                        // Reconnect to any appliances that have been closed to ensure they still have an active connection
                                        Task closeTask = CloseActiveBleConnectionsIfAny(true);

                                        // Cancelling pops two pages with refreshFromServer. A
                                        // successful connection pops the same two pages but passes
                                        // refreshAppliances instead.
                                        await NavigationService.NavigateAsync($"../../", new NavigationParameters { { "refreshFromServer", true } });
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }
                                }
                            }
                        }
                        };

                    INavigationParameters commonDialogParamApplianceId = new NavigationParameters { { "commonDialogConfig", config } };

                    await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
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
    }
}

/*
 * Drives a page that lists nearby WiFi networks and passes the chosen one on to an appliance setup
 * flow. A scan is started through the platform IWifiNetworkReceiver service, and the results
 * arrive later as a WifiNetworksMessage on MessagingCenter, which replaces WiFiNetworks.
 * IsRefreshing is set when a scan starts and cleared when results or an error arrive, so it also
 * keeps scans from overlapping. Selecting a network either returns its SSID to the previous page
 * or opens a password dialog that leads to the appliance connection dialog, depending on
 * ReturnSelectedNetworkToPreviousPage. Every user command is guarded by CanNavigate, which is
 * cleared for the duration of the action and restored in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using QuaraRia.BLE;
using QuaraRia.Common.Constants;
using QuaraRia.Common.DependancyService;
using QuaraRia.Model;
using QuaraRia.Resx;
using MobileControls.Common;
using MobileControls.Common.Utils;
using MobileControls.Controls.Popup;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using MobileControls.Models.Interfaces;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Command = Xamarin.Forms.Command;
using Device = Xamarin.Forms.Device;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// View model for the WiFi list page; its commands are bound from the view, and the navigation
    /// hooks start and stop scanning.
    /// </summary>
    public class WifiListViewModel : BaseViewModel
    {
        /// <summary>
        /// Injected message set used for the unsupported-frequency and name-too-long dialogs.
        /// </summary>
        private readonly Common.Constants.DialogMessages _dialogMessages;
        private bool _isRefreshing;
        private bool _isWiFiEnabled;
        /// <summary>
        /// When true, the page acts as a network picker and sends the chosen SSID back with
        /// GoBackAsync. When false, it runs the password and connect flow itself. It is set only
        /// from the navigation parameter of the same name.
        /// </summary>
        private bool _returnSelectedNetworkToPreviousPage;
        private WifiInformation _selectedNetwork;
        private bool _showSettingsLink;
        private string _subtitle;
        private string _subtitleColor;
        private ObservableCollection<WifiInformation> _wiFiNetworks;

        /// <summary>
        /// Tracks whether this instance currently has a MessagingCenter subscription, so repeated
        /// scans do not add a second handler.
        /// </summary>
        private bool _isRegisteredForEvents = false;

        public WifiListViewModel(INavigationService navigationService, Common.Constants.DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            BackCommand = new Command(ExecuteBackCommand);
            OpenWiFiSettingsCommand = new Command(ExecuteOpenWiFiSettingsCommand);
            OpenContextCommand = new Command(ExecuteOpenContextCommand);
            RefreshCommand = new Command(ExecuteRefreshCommand);
            NetworkSelectedCommand = new Command(ExecuteNetworkSelectedCommand);
            SkipToManualEnterCommand = new Command(ExecuteSkipToManualEnterCommand);

            // The returned task is not awaited, so the constructor returns before IsWiFiEnabled
            // and the subtitle are filled in.
            UpdateSubtitle();
        }

        public bool IsWiFiEnabled
        {
            get => _isWiFiEnabled;
            set => SetProperty(ref _isWiFiEnabled, value);
        }

        public string Subtitle
        {
            get => _subtitle;
            set => SetProperty(ref _subtitle, value);
        }

        public string SubtitleColor
        {
            get => _subtitleColor;
            set => SetProperty(ref _subtitleColor, value);
        }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        public bool IsRegisteredForEvents
        {
            get => _isRegisteredForEvents;
            set => SetProperty(ref _isRegisteredForEvents, value);
        }

        public ICommand BackCommand { get; set; }
        public ICommand RefreshCommand { get; set; }
        public ICommand OpenContextCommand { get; set; }
        public ICommand OpenWiFiSettingsCommand { get; set; }
        public ICommand NetworkSelectedCommand { get; set; }
        public ICommand SkipToManualEnterCommand { get; set; }

        public ObservableCollection<WifiInformation> WiFiNetworks
        {
            get => _wiFiNetworks;
            set => SetProperty(ref _wiFiNetworks, value);
        }

        public WifiInformation SelectedNetwork
        {
            get => _selectedNetwork;
            set => SetProperty(ref _selectedNetwork, value);
        }

        public bool ReturnSelectedNetworkToPreviousPage
        {
            get => _returnSelectedNetworkToPreviousPage;
            set => SetProperty(ref _returnSelectedNetworkToPreviousPage, value);
        }

        public bool ShowSettingsLink
        {
            get => _showSettingsLink;
            set => SetProperty(ref _showSettingsLink, value);
        }

        /// <summary>
        /// Handles two arrivals: a return carrying a "connectionResult" from the connection dialog,
        /// or a normal entry, which starts listening and scanning.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // Cleared first so that GetNetworks, whose guard is !IsRefreshing, can start a
                // fresh scan even if a previous one never reported back.
                IsRefreshing = false;
                // Blocks the user commands while this method's navigation runs; the finally block
                // re-enables them whichever branch is taken.
                CanNavigate = false;

                if (parameters.ContainsKey("returnSelectedNetworkToPreviousPage"))
                    ReturnSelectedNetworkToPreviousPage = parameters.GetValue<bool>("returnSelectedNetworkToPreviousPage");

                // When a connection result is present, no scan is started and no subscription is
                // made in this pass.
                if (parameters.ContainsKey("connectionResult"))
                {
                    var connectionResult = parameters.GetValue<ConnectToApplianceResult>("connectionResult");
                    if (connectionResult == ConnectToApplianceResult.ConnectionSucceeded)
                    {
                        // The returned task is kept in a local but not awaited, so the navigation
                        // to AddApplianceToZone starts without waiting for it.
                        var closeTask = CloseActiveBleConnectionsIfAny(true);
                        var param = new NavigationParameters { { "loadFromCache", true } };
                        await NavigationService.NavigateAsync("AddApplianceToZone", param);
                    }

                    else
                    {
                        // On any result other than ConnectionSucceeded, the error popup cannot be
                        // dismissed by tapping the background. Its only button goes back from this
                        // page.
                        var commonDialogConfig = new CommonDialogConfig(
                            LanguageResources.CantConnectToApplianceBLETitle,
                            LanguageResources.CantConnectToApplianceDetail)
                        {
                            Image = "gr_pop_hub_error",
                            Buttons = new List<DialogButton>
                            {
                                new DialogButton
                                {
                                    ButtonText = LanguageResources.OKUppercase,
                                    ButtonAction = async () =>
                                    {
                                        Logger.LogEvent("Navigating back from WifiListViewModel.");
                                        await NavigationService.GoBackAsync();
                                    }
                                }
                            },
                            CloseWhenBackgroundIsClicked = false
                        };

                        var param = new NavigationParameters
                        {
                            { "commonDialogConfig", commonDialogConfig }
                        };

                        await NavigationService.NavigateAsync("CommonDialog", param);
                    }
                }
                else
                {
                    // Subscribing before the scan starts means results published as soon as the
                    // scan begins are not missed.
                    SubscribeToMessages();
                    await GetNetworks();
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

        /// <summary>
        /// Dropping the subscription means scan results published while this page is not shown are
        /// ignored. OnNavigatedTo subscribes again on a normal return.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
            // Resets the flag so the next GetNetworks call is not blocked by a scan whose results
            // will never reach this instance.
            IsRefreshing = false;
            UnsubscribeFromMessages();
        }

        /// <summary>
        /// Pull-to-refresh handler. If a scan is already in progress, GetNetworks returns without
        /// starting another, and only the subscription is ensured.
        /// </summary>
        public async void ExecuteRefreshCommand(object obj)
        {
            Logger.LogEvent("User has pressed the refresh wifi networks button.");

            try
            {
                SubscribeToMessages();
                await GetNetworks();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Opens the device WiFi settings through the platform service. CanNavigate is held only
        /// for that synchronous call.
        /// </summary>
        private void ExecuteOpenWiFiSettingsCommand(object obj)
        {
            Logger.LogEvent("User has pressed the open wifi settings button");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                      DependencyService.Get<IWifiNetworkReceiver>().OpenWiFiSettings();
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
        /// In picker mode, goes back with no parameters. Otherwise it passes
        /// closeBLEConnection=true so the previous page can close the link.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the back button. Close BLE connection: {!ReturnSelectedNetworkToPreviousPage}.");
            
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters param = null;
                    if (!ReturnSelectedNetworkToPreviousPage)
                        param = new NavigationParameters() { { "closeBLEConnection", true } };

                    Logger.LogEvent("Navigating back from WifiListViewModel.");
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
        /// Runs when a list row is tapped. It checks the network's frequency and SSID length, then
        /// either returns the SSID or shows the password dialog.
        /// </summary>
        private async void ExecuteNetworkSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    SelectedNetwork = obj as WifiInformation;

                    // CanNavigate is restored before the dialog is awaited, so the list stays
                    // usable while the message is shown. The finally block sets it again after the
                    // return.
                    if (!SelectedNetwork.IsFrequencySupported)
                    {
                        Logger.LogEvent("Unsupported frequency attempted");
                        CanNavigate = true;
                        await ShowSimpleDialogMessage(_dialogMessages.UnsupportedWifiFrequency, false);
                        return;
                    }

                    Logger.LogEvent("User has selected a network.");
                    
                    // SSID length limit depends on firmware: 32 when BLECache reports that MTU
                    // requests are allowed, otherwise 20. For example, a 25-character SSID passes
                    // with the newer firmware but is rejected with the older one.
                    int ssidMaxLength = BLECache.FirmwareVersionAllowsMTURequest ? 32 : 20;
                    // The length check applies only on Android; on iOS any length continues.
                    if (SelectedNetwork.WifiSsid.Length > ssidMaxLength && Device.RuntimePlatform == Device.Android)
                    {
                        Logger.LogEvent("Wifi name too long.");
                        await ShowSimpleDialogMessage(_dialogMessages.WiFiNameTooLong, true);
                        return;
                    }
                    
                    // In picker mode, only the SSID string is returned under "wifiSSID"; no
                    // password is asked for.
                    if (ReturnSelectedNetworkToPreviousPage)
                    {
                        var param = new NavigationParameters { { "wifiSSID", SelectedNetwork.WifiSsid } };
                        Logger.LogEvent("Navigating back from WifiListViewModel.");
                        await NavigationService.GoBackAsync(param);
                    }
                    else
                    {
                        // The password entry also takes ssidMaxLength (32 or 20) as its maximum
                        // length.
                        var passwordEntry = CommonDialogContentTypes.GetEntry();
                        passwordEntry.Placeholder = LanguageResources.Password;
                        passwordEntry.IsPassword = true;
                        passwordEntry.AutoCapitalFirstLetter = false;
                        passwordEntry.MaxLength = ssidMaxLength;

                        // ValidateContent is set on the Connect button, so the dialog checks the
                        // entry before running its action. Cancel has no action and just closes
                        // the popup.
                        var commonDialogConfig = new CommonDialogConfig((ICommonDialogContent) passwordEntry)
                        {
                            TitleText = LanguageResources.WifiPassword,
                            Buttons = new List<DialogButton>
                            {
                                new DialogButton {ButtonText = LanguageResources.Cancel},
                                new DialogButton
                                {
                                    ButtonText = LanguageResources.Connect,
                                    Style = (Style) Application.Current.Resources["popupButtonLabelPurpleNoHeight"],
                                    ButtonAction = async () =>
                                    {
                                        // SelectedNetwork is read when Connect is pressed, not
                                        // when the dialog is built, so it uses whatever the
                                        // property holds at that time.
                                        var applianceNetworkSettings = new ApplianceNetworkSettings
                                        {
                                            SSID = SelectedNetwork.WifiSsid,
                                            WifiPassword = passwordEntry.EntryText
                                        };

                                        // The connection dialog is told to write the settings over
                                        // BLE characteristics. It later reports back through the
                                        // "connectionResult" parameter handled in OnNavigatedTo.
                                        var param = new NavigationParameters
                                        {
                                            {
                                                "connectToApplianceDialogType",
                                                ConnectToApplianceDialogType.BLEWriteCharacteristics
                                            },
                                            { "networkSettings", applianceNetworkSettings }
                                        };


                                        await NavigationService.NavigateAsync("DialogConnectingToAppliance", param);
                                        Logger.LogEvent("User entered WiFi password. Starting to send to appliance");
                                    },
                                    ValidateContent = true
                                }
                            },
                            CloseWhenBackgroundIsClicked = false
                        };

                        var param = new NavigationParameters { { "commonDialogConfig", commonDialogConfig } };

                        await NavigationService.NavigateAsync("CommonDialog", param);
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
        /// Long-press or context variant of network selection. After the same frequency and length
        /// checks, it offers Connect, which opens the same password dialog flow, or Advanced
        /// Settings. Picker mode is not consulted here.
        /// </summary>
        private async void ExecuteOpenContextCommand(object obj)
        {
            Logger.LogEvent("User has pressed the open context button.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    SelectedNetwork = obj as WifiInformation;

                    if (!SelectedNetwork.IsFrequencySupported)
                    {
                        Logger.LogEvent("Unsupported frequency attempted", nameof(ExecuteNetworkSelectedCommand));
                        CanNavigate = true;
                        await ShowSimpleDialogMessage(_dialogMessages.UnsupportedWifiFrequency, false);
                        return;
                    }

                    // Same firmware-dependent limit as in ExecuteNetworkSelectedCommand: 32 or 20
                    // characters, enforced only on Android.
                    int ssidMaxLength = BLECache.FirmwareVersionAllowsMTURequest ? 32 : 20;
                    if (SelectedNetwork.WifiSsid.Length > ssidMaxLength && Device.RuntimePlatform == Device.Android)
                    {
                        Logger.LogEvent("Wifi name too long.", nameof(ExecuteNetworkSelectedCommand));
                        await ShowSimpleDialogMessage(_dialogMessages.WiFiNameTooLong, true);
                        return;
                    }

                    var contextConfig = new ContextDialogConfig {
                        ShowCancel = true, 
                        CancelText = LanguageResources.Cancel, 
                        ContextItems = new ObservableCollection<ContextDialogItem>
                        {
                            new ContextDialogItem
                            {
                                Text = LanguageResources.Connect,
                                Action = async () =>
                                {
                                    // The password dialog is built only when the Connect item is
                                    // chosen. The item's action runs after this method's finally
                                    // block has restored CanNavigate.
                                    var passwordEntry = CommonDialogContentTypes.GetEntry();
                                    passwordEntry.Placeholder = LanguageResources.Password;
                                    passwordEntry.IsPassword = true;
                                    passwordEntry.AutoCapitalFirstLetter = false;
                                    passwordEntry.MaxLength = ssidMaxLength;

                                    var commonDialogConfig = new CommonDialogConfig((ICommonDialogContent) passwordEntry)
                                    {
                                        TitleText = LanguageResources.WifiPassword,
                                        Buttons = new List<DialogButton>
                                        {
                                            new DialogButton {ButtonText = LanguageResources.Cancel},
                                            new DialogButton
                                            {
                                                ButtonText = LanguageResources.Connect,
                                                Style = (Style) Application.Current.Resources[
                                                    "popupButtonLabelPurpleNoHeight"],
                                                ButtonAction = async () =>
                                                {
                                                    var applianceNetworkSettings = new ApplianceNetworkSettings
                                                    {
                                                        SSID = SelectedNetwork.WifiSsid,
                                                        WifiPassword = passwordEntry.EntryText
                                                    };

                                                    var param = new NavigationParameters
                                                    {
                                                        {
                                                            "connectToApplianceDialogType",
                                                            ConnectToApplianceDialogType.BLEWriteCharacteristics
                                                        },
                                                        {"networkSettings", applianceNetworkSettings}
                                                    };

                                                    await NavigationService.NavigateAsync(
                                                        "DialogConnectingToAppliance", param);
                                                    Logger.LogEvent(
                                                        "User entered WiFi password. Starting to send to appliance",
                                                        nameof(ExecuteNetworkSelectedCommand));
                                                },
                                                ValidateContent = true
                                            }
                                        },
                                        CloseWhenBackgroundIsClicked = false
                                    };

                                    var param = new NavigationParameters {{"commonDialogConfig", commonDialogConfig}};

                                    await NavigationService.NavigateAsync("CommonDialog", param);
                                },
                                Style = (Style) Application.Current.Resources[
                                    "boldPurpleContextBottomButtonLabelNoHeight"]
                            },
                            new ContextDialogItem
                            {
                                Text = LanguageResources.AdvancedSettings,
                                Action = async () =>
                                {
                                    // Advanced settings opens with the chosen SSID and
                                    // loadFromCache=true.
                                    var param = new NavigationParameters
                                        {{"loadFromCache", true}, {"wifiSSID", SelectedNetwork.WifiSsid}};
                                    await NavigationService.NavigateAsync("AddApplianceAdvanced", param);
                                }
                            }
                        }
                    };

                    var param = new NavigationParameters {{"config", contextConfig}};

                    await NavigationService.NavigateAsync("CommonContextDialog", param);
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
        /// Lets the user type a network name instead of picking one from the list.
        /// </summary>
        private async void ExecuteSkipToManualEnterCommand(object obj)
        {
            Logger.LogEvent("User has pressed the skip to manual enter button.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // In picker mode, a dialog collects a name and returns it as "wifiSSID".
                    // Otherwise it moves to AddApplianceAdvanced with allowSSIDEntry=true so the
                    // name can be typed there.
                    if (ReturnSelectedNetworkToPreviousPage)
                    {
                        // The typed name is capped by the same firmware-dependent 32 or 20
                        // characters. No Android-only condition applies here.
                        int ssidMaxLength = BLECache.FirmwareVersionAllowsMTURequest ? 32 : 20;
                        var ssidEntry = CommonDialogContentTypes.GetEntry();
                        ssidEntry.Placeholder = LanguageResources.WifiName;
                        ssidEntry.MaxLength = ssidMaxLength;

                        // Unlike the password dialogs, CloseWhenBackgroundIsClicked is not set
                        // here, so the popup keeps the config's default for that property.
                        var ssidDialogConfig = new CommonDialogConfig((ICommonDialogContent) ssidEntry)
                        {
                            TitleText = LanguageResources.WifiName,
                            Buttons = new List<DialogButton>
                            {
                                new DialogButton {ButtonText = LanguageResources.Cancel},
                                new DialogButton
                                {
                                    ButtonText = LanguageResources.OKUppercase,
                                    Style = (Style) Application.Current.Resources[
                                        "popupButtonLabelPurpleNoHeight"],
                                    ButtonAction = async () =>
                                    {
                                        var param = new NavigationParameters {{"wifiSSID", ssidEntry.EntryText}};
                                        Logger.LogEvent("Navigating back from WifiListViewModel");
                                        await NavigationService.GoBackAsync(param);
                                    },
                                    ValidateContent = true
                                }
                            }
                        };

                        var param = new NavigationParameters {{"commonDialogConfig", ssidDialogConfig}};
                        await NavigationService.NavigateAsync("CommonDialog", param);
                    }
                    else
                    {
                        var param = new NavigationParameters {{"loadFromCache", true}, {"allowSSIDEntry", true}};
                        await NavigationService.NavigateAsync("AddApplianceAdvanced", param);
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
        /// Starts a scan and returns once it has started; the network list itself is filled later
        /// by UpdateWifiNetworks. A call made while IsRefreshing is true does nothing.
        /// </summary>
        private async Task GetNetworks()
        {
            Logger.LogEvent("Executing GetNetworks.");
            
            try
            {
                if (!IsRefreshing)
                {
                    // Set before any await so that a second call made during the delay or the
                    // subtitle check sees the flag and skips.
                    IsRefreshing = true;
                    
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // On iOS the scan start is preceded by a one-second pause.
                        await Task.Delay(1000);
                    }

                    await UpdateSubtitle();
                    // A false result is turned into an exception so it takes the same path as a
                    // thrown one: the flag is cleared and the message is logged, and the caller
                    // sees no error.
                    if (!await DependencyService.Get<IWifiNetworkReceiver>().StartWifiNetworkScan())
                    {
                        IsRefreshing = false;
                        throw new Exception("Could not start scanning for wifi networks - result was false");
                    }
                }
            }
            catch (Exception ex)
            {
                IsRefreshing = false;
                Logger.LogEvent(ex.Message);
            }
        }

        /// <summary>
        /// Asks the platform whether WiFi is on and sets the subtitle text, its colour and the
        /// settings-link flag to match.
        /// </summary>
        private async Task UpdateSubtitle()
        {
            Logger.LogEvent("Executing UpdateSubtitle.");
            
            IsWiFiEnabled = await DependencyService.Get<IWifiNetworkReceiver>().IsWiFiSwitchedOn();

            // On iOS the subtitle is always the iOS WiFi-disabled text in the first colour, with
            // the settings link shown, whatever IsWiFiEnabled returned. ShowSettingsLink is never
            // set on Android.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Subtitle = LanguageResources.WiFiIsDisablediOS;
                SubtitleColor = "#FF70717D";
                ShowSettingsLink = true;
            }
            else
            {
                // On Android, WiFi on gives the "select a network" prompt in the first colour;
                // WiFi off gives the disabled text in the second colour.
                Subtitle = IsWiFiEnabled
                    ? LanguageResources.PleaseSelectAWifiNetworkFromTheList
                    : LanguageResources.WiFiIsDisabledAndroid;
                SubtitleColor = IsWiFiEnabled ? "#FF70717D" : "#FFC81C5D";
            }
        }

        /// <summary>
        /// Registers UpdateWifiNetworks for "WifiNetworksMessage" once. The flag stops a repeated
        /// refresh from adding a duplicate callback, which would otherwise handle each message
        /// twice.
        /// </summary>
        private void SubscribeToMessages()
        {
            try
            {
                if (!IsRegisteredForEvents)
                {
                    MessagingCenter.Subscribe<WifiNetworksMessage>(this, "WifiNetworksMessage", UpdateWifiNetworks);
                    IsRegisteredForEvents = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Called without checking the flag. It clears the flag so the next SubscribeToMessages
        /// registers again.
        /// </summary>
        private void UnsubscribeFromMessages()
        {
            try
            {
                MessagingCenter.Unsubscribe<WifiNetworksMessage>(this, "WifiNetworksMessage");

                IsRegisteredForEvents = false;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Handler for scan results. It builds a new collection each time instead of editing the
        /// old one, so the bound list is swapped through SetProperty.
        /// </summary>
        private void UpdateWifiNetworks(WifiNetworksMessage sender)
        {
            Logger.LogEvent("Executing UpdateWifiNetworks.");
            
            try
            {
                // A null network list becomes an empty collection, so WiFiNetworks holds a
                // collection after any message is handled.
                if (sender.WifiNetworks != null)
                {
                    WiFiNetworks = new ObservableCollection<WifiInformation>(sender.WifiNetworks);
                }
                else
                {
                    WiFiNetworks = new ObservableCollection<WifiInformation>();
                }
                
                Logger.LogEvent($"Wifi networks updated successfully. Number of wifi networks: {WiFiNetworks?.Count}.");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally {
                // Clearing the flag in finally ends the refresh indicator and allows the next
                // GetNetworks call, even if building the collection threw.
                IsRefreshing = false;
            }
        }
    }
}

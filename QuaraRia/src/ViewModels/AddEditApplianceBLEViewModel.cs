/*
 * Drives a two-step setup screen that gets the phone ready to reach an appliance over Bluetooth
 * LE, either to add an appliance or to change its Wi-Fi connection. Initialize reads the
 * navigation parameters, picks the visible step from the OS version and location permission, and
 * sets the title by page type. The Next command moves from the location step to the Bluetooth
 * step, checks Bluetooth permission and state, and opens the connecting dialog once Bluetooth is
 * on. OnNavigatedTo then turns a returned connectionResult into the next page or an error dialog.
 * The Close command asks for confirmation, drops BLE connections and cached add requests, and
 * leaves.
 */
using QuaraRia.Common.Constants;
using QuaraRia.Model;
using QuaraRia.Resx;
using QuaraRia.Services;
using MobileControls.Common.DependancyService;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using TaskBluetooth = System.Threading.Tasks.Task;

namespace QuaraRia.ViewModels
{
    public class AddEditApplianceBLEViewModel : BaseViewModel
    {
        /// <summary>
        /// Supplies the message texts for error and enable-Bluetooth dialogs.
        /// </summary>
        private readonly Common.Constants.DialogMessages _dialogMessages;
        /// <summary>
        /// Used here to close open BLE connections and to map read Bluetooth parameters into
        /// network settings for the edit flow.
        /// </summary>
        private readonly BLEService _bleService;
        private bool _isOldAndroid;
        private bool _isStep0Visible;
        /// <summary>
        /// Step 1 starts visible, so unless Initialize finds an old Android version or missing
        /// location permission, the Bluetooth step is shown first.
        /// </summary>
        private bool _isStep1Visible = true;
        private string _title;

        /// <summary>
        /// Stays AddAppliance unless Initialize receives a pageType without a goBack key; it
        /// chooses the title, the connection dialog type, the page after a successful connection,
        /// and where Close returns to.
        /// </summary>
        private AddEditApplianceBLEPageType _pageType = AddEditApplianceBLEPageType.AddAppliance;
        /// <summary>
        /// Only appears in log messages in the code below.
        /// </summary>
        private string _applianceId;
        /// <summary>
        /// Set once CheckBluetooth subscribes BluetoothStateChanged, so OnNavigatedFrom knows there
        /// is a handler to detach.
        /// </summary>
        private bool _clearHandlers;
        private System.Guid _siteId;

        public AddEditApplianceBLEViewModel(INavigationService navigationService, Common.Constants.DialogMessages dialogMessages,
            BLEService bleService)
            : base(navigationService)
        {
            _bleService = bleService;
            _dialogMessages = dialogMessages;
            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
        }

        public ICommand CloseCommand { get; set; }
        public ICommand NextCommand { get; set; }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public bool IsOldAndroid
        {
            get { return _isOldAndroid; }
            set { SetProperty(ref _isOldAndroid, value); }
        }

        public bool IsStep0Visible
        {
            get { return _isStep0Visible; }
            set { SetProperty(ref _isStep0Visible, value); }
        }

        public bool IsStep1Visible
        {
            get { return _isStep1Visible; }
            set { SetProperty(ref _isStep1Visible, value); }
        }

        /// <summary>
        /// Prism calls this once with the parameters used to open the page; because it is async
        /// void, any exception is caught and logged here rather than passed to the caller.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("applianceId"))
                {
                    _applianceId = parameters.GetValue<string>("applianceId");
                }

                var iosversion = DependencyService.Get<Common.DependancyService.IOSVersionHelper>();
                // Below the version the helper checks for, both step flags end up false and the
                // location request further down is skipped.
                if (!iosversion.IsGreaterThanAndroid6())
                {
                    IsOldAndroid = true;
                    IsStep1Visible = false;
                }
                else
                {
                    IsOldAndroid = false;
                }

                if (parameters.ContainsKey("siteId"))
                {
                    _siteId = parameters.GetValue<Guid>("siteId");
                }

                // A goBack key means the page is being returned to, so the page type, permission
                // request and title are left as they were.
                if (!parameters.ContainsKey("goBack") && parameters.ContainsKey("pageType"))
                {
                    _pageType = parameters.GetValue<AddEditApplianceBLEPageType>("pageType");

                    // Asking for location permission if needed
                    if (!IsOldAndroid &&
                        (Device.RuntimePlatform == Device.Android ||
                         (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version >= new Version(13, 0))))
                    {
                        var appLocationServicesEnabled = await PermissionsExtension.CheckAndRequestLocationPermission(true) ==
                                                         PermissionStatus.Granted;
                        // Without permission the location step replaces the Bluetooth step, and
                        // the user must pass it through the Next command with "Step0".
                        if (!appLocationServicesEnabled)
                        {
                            IsStep0Visible = true;
                            IsStep1Visible = false;
                        }
                    }

                    if (_pageType == AddEditApplianceBLEPageType.EditAppliance)
                    {
                        Title = LanguageResources.ChangeWiFiConnection;
                    }
                    else
                    {
                        Title = LanguageResources.WiFiSetup;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Initialize", nameof(AddEditApplianceBLEViewModel));
            }
        }

        /// <summary>
        /// Handles both a request to drop BLE connections and the outcome of a connection attempt;
        /// the two keys can arrive together, and then the connections are closed before the result
        /// is acted on.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("closeBLEConnection") && parameters.GetValue<bool>("closeBLEConnection") == true)
                {
                    await CloseActiveBleConnectionsIfAny(true);
                }

                if (parameters.ContainsKey("connectionResult"))
                {
                    var result = parameters.GetValue<ConnectToApplianceResult>("connectionResult");

                    try
                    {
                        // We don't want users to click back during the connecting to appliance dialog
                        CanNavigate = false;

                        // For example, ConnectionSucceeded in the add flow opens WifiList,
                        // BLEBondingError opens a dedicated error page, and any value without its
                        // own case gets the generic BLE error dialog.
                        switch (result)
                        {
                            case ConnectToApplianceResult.ConnectionSucceeded:
                                if (_pageType == AddEditApplianceBLEPageType.AddAppliance)
                                {
                                    // Go to WiFI list
                                    await NavigationService.NavigateAsync("WifiList");
                                }
                                else
                                {
                                    // Go to network settings
                                    if (parameters.ContainsKey("readBluetoothParamsResult"))
                                    {
                                        var bluetoothParams = parameters.GetValue<ReadWriteBluetoothParamsResult>("readBluetoothParamsResult");
                                        // Converts the values read from the appliance into the
                                        // networkSettings object that EditApplianceNetwork
                                        // receives.
                                        var networkSettings = _bleService.MapNetworkSettings(bluetoothParams);

                                        var navParams = new NavigationParameters { { "networkSettings", networkSettings } };
                                        await NavigationService.NavigateAsync("EditApplianceNetwork", navParams);
                                    }
                                }

                                break;

                            case ConnectToApplianceResult.BLEIsNotTurnedOn:
                                await ShowSimpleDialogMessage(_dialogMessages.BLEPleaseEnableBluetooth, false);
                                break;

                            case ConnectToApplianceResult.BLEScanTimeout:
                                await ShowSimpleDialogMessage(_dialogMessages.ErrorBLETimeout, true);
                                break;

                            case ConnectToApplianceResult.BLEStartScanError:
                                await ShowSimpleDialogMessage(_dialogMessages.ErrorBLEStartScanError, true);
                                break;

                            case ConnectToApplianceResult.BLEBondingError:
                                await NavigationService.NavigateAsync("DialogApplianceBLEConnectionError");
                                break;

                            default:
                                await ShowSimpleDialogMessage(_dialogMessages.ErrorBLE, true);
                                break;
                        }
                    }
                    finally
                    {
                        // Restored in finally so a failed navigation or dialog cannot leave the
                        // page unable to navigate.
                        CanNavigate = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", nameof(AddEditApplianceBLEViewModel));
            }
        }

        /// <summary>
        /// Detaches BluetoothStateChanged only when CheckBluetooth attached it; any exception
        /// during cleanup is swallowed so leaving the page cannot fail.
        /// </summary>
        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);

            try
            {
                if (_clearHandlers)
                {
                    // Clean up event handlers.
                    if (CrossBluetoothLE.Current.Adapter != null)
                    {
                        CrossBluetoothLE.Current.StateChanged -= BluetoothStateChanged;
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Guarded by CanNavigate so repeated taps cannot start several close flows; the flag is
        /// reset in finally once the navigation call returns.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // On old Android the page goes straight back, with no confirmation and no BLE
                    // cleanup.
                    if (IsOldAndroid)
                    {
                        Logger.LogEvent("Navigating back from AddEditApplianceBLEViewModel.", "ExecuteCloseCommand", nameof(AddEditApplianceBLEViewModel));
                        await NavigationService.GoBackAsync();
                    }
                    else
                    {
                        var config = new CommonDialogConfig(LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureYouWantToCancel, "", nameof(ExecuteCloseCommand));


                        // No has no action, so it just closes the dialog; Yes runs its action
                        // later, from the dialog, outside this method's CanNavigate guard.
                        var configButtons = new List<DialogButton>
                    {
                        new DialogButton
                        {
                            ButtonText = LanguageResources.NoUppercase
                        },
                        new DialogButton
                        {
                            ButtonText = LanguageResources.YesUppercase,
                            ButtonAction = async () =>
                            {
                                await CloseActiveBleConnectionsIfAny(true);
                                // Removes every AddApplianceRequest held in Akavache's in-memory
                                // cache, so a cancelled setup leaves no partial request behind.
                                await Akavache.JsonSerializationMixin.InvalidateAllObjects<AddApplianceRequest>(Akavache.BlobCache.InMemory);

                                if (_pageType == AddEditApplianceBLEPageType.AddAppliance)
                                {
                                    Logger.LogEvent("Navigating back to root from AddEditApplianceBLEViewModel.", "OnNavigatedTo", nameof(AddEditApplianceBLEViewModel));
                                    await NavigationService.GoBackToRootAsync();
                                }
                                else
                                {
                                    Logger.LogEvent("Navigating back from AddEditApplianceBLEViewModel.", "OnNavigatedTo", nameof(AddEditApplianceBLEViewModel));
                                    // The edit flow returns one page with refreshFromServer set,
                                    // so the previous page can reload the appliance data.
                                    await NavigationService.GoBackAsync(new NavigationParameters { { "refreshFromServer", true } });
                                }
                            }
                        }
                    };

                        config.Buttons = configButtons;
                        var commonDialogParamApplianceId = new NavigationParameters { { "commonDialogConfig", config } };
                        await NavigationService.NavigateAsync("CommonDialog", commonDialogParamApplianceId);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #region Next command and methods

        /// <summary>
        /// Routes the Next button by its command parameter: "Step0" handles the location step and
        /// "Step1" the Bluetooth step, and any other value does nothing. A null parameter throws on
        /// ToString, and that exception is caught and logged like any other.
        /// </summary>
        private async void ExecuteNextCommand(object commandParameter)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var commandParam = commandParameter.ToString();
                    switch (commandParam)
                    {
                        case "Step0":
                            Logger.LogEvent("User has pressed the next button - checking location permissions.", "ExecuteNextCommand", nameof(AddEditApplianceBLEViewModel));

                            // Same platform rule as in Initialize: Android and iOS 13 or later
                            // need location permission before Bluetooth scanning, and other
                            // platforms move straight to step 1.
                            if ((Device.RuntimePlatform == Device.Android) ||
                                (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version >= new Version(13, 0)))
                            {
                                // The device-wide location switch is checked before the app
                                // permission, because the permission request alone does not turn
                                // location services on.
                                if (DependencyService.Get<ILocationService>().IsGlobalLocationServiceEnabled())
                                {
                                    // Location Service is enabled.

                                    // Request permission.
                                    var permissionOk = false;
                                    var permissionStatus = await PermissionsExtension.CheckAndRequestLocationPermission(true);
                                    if (permissionStatus == PermissionStatus.Granted)
                                    {
                                        permissionOk = true;
                                    }

                                    if (permissionOk)
                                    {
                                        // Permission is ok.  Load up the real page
                                        IsStep0Visible = false;
                                        IsStep1Visible = true;
                                    }
                                    else
                                    {
                                        // Permission not ok
                                        Logger.LogEvent("User needs to enable location services.", "ExecuteCloseCommand", nameof(AddEditApplianceBLEViewModel));
                                        var commonDialogConfig = new CommonDialogConfig
                                        (
                                            LanguageResources.EnableLocationServicesTitle,
                                            LanguageResources.EnableLocationServicesDetailAddAppliance,
                                            "",
                                            nameof(ExecuteNextCommand)
                                        );

                                        // Settings opens the app's settings page and returns a
                                        // completed task, since its action has nothing to await;
                                        // Not now only dismisses the dialog.
                                        commonDialogConfig.Buttons = new List<DialogButton>
                                        {
                                            new DialogButton
                                            {
                                                ButtonText = LanguageResources.NotNow
                                            },

                                            new DialogButton
                                            {
                                                ButtonText = LanguageResources.Settings,
                                                ButtonAction = () =>
                                                {
                                                    DependencyService.Get<Common.DependancyService.IAppSettings>().OpenAppSettings();
                                                    return Task.CompletedTask;
                                                },
                                                IsBold = true,
                                                TextColor = Color.FromHex("#FF4D3A83")
                                            }
                                        };
                                        // The dialog is set not to close on a background tap, so
                                        // the user has to pick one of the two buttons.
                                        commonDialogConfig.CloseWhenBackgroundIsClicked = false;
                                        var param1 = new NavigationParameters { { "commonDialogConfig", commonDialogConfig } };
                                        await NavigationService.NavigateAsync("CommonDialog", param1);
                                    }
                                }
                                else
                                {
                                    // When location services are off the steps are left unchanged,
                                    // so the user presses Next again after turning them on.
                                    DependencyService.Get<ILocationService>().EnableLocationService();
                                }
                            }
                            else
                            {
                                Logger.LogEvent("User has pressed the next button - showing step 1.", "ExecuteNextCommand", nameof(AddEditApplianceBLEViewModel));
                                IsStep0Visible = false;
                                IsStep1Visible = true;
                            }
                            break;

                        case "Step1":
                            // All Bluetooth work runs inside the CanNavigate guard, so Next cannot
                            // start a second check while this one is awaited.
                            await CheckBluetooth();
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteNextCommand", nameof(AddEditApplianceBLEViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Needs Bluetooth permission first; a denied permission is handled the same way as
        /// Bluetooth being off. With permission granted, the adapter state decides the outcome: On
        /// opens the connecting dialog, Off shows the enable-Bluetooth message, and any other
        /// settled state waits for a later change.
        /// </summary>
        private async Task CheckBluetooth()
        {
            var bluetooth = DependencyService.Get<Common.DependancyService.IBluetoothExtension>();

            if (await bluetooth.RequestPermissionAsync() == PermissionStatus.Granted)
            {
                // GetBluetoothState waits out the Unknown state, so the value here is never
                // Unknown.
                var state = await GetBluetoothState(CrossBluetoothLE.Current);
                if (state == BluetoothState.Off)
                {
                    Logger.LogEvent("Bluetooth is off.  Appliance ID: " + _applianceId + ".", nameof(CheckBluetooth),
                        typeof(AddEditApplianceBLEViewModel).ToString());

                    await BluetoothIsOff();
                }
                else if (state == BluetoothState.On)
                {
                    Logger.LogEvent("Bluetooth is on.  Appliance ID: " + _applianceId + ".", nameof(CheckBluetooth),
                        typeof(AddEditApplianceBLEViewModel).ToString());

                    await BluetoothIsOn();
                }
                else
                {
                    // Listen to changes to the bluetooth hardware.
                    CrossBluetoothLE.Current.StateChanged -= BluetoothStateChanged;
                    CrossBluetoothLE.Current.StateChanged += BluetoothStateChanged;
                    _clearHandlers = true;
                }
            }
            else
            {
                Logger.LogEvent("Permission for bluetooth is denied.  Appliance ID: " + _applianceId + ".", nameof(CheckBluetooth),
                    typeof(AddEditApplianceBLEViewModel).ToString());

                await BluetoothIsOff();
            }
        }

        /// <summary>
        /// Reacts only to On and Off; other states are ignored and the handler stays attached, so a
        /// later switch to On or Off still triggers the right step.
        /// </summary>
        private async void BluetoothStateChanged(object sender, BluetoothStateChangedArgs e)
        {
            switch (e.NewState)
            {
                case BluetoothState.Off:
                    Logger.LogEvent("Bluetooth is off.  Appliance ID: " + _applianceId + ".", nameof(BluetoothStateChanged),
                        typeof(AddEditApplianceBLEViewModel).ToString());
                    await BluetoothIsOff();
                    break;
                case BluetoothState.On:
                    Logger.LogEvent("Bluetooth is on.  Appliance ID: " + _applianceId + ".", nameof(BluetoothStateChanged),
                        typeof(AddEditApplianceBLEViewModel).ToString());
                    await BluetoothIsOn();
                    break;
            }
        }

        /// <summary>
        /// Returns the adapter state at once when it is known; while it is Unknown, the task
        /// completes with the new state from the first StateChanged event and stays pending until
        /// then.
        /// </summary>
        private Task<BluetoothState> GetBluetoothState(IBluetoothLE ble)
        {
            var tcs = new TaskCompletionSource<BluetoothState>();

            if (ble.State != BluetoothState.Unknown)
                tcs.SetResult(ble.State);
            else
            {
                EventHandler<BluetoothStateChangedArgs> handler = null;
                // The handler is kept in a variable before it is assigned, so it can unsubscribe
                // itself; that way SetResult runs only once and the task is never completed twice.
                handler = (o, e) =>
                {
                    CrossBluetoothLE.Current.StateChanged -= handler;
                    tcs.SetResult(e.NewState);
                };
                CrossBluetoothLE.Current.StateChanged += handler;
            }

            return tcs.Task;
        }

        private async TaskBluetooth BluetoothIsOn()
        {
            try
            {
                // Go to pairing page to pair with the appliance
                Logger.LogEvent("User has pressed the next button - starting BLE connection.",
                    "ExecuteNextCommand", nameof(AddEditApplianceBLEViewModel));

                // Editing asks the dialog to bond and also read the appliance's parameters, which
                // the edit flow in OnNavigatedTo needs; adding only bonds.
                var connectiontype = _pageType == AddEditApplianceBLEPageType.EditAppliance
                    ? ConnectToApplianceDialogType.BLEBondAndRead
                    : ConnectToApplianceDialogType.BLEBonding;

                var param = new NavigationParameters { { "connectToApplianceDialogType", connectiontype } };
                // OnNavigatedTo reacts when navigation back to this page carries a
                // connectionResult.
                await NavigationService.NavigateAsync("DialogConnectingToAppliance", param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(BluetoothIsOn), typeof(AddEditApplianceBLEViewModel).ToString());
            }
        }

        /// <summary>
        /// Shared by CheckBluetooth and BluetoothStateChanged; any failure to show the dialog is
        /// logged here so neither caller sees the exception.
        /// </summary>
        private async TaskBluetooth BluetoothIsOff()
        {
            try
            {
                Logger.LogEvent("Bluetooth is off. ApplianceId: " + _applianceId + ".", nameof(BluetoothIsOff),
                    typeof(AddEditApplianceBLEViewModel).ToString());

                var message = _dialogMessages.BLEPleaseEnableBluetooth;
                await ShowDialogMessage(message, true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(BluetoothIsOff), typeof(AddEditApplianceBLEViewModel).ToString());
            }
        }
        #endregion
    }
}

/*
 * Runs a modal dialog that connects to an appliance over Bluetooth LE and reports progress through
 * the bound Progress and ProgressLabel values. On navigation it loads the pending
 * AddApplianceRequest from the Akavache in-memory cache and picks a path from the dialog type
 * parameter. One path scans for the device whose name matches BLEIdentifier, pairs with it and,
 * for BLEBondAndRead, also reads its network settings. The other writes network settings and then
 * polls a connection-status characteristic on a 10-second timer chain until the appliance reports
 * a final status or two minutes pass. Outcomes leave through CloseDialogWithResult, which detaches
 * the adapter event handlers and navigates back with the result.
 */
using Akavache;
using QuaraRia.Common.Constants;
using QuaraRia.Common.Utils;
using QuaraRia.Model;
using QuaraRia.Model.BluetoothParameters;
using QuaraRia.Resx;
using QuaraRia.Services;
using MobileControls.Common.Utils;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuaraRia.ViewModels
{
    /// <summary>
    /// The counters and flags below are instance state shared by the adapter callbacks, the retry
    /// path and the timer-driven polling, so they persist across rescans within one dialog.
    /// </summary>
    public class DialogConnectingToApplianceViewModel : BaseViewModel
    {
        /// <summary>
        /// Scanning, pairing, reading and writing go through this service, while the
        /// DeviceDiscovered and ScanTimeoutElapsed events are attached directly to
        /// CrossBluetoothLE.Current.Adapter.
        /// </summary>
        private readonly BLEService _bleService;

        private double _progress;
        /// <summary>
        /// Set at fixed steps: 10, 25, 50, 75, then 85 or 100 on the scan path, and 50, 60, 70, 80,
        /// 100 on the write path.
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            set { SetProperty(ref _progress, value); }
        }

        private string _progressLabel;
        public string ProgressLabel
        {
            get { return _progressLabel; }
            set { SetProperty(ref _progressLabel, value); }
        }

        /// <summary>
        /// Replaced in OnNavigatedTo by the cached request; its Id feeds every log line and its
        /// BLEIdentifier is matched against discovered device names.
        /// </summary>
        private AddApplianceRequest _addApplianceRequest = new AddApplianceRequest();
        public AddApplianceRequest AddApplianceRequest
        {
            get { return _addApplianceRequest; }
            set { SetProperty(ref _addApplianceRequest, value); }
        }

        /// <summary>
        /// Counts rescans after an MTU timeout or a "disconnected while" error; values 0 to 2 allow
        /// another rescan, and reaching 3 ends with BLEBondingError.
        /// </summary>
        private int _retryCount = 0;

        /// <summary>
        /// After a successful pairing, BLEBonding closes at once while BLEBondAndRead first reads
        /// the network settings.
        /// </summary>
        private ConnectToApplianceDialogType _dialogType = ConnectToApplianceDialogType.BLEBonding;

        /// <summary>
        /// Counts status codes other than 0, 400, 1000 and 2000; the first two change the label and
        /// the third ends polling with BLEError.
        /// </summary>
        private int _errorCount = 0;
        /// <summary>
        /// Incremented on every poll and used to rotate the progress label while the appliance
        /// still reports 2000.
        /// </summary>
        private int _loopCount = 0;
        /// <summary>
        /// Reset just before polling starts; each poll compares against it for the two-minute
        /// limit.
        /// </summary>
        private DateTime _timerStartTime = DateTime.Now;

        /// <summary>
        /// Keeps a second discovery event for the same name from starting another pairing while one
        /// is in progress.
        /// </summary>
        private bool _alreadyDiscovered = false;

        public DialogConnectingToApplianceViewModel(Prism.Navigation.INavigationService navigationService, BLEService bleService) : base(navigationService)
        {
            _bleService = bleService;
        }

        /// <summary>
        /// Event-style async void override, so every exception is caught here and turned into a
        /// ConnectionFailed close. If the dialog type key is absent, the method returns after the
        /// delay without starting any work.
        /// </summary>
        public async override void OnNavigatedTo(Prism.Navigation.INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);

                _retryCount = 0;

                // The request must already be stored under this key; a missing key makes Akavache
                // throw, which lands in the catch below.
                AddApplianceRequest = await BlobCache.InMemory.GetObject<AddApplianceRequest>("AddApplianceRequest");

                // get started - short delay so dialog gets open before processing kicks off
                Progress = 10;
                await Task.Delay(300);

                if (parameters.ContainsKey("connectToApplianceDialogType"))
                {
                    _dialogType = parameters.GetValue<ConnectToApplianceDialogType>("connectToApplianceDialogType");

                    switch (_dialogType)
                    {
                        case ConnectToApplianceDialogType.BLEBonding:
                        case ConnectToApplianceDialogType.BLEBondAndRead:
                            await StartScanningAndBonding();
                            break;
                        case ConnectToApplianceDialogType.BLEWriteCharacteristics:
                            // The settings object is supplied by the navigating caller under the
                            // "networkSettings" key.
                            ApplianceNetworkSettings networkSettings = parameters.GetValue<ApplianceNetworkSettings>("networkSettings");
                            await WriteNetworkSettings(networkSettings);
                            networkSettings = null;
                            break;
                        default:
                            // An unrecognised type is thrown here and ends in the catch as
                            // ConnectionFailed.
                            throw new Exception("Invalid dialog type");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(DialogConnectingToApplianceViewModel).ToString(), AddApplianceRequest?.Id);
                await CloseDialogWithResult(ConnectToApplianceResult.ConnectionFailed);
            }
        }

        /// <summary>
        /// Shared exit for every outcome. It detaches the adapter handlers so no late discovery or
        /// timeout event re-enters. It closes BLE connections except on success or when Bluetooth
        /// is off. It then navigates back with "connectionResult" and, when given,
        /// "readBluetoothParamsResult".
        /// </summary>
        private async Task CloseDialogWithResult(ConnectToApplianceResult result, ReadWriteBluetoothParamsResult readBluetoothParamsResult = null)
        {
            ClearEventHandlers();

            Logger.LogEvent($"Closing dialog with result {result}.  Appliance Id: {AddApplianceRequest.Id}.  BLE Name: {AddApplianceRequest.BLEIdentifier}.", nameof(StartScanningAndBonding), typeof(DialogConnectingToApplianceViewModel).ToString());

            // Success leaves the connection open, and with Bluetooth off there is nothing to tear
            // down; every other result closes active connections.
            if (!(result == ConnectToApplianceResult.ConnectionSucceeded || result == ConnectToApplianceResult.BLEIsNotTurnedOn))
            {
                await CloseActiveBleConnectionsIfAny(true);
            }

            ClearEventHandlers();

            // Navigation is queued on the UI thread because callers include background polling
            // tasks and adapter events; the returned task completes before GoBackAsync runs.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var param = new Prism.Navigation.NavigationParameters()
                {
                    { "connectionResult", result }
                };

                if (readBluetoothParamsResult != null)
                {
                    param.Add("readBluetoothParamsResult", readBluetoothParamsResult);
                }
               
                await NavigationService.GoBackAsync(param);
            });
        }

        /// <summary>
        /// Also re-entered from the retry path in the discovery handler, which is why it resets
        /// _alreadyDiscovered and re-attaches the handlers each time. It first looks for an already
        /// connected or paired device and short-circuits into the discovery handler. Otherwise it
        /// starts a scan whose outcome arrives through DeviceDiscovered or ScanTimeoutElapsed.
        /// </summary>
        private async Task StartScanningAndBonding()
        {
            try
            {
                Progress = 25;
                ProgressLabel = LanguageResources.Initializing;
                await Task.Delay(300);

                _alreadyDiscovered = false;

                // setup and start scanning
                CrossBluetoothLE.Current.Adapter.DeviceDiscovered -= BleAdapter_DeviceDiscovered;
                // Detaching before attaching keeps repeated calls from subscribing the same
                // handler twice; removing a handler that is not attached does nothing.
                CrossBluetoothLE.Current.Adapter.ScanTimeoutElapsed -= BLEAdapter_ScanTimeoutElapsed;

                CrossBluetoothLE.Current.Adapter.DeviceDiscovered += BleAdapter_DeviceDiscovered;
                CrossBluetoothLE.Current.Adapter.ScanTimeoutElapsed += BLEAdapter_ScanTimeoutElapsed;

                Progress = 50;
                ProgressLabel = LanguageResources.Searching;
                await Task.Delay(300);

                try
                {
                    //check if it's already connected?!
                    Logger.LogEvent("Checking if hub is already connected. ApplianceId: " + AddApplianceRequest?.Id, nameof(StartScanningAndBonding), typeof(DialogConnectingToApplianceViewModel).ToString());
                    // On iOS the lookup is filtered by one service UUID; other platforms pass
                    // null.
                    var systemDevices = CrossBluetoothLE.Current.Adapter.GetSystemConnectedOrPairedDevices(Device.RuntimePlatform == Device.iOS ? new Guid[] { new Guid("00005000-0000-1000-8000-00805F9B34FB") } : null);

                    foreach (var systemDevice in systemDevices)
                    {
                        // Matches on the exact Name, without the trimming the discovery handler
                        // applies, and skips devices in the Disconnected state.
                        if (systemDevice.State != DeviceState.Disconnected && systemDevice.Name == AddApplianceRequest?.BLEIdentifier)
                        {
                            Logger.LogEvent("Device already connected.  Calling device discovered. ApplianceId: " + AddApplianceRequest?.Id, nameof(StartScanningAndBonding), typeof(DialogConnectingToApplianceViewModel).ToString());
                            // Invoking the handler directly with a null sender reuses the same
                            // stop-scan, pair and close sequence as a scanned device.
                            BleAdapter_DeviceDiscovered(null, new DeviceEventArgs()
                            {
                                Device = systemDevice
                            });

                            //Scanning will stop from here
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure in this check only gets logged, and the method falls through to a
                    // normal scan.
                    Logger.LogEvent($"Failed trying to check if device was already connected. ApplianceId: {AddApplianceRequest?.Id}. Ex: {ex.Message}", nameof(StartScanningAndBonding), typeof(DialogConnectingToApplianceViewModel).ToString());
                }

                Logger.LogEvent("Starting scan for 30 seconds. ApplianceId: " + AddApplianceRequest?.Id, nameof(StartScanningAndBonding), typeof(DialogConnectingToApplianceViewModel).ToString());

                // A matching advertisement is delivered to BleAdapter_DeviceDiscovered; if none
                // arrives before the scan ends, BLEAdapter_ScanTimeoutElapsed closes the dialog.
                await _bleService.StartScanning(15000, true);
            }
            catch (BluetoothNotSwitchedOnException)
            {
                // show message that BLE is not switched on
                Logger.LogEvent("BLE is not turned on. ApplianceId: " + AddApplianceRequest?.Id, nameof(StartScanningAndBonding), typeof(DialogConnectingToApplianceViewModel).ToString());
                // This result skips closing connections in CloseDialogWithResult.
                await CloseDialogWithResult(ConnectToApplianceResult.BLEIsNotTurnedOn);
            }
            catch(Exception ex)
            {
                Logger.LogEvent("Exception on StartScanningAndBonding. " + ex.Message + ". ApplianceId: " + AddApplianceRequest?.Id, nameof(StartScanningAndBonding), typeof(DialogConnectingToApplianceViewModel).ToString());
                Logger.LogException(ex, nameof(StartScanningAndBonding), nameof(DialogConnectingToApplianceViewModel));
                await CloseDialogWithResult(ConnectToApplianceResult.BLEStartScanError);
            }
        }

        /// <summary>
        /// BLE Adapter event occurs when BLE device defined in filters has been located.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void BleAdapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            try
            {                
                string deviceName = e?.Device?.Name?.Trim();

                if (deviceName == AddApplianceRequest?.BLEIdentifier && !_alreadyDiscovered)
                {
                    _alreadyDiscovered = true;

                    // Detached before any await so further advertisements and the scan timeout
                    // cannot fire while pairing runs.
                    ClearEventHandlers();

                    // stop BLE Scan
                    Logger.LogEvent("Stop scanning for devices - device found: " + e?.Device?.Name + ". ApplianceId: " + AddApplianceRequest?.Id, nameof(BleAdapter_DeviceDiscovered), nameof(DialogConnectingToApplianceViewModel));
                    await _bleService.StopScanning();

                    // continue onto bonding
                    Progress = 75;
                    ProgressLabel = LanguageResources.ApplianceFound;
                    await Task.Delay(300);

                    // PairWithDevice is wrapped in TimeoutAfter with a 50-second span; a false
                    // result closes with ConnectionFailed.
                    bool pairedWithDevice = await _bleService.PairWithDevice(e.Device, AddApplianceRequest?.Id).TimeoutAfter(TimeSpan.FromSeconds(50));

                    if (pairedWithDevice)
                    {
                        Logger.LogEvent("Paired with BLE Device: " + e.Device?.Name + ". ApplianceId: " + AddApplianceRequest?.Id, nameof(BleAdapter_DeviceDiscovered), nameof(DialogConnectingToApplianceViewModel));

                        if (_dialogType == ConnectToApplianceDialogType.BLEBonding)
                        {
                            _retryCount = 0;

                            Progress = 100;
                            ProgressLabel = LanguageResources.Connected;
                            await Task.Delay(1000);

                            await CloseDialogWithResult(ConnectToApplianceResult.ConnectionSucceeded);
                        }
                        else
                        {
                            Progress = 85;
                            ProgressLabel = LanguageResources.ReadingCurrentConfig;
                            await Task.Delay(300);

                            // Exceptions from the read propagate into this handler's catch blocks,
                            // so they get the same retry or bonding-error handling as pairing
                            // failures.
                            await ReadCharacteristicsAsync();
                        }
                    }
                    else
                    {
                        Logger.LogEvent("Could not pair with BLE Device: " + e.Device?.Name + ". ApplianceId: " + AddApplianceRequest?.Id, nameof(BleAdapter_DeviceDiscovered), nameof(DialogConnectingToApplianceViewModel));
                        await CloseDialogWithResult(ConnectToApplianceResult.ConnectionFailed);
                    }
                }
            }
            catch (PeerRemovedBondException ex)
            {
                // special exception to deal with bonding issue on ios
                Logger.LogEvent("Exception in BleAdapter_DeviceDiscovered " + e?.Device?.Name + ".  Peer removed bond (ios).  ApplianceId: " + AddApplianceRequest?.Id + ". Ex:" + ex.Message, nameof(BleAdapter_DeviceDiscovered), nameof(DialogConnectingToApplianceViewModel));
                Logger.LogException(ex, nameof(BleAdapter_DeviceDiscovered), nameof(DialogConnectingToApplianceViewModel));

                await CloseDialogWithResult(ConnectToApplianceResult.BLEBondingError);
            }
            catch (Exception ex)
            {
                // can happen on initial connect after writing ssid/wifi key - for some reason device will appear discoverable but will be disconnected
                if ((ex is MtuTimeoutException || ex.Message.Contains("disconnected while")) && _retryCount < 3)
                {
                    Logger.LogEvent($"Device disconnected while trying to connect - attempt {_retryCount} of {3}. ApplianceId: {AddApplianceRequest?.Id}.  Ex message received: {ex.Message}", nameof(BleAdapter_DeviceDiscovered), nameof(DialogConnectingToApplianceViewModel));
                    
                    _retryCount++;

                    //re-run scan
                    await StartScanningAndBonding();
                }
                else
                {
                    _retryCount = 0;
                    Logger.LogEvent("Exception in BleAdapter_DeviceDiscovered " + e?.Device?.Name + ". ApplianceId: " + AddApplianceRequest?.Id + ". Ex:" + ex.Message, nameof(BleAdapter_DeviceDiscovered), nameof(DialogConnectingToApplianceViewModel));
                    Logger.LogException(ex, nameof(BleAdapter_DeviceDiscovered), nameof(DialogConnectingToApplianceViewModel));
                    await CloseDialogWithResult(ConnectToApplianceResult.BLEBondingError);
                }
            }
            finally
            {
                // Runs on every exit from the handler, including events whose name did not match.
                _alreadyDiscovered = false;
            }
        }

        /// <summary>
        /// Passes the read network settings back with ConnectionSucceeded; read failures propagate
        /// to the discovery handler that calls this.
        /// </summary>
        private async Task ReadCharacteristicsAsync()
        {
            var readResult = await _bleService.ReadNetworkSettingsAsync();

            Progress = 100;
            ProgressLabel = LanguageResources.Connected;
            await Task.Delay(1000);

            await CloseDialogWithResult(ConnectToApplianceResult.ConnectionSucceeded, readResult);
        }

        /// <summary>
        /// Only reachable while the handlers are attached, that is, before a matching device was
        /// found; it closes with BLEScanTimeout.
        /// </summary>
        private async void BLEAdapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            try
            {
                Logger.LogEvent("Scan timeout - closing dialog.  Appliance ID: " + AddApplianceRequest.Id + ".  BLE Identifier: " + AddApplianceRequest.BLEIdentifier + ".", nameof(BLEAdapter_ScanTimeoutElapsed), typeof(DialogConnectingToApplianceViewModel).ToString());
                await CloseDialogWithResult(ConnectToApplianceResult.BLEScanTimeout);
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, nameof(BLEAdapter_ScanTimeoutElapsed), typeof(DialogConnectingToApplianceViewModel).ToString(), AddApplianceRequest?.Id);
            }
        }

        /// <summary>
        /// Builds one parameter per network field and writes them in a single batch, then
        /// separately writes connection status 2000. It then starts the polling chain and returns
        /// without waiting for its outcome. Any failure before that point closes with BLEError.
        /// </summary>
        private async Task WriteNetworkSettings(ApplianceNetworkSettings networkSettings)
        {
            try
            {
                Progress = 50;
                ProgressLabel = LanguageResources.WritingValues;
                await Task.Delay(500);

                var paramsToWrite = new List<BluetoothParameter>()
                {
                    new SSIDParameter()
                    {
                      SSID = networkSettings.SSID
                    },
                    new PasswordParameter()
                    {
                      Password = networkSettings.WifiPassword
                    },
                    new StaticIpParameter()
                    {
                      StaticIp = networkSettings.StaticIP
                    },
                    new StaticNetmaskParameter()
                    {
                      StaticNetmask = networkSettings.StaticIPSubnet
                    },
                    new StaticGatewayParameter()
                    {
                      StaticGateway = networkSettings.StaticIPGateway
                    },
                    new DNS1Parameter()
                    {
                      DNS1 = networkSettings.DnsServer1
                    },
                    new DNS2Parameter()
                    {
                      DNS2 = networkSettings.DnsServer2
                    },
                    new ProxyServerParameter()
                    {
                      ProxyServer = networkSettings.ProxyAddress
                    },
                    new ProxyPortParameter()
                    {
                      ProxyPort = networkSettings.ProxyPort
                    },
                    new ProxyUsernameParameter()
                    {
                      ProxyUsername = networkSettings.ProxyUsername
                    },
                    new ProxyPasswordParameter()
                    {
                      Password = networkSettings.ProxyPassword
                    },
                    new DHCPStaticIpParameter()
                    {
                      DHCPStaticIp = (byte)(string.IsNullOrWhiteSpace(networkSettings.StaticIP + networkSettings.StaticIPGateway + networkSettings.StaticIPSubnet + networkSettings.DnsServer1 + networkSettings.DnsServer2) ? 0 : 1)
                    },
                    new DHCPManualProxyParameter()
                    {
                      DHCPManualProxy = (byte)(string.IsNullOrWhiteSpace(networkSettings.ProxyAddress + networkSettings.ProxyPort + networkSettings.ProxyUsername + networkSettings.ProxyPassword) ? 0 : 1)
                    },
                  };


                Logger.LogEvent("Writing network settings. ApplianceId: " + AddApplianceRequest?.Id + ".", nameof(WriteNetworkSettings), typeof(DialogConnectingToApplianceViewModel).ToString());
                var writeresult = await _bleService.WriteBluetoothParameters(paramsToWrite);


                // Any failed parameter aborts before the status write. Two failures produce a
                // message like "2 parameters failed to write.  ParamId:a,ParamId:b" built from the
                // result's keys.
                if (writeresult.FailedParams.Count > 0)
                {
                    string details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                    throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                }

                //Write the connectionstatus
                var connectionStatus = new ConnectionStatusParameter()
                {
                    ConnectionStatus = 2000
                };

                var connectionStatusWriteresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>() { connectionStatus });

                if (connectionStatusWriteresult.FailedParams.Count > 0)
                {
                    string details = string.Join(",", connectionStatusWriteresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                    throw new CharacteristicFailedWriteException($"{connectionStatusWriteresult.FailedParams.Count} parameters failed to write.  {details}");
                }

                // The two-second pause happens before _timerStartTime is reset, so it is not
                // counted in the two-minute window.
                Progress = 60;
                await Task.Delay(2000);

                Progress = 70;
                ProgressLabel = LanguageResources.Connecting;

                _timerStartTime = DateTime.Now;

                InitializeReccursiveReadOfCharacteristicsFromAppliance();

                Logger.LogEvent("Network characterisics written OK. ApplianceId: " + AddApplianceRequest?.Id + ".", nameof(WriteNetworkSettings), typeof(DialogConnectingToApplianceViewModel).ToString());
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(WriteNetworkSettings), nameof(DialogConnectingToApplianceViewModel));
                await CloseDialogWithResult(ConnectToApplianceResult.BLEError);
            }
        }


        /// <summary>
        /// Device.StartTimer repeats only while its callback returns true; this one returns false,
        /// so each timer fires once. After 10 seconds a background task polls once and schedules
        /// the next timer only if the poll returns true. Polls are therefore at least 10 seconds
        /// apart and never overlap, and roughly a dozen fit in the two-minute window.
        /// </summary>
        private void InitializeReccursiveReadOfCharacteristicsFromAppliance()
        {
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                Task.Factory.StartNew(async () =>
                {
                    Console.WriteLine("READING CHARACTERISTIC TO TEST CONNECTION. Appliance ID: " + this.AddApplianceRequest.Id + ".  BLE Identifier: " + this.AddApplianceRequest.BLEIdentifier + ".");

                    if (await ReadConnectionCharacteristicFromAppliance())
                    {
                        InitializeReccursiveReadOfCharacteristicsFromAppliance();
                    }
                });

                return false;
            });
        }

        /// <summary>
        /// The returned bool drives the timer chain: true schedules another poll, and false stops
        /// it after the dialog has been closed here or in
        /// ProcessConnectionStatusResultFromAppliance. Unexpected exceptions return true, so the
        /// next tick tries again, still bounded by the two-minute check.
        /// </summary>
        private async Task<bool> ReadConnectionCharacteristicFromAppliance()
        {
            try
            {
                _loopCount++;

                // Checked before reading, so an expired window closes with BLETimeout without
                // touching the device.
                if (DateTime.Now.Subtract(_timerStartTime).TotalMinutes > 2)
                {
                    await CloseDialogWithResult(ConnectToApplianceResult.BLETimeout);

                    return false;
                }

                ReadWriteBluetoothParamsResult readresult;

                readresult = await _bleService.ReadBluetoothParameters(new List<BluetoothParameter>(){
                    new ConnectionStatusParameter()
                  });

                if (readresult.FailedParams.Count > 0)
                {
                    string details = string.Join(",", readresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                    // Failed reads throw into the general catch below, which logs the error and
                    // keeps polling.
                    throw new CharacteristicFailedWriteException($"{readresult.FailedParams.Count} parameters failed to read.  {details}");
                }

                // If no ConnectionStatusParameter comes back, the null dereference on the next
                // line is also caught by the general catch, and polling continues.
                var connectionStatus = readresult.BluetoothParameters.OfType<ConnectionStatusParameter>().FirstOrDefault();

                // 2000 is the value written in WriteNetworkSettings; while it is read back
                // unchanged, polling continues and only the label changes.
                if (connectionStatus.ConnectionStatus == 2000)
                {
                    //still connecting - update progress label
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Polls 1 to 4 show Connecting, StillConnecting, PleaseWait and
                        // ShouldntTakeLong. Poll 5 changes nothing, polls 6 to 9 repeat the cycle,
                        // and polls 10 to 12 show the first three again. After poll 12 the label
                        // stays as is. The update is marshalled to the UI thread because polling
                        // runs on a background task.
                        if (_loopCount == 1 ||
                            _loopCount == 6 ||
                            _loopCount == 10)
                        {
                            ProgressLabel = LanguageResources.Connecting;
                        }

                        if (_loopCount == 2 ||
                            _loopCount == 7 ||
                            _loopCount == 11)
                        {
                            ProgressLabel = LanguageResources.StillConnecting;
                        }

                        if (_loopCount == 3 ||
                            _loopCount == 8 ||
                            _loopCount == 12)
                        {
                            ProgressLabel = LanguageResources.PleaseWait;
                        }

                        if (_loopCount == 4 ||
                            _loopCount == 9)
                        {
                            ProgressLabel = LanguageResources.ShouldntTakeLong;
                        }
                    });

                    return true;
                }

                // Any status other than 2000 is decided by
                // ProcessConnectionStatusResultFromAppliance, whose bool becomes this poll's
                // result.
                return await ProcessConnectionStatusResultFromAppliance(connectionStatus.ConnectionStatus);
            }
            catch (DeviceNotConnectedException ex)
            {
                Logger.LogException(ex, nameof(ReadConnectionCharacteristicFromAppliance), typeof(DialogConnectingToApplianceViewModel).ToString());

                // A lost connection ends polling with ConnectionFailed.
                await CloseDialogWithResult(ConnectToApplianceResult.ConnectionFailed);
                return false;
            }
            catch (CharacteristicsNotDiscovered ex)
            {
                Logger.LogException(ex, nameof(ReadConnectionCharacteristicFromAppliance), typeof(DialogConnectingToApplianceViewModel).ToString());
                // Missing characteristics end polling with BLEError.
                await CloseDialogWithResult(ConnectToApplianceResult.BLEError);
                return false;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ReadConnectionCharacteristicFromAppliance), typeof(DialogConnectingToApplianceViewModel).ToString());
                return true;
            }
        }

        /// <summary>
        /// Maps the appliance status to progress and to whether polling continues. 400 shows
        /// Activating at 80 and continues. 0 shows Connected at 100 and closes with success. 1000
        /// continues with no change. Anything else counts toward the error limit. The Wait calls
        /// block the polling task's thread, so the next timer is scheduled only after the pause.
        /// </summary>
        private async Task<bool> ProcessConnectionStatusResultFromAppliance(int statusCode)
        {
            bool resultWasError = false;
            bool continueReadLoop = true;

            switch (statusCode)
            {
                case 400:
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Progress = 80;
                        ProgressLabel = LanguageResources.Activating;
                    });
                    Task.Delay(1000).Wait();
                    break;

                case 0:
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Progress = 100;
                        ProgressLabel = LanguageResources.Connected;
                    });
                    Task.Delay(2000).Wait();
                    continueReadLoop = false;
                    resultWasError = false;
                    break;

                case 1000:
                    // don't do anything yet
                    break;

                // _errorCount is not reset by 400, 1000 or 2000, so errors accumulate across
                // non-consecutive polls. Three such statuses give StillConnecting, then
                // ShouldntTakeLong, then a stop with BLEError.
                default:
                    _errorCount++;

                    if (_errorCount == 1)
                    {

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ProgressLabel = LanguageResources.StillConnecting;
                        });

                    }

                    if (_errorCount == 2)
                    {

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ProgressLabel = LanguageResources.ShouldntTakeLong;
                        });

                    }

                    if (_errorCount > 2)
                    {
                        continueReadLoop = false;
                        resultWasError = true;
                    }
                    break;
            }

            // The dialog is closed here when stopping; the false returned then ends the timer
            // chain in the caller.
            if (!continueReadLoop)
            {
                if (resultWasError)
                {
                    // The status code is logged as a constructed exception so it appears with the
                    // appliance Id and BLE name.
                    Logger.LogException(new Exception($"BLE Error - Status Code {statusCode}. returned from appliance. Appliance ID: {AddApplianceRequest.Id}.  BLE Identifier: {AddApplianceRequest.BLEIdentifier}."), nameof(ProcessConnectionStatusResultFromAppliance), typeof(DialogConnectingToApplianceViewModel).ToString(), AddApplianceRequest?.Id);
                    await CloseDialogWithResult(ConnectToApplianceResult.BLEError);
                }
                else
                {
                    await CloseDialogWithResult(ConnectToApplianceResult.ConnectionSucceeded);
                }
            }

            return continueReadLoop;
        }


        /// <summary>
        /// Called from the discovery handler and twice from CloseDialogWithResult. Detaching a
        /// handler that is not attached does nothing, and any exception while reaching the adapter
        /// is swallowed so the close sequence continues.
        /// </summary>
        private void ClearEventHandlers()
        {
            try
            {
                if (CrossBluetoothLE.Current.Adapter != null)
                {
                    CrossBluetoothLE.Current.Adapter.DeviceDiscovered -= BleAdapter_DeviceDiscovered;
                }

                if (CrossBluetoothLE.Current.Adapter != null)
                {
                    CrossBluetoothLE.Current.Adapter.ScanTimeoutElapsed -= BLEAdapter_ScanTimeoutElapsed;
                }
            }
            catch
            { 
                //Ignore
            }
        }

    }
}

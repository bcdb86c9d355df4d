/*
 * Manages one Bluetooth LE appliance link through the Plugin.BLE adapter: scanning, connecting
 * with retries, bonding, discovering characteristics, and then reading or writing lists of
 * BluetoothParameter objects against them. PairWithDevice builds the shared BleDevice (target
 * device plus its discovered characteristics). ReadBluetoothParameters and
 * WriteBluetoothParameters require that object, so pairing must succeed before any parameter call.
 * BleDevice is cleared by adapter disconnect events, by CloseActiveBleConnectionsIfAny, and by
 * IsADeviceConnected when the device is missing from the adapter's connected list. Each read,
 * write and connect attempt replaces one shared cancellation source with a fresh timed one, and
 * scan and connect calls run on the UI thread through OnMainThreadAsync.
 */
using QuaraRia.BLE;
using QuaraRia.Common.DependancyService;
using QuaraRia.Common.Constants;
using QuaraRia.Model;
using QuaraRia.Model.BluetoothParameters;
using MobileControls.Common.Utils;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace QuaraRia.Services
{
    public class BLEService
    {
        #region Private and public fields
        /// <summary>
        /// Current link: the connected IDevice, its appliance id and the characteristics found
        /// during pairing. Read and write calls throw while it is null, and several paths set it
        /// back to null.
        /// </summary>
        public BleDevice BleDevice;
        /// <summary>
        /// Single cancellation source shared by all operations. Each operation reads the Token at
        /// the moment it starts, so replacing the source later does not cancel work already running
        /// on an older token.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private BackgroundQueue _queue = new BackgroundQueue();
        #endregion

        #region Constructor
        public BLEService()
        {
            // Starts with a source that has no timeout; later operations replace it with timed
            // ones before use.
            _cancellationTokenSource = new CancellationTokenSource();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Turns the fire-and-forget BeginInvokeOnMainThread into something the caller can await.
        /// The TaskCompletionSource completes only after the inner action finishes, and any
        /// exception the action throws is rethrown to the awaiting caller instead of being lost on
        /// the UI thread.
        /// </summary>
        public static async Task OnMainThreadAsync(Func<Task> action)
        {
            var tcs = new TaskCompletionSource<object>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await action();
                    tcs.SetResult(null);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            await tcs.Task;
        }

        /// <summary>
        /// Reads the eleven network parameters from GetApplianceCharacteristics in one pass. It
        /// returns the result only if every one was read. Any failure, including no connection or
        /// undiscovered characteristics, is logged and turned into a null return, so callers must
        /// check for null rather than catch.
        /// </summary>
        public async Task<ReadWriteBluetoothParamsResult> ReadNetworkSettingsAsync()
        {
            try
            {
                var readresult = await ReadBluetoothParameters(GetApplianceCharacteristics());
                // Partial success is treated as failure. For example, if 2 of the 11 reads fail,
                // the message lists both ids, the throw below is caught by this method's own
                // catch, and the caller gets null.
                if (readresult.FailedParams.Count > 0)
                {
                    var details = string.Join(",", readresult.FailedParams
                                        .Select(x => $"ParamId:{x.Key}")
                                        .ToList());
                    throw new CharacteristicFailedWriteException($"{readresult.FailedParams.Count} parameters failed to read.  {details}");
                }
                return readresult;
            }
            catch (Exception ex)
            {
                Logger.LogEvent($"Problem mapping hub characteristics: Hub ID: {BleDevice?.ApplianceId}.  BLE Identifier: {BleDevice?.TargetBleDevice?.Name} : {ex.Message}", "ReadNetworkSettingsAsync", typeof(BLEService).ToString());
            }
            return null;
        }

        /// <summary>
        /// e.g. write network settings to the device
        /// </summary>
        /// <param name="parametersToWrite">Ordered list of characteristics to write</param>
        public async Task<ReadWriteBluetoothParamsResult> WriteBluetoothParameters(List<BluetoothParameter> parametersToWrite)
        {
            // IsADeviceConnected also clears BleDevice when the device is no longer in the
            // adapter's connected list, so this check can leave the service disconnected.
            if (BleDevice == null || (!IsADeviceConnected()))
            {
                throw new DeviceNotConnectedException("No device connected");
            }

            if (BleDevice?.Characteristics == null || BleDevice?.Characteristics.Count == 0)
            {
                throw new CharacteristicsNotDiscovered($"Characterisitics not discovered: {BleDevice?.TargetBleDevice?.Name}");
            }

            // Items that are confirmed written are collected in input order. Failures are keyed by
            // parameter id, so one bad item never stops the rest of the list.
            var sent = new List<BluetoothParameter>();
            var failedParams = new Dictionary<string, EFailedBLEReadWriteType>();

            foreach (var item in parametersToWrite)
            {
                // Null entries are skipped silently and appear in neither the sent list nor the
                // failure map.
                if (item == null)
                    continue;
                try
                {
                    // The characteristic is found by parsing BluetoothParamId as a Guid. A
                    // malformed id throws FormatException here, which the catch records as
                    // CharacteristicFailedWrite.
                    var characteristic = BleDevice?.Characteristics.FirstOrDefault(x => x.Id == new Guid(item.BluetoothParamId));
                    if (characteristic != null)
                    {
                        bool result;
                        // Each write gets its own fresh 5-second timeout, so one slow
                        // characteristic does not eat into the budget of the next.
                        ResetCancellationToken(5000);
                        switch (item.BluetoothParamId)
                        {
                            // These four ids are only written and are accepted when WriteAsync
                            // reports true. They skip the read-back comparison done in the default
                            // branch, and their value object is not refreshed from the device.
                            case "00005001-0000-1000-8000-00805F9B34FB":
                            case "00005010-0000-1000-8000-00805F9B34FB":
                            case "00005002-0000-1000-8000-00805F9B34FB":
                            case "00005011-0000-1000-8000-00805F9B34FB":
                                result = await characteristic.WriteAsync(item.Value, _cancellationTokenSource.Token);
                                if (result)
                                {
                                    sent.Add(item);
                                }
                                else
                                {
                                    throw new Exception("Write result was false");
                                }
                                break;
                            default:
                                // Every other id is written, then read back under a new 5-second
                                // timeout. It counts as sent only when the returned bytes equal
                                // the bytes written, and the item is then reloaded from the bytes
                                // actually read.
                                result = await characteristic.WriteAsync(item.Value, _cancellationTokenSource.Token);
                                if (result)
                                {
                                    ResetCancellationToken(5000);
                                    var readBytes = await characteristic.ReadAsync(_cancellationTokenSource.Token);
                                    if (ByteArrayHelper.AreArraysEqual(item.Value, readBytes))
                                    {
                                        item.SetObjectFromBytes(readBytes);
                                        sent.Add(item);
                                    }
                                    else
                                    {
                                        // A mismatch or a false write result is thrown so the
                                        // shared catch logs it and records
                                        // CharacteristicFailedWrite for this id.
                                        throw new Exception("Sanity read does not have new value.");
                                    }
                                }
                                else
                                {
                                    throw new Exception("Write result was false");
                                }
                                break;
                        }
                    }
                    else
                    {
                        Logger.LogEvent($"CHARACTERISTIC NOT DISCOVERED: {item?.BluetoothParamId}. Appliance ID: {BleDevice?.ApplianceId}.  BLE Identifier: {BleDevice?.TargetBleDevice?.Name}", "WriteBluetoothParameters", typeof(BLEService).ToString());
                        // A characteristic that is missing from the discovered list is recorded
                        // separately from a failed write, so callers can tell the two cases apart.
                        failedParams.Add(item.BluetoothParamId, EFailedBLEReadWriteType.CharacteristicNotDiscovered);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogEvent($"COULD NOT WRITE PARAM: ID: {item?.BluetoothParamId}. Appliance ID: {BleDevice?.ApplianceId}.  BLE Identifier: {BleDevice?.TargetBleDevice?.Name} : {ex.Message}", "WriteBluetoothParameters", typeof(BLEService).ToString());
                    failedParams.Add(item.BluetoothParamId, EFailedBLEReadWriteType.CharacteristicFailedWrite);
                }
            }

            return new ReadWriteBluetoothParamsResult
            {
                BluetoothParameters = sent,
                FailedParams = failedParams,
            };
        }

        /// <summary>
        /// Pair with chosen device (create bond)
        /// </summary>
        /// <param name="device">Click item selected in picker</param>
        public async Task<bool> PairWithDevice(IDevice device, string applianceId)
        {
            // On Android, an existing bond on a disconnected device is removed first. A short
            // pause follows so the bond can be created fresh below.
            if (Device.RuntimePlatform == "Android")
            {
                if (device.State == DeviceState.Disconnected)
                {
                    DependencyService.Get<IBluetoothExtension>().RemoveBond(device);
                    await Task.Delay(1500);
                }
            }
            Logger.LogEvent($"Connecting to BLE device: {device.Name}. ApplianceId: {applianceId}", "PairWithDevice", "BLEService");
            // Connection is tried in two rounds. If the device is not Connected after the first
            // round and a 2-second wait, ConnectToDevice runs again, giving up to twice its retry
            // count in attempts.
            IDevice targetBleDevice = await ConnectToDevice(device, applianceId);

            await Task.Delay(2000);

            if (targetBleDevice?.State != DeviceState.Connected)
            {
                targetBleDevice = await ConnectToDevice(device, applianceId);
            }

            // BleDevice is replaced even when connecting failed, with an empty characteristic
            // list. Read and write calls therefore keep failing until characteristics are found
            // below.
            BleDevice = new BleDevice
            {
                Characteristics = new List<ICharacteristic>(),
                ApplianceId = applianceId,
                TargetBleDevice = targetBleDevice
            };
            if (BleDevice.TargetBleDevice == null)
            {
                return false;
            }
            else
            {
                await Task.Delay(1000);

                // Bonding goes through the platform-specific IBluetoothExtension. A false result
                // waits 3 seconds and reports failure without touching services.
                if (await DependencyService.Get<IBluetoothExtension>().CreateBond(device))
                {
                    ResetCancellationToken(5000);

                    // Bonding can drop the link. In that case the device is reconnected and
                    // BleDevice is rebuilt, so the characteristic list starts empty again.
                    if (device.State != DeviceState.Connected)
                    {
                        targetBleDevice = await ConnectToDevice(device, applianceId);
                        BleDevice = new BleDevice
                        {
                            Characteristics = new List<ICharacteristic>(),
                            ApplianceId = applianceId,
                            TargetBleDevice = targetBleDevice
                        };
                        if (BleDevice.TargetBleDevice == null)
                        {
                            return false;
                        }
                    }

                    Logger.LogEvent($"Getting services: {device.Name}. ApplianceId:  {applianceId}", "PairWithDevice", "BLEService");
                    // GetServicesAsync uses whatever source is current. That is the 5-second one
                    // set above, unless the reconnect just ran, in which case it is the last
                    // 10-second source from ConnectToDevice. A null or empty service list throws
                    // out of this method rather than returning false.
                    var services = await BleDevice.TargetBleDevice.GetServicesAsync(_cancellationTokenSource.Token);
                    if (services == null || services.Count == 0)
                    {
                        throw new CouldNotDiscoverServicesException("Could not discover services");
                    }

                    Logger.LogEvent($"Getting characteristics: {device.Name}. ApplianceId:  {applianceId}", "PairWithDevice", "BLEService");
                    foreach (var service in services)
                    {
                        // Characteristics from every service are merged into one flat list. Later
                        // lookups search that list by Guid only, without regard to which service a
                        // characteristic belongs to.
                        BleDevice.Characteristics.AddRange(await service.GetCharacteristicsAsync());
                    }

                    // Pairing counts as successful only if the connection-status characteristic
                    // can actually be read.
                    var result = await ReadCharacteristicToTestConnection();
                    return result;
                }
                else
                {
                    Logger.LogEvent($"Could not create bond: {device.Name}. ApplianceId:  {applianceId}", "PairWithDevice", "BLEService");
                    await Task.Delay(3000);
                    return false;
                }
            }
        }

        /// <summary>
        /// Start scanning for BLE peripherals
        /// </summary>
        public async Task StartScanning(int timeout = 15000, bool closeExistingConnections = true)
        {
            // Scanning needs the adapter switched on; otherwise BluetoothNotSwitchedOnException is
            // thrown before any adapter setting is changed.
            bool adapterPoweredOn = false;

            if (CrossBluetoothLE.Current.State == BluetoothState.On)
            {
                adapterPoweredOn = true;
            }

            if (adapterPoweredOn)
            {
                // Any scan already running is stopped before the mode and timeout are changed for
                // the new one.
                await StopScanning();
                CrossBluetoothLE.Current.Adapter.ScanMode = ScanMode.LowLatency;
                CrossBluetoothLE.Current.Adapter.ScanTimeout = timeout;

                // Removing the handlers before adding them keeps exactly one subscription per
                // event from this instance, however many times scanning is started.
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost -= Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
                CrossBluetoothLE.Current.Adapter.DeviceConnectionLost += Adapter_DeviceDisconnected;

                if (closeExistingConnections)
                {
                    // By default every connected device is disconnected and BleDevice is cleared,
                    // so a new scan always starts from an unpaired state.
                    await CloseActiveBleConnectionsIfAny(false);
                }

                await Task.Delay(300);

                // The scan gets a source with no timeout. It ends by the adapter's ScanTimeout or
                // by StopScanning, not by cancellation.
                _cancellationTokenSource = new CancellationTokenSource();
                await OnMainThreadAsync(async () =>
                {
                    // The arguments pass no service or device filter. Because the call is awaited,
                    // StartScanning returns only when the scan itself finishes.
                    await CrossBluetoothLE.Current.Adapter.StartScanningForDevicesAsync(null, null, false, _cancellationTokenSource.Token);

                });

            }
            else
            {
                throw new BluetoothNotSwitchedOnException("Bluetooth is not switched on");
            }
        }


        /// <summary>
        /// Runs on the UI thread to match how scanning is started.
        /// </summary>
        public async Task StopScanning()
        {
            await OnMainThreadAsync(async () =>
            {
                await CrossBluetoothLE.Current.Adapter.StopScanningForDevicesAsync();
            });
        }

        /// <summary>
        /// Read all paramters on device
        /// e.g. wifi settings.
        /// </summary>
        public async Task<ReadWriteBluetoothParamsResult> ReadBluetoothParameters(List<BluetoothParameter> parametersToRead)
        {
            // Has the same preconditions as WriteBluetoothParameters: a connected BleDevice that
            // has discovered characteristics, otherwise the method throws instead of returning a
            // result.
            if (BleDevice == null || !IsADeviceConnected())
            {
                throw new DeviceNotConnectedException("No device connected");
            }

            if (BleDevice?.Characteristics == null || BleDevice?.Characteristics.Count == 0)
            {
                throw new CharacteristicsNotDiscovered($"Characterisitics not discovered: {BleDevice?.TargetBleDevice?.Name}");
            }

            var returnBluetoothParameters = new List<BluetoothParameter>();
            var failedParams = new Dictionary<string, EFailedBLEReadWriteType>();

            foreach (var item in parametersToRead)
            {
                if (item == null)
                    continue;

                // Each item is read under its own 5-second timeout. The item object passed in is
                // filled in place from the bytes, and that same instance is returned in the result
                // list.
                try
                {
                    var characteristic = BleDevice?.Characteristics.FirstOrDefault(x => x.Id == new Guid(item.BluetoothParamId));
                    if (characteristic != null)
                    {
                        ResetCancellationToken(5000);
                        var bytes = await characteristic.ReadAsync(_cancellationTokenSource.Token);
                        item.SetObjectFromBytes(bytes);
                        returnBluetoothParameters.Add(item);
                    }
                    else
                    {
                        Logger.LogEvent($"CHARACTERISTIC NOT DISCOVERED: {item?.BluetoothParamId}. Appliance ID: {BleDevice?.ApplianceId}.  BLE Identifier: {BleDevice?.TargetBleDevice?.Name}", "ReadBluetoothParameters", typeof(BLEService).ToString());
                        failedParams.Add(item.BluetoothParamId, EFailedBLEReadWriteType.CharacteristicNotDiscovered);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogEvent($"COULD NOT READ PARAM: ID: {item?.BluetoothParamId}. Appliance ID: {BleDevice?.ApplianceId}.  BLE Identifier: {BleDevice?.TargetBleDevice?.Name} : {ex.Message}", "ReadBluetoothParameters", typeof(BLEService).ToString());
                    // Errors reading or parsing one item are logged and recorded as
                    // CharacteristicFailedRead, and the loop moves on to the next item.
                    failedParams.Add(item.BluetoothParamId, EFailedBLEReadWriteType.CharacteristicFailedRead);
                }
            }

            return new ReadWriteBluetoothParamsResult {
                BluetoothParameters = returnBluetoothParameters,
                FailedParams = failedParams,
            };
        }

        public async Task CloseActiveBleConnectionsIfAny(bool clearAdapter = false)
        {
            try
            {
                // ToList takes a snapshot, so disconnecting devices inside the loop does not
                // change the collection being iterated.
                var connectedDevices = CrossBluetoothLE.Current.Adapter?.ConnectedDevices.Select(x => x).ToList();
                if (connectedDevices != null)
                {
                    foreach (var device in connectedDevices)
                    {
                        try
                        {
                            // Devices with a null or empty name are left connected.
                            if (!String.IsNullOrEmpty(device.Name))
                            {
                                await OnMainThreadAsync(async () =>
                                {
                                    if (device.State != DeviceState.Disconnected)
                                    {
                                        await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(device);
                                        Logger.LogEvent($"Device disconnected: {device?.Name}.", "CloseActiveBleConnectionsIfAny", "BLEService");
                                    }
                                    else
                                    {
                                        Logger.LogEvent($"Device disconnected: {device?.Name}.", "CloseActiveBleConnectionsIfAny", "BLEService");
                                    }
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one device is logged and the remaining devices are
                            // still disconnected.
                            Logger.LogException(ex, "CloseActiveBleConnectionsIfAny", "BLEService");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "CloseActiveBleConnectionsIfAny", "BLEService");
            }
            finally
            {
                // BleDevice is cleared in every case, even if no device was connected or a
                // disconnect threw.
                BleDevice = null;
            }
        }

        /// <summary>
        /// Compares by device Name, not Id, against the adapter's live connected list. When the
        /// stored device is not found, it clears BleDevice as a side effect before returning false.
        /// </summary>
        public bool IsADeviceConnected()
        {
            if (BleDevice != null && BleDevice.TargetBleDevice != null)
            {
                var deviceIsConnected = CrossBluetoothLE.Current.Adapter.ConnectedDevices.Any(x => x.Name == BleDevice?.TargetBleDevice.Name);
                if (!deviceIsConnected)
                {
                    BleDevice = null;
                    return false;
                }
                return true;
            }
            return false;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds network settings from the parameters a read returned, matched by type. A null
        /// result or a missing parameter yields an empty string for SSID and leaves the other
        /// fields as a new ApplianceNetworkSettings sets them.
        /// </summary>
        public ApplianceNetworkSettings MapNetworkSettings(ReadWriteBluetoothParamsResult readresult)
        {
            var appNetworkSettings = new ApplianceNetworkSettings();;
            var ssidObject = readresult?.BluetoothParameters?.OfType<SSIDParameter>().FirstOrDefault();
            var staticIpObject = readresult?.BluetoothParameters?.OfType<StaticIpParameter>().FirstOrDefault();
            var staticNetmaskObject = readresult?.BluetoothParameters?.OfType<StaticNetmaskParameter>().FirstOrDefault();
            var staticGatewayObject = readresult?.BluetoothParameters?.OfType<StaticGatewayParameter>().FirstOrDefault();
            var dns1Object = readresult?.BluetoothParameters?.OfType<DNS1Parameter>().FirstOrDefault();
            var dns2Object = readresult?.BluetoothParameters?.OfType<DNS2Parameter>().FirstOrDefault();
            var proxyModeObject = readresult?.BluetoothParameters?.OfType<DHCPManualProxyParameter>().FirstOrDefault();
            var proxyServerObject = readresult?.BluetoothParameters?.OfType<ProxyServerParameter>().FirstOrDefault();
            var proxyPortObject = readresult?.BluetoothParameters?.OfType<ProxyPortParameter>().FirstOrDefault();
            var proxyUsernameObject = readresult?.BluetoothParameters?.OfType<ProxyUsernameParameter>().FirstOrDefault();
            var dhcpENObject = readresult?.BluetoothParameters?.OfType<DHCPStaticIpParameter>().FirstOrDefault();

            appNetworkSettings.SSID = ssidObject?.SSID ?? String.Empty;

            // The static IP, netmask, gateway and DNS values are copied only when the DHCP/static
            // flag reads 1. For any other value, or if the flag was not read, they stay unset even
            // if the device returned them.
            if (dhcpENObject?.DHCPStaticIp == 1)
            {
                appNetworkSettings.StaticIP = staticIpObject?.StaticIp ?? String.Empty;
                appNetworkSettings.StaticIPSubnet = staticNetmaskObject?.StaticNetmask ?? String.Empty;
                appNetworkSettings.StaticIPGateway = staticGatewayObject?.StaticGateway ?? String.Empty;
                appNetworkSettings.DnsServer1 = dns1Object?.DNS1 ?? String.Empty;
                appNetworkSettings.DnsServer2 = dns2Object?.DNS2 ?? String.Empty; ;
            }

            // Proxy server, port and username are copied only when the proxy mode flag reads 1.
            // The same rule as the static-IP block applies.
            if (proxyModeObject?.DHCPManualProxy == 1)
            {
                appNetworkSettings.ProxyAddress = proxyServerObject?.ProxyServer ?? String.Empty;
                appNetworkSettings.ProxyPort = proxyPortObject?.ProxyPort ?? String.Empty;
                appNetworkSettings.ProxyUsername = proxyUsernameObject?.ProxyUsername ?? String.Empty;
            }
            return appNetworkSettings;
        }

        /// <summary>
        /// Confirms the new link by reading the connection-status characteristic. It also reads the
        /// firmware version to decide whether an MTU request is allowed. It returns false instead
        /// of throwing on any failure, and stores the device in BLECache only on success.
        /// </summary>
        private async Task<bool> ReadCharacteristicToTestConnection()
        {
            bool result = false;

            try
            {
                var connectionStatusCharacteristic = BleDevice.Characteristics.FirstOrDefault(x => x.Id == new Guid("00005012-0000-1000-8000-00805F9B34FB"));
                var versionNumberCharacteristic = BleDevice.Characteristics.FirstOrDefault(x => x.Id == new Guid("00002001-0000-1000-8000-00805F9B34FB"));

                // The connection-status characteristic is required: its absence throws, which the
                // outer catch turns into a false result. The version characteristic is optional
                // and only logged when missing.
                if (connectionStatusCharacteristic == null)
                {
                    throw new CharacteristicsNotDiscovered("ConnectionStatus Characteristic not discovered.  Id: 00005012-0000-1000-8000-00805F9B34FB");
                }
                if (versionNumberCharacteristic == null)
                {
                    Logger.LogEvent("VersionNumber Characteristic not discovered.  Id: 00002001-0000-1000-8000-00805F9B34FB", "ReadCharacteristicToTestConnection", typeof(BLEService).ToString());
                }

                Logger.LogEvent($"Trying to read connection characteristic to verify BLE connection: Appliance ID: {BleDevice?.ApplianceId}.  BLE Identifier: {BleDevice?.TargetBleDevice?.Name}.", "ReadCharacteristicToTestConnection", typeof(BLEService).ToString());
                await Task.Delay(2000);

                // This read gets a 35-second timeout, much longer than the 5 seconds used for
                // parameter reads. A null byte array is treated as a failed check.
                ResetCancellationToken(35000);

                byte[] bytes = await connectionStatusCharacteristic.ReadAsync(_cancellationTokenSource.Token);

                if (bytes == null)
                {
                    Logger.LogEvent($"Characteristic NOT read.  BYTES WERE NULL - [on ios this may mean the wrong pin was entered when pairing]. Appliance ID: {BleDevice?.ApplianceId}.  BLE Identifier: {BleDevice?.TargetBleDevice?.Name}.", "ReadCharacteristicToTestConnection", typeof(BLEService).ToString());
                    result = false;
                }
                else
                {
                    if (versionNumberCharacteristic != null)
                    {
                        var versionNumberBytes = String.Empty;
                        try
                        {
                            // The version read uses a default token, so it has no timeout of its
                            // own.
                            var verbytes = await versionNumberCharacteristic.ReadAsync(new CancellationToken());
                            if (verbytes != null)
                            {
                                versionNumberBytes = BitConverter.ToString(verbytes);
                                // Bytes at index 1 and 2 become the major and minor parts of the
                                // version, compared against 2.1. For example, bytes {x, 2, 0} give
                                // 2.0, which is below 2.1 and leaves the flag false, while {x, 2,
                                // 1} or {x, 3, 0} request an MTU of 35. Fewer than three bytes
                                // throws here and also sets the flag false.
                                Version versionToCompare = new Version(verbytes[1], verbytes[2]);
                                Version minVersion = new Version("2.1");
                                if (versionToCompare >= minVersion)
                                {
                                    Logger.LogEvent($"Trying to set mtu.", "ReadCharacteristicToTestConnection", "BLEService");
                                    await BleDevice.TargetBleDevice.RequestMtuAsync(35);
                                    Logger.LogEvent($"Mtu finished. Size returned: {35}", "ReadCharacteristicToTestConnection", "BLEService");
                                    BLECache.FirmwareVersionAllowsMTURequest = true; 
                                }
                                else
                                {
                                    BLECache.FirmwareVersionAllowsMTURequest = false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed version read or MTU request disables MTU requests but does
                            // not fail the connection check.
                            BLECache.FirmwareVersionAllowsMTURequest = false;
                            Logger.LogEvent($"Could not read firmware version number: bytes: {versionNumberBytes}.  Ex:{ex.Message}", "ReadCharacteristicToTestConnection", typeof(BLEService).ToString());
                        }
                    }

                    Logger.LogEvent("Characteristic read.", "ReadCharacteristicToTestConnection", typeof(BLEService).ToString());
                    // The verified device is published to BLECache for use outside this service.
                    BLECache.TargetBLEDevice = BleDevice.TargetBleDevice;
                    result = true;
                }

            }
            catch (Exception ex)
            {
                Logger.LogEvent($"Characteristic did not return: Appliance ID: {BleDevice?.ApplianceId}.  BLE Identifier: {BleDevice?.TargetBleDevice?.Name}.", "ReadCharacteristicToTestConnection", typeof(BLEService).ToString());
                Logger.LogException(ex, "ReadCharacteristicToTestConnection", typeof(BLEService).ToString(), $"{(BleDevice?.ApplianceId)} {(BleDevice?.TargetBleDevice?.Name)}");
            }
            return result;
        }

        /// <summary>
        /// Returns the device straight away if the adapter already lists it as connected, matched
        /// by Id. Otherwise it makes up to retryCount attempts, each on a new source cancelled
        /// after 10 seconds. It returns null if none succeeds, so with the default of 10 the worst
        /// case is about 100 seconds.
        /// </summary>
        private async Task<IDevice> ConnectToDevice(IDevice device, string applianceId, int retryCount = 10)
        {
            System.Console.WriteLine("IS SCANNING: " + CrossBluetoothLE.Current.Adapter.IsScanning);
            Logger.LogEvent($"Trying to connect to device.  BLE Identifier: {device?.Name}. ApplianceId: {applianceId}", "ConnectToDevice", "BLEService");
            IDevice targetBLEDevice = CrossBluetoothLE.Current.Adapter.ConnectedDevices.FirstOrDefault(x => x.Id == device.Id);

            if (targetBLEDevice == null)
            {
                for (var retry = 0; retry < retryCount; retry++)
                {
                    _cancellationTokenSource = new CancellationTokenSource();
                    _cancellationTokenSource.CancelAfter(10000);
                    try
                    {
                        Logger.LogEvent($"Trying to connect to device. Retry attempt: {retry}. BLE Identifier: {device?.Name}. ApplianceId: {applianceId}", "ConnectToDevice", "BLEService");
                        await OnMainThreadAsync(async () =>
                        {
                            await CrossBluetoothLE.Current.Adapter.ConnectToDeviceAsync(device,
                                    new ConnectParameters(autoConnect: false, forceBleTransport: true),
                                    _cancellationTokenSource.Token);

                        });
                    }
                    catch (Exception ex)
                    {
                        // A lost bond on the peer side is turned into PeerRemovedBondException and
                        // ends the retries at once. Any other error is logged and the next attempt
                        // follows.
                        if (ex.Message.Contains("Peer removed pairing information"))
                        {
                            throw new PeerRemovedBondException(ex.Message);
                        }
                        Logger.LogEvent($"Device didn't connect.  Retry attempt: {retry}.  BLE Identifier: {device?.Name}. ApplianceId: {applianceId}. Ex: {ex.Message}", "ConnectToDevice", "BLEService");
                    }

                    // Success is judged by the adapter's connected list rather than by the connect
                    // call completing, so a call that threw can still count as connected.
                    targetBLEDevice = CrossBluetoothLE.Current.Adapter.ConnectedDevices.FirstOrDefault(x => x.Id == device.Id);
                    if (targetBLEDevice != null)
                    {
                        break;
                    }
                    else
                    {
                        Logger.LogEvent($"Target Device null - device didn't connect.  Retry attempt: {retry + 1}.  BLE Identifier: {device?.Name}. ApplianceId: {applianceId}", "ConnectToDevice", "BLEService");
                    }
                }
            }

            return targetBLEDevice;
        }

        /// <summary>
        /// Replaces the shared source with one that cancels itself after the given milliseconds.
        /// Any operation started afterwards picks up this new token.
        /// </summary>
        private void ResetCancellationToken(int cancelAfter = 5000)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource.CancelAfter(cancelAfter);
        }

        /// <summary>
        /// Each call builds new parameter objects, because reads fill them in place. Reusing the
        /// list would carry over values from an earlier read.
        /// </summary>
        private List<BluetoothParameter> GetApplianceCharacteristics()
        {
            return new List<BluetoothParameter>
            {
                new SSIDParameter(),
                new DHCPStaticIpParameter(),
                new StaticIpParameter(),
                new StaticNetmaskParameter(),
                new StaticGatewayParameter(),
                new DNS1Parameter(),
                new DNS2Parameter(),
                new DHCPManualProxyParameter(),
                new ProxyServerParameter(),
                new ProxyPortParameter(),
                new ProxyUsernameParameter()
            };
        }

        /// <summary>
        /// Handles both disconnect and connection-lost events. It clears BleDevice for any device
        /// the adapter reports, without checking whether it is the one stored.
        /// </summary>
        private void Adapter_DeviceDisconnected(object sender, Plugin.BLE.Abstractions.EventArgs.DeviceEventArgs e)
        {
            BleDevice = null;
        }

        #endregion
    }
}

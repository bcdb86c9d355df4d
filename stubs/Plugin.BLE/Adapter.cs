// Stand-in for Plugin.BLE: the adapter, devices, services and characteristics, over the simulated appliances of
// stubs/World (World.SimulatedAppliance). Operations take a little time and events come on other threads, as on a
// phone.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.Extensions;
using World;

namespace Plugin.BLE
{
    /// <summary>
    /// The simulated adapter: scans find the appliances in range, connections reach their GATT servers.
    /// </summary>
    internal class Adapter : IAdapter
    {
        #region Fields
        /// <summary>Advertising interval, GATT round trip, connection set-up, and the link-layer connect timeout (ms).</summary>
        internal const int AdvertisingInterval = 100, GattLatency = 20, ConnectLatency = 200, ConnectTimeout = 30000;

        private readonly Dictionary<SimulatedAppliance, Device> _devices = new Dictionary<SimulatedAppliance, Device>();
        private CancellationTokenSource _scan;
        #endregion

        #region Events and properties
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public bool IsScanning => _scan != null;

        public int ScanTimeout { get; set; } = 10000;

        public ScanMode ScanMode { get; set; }

        public IReadOnlyList<IDevice> ConnectedDevices => Devices.Where(d => d.State == DeviceState.Connected).ToList();

        private static bool RadioOn => CrossBluetoothLE.Current.State == BluetoothState.On;

        private List<Device> Devices
        {
            get
            {
                lock (_devices)
                {
                    return SimulatedAppliance.All.Select(DeviceOf).ToList();
                }
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Scans until the timeout (then raises ScanTimeoutElapsed), a stop or the token; every appliance in range
        /// that passes the filters is reported once, none while the radio is off.
        /// </summary>
        public async Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            if (IsScanning)
            {
                return;
            }
            var scan = _scan = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var reported = new HashSet<Device>();
            var timeout = Task.Delay(ScanTimeout, scan.Token);
            var services = SimulatedAppliance.Services.Keys.Select(s => ((int)s).UuidFromPartial()).ToList();
            while (true)
            {
                await Task.WhenAny(timeout, Task.Delay(AdvertisingInterval)).ConfigureAwait(false);
                if (timeout.IsCompleted)
                {
                    break;
                }
                foreach (var device in Devices.Where(d => RadioOn && d.Appliance.Settings.InRange && !reported.Contains(d)))
                {
                    if ((serviceUuids == null || serviceUuids.Any(services.Contains)) && (deviceFilter == null || deviceFilter(device)) && !scan.IsCancellationRequested)
                    {
                        reported.Add(device);
                        DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
                    }
                }
            }
            Interlocked.CompareExchange(ref _scan, null, scan);
            if (timeout.Status == TaskStatus.RanToCompletion)
            {
                ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
            }
        }

        public Task StopScanningForDevicesAsync()
        {
            Interlocked.Exchange(ref _scan, null)?.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Connects; an appliance out of range (or a radio that is off) never answers, so the attempt ends with the
        /// token or the connect timeout.
        /// </summary>
        public async Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            var target = (Device)device;
            await Task.Delay(ConnectLatency, cancellationToken).ConfigureAwait(false);
            if (!RadioOn || !target.Appliance.Settings.InRange)
            {
                await Task.Delay(ConnectTimeout, cancellationToken).ConfigureAwait(false);
                throw new DeviceConnectionException($"Failed to connect to {target.Name}: GATT error 133");
            }
            target.State = DeviceState.Connected;
        }

        public async Task DisconnectDeviceAsync(IDevice device)
        {
            await Task.Delay(GattLatency).ConfigureAwait(false);
            ((Device)device).State = DeviceState.Disconnected;
            DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
        }

        /// <summary>
        /// The devices connected or bonded (Android ignores the service filter).
        /// </summary>
        public IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices(Guid[] services = null)
        {
            return Devices.Where(d => d.State == DeviceState.Connected || d.Appliance.IsBonded).ToList();
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Checks the link before a GATT operation: a device that went out of range, or a radio switched off, loses
        /// the connection (DeviceConnectionLost).
        /// </summary>
        internal void CheckLink(Device device)
        {
            if (device.State == DeviceState.Connected && (!RadioOn || !device.Appliance.Settings.InRange))
            {
                Lose(device);
            }
            if (device.State != DeviceState.Connected)
            {
                throw new InvalidOperationException($"Device {device.Name} is not connected");
            }
        }

        internal void RadioOff()
        {
            StopScanningForDevicesAsync();
            foreach (var device in Devices.Where(d => d.State == DeviceState.Connected))
            {
                Lose(device);
            }
        }
        #endregion

        #region Private methods
        private Device DeviceOf(SimulatedAppliance appliance)
        {
            if (!_devices.TryGetValue(appliance, out var device))
            {
                _devices[appliance] = device = new Device(this, appliance);
            }
            return device;
        }

        private void Lose(Device device)
        {
            device.State = DeviceState.Disconnected;
            Task.Run(() => DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device }));
        }
        #endregion
    }

    /// <summary>
    /// A simulated appliance as a remote device; its id is built from its BLE address as Android's is.
    /// </summary>
    internal class Device : IDevice
    {
        private readonly Adapter _adapter;

        public Device(Adapter adapter, SimulatedAppliance appliance)
        {
            _adapter = adapter;
            Appliance = appliance;
            var id = new byte[16];
            appliance.Settings.BleAddress.Split(':').Select(b => Convert.ToByte(b, 16)).ToArray().CopyTo(id, 10);
            Id = new Guid(id);
        }

        public SimulatedAppliance Appliance { get; }

        public Guid Id { get; }

        public string Name => Appliance.Settings.BleName;

        /// <summary>The platform's device object: here the simulated appliance (World.SimulatedAppliance).</summary>
        public object NativeDevice => Appliance;

        public DeviceState State { get; set; }

        public async Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
        {
            await Gatt(cancellationToken).ConfigureAwait(false);
            return SimulatedAppliance.Services.Values.Select(ids => new Service(this, ids)).ToList();
        }

        /// <summary>
        /// Negotiates the ATT MTU, up to Android's 517.
        /// </summary>
        public async Task<int> RequestMtuAsync(int requestValue)
        {
            await Gatt(default).ConfigureAwait(false);
            return Math.Min(requestValue, 517);
        }

        /// <summary>
        /// One GATT round trip over the link.
        /// </summary>
        internal async Task Gatt(CancellationToken cancellationToken)
        {
            await Task.Delay(Adapter.GattLatency, cancellationToken).ConfigureAwait(false);
            _adapter.CheckLink(this);
        }
    }

    /// <summary>
    /// A GATT service of a simulated appliance.
    /// </summary>
    internal class Service : IService
    {
        private readonly Device _device;
        private readonly ushort[] _characteristics;

        public Service(Device device, ushort[] characteristics)
        {
            _device = device;
            _characteristics = characteristics;
        }

        public async Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
        {
            await _device.Gatt(default).ConfigureAwait(false);
            return _characteristics.Select(id => new Characteristic(_device, id)).ToList();
        }
    }

    /// <summary>
    /// A GATT characteristic: reads and writes reach the simulated appliance.
    /// </summary>
    internal class Characteristic : ICharacteristic
    {
        private readonly Device _device;
        private readonly ushort _id;

        public Characteristic(Device device, ushort id)
        {
            _device = device;
            _id = id;
        }

        public Guid Id => ((int)_id).UuidFromPartial();

        public async Task<byte[]> ReadAsync(CancellationToken cancellationToken = default)
        {
            await _device.Gatt(cancellationToken).ConfigureAwait(false);
            return _device.Appliance.Read(_id);
        }

        public async Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            await _device.Gatt(cancellationToken).ConfigureAwait(false);
            return _device.Appliance.Write(_id, data);
        }
    }
}

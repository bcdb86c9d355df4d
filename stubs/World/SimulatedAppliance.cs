// Stand-in for the heat pump's Bluetooth LE side, a device this machine does not have: one simulated appliance
// per entry of the world file's Appliances. It advertises its BLE name, serves the Wi-Fi provisioning service
// 0x5000 (characteristics 0x5001-0x5009, 0x5010-0x5016) and the version service 0x2000 (0x2001), keeps what is
// written, accepts bonding, and on the connect command (0x5012 = 2000) joins the world's Wi-Fi network whose SSID
// and password match. The Plugin.BLE stand-in and the Android BluetoothDevice stand-in both reach it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace World
{
    /// <summary>
    /// A heat pump in Bluetooth range, as its GATT server and its Wi-Fi module behave.
    /// </summary>
    public class SimulatedAppliance
    {
        #region Constants
        /// <summary>0x5012 ConnectionStatus (ushort, little-endian): joined, registering with the cloud, joining (the connect command), not joined.</summary>
        public const ushort StatusConnected = 0, StatusActivating = 400, StatusConnecting = 2000, StatusNotConnected = 1;

        private const ushort Ssid = 0x5001, Password = 0x5002;
        private const ushort ConnectionStatus = 0x5012, ConnectionStatusString = 0x5013, ConnectionType = 0x5014;
        private const ushort DhcpStaticIp = 0x5015, DhcpManualProxy = 0x5016, VersionId = 0x2001;

        /// <summary>How long each step of joining a network (connecting, then activating) takes.</summary>
        private static readonly TimeSpan JoinStep = TimeSpan.FromSeconds(2);
        #endregion

        #region Fields
        private static readonly Lazy<List<SimulatedAppliance>> _all = new Lazy<List<SimulatedAppliance>>(
            () => WorldSettings.Current.Appliances.Select(a => new SimulatedAppliance(a)).ToList());

        private readonly Dictionary<ushort, byte[]> _values = new Dictionary<ushort, byte[]>();
        private DateTime? _joinStarted;
        #endregion

        #region Constructor
        private SimulatedAppliance(Appliance settings)
        {
            Settings = settings;
            foreach (var id in Services.SelectMany(s => s.Value))
            {
                _values[id] = new byte[0];
            }
            _values[ConnectionType] = _values[DhcpStaticIp] = _values[DhcpManualProxy] = new byte[] { 0 };
            SetStatus(StatusNotConnected, "Not connected");
            var version = new Version(settings.FirmwareVersion);
            _values[VersionId] = new byte[] { 0, (byte)version.Major, (byte)version.Minor, (byte)Math.Max(version.Build, 0) };
        }
        #endregion

        #region Properties
        /// <summary>The GATT layout: 16-bit service id and its 16-bit characteristic ids.</summary>
        public static IReadOnlyDictionary<ushort, ushort[]> Services { get; } = new Dictionary<ushort, ushort[]>
        {
            { 0x5000, Enumerable.Range(0x5001, 9).Concat(Enumerable.Range(0x5010, 7)).Select(i => (ushort)i).ToArray() },
            { 0x2000, new[] { VersionId } },
        };

        /// <summary>Every appliance of the world file, in range or not.</summary>
        public static IReadOnlyList<SimulatedAppliance> All => _all.Value;

        /// <summary>The world file's entry (Id, Pin, BleName, BleAddress, FirmwareVersion, InRange).</summary>
        public Appliance Settings { get; }

        /// <summary>Whether the phone has a bond (pairing) with the appliance; the provisioning service needs one.</summary>
        public bool IsBonded { get; private set; }

        /// <summary>The SSID of the Wi-Fi network the appliance has joined, null when it has joined none.</summary>
        public string JoinedSsid { get; private set; }
        #endregion

        #region Public methods
        /// <summary>
        /// The appliance whose Id, BLE name or BLE address is the key, or null.
        /// </summary>
        public static SimulatedAppliance Find(string key)
        {
            return All.FirstOrDefault(a => key == a.Settings.Id || key == a.Settings.BleName
                || string.Equals(key, a.Settings.BleAddress, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Pairs with the phone (Android "just works" bonding); fails out of range.
        /// </summary>
        public bool CreateBond()
        {
            IsBonded = IsBonded || Settings.InRange;
            return IsBonded;
        }

        /// <summary>
        /// Forgets the pairing.
        /// </summary>
        public bool RemoveBond()
        {
            IsBonded = false;
            return true;
        }

        /// <summary>
        /// Reads a characteristic; the provisioning service refuses an unbonded phone.
        /// </summary>
        public byte[] Read(ushort characteristic)
        {
            lock (_values)
            {
                if (!MayAccess(characteristic))
                {
                    throw new InvalidOperationException($"GATT read of 0x{characteristic:X4} refused: insufficient authentication");
                }
                AdvanceJoin();
                return (byte[])_values[characteristic].Clone();
            }
        }

        /// <summary>
        /// Writes a characteristic (false when refused); writing 2000 to 0x5012 makes the appliance join the network
        /// written to 0x5001/0x5002, with the static IP and proxy settings as their flags (0x5015, 0x5016) were written.
        /// </summary>
        public bool Write(ushort characteristic, byte[] value)
        {
            lock (_values)
            {
                if (!MayAccess(characteristic) || characteristic == VersionId)
                {
                    return false;
                }
                _values[characteristic] = (byte[])value.Clone();
                if (characteristic == ConnectionStatus && value.Length == 2 && (value[0] | value[1] << 8) == StatusConnecting)
                {
                    _joinStarted = DateTime.UtcNow;
                    JoinedSsid = null;
                    SetStatus(StatusConnecting, "Connecting");
                }
                return true;
            }
        }
        #endregion

        #region Private methods
        private bool MayAccess(ushort characteristic)
        {
            return IsBonded || !Services[0x5000].Contains(characteristic);
        }

        /// <summary>
        /// Moves a running join on: connecting for one step, then activating for one step and joined when a network
        /// of the world has the written SSID and password, else not joined.
        /// </summary>
        private void AdvanceJoin()
        {
            var elapsed = DateTime.UtcNow - _joinStarted;
            if (elapsed == null || elapsed < JoinStep)
            {
                return;
            }
            var ssid = Text(Ssid);
            var password = Text(Password);
            if (!WorldSettings.Current.WifiNetworks.Any(n => n.Ssid == ssid && (n.Password ?? string.Empty) == password))
            {
                _joinStarted = null;
                SetStatus(StatusNotConnected, "Wrong SSID or password");
            }
            else if (elapsed < JoinStep + JoinStep)
            {
                SetStatus(StatusActivating, "Activating");
            }
            else
            {
                _joinStarted = null;
                JoinedSsid = ssid;
                _values[ConnectionType] = new byte[] { 1 };
                SetStatus(StatusConnected, "Connected");
            }
        }

        private string Text(ushort characteristic)
        {
            return Encoding.UTF8.GetString(_values[characteristic]).TrimEnd('\0');
        }

        private void SetStatus(ushort status, string text)
        {
            _values[ConnectionStatus] = new[] { (byte)status, (byte)(status >> 8) };
            _values[ConnectionStatusString] = Encoding.UTF8.GetBytes(text);
        }
        #endregion
    }
}

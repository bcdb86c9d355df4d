// Stand-in for Mono.Android's Android.Net.Wifi: the phone's Wi-Fi radio. Scan results are the networks of the
// world settings (stubs/world.json); the phone is connected to the first of them.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using AndroidSim;
using World;

namespace Android.Net.Wifi
{
    public sealed class WifiManager : Java.Lang.Object
    {
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";
        public const string ExtraResultsUpdated = "resultsUpdated";

        internal WifiManager()
        {
        }

        public bool IsWifiEnabled { get; private set; } = true;

        public bool SetWifiEnabled(bool isEnabled)
        {
            IsWifiEnabled = isEnabled;
            return true;
        }

        /// <summary>
        /// Starts a scan; its end is broadcast (SCAN_RESULTS_AVAILABLE, results updated) on the main thread.
        /// </summary>
        public bool StartScan()
        {
            if (!IsWifiEnabled)
            {
                return false;
            }
            Phone.Broadcast(new Intent(ScanResultsAvailableAction).Put(ExtraResultsUpdated, true));
            return true;
        }

        public IList<ScanResult> ScanResults
        {
            get
            {
                var networks = IsWifiEnabled ? WorldSettings.Current.WifiNetworks : new List<WifiNetwork>();
                return networks.Select(n => new ScanResult(n)).ToList();
            }
        }

        /// <summary>
        /// The current connection: the first network of the world, or none while Wi-Fi is off.
        /// </summary>
        public WifiInfo ConnectionInfo
        {
            get
            {
                var networks = WorldSettings.Current.WifiNetworks;
                return new WifiInfo(IsWifiEnabled && networks.Count > 0 ? "\"" + networks[0].Ssid + "\"" : "<unknown ssid>");
            }
        }
    }

    public sealed class ScanResult : Java.Lang.Object
    {
        internal ScanResult(WifiNetwork network)
        {
            Ssid = network.Ssid;
            WifiSsid = new WifiSsid(network.Ssid);
            Frequency = network.Frequency;
            Level = network.Level;
        }

        public string Ssid { get; }

        public WifiSsid WifiSsid { get; }

        public int Frequency { get; }

        public int Level { get; }
    }

    /// <summary>
    /// A network name; as on Android, ToString gives a UTF-8 name in quotes.
    /// </summary>
    public sealed class WifiSsid : Java.Lang.Object
    {
        private readonly string _ssid;

        internal WifiSsid(string ssid)
        {
            _ssid = ssid;
        }

        public override string ToString()
        {
            return "\"" + _ssid + "\"";
        }
    }

    public sealed class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo(string ssid)
        {
            SSID = ssid;
        }

        public string SSID { get; }
    }
}

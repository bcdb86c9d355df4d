using System.Threading.Tasks;

namespace QuaraRia.Common.DependancyService
{
    /// <summary>
    /// The phone's Wi-Fi: its state, its settings page and a scan whose results arrive as a WifiNetworksMessage.
    /// </summary>
    public interface IWifiNetworkReceiver
    {
        /// <summary>Whether Wi-Fi is on.</summary>
        Task<bool> IsWiFiSwitchedOn();

        /// <summary>Opens the phone's Wi-Fi settings; false when they could not be opened.</summary>
        bool OpenWiFiSettings();

        /// <summary>Starts a scan for Wi-Fi networks; false when it could not start.</summary>
        Task<bool> StartWifiNetworkScan();
    }
}

/*
 * Holds the network settings the user types before they are written to an appliance. Each property
 * stores its text through ValidatableBase.SetProperty, and the data-annotation attributes state
 * the rules each value must pass.
 */
using System.ComponentModel.DataAnnotations;
using MobileControls.Common.Validation;

namespace QuaraRia.Model
{
    /// <summary>
    /// The Wi-Fi, static IP and proxy settings written to an appliance over Bluetooth. Optional fields may stay
    /// empty; when filled, addresses must be dotted IPv4 addresses and the port a number from 1 to 65535.
    /// </summary>
    public class ApplianceNetworkSettings : ValidatableBase
    {
        #region Fields

        private const string IpPattern = @"^((25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)\.){3}(25[0-5]|2[0-4]\d|1\d\d|[1-9]?\d)$";
        private const string IpMessage = "Enter an IP address such as 192.168.1.10.";

        private string _ssid;
        private string _wifiPassword;
        private string _staticIP;
        private string _staticIPSubnet;
        private string _staticIPGateway;
        private string _dnsServer1;
        private string _dnsServer2;
        private string _proxyAddress;
        private string _proxyPort;
        private string _proxyUsername;
        private string _proxyPassword;

        #endregion

        #region Properties

        /// <summary>
        /// Required also rejects an empty or whitespace-only name, unlike the optional fields
        /// below.
        /// </summary>
        [Required(ErrorMessage = "Enter the Wi-Fi network name.")]
        public string SSID { get => _ssid; set => SetProperty(ref _ssid, value); }

        /// <summary>
        /// No attribute here, so any text, including none, is accepted as the Wi-Fi password.
        /// </summary>
        public string WifiPassword { get => _wifiPassword; set => SetProperty(ref _wifiPassword, value); }

        [RegularExpression(IpPattern, ErrorMessage = IpMessage)]
        public string StaticIP { get => _staticIP; set => SetProperty(ref _staticIP, value); }

        [RegularExpression(IpPattern, ErrorMessage = IpMessage)]
        public string StaticIPSubnet { get => _staticIPSubnet; set => SetProperty(ref _staticIPSubnet, value); }

        [RegularExpression(IpPattern, ErrorMessage = IpMessage)]
        public string StaticIPGateway { get => _staticIPGateway; set => SetProperty(ref _staticIPGateway, value); }

        [RegularExpression(IpPattern, ErrorMessage = IpMessage)]
        public string DnsServer1 { get => _dnsServer1; set => SetProperty(ref _dnsServer1, value); }

        [RegularExpression(IpPattern, ErrorMessage = IpMessage)]
        public string DnsServer2 { get => _dnsServer2; set => SetProperty(ref _dnsServer2, value); }

        [RegularExpression(@"^[A-Za-z0-9]([A-Za-z0-9.-]*[A-Za-z0-9])?$", ErrorMessage = "Enter a host name or an IP address.")]
        public string ProxyAddress { get => _proxyAddress; set => SetProperty(ref _proxyAddress, value); }

        /// <summary>
        /// The port is kept as text; Range converts it to an int before comparing, so "8080" passes
        /// while "0", "70000" and "abc" fail.
        /// </summary>
        [Range(1, 65535, ErrorMessage = "Enter a port from 1 to 65535.")]
        public string ProxyPort { get => _proxyPort; set => SetProperty(ref _proxyPort, value); }

        public string ProxyUsername { get => _proxyUsername; set => SetProperty(ref _proxyUsername, value); }

        public string ProxyPassword { get => _proxyPassword; set => SetProperty(ref _proxyPassword, value); }

        #endregion
    }
}

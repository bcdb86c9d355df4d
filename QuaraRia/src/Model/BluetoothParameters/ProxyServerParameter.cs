/*
 * Publishes the proxy server as the text of network-service characteristic 0x5008, with a declared
 * size of 32, through TextParameter.
 */
namespace QuaraRia.Model.BluetoothParameters
{
    /// <summary>
    /// The proxy server (0x5008).
    /// </summary>
    public class ProxyServerParameter : TextParameter
    {
        public ProxyServerParameter() : base("5008", 32) { }

        public string ProxyServer
        {
            get => Text;
            set => SetText(value, nameof(ProxyServer));
        }
    }
}

/*
 * Publishes the proxy user name as the text of network-service characteristic 0x5010, with a
 * declared size of 32, through TextParameter.
 */
namespace QuaraRia.Model.BluetoothParameters
{
    /// <summary>
    /// The proxy user name (0x5010).
    /// </summary>
    public class ProxyUsernameParameter : TextParameter
    {
        public ProxyUsernameParameter() : base("5010", 32) { }

        public string ProxyUsername
        {
            get => Text;
            set => SetText(value, nameof(ProxyUsername));
        }
    }
}

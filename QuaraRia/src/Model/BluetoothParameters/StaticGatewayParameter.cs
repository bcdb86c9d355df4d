namespace QuaraRia.Model.BluetoothParameters
{
    /// <summary>
    /// The static gateway (0x5005).
    /// </summary>
    public class StaticGatewayParameter : TextParameter
    {
        /// <summary>
        /// Size 15 fits the longest dotted IPv4 address, 255.255.255.255.
        /// </summary>
        public StaticGatewayParameter() : base("5005", 15) { }

        public string StaticGateway
        {
            get => Text;
            set => SetText(value, nameof(StaticGateway));
        }
    }
}

namespace QuaraRia.Model.BluetoothParameters
{
    /// <summary>
    /// The static IP address (0x5003).
    /// </summary>
    public class StaticIpParameter : TextParameter
    {
        /// <summary>
        /// Size 15 fits the longest dotted IPv4 address, 255.255.255.255.
        /// </summary>
        public StaticIpParameter() : base("5003", 15) { }

        public string StaticIp
        {
            get => Text;
            set => SetText(value, nameof(StaticIp));
        }
    }
}

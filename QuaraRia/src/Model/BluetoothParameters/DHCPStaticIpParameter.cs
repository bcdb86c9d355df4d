namespace QuaraRia.Model.BluetoothParameters
{
    /// <summary>
    /// Whether the appliance uses the static IP settings, 1, or DHCP (0x5015).
    /// </summary>
    public class DHCPStaticIpParameter : FlagParameter
    {
        /// <summary>
        /// MapNetworkSettings fills the static IP fields only when this flag reads 1.
        /// </summary>
        public DHCPStaticIpParameter() : base("5015") { }

        public byte DHCPStaticIp
        {
            get => Flag;
            set => SetFlag(value, nameof(DHCPStaticIp));
        }
    }
}

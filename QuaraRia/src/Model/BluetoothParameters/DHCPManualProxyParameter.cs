namespace QuaraRia.Model.BluetoothParameters
{
    /// <summary>
    /// Whether the appliance uses the manual proxy settings, 1 (0x5016).
    /// </summary>
    public class DHCPManualProxyParameter : FlagParameter
    {
        /// <summary>
        /// MapNetworkSettings fills the proxy fields only when this flag reads 1.
        /// </summary>
        public DHCPManualProxyParameter() : base("5016") { }

        public byte DHCPManualProxy
        {
            get => Flag;
            set => SetFlag(value, nameof(DHCPManualProxy));
        }
    }
}

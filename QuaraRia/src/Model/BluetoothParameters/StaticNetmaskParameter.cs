namespace QuaraRia.Model.BluetoothParameters
{
    /// <summary>
    /// The static subnet mask (0x5004).
    /// </summary>
    public class StaticNetmaskParameter : TextParameter
    {
        /// <summary>
        /// Size 15 fits the longest dotted IPv4 address, 255.255.255.255.
        /// </summary>
        public StaticNetmaskParameter() : base("5004", 15) { }

        public string StaticNetmask
        {
            get => Text;
            set => SetText(value, nameof(StaticNetmask));
        }
    }
}

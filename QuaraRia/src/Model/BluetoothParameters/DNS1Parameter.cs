namespace QuaraRia.Model.BluetoothParameters
{
    /// <summary>
    /// The first DNS server (0x5006).
    /// </summary>
    public class DNS1Parameter : TextParameter
    {
        /// <summary>
        /// Size 15 fits the longest dotted IPv4 address, 255.255.255.255.
        /// </summary>
        public DNS1Parameter() : base("5006", 15) { }

        public string DNS1
        {
            get => Text;
            set => SetText(value, nameof(DNS1));
        }
    }
}

namespace QuaraRia.Model.BluetoothParameters
{
    /// <summary>
    /// The second DNS server (0x5007).
    /// </summary>
    public class DNS2Parameter : TextParameter
    {
        /// <summary>
        /// Size 15 fits the longest dotted IPv4 address, 255.255.255.255.
        /// </summary>
        public DNS2Parameter() : base("5007", 15) { }

        public string DNS2
        {
            get => Text;
            set => SetText(value, nameof(DNS2));
        }
    }
}

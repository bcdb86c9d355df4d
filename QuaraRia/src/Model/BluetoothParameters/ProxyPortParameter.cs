namespace QuaraRia.Model.BluetoothParameters
{
    /// <summary>
    /// The proxy port, as text (0x5009).
    /// </summary>
    public class ProxyPortParameter : TextParameter
    {
        /// <summary>
        /// Size 5 fits the longest port, 65535.
        /// </summary>
        public ProxyPortParameter() : base("5009", 5) { }

        public string ProxyPort
        {
            get => Text;
            set => SetText(value, nameof(ProxyPort));
        }
    }
}

namespace QuaraRia.Model.BluetoothParameters
{
    /// <summary>
    /// The Wi-Fi network name (0x5001).
    /// </summary>
    public class SSIDParameter : TextParameter
    {
        /// <summary>
        /// The write skips the read-back check, but settings loading still reads it.
        /// </summary>
        public SSIDParameter() : base("5001", 32) { }

        public string SSID
        {
            get => Text;
            set => SetText(value, nameof(SSID));
        }
    }
}

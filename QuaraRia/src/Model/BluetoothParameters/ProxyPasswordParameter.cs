namespace QuaraRia.Model.BluetoothParameters
{
    /// <summary>
    /// The proxy password (0x5011), write only.
    /// </summary>
    public class ProxyPasswordParameter : TextParameter
    {
        /// <summary>
        /// Written without a read-back check, and never read when loading settings.
        /// </summary>
        public ProxyPasswordParameter() : base("5011", 32) { }

        public string Password
        {
            get => Text;
            set => SetText(value, nameof(Password));
        }
    }
}

namespace QuaraRia.Model.BluetoothParameters
{
    /// <summary>
    /// The Wi-Fi password (0x5002), write only.
    /// </summary>
    public class PasswordParameter : TextParameter
    {
        /// <summary>
        /// Written without a read-back check, and never read when loading settings.
        /// </summary>
        public PasswordParameter() : base("5002", 32) { }

        public string Password
        {
            get => Text;
            set => SetText(value, nameof(Password));
        }
    }
}

using Plugin.BLE.Abstractions.Contracts;

namespace QuaraRia.BLE
{
    /// <summary>
    /// What the app remembers about the appliance it talks to over Bluetooth.
    /// </summary>
    public static class BLECache
    {
        /// <summary>The appliance's Bluetooth device (null when none is connected).</summary>
        public static IDevice TargetBLEDevice { get; set; }

        /// <summary>Whether the appliance's firmware takes a larger MTU, and so Wi-Fi names of 32 characters instead of 20.</summary>
        public static bool FirmwareVersionAllowsMTURequest { get; set; }
    }
}

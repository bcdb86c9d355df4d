// Stand-in for Plugin.BLE: its enums and connect parameters (Plugin.BLE.Abstractions), the members QuaraRia uses.
namespace Plugin.BLE.Abstractions
{
    /// <summary>
    /// State of the phone's Bluetooth radio.
    /// </summary>
    public enum BluetoothState
    {
        Unknown,
        On,
        Off
    }

    /// <summary>
    /// Link state of a device.
    /// </summary>
    public enum DeviceState
    {
        Disconnected,
        Connected
    }

    /// <summary>
    /// Scan power mode.
    /// </summary>
    public enum ScanMode
    {
        LowLatency
    }

    /// <summary>
    /// How to connect; the simulated adapter always connects directly over BLE, which is what the app asks for.
    /// </summary>
    public struct ConnectParameters
    {
        public ConnectParameters(bool autoConnect = false, bool forceBleTransport = false)
        {
        }
    }
}

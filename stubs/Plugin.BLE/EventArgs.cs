// Stand-in for Plugin.BLE: its event arguments (Plugin.BLE.Abstractions.EventArgs), the members QuaraRia uses.
using Plugin.BLE.Abstractions.Contracts;

namespace Plugin.BLE.Abstractions.EventArgs
{
    /// <summary>
    /// A device was discovered or disconnected.
    /// </summary>
    public class DeviceEventArgs : System.EventArgs
    {
        public IDevice Device { get; set; }
    }

    /// <summary>
    /// A device's link was lost.
    /// </summary>
    public class DeviceErrorEventArgs : DeviceEventArgs
    {
    }

    /// <summary>
    /// The radio was switched on or off.
    /// </summary>
    public class BluetoothStateChangedArgs : System.EventArgs
    {
        public BluetoothStateChangedArgs(BluetoothState newState)
        {
            NewState = newState;
        }

        public BluetoothState NewState { get; }
    }
}

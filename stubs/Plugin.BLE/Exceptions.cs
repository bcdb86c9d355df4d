// Stand-in for Plugin.BLE: its exceptions (Plugin.BLE.Abstractions.Exceptions), the one the simulated adapter throws.
using System;

namespace Plugin.BLE.Abstractions.Exceptions
{
    /// <summary>
    /// A connection attempt failed.
    /// </summary>
    public class DeviceConnectionException : Exception
    {
        public DeviceConnectionException(string message) : base(message)
        {
        }
    }
}

// Stand-in for Plugin.BLE: its extensions (Plugin.BLE.Abstractions.Extensions), the one the simulated adapter uses.
using System;

namespace Plugin.BLE.Abstractions.Extensions
{
    /// <summary>
    /// Bluetooth base UUIDs.
    /// </summary>
    public static class GuidExtension
    {
        /// <summary>
        /// The full 128-bit UUID of a 16-bit id (0000XXXX-0000-1000-8000-00805F9B34FB).
        /// </summary>
        public static Guid UuidFromPartial(this int partial)
        {
            return new Guid($"0000{partial:X4}-0000-1000-8000-00805F9B34FB");
        }
    }
}

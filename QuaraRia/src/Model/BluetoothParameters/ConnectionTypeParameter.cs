/*
 * Holds a single-byte connection type for a Bluetooth parameter. Reading takes the first byte of
 * the payload, and writing converts the byte back through ByteArrayHelper.GetBytes.
 */
using System.Linq;
using QuaraRia.Common.Constants;
using MobileControls.Common.Utils;

namespace QuaraRia.Model.BluetoothParameters
{
    public class ConnectionTypeParameter : BluetoothParameter
    {
        private byte _connectionType;

        public ConnectionTypeParameter() : base("00005014-0000-1000-8000-00805F9B34FB", "5014", "00005000-0000-1000-8000-00805F9B34FB", 1, true, true, false) { }

        public byte ConnectionType
        {
            get => _connectionType;
            set => SetProperty(ref _connectionType, value);
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                // Only data[0] is used and any further bytes are ignored; an empty array throws
                // IndexOutOfRangeException.
                ConnectionType = data[0];
            }
        }

        public override byte[] GetBytesFromObject()
        {
            var data = ByteArrayHelper.GetBytes(ConnectionType).ToArray();

            return data;
        }
    }
}

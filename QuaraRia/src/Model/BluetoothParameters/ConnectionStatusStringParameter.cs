/*
 * Holds a connection status as text for a Bluetooth parameter. Incoming bytes are decoded with
 * ByteArrayHelper.ReadString, and the current string is encoded back with
 * ByteArrayHelper.GetBytes.
 */
using System.Linq;
using QuaraRia.Common.Constants;
using MobileControls.Common.Utils;

namespace QuaraRia.Model.BluetoothParameters
{
    public class ConnectionStatusStringParameter : BluetoothParameter
    {
        private string _connectionStatus;

        public ConnectionStatusStringParameter() : base("00005013-0000-1000-8000-00805F9B34FB", "5013", "00005000-0000-1000-8000-00805F9B34FB", 32, true, true, false) { }

        public string ConnectionStatus
        {
            get => _connectionStatus;
            set => SetProperty(ref _connectionStatus, value);
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                // Null data leaves the current string in place; otherwise the decoded text
                // replaces it through SetProperty.
                ConnectionStatus = ByteArrayHelper.ReadString(data);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            var data = ByteArrayHelper.GetBytes(ConnectionStatus).ToArray();

            return data;
        }
    }
}

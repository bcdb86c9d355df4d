/*
 * Converts a two-byte connection status between its Bluetooth byte form and a ushort property.
 * Reading and writing both pass the bytes through ByteArrayHelper.ToLittleEndian, so the byte
 * order is handled the same way in both directions.
 */
using System;
using System.Linq;
using QuaraRia.Common.Constants;
using MobileControls.Common.Utils;

namespace QuaraRia.Model.BluetoothParameters
{
    public class ConnectionStatusParameter : BluetoothParameter
    {
        private ushort _connectionStatus;

        public ConnectionStatusParameter() : base("00005012-0000-1000-8000-00805F9B34FB", "5012", "00005000-0000-1000-8000-00805F9B34FB", 2, true, true, false) { }

        public ushort ConnectionStatus
        {
            get => _connectionStatus;
            set => SetProperty(ref _connectionStatus, value);
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                // A null payload is ignored and the previous status is kept. Otherwise the first
                // two reordered bytes become the UInt16; an array shorter than two bytes makes
                // BitConverter throw.
                ConnectionStatus = BitConverter.ToUInt16(ByteArrayHelper.ToLittleEndian(data), 0);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            var data = ByteArrayHelper.ToLittleEndian(BitConverter.GetBytes(ConnectionStatus)).ToArray();

            return data;
        }
    }
}

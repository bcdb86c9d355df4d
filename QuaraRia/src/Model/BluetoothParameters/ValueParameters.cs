using System.Linq;
using MobileControls.Common.Utils;

namespace QuaraRia.Model.BluetoothParameters
{
    /// <summary>
    /// A characteristic of the appliance's network service (0x5000) whose value is a text.
    /// </summary>
    public abstract class TextParameter : BluetoothParameter
    {
        private string _text;

        /// <summary>
        /// The 16-bit id goes into the Bluetooth base UUID: "5001" gives
        /// 00005001-0000-1000-8000-00805F9B34FB.
        /// </summary>
        protected TextParameter(string parameterId16Bit, short parameterSize)
            : base($"0000{parameterId16Bit}-0000-1000-8000-00805F9B34FB", parameterId16Bit, "00005000-0000-1000-8000-00805F9B34FB", parameterSize, true, true, false) { }

        /// <summary>The text; the subclass publishes it under its own name.</summary>
        protected string Text => _text;

        protected void SetText(string value, string propertyName)
        {
            SetProperty(ref _text, value, propertyName);
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // A null read keeps the previous text instead of clearing it.
            if (data != null)
            {
                // Assigned directly, bypassing SetProperty, so reading raises no property change.
                _text = ByteArrayHelper.ReadString(data);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            return ByteArrayHelper.GetBytes(_text).ToArray();
        }
    }

    /// <summary>
    /// A characteristic of the appliance's network service (0x5000) whose value is one byte (a flag).
    /// </summary>
    public abstract class FlagParameter : BluetoothParameter
    {
        private byte _flag;

        /// <summary>
        /// Size 1: the value is a single byte.
        /// </summary>
        protected FlagParameter(string parameterId16Bit)
            : base($"0000{parameterId16Bit}-0000-1000-8000-00805F9B34FB", parameterId16Bit, "00005000-0000-1000-8000-00805F9B34FB", 1, true, true, false) { }

        /// <summary>The byte; the subclass publishes it under its own name.</summary>
        protected byte Flag => _flag;

        protected void SetFlag(byte value, string propertyName)
        {
            SetProperty(ref _flag, value, propertyName);
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // A null read keeps the previous flag.
            if (data != null)
            {
                // Only the first byte is used, so an empty array throws here.
                _flag = data[0];
            }
        }

        public override byte[] GetBytesFromObject()
        {
            return ByteArrayHelper.GetBytes(_flag).ToArray();
        }
    }
}

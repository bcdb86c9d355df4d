namespace QuaraRia.Model.BluetoothParameters
{
    /// <summary>
    /// A characteristic whose id no known parameter has (the JSON fallback); keeps its bytes as they are.
    /// </summary>
    public class UnknownExpression : BluetoothParameter
    {
        private byte[] _data;

        public UnknownExpression() : base(null, null, null, 0) { }

        public override void SetObjectFromBytes(byte[] data)
        {
            _data = data;
        }

        public override byte[] GetBytesFromObject()
        {
            // Returns the same array it was given, or null if nothing has been set.
            return _data;
        }
    }
}

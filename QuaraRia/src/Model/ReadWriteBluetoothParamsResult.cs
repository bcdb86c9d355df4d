/*
 * Collects the outcome of Bluetooth reads or writes: the failed parameters, keyed by string with
 * their failure type, and the list of parameters.
 */
using System.Collections.Generic;
using QuaraRia.Common.Constants;

namespace QuaraRia.Model
{
    public class ReadWriteBluetoothParamsResult
    {
        public Dictionary<string, EFailedBLEReadWriteType> FailedParams { get; set; }
        public List<BluetoothParameter> BluetoothParameters { get; set; }
    }
}

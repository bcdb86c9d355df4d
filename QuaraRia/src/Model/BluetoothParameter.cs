/*
 * Abstract base for one setting exchanged over Bluetooth. Each subclass converts between its typed
 * state and a raw byte array through GetBytesFromObject and SetObjectFromBytes, and every read and
 * write of the Value property goes through those two methods. The constructor fixes the
 * parameter's ids, size and read, write and periodic-read flags, while DiscoveredCharacteristic is
 * assigned later. Only BluetoothParamId and Value are written to JSON. On reading, the subtype
 * attributes choose the concrete class, and setting Value rebuilds that class's state from the
 * bytes.
 */
using Plugin.BLE.Abstractions.Contracts;
using System.Runtime.CompilerServices;
using System.Threading;
using QuaraRia.Model.BluetoothParameters;
using JsonSubTypes;
using Newtonsoft.Json;

namespace QuaraRia.Model
{
    // The JsonSubtypes attributes map each listed id string to a concrete subclass, and any string
    // not listed yields UnknownExpression rather than an error.
    [JsonSubtypes.KnownSubType(typeof(SSIDParameter), "00005001-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(PasswordParameter), "00005002-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(StaticIpParameter), "00005003-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(StaticNetmaskParameter), "00005004-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(StaticGatewayParameter), "00005005-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(DNS1Parameter), "00005006-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(DNS2Parameter), "00005007-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ProxyServerParameter), "00005008-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ProxyPortParameter), "00005009-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ProxyUsernameParameter), "00005010-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ProxyPasswordParameter), "00005011-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ConnectionStatusParameter), "00005012-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ConnectionStatusStringParameter), "00005013-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ConnectionTypeParameter), "00005014-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(DHCPStaticIpParameter), "00005015-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(DHCPManualProxyParameter), "00005016-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.FallBackSubType(typeof(UnknownExpression))]
    public abstract class BluetoothParameter : MobileControls.Common.Validation.ValidatableBase
    {
        /// <summary>
        /// Excluded from JSON; it starts null and is not created in this class.
        /// </summary>
        [JsonIgnore]
        protected CancellationTokenSource cancellationTokenSource = null;

        public abstract byte[] GetBytesFromObject();
        public abstract void SetObjectFromBytes(byte[] data);

        public BluetoothParameter(string bluetoothParamId, string parameterId16Bit, string serviceId, 
            short parameterSize, bool isReadable = true, bool isWriteable = true, bool includeInPeriodicRead = true)
        {
            this.BluetoothParamId = bluetoothParamId;
            this.ParameterId16Bit = parameterId16Bit;
            this.ServiceId = serviceId;
            this.IsReadable = isReadable;
            this.IsWriteable = isWriteable;
            this.ParameterSize = parameterSize;
            this.IncludeInPeriodicRead = includeInPeriodicRead;
        }

        public string BluetoothParamId { get; }
        byte[] _value;
        /// <summary>
        /// Each read of Value calls GetBytesFromObject and overwrites _value, so it reflects the
        /// current typed state rather than bytes stored earlier. Setting it stores the bytes and
        /// decodes them at once with SetObjectFromBytes, so a subclass must accept whatever array a
        /// caller or the JSON reader supplies.
        /// </summary>
        public byte[] Value
        {
            get
            {
                _value = GetBytesFromObject();
                return _value;
            }
            set
            {
                _value = value;
                SetObjectFromBytes(_value);
            }
        }

        [JsonIgnore]
        public string ParameterId16Bit { get; }
        [JsonIgnore]
        public string ServiceId { get; }
        [JsonIgnore]
        public bool IsReadable { get; }
        [JsonIgnore]
        public bool IsWriteable { get; }
        [JsonIgnore]
        public short ParameterSize { get; }
        [JsonIgnore]
        public bool IncludeInPeriodicRead { get; }

        [JsonIgnore]
        public ICharacteristic DiscoveredCharacteristic { get; set; }
    }
}

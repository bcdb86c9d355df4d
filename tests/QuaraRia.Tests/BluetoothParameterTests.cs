/*
 * Checks how two Bluetooth parameter classes turn values into bytes and back, and that each
 * JsonSubtypes registration on BluetoothParameter names a class whose own BluetoothParamId equals
 * the registered id.
 */
using System;
using System.Linq;
using System.Reflection;
using JsonSubTypes;
using QuaraRia.Model;
using QuaraRia.Model.BluetoothParameters;
using Xunit;

namespace QuaraRia.Tests
{
    /// <summary>
    /// How the appliance's Bluetooth characteristics are encoded, and the ids their JSON sub-types are known by.
    /// </summary>
    public class BluetoothParameterTests
    {
        #region Value encoding

        [Fact]
        public void ConnectionStatusIsTwoBytesLittleEndian()
        {
            // 2000 is 0x07D0; little-endian puts the low byte first, giving D0 07.
            var status = new ConnectionStatusParameter { ConnectionStatus = 2000 };

            Assert.Equal(new byte[] { 0xD0, 0x07 }, status.Value);

            // Decoding reverses it: bytes 90 01 are 0x0190, which is 400.
            status.Value = new byte[] { 0x90, 0x01 };

            Assert.Equal(400, status.ConnectionStatus);
        }

        [Fact]
        public void TextValueIsReadWithoutItsZeroPadding()
        {
            // Trailing zero bytes are dropped, so the four-byte buffer reads as the two-character
            // text.
            var status = new ConnectionStatusStringParameter { Value = new byte[] { (byte)'O', (byte)'K', 0, 0 } };

            Assert.Equal("OK", status.ConnectionStatus);
        }

        #endregion

        #region JSON sub-typing

        [Fact]
        public void EachSubTypeIdIsTheIdOfItsClass()
        {
            // Reflection reads every KnownSubType attribute on the base class; the count is pinned
            // at 16, so adding or removing a registration means changing this number.
            var knownSubTypes = typeof(BluetoothParameter).GetCustomAttributes<JsonSubtypes.KnownSubTypeAttribute>().ToList();

            Assert.Equal(16, knownSubTypes.Count);
            // Each sub-type is built with Activator.CreateInstance, so each needs a public
            // parameterless constructor for this to pass.
            Assert.All(knownSubTypes, known =>
                Assert.Equal(known.AssociatedValue, ((BluetoothParameter)Activator.CreateInstance(known.SubType)).BluetoothParamId));
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MobileControls.Common.Utils
{
    /// <summary>
    /// Turns Bluetooth characteristic values into bytes and back.
    /// </summary>
    public static class ByteArrayHelper
    {
        /// <summary>The bytes in little-endian order (reversed on a big-endian machine).</summary>
        public static byte[] ToLittleEndian(byte[] data)
        {
            // On a little-endian machine the same array comes back, not a copy, so changing it
            // changes the caller's data.
            return BitConverter.IsLittleEndian ? data : data.Reverse().ToArray();
        }

        /// <summary>The UTF-8 bytes of a text; none for null.</summary>
        public static IEnumerable<byte> GetBytes(string value)
        {
            return Encoding.UTF8.GetBytes(value ?? string.Empty);
        }

        /// <summary>A single byte as a value.</summary>
        public static IEnumerable<byte> GetBytes(byte value)
        {
            return new[] { value };
        }

        /// <summary>The UTF-8 text of a value, without trailing zero padding.</summary>
        public static string ReadString(byte[] data)
        {
            // Only trailing zeros are removed: the bytes "AB\0\0" read as "AB", but a zero in the
            // middle stays.
            return Encoding.UTF8.GetString(data).TrimEnd('\0');
        }

        /// <summary>Whether both values hold the same bytes.</summary>
        public static bool AreArraysEqual(byte[] first, byte[] second)
        {
            // Null on either side, even on both, counts as unequal.
            return first != null && second != null && first.SequenceEqual(second);
        }
    }
}

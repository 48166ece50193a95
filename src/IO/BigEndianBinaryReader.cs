using System;
using System.IO;

namespace WcfFlashRemoting.IO
{
    /// <summary>
    /// Reads multi-byte values in network byte order, as Action Message Format (AMF) sends them.
    /// </summary>
    internal class BigEndianBinaryReader : BinaryReader
    {
        public BigEndianBinaryReader(Stream input)
            : base(input)
        {
        }

        /// <summary>
        /// Reads an 8-byte big-endian floating point value.
        /// </summary>
        public override double ReadDouble()
        {
            return BitConverter.ToDouble(ReadNetworkOrder(8), 0);
        }

        /// <summary>
        /// Reads a 2-byte big-endian unsigned integer.
        /// </summary>
        public override ushort ReadUInt16()
        {
            return BitConverter.ToUInt16(ReadNetworkOrder(2), 0);
        }

        /// <summary>
        /// Reads a 4-byte big-endian signed integer.
        /// </summary>
        public override int ReadInt32()
        {
            return BitConverter.ToInt32(ReadNetworkOrder(4), 0);
        }

        private byte[] ReadNetworkOrder(int count)
        {
            byte[] bytes = ReadBytes(count);
            if (bytes.Length < count)
                throw new EndOfStreamException();
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
    }
}

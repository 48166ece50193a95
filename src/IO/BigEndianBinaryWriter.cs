using System;
using System.IO;

namespace WcfFlashRemoting.IO
{
    /// <summary>
    /// Writes multi-byte values in network byte order, as Action Message Format (AMF) sends them.
    /// </summary>
    internal class BigEndianBinaryWriter : BinaryWriter
    {
        public BigEndianBinaryWriter(Stream output)
            : base(output)
        {
        }

        /// <summary>
        /// Writes an 8-byte big-endian floating point value.
        /// </summary>
        public override void Write(double value)
        {
            WriteNetworkOrder(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Writes a 2-byte big-endian unsigned integer.
        /// </summary>
        public override void Write(ushort value)
        {
            WriteNetworkOrder(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Writes a 4-byte big-endian signed integer.
        /// </summary>
        public override void Write(int value)
        {
            WriteNetworkOrder(BitConverter.GetBytes(value));
        }

        private void WriteNetworkOrder(byte[] bytes)
        {
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            Write(bytes);
        }
    }
}

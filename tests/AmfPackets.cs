using System;
using System.IO;
using System.Linq;
using System.Text;
using WcfFlashRemoting.IO;
using WcfFlashRemoting.IO.Readers;
using WcfFlashRemoting.IO.Writers;

namespace WcfFlashRemoting.Tests
{
    /// <summary>
    /// Builds request packets as a Flash client sends them.
    /// </summary>
    internal static class AmfPackets
    {
        /// <summary>
        /// Joins bytes given as numbers and ASCII strings.
        /// </summary>
        public static byte[] Bytes(params object[] parts)
        {
            return parts.SelectMany(part => part is string ? Encoding.ASCII.GetBytes((string)part)
                : part is byte[] ? (byte[])part : new[] { Convert.ToByte(part) }).ToArray();
        }

        /// <summary>
        /// Encodes a value as the project's writer does.
        /// </summary>
        public static byte[] Amf0(object value)
        {
            MemoryStream stream = new MemoryStream();
            new Amf0Writer(new BigEndianBinaryWriter(stream)).WriteAmfValue(value);
            return stream.ToArray();
        }

        /// <summary>
        /// Reads one value as the encoder does.
        /// </summary>
        public static object Read(params object[] parts)
        {
            return new Amf3Reader(new BigEndianBinaryReader(new MemoryStream(Bytes(parts)))).ReadAmfValue();
        }

        /// <summary>
        /// Builds an AMF version 3 packet with an optional "Credentials" header; body i calls the
        /// target with response "/i" and the given encoded value.
        /// </summary>
        public static byte[] Request(byte[] headerValue, params Tuple<string, byte[]>[] bodies)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BigEndianBinaryWriter(stream);
            Amf0Writer amfWriter = new Amf0Writer(writer);
            writer.Write((ushort)3);
            writer.Write((ushort)(headerValue == null ? 0 : 1));
            if (headerValue != null)
            {
                amfWriter.WriteUTF("Credentials");
                writer.Write(true);
                writer.Write(headerValue.Length);
                writer.Write(headerValue);
            }
            writer.Write((ushort)bodies.Length);
            for (int i = 0; i < bodies.Length; i++)
            {
                amfWriter.WriteUTF(bodies[i].Item1);
                amfWriter.WriteUTF("/" + (i + 1));
                // Clients may send -1 where they leave the length out.
                writer.Write(-1);
                writer.Write(bodies[i].Item2);
            }
            return stream.ToArray();
        }
    }
}

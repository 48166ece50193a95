using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel.Channels;
using WcfFlashRemoting.AmfObjects;
using WcfFlashRemoting.IO;
using WcfFlashRemoting.IO.Readers;
using WcfFlashRemoting.IO.Writers;

namespace WcfFlashRemoting.ServiceModel.Channels
{
    /// <summary>
    /// Reads Action Message Format (AMF) packets into messages and writes reply messages back as
    /// packets.
    /// </summary>
    internal class AmfMessageEncoder : MessageEncoder
    {
        private const string AmfContentType = "application/x-amf";

        /// <summary>
        /// Gets the MIME content type used by the encoder.
        /// </summary>
        public override string ContentType
        {
            get { return AmfContentType; }
        }

        /// <summary>
        /// Gets the media type value that is used by the encoder.
        /// </summary>
        public override string MediaType
        {
            get { return AmfContentType; }
        }

        /// <summary>
        /// Gets the message version, which is None: AMF carries no SOAP envelope.
        /// </summary>
        public override MessageVersion MessageVersion
        {
            get { return MessageVersion.None; }
        }

        /// <summary>
        /// Reads a packet from a buffer and gives the buffer back to the buffer manager.
        /// </summary>
        public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
        {
            try
            {
                return ReadMessage(new MemoryStream(buffer.Array, buffer.Offset, buffer.Count, false), int.MaxValue, contentType);
            }
            finally
            {
                bufferManager.ReturnBuffer(buffer.Array);
            }
        }

        /// <summary>
        /// Reads a packet into one message that holds one <see cref="AmfMessage"/> for each body, in order.
        /// </summary>
        public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
        {
            if (!stream.CanSeek)
            {
                // A seekable copy lets the reader refuse lengths beyond the bytes sent.
                MemoryStream copy = new MemoryStream();
                stream.CopyTo(copy);
                copy.Position = 0;
                stream = copy;
            }
            BinaryReader reader = new BigEndianBinaryReader(stream);
            Amf3Reader amfReader = new Amf3Reader(reader);
            ushort amfVersion = reader.ReadUInt16();
            AmfHeader[] amfHeaders = new AmfHeader[reader.ReadUInt16()];
            for (int i = 0; i < amfHeaders.Length; i++)
            {
                amfHeaders[i] = new AmfHeader() { Name = amfReader.ReadUTF(), MustUnderstand = reader.ReadBoolean() };
                // The 32-bit length is not needed: the value says where it ends.
                reader.ReadInt32();
                amfHeaders[i].Content = amfReader.ReadAmfValue();
            }
            int bodyCount = reader.ReadUInt16();
            var messages = new List<AmfMessage>(bodyCount);
            for (int i = 0; i < bodyCount; i++)
            {
                AmfBody amfBody = new AmfBody() { Target = amfReader.ReadUTF(), Response = amfReader.ReadUTF() };
                reader.ReadInt32();
                amfBody.Content = amfReader.ReadAmfValue();
                messages.Add(new AmfMessage(MessageVersion, amfHeaders, amfBody, amfVersion));
            }
            return new AmfPacketMessage(MessageVersion, amfHeaders, amfVersion, messages);
        }

        /// <summary>
        /// Writes a packet into a buffer taken from the buffer manager, after messageOffset bytes.
        /// </summary>
        public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
        {
            MemoryStream stream = new MemoryStream();
            WriteMessage(message, stream);
            byte[] buffer = bufferManager.TakeBuffer(messageOffset + (int)stream.Length);
            Array.Copy(stream.GetBuffer(), 0, buffer, messageOffset, (int)stream.Length);
            return new ArraySegment<byte>(buffer, messageOffset, (int)stream.Length);
        }

        /// <summary>
        /// Writes a packet with one body for each <see cref="AmfMessage"/> of the message.
        /// </summary>
        public override void WriteMessage(Message message, Stream stream)
        {
            // A reply that is no AMF packet, such as WCF's fault for a failed batch, is written as
            // nothing: under Mono an exception here ends the host process, and the transport still
            // answers with its HTTP status.
            AmfPacketMessage packet = message as AmfPacketMessage;
            if (packet == null)
                return;
            BinaryWriter writer = new BigEndianBinaryWriter(stream);
            Amf0Writer amfWriter = new Amf0Writer(writer);
            writer.Write(packet.AmfVersion);
            writer.Write((ushort)packet.AmfHeaders.Length);
            foreach (AmfHeader amfHeader in packet.AmfHeaders)
            {
                amfWriter.WriteUTF(amfHeader.Name);
                writer.Write(amfHeader.MustUnderstand);
                WriteValue(writer, amfHeader.Content);
            }
            List<AmfMessage> messages = new List<AmfMessage>(packet);
            writer.Write((ushort)messages.Count);
            foreach (AmfMessage amfMessage in messages)
            {
                amfWriter.WriteUTF(amfMessage.AmfBody.Target);
                // Flash clients send and expect the text "null" where a reply has no response id.
                amfWriter.WriteUTF(amfMessage.AmfBody.Response ?? "null");
                WriteValue(writer, amfMessage.AmfBody.Content);
            }
            writer.Flush();
        }

        /// <summary>
        /// Writes a value after its 32-bit length.
        /// </summary>
        private static void WriteValue(BinaryWriter writer, object value)
        {
            MemoryStream buffer = new MemoryStream();
            new Amf0Writer(new BigEndianBinaryWriter(buffer)).WriteAmfValue(value);
            writer.Write((int)buffer.Length);
            writer.Write(buffer.ToArray());
        }
    }
}

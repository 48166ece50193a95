/*
 * Exercises the AMF message encoder in both directions: reading a client packet into one message
 * per body, writing a reply packet and reading it back, and the edge cases of a non-AMF reply and
 * an unsupported message version. Reading and writing share the encoder and buffer manager fields.
 * The write test checks its output only by decoding it again, so a change to either the reader or
 * the writer shows up here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel.Channels;
using System.Xml;
using WcfFlashRemoting.AmfObjects;
using WcfFlashRemoting.Example;
using WcfFlashRemoting.ServiceModel.Channels;
using WcfFlashRemoting.ServiceModel.Configuration;
using Xunit;
using static WcfFlashRemoting.Tests.AmfPackets;

namespace WcfFlashRemoting.Tests
{
    public class AmfMessageEncoderTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test gets its own encoder and
        /// buffer manager.
        /// </summary>
        private readonly MessageEncoder encoder = new AmfMessageEncodingBindingElement().CreateMessageEncoderFactory().Encoder;
        private readonly BufferManager bufferManager = BufferManager.CreateBufferManager(0, int.MaxValue);

        [Fact]
        public void ReadsPacketIntoOneMessagePerBody()
        {
            NamedDictionary credentials = new NamedDictionary();
            credentials.Properties["userid"] = "ann";
            byte[] packet = Request(Amf0(credentials),
                Tuple.Create("svc.Add", Amf0(new object[] { 2.0, 3.0 })),
                Tuple.Create("svc.Greet", Bytes(0x0A, 0, 0, 0, 1, 0x11, 0x0A, 0x0B, 0x0D, "Person", 0x07, "age", 0x04, 0x07, 0x01)));
            // TakeBuffer can hand back a larger array than asked for, so the packet is copied in
            // and the segment's count, not the array length, marks where it ends.
            byte[] buffer = bufferManager.TakeBuffer(packet.Length);
            Array.Copy(packet, buffer, packet.Length);

            Message message = encoder.ReadMessage(new ArraySegment<byte>(buffer, 0, packet.Length), bufferManager, "application/x-amf");

            List<AmfMessage> messages = ((IEnumerable<AmfMessage>)message).ToList();
            Assert.Equal(new[] { "svc.Add", "svc.Greet" }, messages.Select(m => m.AmfBody.Target));
            // Request numbers its bodies from one, so the response strings are "/1" and "/2".
            Assert.Equal(new[] { "/1", "/2" }, messages.Select(m => m.AmfBody.Response));
            Assert.Equal(new object[] { 2.0, 3.0 }, messages[0].AmfBody.Content);
            NamedDictionary person = (NamedDictionary)((object[])messages[1].AmfBody.Content)[0];
            Assert.Equal("Person", person.TypeName);
            // The AMF3 integer stays an int here, unlike the AMF0 replies below, where 7 comes
            // back as 7.0.
            Assert.Equal(7, person.Properties["age"]);
            // The packet's version and its single Credentials header are copied onto every body's
            // message.
            Assert.All(messages, m =>
            {
                Assert.Equal(3, m.AmfVersion);
                Assert.Equal("Credentials", m.AmfHeaders.Single().Name);
                Assert.True(m.AmfHeaders[0].MustUnderstand);
                Assert.Equal("ann", ((NamedDictionary)m.AmfHeaders[0].Content).Properties["userid"]);
            });
        }

        [Fact]
        public void WritesRepliesThatReadBack()
        {
            NamedDictionary typed = new NamedDictionary() { TypeName = "Point" };
            typed.Properties["x"] = 1.5;
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<a b=\"c\"/>");
            DateTime date = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            // 70000 characters exceed the 65535 that a 16-bit string length can hold, so the round
            // trip covers the long string form.
            string longText = new string('a', 70000);
            var replies = new List<AmfMessage>();
            foreach (object content in new object[] {
                new object[] { 1, "x", true, null, AmfUndefined.Instance, longText, date, xml, typed },
                new Dictionary<string, int>() { { "n", 2 } },
                new AmfFault() { code = "E", details = new Person() { Name = "Ann", Age = 7 } } })
                replies.Add(new AmfMessage(MessageVersion.None, new AmfHeader[] { }, new AmfBody() { Target = "/1/onResult", Content = content }, 0));

            // An offset of 4 asks the encoder to leave four bytes free at the start of the
            // segment, which is why the read below starts at written.Offset.
            ArraySegment<byte> written = encoder.WriteMessage(new AmfPacketMessage(MessageVersion.None, new AmfHeader[] { }, 0, replies), int.MaxValue, bufferManager, 4);

            Assert.Equal(4, written.Offset);
            List<AmfMessage> messages = ((IEnumerable<AmfMessage>)encoder.ReadMessage(
                new MemoryStream(written.Array, written.Offset, written.Count), int.MaxValue, "application/x-amf")).ToList();
            Assert.Equal("/1/onResult", messages[0].AmfBody.Target);
            object[] values = (object[])messages[0].AmfBody.Content;
            // Numbers come back as doubles, so the int 1 is expected as 1.0, while null and the
            // undefined marker stay distinct values.
            Assert.Equal(new object[] { 1.0, "x", true, null, AmfUndefined.Instance, longText }, values.Take(6));
            // Comparing after ToUniversalTime keeps the check independent of the DateTime kind the
            // reader returns.
            Assert.Equal(date, ((DateTime)values[6]).ToUniversalTime());
            Assert.Equal(xml.OuterXml, ((XmlDocument)values[7]).OuterXml);
            Assert.Equal("Point", ((NamedDictionary)values[8]).TypeName);
            Assert.Equal(1.5, ((NamedDictionary)values[8]).Properties["x"]);
            // A Dictionary<string, int> reads back as a Dictionary<string, object> holding a
            // double.
            Assert.Equal(2.0, ((Dictionary<string, object>)messages[1].AmfBody.Content)["n"]);
            NamedDictionary fault = (NamedDictionary)messages[2].AmfBody.Content;
            // AmfFault is written without a class name and with all five fields in this order,
            // unset ones included; Person's members come back under the lowercase names the writer
            // gives them.
            Assert.Null(fault.TypeName);
            Assert.Equal(new[] { "code", "level", "description", "details", "type" }, fault.Properties.Keys);
            Assert.Equal("E", fault.Properties["code"]);
            NamedDictionary details = (NamedDictionary)fault.Properties["details"];
            Assert.Equal("Ann", details.Properties["name"]);
            Assert.Equal(7.0, details.Properties["age"]);
        }

        [Fact]
        public void WritesNothingForAReplyThatIsNoAmfPacket()
        {
            MemoryStream stream = new MemoryStream();
            // A reply that is not an AMF packet, such as a plain message with the action "fault",
            // produces no bytes at all.
            encoder.WriteMessage(Message.CreateMessage(MessageVersion.None, "fault"), stream);
            Assert.Equal(0, stream.Length);
        }

        [Fact]
        public void BindingElementRefusesOtherMessageVersions()
        {
            // Setting a SOAP message version on the binding element throws ArgumentException.
            Assert.Throws<ArgumentException>(() => new AmfMessageEncodingBindingElement().MessageVersion = MessageVersion.Soap12WSAddressing10);
        }
    }
}

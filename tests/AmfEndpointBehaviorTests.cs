/*
 * Starts the example service on a free loopback port, posts one AMF packet holding five calls over
 * HTTP, and decodes the reply packet with the project's own encoder. The asserts check that each
 * reply keeps its request's position, that failing calls come back as onStatus bodies while later
 * calls still run, and that fault codes, fault details and a typed AMF3 argument pass through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using WcfFlashRemoting.AmfObjects;
using WcfFlashRemoting.ServiceModel.Channels;
using WcfFlashRemoting.ServiceModel.Configuration;
using Xunit;
using static WcfFlashRemoting.Tests.AmfPackets;

namespace WcfFlashRemoting.Tests
{
    public class AmfEndpointBehaviorTests
    {
        [Fact]
        public void ExampleServiceAnswersABatchInRequestOrder()
        {
            // Port 0 lets the operating system pick a free port; the listener is stopped before
            // the host starts so that the host can bind that same port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/example";
            listener.Stop();
            ServiceHost host = Example.Program.Start(url);
            byte[] reply;
            try
            {
                // Request numbers the bodies "/1" to "/5" in this order, so reply targets show
                // which call each reply answers; the second call sends two arguments, and
                // AmfOperationFormatter.DeserializeRequest throws when the argument count differs
                // from the parameter count.
                byte[] request = Request(null,
                    Tuple.Create("example.Add", Amf0(new object[] { 2.0, 3.0 })),
                    Tuple.Create("example.Reverse", Amf0(new object[] { "abc", "extra" })),
                    Tuple.Create("Reverse", Amf0(new object[] { "abc" })),
                    Tuple.Create("example.Divide", Amf0(new object[] { 1.0, 0.0 })),
                    Tuple.Create("example.Greet", Bytes(0x0A, 0, 0, 0, 1,
                        0x11, 0x0A, 0x1B, 0x0D, "Person", 0x09, "name", 0x06, 0x07, "Ann", 0x07, "age", 0x04, 0x07, 0x01)));
                WebClient client = new WebClient();
                client.Headers[HttpRequestHeader.ContentType] = "application/x-amf";
                reply = client.UploadData(url, request);
            }
            finally
            {
                // Closing in finally frees the port even when the upload throws.
                host.Close();
            }

            // The reply is read back with a fresh encoder from the binding element, which splits
            // the packet into one message per body.
            List<AmfMessage> messages = ((IEnumerable<AmfMessage>)new AmfMessageEncodingBindingElement().CreateMessageEncoderFactory()
                .Encoder.ReadMessage(new MemoryStream(reply), int.MaxValue, "application/x-amf")).ToList();
            Assert.Equal(new[] { "/1/onResult", "/2/onStatus", "/3/onResult", "/4/onStatus", "/5/onResult" },
                messages.Select(m => m.AmfBody.Target));
            Assert.Equal(5.0, messages[0].AmfBody.Content);
            Assert.Equal("REQUEST.CONTRACT", ((NamedDictionary)messages[1].AmfBody.Content).Properties["code"]);
            Assert.Equal("cba", messages[2].AmfBody.Content);
            // The divide fault keeps its code, description, details object and type name as plain
            // properties.
            Dictionary<string, object> fault = ((NamedDictionary)messages[3].AmfBody.Content).Properties;
            Assert.Equal("DIVIDE.ZERO", fault["code"]);
            Assert.Equal("Division by zero", fault["description"]);
            Assert.Equal(1.0, ((NamedDictionary)fault["details"]).Properties["dividend"]);
            Assert.Equal("DivisionFault", fault["type"]);
            Assert.Equal("Hello, Ann (7)", messages[4].AmfBody.Content);
        }
    }
}

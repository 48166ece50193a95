using System.ServiceModel.Channels;
using System.Xml;
using WcfFlashRemoting.AmfObjects;

namespace WcfFlashRemoting.ServiceModel.Channels
{
    /// <summary>
    /// Represents the parts that every Action Message Format (AMF) message shares: the packet's
    /// headers and AMF version.
    /// </summary>
    internal abstract class AmfBaseMessage : Message
    {
        private MessageHeaders headers;
        private MessageProperties properties = new MessageProperties();
        private AmfHeader[] amfHeaders;
        private ushort amfVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="AmfBaseMessage"/> class.
        /// </summary>
        /// <param name="messageVersion">The message version.</param>
        /// <param name="amfHeaders">The AMF headers.</param>
        /// <param name="amfVersion">The AMF version.</param>
        protected AmfBaseMessage(MessageVersion messageVersion, AmfHeader[] amfHeaders, ushort amfVersion)
        {
            headers = new MessageHeaders(messageVersion);
            this.amfHeaders = amfHeaders;
            this.amfVersion = amfVersion;
        }

        /// <summary>
        /// Gets the AMF headers of the packet.
        /// </summary>
        /// <value>The AMF headers.</value>
        public AmfHeader[] AmfHeaders
        {
            get { return amfHeaders; }
        }

        /// <summary>
        /// Gets the AMF version of the packet.
        /// </summary>
        /// <value>The AMF version.</value>
        public ushort AmfVersion
        {
            get { return amfVersion; }
        }

        /// <summary>
        /// Gets the WCF headers, which the transport sets.
        /// </summary>
        public override MessageHeaders Headers
        {
            get { return headers; }
        }

        /// <summary>
        /// Gets the WCF properties, which the transport adds.
        /// </summary>
        public override MessageProperties Properties
        {
            get { return properties; }
        }

        /// <summary>
        /// Gets the message version.
        /// </summary>
        public override MessageVersion Version
        {
            get { return headers.MessageVersion; }
        }

        /// <summary>
        /// The AMF content is no XML: the encoder writes it, so the XML body is empty.
        /// </summary>
        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
        }
    }
}

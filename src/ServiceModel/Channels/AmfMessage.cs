using System.ServiceModel.Channels;
using WcfFlashRemoting.AmfObjects;

namespace WcfFlashRemoting.ServiceModel.Channels
{
    /// <summary>
    /// Represents Action Message Format (AMF) message.
    /// </summary>
    internal class AmfMessage : AmfBaseMessage
    {
        /// <summary>
        /// Each message carries exactly one body; a batch of calls arrives as a sequence of these
        /// messages.
        /// </summary>
        private AmfBody amfBody;

        /// <summary>
        /// Initializes a new instance of the <see cref="AmfMessage"/> class.
        /// </summary>
        /// <param name="messageVersion">The message version.</param>
        /// <param name="amfBody">The AMF body.</param>
        /// <param name="amfVersion">The AMF version.</param>
        public AmfMessage(MessageVersion messageVersion, AmfHeader[] amfHeaders, AmfBody amfBody, ushort amfVersion)
            : base(messageVersion, amfHeaders, amfVersion)
        {
            this.amfBody = amfBody;
        }

        /// <summary>
        /// Gets the message body.
        /// </summary>
        /// <value>The AMF body.</value>
        public AmfBody AmfBody
        {
            get { return amfBody; }
        }
    }
}

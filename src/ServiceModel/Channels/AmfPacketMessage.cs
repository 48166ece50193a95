using System.Collections;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using WcfFlashRemoting.AmfObjects;

namespace WcfFlashRemoting.ServiceModel.Channels
{
    /// <summary>
    /// Represents a whole Action Message Format (AMF) packet: the batch of messages, one for each
    /// body, that a request carries or its reply carries back.
    /// </summary>
    internal class AmfPacketMessage : AmfBaseMessage, IEnumerable<AmfMessage>
    {
        private List<AmfMessage> messages;

        /// <summary>
        /// Initializes a new instance of the <see cref="AmfPacketMessage"/> class.
        /// </summary>
        /// <param name="messageVersion">The message version.</param>
        /// <param name="amfHeaders">The AMF headers.</param>
        /// <param name="amfVersion">The AMF version.</param>
        /// <param name="messages">The messages, in the order of their bodies.</param>
        public AmfPacketMessage(MessageVersion messageVersion, AmfHeader[] amfHeaders, ushort amfVersion, List<AmfMessage> messages)
            : base(messageVersion, amfHeaders, amfVersion)
        {
            this.messages = messages;
        }

        /// <summary>
        /// Returns an enumerator over the messages in body order.
        /// </summary>
        public IEnumerator<AmfMessage> GetEnumerator()
        {
            return messages.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

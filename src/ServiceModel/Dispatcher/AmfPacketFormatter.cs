using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using WcfFlashRemoting.AmfObjects;
using WcfFlashRemoting.ServiceModel.Channels;

namespace WcfFlashRemoting.ServiceModel.Dispatcher
{
    /// <summary>
    /// Serializes the replies of a whole batch into one packet message.
    /// </summary>
    internal class AmfPacketFormatter : IDispatchMessageFormatter
    {
        /// <summary>
        /// Not called: the batch operation takes the request message itself as its input.
        /// </summary>
        public void DeserializeRequest(Message message, object[] parameters)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Wraps the replies that <see cref="AmfMultipleInvoker"/> returns into one packet message.
        /// </summary>
        /// <returns>The reply packet.</returns>
        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            // Replies are written in AMF0, so the packet carries AMF version 0.
            return new AmfPacketMessage(messageVersion, new AmfHeader[] { }, 0, (List<AmfMessage>)result);
        }
    }
}

using System.ServiceModel.Channels;

namespace WcfFlashRemoting.ServiceModel.Channels
{
    /// <summary>
    /// Provides methods to create Action Message Format (AMF) message encoders and obtain details about those encoders.
    /// </summary>
    internal class AmfMessageEncoderFactory : MessageEncoderFactory
    {
        /// <summary>
        /// One encoder is created per factory and returned for every request, so it must not keep
        /// per-message state.
        /// </summary>
        private AmfMessageEncoder messageEncoder;

        public AmfMessageEncoderFactory()
        {
            messageEncoder = new AmfMessageEncoder();
        }

        /// <summary>
        /// Gets the typed encoder instance constructed by this factory.
        /// </summary>
        public override MessageEncoder Encoder
        {
            get { return messageEncoder; }
        }

        /// <summary>
        /// Gets the <see cref="MessageVersion"/> value produced by the encoders constructed by this factory.
        /// </summary>
        public override MessageVersion MessageVersion
        {
            get { return messageEncoder.MessageVersion; }
        }

        /// <summary>
        /// Creates an <see cref="MessageEncoder"/> instance that creates encoders instances for session oriented operations.
        /// </summary>
        /// <returns>An <see cref="MessageEncoder"/> that can create other message encoders.</returns>
        public override MessageEncoder CreateSessionEncoder()
        {
            // Defers to the base class, so sessionful channels get whatever encoder the base
            // provides.
            return base.CreateSessionEncoder();
        }
    }
}

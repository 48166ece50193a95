using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace WcfFlashRemoting.ServiceModel.Configuration
{
    /// <summary>
    /// Defines the message encoding for messages transmitted via the Action Message Format (AMF).
    /// </summary>
    public sealed class AmfMessageEncodingBindingElement : MessageEncodingBindingElement
    {
        /// <summary>
        /// Creates a System.ServiceModel.Channels.IMessageEncoder to be used for encoding Action Message Format (AMF) messages.
        /// </summary>
        /// <returns>
        /// An System.ServiceModel.Channels.IMessageEncoder to be used for encoding Action Message Format (AMF) messages.
        /// </returns>
        public override MessageEncoderFactory CreateMessageEncoderFactory()
        {
            return new Channels.AmfMessageEncoderFactory();
        }

        /// <summary>
        /// Each Build and CanBuild override adds this element to the binding parameters before
        /// delegating, so the transport below can find the AMF encoder in the context.
        /// </summary>
        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            // BindingParameters is a collection, so each call appends this element again; callers
            // should not rely on it appearing only once.
            context.BindingParameters.Add(this);
            return base.BuildChannelFactory<TChannel>(context);
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            context.BindingParameters.Add(this);
            return base.BuildChannelListener<TChannel>(context);
        }

        public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
        {
            context.BindingParameters.Add(this);
            return base.CanBuildChannelFactory<TChannel>(context);
        }

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            context.BindingParameters.Add(this);
            return base.CanBuildChannelListener<TChannel>(context);
        }

        /// <summary>
        /// Gets or sets the System.ServiceModel.Channels.MessageVersion that can be processed by the channels configured by the binding.
        /// </summary>
        /// <returns>
        /// One of the System.ServiceModel.Channels.MessageVersion values.
        ///   <see cref="X:System.ServiceModel.Channels.MessageVersion.None"/> is the default.
        /// </returns>
        /// <exception cref="T:System.ArgumentException">
        /// The message version value is not <see cref="X:System.ServiceModel.Channels.MessageVersion.None"/>.
        /// </exception>
        public override MessageVersion MessageVersion
        {
            // AMF carries no SOAP envelope or WS-Addressing headers, so the version is fixed at
            // None.
            get { return MessageVersion.None; }
            set
            {
                // Any other version is rejected rather than ignored, which keeps the getter and
                // setter in agreement.
                if (value != MessageVersion.None)
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Returns a deep clone (a new object that is separate from all the objects in the original object's graph) of the current object.
        /// </summary>
        /// <returns>
        /// A deep clone of the current object.
        /// </returns>
        public override BindingElement Clone()
        {
            // The element has no state besides the fixed message version, so a fresh instance is a
            // full clone.
            return new AmfMessageEncodingBindingElement() { MessageVersion = MessageVersion.None };
        }
    }
}

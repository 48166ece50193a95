namespace WcfFlashRemoting.AmfObjects
{
    /// <summary>
    /// Represents one header of an Action Message Format (AMF) packet.
    /// </summary>
    internal class AmfHeader
    {
        /// <summary>
        /// Gets or sets the name of the header.
        /// </summary>
        /// <value>The header name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the receiver must understand the header.
        /// </summary>
        /// <value><c>true</c> if the header must be understood; otherwise, <c>false</c>.</value>
        public bool MustUnderstand { get; set; }

        /// <summary>
        /// Gets or sets the content of the header.
        /// </summary>
        /// <value>The header value.</value>
        public object Content { get; set; }
    }
}

namespace WcfFlashRemoting.AmfObjects
{
    /// <summary>
    /// Represents one body of an Action Message Format (AMF) packet: a call or its reply.
    /// </summary>
    internal class AmfBody
    {
        /// <summary>
        /// Gets or sets the target: the operation a request calls, or the response id and suffix
        /// a reply answers.
        /// </summary>
        /// <value>The target.</value>
        public string Target { get; set; }

        /// <summary>
        /// Gets or sets the response id the client matches the reply by.
        /// </summary>
        /// <value>The response id.</value>
        public string Response { get; set; }

        /// <summary>
        /// Gets or sets the content: the arguments of a request, or the result of a reply.
        /// </summary>
        /// <value>The body value.</value>
        public object Content { get; set; }
    }
}

namespace WcfFlashRemoting.AmfObjects
{
    /// <summary>
    /// Represents the ActionScript undefined value, which is distinct from null.
    /// </summary>
    internal sealed class AmfUndefined
    {
        /// <summary>
        /// The one undefined value.
        /// </summary>
        public static readonly AmfUndefined Instance = new AmfUndefined();

        private AmfUndefined()
        {
        }
    }
}

namespace WcfFlashRemoting.AmfObjects
{
    /// <summary>
    /// Represents an Action Message Format (AMF) class definition.
    /// </summary>
    internal class ClassDefinition
    {
        /// <summary>
        /// Holds an AMF3 traits record; the reader caches instances so later objects can refer back
        /// to them by index.
        /// </summary>
        public ClassDefinition(string typeIdentifier, ClassMember[] members, bool externalizable, bool dynamic)
        {
            ClassName = typeIdentifier;
            // Members keep the order in which the stream listed them, and sealed values are read
            // back in that same order.
            Members = members;
            Externalizable = externalizable;
            Dynamic = dynamic;
        }

        /// <summary>
        /// Gets the name of the class.
        /// </summary>
        /// <value>The name of the class.</value>
        public string ClassName { get; private set; }

        /// <summary>
        /// Gets the members of the class.
        /// </summary>
        /// <value>The members.</value>
        public ClassMember[] Members { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ClassDefinition"/> is externalizable.
        /// </summary>
        /// <value><c>true</c> if externalizable; otherwise, <c>false</c>.</value>
        public bool Externalizable { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ClassDefinition"/> is dynamic.
        /// </summary>
        /// <value><c>true</c> if dynamic; otherwise, <c>false</c>.</value>
        public bool Dynamic { get; private set; }
    }
}

using System.Collections.Generic;

namespace WcfFlashRemoting.AmfObjects
{
    /// <summary>
    /// Represents an Actionscript object with a TypeName.
    /// </summary>
    internal class NamedDictionary
    {
        /// <summary>
        /// Properties always starts as an empty dictionary, never null; TypeName is empty or null
        /// for anonymous objects.
        /// </summary>
        public NamedDictionary()
        {
            Properties = new Dictionary<string, object>();
        }

        /// <summary>
        /// Gets or sets the name of the type.
        /// </summary>
        /// <value>The name of the Actionscript type.</value>
        public string TypeName { get; set; }

        /// <summary>
        /// Gets the properties.
        /// </summary>
        /// <value>The properties.</value>
        public Dictionary<string, object> Properties { get; private set; }
    }
}

using System.Runtime.Serialization;

namespace WcfFlashRemoting.AmfObjects
{
    /// <summary>
    /// Represents a SOAP-like Fault structure that is used to return exceptional return values from Remoting operations.
    /// </summary>
    public struct AmfFault 
    {
        /// <summary>
        /// The lower-case field names are the member names the fault carries in the reply.
        /// </summary>
        [DataMember]
        public string code;
        [DataMember]
        public string level;
        [DataMember]
        public string description;
        [DataMember]
        public object details;
        [DataMember]
        public string type;
    }
}

namespace WcfFlashRemoting.AmfObjects
{
    /// <summary>
    /// AMF 3 content codes.
    /// </summary>
    internal enum Amf3TypeCode : int
    {
        /// <summary>
        /// An undefined object type in the AMF specification was supposed to mean 'No object type'. However, it is
        /// abused by Adobe's AMF serializers to delimit an array of 'name-value' pairs. Thus, it is a special case
        /// in the AMF deserializer to look at the last element of an associative array and see if it is 'undefined'.
        /// If so, the deserializer assumes that it is actually an outer-array of 'name-value' pairs, removes the
        /// 'undefined' element (the last element), and wraps the result in a Hashtable containing all of the
        /// 'name-value' pairs with the outer-array 'undefined' element removed.
        /// </summary>
        Undefined = 0x0,
        /// <summary>
        /// Similar to 'undefined' in any language - this means there is no value for the particular type, like a NULL SQL field.
        /// </summary>
        Null = 0x1,
        /// <summary>
        /// Standard boolean false value.
        /// </summary>
        BooleanFalse = 0x2,
        /// <summary>
        /// Standard boolean true value.
        /// </summary>
        BooleanTrue = 0x3,
        /// <summary>
        /// AMF3 representation of an ActionScript Number with no fractional component. 29 bits maximum. Signed.
        /// </summary>
        Integer = 0x4,
        /// <summary>
        /// ActionScript Number.
        /// </summary>
        Number = 0x5,
        /// <summary>
        /// String. This is sent in the AMF3 format - the deserializer does not have to do anything weird to access it.
        /// </summary>
        String = 0x6,
        /// <summary>
        /// An ISO-8601 (compact profile) string, zero-offset timezone. When delivered in AMF, a U32 reference is sent
        /// which, if the low bit is unset, is a U32 index to a previously-defined DateTime object. If the low bit is not
        /// unset then what follows is date as a 64-bit IEEE-754 float in millis and a U16 timezone(both bigendian) but
        /// no 'real' support exists for timezones in this library.
        /// </summary>
        DateTime = 0x8,
        /// <summary>
        /// Array. Enough details to make you sick... Words can't express how bad this array serialization system is. Not
        /// bad compared to AMF0 or AMF1, but certainly as bad compared to Hessian or JSON.
        /// </summary>
        Array = 0x9,
        /// <summary>
        /// Object (weak-typing only). Since AMF3 supports an externalizable interface on objects, an Object type requires
        /// peeking ahead at the class definition to see if we're trying to deserialize an externalizable class.
        /// </summary>
        Object = 0xa,
        /// <summary>
        /// XML text. The rather 'nice' property of this object type is that if ActionScript 3's E4X parser doesn't
        /// cut it, the handler for it can easily be overridden and something else can be snapped in, like dom4j or
        /// System.Xml.XmlDocument.
        /// </summary>
        Xml = 0xb,
        /// <summary>
        /// Extension of XML type. Similar to Type.Xml but without support for name spaces.
        /// </summary>
        Xml2 = 0x7,
        /// <summary>
        /// ByteArray type (similar to JSON byte-strings but delivered in the AMF3 way). The actual '/0' delimited string
        /// is byte-counted. Same as above, the extraction code is easy to override for file saving if the data represents
        /// a file.
        /// </summary>
        ByteArray = 0xc,
    }
}

namespace WcfFlashRemoting.AmfObjects
{
    /// <summary>
    /// AMF 0 content codes.
    /// </summary>
    internal enum Amf0TypeCode : byte
    {
        /// <summary>
        /// Number where the data type is identified by this code is an IEEE-754 double-precision floating point number.
        /// </summary>
        Number = 0x0,
        /// <summary>
        /// Boolean where the data type is identified by this code is a single byte. A value of 0x00 indicates false and
        /// any non-zero value indicates true.
        /// </summary>
        Boolean = 0x1,
        /// <summary>
        /// Byte-string where the data type is identified by this code is a 16-bit unsigned integer representing the length
        /// of the following byte-string using network byte order, followed by that many bytes of character data, using UTF-8
        /// encoding.
        /// </summary>
        String = 0x2,
        /// <summary>
        /// Object where the data type is identified by this code indicates that the AMF parser should expect to read a
        /// dynamic ActionScript object.
        /// </summary>
        ASObject = 0x3,
        /// <summary>
        /// Null Object where the data type is identified by this code is to be interpreted as a null or empty object.
        /// </summary>
        Null = 0x5,
        /// <summary>
        /// Undefined where the data type is identified by this code is to be interpreted as an undefined value.
        /// </summary>
        Undefined = 0x6,
        /// <summary>
        /// Reference where the data type is identified by this code indicates that the AMF parser should interpret the
        /// following two bytes as a 16-bit unsigned integer index into a table of references that have been built during
        /// deserialization.
        /// </summary>
        Reference = 0x7,
        /// <summary>
        /// Associative array where the data type is identified by this code is a 32-bit count, using network byte
        /// order, followed by name-value pairs that end as an object's do.
        /// </summary>
        AssociativeArray = 0x8,
        /// <summary>
        /// End of object where the data type is identified by this code follows the empty name that ends an object's
        /// name-value pairs.
        /// </summary>
        EndOfObject = 0x9,
        /// <summary>
        /// Array where the data type is identified by this code indicates that the AMF parser should interpret the
        /// following four bytes as an array length, using network byte order. Each of the elements follows in succession,
        /// starting from the first array position.
        /// </summary>
        Array = 0xa,
        /// <summary>
        /// DateTime where the data type is identified by this code indicates that the AMF parser should interpret the
        /// following 8 bytes as an IEEE-754 double precision floating-point number. Reading these 8 bytes will give a
        /// value X. However, the value X is expressed as the number of milliseconds since Jan 1, 1970 UTC. Therefore,
        /// the actual date/time being referenced is calculated by creating a new Date as follows:
        ///     var original:Date = new Date( 0 );       // Jan 1, 1970 UTC
        ///     var dt:Date = new Date( original.time + X );
        /// </summary>
        DateTime = 0xb,
        /// <summary>
        /// Long-string where the data type is identified by this code indicates that the following 32 bits, using network
        /// byte order, represent an unsigned 32-bit integer indicating the length of the following byte-string, followed
        /// by the actual bytes that comprise the string. This allows for strings greater than 65535 bytes (14000+).
        /// </summary>
        LongString = 0xc,
        /// <summary>
        /// This type code was used in previous versions of the specification, but was not removed and has no purpose in
        /// the current specification. In older versions of message format it was used to signify an ActionScript 3 node type.
        /// </summary>
        Xml = 0xf,
        /// <summary>
        /// Custom Class where the data type is identified by this code indicates that the AMF parser should expect the
        /// following series of bytes to contain data following the following format:
        /// 
        /// class-encoding-details followed by object-data
        /// </summary>
        CustomClass = 0x10,
        /// <summary>
        /// Custom Class where the data type is identified by this code indicates that the AMF parser should expect the
        /// following series of bytes to contain an AMF3 encoded data.
        /// </summary>
        Amf3Tag = 0x11,
    }
}

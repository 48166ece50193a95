using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using WcfFlashRemoting.AmfObjects;

namespace WcfFlashRemoting.IO.Readers
{
    /// <summary>
    /// Provides functionality for reading Action Message Format (AMF) version 0 values.
    /// </summary>
    internal class Amf0Reader
    {
        /// <summary>
        /// Reads the packet; multi-byte values must come in network byte order.
        /// </summary>
        protected BinaryReader reader;

        /// <summary>
        /// Objects and arrays in the order the current value sent them, which references index
        /// from zero.
        /// </summary>
        private List<object> _references = new List<object>(15);

        public Amf0Reader(BinaryReader reader)
        {
            this.reader = reader;
        }

        /// <summary>
        /// Reads one top-level value, such as a header or body value, with empty reference tables.
        /// </summary>
        /// <returns>AMF object.</returns>
        public object ReadAmfValue()
        {
            Reset();
            return ReadNextContent();
        }

        /// <summary>
        /// Reads a UTF-8 string that follows its 16-bit length, as names and targets are sent.
        /// </summary>
        /// <returns>The string.</returns>
        public string ReadUTF()
        {
            return ReadUTF(reader.ReadUInt16());
        }

        /// <summary>
        /// Clears the reference tables before a new top-level value.
        /// </summary>
        protected virtual void Reset()
        {
            _references.Clear();
        }

        /// <summary>
        /// Reads one byte, such as a type code.
        /// </summary>
        protected byte ReadAmfByte()
        {
            return reader.ReadByte();
        }

        /// <summary>
        /// Reads a UTF-8 string of the given length in bytes.
        /// </summary>
        protected string ReadUTF(int length)
        {
            return Encoding.UTF8.GetString(reader.ReadBytes(length));
        }

        /// <summary>
        /// Reads the AMF content.
        /// </summary>
        /// <param name="typeCode">The type code.</param>
        /// <returns>AMF object.</returns>
        protected virtual object ReadAmfContent(Amf0TypeCode typeCode)
        {
            switch (typeCode)
            {
                case Amf0TypeCode.Number:
                    return reader.ReadDouble();
                case Amf0TypeCode.Boolean:
                    return ReadAmfByte() != 0;
                case Amf0TypeCode.String:
                    return ReadUTF();
                case Amf0TypeCode.LongString:
                    return ReadUTF(reader.ReadInt32());
                case Amf0TypeCode.ASObject:
                    return ReadObject(null);
                case Amf0TypeCode.CustomClass:
                    return ReadObject(ReadUTF());
                case Amf0TypeCode.Null:
                    return null;
                case Amf0TypeCode.Undefined:
                    return AmfUndefined.Instance;
                case Amf0TypeCode.Reference:
                    return _references[reader.ReadUInt16()];
                case Amf0TypeCode.AssociativeArray:
                    // The count is only a hint: the pairs end as an object's do.
                    reader.ReadInt32();
                    Dictionary<string, object> hashtable = new Dictionary<string, object>();
                    _references.Add(hashtable);
                    ReadProperties(hashtable);
                    return hashtable;
                case Amf0TypeCode.Array:
                    object[] array = new object[reader.ReadInt32()];
                    // Registered before its items, so items can refer back to it.
                    _references.Add(array);
                    for (int i = 0; i < array.Length; i++)
                        array[i] = ReadNextContent();
                    return array;
                case Amf0TypeCode.DateTime:
                    return ReadDateTime();
                case Amf0TypeCode.Xml:
                    XmlDocument xmlDocument = new XmlDocument();
                    // A null resolver stops the document from loading external entities or DTDs.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.LoadXml(ReadUTF(reader.ReadInt32()));
                    return xmlDocument;
                default:
                    throw new InvalidOperationException();
            }
        }

        private object ReadNextContent()
        {
            return ReadAmfContent((Amf0TypeCode)ReadAmfByte());
        }

        private NamedDictionary ReadObject(string typeName)
        {
            NamedDictionary dictionary = new NamedDictionary();
            dictionary.TypeName = typeName;
            _references.Add(dictionary);
            ReadProperties(dictionary.Properties);
            return dictionary;
        }

        /// <summary>
        /// Reads name/value pairs up to an empty name, which the EndOfObject code follows.
        /// </summary>
        private void ReadProperties(Dictionary<string, object> properties)
        {
            for (string name = ReadUTF(); name.Length > 0; name = ReadUTF())
                properties[name] = ReadNextContent();
            ReadAmfByte();
        }

        private DateTime ReadDateTime()
        {
            // Milliseconds since 1970-01-01 UTC; the time zone that follows is not used, and the
            // value is converted to local time as AMF3 dates are.
            double milliseconds = reader.ReadDouble();
            reader.ReadUInt16();
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(milliseconds);
            return dateTime.ToLocalTime();
        }
    }
}

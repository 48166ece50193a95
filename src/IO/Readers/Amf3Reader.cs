/*
 * Decodes AMF3 values for a reader that otherwise handles AMF0, switching to AMF3 when an AMF0
 * value carries the AMF3 tag. ReadAmf3Content reads one type byte and dispatches on it. Dates,
 * arrays, objects, XML and byte arrays first read a variable-length integer header whose low bit
 * separates an inline value from an index to a value already read. Three tables are shared across
 * the whole nested read: objects, strings and class definitions. They are filled in the order
 * values appear in the stream so that indexes match the writer's, and Reset clears them along with
 * the base reader's state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using WcfFlashRemoting.AmfObjects;

namespace WcfFlashRemoting.IO.Readers
{
    /// <summary>
    /// Provides functionality for reading Action Message Format (AMF) files.
    /// </summary>
    internal class Amf3Reader : Amf0Reader
    {
        /// <summary>
        /// Receives the header with its flag bit already shifted off; each loader reads it as a
        /// length, count or class header.
        /// </summary>
        private delegate object ObjectLoader(int handle);

        private List<object> _objectReferences = new List<object>(15);
        private List<string> _stringReferences = new List<string>(15);
        private List<ClassDefinition> _classDefinitions = new List<ClassDefinition>(2);

        public Amf3Reader(BinaryReader reader)
            : base(reader)
        {

        }

        /// <summary>
        /// Clears the reference tables before a new top-level value.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();
            _objectReferences.Clear();
            _stringReferences.Clear();
            _classDefinitions.Clear();
        }

        /// <summary>
        /// Reads the AMF content.
        /// </summary>
        /// <param name="typeCode">The type code.</param>
        /// <returns>AMF object.</returns>
        protected override object ReadAmfContent(Amf0TypeCode typeCode)
        {
            if (typeCode == Amf0TypeCode.Amf3Tag)
                return ReadAmf3Content();

            return base.ReadAmfContent(typeCode);
        }

        private object ReadAmf3Content()
        {
            Amf3TypeCode typeCode = (Amf3TypeCode)ReadAmfByte();
            switch (typeCode)
            {
                case Amf3TypeCode.Undefined:
                    return AmfUndefined.Instance;
                case Amf3TypeCode.Null:
                    return null;
                case Amf3TypeCode.BooleanFalse:
                    return false;
                case Amf3TypeCode.BooleanTrue:
                    return true;
                case Amf3TypeCode.Integer:
                    // Integers arrive as a sign-extended 29-bit value from ReadAmf3Int.
                    return ReadAmf3Int();
                case Amf3TypeCode.Number:
                    return reader.ReadDouble();
                case Amf3TypeCode.String:
                    return ReadAmf3String();
                case Amf3TypeCode.DateTime:
                    return ReadAmf3ObjectOrReference(ReadAmf3DateTime);
                case Amf3TypeCode.Array:
                    return ReadAmf3ObjectOrReference(ReadAmf3Array);
                case Amf3TypeCode.Object:
                    return ReadAmf3ObjectOrReference(ReadAmf3Object);
                // Both XML codes are decoded the same way into an XmlDocument.
                case Amf3TypeCode.Xml2: case Amf3TypeCode.Xml:
                    return ReadAmf3ObjectOrReference(ReadAmf3XmlDocument);
                case Amf3TypeCode.ByteArray:
                    return ReadAmf3ObjectOrReference(ReadAmf3ByteArray);
                default:
                    // Any byte without a case here stops decoding.
                    throw new InvalidOperationException();
            }
        }

        private object ReadAmf3ObjectOrReference(ObjectLoader loader)
        {
            // Low bit 0 means the rest is an index into the object table, and low bit 1 means an
            // inline value follows. Example: header 0x05 passes 2 to the loader, while 0x04
            // returns object table entry 2.
            int handle = ReadAmf3Int();
            bool isReference = (handle & 1) == 0;
            handle >>= 1;
            if (!isReference)
            {
                return loader(handle);
            }
            else
            {
                return ReadAmf3Reference(handle);
            }
        }

        private void AddAmf3ObjectReference(object instance)
        {
            _objectReferences.Add(instance);
        }

        private object ReadAmf3Reference(int handle)
        {
            // Handles can be negative because ReadAmf3Int sign-extends bit 28, so both bounds are
            // checked.
            if (handle < 0 || handle >= _objectReferences.Count)
                throw new InvalidDataException();
            return _objectReferences[handle];
        }

        private void EnsureAvailable(int count)
        {
            // Rejects negative counts and, on seekable streams, counts larger than the bytes left,
            // so a header cannot force a huge allocation. Each element, member name or byte takes
            // at least one byte, so this bound holds; on streams that cannot seek, only the sign
            // is checked.
            if (count < 0)
                throw new InvalidDataException();
            Stream stream = reader.BaseStream;
            if (stream.CanSeek && count > stream.Length - stream.Position)
                throw new InvalidDataException();
        }

        private object ReadAmf3Array(int arraySize)
        {
            // The named part comes first as name/value pairs ended by an empty name; an empty
            // first name means a plain dense array.
            string name = ReadAmf3String();
            if (string.IsNullOrEmpty(name))
            {
                EnsureAvailable(arraySize);
                object[] array = new object[arraySize];
                // Registered before the elements are read so that a nested element can refer back
                // to this array by index.
                AddAmf3ObjectReference(array);
                for (int i = 0; i < arraySize; i++)
                {
                    array[i] = ReadAmf3Content();
                }
                return array;
            }

            Dictionary<string, object> hashtable = new Dictionary<string, object>();
            AddAmf3ObjectReference(hashtable);
            for (; !string.IsNullOrEmpty(name); name = ReadAmf3String())
            {
                // Dictionary.Add throws on a repeated name, including a name that collides with a
                // later index key such as "0".
                hashtable.Add(name, ReadAmf3Content());
            }
            // Dense elements follow the named ones and are keyed by their index as text, so a size
            // of 2 adds keys "0" and "1".
            for (int i = 0; i < arraySize; i++)
            {
                hashtable.Add(i.ToString(), ReadAmf3Content());
            }
            return hashtable;
        }

        /// <summary>
        /// The header is not used; the value is a double of milliseconds since the Unix epoch.
        /// </summary>
        private object ReadAmf3DateTime(int unused)
        {
            double milliseconds = reader.ReadDouble();
            DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0);
            DateTime dateTime = unixEpoch.AddMilliseconds(milliseconds);
            dateTime = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            // AMF3 object is based on UTC values. To compare the converted object to local time values, convert this UTC
            // datetime object to local time.
            dateTime = dateTime.ToLocalTime();
            // Added after reading, since a date holds no nested values that could refer to it.
            AddAmf3ObjectReference(dateTime);
            return dateTime;
        }

        private object ReadAmf3Object(int classHandle)
        {
            // classHandle still carries the class bits from the object header.
            ClassDefinition classDefinition = ReadAmfClassDefinition(classHandle);

            return ReadAmf3Object(classDefinition);
        }

        private ClassDefinition ReadAmfClassDefinition(int classHandle)
        {
            ClassDefinition result = null;
            // The next bit selects an inline definition (1) or an index into the class definition
            // table (0).
            bool isReference = (classHandle & 1) == 0;
            classHandle >>= 1;
            if (!isReference)
            {
                string typeIdentifier = ReadAmf3String();
                // After that come one bit for externalizable, one for dynamic, and the sealed
                // member count in the remaining bits. Example: 0b1101 (after the first shift)
                // means inline, not externalizable, dynamic, 1 member.
                bool externalizable = (classHandle & 1) != 0;
                classHandle >>= 1;
                bool dynamic = (classHandle & 1) != 0;
                classHandle >>= 1;
                // What remains is the sealed member count; a negative value from sign extension is
                // rejected here.
                EnsureAvailable(classHandle);
                ClassMember[] members = new ClassMember[classHandle];
                for (int i = 0; i < classHandle; i++)
                {
                    // The order of these names fixes the order of the sealed values in every
                    // object that uses this definition.
                    string name = ReadAmf3String();
                    ClassMember member = new ClassMember(name,
                        BindingFlags.Default, MemberTypes.Custom);
                    members[i] = member;
                }
                result = new ClassDefinition(typeIdentifier, members, externalizable, dynamic);
                // Stored after all names are read, so later objects can refer to it by its
                // position.
                _classDefinitions.Add(result);
            }
            else
            {
                if (classHandle < 0 || classHandle >= _classDefinitions.Count)
                    throw new InvalidDataException();
                result = _classDefinitions[classHandle];
            }
            return result;
        }

        private object ReadAmf3Object(ClassDefinition classDefinition)
        {
            NamedDictionary dictionary = new NamedDictionary();
            dictionary.TypeName = classDefinition.ClassName;
            // Registered before its property values are read so that nested values can refer back
            // to it.
            AddAmf3ObjectReference(dictionary);

            if (classDefinition.Externalizable)
            {
                throw new NotSupportedException();
            }

            for (int i = 0; i < classDefinition.Members.Length; i++)
            {
                // Sealed values carry no names; each one takes the name at the same position in
                // the definition.
                dictionary.Properties[classDefinition.Members[i].Name] = ReadAmf3Content();
            }

            if (classDefinition.Dynamic)
            {
                // Dynamic properties follow as name/value pairs until an empty name; because the
                // indexer assigns, a repeated name keeps the last value.
                for (string name = ReadAmf3String(); !string.IsNullOrEmpty(name); name = ReadAmf3String())
                {
                    dictionary.Properties[name] = ReadAmf3Content();
                }
            }

            return dictionary;
        }

        private object ReadAmf3ByteArray(int length)
        {
            // The header value is the byte count.
            EnsureAvailable(length);

            byte[] result = reader.ReadBytes(length);
            AddAmf3ObjectReference(result);

            return result;
        }

        private object ReadAmf3XmlDocument(int xmlLength)
        {
            EnsureAvailable(xmlLength);
            string xmlString = ReadUTF(xmlLength);
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, external resources named in the document are not fetched while it
            // loads.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(xmlString);
            // Registered only after parsing succeeds.
            AddAmf3ObjectReference(xmlDocument);
            return xmlDocument;
        }

        private string ReadAmf3String()
        {
            // Example: header 0x07 is an inline string of 3 bytes, while 0x02 returns string table
            // entry 1.
            int handle = ReadAmf3Int();
            bool isReference = (handle & 1) == 0;
            handle >>= 1;
            if (!isReference)
            {
                int byteCount = handle;
                // The empty string is never added to the string table, so its indexes count only
                // non-empty strings.
                if (byteCount == 0) // 'Empty' string
                    return string.Empty;
                EnsureAvailable(byteCount);
                string value = ReadUTF(byteCount);
                AddStringReference(value);
                return value;
            }
            else
            {
                return ReadStringReference(handle);
            }
        }

        private void AddStringReference(string str)
        {
            _stringReferences.Add(str);
        }

        private string ReadStringReference(int handle)
        {
            if (handle < 0 || handle >= _stringReferences.Count)
                throw new InvalidDataException();
            return _stringReferences[handle];
        }

        private int ReadAmf3Int()
        {
            // Decodes a U29: the first three bytes each give 7 bits, with the high bit meaning
            // another byte follows, and a fourth byte gives all 8 bits. Example: 0x81 0x00 gives 1
            // << 7 = 128.
            int decoded = reader.ReadByte();

            // A one-byte value cannot reach bit 28, so it skips the sign extension.
            if (decoded < 128) return decoded;
            decoded = (decoded & 0x7f) << 7;

            int nextByte = reader.ReadByte();
            if (nextByte < 128)
            {
                decoded = decoded | nextByte;
            }
            else
            {
                decoded = (decoded | nextByte & 0x7f) << 7;

                nextByte = reader.ReadByte();
                if (nextByte < 128)
                {
                    decoded = decoded | nextByte;
                }
                else
                {
                    // The fourth byte contributes a full 8 bits, so the earlier bits shift by 8
                    // instead of 7.
                    decoded = (decoded | nextByte & 0x7f) << 8;
                    nextByte = reader.ReadByte();
                    decoded = decoded | nextByte;
                }
            }

            // Sign-extends from bit 28: 0x1FFFFFFF becomes -1, and values below 0x10000000 are
            // returned unchanged.
            int mask = 1 << 28;
            return -(decoded & mask) | decoded;
        }
    }
}

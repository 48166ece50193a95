using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using WcfFlashRemoting.AmfObjects;

namespace WcfFlashRemoting.IO.Writers
{
    /// <summary>
    /// Provides functionality for writing Action Message Format (AMF) version 0 values.
    /// </summary>
    internal class Amf0Writer
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Writes the packet; multi-byte values must go out in network byte order.
        /// </summary>
        private BinaryWriter writer;

        public Amf0Writer(BinaryWriter writer)
        {
            this.writer = writer;
        }

        /// <summary>
        /// Gets the [DataMember] fields and properties of a type by the names AMF carries them
        /// under: DataMember.Name where set, else the member's name.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The members by name.</returns>
        public static Dictionary<string, MemberInfo> GetDataMembers(Type type)
        {
            return type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(member => member is FieldInfo || member is PropertyInfo)
                .Select(member => new { member, dataMember = (DataMemberAttribute)Attribute.GetCustomAttribute(member, typeof(DataMemberAttribute)) })
                .Where(m => m.dataMember != null)
                .ToDictionary(m => m.dataMember.Name ?? m.member.Name, m => m.member);
        }

        /// <summary>
        /// Writes a UTF-8 string after its 16-bit length, as names and targets are sent.
        /// </summary>
        /// <param name="value">The string.</param>
        public void WriteUTF(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            writer.Write((ushort)bytes.Length);
            writer.Write(bytes);
        }

        /// <summary>
        /// Writes a value with its type code.
        /// </summary>
        /// <param name="value">The value.</param>
        public void WriteAmfValue(object value)
        {
            TypeCode typeCode = Type.GetTypeCode(value?.GetType());
            if (value == null)
                WriteTypeCode(Amf0TypeCode.Null);
            else if (value is AmfUndefined)
                WriteTypeCode(Amf0TypeCode.Undefined);
            else if (value is bool)
            {
                WriteTypeCode(Amf0TypeCode.Boolean);
                writer.Write((bool)value);
            }
            else if (typeCode >= TypeCode.SByte && typeCode <= TypeCode.Decimal)
            {
                WriteTypeCode(Amf0TypeCode.Number);
                writer.Write(Convert.ToDouble(value));
            }
            else if (value is string)
                WriteString((string)value);
            else if (value is DateTime)
            {
                WriteTypeCode(Amf0TypeCode.DateTime);
                writer.Write((((DateTime)value).ToUniversalTime() - Epoch).TotalMilliseconds);
                writer.Write((ushort)0);
            }
            else if (value is XmlDocument)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(((XmlDocument)value).OuterXml);
                WriteTypeCode(Amf0TypeCode.Xml);
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
            else if (value is NamedDictionary)
            {
                NamedDictionary dictionary = (NamedDictionary)value;
                if (string.IsNullOrEmpty(dictionary.TypeName))
                    WriteTypeCode(Amf0TypeCode.ASObject);
                else
                {
                    WriteTypeCode(Amf0TypeCode.CustomClass);
                    WriteUTF(dictionary.TypeName);
                }
                WriteProperties(dictionary.Properties);
            }
            else if (value is IDictionary)
            {
                IDictionary dictionary = (IDictionary)value;
                WriteTypeCode(Amf0TypeCode.AssociativeArray);
                writer.Write(dictionary.Count);
                WriteProperties(dictionary.Keys.Cast<object>()
                    .Select(key => new KeyValuePair<string, object>(key.ToString(), dictionary[key])));
            }
            else if (value is IEnumerable)
            {
                object[] items = ((IEnumerable)value).Cast<object>().ToArray();
                WriteTypeCode(Amf0TypeCode.Array);
                writer.Write(items.Length);
                foreach (object item in items)
                    WriteAmfValue(item);
            }
            else
            {
                // Any other object, such as a fault or a data contract, goes as an anonymous object
                // of its data members.
                WriteTypeCode(Amf0TypeCode.ASObject);
                WriteProperties(GetDataMembers(value.GetType()).Select(pair => new KeyValuePair<string, object>(pair.Key,
                    pair.Value is FieldInfo ? ((FieldInfo)pair.Value).GetValue(value) : ((PropertyInfo)pair.Value).GetValue(value, null))));
            }
        }

        private void WriteTypeCode(Amf0TypeCode typeCode)
        {
            writer.Write((byte)typeCode);
        }

        /// <summary>
        /// Writes a String, or a LongString when its UTF-8 is longer than a 16-bit length holds.
        /// </summary>
        private void WriteString(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            if (bytes.Length > ushort.MaxValue)
            {
                WriteTypeCode(Amf0TypeCode.LongString);
                writer.Write(bytes.Length);
            }
            else
            {
                WriteTypeCode(Amf0TypeCode.String);
                writer.Write((ushort)bytes.Length);
            }
            writer.Write(bytes);
        }

        /// <summary>
        /// Writes name/value pairs, then the empty name and the EndOfObject code.
        /// </summary>
        private void WriteProperties(IEnumerable<KeyValuePair<string, object>> properties)
        {
            foreach (KeyValuePair<string, object> property in properties)
            {
                WriteUTF(property.Key);
                WriteAmfValue(property.Value);
            }
            WriteUTF(string.Empty);
            WriteTypeCode(Amf0TypeCode.EndOfObject);
        }
    }
}

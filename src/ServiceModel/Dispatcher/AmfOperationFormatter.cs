using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using WcfFlashRemoting.AmfObjects;
using WcfFlashRemoting.IO.Writers;
using WcfFlashRemoting.ServiceModel.Channels;

namespace WcfFlashRemoting.ServiceModel.Dispatcher
{
    /// <summary>
    /// Reads the arguments of one AMF call into an operation's parameters, and its result into a reply.
    /// </summary>
    internal class AmfOperationFormatter : IDispatchMessageFormatter
    {
        private Type[] parameterTypes;

        public AmfOperationFormatter(Type[] parameterTypes)
        {
            this.parameterTypes = parameterTypes;
        }

        /// <summary>
        /// Converts each argument the client sends to its parameter's type; a count or a value that
        /// does not fit throws.
        /// </summary>
        public void DeserializeRequest(Message message, object[] parameters)
        {
            object[] arguments = (object[])((AmfMessage)message).AmfBody.Content;
            if (arguments.Length != parameters.Length)
                throw new ArgumentException();
            for (int i = 0; i < arguments.Length; i++)
                parameters[i] = ConvertValue(arguments[i], parameterTypes[i]);
        }

        /// <summary>
        /// Returns a message whose body holds the result.
        /// </summary>
        public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
        {
            return new AmfMessage(messageVersion, new AmfHeader[] { }, new AmfBody() { Content = result }, 0);
        }

        private static object ConvertValue(object value, Type type)
        {
            if (value == null || value is AmfUndefined)
                return null;
            if (type.IsInstanceOfType(value))
                return value;
            if (type.IsArray)
            {
                object[] items = (object[])value;
                Array array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++)
                    array.SetValue(ConvertValue(items[i], type.GetElementType()), i);
                return array;
            }
            NamedDictionary namedDictionary = value as NamedDictionary;
            IDictionary<string, object> properties = namedDictionary != null ? namedDictionary.Properties : value as IDictionary<string, object>;
            if (properties == null)
                return Convert.ChangeType(value, type);
            // Data members are set by the names the writer gives them; other properties are left out.
            object instance = Activator.CreateInstance(type);
            foreach (KeyValuePair<string, MemberInfo> member in Amf0Writer.GetDataMembers(type).Where(m => properties.ContainsKey(m.Key)))
            {
                FieldInfo field = member.Value as FieldInfo;
                if (field != null)
                    field.SetValue(instance, ConvertValue(properties[member.Key], field.FieldType));
                else
                {
                    PropertyInfo property = (PropertyInfo)member.Value;
                    property.SetValue(instance, ConvertValue(properties[member.Key], property.PropertyType), null);
                }
            }
            return instance;
        }
    }
}

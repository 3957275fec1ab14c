using Microsoft.Internal.Web.Utils;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace System.Web.Helpers {
    /// <summary>
    /// Provides helpers for JavaScript Object Notation (JSON) serialization.
    /// </summary>
    public static class Json
    {
        /// <summary>
        /// One shared serializer, with the dynamic converter registered once.
        /// </summary>
        private static readonly JavaScriptSerializer _serializer = CreateSerializer();

        /// <summary>
        /// Converts a .NET Framework object to its JavaScript Object Notation (JSON) string representation.
        /// </summary>
        /// <param name="value">The object to serialize as JSON.</param>
        /// <returns>The stringified JSON representation of an object.</returns>
        public static string Encode(object value)
        {
            // A DynamicJsonArray is converted to object[] first, so it is serialized as a plain
            // JSON array.
            DynamicJsonArray target = value as DynamicJsonArray;
            if (target != null)
            {
                return _serializer.Serialize((object[])target);
            }

            return _serializer.Serialize(value);
        }

        /// <summary>
        /// Writes a .NET Framework object to its JavaScript Object Notation (JSON) string representation using the specified <see cref="TextWriter"/>.
        /// </summary>
        /// <param name="value">The object to serialize as JSON.</param>
        /// <param name="writer">The <see cref="TextWriter"/> to send the output to.</param>
        public static void Write(object value, TextWriter writer)
        {
            // Unlike Encode, this has no DynamicJsonArray case; the value goes to the serializer
            // as it is.
            writer.Write(_serializer.Serialize(value));
        }

        /// <summary>
        /// Converts a JavaScript Object Notation (JSON) string to an dynamic object with the same properties as the JSON notation.
        /// </summary>
        /// <param name="value">The JavaScript Object Notation (JSON) string to decode.</param>
        /// <returns>A dynamic object based on the deserialized JSON data.</returns>
        public static object Decode(string value)
        {
            // DeserializeObject yields dictionaries and object arrays. Only the top level is
            // wrapped here; nested dictionaries are wrapped by the DynamicJsonObject constructor.
            return WrapObject(_serializer.DeserializeObject(value));
        }

        /// <summary>
        /// Converts a JavaScript Object Notation (JSON) string to an object of a specified type.
        /// </summary>
        /// <param name="value">The JSON object notation string to decode.</param>
        /// <param name="targetType">The type to convert the JSON notation to.</param>
        /// <returns>An object of the specified type, built based on the JSON notation.</returns>
        public static object Decode(string value, Type targetType)
        {
            // The typed result still goes through WrapObject. A dictionary or object[] target
            // therefore comes back as a dynamic wrapper.
            return WrapObject(_serializer.Deserialize(value, targetType));
        }

        /// <summary>
        /// Converts a JavaScript Object Notation (JSON) string to an object of a specified type.
        /// </summary>
        /// <param name="value">The JSON object notation string to decode.</param>
        /// <typeparam name="T">The type to convert the JSON notation to.</typeparam>
        /// <returns>An object of the specified type, built based on the JSON notation.</returns>
        public static T Decode<T>(string value)
        {
            // Unlike the other overloads, the result is returned unwrapped.
            return _serializer.Deserialize<T>(value);
        }

        private static JavaScriptSerializer CreateSerializer()
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            serializer.RegisterConverters(new[] { new DynamicJavaScriptConverter() });
            return serializer;
        }

        /// <summary>
        /// Only IDictionary&lt;string, object&gt; and object[] are wrapped, and the dictionary
        /// check comes first. Null, scalars and other types are returned as they are.
        /// </summary>
        internal static object WrapObject(object value)
        {
            IDictionary<string, object> jsonObject = value as IDictionary<string, object>;
            if (jsonObject != null)
            {
                return new DynamicJsonObject(jsonObject);
            }

            object[] values = value as object[];
            if (values != null)
            {
                return new DynamicJsonArray(values);
            }

            return value;
        }
    }
}

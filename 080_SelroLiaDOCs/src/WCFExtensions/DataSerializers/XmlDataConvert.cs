/*
 * Serializes and deserializes objects as XML strings, using DataContractSerializer instances
 * cached per type and shared by both directions, without a custom contract resolver.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace SelroLia.DOCs.WCFExtensions.DataSerializers {
    /// <summary>
    /// Преобразует объекты из/в XML-данные.
    /// </summary>
    public static class XmlDataConvert {
        private static readonly ConcurrentDictionary<Type, XmlObjectSerializer> _serializers = new ConcurrentDictionary<Type, XmlObjectSerializer>();
        /// <summary>
        /// Output omits the XML declaration and skips character checking, so characters invalid in
        /// XML are not rejected while writing.
        /// </summary>
        private static readonly XmlWriterSettings _writerSettings = new XmlWriterSettings {
            OmitXmlDeclaration = true,
            CloseOutput = false,
            CheckCharacters = false,
            Encoding = Encoding.UTF8
        };
        /// <summary>
        /// Сериализует указанный объект.
        /// </summary>
        public static string SerializeObject(Type type, object value) {
            if (type == null) throw new ArgumentNullException(nameof(type));
            // The serializer is chosen by the type argument, not by the runtime type of value.
            var dataSerializer = _serializers.GetOrAdd(type, t => new DataContractSerializer(t));
            var str = new StringBuilder();
            using (var w = XmlWriter.Create(str, _writerSettings)) {
                dataSerializer.WriteObject(w, value);
            }
            return str.ToString();
        }

        public static TResult DeserializeObject<TResult>(string value) {
            // Delegates with typeof(TResult) and casts the returned object.
            return (TResult)DeserializeObject(value, typeof(TResult));
        }

        /// <summary>
        /// Десериализует объект по указанной строке.
        /// </summary>
        public static object DeserializeObject(string value, Type type) {
            if (type == null) throw new ArgumentNullException(nameof(type));
            var dataSerializer = _serializers.GetOrAdd(type, t => new DataContractSerializer(t));
            // A null value makes StringReader throw ArgumentNullException.
            using (var sr = new StringReader(value))
            using (var xr = XmlReader.Create(sr)) {
                return dataSerializer.ReadObject(xr);
            }
        }
    }
}

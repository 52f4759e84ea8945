using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.WCFExtensions.DataSerializers {
    /// <summary>
    /// Предоставляет объект <see cref="XmlSerializer"/>.
    /// </summary>
    public static class XmlDataSerializer {
        /// <summary>
        /// Предоставляет объект <see cref="XmlSerializer"/>, которая не поддерживает generic.
        /// </summary>
        public static class NonGeneric {
            /// <summary>
            /// Сериализует указанный объект.
            /// </summary>
            public static Stream Serialize(object obj) {
                // The runtime type of obj is used as the serialization type.
                return obj != null ? Serialize(obj, obj.GetType()) : Stream.Null;
            }

            /// <summary>
            /// Сериализует указанный объект.
            /// </summary>
            /// <param name="obj">Объект для сериализации.</param>
            /// <param name="type">Тип для сериализации.</param>
            public static Stream Serialize(object obj, Type type) {
                if (type == null) throw new ArgumentNullException(nameof(type));
                if (obj == null) return Stream.Null;
                var stream = new MemoryStream();
                // IXmlSerializable objects write their own XML with no wrapping root element added
                // here, so Deserialize must read the same shape.
                var xmlSerializable = obj as IXmlSerializable;
                if (xmlSerializable != null) {
                    using (var writer = XmlWriter.Create(stream, XmlHelper.CreateWriterSettings())) {
                        xmlSerializable.WriteXml(writer);
                    }
                } else {
                    var serializer = new XmlSerializer(type);
                    serializer.Serialize(stream, obj);
                }
                // Unlike StandardDataSerializer, the returned stream is already rewound.
                stream.Position = 0;
                return stream;
            }

            /// <summary>
            /// Десериализует указанный поток в заданный тип.
            /// </summary>
            public static object Deserialize(Stream stream, Type type) {
                if (stream == null) throw new ArgumentNullException(nameof(stream));
                // Requires a seekable stream, since reading always starts from position zero.
                stream.Position = 0;
                using (var reader = XmlReader.Create(stream, XmlHelper.CreateReaderSettings())) {
                    // The object is created without running any constructor, so fields get only
                    // what ReadXml assigns.
                    if (type.GetInterfaces().Contains(typeof(IXmlSerializable))) {
                        var value = FormatterServices.GetUninitializedObject(type);
                        ((IXmlSerializable)value).ReadXml(reader);
                        return value;
                    }
                    // A new XmlSerializer per call; no caching happens here.
                    var serializer = new XmlSerializer(type);
                    return serializer.Deserialize(reader);
                }
            }

            /// <summary>
            /// Создает глубокую копию заданного объекта.
            /// </summary>
            /// <param name="obj">Объект, с которого нужно создать глубокую копию.</param>
            /// <returns>Новый объект, который является копией объекта obj.</returns>
            public static object DeepClone(object obj) {
                // A null object gives null, not the type's default.
                return obj != null ? Deserialize(Serialize(obj), obj.GetType()) : null;
            }
        }

        /// <summary>
        /// Сериализует указанный объект.
        /// </summary>
        public static Stream Serialize<T>(T obj) {
            return NonGeneric.Serialize(obj);
        }
        /// <summary>
        /// Десериализует указанный поток в заданный тип.
        /// </summary>
        public static T Deserialize<T>(Stream stream) {
            return (T)NonGeneric.Deserialize(stream, typeof(T));
        }
        /// <summary>
        /// Создает глубокую копию заданного объекта.
        /// </summary>
        /// <typeparam name="T">Тип объекта для копирования.</typeparam>
        /// <param name="obj">Объект, с которого нужно создать глубокую копию.</param>
        /// <returns>Новый объект, который является копией объекта obj.</returns>
        public static T DeepClone<T>(T obj) {
            // Null returns default(T); otherwise the runtime type is used for both steps.
            return obj != null ? (T)NonGeneric.DeepClone(obj) : default(T);
        }
    }
}

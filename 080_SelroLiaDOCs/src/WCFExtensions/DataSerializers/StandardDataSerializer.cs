using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.WCFExtensions.Behaviors;

namespace SelroLia.DOCs.WCFExtensions.DataSerializers {
    /// <summary>
    /// Provides an object <see cref="DataContractSerializer"/>.
    /// </summary>
    public static class StandardDataSerializer {
        private static readonly BindingFlags _staticMethodBindingFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Provides an object <see cref="DataContractSerializer"/>, которая не поддерживает generic.
        /// </summary>
        public static class NonGeneric {
            /// <summary>
            /// Serializes the specified object to <see cref="Stream"/>.
            /// </summary>
            public static Stream Serialize(object obj) {
                // Null gives the shared empty Stream.Null rather than a MemoryStream; callers
                // cannot write to or rewind it meaningfully.
                if (obj == null) return Stream.Null;
                var serializer = CreateSerializer(obj.GetType());
                var stream = new MemoryStream();
                serializer.WriteObject(stream, obj);
                // The stream is returned positioned at its end; Deserialize rewinds before
                // reading.
                return stream;
            }
            /// <summary>
            /// Deserializes the specified stream to type.
            /// </summary>
            public static object Deserialize(Type type, Stream stream) {
                if (type == null) throw new ArgumentNullException(nameof(type));
                if (stream == null) throw new ArgumentNullException(nameof(stream));
                var serializer = CreateSerializer(type);
                // Requires a seekable stream, since reading always starts from position zero.
                stream.Position = 0;
                return serializer.ReadObject(stream);
            }

            public static string SerializeToString(object obj) {
                // Null gives null, whereas the stream overload gives Stream.Null.
                if (obj == null) return null;
                var serializer = CreateSerializer(obj.GetType());
                var output = new StringBuilder();
                using (var writer = XmlWriter.Create(output, XmlHelper.CreateWriterSettings()))
                    serializer.WriteObject(writer, obj);
                return output.ToString();
            }
            public static object DeserializeFromString(Type type, string value) {
                if (type == null) throw new ArgumentNullException(nameof(type));
                // Null or empty text gives the type's default value, such as 0 for int or null for
                // a class.
                if (string.IsNullOrEmpty(value)) return ObjectHelper.GetDefaultValue(type);
                var serializer = CreateSerializer(type);
                using (var reader = new StringReader(value))
                using (var xmlReader = XmlReader.Create(reader, XmlHelper.CreateReaderSettings()))
                    return serializer.ReadObject(xmlReader);
            }
            /// <summary>
            /// Создает глубокую копию объекта.
            /// </summary>
            /// <param name="obj">Объект, с которого нужно создать глубокую копию.</param>
            /// <returns>Новый объект, который является копией объекта <paramref name="obj"/>.</returns>
            public static object DeepClone(object obj) {
                // The runtime type is used, so a derived instance is cloned as its own type, not
                // as the declared one.
                return obj == null ? null : DeepClone(obj.GetType(), obj);
            }
            /// <summary>
            /// Создает глубокую копию объекта.
            /// </summary>
            /// <param name="type">Тип для копирования.</param>
            /// <param name="obj">Объект, с которого нужно создать глубокую копию.</param>
            /// <returns>Новый объект, который является копией объекта <paramref name="obj"/>.</returns>
            public static object DeepClone(Type type, object obj) {
                if (type == null) throw new ArgumentNullException(nameof(type));
                // A null object gives the default of the given type rather than null, which
                // matters for value types.
                if (obj == null) return ObjectHelper.GetDefaultValue(type);
                var serializer = CreateSerializer(type);
                using (var stream = new MemoryStream()) {
                    serializer.WriteObject(stream, obj);
                    stream.Position = 0;
                    return serializer.ReadObject(stream);
                }
            }
        }

        /// <summary>
        /// Serializes the specified object to <see cref="Stream"/>.
        /// </summary>
        public static Stream Serialize<T>(T obj) {
            return NonGeneric.Serialize(obj);
        }

        /// <summary>
        /// Deserializes the specified stream to type.
        /// </summary>
        public static T Deserialize<T>(Stream stream) {
            return (T)NonGeneric.Deserialize(typeof(T), stream);
        }

        /// <summary>
        /// Создает глубокую копию объекта.
        /// </summary>
        /// <typeparam name="T">Тип объекта для копирования.</typeparam>
        /// <param name="obj">Объект, с которого нужно создать глубокую копию.</param>
        /// <returns>Новый объект, который является копией объекта <paramref name="obj"/>.</returns>
        public static T DeepClone<T>(T obj) {
            // Null passes through as null and casts back to T.
            return (T)NonGeneric.DeepClone(obj);
        }
        /// <summary>
        /// Возвращает коллекцию типов, из которых генерируется контракт данных.
        /// </summary>
        /// <param name="type">Тип, по которому формируется контракт.</param>
        /// <returns>Коллекцию типов, из которых генерируется контракт данных.</returns>
        public static HashSet<Type> GetKnownTypes(Type type) {
            if (type == null) throw new ArgumentNullException(nameof(type));
            var types = new HashSet<Type>();
            // Each KnownType attribute names either one type directly or a static method that
            // returns the types.
            foreach (var knownType in type.GetAttributes<KnownTypeAttribute>()) {
                if (knownType.Type != null) {
                    types.Add(knownType.Type);
                } else if (knownType.MethodName != null) {
                    // The method may be public or not; if missing or not returning
                    // IEnumerable<Type>, the attribute adds nothing.
                    var method = type.GetMethod(knownType.MethodName, _staticMethodBindingFlags);
                    var typeResult = method?.Invoke(null, null) as IEnumerable<Type>;
                    if (typeResult != null) {
                        foreach (var fromMethod in typeResult) {
                            types.Add(fromMethod);
                        }
                    }
                }
            }
            return types;
        }
        /// <summary>
        /// Same lookup as GetKnownTypes but stops at the first match instead of collecting all.
        /// </summary>
        public static bool HasKnownType(Type type, Type knownType) {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (knownType == null) throw new ArgumentNullException(nameof(knownType));
            foreach (var knownTypeAttributes in type.GetAttributes<KnownTypeAttribute>()) {
                if (knownTypeAttributes.Type != null) {
                    if (knownTypeAttributes.Type != knownType)
                        continue;
                    return true;
                }
                if (knownTypeAttributes.MethodName != null) {
                    var method = type.GetMethod(knownTypeAttributes.MethodName, _staticMethodBindingFlags);
                    var typeResult = method?.Invoke(null, null) as IEnumerable<Type>;
                    if (typeResult != null && typeResult.Any(t => t == knownType))
                        return true;
                }
            }

            return false;
        }

        private static DataContractSerializer CreateSerializer(Type type) {
            // No fixed known types, an item limit of int.MaxValue, extension data kept, object
            // references not preserved, no surrogate, and the shared resolver mapping
            // InternalDataContract types to their base contract.
            return new DataContractSerializer(type, null, int.MaxValue, false, false, null, StandardDataContractResolver.Instance);
        }
    }
}

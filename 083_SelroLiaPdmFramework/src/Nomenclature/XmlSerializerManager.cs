/*
 * Keeps a process-wide list of types and their XmlSerializer, guarded by one lock, so each type's
 * serializer is built once and reused by Serialize and Deserialize. Types registered without a
 * serializer stay pending until a GetSerializer call finds its entry pending; that call builds
 * serializers for all pending types in one XmlSerializer.FromTypes batch. A caller may also supply
 * a serializer, which replaces the entry for that type. CreateWriter and CreateReader give the
 * settings for the XML streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
namespace SelroLia.PdmFramework.Nomenclature
{
    internal static class XmlSerializerManager
    {
        /// <summary>
        /// Entries match by Type alone, and every add is preceded by a Contains or IndexOf check,
        /// so the list holds one entry per type.
        /// </summary>
        private static readonly List<TypeSerializer> _types = new List<TypeSerializer>();
        private static readonly Object SyncRoot = new Object();
        /// <summary>
        /// Adds the type as pending, with no serializer; returns false and changes nothing when the
        /// type already has an entry.
        /// </summary>
        public static Boolean RegisterType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("settingsType");
            }
            lock(SyncRoot)
            {
                TypeSerializer serializer = new TypeSerializer(type);
                if (_types.Contains(serializer))
                {
                    return false;
                }
                _types.Add(serializer);
                return true;
            }
        }
        /// <summary>
        /// Like RegisterType for each type, except that null items are skipped and duplicates are
        /// ignored without any result.
        /// </summary>
        public static void RegisterTypes(IEnumerable<Type> types)
        {
            if (types == null)
            {
                throw new ArgumentNullException("settingsTypes");
            }
            lock(SyncRoot)
            {
                foreach (Type type in types)
                {
                    if (type == null)
                    {
                        continue;
                    }
                    TypeSerializer serializer = new TypeSerializer(type);
                    if (!_types.Contains(serializer))
                    {
                        _types.Add(serializer);
                    }
                }
            }
        }
        /// <summary>
        /// Binds the given serializer to every listed type; an existing entry is replaced, so any
        /// serializer built earlier for that type is dropped.
        /// </summary>
        public static void RegisterTypes(XmlSerializer serializer, params Type[] types)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }
            if (types == null)
            {
                throw new ArgumentNullException("types");
            }
            if (types.Length == 0)
            {
                return;
            }
            lock(SyncRoot)
            {
                foreach (Type type in types)
                {
                    if (type == null)
                    {
                        continue;
                    }
                    TypeSerializer typeSerizer = new TypeSerializer(type, serializer);
                    Int32 foundIndex = _types.IndexOf(typeSerizer);
                    if (foundIndex < 0)
                    {
                        _types.Add(typeSerizer);
                    } else
                    {
                        _types[foundIndex] = typeSerizer;
                    }
                }
            }
        }
        /// <summary>
        /// Registers an unknown type on the fly. Because CreateSerializers fills every pending
        /// entry, registering many types before the first lookup builds them all in a single batch.
        /// </summary>
        public static XmlSerializer GetSerializer(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("settingsType");
            }
            lock(SyncRoot)
            {
                TypeSerializer typeSerizer = new TypeSerializer(type);
                Int32 foundIndex = _types.IndexOf(typeSerizer);
                if (foundIndex < 0)
                {
                    _types.Add(typeSerizer);
                } else
                {
                    typeSerizer = _types[foundIndex];
                }
                if (typeSerizer.Serializer == null)
                {
                    CreateSerializers();
                }
                return typeSerizer.Serializer;
            }
        }
        internal static XmlWriter CreateWriter(Stream output)
        {
            // No XML declaration is written; the caller closes the returned writer.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            return XmlWriter.Create(output, settings);
        }
        internal static XmlReader CreateReader(Stream reader)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // Whitespace, comments and processing instructions are not returned as nodes, so
            // NodeType and Name checks between elements see the next element or end tag.
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            settings.IgnoreWhitespace = true;
            return XmlReader.Create(reader, settings);
        }
        public static void Serialize(XmlWriter writer, Object obj, Type type)
        {
            // A null writer, object or type writes nothing and raises no error.
            if ((writer == null) || (obj == null) || (type == null))
            {
                return;
            }
            XmlSerializer serializer = GetSerializer(type);
            if (serializer == null)
            {
                return;
            }
            // Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding its
            // default xsi and xsd declarations.
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(String.Empty, String.Empty);
            serializer.Serialize(writer, obj, namespaces);
        }
        public static Object Deserialize(XmlReader reader, Type type)
        {
            if ((reader == null) || (type == null))
            {
                return null;
            }
            XmlSerializer serializer = GetSerializer(type);
            if (serializer == null)
            {
                return null;
            }
            return serializer.Deserialize(reader);
        }
        private static void CreateSerializers()
        {
            var array = from t in _types
                where (t.Serializer == null)
                select t;
            if (array.FirstOrDefault() == null)
            {
                return;
            }
            XmlSerializer[] serializers = XmlSerializer.FromTypes(array.Select(t => t.Type).ToArray());
            Int32 index = 0;
            // The query is deferred and runs again here; setting Serializer on the current entry
            // does not drop later pending entries, so the order still matches the array given to
            // FromTypes.
            foreach (var typeSerizer in array)
            {
                typeSerizer.Serializer = serializers[index++];
            }
        }
        private class TypeSerializer
        {
            public TypeSerializer(Type type)
            {
                this.Type = type;
            }
            public TypeSerializer(Type type, XmlSerializer serializer)
            {
                this.Type = type;
                this.Serializer = serializer;
            }
            public Type Type
            {
                get;
                set;
            }
            public XmlSerializer Serializer
            {
                get;
                set;
            }
            public override Int32 GetHashCode()
            {
                return Type.GetHashCode();
            }
            /// <summary>
            /// Serializer is ignored, so Contains and IndexOf find an entry by type; any argument
            /// that is not a TypeSerializer falls back to reference equality.
            /// </summary>
            public override Boolean Equals(Object obj)
            {
                TypeSerializer sObj = obj as TypeSerializer;
                return sObj != null ? Type.Equals(sObj.Type) : base.Equals(obj);
            }
            public override String ToString()
            {
                return Type.Name;
            }
        }
    }
}

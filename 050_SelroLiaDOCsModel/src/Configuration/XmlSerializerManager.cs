/*
 * Keeps a process-wide cache of XmlSerializer instances keyed by type, and uses it to turn objects
 * into XML strings or UTF-8 byte arrays and back. A type can be registered without a serializer;
 * the first lookup that meets such an entry builds serializers for every pending type in one
 * XmlSerializer.FromTypes call. Each read and write goes through a ReaderContext or WriterContext,
 * which maps its XmlReader or XmlWriter to a ServerConnection for its lifetime. Code running
 * during serialization can fetch that connection through the XmlExtensions GetConnection methods.
 * The obsolete overloads pass ServerGateway._serverConnection in place of an explicit connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Configuration
{
    public static class XmlSerializerManager
    {
        /// <summary>
        /// Returns false and changes nothing if the type is already known; otherwise stores it with
        /// no serializer, so construction waits until a GetSerializer call asks for it.
        /// </summary>
        public static bool RegisterType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            lock (_types)
            {
                if (_types.ContainsKey(type))
                {
                    return false;
                }

                AddType(type);

                return true;
            }
        }

        /// <summary>
        /// Null entries and already-registered types are skipped rather than rejected, and the
        /// whole batch is added under one lock.
        /// </summary>
        public static void RegisterTypes(IEnumerable<Type> types)
        {
            if (types == null)
            {
                throw new ArgumentNullException(nameof(types));
            }

            lock (_types)
            {
                foreach (var type in types)
                {
                    if (type != null && !_types.ContainsKey(type))
                    {
                        AddType(type);
                    }
                }
            }
        }

        /// <summary>
        /// Assigns one existing serializer to each listed type, replacing any entry already
        /// present. Unlike AddType it does not record the type's name, so name lookups find these
        /// types only if AddType recorded them earlier.
        /// </summary>
        public static void RegisterTypes(XmlSerializer serializer, params Type[] types)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }

            if (types == null)
            {
                throw new ArgumentNullException(nameof(types));
            }

            if (types.Length == 0)
            {
                return;
            }

            lock (_types)
            {
                foreach (var type in types)
                {
                    if (type != null)
                    {
                        _types[type] = serializer;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null only when the type is unknown and registerIfNotFound is false; otherwise a
        /// built serializer is always returned.
        /// </summary>
        public static XmlSerializer GetSerializer(Type type, bool registerIfNotFound = true)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            lock (_types)
            {
                if (!_types.TryGetValue(type, out var serializer))
                {
                    if (!registerIfNotFound)
                    {
                        return null;
                    }

                    // After AddType the local serializer is still null, so the check below builds
                    // it.
                    AddType(type);
                }

                // A null value marks a pending type. CreateSerializers fills it along with every
                // other pending entry, which is why the result is reread from the dictionary
                // instead of taken from the local.
                if (serializer == null)
                {
                    CreateSerializers();
                }

                return _types[type];
            }
        }

        /// <summary>
        /// Dictionary.Add throws on an existing key, so both callers check the type first under the
        /// lock. Names are keyed by the short Name, so two types with the same Name in different
        /// namespaces leave only the later one reachable by name.
        /// </summary>
        private static void AddType(Type type, XmlSerializer serializer = null)
        {
            _types.Add(type, serializer);
            _typeNames[type.Name] = type;
        }

        [Obsolete( "Use Serialize(connection)" )]
        public static string Serialize<T>(T obj, bool registerType = true)
        {
            return Serialize( obj, typeof(T), ServerGateway._serverConnection, registerType );
        }

        [Obsolete( "Use Serialize(connection)" )]
        public static string Serialize(object obj, Type type, bool registerType = true)
        {
            return Serialize( obj, type, ServerGateway._serverConnection, registerType );
        }

        public static string Serialize<T>(T obj, ServerConnection connection, bool registerType = true, bool throwOnError = true)
        {
            return Serialize( obj, typeof(T), connection, registerType, throwOnError );
        }

        public static string Serialize(object obj, Type type, ServerConnection connection, bool registerType = true, bool throwOnError = true)
        {
            return SerializeCore( obj, type, connection, registerType, throwOnError );
        }

        public static string Serialize(object obj, Type type, ServerConnection connection, XmlWriterSettings xmlWriterSettings, bool registerType = true, bool throwOnError = true)
        {
            return SerializeCore( obj, type, connection, registerType, throwOnError, xmlWriterSettings );
        }

        /// <summary>
        /// Returns an empty string for a null object, or when no serializer is available because
        /// the type is unknown and registerType is false.
        /// </summary>
        private static string SerializeCore(object obj, Type type, ServerConnection connection, bool registerType = true, bool throwOnError = true, XmlWriterSettings xmlWriterSettings = null)
        {
            if (obj == null)
            {
                return string.Empty;
            }

            var serializer = GetSerializer(type, registerType);

            if (serializer == null)
            {
                return string.Empty;
            }

            var builder = new StringBuilder();

            try
            {
                var objType = obj.GetType();
                var namespaces = new XmlSerializerNamespaces();
                namespaces.Add( XmlConvert.EncodeLocalName( objType.Name ), objType.Namespace );

                using ( var writer = Write( builder, connection, xmlWriterSettings ) )
                {
                    // The serializer is chosen by the declared type, while obj may be a derived
                    // instance that the serializer must know about.
                    serializer.Serialize( writer.Writer, obj, CreateEmptyNamespace() );

                    // Flushing before the using block ends puts all buffered output into the
                    // StringBuilder before builder.ToString runs.
                    writer.Writer.Flush();
                    writer.Writer.Close();
                }
            }
            catch (Exception e)
            {
                // With throwOnError false the exception is swallowed and whatever text had been
                // written is returned, which may be empty or partial XML.
                if (throwOnError)
                {
                    throw new InvalidOperationException(string.Format(Resources.Strings.Messages.SerializationErrorFormat, obj.ToString(), obj.GetType()), e);
                }
            }

            return builder.ToString();
        }

        [Obsolete("Use BinarySerialize(coonection)")]
        public static byte[] BinarySerialize<T>(T obj, bool registerType = true)
        {
            return BinarySerialize<T>( obj, ServerGateway._serverConnection, registerType );
        }

        /// <summary>
        /// Picks the serializer by typeof(T), not the runtime type, and returns null for a null
        /// object or a missing serializer. Output is indented UTF-8 without an XML declaration.
        /// </summary>
        public static byte[] BinarySerialize<T>(T obj, ServerConnection connection, bool registerType = true)
        {
            if (obj == null)
            {
                return null;
            }

            var serializer = GetSerializer(typeof(T), registerType);

            if (serializer == null)
            {
                return null;
            }

            using (var ms = new MemoryStream())
            using ( var writer = Write( ms, connection ) )
            {
                serializer.Serialize( writer.Writer, obj, CreateEmptyNamespace() );
                writer.Writer.Flush();
                // ToArray runs after the flush but before the writer is disposed, so the array
                // holds the whole document written so far.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// A set holding only an empty prefix and empty URI stops XmlSerializer from adding its
        /// default xmlns:xsi and xmlns:xsd attributes to the root element.
        /// </summary>
        private static XmlSerializerNamespaces CreateEmptyNamespace()
        {
            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add( string.Empty, string.Empty );
            return namespaces;
        }

        [Obsolete( "Use Write method" )]
        public static XmlWriter CreateWriter( StringBuilder output )
        {
            return XmlWriter.Create( output, CreateWriterSettings() );
        }

        /// <summary>
        /// Uses the caller's settings when given, otherwise the shared defaults. The returned
        /// context must be disposed to drop the connection mapping and dispose the writer.
        /// </summary>
        private static WriterContext Write(StringBuilder output, ServerConnection connection, XmlWriterSettings xmlWriterSettings)
        {
            return new WriterContext( xmlWriterSettings != null ? XmlWriter.Create( output, xmlWriterSettings ) : XmlWriter.Create( output, CreateWriterSettings() ), connection );
        }

        /// <summary>
        /// The caller owns the returned context and must dispose it; the writer is disposed with
        /// it.
        /// </summary>
        public static WriterContext Write( StringBuilder output, ServerConnection connection )
        {
            return new WriterContext( XmlWriter.Create( output, CreateWriterSettings() ), connection );
        }

        [Obsolete( "Use Write method" )]
        public static XmlWriter CreateWriter( Stream output )
        {
            return XmlWriter.Create( output, CreateWriterSettings() );
        }

        public static WriterContext Write( Stream stream, ServerConnection connection )
        {
            return new WriterContext( XmlWriter.Create( stream, CreateWriterSettings() ), connection );
        }

        /// <summary>
        /// Each call returns a new settings object, so a caller that changes one does not affect
        /// other writers.
        /// </summary>
        private static XmlWriterSettings CreateWriterSettings()
        {
            return new XmlWriterSettings
            {
                Encoding = Encoding.UTF8,
                Indent = true,
                OmitXmlDeclaration = true
            };
        }

        [Obsolete( "Use Read method" )]
        public static XmlReader CreateReader( TextReader reader )
        {
            return XmlReader.Create( reader, CreateReaderSettings() );
        }

        /// <summary>
        /// The caller owns the returned context; disposing it also disposes the XmlReader, while
        /// the TextReader stays with the caller.
        /// </summary>
        public static ReaderContext Read(TextReader reader, ServerConnection connection)
        {
            return new ReaderContext(XmlReader.Create(reader, CreateReaderSettings()), connection);
        }

        [Obsolete( "Use Read method" )]
        public static XmlReader CreateReader( Stream stream )
        {
            return XmlReader.Create( stream, CreateReaderSettings() );
        }

        public static ReaderContext Read( Stream stream, ServerConnection connection )
        {
            return new ReaderContext( XmlReader.Create( stream, CreateReaderSettings() ), connection );
        }

        /// <summary>
        /// Comments, processing instructions and insignificant whitespace are skipped, so the
        /// serializer sees only content nodes.
        /// </summary>
        private static XmlReaderSettings CreateReaderSettings()
        {
            return new XmlReaderSettings
            {
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                IgnoreWhitespace = true
            };
        }

        [Obsolete( "Use Deserialize(connection)" )]
        public static T Deserialize<T>(string xml, bool registerType = true)
        {
            return Deserialize<T>( xml, ServerGateway._serverConnection, registerType );
        }

        [Obsolete( "Use Deserialize(connection)" )]
        public static object Deserialize(string xml, Type type, bool registerType = true)
        {
            return Deserialize(xml, type, ServerGateway._serverConnection, registerType);
        }

        /// <summary>
        /// A null result, as for blank input, becomes default(T); otherwise the direct cast throws
        /// InvalidCastException if the serializer produced an incompatible object.
        /// </summary>
        public static T Deserialize<T>(string xml, ServerConnection connection, bool registerType = true)
        {
            var result = Deserialize(xml, typeof(T), connection, registerType);
            return result == null ? default(T) : (T)result;
        }

        /// <summary>
        /// Null, empty or whitespace-only text returns null without touching the cache; an unknown
        /// type with registerType false also returns null.
        /// </summary>
        public static object Deserialize(string xml, Type type, ServerConnection connection, bool registerType = true)
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return null;
            }

            var serializer = GetSerializer(type, registerType);
            return serializer != null ? Deserialize(serializer, xml, connection) : null;
        }

        [Obsolete( "Use Deserialize(connection)" )]
        public static T Deserialize<T>( byte[] data, bool registerType = true )
        {
            return Deserialize<T>( data, ServerGateway._serverConnection, registerType );
        }

        /// <summary>
        /// Null or empty arrays give default(T). Errors thrown by XmlSerializer.Deserialize are not
        /// caught here and reach the caller.
        /// </summary>
        public static T Deserialize<T>( byte[] data, ServerConnection connection, bool registerType = true )
        {
            if ((data).IsNullOrEmpty())
            {
                return default(T);
            }

            var serializer = GetSerializer(typeof(T), registerType);

            if (serializer == null)
            {
                return default(T);
            }

            using (var ms = new MemoryStream(data))
            using ( var reader = Read( ms, connection ) )
            {
                return (T)serializer.Deserialize( reader.Reader );
            }
        }

        /// <summary>
        /// Shared by the string overloads: wraps the text in a StringReader and a ReaderContext so
        /// the connection is visible while deserializing, then disposes both.
        /// </summary>
        internal static object Deserialize(XmlSerializer serializer, string xml, ServerConnection connection)
        {
            using (var reader = new StringReader(xml))
            using ( var contextReader = Read( reader, connection ) )
            {
                return serializer.Deserialize(contextReader.Reader);
            }
        }

        /// <summary>
        /// Must be called with the _types lock held, as both callers do. ToArray materializes the
        /// pending keys before the loop writes into _types, which would otherwise break the
        /// dictionary enumeration. FromTypes returns serializers in input order, so index i pairs
        /// with types[i]: with A and C pending and B already built, types is {A, C}, serializers[0]
        /// goes to A and serializers[1] to C.
        /// </summary>
        private static void CreateSerializers()
        {
            var types = _types.Where( t => t.Value == null ).Select( o => o.Key ).ToArray();

            if (types.Length == 0)
            {
                return;
            }

            var serializers = XmlSerializer.FromTypes(types);

            int i = 0;
            foreach (var type in types)
            {
                _types[type] = serializers[i++];
            }
        }

        /// <summary>
        /// The lock on _types guards both this map and _typeNames; a null value means registered
        /// but not yet built.
        /// </summary>
        private static readonly Dictionary<Type, XmlSerializer>   _types       = new Dictionary<Type, XmlSerializer>();
        private static readonly Dictionary<string, Type>          _typeNames   = new Dictionary<string, Type>();
        /// <summary>
        /// Maps each live XmlReader or XmlWriter to the connection of the context wrapping it,
        /// guarded by its own lock.
        /// </summary>
        private static readonly Dictionary<object, ServerConnection> _connections = new Dictionary<object, ServerConnection>();

        /// <summary>
        /// Returns null when the object is not wrapped by a live context or its context was created
        /// without a connection.
        /// </summary>
        internal static ServerConnection GetConnection(object obj)
        {
            lock( _connections )
            {
                return _connections.TryGetValue(obj, out var connection) ? connection : null;
            }
        }

        /// <summary>
        /// Null removes the mapping. A non-null connection goes through Dictionary.Add, so mapping
        /// the same object twice without removing it first throws ArgumentException.
        /// </summary>
        internal static void SetConnection(object obj, ServerConnection connection)
        {
            lock (_connections)
            {
                if (connection == null)
                {
                    _connections.Remove(obj);
                }
                else
                {
                    _connections.Add(obj, connection);
                }
            }
        }

        /// <summary>
        /// Looks up the short type name recorded by AddType and returns null for unknown names; a
        /// null name makes the dictionary throw ArgumentNullException.
        /// </summary>
        public static Type GetType(string typeName)
        {
            lock (_types)
            {
                _typeNames.TryGetValue(typeName, out var type);
                return type;
            }
        }

        /// <summary>
        /// Builds lazily like GetSerializer(Type) but never registers anything: unknown names
        /// return null.
        /// </summary>
        public static XmlSerializer GetSerializer(string typeName)
        {
            lock (_types)
            {
                if (_typeNames.TryGetValue(typeName, out var type))
                {
                    if (_types[type] == null)
                    {
                        CreateSerializers();
                    }

                    return _types[type];
                }

                return null;
            }
        }

        /// <summary>
        /// The constructor records the owner's connection only when one is given. Dispose removes
        /// that record and disposes the owner, while the finalizer only removes the record.
        /// </summary>
        public abstract class Context<T> : IDisposable where T : class, IDisposable
        {
            protected T _owner;

            internal Context(T owner, ServerConnection connection)
            {
                _owner = owner;

                if (connection != null)
                {
                    SetConnection(_owner, connection);
                }
            }

            /// <summary>
            /// Runs only when Dispose was never called, because Dispose suppresses finalization.
            /// </summary>
            ~Context()
            {
                if (_owner != null)
                {
                    SetConnection(_owner, null);
                    _owner = null;
                }
            }

            /// <summary>
            /// A second call finds _owner null and does nothing, so repeated disposal is harmless.
            /// </summary>
            public void Dispose()
            {
                if (_owner != null)
                {
                    SetConnection(_owner, null);
                    _owner.Dispose();
                    _owner = null;
                    GC.SuppressFinalize(this);
                }
            }
        }

        public class ReaderContext : Context<XmlReader>
        {
            internal ReaderContext(XmlReader reader, ServerConnection connection) : base(reader, connection)
            {
            }

            /// <summary>
            /// Returns null after the context has been disposed.
            /// </summary>
            public XmlReader Reader
            {
                get { return _owner; }
            }
        }

        public class WriterContext : Context<XmlWriter>
        {
            internal WriterContext(XmlWriter writer, ServerConnection connection) : base (writer, connection)
            {
            }

            public XmlWriter Writer
            {
                get { return _owner; }
            }
        }
    }
    /// <summary>
    /// Lets code that is handed only an XmlReader or XmlWriter during serialization reach the
    /// connection of the context wrapping it; outside such a context the result is null.
    /// </summary>
    public static class XmlExtensions
    {
        public static ServerConnection GetConnection( this XmlReader reader )
        {
            return XmlSerializerManager.GetConnection( reader );
        }

        public static ServerConnection GetConnection( this XmlWriter writer )
        {
            return XmlSerializerManager.GetConnection( writer );
        }
    }
}

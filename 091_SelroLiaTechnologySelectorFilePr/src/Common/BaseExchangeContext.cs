/*
 * Converts a session-tagged exchange context to and from bytes with BinaryFormatter. Serialize
 * writes the whole concrete object graph. Deserialize reads it back, sending every type lookup
 * through a nested binder. The binder throws SerializationException for any type it cannot resolve
 * or that falls outside an allow list of primitives, enums, a few system value types, generic
 * collections, and types from this assembly or from "SelroLia."-prefixed assemblies.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.Common
{
    [Serializable]
    public abstract class BaseExchangeContext
    {
        public BaseExchangeContext(Guid sessionId)
        {
            SessionId = sessionId;
        }

        public Guid SessionId { get; }

        public byte[] Serialize()
        {
            // 10000 is only the initial capacity; the stream grows as needed and ToArray copies
            // just the written bytes.
            using var memStream = new MemoryStream(10000);
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            binaryFormatter.Serialize(memStream, this);
            return memStream.ToArray();
        }

        public static BaseExchangeContext Deserialize(byte[] data)
        {
            using var memStream = new MemoryStream(data);
            BinaryFormatter binaryFormatter = new BinaryFormatter();
            binaryFormatter.Binder = new ExchangeTypeBinder();
            // An allowed root type not derived from this class passes the binder but fails this
            // cast with InvalidCastException.
            return (BaseExchangeContext)binaryFormatter.Deserialize(memStream);
        }

        private sealed class ExchangeTypeBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // When Type.GetType fails, the fallback searches only assemblies already loaded in
                // the current domain whose full name matches exactly.
                var type = Type.GetType($"{typeName}, {assemblyName}", false)
                    ?? AppDomain.CurrentDomain.GetAssemblies()
                        .Where(a => a.FullName == assemblyName)
                        .Select(a => a.GetType(typeName, false))
                        .FirstOrDefault(t => t != null);

                if (type == null || !IsAllowed(type))
                    throw new SerializationException($"Type '{typeName}' is not allowed.");

                return type;
            }

            private static bool IsAllowed(Type type)
            {
                // Arrays are judged by element type, so int[][] recurses twice down to int.
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());

                if (type.IsGenericType)
                {
                    var definition = type.GetGenericTypeDefinition();
                    // The definition and every type argument must pass: List<string> is accepted,
                    // List<object> is rejected because object is neither primitive nor an own
                    // type.
                    return (definition.Namespace == "System.Collections.Generic" || definition == typeof(Nullable<>) || IsOwnType(definition))
                        && type.GetGenericArguments().All(IsAllowed);
                }

                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(Guid)
                    || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(decimal)
                    || IsOwnType(type);
            }

            private static bool IsOwnType(Type type)
            {
                var name = type.Assembly.GetName().Name;
                // The prefix test is ordinal and case-sensitive, and an assembly with no simple
                // name counts only if it is this one.
                return type.Assembly == typeof(BaseExchangeContext).Assembly
                    || (name != null && name.StartsWith("SelroLia.", StringComparison.Ordinal));
            }
        }
    }
}

/*
 * Builds five delegates once per T and stores them in static properties: prepare, serialize and
 * deserialize T to and from byte arrays or ArraySegment<byte>. When T is byte[], the delegates
 * point at the private passthrough methods below. For any other T, they point at
 * ZeroFormatterSerializer generic methods closed over T and a resolver type chosen by
 * ObjectHelper. InputResolverTypes locates those open generic methods once, and Names holds shared
 * name strings and parameter layouts.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Common.Helpers;

namespace ZeroFormatter.Internal
{
    internal sealed class InputResolver<T>
    {
        /// <summary>
        /// Set only in the static constructor, so all callers for a given T share one set of
        /// delegates, built on first use of InputResolver&lt;T&gt;.
        /// </summary>
        public static PrepareDelegate<T> Prepare { get; }
        public static Func<T, byte[]> Serializer { get; }
        public static Func<byte[], T> Deserializer { get; }
        public static Func<T, ArraySegment<byte>> SegmentSerializer { get; }
        public static Func<ArraySegment<byte>, T> SegmentDeserializer { get; }

        static InputResolver()
        {
            var targetType = typeof(T);

            // byte[] is handled without a resolver, and serializing bytes returns them as they
            // are. The private methods are found by name string, so renaming one makes GetMethod
            // return null and the type initializer fail.
            if (targetType == TypeCache.ByteArrayType)
            {
                MethodInfo prepareMethod = typeof(InputResolver<T>).GetMethod("PrepareBytes", BindingFlags.Static | BindingFlags.NonPublic);
                MethodInfo bytesMethod = typeof(InputResolver<T>).GetMethod("Bytes", BindingFlags.Static | BindingFlags.NonPublic);
                MethodInfo bufferSerializeMethod = typeof(InputResolver<T>).GetMethod("BufferSerializer", BindingFlags.Static | BindingFlags.NonPublic);
                MethodInfo bufferDeserializeMethod = typeof(InputResolver<T>).GetMethod("BufferDeserializer", BindingFlags.Static | BindingFlags.NonPublic);

                Prepare = prepareMethod.CreateDelegate(typeof(PrepareDelegate<T>)) as PrepareDelegate<T>;
                Serializer = bytesMethod.CreateDelegate(typeof(Func<T, byte[]>)) as Func<T, byte[]>;
                // Bytes maps byte[] to byte[], which fits both Func<T, byte[]> and Func<byte[], T>
                // when T is byte[], so one method backs both Serializer and Deserializer.
                Deserializer = bytesMethod.CreateDelegate(typeof(Func<byte[], T>)) as Func<byte[], T>;
                SegmentSerializer = bufferSerializeMethod.CreateDelegate(typeof(Func<T, ArraySegment<byte>>)) as Func<T, ArraySegment<byte>>;
                SegmentDeserializer = bufferDeserializeMethod.CreateDelegate(typeof(Func<ArraySegment<byte>, T>)) as Func<ArraySegment<byte>, T>;
            }
            else
            {
                // Dynamic element types get the dynamic resolver here and all others the default
                // resolver, passed as the second generic argument to each method below.
                var resolverType = ObjectHelper.GetResolverType(targetType);

                Prepare = InputResolverTypes.PrepareMethod.MakeGenericMethod(targetType, resolverType).CreateDelegate(typeof(PrepareDelegate<T>)) as PrepareDelegate<T>;
                Serializer = InputResolverTypes.SerializeMethod.MakeGenericMethod(targetType, resolverType).CreateDelegate(typeof(Func<T, byte[]>)) as Func<T, byte[]>;
                Deserializer = InputResolverTypes.DeserializeMethod.MakeGenericMethod(targetType, resolverType).CreateDelegate(typeof(Func<byte[], T>)) as Func<byte[], T>;
                SegmentSerializer = InputResolverTypes.SerializeSegmentMethod.MakeGenericMethod(targetType, resolverType).CreateDelegate(typeof(Func<T, ArraySegment<byte>>)) as Func<T, ArraySegment<byte>>;
                SegmentDeserializer = InputResolverTypes.DeserializeSegmentMethod.MakeGenericMethod(targetType, resolverType).CreateDelegate(typeof(Func<ArraySegment<byte>, T>)) as Func<ArraySegment<byte>, T>;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void PrepareBytes()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static byte[] Bytes(byte[] bytes)
        {
            return bytes;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static ArraySegment<byte> BufferSerializer(byte[] bytes)
        {
            return new ArraySegment<byte>(bytes);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static byte[] BufferDeserializer(ArraySegment<byte> buffer)
        {
            return StreamHelper.ConvertToBytes(buffer);
        }
    }

    /// <summary>
    /// Holds open generic ZeroFormatterSerializer methods with two type parameters, looked up once
    /// and closed per T by InputResolver&lt;T&gt;.
    /// </summary>
    internal static class InputResolverTypes
    {
        public readonly static MethodInfo PrepareMethod;
        public readonly static MethodInfo SerializeMethod;
        public readonly static MethodInfo DeserializeMethod;
        public readonly static MethodInfo SerializeSegmentMethod;
        public readonly static MethodInfo DeserializeSegmentMethod;

        static InputResolverTypes()
        {
            var methods = typeof(ZeroFormatterSerializer).GetMethods();
            // Prepare is chosen by name and generic arity alone; First throws
            // InvalidOperationException if no public method matches.
            PrepareMethod = methods.First(m => m.Name == "Prepare" && m.GetGenericArguments().Length == 2);
            SerializeMethod = Find(methods, "Serialize", "obj");
            DeserializeMethod = Find(methods, "Deserialize", "bytes");
            SerializeSegmentMethod = Find(methods, "SerializeSegment", "obj");
            DeserializeSegmentMethod = Find(methods, "DeserializeSegment", "buffer");
        }

        /// <summary>
        /// Overloads sharing a name are told apart by generic arity, parameter count and the single
        /// parameter's name. For example, Deserialize must have two type parameters and one
        /// parameter named bytes.
        /// </summary>
        static MethodInfo Find(MethodInfo[] methods, string methodName, string parameterName)
        {
            return methods.First(m =>
                   m.Name == methodName &&
                   m.IsGenericMethod &&
                   m.GetGenericArguments().Length == 2 &&
                   m.GetParameters().Length == 1 &&
                   m.GetParameters()[0].Name == parameterName);
        }
    }

    /// <summary>
    /// Shared name strings; entries beginning with get_ are the names the compiler gives to
    /// property getters.
    /// </summary>
    internal static class Names
    {
        public const string FieldPrefix = "_s_";
        public const string UnionKeysField = "_s_unionKeys";
        public const string ComparerField = "_s_comparer";
        public const string OriginalBytesComparerField = "_s_originalBytes";
        public const string TrackerField = "_s_tracker";
        public const string BinaryLastIndexField = "_s_binaryLastIndex";
        public const string ExtraFixedBytesField = "_s_extraFixedBytes";

        public const string Default = "get_Default";
        public const string NoUseDirtyTracker = "get_NoUseDirtyTracker";

        public const string ListObject = "objects";
        public const string Value = "Value";

        public const string ValueParam = "value";

        public static readonly string[] Serialize = { "bytes", "offset", "value" };
        /// <summary>
        /// Parallel to DeserializeAttributes index by index, so the fourth parameter, byteSize, is
        /// the out parameter.
        /// </summary>
        public static readonly string[] Deserialize = { "bytes", "offset", "tracker", "byteSize" };
        public static readonly ParameterAttributes[] DeserializeAttributes = { ParameterAttributes.None, ParameterAttributes.None, ParameterAttributes.None, ParameterAttributes.Out };
        public static readonly string[] InitializeSegment = { "tracker", "segment" };
        public static readonly string[] SerializeSegment = { "bytes", "startOffset" };
    }
}

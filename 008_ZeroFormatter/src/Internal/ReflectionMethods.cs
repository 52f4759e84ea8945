/*
 * Caches reflection handles to helper methods, property getters, constructors and attribute
 * builders, resolved once when the class is first touched, for code built at runtime with
 * System.Reflection.Emit. Most entries are looked up by bare name. That ties them to the current
 * member names of BinaryUtil, ResizeUtil, ObjectSegmentHelper, DirtyTracker and the framework
 * types.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using ZeroFormatter.Segments;
using SelroLia.DOCs.Common.DataSerializers;

namespace ZeroFormatter.Internal
{
    internal static class ReflectionMethods
    {
        /// <summary>
        /// TypeInfo.GetMethod(string) sees public members only and throws AmbiguousMatchException
        /// on an overloaded name. Each name looked up this way must therefore stay unique, and a
        /// missing public method leaves its field null.
        /// </summary>
        private static readonly TypeInfo _binaryUtil = typeof(BinaryUtil).GetTypeInfo();
        private static readonly TypeInfo _resizeUtil = typeof(ResizeUtil).GetTypeInfo();
        private static readonly TypeInfo _objectSegmentHelper = typeof(ObjectSegmentHelper).GetTypeInfo();
        private static readonly TypeInfo _dirtyTracker = typeof(DirtyTracker).GetTypeInfo();
        private static readonly TypeInfo _arraySegment = typeof(ArraySegment<byte>).GetTypeInfo();

        public static readonly MethodInfo IZeroFormatterSegment_Serialize = typeof(IZeroFormatterSegment).GetTypeInfo().GetMethod(nameof(IZeroFormatterSegment.Serialize));
        public static readonly MethodInfo BinaryUtil_WriteInt32 = _binaryUtil.GetMethod("WriteInt32");
        public static readonly MethodInfo BinaryUtil_ReadInt32 = _binaryUtil.GetMethod("ReadInt32");
        public static readonly MethodInfo BinaryUtil_ReadByte = _binaryUtil.GetMethod("ReadByte");
        public static readonly MethodInfo BinaryUtil_WriteInt32Unsafe = _binaryUtil.GetMethod("WriteInt32Unsafe");
        public static readonly MethodInfo BinaryUtil_WriteByteUnsafe = _binaryUtil.GetMethod("WriteByteUnsafe");
        public static readonly MethodInfo ResizeUtil_EnsureCapacity = _resizeUtil.GetMethod(nameof(ResizeUtil.EnsureCapacity));
        public static readonly MethodInfo ObjectSegmentHelper_WriteSize = _objectSegmentHelper.GetMethod(nameof(ObjectSegmentHelper.WriteSize));
        public static readonly MethodInfo ObjectSegmentHelper_DirectCopyAll = _objectSegmentHelper.GetMethod(nameof(ObjectSegmentHelper.DirectCopyAll));
        /// <summary>
        /// Property getters are fetched through their compiler-generated get_ names, here
        /// ArraySegment&lt;byte&gt;.Array and Offset.
        /// </summary>
        public static readonly MethodInfo ArraySegment_Array_Get = _arraySegment.GetMethod($"get_{ nameof(ArraySegment<byte>.Array) }");
        public static readonly MethodInfo ArraySegment_Offset_Get = _arraySegment.GetMethod($"get_{ nameof(ArraySegment<byte>.Offset) }");
        public static readonly MethodInfo DirtyTracker_CreateChild = _dirtyTracker.GetMethod(nameof(DirtyTracker.CreateChild));
        public static readonly MethodInfo DirtyTracker_Dirty = _dirtyTracker.GetMethod(nameof(DirtyTracker.Dirty));
        public static readonly MethodInfo DirtyTracker_IsDirty = _dirtyTracker.GetMethod($"get_{nameof(DirtyTracker.IsDirty)}");
        public static readonly MethodInfo ObjectSegmentHelper_GetSegment = _objectSegmentHelper.GetMethod(nameof(ObjectSegmentHelper.GetSegment));
        /// <summary>
        /// Unlike the entries above, this lookup also searches non-public static members, so
        /// GetException may be private or internal.
        /// </summary>
        public static readonly MethodInfo ObjectSegmentHelper_GetException = _objectSegmentHelper.GetMethod("GetException", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        public static readonly MethodInfo ObjectSegmentHelper_SerializeFixedLength = _objectSegmentHelper.GetMethod(nameof(ObjectSegmentHelper.SerializeFixedLength));
        public static readonly MethodInfo ObjectSegmentHelper_SerializeCacheSegment = _objectSegmentHelper.GetMethod(nameof(ObjectSegmentHelper.SerializeCacheSegment));
        public static readonly MethodInfo ObjectSegmentHelper_SerializeSegment = _objectSegmentHelper.GetMethod(nameof(ObjectSegmentHelper.SerializeSegment));
        public static readonly MethodInfo ObjectSegmentHelper_SetFixedProperty = _objectSegmentHelper.GetMethod(nameof(ObjectSegmentHelper.SetFixedProperty));
        public static readonly MethodInfo ObjectSegmentHelper_CreateExtraFixedBytes = _objectSegmentHelper.GetMethod(nameof(ObjectSegmentHelper.CreateExtraFixedBytes));
        /// <summary>
        /// This entry, like SerializeFixedLength, SerializeCacheSegment and SerializeSegment, is a
        /// generic method definition. The ResolverCache subclasses close it with a resolver and
        /// element type before use.
        /// </summary>
        public static readonly MethodInfo ObjectSegmentHelper_DeserializeSegment = _objectSegmentHelper.GetMethod(nameof(ObjectSegmentHelper.DeserializeSegment));
        public static readonly MethodInfo ObjectSegmentHelper_GetFixedProperty = _objectSegmentHelper.GetMethod(nameof(ObjectSegmentHelper.GetFixedProperty));

        public static readonly CustomAttributeBuilder InternalDataContractBuilder = new CustomAttributeBuilder(typeof(InternalDataContractAttribute).GetConstructor(Type.EmptyTypes), new object[] { });
        /// <summary>
        /// Attaches [MethodImpl(MethodImplOptions.AggressiveInlining)] to a built method;
        /// InternalDataContractBuilder above uses the parameterless constructor with no arguments.
        /// </summary>
        public static readonly CustomAttributeBuilder AggressiveInliningBuilder = new CustomAttributeBuilder(typeof(MethodImplAttribute).GetConstructor(new[] { typeof(MethodImplOptions) }), new object[] { MethodImplOptions.AggressiveInlining });
        public static readonly MethodInfo GetType_Method = typeof(object).GetMethod("GetType");
        public static readonly MethodInfo Type_FullName_Method = typeof(Type).GetMethod("get_FullName");
        /// <summary>
        /// String has many Concat overloads, so the filter keeps the one taking exactly two string
        /// parameters, Concat(string, string).
        /// </summary>
        public static readonly MethodInfo String_ConcatMethod = typeof(string).GetMethods().First(x =>
            x.Name == "Concat" && x.GetParameters().Length == 2 && x.GetParameters().All(y => y.ParameterType == typeof(string))
        );
        /// <summary>
        /// GetConstructors returns public constructors only, and among those Exception(string) is
        /// the single one with one parameter.
        /// </summary>
        public static readonly ConstructorInfo Exception_Ctor = typeof(Exception).GetConstructors().First(x => x.GetParameters().Length == 1);
        /// <summary>
        /// Cast and ToArray are generic method definitions that callers must close with
        /// MakeGenericMethod before invoking.
        /// </summary>
        public static readonly MethodInfo Enumerable_Cast_Method = typeof(System.Linq.Enumerable).GetMethod("Cast");
        public static readonly MethodInfo Enumerable_ToArray_Method = typeof(System.Linq.Enumerable).GetMethod("ToArray");
    }
}

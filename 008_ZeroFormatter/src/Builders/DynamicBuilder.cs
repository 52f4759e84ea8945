/*
 * Generates a sealed formatter type for a reference type at run time with Reflection.Emit, then
 * returns an instance of it. Create checks the type, gets its ordered properties from
 * DynamicObjectDescriptor and passes both to BuildFormatter, which defines the type in the shared
 * dynamic assembly with one formatter field per property. The emitted GetLength, GetHintSize,
 * Serialize and Deserialize methods share that field list and a hint size computed up front, and
 * Serialize calls GetHintSize to presize the buffer. A serialized object is a header of 8 bytes
 * plus one 4-byte offset slot per property, followed by the property values. Deserialize does not
 * read those values back; it wraps the block in a proxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using SelroLia.DOCs.Common.DynamicAssembly;
using ZeroFormatter.Formatters;
using ZeroFormatter.Internal;

namespace ZeroFormatter.Builders
{
    static class DynamicBuilder
    {
        /// <summary>
        /// Returns the formatter only as object. Structs are rejected here and again by
        /// GetProperties, both before any IL is emitted.
        /// </summary>
        public static object Create<TTypeResolver, T>()
            where TTypeResolver : ITypeResolver, new()
        {
            var resolverInfo = TypeResolverInfo.Create<TTypeResolver, T>();
            if (resolverInfo.TypeInfo.IsValueType)
            {
                throw new InvalidOperationException("Type must be Class. " + resolverInfo.Type.Name);
            }

            // Passing true makes GetProperties require non-private virtual get and set accessors.
            // The array comes back sorted by DataMember Order, which fixes each property's slot in
            // the header.
            var properties = DynamicObjectDescriptor.GetProperties(resolverInfo, true);
            return Activator.CreateInstance(BuildFormatter(resolverInfo, properties));
        }

        /// <summary>
        /// The four methods are emitted in a fixed order, because GetHintSize's MethodBuilder must
        /// exist before Serialize's IL can emit a call to it.
        /// </summary>
        static Type BuildFormatter(TypeResolverInfo resolverInfo, PropertyInfo[] properties)
        {
            var resolverType = resolverInfo.ResolverType;
            var objectType = resolverInfo.Type;
            var typeName = TypeNameUtil.GetFormatterTypeName(resolverType, objectType);
            var formatterData = FormatterUtil.GetData(resolverType, objectType);

            // The new type derives from formatterData.Type. The emitted methods are virtual
            // without NewSlot, so each one overrides a base virtual that has the same name and
            // signature.
            var builder = DynamicAssemblyHolder.Builder.DefineType(typeName, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.BeforeFieldInit | TypeAttributes.AutoClass, formatterData.Type);
            // Each tuple holds the property, the field that holds its formatter, and that
            // formatter's FormatterData. The IL below calls that FormatterData's GetHintSize and
            // Serialize methods.
            var fieldBuilders = FormatterCodeBuilder.BuildFields(properties, resolverType, builder);

            var fieldBuildersWithoutLength = new List<ValueTuple<PropertyInfo, FieldBuilder, FormatterData>>(fieldBuilders.Length);
            // hintSize starts with the 8-byte header and gains 4 bytes of offset slot plus the
            // fixed length for each fixed-size property. For example, two properties of length 4
            // give 8 + (4 + 4) + (4 + 4) = 24.
            var hintSize = 8;
            MethodInfo getHintSizeMethodInfo = null;
            foreach (var item in fieldBuilders)
            {
                var size = item.Item3.Formatter.GetLength();
                if (size != null)
                {
                    hintSize = hintSize + size.Value + 4;
                }
                else
                {
                    // When a property's formatter reports no fixed length, the emitted GetHintSize
                    // measures that property per value instead.
                    fieldBuildersWithoutLength.Add(item);
                }
            }

            FormatterCodeBuilder.BuildCtor(fieldBuilders, builder, formatterData);

            // GetLength
            {
                // The emitted GetLength always returns an empty Nullable<int>, which marks objects
                // of this type as variable length.
                var il = builder.DefineMethod("GetLength",
                    MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.Final,
                    TypeCache.NullableIntType, Type.EmptyTypes).GetILGenerator();

                // return null
                il.DeclareLocal(TypeCache.NullableIntType); // Nullable<int> nullableInt
                il.Emit(OpCodes.Ldloca_S, (byte)0); // ldloca.s nullableInt
                il.Emit(OpCodes.Initobj, TypeCache.NullableIntType); //      initobj Nullable<int>
                il.Emit(OpCodes.Ldloc_0); // ldloc.0
                il.Emit(OpCodes.Ret); //     ret
            }

            // GetHintSize
            var getHintSizeMethodBuilder = builder.DefineMethod("GetHintSize",
                    MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.Final,
                    TypeCache.IntType, new[] { objectType });
            // Kept as MethodInfo so that Serialize can emit a callvirt to it while the type is
            // still being built.
            getHintSizeMethodInfo = getHintSizeMethodBuilder;
            getHintSizeMethodBuilder.DefineParameterName("value");
            {
                var il = getHintSizeMethodBuilder.GetILGenerator();

                // if value == null then return inline size
                if (fieldBuildersWithoutLength.Count > 0)
                {
                    // With variable-length properties the hint depends on the value. A null value
                    // gives 8 + 4 per property. Otherwise the result is the constant part, plus 4
                    // per variable property, plus each variable property's own hint. Example: one
                    // 4-byte property and one variable property give 16 + 4 + that property's
                    // hint.
                    var ifnormal = il.DefineLabel();
                    il.Emit(OpCodes.Ldarg_1); // ldarg.1
                    il.Emit(OpCodes.Brtrue_S, ifnormal); // brtrue.s ifnotnull
                    il.EmitLdc_I4(8 + (4 * fieldBuilders.Length));
                    il.Emit(OpCodes.Ret);
                    il.MarkLabel(ifnormal);
                    il.EmitLdc_I4(hintSize + (4 * fieldBuildersWithoutLength.Count));
                    // Each step loads this.field (the formatter) and value.Property, calls the
                    // formatter's GetHintSize, and adds the result to the running total on the
                    // stack.
                    foreach (var item in fieldBuildersWithoutLength)
                    {
                        il.Emit(OpCodes.Ldarg_0);
                        il.Emit(OpCodes.Ldfld, item.Item2);
                        il.Emit(OpCodes.Ldarg_1);
                        il.Emit(OpCodes.Callvirt, item.Item1.GetGetMethod());
                        il.Emit(OpCodes.Callvirt, item.Item3.GetHintSize);
                        il.Emit(OpCodes.Add);
                    }
                }
                else
                {
                    // With only fixed-size properties the hint is a constant, and it is returned
                    // even when value is null.
                    il.EmitLdc_I4(hintSize);
                }

                il.Emit(OpCodes.Ret);
            }

            // Serialize
            {
                // Argument 1 is ref byte[], argument 2 the offset and argument 3 the value. The
                // int returned comes from BinaryUtil.WriteInt32, from the segment's own Serialize,
                // or from ObjectSegmentHelper.WriteSize, depending on the path taken.
                var serializeMethodBuilder = builder.DefineMethod("Serialize",
                    MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.Final,
                    TypeCache.IntType, new[] { TypeCache.RefByteArrayType, TypeCache.IntType, objectType });
                serializeMethodBuilder.DefineParameterNames(Names.Serialize);
                var il = serializeMethodBuilder.GetILGenerator();

                // Write Null(byte[],int,T) pattern
                var isNull = il.DefineLabel();
                var notNull = il.DefineLabel();

                var isSegment = default(Label);
                if (fieldBuildersWithoutLength.Count > 0)
                {
                    isSegment = il.DefineLabel();
                }


                il.DeclareLocal(TypeCache.IZeroFormatterSegmentType); // var segment
                il.DeclareLocal(TypeCache.IntType); // var startOffset = offset;

                // A null value is written as the single Int32 -1, which Deserialize recognises as
                // null.
                il.Emit(OpCodes.Ldarg_3); // if(value == null)
                il.Emit(OpCodes.Brtrue_S, notNull);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldarg_2);
                il.Emit(OpCodes.Ldc_I4_M1); // -1
                // return BinaryUtil.WriteInt32(ref bytes, offset, -1)
                il.Emit(OpCodes.Call, ReflectionMethods.BinaryUtil_WriteInt32);
                il.Emit(OpCodes.Ret);

                // if value is IZeroFormatterSegment
                il.MarkLabel(notNull);
                // A value that implements IZeroFormatterSegment serializes itself from offset and
                // skips the layout code. Any other value falls through to the label named isNull.
                il.Emit(OpCodes.Ldarg_3);
                il.Emit(OpCodes.Isinst, TypeCache.IZeroFormatterSegmentType);
                il.Emit(OpCodes.Stloc_0); // store
                il.Emit(OpCodes.Ldloc_0);
                il.Emit(OpCodes.Brfalse_S, isNull);
                il.Emit(OpCodes.Ldloc_0);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldarg_2);
                il.Emit(OpCodes.Callvirt, ReflectionMethods.IZeroFormatterSegment_Serialize);
                il.Emit(OpCodes.Ret);

                il.MarkLabel(isNull);

                // header: 8 + 4 * property count.
                var length = properties.Length - 1;
                // With 3 properties, length is 2 and byteSize is 8 + 4 * 3 = 20, the header
                // reserved before the first value. length is later passed to WriteSize.
                var byteSize = 8 + 4 * (length + 1);

                // var startOffset = offset; offset = offset + byteSize;
                il.Emit(OpCodes.Ldarg_2);
                // startOffset (local 1) keeps the object's start while argument 2 is advanced past
                // the header and then past each value. Because of this, every offset stored in the
                // header is relative to the start.
                il.Emit(OpCodes.Stloc_1);
                il.Emit(OpCodes.Ldarg_2);
                il.EmitLdc_I4(byteSize);
                il.Emit(OpCodes.Add);
                il.Emit(OpCodes.Starg_S, (byte)2);

                for (int i = 0; i < fieldBuilders.Length; i++)
                {
                    var p = fieldBuilders[i];
                    if (i == 0)
                    {
                        // Resize Buffer(prepare size)
                        // ResizeUtil.EnsureCapacity(ref bytes, startOffset, hintSize);
                        il.Emit(OpCodes.Ldarg_1);
                        // EnsureCapacity is called once, before the first header slot is written,
                        // with startOffset and the hint. The hint comes from GetHintSize when any
                        // property is variable length, and is the constant otherwise.
                        il.Emit(OpCodes.Ldloc_1);
                        if (fieldBuildersWithoutLength.Count > 0)
                        {
                            // this.GetHintSize(value)
                            il.Emit(OpCodes.Ldarg_0);
                            il.Emit(OpCodes.Ldarg_3);
                            il.Emit(OpCodes.Callvirt, getHintSizeMethodInfo);
                        }
                        else
                        {
                            il.EmitLdc_I4(hintSize);
                        }
                        il.Emit(OpCodes.Call, ReflectionMethods.ResizeUtil_EnsureCapacity);

                        if (fieldBuildersWithoutLength.Count > 0)
                        {
                            il.MarkLabel(isSegment);
                        }
                    }

                    // BinaryUtil.WriteInt32(ref bytes, startOffset + 8 + i * 4, offset - startOffset)
                    il.Emit(OpCodes.Ldarg_1);
                    // Header slot i sits at startOffset + 8 + 4 * i and receives offset -
                    // startOffset. For example, in a 3-property object the first value is recorded
                    // as 20.
                    il.Emit(OpCodes.Ldloc_1);
                    il.EmitLdc_I4(8 + (4 * i));
                    il.Emit(OpCodes.Add);
                    il.Emit(OpCodes.Ldarg_2);
                    il.Emit(OpCodes.Ldloc_1);
                    il.Emit(OpCodes.Sub);
                    // if no extra length properties, write at first time.
                    if (i == 0 && fieldBuildersWithoutLength.Count == 0)
                    {
                        // When every property is fixed size, the first slot uses WriteInt32 and
                        // its returned int is popped. All other slots use WriteInt32Unsafe, whose
                        // call leaves nothing to pop.
                        il.Emit(OpCodes.Call, ReflectionMethods.BinaryUtil_WriteInt32);
                        il.Emit(OpCodes.Pop);
                    }
                    else
                    {
                        il.Emit(OpCodes.Call, ReflectionMethods.BinaryUtil_WriteInt32Unsafe);
                    }

                    // offset += ((IZeroFormatter<T>)this.formatter).Serialize(ref bytes, offset, value.Id);
                    il.Emit(OpCodes.Ldarg_2);
                    // The stack before the call holds offset, this.field, ref bytes, offset and
                    // value.Property. The formatter's Serialize result is added to offset and
                    // stored back into argument 2.
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldfld, p.Item2);
                    il.Emit(OpCodes.Ldarg_1);
                    il.Emit(OpCodes.Ldarg_2);
                    il.Emit(OpCodes.Ldarg_3);
                    il.Emit(OpCodes.Callvirt, p.Item1.GetGetMethod());
                    il.Emit(OpCodes.Callvirt, p.Item3.Serialize);
                    il.Emit(OpCodes.Add);
                    il.Emit(OpCodes.Starg_S, (byte)2);
                }

                // return ObjectSegmentHelper.WriteSize(ref bytes, startOffset, offset, length)

                il.Emit(OpCodes.Ldarg_1);
                // WriteSize receives the start, the final offset and the last property index, and
                // its int becomes the method's return value.
                il.Emit(OpCodes.Ldloc_1);
                il.Emit(OpCodes.Ldarg_2);
                il.EmitLdc_I4(length);
                il.Emit(OpCodes.Call, ReflectionMethods.ObjectSegmentHelper_WriteSize);

                il.Emit(OpCodes.Ret);
            }

            // Deserialize
            {
                // Parameters come from TypeCache.DeserializeParTypes. Argument 1 is a ref byte[],
                // 2 is the offset, 3 is handed on to the proxy, and 4 is a ref int that receives
                // the size consumed.
                var deserializeMethodBuilder = builder.DefineMethod("Deserialize",
                    MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.Final,
                    objectType, TypeCache.DeserializeParTypes);
                deserializeMethodBuilder.DefineParameterNames(Names.Deserialize, Names.DeserializeAttributes);
                var il = deserializeMethodBuilder.GetILGenerator();

                il.DeclareLocal(TypeCache.ArraySegmentByteType); // var arraySegment

                var notNull = il.DefineLabel();

                // if(byteSize == -1) { length = 4; return null; }
                il.Emit(OpCodes.Ldarg_S, (byte)4);
                // The Int32 at offset is stored through argument 4 first. A value of -1 marks
                // null; in that case the size is rewritten to 4 and null is returned.
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldarg_2);
                il.Emit(OpCodes.Call, ReflectionMethods.BinaryUtil_ReadInt32);
                il.Emit(OpCodes.Stind_I4);
                il.Emit(OpCodes.Ldarg_S, (byte)4);
                il.Emit(OpCodes.Ldind_I4);
                il.Emit(OpCodes.Ldc_I4_M1);
                il.Emit(OpCodes.Bne_Un_S, notNull);
                il.Emit(OpCodes.Ldarg_S, (byte)4);
                il.Emit(OpCodes.Ldc_I4_4);
                il.Emit(OpCodes.Stind_I4);
                il.Emit(OpCodes.Ldnull);
                il.Emit(OpCodes.Ret);

                // var arraySegment = new ArraySegment<byte>(bytes, offset, length);
                il.MarkLabel(notNull);
                // Otherwise the stored Int32 is taken as the whole object's size, and the segment
                // spans that many bytes starting at offset.
                il.Emit(OpCodes.Ldloca_S, (byte)0);
                il.Emit(OpCodes.Ldarg_1);
                il.Emit(OpCodes.Ldind_Ref);
                il.Emit(OpCodes.Ldarg_2);
                il.Emit(OpCodes.Ldarg_S, (byte)4);
                il.Emit(OpCodes.Ldind_I4);
                il.Emit(OpCodes.Call, TypeCache.ArraySegmentByteCtor);

                var proxy = ProxyTypeCache.Instance.Get(resolverType, objectType);
                // The result is a proxy type from ProxyTypeCache that wraps the segment; the
                // values are not copied. On this path the proxy is constructed with argument 3 and
                // the segment.
                if (!resolverInfo.IsDataContract || !objectType.IsClass)
                {
                    // T result = new HogeFormatterProxy(resolver, arraySegment);
                    il.Emit(OpCodes.Ldarg_3);
                    il.Emit(OpCodes.Ldloc_0);
                    il.Emit(OpCodes.Newobj, proxy.GetConstructor(TypeCache.InitializeSegmentTypes));
                }
                else
                {
                    // For data-contract classes the proxy is created with
                    // FormatterServices.GetUninitializedObject, which runs no constructor.
                    // InitializeSegment is then called with the same two arguments, and Dup keeps
                    // the object on the stack so it can be returned.
                    il.Emit(OpCodes.Ldtoken, proxy);
                    il.EmitCall(OpCodes.Call, TypeCache.Type_GetTypeFromHandle_Method, null);
                    il.EmitCall(OpCodes.Call, TypeCache.FormatterServices_GetUninitializedObject_Method, null);
                    il.Emit(OpCodes.Castclass, proxy);
                    il.Emit(OpCodes.Dup);
                    il.Emit(OpCodes.Ldarg_3);
                    il.Emit(OpCodes.Ldloc_0);
                    il.Emit(OpCodes.Callvirt, proxy.GetMethod("InitializeSegment", TypeCache.InitializeSegmentTypes));
                }

                // return result;
                il.Emit(OpCodes.Ret);
            }

            // CreateType finishes the type, and no members can be added after this call.
            return builder.CreateType();
        }
    }
}

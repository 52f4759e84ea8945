/*
 * Supplies formatters that adjust DateTime values by DateTimeKind. DateTime gets a
 * DateTimeFormatter, other primitives and strings get none, and data-contract classes get a
 * Formatter<T> subclass built at runtime. CreateObjectFormatter picks the class's data-member
 * DateTime properties and checks their accessors. BuildObjectFormatter then emits a Convert
 * override into DynamicAssemblyHolder.Builder that passes each property through
 * Formatter<DateTime>.Default and writes the result back. The result is null whenever nothing
 * needs converting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.WCFExtensions.Behaviors.ObjectSubstitute.DateTimeFormatters {
    internal static class FormatterResolver {
        /// <summary>
        /// A new DateTimeFormatter is created on every DateTime call. Enums report their underlying
        /// integral type code, so they return null too.
        /// </summary>
        internal static object GetBuiltinFormatter(Type type) {
            switch (Type.GetTypeCode(type)) {
                case TypeCode.DateTime:
                    return new DateTimeFormatter();
                case TypeCode.Boolean:
                case TypeCode.Char:
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                case TypeCode.String:
                    return null;
                default:
                    // For a type marked InternalDataContract, the DataContract check is made on
                    // its base type instead. A matching type gets an emitted formatter, while a
                    // type without DataContract, such as Nullable<DateTime>, gets null.
                    return (type.HasAttribute<InternalDataContractAttribute>() ? type.BaseType : type).HasAttribute<DataContractAttribute>() ? CreateObjectFormatter(type) : null;
            }
        }

        /// <summary>
        /// This decides which properties CreateObjectFormatter keeps. Only a plain DateTime
        /// qualifies, so a DateTime? property (TypeCode.Object) is skipped.
        /// </summary>
        internal static bool HasBuiltinFormatter(Type type) {
            switch (Type.GetTypeCode(type)) {
                case TypeCode.DateTime:
                    return true;
                default:
                    return false;
            }
        }

        private sealed class EmittableProperty {
            public EmittableProperty(PropertyInfo propertyInfo) {
                PropertyInfo = propertyInfo;
            }

            public readonly PropertyInfo PropertyInfo;
            /// <summary>
            /// Marks a property whose type is the target type itself; such entries never get
            /// conversion code.
            /// </summary>
            public bool IsSelf;
        }

        private static object CreateObjectFormatter(Type type) {
            var targetTypeInfo = type;
            var targetIsClass = targetTypeInfo.IsClass;

            var properties = new List<EmittableProperty>();
            // Only classes are scanned, so a struct always ends with an empty list and a null
            // formatter.
            if (targetIsClass) {
                var holderPropertiesInfo = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                foreach (var propertyInfo in holderPropertiesInfo) {

                    var dataMemberAttribute = propertyInfo.GetAttribute<DataMemberAttribute>();
                    if (dataMemberAttribute == null) {
                        // An undecorated property with a virtual getter takes its DataMember from
                        // the nearest base type that declares a same-named property with that
                        // attribute. This lets overrides inherit the marking.
                        if (propertyInfo.GetGetMethod()?.IsVirtual ?? false) {
                            for (var nextTypeInfo = type.BaseType;
                                nextTypeInfo != null;
                                nextTypeInfo = nextTypeInfo.BaseType) {
                                var nextPropertyInfo = nextTypeInfo.GetProperty(propertyInfo.Name);
                                if (nextPropertyInfo == null) continue;
                                dataMemberAttribute = nextPropertyInfo.GetAttribute<DataMemberAttribute>();
                                if (dataMemberAttribute != null) break;
                            }
                        }
                    }

                    if (dataMemberAttribute != null) {
                        // Properties of the object's own type are marked IsSelf and are not
                        // emitted, so nested objects of the same type are left alone.
                        if (propertyInfo.PropertyType == type) {
                            properties.Add(new EmittableProperty(propertyInfo) { IsSelf = true });
                        } else {
                            // Non-DateTime members are dropped here, before the accessor check, so
                            // only kept properties must have usable accessors.
                            if (!HasBuiltinFormatter(propertyInfo.PropertyType))
                                continue;
                            properties.Add(new EmittableProperty(propertyInfo));
                        }

                        var outMethod = propertyInfo.GetGetMethod(true);
                        var inMethod = propertyInfo.GetSetMethod(true);

                        // If write as class, must have property accessor to call the method.
                        if (targetIsClass) {
                            // A protected accessor passes this check; BuildObjectFormatter reaches
                            // it through a delegate field.
                            if (outMethod == null || inMethod == null || outMethod.IsPrivate ||
                                inMethod.IsPrivate) {
                                throw new InvalidOperationException(
                                    "Public property must needs both public / protected get and set accessor " +
                                    type.Name + "." + propertyInfo.Name);
                            }
                        }
                    }
                }
            }
            // If no DateTime member was found, no type is emitted and null is returned.
            if (properties.Count == 0 || properties.All(p => p.IsSelf)) return null;
            #region IL code

            // create the dynamic code;
            var staticType = BuildObjectFormatter(type, properties);

            #endregion IL code
            // The emitted type has a public parameterless constructor, so Activator can create it.
            return Activator.CreateInstance(staticType);
        }
        

        private static Type BuildObjectFormatter(Type type, List<EmittableProperty> properties) {
            var baseType = typeof(Formatter<>).MakeGenericType(type);
            // The name comes from the full type name with dots replaced, so My.Ns.Order becomes
            // SelroLia.DOCs.WCF.ObjectSubstitute.My_Ns_Order$Converter.
            var typeBuilder = DynamicAssemblyHolder.Builder.DefineType(
                "SelroLia.DOCs.WCF.ObjectSubstitute." + type.FullName.Replace(".", "_") + "$Converter",
                TypeAttributes.Public,
                baseType
            );

            var defaultConstructorIL = typeBuilder.DefineConstructor(
                    MethodAttributes.Public | MethodAttributes.HideBySig,
                    CallingConventions.Standard,
                    Type.EmptyTypes
                ).GetILGenerator();
            // The constructor only forwards to the base parameterless constructor.
            defaultConstructorIL.Emit(OpCodes.Ldarg_0);
            defaultConstructorIL.Emit(OpCodes.Call, baseType.GetConstructor(Type.EmptyTypes));
            defaultConstructorIL.Emit(OpCodes.Ret);

            // The override receives the object and a DateTimeKind. It changes the object in place
            // and returns the same instance.
            var convertIL = typeBuilder.DefineMethod(
                    "Convert",
                    MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.Final,
                    type,
                    new[] { type, typeof(DateTimeKind) }
                ).GetILGenerator();

            // This records each non-public accessor so its delegate can be stored after
            // CreateType. Static fields of an unfinished TypeBuilder cannot be assigned.
            var accessors = new List<(string Name, Type Type, MethodInfo Accessor)>();

            // The emitted type may not call a protected getter or setter itself, so such an
            // accessor is called through a delegate kept in a static field of the emitted type.
            FieldBuilder DefineAccessorField(MethodInfo accessor, Type delegateType) {
                // A public accessor gets no field; the emitted code calls it directly.
                if (accessor.IsPublic) return null;
                // Fields are numbered by list count (accessor0, accessor1, …), which keeps their
                // names unique.
                var field = typeBuilder.DefineField("accessor" + accessors.Count, delegateType, FieldAttributes.Public | FieldAttributes.Static);
                accessors.Add((field.Name, delegateType, accessor));
                return field;
            }

            foreach (var property in properties) {
                if (property.IsSelf) continue;
                var propertyType = property.PropertyInfo.PropertyType;
                var formatterType = typeof(Formatter<>).MakeGenericType(propertyType);
                var getter = property.PropertyInfo.GetGetMethod(true);
                var setter = property.PropertyInfo.GetSetMethod(true);
                var getterField = DefineAccessorField(getter, typeof(Func<,>).MakeGenericType(type, propertyType));
                var setterField = DefineAccessorField(setter, typeof(Action<,>).MakeGenericType(type, propertyType));

                // The setter delegate is pushed first so it sits below its arguments for Invoke.
                // The sequence amounts to value.P = Formatter<P>.Default.Convert(value.P, kind).
                if (setterField != null) convertIL.Emit(OpCodes.Ldsfld, setterField);
                convertIL.Emit(OpCodes.Ldarg_1); // load 2nd arg of Convert method (ie. value)
                convertIL.Emit(OpCodes.Call, formatterType.GetProperty("Default").GetGetMethod());
                if (getterField != null) convertIL.Emit(OpCodes.Ldsfld, getterField);
                convertIL.Emit(OpCodes.Ldarg_1);
                // The call goes either to the getter itself or to Invoke on the delegate pushed
                // just before the instance.
                convertIL.Emit(OpCodes.Callvirt, getterField == null ? getter : getterField.FieldType.GetMethod("Invoke"));
                convertIL.Emit(OpCodes.Ldarg_2);
                convertIL.Emit(OpCodes.Callvirt, formatterType.GetMethod("Convert"));
                convertIL.Emit(OpCodes.Callvirt, setterField == null ? setter : setterField.FieldType.GetMethod("Invoke"));
            }

            // The argument object is returned after all properties have been rewritten.
            convertIL.Emit(OpCodes.Ldarg_1);
            convertIL.Emit(OpCodes.Ret);
            var converterType = typeBuilder.CreateType();

            foreach (var (name, delegateType, accessor) in accessors)
                converterType.GetField(name).SetValue(null, Delegate.CreateDelegate(delegateType, accessor));

            return converterType;
        }
    }
}

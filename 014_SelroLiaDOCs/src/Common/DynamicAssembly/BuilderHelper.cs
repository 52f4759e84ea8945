/*
 * Shared attribute sets and helpers for emitting types with Reflection.Emit. Constants cover
 * defining types, methods and fields. The helpers generate unique type names, look up constructors
 * on generic bases, emit a default constructor, name constructor and method parameters, and emit
 * compact ldarg instructions. Generated names are recorded in one static set, so each name
 * CreateClassName or CreateIntrefaceName returns differs from every earlier one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace SelroLia.DOCs.Common.DynamicAssembly
{
    public static class BuilderHelper
    {
        /// <summary>
        /// A public sealed class with automatic string formatting. BeforeFieldInit lets the runtime
        /// run the static initializer any time before the first static field access.
        /// </summary>
        public const TypeAttributes TypeSettings =
            TypeAttributes.Public |
            TypeAttributes.Sealed |
            TypeAttributes.AutoClass |
            TypeAttributes.BeforeFieldInit;

        /// <summary>
        /// Same as TypeSettings but without Public, so the type gets assembly visibility.
        /// </summary>
        public const TypeAttributes InternalTypeSettings =
            TypeAttributes.Sealed |
            TypeAttributes.AutoClass |
            TypeAttributes.BeforeFieldInit;

        /// <summary>
        /// Sets Public together with NestedPublic, so a nested type defined with it is publicly
        /// visible.
        /// </summary>
        public const TypeAttributes PrivateNestedTypeSettings =
            TypeAttributes.Public |
            TypeAttributes.NestedPublic |
            TypeAttributes.Sealed |
            TypeAttributes.AutoClass |
            TypeAttributes.BeforeFieldInit;

        /// <summary>
        /// ClassSemanticsMask carries the same bit as Interface, so this marks a public abstract
        /// interface type.
        /// </summary>
        public const TypeAttributes InterfaceSettings =
            TypeAttributes.Public |
            TypeAttributes.ClassSemanticsMask |
            TypeAttributes.Abstract |
            TypeAttributes.AutoClass;

        /// <summary>
        /// FamANDAssem and Family together make up the Public access value, so this gives a public
        /// instance method hidden by signature.
        /// </summary>
        public const MethodAttributes PublicMethod =
            MethodAttributes.FamANDAssem | MethodAttributes.Family |
            MethodAttributes.HideBySig;

        public const MethodAttributes PublicStaticMethod =
            MethodAttributes.FamANDAssem | MethodAttributes.Family |
            MethodAttributes.Static | MethodAttributes.HideBySig;

        public const MethodAttributes StaticConstructor =
            MethodAttributes.Private | MethodAttributes.Static | MethodAttributes.HideBySig |
            MethodAttributes.SpecialName | MethodAttributes.RTSpecialName;

        /// <summary>
        /// Virtual plus Final: the method overrides a base method but cannot be overridden further.
        /// </summary>
        public const MethodAttributes PublicOverrideMethod =
            MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final |
            MethodAttributes.Virtual | MethodAttributes.HideBySig;

        /// <summary>
        /// VtableLayoutMask equals NewSlot, so the method gets a new vtable slot. With Abstract,
        /// this is a bodiless interface member.
        /// </summary>
        public const MethodAttributes PublicInterfaceMethod =
            MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual | 
            MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask | MethodAttributes.Abstract;

        /// <summary>
        /// A sealed interface implementation: virtual in a new slot but Final.
        /// </summary>
        public const MethodAttributes PublicSealedInterfaceMethod =
            MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual | 
            MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask | MethodAttributes.Final;

        /// <summary>
        /// Adds SpecialName, the flag set on property accessor methods.
        /// </summary>
        public const MethodAttributes PublicSealedInterfaceGetProperty =
            MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual | 
            MethodAttributes.HideBySig | MethodAttributes.VtableLayoutMask | MethodAttributes.Final | 
            MethodAttributes.SpecialName;
        
        /// <summary>
        /// Family only, so the override is visible to derived types rather than public.
        /// </summary>
        public const MethodAttributes InternalOverrideMethod =
            MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual |
            MethodAttributes.HideBySig;

        public const MethodAttributes PrivateMethod = MethodAttributes.Private | MethodAttributes.HideBySig;
        public const FieldAttributes PrivateField = FieldAttributes.Private;
        public const FieldAttributes PrivateReadOnlyField = FieldAttributes.Private | FieldAttributes.InitOnly;
        public const BindingFlags PrivateFlags = BindingFlags.Instance | BindingFlags.NonPublic;


        /// <summary>
        /// Process-wide record of the names CreateName has already handed out.
        /// </summary>
        private static readonly HashSet<string> _typeNames = new HashSet<string>();

        /// <summary>
        /// Dots in the type's full name become underscores, and "$" separates it from the suffix.
        /// For example, module M, type A.B and suffix S give "M.A_B$S".
        /// </summary>
        public static string CreateClassName(string moduleName, Type type, string suffix)
            => CreateName(moduleName, type.FullName.Replace(".", "_"), "$", suffix);

        public static string CreateIntrefaceName(string moduleName, string typeName, string suffix)
            => CreateName(moduleName, typeName, "_", suffix);

        /// <summary>
        /// On a repeat, the counter starts at 2: a second request for "M.A_B$S" returns "M.A_B$S2",
        /// a third "M.A_B$S3".
        /// </summary>
        private static string CreateName(string moduleName, string typeName, string delimiter, string suffix)
        {
            var name = moduleName + "." + typeName + delimiter + suffix;
            if (_typeNames.Add(name)) return name;

            string firstName = name;
            int index = 1;
            do
            {
                ++index;
                name = firstName + index;
            }
            while (!_typeNames.Add(name));
            return name;
        }

        /// <summary>
        /// Finds the constructor with the given signature on baseType, then maps it onto
        /// baseGenericType through TypeBuilder.GetConstructor. The result is a constructor that
        /// emitted code can call on the constructed generic base.
        /// </summary>
        public static ConstructorInfo GetBaseGenericCtor(Type baseType, Type baseGenericType, BindingFlags bindingAttr, Type[] types)
        {
            var ctor = baseType.GetConstructor(bindingAttr, null, types, null);
            return TypeBuilder.GetConstructor(baseGenericType, ctor);
        }

        /// <summary>
        /// Emits a public parameterless constructor whose body loads this and calls baseType's
        /// parameterless instance constructor, public or not. baseType must have such a
        /// constructor.
        /// </summary>
        public static void BuildDefaultCtor(this TypeBuilder builder, Type baseType)
        {
            var ctorBuilder = builder.DefineConstructor(PublicMethod, CallingConventions.Standard,
                Type.EmptyTypes);
            var il = ctorBuilder.GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, baseType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null));
            il.Emit(OpCodes.Ret);
        }

        /// <summary>
        /// Parameter positions start at 1 because position 0 is the return value.
        /// </summary>
        public static void DefineParameterName(this ConstructorBuilder constructor, string name)
            => constructor.DefineParameter(1, ParameterAttributes.None, name);

        public static void DefineParameterNames(this ConstructorBuilder constructor, params string[] names)
        {
            for (var i = 0; i < names.Length; ++i)
                constructor.DefineParameter(i + 1, ParameterAttributes.None, names[i]);
        }

        public static void DefineParameterNames(this ConstructorBuilder constructor, string[] names, ParameterAttributes[] attributes)
        {
            for (var i = 0; i < names.Length; ++i)
                constructor.DefineParameter(i + 1, attributes[i], names[i]);
        }

        public static void DefineParameterName(this MethodBuilder method, string name)
            => method.DefineParameter(1, ParameterAttributes.None, name);

        public static void DefineParameterNames(this MethodBuilder method, params string[] names)
        {
            for (var i = 0; i < names.Length; ++i)
                method.DefineParameter(i + 1, ParameterAttributes.None, names[i]);
        }

        public static void DefineParameterNames(this MethodBuilder method, string[] names, ParameterAttributes[] attributes)
        {
            for (var i = 0; i < names.Length; ++i)
                method.DefineParameter(i + 1, attributes[i], names[i]);
        }

        /// <summary>
        /// Every parameter but the last is plain; the last, at position names.Length, is marked
        /// Optional.
        /// </summary>
        public static void DefineParameterNamesWithLastOptional(this MethodBuilder method, params string[] names)
        {
            for (var i = 0; i < names.Length - 1; ++i)
                method.DefineParameter(i + 1, ParameterAttributes.None, names[i]);
            method.DefineParameter(names.Length, ParameterAttributes.Optional, names[names.Length - 1]);
        }

        /// <summary>
        /// Indexes 0 to 3 use the short dedicated opcodes. Others use ldarg.s with the index cast
        /// to a byte, so they must fit in 0..255.
        /// </summary>
        public static void EmitLdarg(this ILGenerator il, int index)
        {
            switch (index)
            {
                case 0: il.Emit(OpCodes.Ldarg_0); break;
                case 1: il.Emit(OpCodes.Ldarg_1); break;
                case 2: il.Emit(OpCodes.Ldarg_2); break;
                case 3: il.Emit(OpCodes.Ldarg_3); break;
                default: il.Emit(OpCodes.Ldarg_S, (byte)index); break;
            }
        }
    }
}

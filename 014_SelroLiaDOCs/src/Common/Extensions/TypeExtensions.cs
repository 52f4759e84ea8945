using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common.Extensions
{
    public static class TypeExtensions
    {
        /// <summary>
        /// True for Nullable&lt;T&gt; (int?, DateTime?...), false for every other type.
        /// </summary>
        public static bool IsNullable( this Type type )
        {
            return type != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        /// <summary>
        /// True when the type is T, derives from T or implements T; false for a null type.
        /// </summary>
        public static bool IsInherit<T>( this Type type )
        {
            return type != null && typeof(T).IsAssignableFrom(type);
        }

        /// <summary>
        /// The most derived class that all the given types are or derive from (null types are
        /// skipped); null when there are none. Types with no common class but object give object.
        /// </summary>
        public static Type GetCommonType( this IEnumerable<Type> types )
        {
            Type common = null;
            foreach (var type in types.Where(t => t != null))
            {
                if (common == null)
                {
                    common = type;
                    continue;
                }

                while (common != null && !common.IsAssignableFrom(type))
                    common = common.BaseType;

                if (common == null)
                    return typeof(object);
            }

            return common;
        }

        /// <summary>
        /// The type's name as C# writes it, without namespace: "Int32", "Int32?", "Byte[]",
        /// "List<String>".
        /// </summary>
        public static string GetDisplayName( this Type type )
        {
            if (type.IsArray)
                return type.GetElementType().GetDisplayName() + "[" + new string(',', type.GetArrayRank() - 1) + "]";

            if (type.IsNullable())
                return Nullable.GetUnderlyingType(type).GetDisplayName() + "?";

            if (!type.IsGenericType)
                return type.Name;

            var name = type.Name;
            var tick = name.IndexOf('`');
            if (tick >= 0)
                name = name.Substring(0, tick);

            return name + "<" + string.Join(", ", Array.ConvertAll(type.GetGenericArguments(), argument => argument.GetDisplayName())) + ">";
        }

        /// <summary>
        /// True when the type is baseType, derives from it or implements it. An open generic
        /// baseType (List&lt;&gt;, IEnumerable&lt;&gt;) matches any of its constructed forms.
        /// </summary>
        public static bool IsInherit( this Type type, Type baseType )
        {
            if (type == null || baseType == null)
                return false;

            if (baseType.IsAssignableFrom(type))
                return true;

            if (!baseType.IsGenericTypeDefinition)
                return false;

            for (var current = type; current != null; current = current.BaseType)
            {
                if (current.IsGenericType && current.GetGenericTypeDefinition() == baseType)
                    return true;
            }

            return baseType.IsInterface && type.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == baseType);
        }

        /// <summary>
        /// The type's name as Type.GetType reads it back, without spaces: the full name followed by
        /// the assembly's simple name (left out for the framework's core types), generic arguments
        /// named the same way.
        /// </summary>
        public static string GetCompressedTypeName( this Type type )
        {
            var name = type.IsGenericType && !type.IsGenericTypeDefinition
                ? type.GetGenericTypeDefinition().FullName + "[" + string.Join(",", type.GetGenericArguments().Select(argument => "[" + argument.GetCompressedTypeName() + "]")) + "]"
                : type.FullName;

            return type.Assembly == typeof(object).Assembly ? name : name + "," + type.Assembly.GetName().Name;
        }
    }
}

using System;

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
    }
}

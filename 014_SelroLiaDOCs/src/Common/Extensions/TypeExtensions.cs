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
    }
}

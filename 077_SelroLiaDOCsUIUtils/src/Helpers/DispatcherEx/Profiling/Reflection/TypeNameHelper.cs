/*
 * Produces short C# style type names. Eight built-in numeric and boolean types get their keyword;
 * every other type falls back to its bare Type.Name with any arity suffix removed.
 */
using System;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling.Reflection
{
    internal static class TypeNameHelper
    {
        public static string GetTextForTypeWithoutGenericPostfix(Type type)
        {
            if (type.IsGenericTypeDefinition || type.IsConstructedGenericType)
            {
                // The backtick starts the arity suffix, so Dictionary`2 becomes Dictionary; a name
                // without one is returned unchanged.
                var postfixIndex = type.Name.IndexOf('`');
                return postfixIndex >= 0 ? type.Name.Substring(0, postfixIndex) : type.Name;
            }

            return type.Name;
        }

        public static string GetTextForType(this Type type)
        {
            if (type == typeof(long))
                return "long";

            if (type == typeof(int))
                return "int";

            if (type == typeof(short))
                return "short";

            if (type == typeof(byte))
                return "byte";

            if (type == typeof(double))
                return "double";

            if (type == typeof(float))
                return "float";

            if (type == typeof(decimal))
                return "decimal";

            if (type == typeof(bool))
                return "bool";

            // Types not listed above, such as string, print by their CLR name, for example String.
            return GetTextForTypeWithoutGenericPostfix(type);
        }
    }
}

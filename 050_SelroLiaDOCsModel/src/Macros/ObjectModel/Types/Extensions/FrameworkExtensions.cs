/*
 * Produces readable type and method names in C# or Visual Basic syntax. GetDisplayName for types
 * and GetDisplayFullName both route through GetTypeDisplayName, which unwraps Nullable<T> to add a
 * trailing '?', uses C# keywords for primitive types only in the short C# form, and rebuilds
 * generic argument lists recursively in the chosen language's syntax.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions
{
	public static class FrameworkExtensions
	{
        public static string GetDisplayNamespace(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            // int? reports System, the namespace of int, so nullable types report their underlying
            // type's namespace.
            if (type.IsNullableType())
                type = type.GetGenericArguments()[0];

            return type.Namespace;
        }

        private static bool IsNullableType(this Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        public static string GetDisplayName(this Type type, ProgrammingLanguage language = ProgrammingLanguage.VisualCSharp)
        {
            return GetTypeDisplayName(type, language, true);
        }

        /// <summary>
        /// Appends generic method arguments, e.g. Select&lt;int&gt; in C# or Select(Of Int32) in
        /// Visual Basic; any other language throws NotSupportedException.
        /// </summary>
        public static string GetDisplayName(this MethodInfo type, ProgrammingLanguage language)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            var result = type.Name;

            if (type.IsGenericMethod)
            {
                string pattern;
                switch (language)
                {
                    case ProgrammingLanguage.VisualBasic:
                        pattern = "(Of {0})";
                        break;
                    case ProgrammingLanguage.VisualCSharp:
                        pattern = "<{0}>";
                        break;
                    default:
                        throw new NotSupportedException();
                }

                result += String.Format(pattern, String.Join(", ", type.GetGenericArguments().Select(t => t.GetDisplayName(language))));
            }

            return result;
        }

        public static string GetDisplayFullName(this Type type, ProgrammingLanguage language = ProgrammingLanguage.VisualCSharp)
        {
            return GetTypeDisplayName(type, language, false);
        }

        private static string GetTypeDisplayName(Type type, ProgrammingLanguage language, bool isShort)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            bool isNullable = type.IsNullableType();
            if (isNullable)
                type = type.GetGenericArguments()[0];

            string result = null;
            // Keyword names are tried only for short names; full names always use the CLR name,
            // e.g. System.Int32.
            if (isShort)
                result = GetSimpleName(type, language);

            if (result == null)
            {
                result = isShort ? type.Name : type.FullName;

                // Visual Basic writes arrays with parentheses, so Int32[] becomes Int32().
                if (language == ProgrammingLanguage.VisualBasic && result.EndsWith("[]"))
                    result = result.Substring(0, result.Length - 2) + "()";

                // A trailing '&' marks a by-ref type and is dropped, so a ref int parameter shows
                // as Int32.
                if (result.EndsWith("&"))
                    result = result.Substring(0, result.Length - 1);

                if (type.IsGenericType)
                {
                    // Generic CLR names carry a backtick arity suffix, as in List`1, which is cut
                    // before the argument list is appended; for full names this also cuts the
                    // bracketed argument list the CLR name carries.
                    int tickIndex = result.IndexOf('`');
                    if (tickIndex > -1)
                        result = result.Substring(0, tickIndex);

                    string pattern;
                    switch (language)
                    {
                        case ProgrammingLanguage.VisualBasic:
                            pattern = "(Of {0})";
                            break;
                        case ProgrammingLanguage.VisualCSharp:
                            pattern = "<{0}>";
                            break;
                        default:
                            throw new NotSupportedException();
                    }

                    // Arguments keep the same short or full mode, so List<int?> in short C# form
                    // becomes "List<int?>" and in Visual Basic "List(Of Int32?)".
                    result += String.Format(pattern, String.Join(", ", type.GetGenericArguments().Select(t => GetTypeDisplayName(t, language, isShort))));
                }
            }

            if (isNullable)
                result += "?";

            return result;
        }

        private static string GetSimpleName(Type type, ProgrammingLanguage language)
        {
            // Only C# has keyword names here; Visual Basic always falls back to CLR names such as
            // Int32.
            if (language == ProgrammingLanguage.VisualCSharp)
            {
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Boolean: return "bool";
                    case TypeCode.Char: return "char";
                    case TypeCode.SByte: return "sbyte";
                    case TypeCode.Byte: return "byte";
                    case TypeCode.Int16: return "short";
                    case TypeCode.UInt16: return "ushort";
                    case TypeCode.Int32: return "int";
                    case TypeCode.UInt32: return "uint";
                    case TypeCode.Int64: return "long";
                    case TypeCode.UInt64: return "ulong";
                    case TypeCode.Single: return "float";
                    case TypeCode.Double: return "double";
                    case TypeCode.Decimal: return "decimal";
                    case TypeCode.String: return "string";
                }
            }

            return null;
        }

        public static string GetFormattedName(this Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            var name = type.GetDisplayName();
            // Non-generic types whose namespace starts with SelroLia, in any case, are split into
            // words, so AccessGroup becomes "Access group"; all other types keep their display
            // name.
            if (type.IsGenericType || !type.GetDisplayNamespace().StartsWith("SelroLia", StringComparison.OrdinalIgnoreCase))
                return name;

            // The first character is kept as is, and each later upper-case letter becomes a space
            // followed by its lower-case form.
            var str = new StringBuilder(name.Length).Append(name[0]);
            for (int i = 1; i < name.Length; i++)
            {
                var ch = name[i];
                if (char.IsLetter(ch) && char.IsUpper(ch))
                    str.Append(' ').Append(char.ToLowerInvariant(ch));
                else
                    str.Append(ch);
            }
            return str.ToString();
        }
	}
}

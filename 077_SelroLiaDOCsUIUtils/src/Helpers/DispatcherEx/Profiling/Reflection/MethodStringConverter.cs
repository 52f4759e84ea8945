/*
 * Renders a method as a readable signature string, for example Namespace.Type.Name<T>(this
 * List<int> items, bool flag = true). Methods go through MethodAnalyzer.Convert and are then
 * written by WriteMethod, which formats each parameter and walks the type tree through
 * GetTextForType. The return type is not part of the text.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Common;
using System.Reflection;
using System.Text;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling.Reflection
{
    internal static class MethodStringConverter
    {
        /// <summary>
        /// Constructors print as the declaring type's full name followed by empty parentheses,
        /// without their parameters. Any other MethodBase kind throws ArgumentOutOfRangeException.
        /// </summary>
        public static string MethodToString(MethodBase method)
        {
            switch (method)
            {
                case ConstructorInfo info:
                    return info.DeclaringType?.FullName + "()";
                case MethodInfo info:
                    return MethodToString(info);
                default:
                    throw new ArgumentOutOfRangeException(nameof(method));
            }
        }

        private static string MethodToString(MethodInfo method)
        {
            var info = MethodAnalyzer.Convert(method);
            var result = new StringBuilder();
            WriteMethod(result, info);
            return result.ToString();
        }

        private static void WriteMethod(StringBuilder result, ExtensionMethodTemplateInfo method)
        {
            // The declaring type uses FullName, namespace included, while types inside the
            // signature get short names from TypeNameHelper.
            result.Append(method.MethodInfo.DeclaringType?.FullName);
            result.Append("." + method.Name);
            if (method.Generics.Length > 0)
                result.Append("<" + method.Generics.Select(GetTextForType).Join(",") + ">");

            result.Append("(");
            result.Append(method.Parameters.Select(GetTextForParameter).Join(", "));
            result.Append(")");
        }

        private static string GetTextForParameter(ExtensionMethodTemplateParameterInfo parameter)
        {
            var argumentWriter = GetTextForType(parameter.Type) + " " + parameter.Name;
            // The prefix goes in front of the type, giving text such as this List<int> items.
            if (parameter.IsThis)
                argumentWriter = "this " + argumentWriter;

            if (parameter.HasDefaultValue)
                argumentWriter += " = " + GetTextForDefaultValue(parameter.DefaultValue);

            return argumentWriter;
        }

        /// <summary>
        /// Booleans are lowercased, so True becomes true as in C# source; null becomes the literal
        /// null; other values use their own ToString.
        /// </summary>
        private static string GetTextForDefaultValue(object value)
        {
            switch (value)
            {
                case bool _:
                    return value.ToString().ToLower();
                case null:
                    return "null";
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// Order matters: the named-tuple case must come before the plain tuple case, and both
        /// before the general Composite case, since all three match Composite nodes. For example, a
        /// merged (int, bool) prints as (int,bool) rather than ValueTuple&lt;int,bool&gt;.
        /// </summary>
        private static string GetTextForType(TypeTemplateInfo type)
        {
            switch (type.Kind)
            {
                case TypeTemplateInfo.TypeKind.Simple:
                    return type.Type.GetTextForType();
                case TypeTemplateInfo.TypeKind.GenericArgument:
                    return type.GenericName;
                case TypeTemplateInfo.TypeKind.Composite when type.IsValueTuple && type.TupleElementNames != null:
                    return "(" + type.CompositeSubtypes.Select((x, i) => GetTextForType(x) + " " + type.TupleElementNames[i]).Join(",") + ")";
                case TypeTemplateInfo.TypeKind.Composite when type.IsValueTuple:
                    return "(" + type.CompositeSubtypes.Select((x, i) => GetTextForType(x)).Join(",") + ")";
                case TypeTemplateInfo.TypeKind.Composite:
                    return type.Type.GetTextForType() + "<" + type.CompositeSubtypes.Select(GetTextForType).Join(",") + ">";
                case TypeTemplateInfo.TypeKind.Array:
                    return GetTextForType(type.CompositeSubtypes[0]) + "[]";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}

/*
 * Invokes a member of MacroProvider named by a dotted path, passing arguments supplied as
 * name/value pairs. The path is resolved by reflection starting from a provider built on the macro
 * context. Each argument is converted to its parameter's type, with reference objects rebuilt from
 * text paths, before the resolved method is invoked on the object reached through the path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Internal.Macros
{
    internal static class MacroProxyExecutor
    {
        public static void Run(MacroContext context, string method, Dictionary<string, object?> methodParameters)
        {
            var (target, info) = GetRunMethod(new MacroProviderImpl(context), method);
            var parameters = GetRunParameters(context, info, methodParameters);

            info.Invoke(target, parameters);
        }

        /// <summary>
        /// Each segment is looked up on the current type. Properties are evaluated, and both the
        /// object and the type advance to the property's value. A method segment only advances the
        /// type, so the invocation target stays the last property value. Example:
        /// "Documents.Create" invokes Create on provider.Documents. An unknown segment, or a path
        /// ending on a property, throws.
        /// </summary>
        private static (object, MethodInfo) GetRunMethod(object obj, string method)
        {
            Type type = typeof(MacroProvider);
            MemberInfo? target = null;

            foreach (var name in method.Split('.'))
            {
                // Only the first member with that name is taken, so among overloads the first one
                // reflection returns is used.
                target = type.GetMember(name).FirstOrDefault();

                if (target is PropertyInfo property)
                {
                    obj = property.GetGetMethod()!.Invoke(obj, null)!;
                    type = property.PropertyType;
                }
                else if (target is MethodInfo methodInfo)
                {
                    type = methodInfo.ReturnType;
                }
                else
                {
                    type = null!;
                    break;
                }
            }

            return (obj, target as MethodInfo ?? throw new InvalidOperationException(nameof(method)));
        }

        /// <summary>
        /// Entries are matched to parameters by position in the dictionary's enumeration order, and
        /// each key must equal the name at that position or an exception is thrown. Trailing
        /// parameters with no entry are left null.
        /// </summary>
        private static object?[] GetRunParameters(MacroContext context, MethodInfo method, Dictionary<string, object?> methodParameters)
        {
            var parameters = method.GetParameters();
            var result = new object?[parameters.Length];
            var index = 0;

            foreach (var parameter in methodParameters)
            {
                var methodParameter = parameters[index];

                if (parameter.Key != methodParameter.Name)
                {
                    throw new InvalidOperationException("Invalid parameter name " + parameter.Key + " -> " + methodParameter.Name);
                }

                result[index] = ConvertValue(context, methodParameter.ParameterType, parameter.Value);

                index++;
            }

            return result;
        }

        /// <summary>
        /// Null becomes the default value of the target type, and a value that already has the
        /// exact type is returned as is. Reference object parameters are rebuilt from path strings,
        /// lists come from an object array of such strings, and anything else goes through the
        /// generic Convert helper.
        /// </summary>
        private static object? ConvertValue(MacroContext context, Type type, object? value)
        {
            if (value == null)
            {
                return type.GetDefaultValue();
            }

            var valueType = value.GetType();

            if (type == valueType)
            {
                return value;
            }

            var defaultType = AccessorManager.GetDefaultSupportedType(type);

            switch (defaultType)
            {
                case DefaultSupportedType.ReferenceObject:
                    return RefObj.CreateInstance(GetObject(context, value.ToString()!), context);

                case DefaultSupportedType.ReferenceObjectList:
                    return RefObjList.CreateInstance(((object[])value).Select(s => GetObject(context, s.ToString()!)), context);

                default:
                    return value.Convert(type, true);
            }
        }

        private static ReferenceObject GetObject(MacroContext context, string path)
        {
            // Expected form is "<reference>^<guid>". The first part selects the reference through
            // the context, and Guid.Parse throws if the second part is not a valid guid.
            var items = path.Split('^');

            return context.GetReference(items[0]).Find(Guid.Parse(items[1]));
        }
    }
}

/*
 * Immutable description of one parameter of a method template: name, template type, whether it is
 * the extension's this parameter, its default value, the reflected ParameterInfo and a cast kind.
 * Changes are made by copying through SetType or SetCastType.
 */
using System.Reflection;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling.Reflection
{
    internal class ExtensionMethodTemplateParameterInfo
    {
        public readonly string Name;
        public readonly TypeTemplateInfo Type;
        public readonly bool IsThis;
        public readonly object DefaultValue;
        public readonly bool HasDefaultValue;
        public readonly ParameterCastType ParameterCastType;
        public readonly ParameterInfo ParameterInfo;


        /// <summary>
        /// HasDefaultValue is kept separate from DefaultValue because a null DefaultValue cannot by
        /// itself tell "no default" from "default is null"; the cast kind defaults to None.
        /// </summary>
        public ExtensionMethodTemplateParameterInfo(string name, TypeTemplateInfo type, bool isThis, object defaultValue, bool hasDefaultValue, ParameterInfo parameterInfo, ParameterCastType parameterCastType = ParameterCastType.None)
        {
            Name = name;
            Type = type;
            IsThis = isThis;
            DefaultValue = defaultValue;
            HasDefaultValue = hasDefaultValue;
            ParameterInfo = parameterInfo;
            ParameterCastType = parameterCastType;
        }


        /// <summary>
        /// Returns a copy with only the type replaced; this instance is left unchanged.
        /// </summary>
        public ExtensionMethodTemplateParameterInfo SetType(TypeTemplateInfo type)
        {
            return new ExtensionMethodTemplateParameterInfo(Name, type, IsThis, DefaultValue, HasDefaultValue, ParameterInfo, ParameterCastType);
        }

        public ExtensionMethodTemplateParameterInfo SetCastType(ParameterCastType parameterCastType)
        {
            return new ExtensionMethodTemplateParameterInfo(Name, Type, IsThis, DefaultValue, HasDefaultValue, ParameterInfo, parameterCastType);
        }
    }
}

using System.Reflection;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling.Reflection
{
    /// <summary>
    /// Информация об параметре
    /// </summary>
   internal sealed class ExtensionMethodTemplateParameterInfo
    {
        /// <summary>
        /// Тип параметра
        /// </summary>
        public TypeTemplateInfo Type { get; private set; }
        /// <summary>
        /// Имя параметра
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Является this, первым параметром
        /// </summary>
        public bool IsThis { get; private set; }
        /// <summary>
        /// Есть значение по умолчанию
        /// </summary>
        public bool HasDefaultValue { get; private set; }
        /// <summary>
        /// Значение по умолчанию
        /// </summary>
        public object DefaultValue { get; private set; }
        /// <summary>
        /// Инфо
        /// </summary>
        public ParameterInfo ParameterInfo { get; private set; }

        /// <summary>
        /// The last argument is accepted but not stored; every value passed to it here is
        /// ParameterCastType.None.
        /// </summary>
        public ExtensionMethodTemplateParameterInfo(string name, TypeTemplateInfo type, bool isThis, object defaultValue, bool hasDefaultValue, ParameterInfo parameterInfo, ParameterCastType parameterCastType)
        {
            Type= type;
            Name = name;
            IsThis = isThis;
            DefaultValue = defaultValue;
            HasDefaultValue = hasDefaultValue;
            ParameterInfo = parameterInfo;
        }
    }
}

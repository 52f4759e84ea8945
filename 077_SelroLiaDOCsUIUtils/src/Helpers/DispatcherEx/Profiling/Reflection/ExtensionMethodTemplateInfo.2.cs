using System.Reflection;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling.Reflection
{
    /// <summary>
    /// Инфо о шаблоне метода расширения.
    /// </summary>
   internal sealed class ExtensionMethodTemplateInfo
    {
        /// <summary>
        /// Возвращаемое значение
        /// </summary>
        public TypeTemplateInfo ReturnType { get; private set; }
        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Параметры
        /// </summary>
        public ExtensionMethodTemplateParameterInfo[] Parameters { get; private set; }
        /// <summary>
        /// Имена установленных генериков
        /// </summary>
        public TypeTemplateInfo[] Generics { get; private set; }
        /// <summary>
        /// Имена объявленных генериков
        /// </summary>
        public TypeTemplateInfo[] GenericDeclaraions { get; private set; }
        /// <summary>
        /// Исходный метод
        /// </summary>
        public MethodInfo MethodInfo { get; private set; }

        /// <summary>
        /// Generics and genericDeclaraions are stored separately, but MethodAnalyzer.Convert passes
        /// the same array for both, so the two properties share one instance.
        /// </summary>
        public ExtensionMethodTemplateInfo(string name, TypeTemplateInfo returnType, ExtensionMethodTemplateParameterInfo[] parameters, TypeTemplateInfo[] generics, TypeTemplateInfo[] genericDeclaraions, MethodInfo methodInfo)
        {
            Name = name;
            ReturnType = returnType;
            Parameters = parameters;
            Generics = generics;
            GenericDeclaraions = genericDeclaraions;
            // The source method is kept so tuple element names can later be read from its return
            // parameter attributes.
            MethodInfo = methodInfo;
        }
    }
}

/*
 * Immutable description of one method template: its name, target name, return type, parameters,
 * generic arguments, XML doc text and reflected MethodInfo. Each Set or Rename call returns a new
 * instance with one value replaced and the rest copied, so it can be shared freely. The arrays are
 * passed by reference, so copies share the same array objects.
 */
using System.Reflection;

namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling.Reflection
{
    /// <summary>
    /// Информация о шаблоне метода.
    /// </summary>
    internal class ExtensionMethodTemplateInfo
    {
        public readonly string Name;
        public readonly string TargetName;
        public readonly TypeTemplateInfo ReturnType;
        public readonly ExtensionMethodTemplateParameterInfo[] Parameters;
        public readonly TypeTemplateInfo[] Generics;
        public readonly TypeTemplateInfo[] TargetGenerics;
        public readonly string XmlDoc;
        public readonly MethodInfo MethodInfo;
        public readonly bool NeedReturnCast;
        public readonly TypeTemplateInfo ReturnCustType;


        /// <summary>
        /// Public entry point: TargetName starts equal to name, XmlDoc and ReturnCustType start
        /// null, and NeedReturnCast starts false.
        /// </summary>
        public ExtensionMethodTemplateInfo(string name, TypeTemplateInfo returnType, ExtensionMethodTemplateParameterInfo[] parameters, TypeTemplateInfo[] generics, TypeTemplateInfo[] targetGenerics, MethodInfo info)
            : this(name, name, returnType, parameters, generics, targetGenerics, null, info, false, null)
        {
        }

        /// <summary>
        /// Private so that NeedReturnCast and ReturnCustType can be set only through SetReturnCust,
        /// while TargetName and XmlDoc come from the public constructor and the other copy methods.
        /// </summary>
        private ExtensionMethodTemplateInfo(string name, string targetName, TypeTemplateInfo returnType, ExtensionMethodTemplateParameterInfo[] parameters, TypeTemplateInfo[] generics, TypeTemplateInfo[] targetGenerics, string xmlDoc, MethodInfo methodInfo, bool needReturnCast, TypeTemplateInfo returnCustType)
        {
            Name = name;
            ReturnType = returnType;
            Parameters = parameters;
            Generics = generics;
            TargetGenerics = targetGenerics;
            XmlDoc = xmlDoc;
            MethodInfo = methodInfo;
            TargetName = targetName;
            NeedReturnCast = needReturnCast;
            ReturnCustType = returnCustType;
        }


        public ExtensionMethodTemplateInfo SetXmlDoc(string xmlDoc)
        {
            return new ExtensionMethodTemplateInfo(Name, TargetName, ReturnType, Parameters, Generics, TargetGenerics, xmlDoc, MethodInfo, NeedReturnCast, ReturnCustType);
        }

        /// <summary>
        /// Changes only Name and keeps TargetName, so renaming a template built as "Foo" to "Foo2"
        /// gives Name "Foo2" and TargetName still "Foo".
        /// </summary>
        public ExtensionMethodTemplateInfo Rename(string newName)
        {
            return new ExtensionMethodTemplateInfo(newName, TargetName, ReturnType, Parameters, Generics, TargetGenerics, XmlDoc, MethodInfo, NeedReturnCast, ReturnCustType);
        }

        public ExtensionMethodTemplateInfo SetReturnType(TypeTemplateInfo returnType)
        {
            return new ExtensionMethodTemplateInfo(Name, TargetName, returnType, Parameters, Generics, TargetGenerics, XmlDoc, MethodInfo, NeedReturnCast, ReturnCustType);
        }

        /// <summary>
        /// Besides storing the type, this turns NeedReturnCast on; the other copy methods carry the
        /// flag over unchanged, so once set it stays true down the chain of copies.
        /// </summary>
        public ExtensionMethodTemplateInfo SetReturnCust(TypeTemplateInfo returnCustType)
        {
            return new ExtensionMethodTemplateInfo(Name, TargetName, ReturnType, Parameters, Generics, TargetGenerics, XmlDoc, MethodInfo, true, returnCustType);
        }

        public ExtensionMethodTemplateInfo SetParameters(ExtensionMethodTemplateParameterInfo[] parameters)
        {
            return new ExtensionMethodTemplateInfo(Name, TargetName, ReturnType, parameters, Generics, TargetGenerics, XmlDoc, MethodInfo, NeedReturnCast, ReturnCustType);
        }
    }
}

namespace SelroLia.DOCs.ServerProfiler.Common.Knowledgebase.Resources {
    /// <summary>
    ///   Класс ресурса со строгим типом для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class MethodsResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MethodsResources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelroLia.DOCs.ServerProfiler.Common.Knowledgebase.Resources.MethodsResources", typeof(MethodsResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгим типом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string CheckIn {
            get {
                return ResourceManager.GetString("CheckIn", resourceCulture);
            }
        }
        
        internal static string CheckOut {
            get {
                return ResourceManager.GetString("CheckOut", resourceCulture);
            }
        }
        
        internal static string Connect {
            get {
                return ResourceManager.GetString("Connect", resourceCulture);
            }
        }
        
        internal static string GetClientViews {
            get {
                return ResourceManager.GetString("GetClientViews", resourceCulture);
            }
        }
        
        internal static string GetComplexHierarchyObjects {
            get {
                return ResourceManager.GetString("GetComplexHierarchyObjects", resourceCulture);
            }
        }
        
        internal static string GetConfigurations {
            get {
                return ResourceManager.GetString("GetConfigurations", resourceCulture);
            }
        }
        
        internal static string GetLinkedObjects {
            get {
                return ResourceManager.GetString("GetLinkedObjects", resourceCulture);
            }
        }
        
        internal static string GetObjects {
            get {
                return ResourceManager.GetString("GetObjects", resourceCulture);
            }
        }
        
        internal static string GetParameterGroup {
            get {
                return ResourceManager.GetString("GetParameterGroup", resourceCulture);
            }
        }
        
        internal static string GetReferenceCatalog {
            get {
                return ResourceManager.GetString("GetReferenceCatalog", resourceCulture);
            }
        }
        
        internal static string GetSimpleHierarchyObjects {
            get {
                return ResourceManager.GetString("GetSimpleHierarchyObjects", resourceCulture);
            }
        }
        
        internal static string UndoCheckOut {
            get {
                return ResourceManager.GetString("UndoCheckOut", resourceCulture);
            }
        }
    }
}

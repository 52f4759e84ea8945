namespace SelroLia.DOCs.NLog.Extensions.Properties {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelroLia.DOCs.NLog.Extensions.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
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

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Приложение {0} запущено".
        /// </summary>
        internal static string appStarted {
            get {
                return ResourceManager.GetString("appStarted", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Папка протоколов: {0}".
        /// </summary>
        internal static string logFolder {
            get {
                return ResourceManager.GetString("logFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Версия .NET Framework: {0}".
        /// </summary>
        internal static string netVersion {
            get {
                return ResourceManager.GetString("netVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Настройки протоколирования:".
        /// </summary>
        internal static string logSettings {
            get {
                return ResourceManager.GetString("logSettings", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на "Приложение завершено".
        /// </summary>
        internal static string appFinished {
            get {
                return ResourceManager.GetString("appFinished", resourceCulture);
            }
        }
    }
}

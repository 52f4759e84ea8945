namespace SelroLia.DOCs.EventService.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, использованного этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelroLia.DOCs.EventService.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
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
        ///   Ищет локализованную строку, похожую на Autostart.
        /// </summary>
        internal static string AutoStart {
            get {
                return ResourceManager.GetString("AutoStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на SelroLia DOCs Event Server started.
        /// </summary>
        internal static string EventServerStarted {
            get {
                return ResourceManager.GetString("EventServerStarted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на SelroLia DOCs Event Server stoped.
        /// </summary>
        internal static string EventServerStoped {
            get {
                return ResourceManager.GetString("EventServerStoped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Provides server events.
        /// </summary>
        internal static string EventServiceDescription {
            get {
                return ResourceManager.GetString("EventServiceDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на You are appointed executor of the project task. Below is the description of the project task:&lt;br&gt;&lt;a href=&quot;{0}&quot;&gt;{1}&lt;/a&gt;&lt;p&gt;{2}&lt;/p&gt;.
        /// </summary>
        internal static string ProjectTaskBody {
            get {
                return ResourceManager.GetString("ProjectTaskBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на You have been appointed executor of a project task.
        /// </summary>
        internal static string ProjectTaskSubject {
            get {
                return ResourceManager.GetString("ProjectTaskSubject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на You are appointed executor of the work task #{0} of the project &quot;{1}&quot;. Below is the description of the project task:&lt;br&gt;&lt;a href=&quot;{2}&quot;&gt;{3}&lt;/a&gt;&lt;p&gt;{4}&lt;/p&gt;.
        /// </summary>
        internal static string ProjectWorkTaskBody {
            get {
                return ResourceManager.GetString("ProjectWorkTaskBody", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на You have been appointed as the executor of the work task #{0} of the project &quot;{1}&quot;.
        /// </summary>
        internal static string ProjectWorkTaskSubject {
            get {
                return ResourceManager.GetString("ProjectWorkTaskSubject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Error of event service initialization..
        /// </summary>
        internal static string ServiceInitializationError {
            get {
                return ResourceManager.GetString("ServiceInitializationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Internal service error.
        /// </summary>
        internal static string ServiceStopError {
            get {
                return ResourceManager.GetString("ServiceStopError", resourceCulture);
            }
        }
    }
}

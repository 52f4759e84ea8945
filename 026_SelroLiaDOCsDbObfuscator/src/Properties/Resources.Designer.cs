namespace SelroLia.DOCs.DbObfuscator.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и перезапустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelroLia.DOCs.DbObfuscator.Properties.Resources", typeof(Resources).Assembly);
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
        ///   Ищет локализованную строку, похожую на Выполнена работа приложения..
        /// </summary>
        internal static string AppFinished {
            get {
                return ResourceManager.GetString("AppFinished", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки применены для выполнения от имени Windows-пользователя.
        /// </summary>
        internal static string ApplyWindowsIdentity {
            get {
                return ResourceManager.GetString("ApplyWindowsIdentity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Работа приложения прервана..
        /// </summary>
        internal static string AppStopped {
            get {
                return ResourceManager.GetString("AppStopped", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доступные команды для приложения:.
        /// </summary>
        internal static string AppStringArgs {
            get {
                return ResourceManager.GetString("AppStringArgs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отобразить сведения о командах..
        /// </summary>
        internal static string AppStringArgsInfo {
            get {
                return ResourceManager.GetString("AppStringArgsInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не отображать сообщения в консоли..
        /// </summary>
        internal static string ConsoleSilent {
            get {
                return ResourceManager.GetString("ConsoleSilent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Cоздать файл настроек по умолчанию..
        /// </summary>
        internal static string CreateDefaultSettingsFile {
            get {
                return ResourceManager.GetString("CreateDefaultSettingsFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не указано имя базы данных для DDO. В файле настроек установите значение  &quot;DdoDatabaseName&quot;..
        /// </summary>
        internal static string DdoDatabaseNameNotSet {
            get {
                return ResourceManager.GetString("DdoDatabaseNameNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Критическая ошибка..
        /// </summary>
        internal static string FatalError {
            get {
                return ResourceManager.GetString("FatalError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Указанные настройки не могут быть приведены к типу &quot;DdoSettings&quot;..
        /// </summary>
        internal static string NotDdoSettingsType {
            get {
                return ResourceManager.GetString("NotDdoSettingsType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В текущем приложении нет поддержки.
        /// </summary>
        internal static string PlatformNotSupportedInCurrentApp {
            get {
                return ResourceManager.GetString("PlatformNotSupportedInCurrentApp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обработать текущую базу для выполнения &quot;сухого остатка&quot; с копией базы, часть данных которой обфусцирована (уникальные значения могут быть превышены)..
        /// </summary>
        internal static string ProcessObfuscateWithCopy {
            get {
                return ResourceManager.GetString("ProcessObfuscateWithCopy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл настроек.
        /// </summary>
        internal static string SettingsFile {
            get {
                return ResourceManager.GetString("SettingsFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Путь к файлу настроек приложения (по умолчанию - DbObfuscator.xml).
        /// </summary>
        internal static string SettingsFilePath {
            get {
                return ResourceManager.GetString("SettingsFilePath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отобразить информацию о базе..
        /// </summary>
        internal static string ShowDatabaseInfo {
            get {
                return ResourceManager.GetString("ShowDatabaseInfo", resourceCulture);
            }
        }
    }
}

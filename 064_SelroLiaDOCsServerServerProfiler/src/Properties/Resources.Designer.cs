namespace SelroLia.DOCs.Server.ServerProfiler.Properties {
    using System;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("SelroLia.DOCs.Server.ServerProfiler.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   Looks up a localized string similar to Закрыть профилировщик?.
        /// </summary>
        internal static string ConfirmCloseApplication {
            get {
                return ResourceManager.GetString("ConfirmCloseApplication", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Загрузка данных.
        /// </summary>
        internal static string DataLoading {
            get {
                return ResourceManager.GetString("DataLoading", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Сохранение данных.
        /// </summary>
        internal static string DataSaving {
            get {
                return ResourceManager.GetString("DataSaving", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Процессы.
        /// </summary>
        internal static string DeadlockProcesses {
            get {
                return ResourceManager.GetString("DeadlockProcesses", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ошибка.
        /// </summary>
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ошибка сохранения трассировки.
        /// </summary>
        internal static string Error_SaveTrace {
            get {
                return ResourceManager.GetString("Error_SaveTrace", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Трассировку не удалось сохранить: файл занят другим действием..
        /// </summary>
        internal static string Error_SaveTraceDetails {
            get {
                return ResourceManager.GetString("Error_SaveTraceDetails", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to CSV (*.csv)|*.csv.
        /// </summary>
        internal static string ExportTraceFileMasks {
            get {
                return ResourceManager.GetString("ExportTraceFileMasks", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Трассировки (*.trace;*.db;*.xml)|*.trace;*.db;*.xml.
        /// </summary>
        internal static string OpenTraceFileMasks {
            get {
                return ResourceManager.GetString("OpenTraceFileMasks", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Владельцы.
        /// </summary>
        internal static string ProcessOwners {
            get {
                return ResourceManager.GetString("ProcessOwners", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ожидающие.
        /// </summary>
        internal static string ProcessWaiters {
            get {
                return ResourceManager.GetString("ProcessWaiters", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Профилировщик.
        /// </summary>
        internal static string ProfilerControlVmMainContext {
            get {
                return ResourceManager.GetString("ProfilerControlVmMainContext", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Профилировщик сервера.
        /// </summary>
        internal static string ProfilerWindowTitle {
            get {
                return ResourceManager.GetString("ProfilerWindowTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Трассировка (*.trace)|*.trace|SQLite (*.db)|*.db|XML (*.xml)|*.xml.
        /// </summary>
        internal static string SaveTraceFileMasks {
            get {
                return ResourceManager.GetString("SaveTraceFileMasks", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Статистика (*.stat;*.zip)|*.stat;*.zip.
        /// </summary>
        internal static string StatisticsFileMasks {
            get {
                return ResourceManager.GetString("StatisticsFileMasks", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Файл.
        /// </summary>
        internal static string lockTypeFile {
            get {
                return ResourceManager.GetString("lockTypeFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ключ.
        /// </summary>
        internal static string lockTypeKey {
            get {
                return ResourceManager.GetString("lockTypeKey", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Страница.
        /// </summary>
        internal static string lockTypePage {
            get {
                return ResourceManager.GetString("lockTypePage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Строка.
        /// </summary>
        internal static string lockTypeRid {
            get {
                return ResourceManager.GetString("lockTypeRid", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Взаимоблокировки.
        /// </summary>
        internal static string tabDeadlocks {
            get {
                return ResourceManager.GetString("tabDeadlocks", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Статистика.
        /// </summary>
        internal static string tabStatistics {
            get {
                return ResourceManager.GetString("tabStatistics", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Трассировка.
        /// </summary>
        internal static string tabTrace {
            get {
                return ResourceManager.GetString("tabTrace", resourceCulture);
            }
        }
    }
}

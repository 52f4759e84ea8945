namespace SelroLia.DOCs.Model.InstanceFinder.Resources {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Texts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Texts() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelroLia.DOCs.Model.InstanceFinder.Resources.Texts", typeof(Texts).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Database.
        /// </summary>
        public static string DataBase {
            get {
                return ResourceManager.GetString("DataBase", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Administrator rights.
        /// </summary>
        public static string ElevationQuestionCaption {
            get {
                return ResourceManager.GetString("ElevationQuestionCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to This operation needs administrator rights. Restart the program as administrator?.
        /// </summary>
        public static string ElevationQuestionText {
            get {
                return ResourceManager.GetString("ElevationQuestionText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The Oracle home folder does not exist..
        /// </summary>
        public static string ErrorOracleHomeIsNotExist {
            get {
                return ResourceManager.GetString("ErrorOracleHomeIsNotExist", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Program path.
        /// </summary>
        public static string ExePath {
            get {
                return ResourceManager.GetString("ExePath", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Program version.
        /// </summary>
        public static string ExeVersion {
            get {
                return ResourceManager.GetString("ExeVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The full backup was canceled..
        /// </summary>
        public static string FullBackingUpIsCanceled {
            get {
                return ResourceManager.GetString("FullBackingUpIsCanceled", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Full backup.
        /// </summary>
        public static string FullBackingUpTitle {
            get {
                return ResourceManager.GetString("FullBackingUpTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The backup file name is not valid..
        /// </summary>
        public static string FullBackupFileNameIsInvalid {
            get {
                return ResourceManager.GetString("FullBackupFileNameIsInvalid", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The full backup is done..
        /// </summary>
        public static string FullBackupIsDone {
            get {
                return ResourceManager.GetString("FullBackupIsDone", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The full backup settings window was not initialized..
        /// </summary>
        public static string FullBackupSettingsWindowNotExternallyInitialized {
            get {
                return ResourceManager.GetString("FullBackupSettingsWindowNotExternallyInitialized", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Full backup settings: {0}.
        /// </summary>
        public static string FullBackupSettingsWindowTitle {
            get {
                return ResourceManager.GetString("FullBackupSettingsWindowTitle", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Installed version.
        /// </summary>
        public static string InstalledVersion {
            get {
                return ResourceManager.GetString("InstalledVersion", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Instance.
        /// </summary>
        public static string InstanceName {
            get {
                return ResourceManager.GetString("InstanceName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Language.
        /// </summary>
        public static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Port.
        /// </summary>
        public static string Port {
            get {
                return ResourceManager.GetString("Port", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Product.
        /// </summary>
        public static string ProductName {
            get {
                return ResourceManager.GetString("ProductName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Required field.
        /// </summary>
        public static string RequiredField {
            get {
                return ResourceManager.GetString("RequiredField", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to ResourceDescription.
        /// </summary>
        public static string ResourceDescription {
            get {
                return ResourceManager.GetString("ResourceDescription", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to SQL server.
        /// </summary>
        public static string SQL_Server {
            get {
                return ResourceManager.GetString("SQL_Server", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Service.
        /// </summary>
        public static string Service {
            get {
                return ResourceManager.GetString("Service", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Continue pending.
        /// </summary>
        public static string ServiceContinuePending {
            get {
                return ResourceManager.GetString("ServiceContinuePending", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Pause pending.
        /// </summary>
        public static string ServicePausePending {
            get {
                return ResourceManager.GetString("ServicePausePending", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Paused.
        /// </summary>
        public static string ServicePaused {
            get {
                return ResourceManager.GetString("ServicePaused", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Running.
        /// </summary>
        public static string ServiceRunning {
            get {
                return ResourceManager.GetString("ServiceRunning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Start pending.
        /// </summary>
        public static string ServiceStartPending {
            get {
                return ResourceManager.GetString("ServiceStartPending", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Stop pending.
        /// </summary>
        public static string ServiceStopPending {
            get {
                return ResourceManager.GetString("ServiceStopPending", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Stopped.
        /// </summary>
        public static string ServiceStopped {
            get {
                return ResourceManager.GetString("ServiceStopped", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Setup folder.
        /// </summary>
        public static string SetupPath {
            get {
                return ResourceManager.GetString("SetupPath", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The backup folder cannot be accessed..
        /// </summary>
        public static string UnableToAccessFullBackupDirectory {
            get {
                return ResourceManager.GetString("UnableToAccessFullBackupDirectory", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A backup of a remote Oracle database is not available..
        /// </summary>
        public static string WarningRemoteOracleDatabaseBackupIsUnavailable {
            get {
                return ResourceManager.GetString("WarningRemoteOracleDatabaseBackupIsUnavailable", resourceCulture);
            }
        }
    }
}

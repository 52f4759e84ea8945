namespace SelroLia.DOCs.ServerSetup.Properties {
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
                    resourceMan = new global::System.Resources.ResourceManager("SelroLia.DOCs.ServerSetup.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        ///   Looks up a localized string similar to Backup format:.
        /// </summary>
        internal static string BackupFormatLabel {
            get {
                return ResourceManager.GetString("BackupFormatLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cancel the setup?.
        /// </summary>
        internal static string CancelSetup {
            get {
                return ResourceManager.GetString("CancelSetup", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Close.
        /// </summary>
        internal static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Compress the backup.
        /// </summary>
        internal static string CompressionBackupCheck {
            get {
                return ResourceManager.GetString("CompressionBackupCheck", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The setup settings could not be loaded..
        /// </summary>
        internal static string ConfigurationLoadError {
            get {
                return ResourceManager.GetString("ConfigurationLoadError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} database.
        /// </summary>
        internal static string DOCsDatabase {
            get {
                return ResourceManager.GetString("DOCsDatabase", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} Oracle user.
        /// </summary>
        internal static string DOCsOracleUser {
            get {
                return ResourceManager.GetString("DOCsOracleUser", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The database folder '{0}' cannot be written to by the database server.{1}Go on?.
        /// </summary>
        internal static string DatabaseBackupFolderNonWritable {
            get {
                return ResourceManager.GetString("DatabaseBackupFolderNonWritable", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Database:.
        /// </summary>
        internal static string DatabaseLabel {
            get {
                return ResourceManager.GetString("DatabaseLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Platform:.
        /// </summary>
        internal static string DatabasePlatform {
            get {
                return ResourceManager.GetString("DatabasePlatform", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Database server:.
        /// </summary>
        internal static string DatabaseServerName {
            get {
                return ResourceManager.GetString("DatabaseServerName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The database server's tools needed for '{0}' are not installed.\r\nInstall them or clear the option..
        /// </summary>
        internal static string DatabaseToolsNotPresent {
            get {
                return ResourceManager.GetString("DatabaseToolsNotPresent", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0} tools not found.
        /// </summary>
        internal static string DatabaseToolsNotPresentCaption {
            get {
                return ResourceManager.GetString("DatabaseToolsNotPresentCaption", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The database version {0} is newer than the setup's version {1}..
        /// </summary>
        internal static string DatabaseVersionIsMoreCurrent {
            get {
                return ResourceManager.GetString("DatabaseVersionIsMoreCurrent", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Select at least one day of the week..
        /// </summary>
        internal static string DayNotSelectedError {
            get {
                return ResourceManager.GetString("DayNotSelectedError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Drive {0}.
        /// </summary>
        internal static string DriveText {
            get {
                return ResourceManager.GetString("DriveText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Drop the database and create it again.
        /// </summary>
        internal static string DropDatabaseCheck {
            get {
                return ResourceManager.GetString("DropDatabaseCheck", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Drop the user and create it again.
        /// </summary>
        internal static string DropUserCheck {
            get {
                return ResourceManager.GetString("DropUserCheck", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The full-text search server's user name is not set..
        /// </summary>
        internal static string ElasticsearchAccountUserNameNotSet {
            get {
                return ResourceManager.GetString("ElasticsearchAccountUserNameNotSet", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The database password is empty..
        /// </summary>
        internal static string EmptyDatabasePassword {
            get {
                return ResourceManager.GetString("EmptyDatabasePassword", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The password is empty..
        /// </summary>
        internal static string EmptyPassword {
            get {
                return ResourceManager.GetString("EmptyPassword", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The server name is empty..
        /// </summary>
        internal static string EmptyServer {
            get {
                return ResourceManager.GetString("EmptyServer", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The user name is empty..
        /// </summary>
        internal static string EmptyUser {
            get {
                return ResourceManager.GetString("EmptyUser", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Could not connect to the server: .
        /// </summary>
        internal static string ErrorConnectToServer {
            get {
                return ResourceManager.GetString("ErrorConnectToServer", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to error.
        /// </summary>
        internal static string ErrorSuffix {
            get {
                return ResourceManager.GetString("ErrorSuffix", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A file server address and storage must be given for every file reference storage..
        /// </summary>
        internal static string FileReferenceSectionMustBeSpecified {
            get {
                return ResourceManager.GetString("FileReferenceSectionMustBeSpecified", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The storage '{0}' is in use by the database and cannot be removed..
        /// </summary>
        internal static string FileStorageInUseError {
            get {
                return ResourceManager.GetString("FileStorageInUseError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Finish.
        /// </summary>
        internal static string Finish {
            get {
                return ResourceManager.GetString("Finish", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Folder for the files.
        /// </summary>
        internal static string FolderForFiles {
            get {
                return ResourceManager.GetString("FolderForFiles", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The folder '{0}' is not found..
        /// </summary>
        internal static string FolderNotFound {
            get {
                return ResourceManager.GetString("FolderNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The full-text search server address is not set..
        /// </summary>
        internal static string FullTextSearchServerAddressNotSet {
            get {
                return ResourceManager.GetString("FullTextSearchServerAddressNotSet", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Interrupted by the user..
        /// </summary>
        internal static string InterruptedByUser {
            get {
                return ResourceManager.GetString("InterruptedByUser", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The database '{0}' is in the state {1}..
        /// </summary>
        internal static string InvalidDatabaseState {
            get {
                return ResourceManager.GetString("InvalidDatabaseState", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Local service.
        /// </summary>
        internal static string LocalServiceAccountName {
            get {
                return ResourceManager.GetString("LocalServiceAccountName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Local system.
        /// </summary>
        internal static string LocalSystemAccountName {
            get {
                return ResourceManager.GetString("LocalSystemAccountName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Main.
        /// </summary>
        internal static string Main {
            get {
                return ResourceManager.GetString("Main", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Only one file reference storage may be the default..
        /// </summary>
        internal static string MoreThanOneDefaultFileStorageSpecified {
            get {
                return ResourceManager.GetString("MoreThanOneDefaultFileStorageSpecified", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Give a path for every file storage..
        /// </summary>
        internal static string MustSpecifyFileStoragePath {
            get {
                return ResourceManager.GetString("MustSpecifyFileStoragePath", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Network service.
        /// </summary>
        internal static string NetworkServiceAccountName {
            get {
                return ResourceManager.GetString("NetworkServiceAccountName", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to New folder.
        /// </summary>
        internal static string NewFolder {
            get {
                return ResourceManager.GetString("NewFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The database '{0}' is not a product database..
        /// </summary>
        internal static string NotDOCsDatabase {
            get {
                return ResourceManager.GetString("NotDOCsDatabase", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Open logs folder.
        /// </summary>
        internal static string OpenLogsFolder {
            get {
                return ResourceManager.GetString("OpenLogsFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A password is required..
        /// </summary>
        internal static string PasswordRequired {
            get {
                return ResourceManager.GetString("PasswordRequired", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The passwords do not match..
        /// </summary>
        internal static string PasswordsNotMatch {
            get {
                return ResourceManager.GetString("PasswordsNotMatch", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Path:.
        /// </summary>
        internal static string Path {
            get {
                return ResourceManager.GetString("Path", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Ports:.
        /// </summary>
        internal static string Ports {
            get {
                return ResourceManager.GetString("Ports", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The port must be between {0} and {1}..
        /// </summary>
        internal static string PortOutOfRange {
            get {
                return ResourceManager.GetString("PortOutOfRange", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The database '{0}' is read-only..
        /// </summary>
        internal static string ReadOnlyDatabase {
            get {
                return ResourceManager.GetString("ReadOnlyDatabase", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Remove the file reference storage?{0}Its files stay on the file server..
        /// </summary>
        internal static string RemoveFileReferenceStorageWarning {
            get {
                return ResourceManager.GetString("RemoveFileReferenceStorageWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Remove the file reference storages?{0}Their files stay on the file server..
        /// </summary>
        internal static string RemoveFileReferenceStoragesWarning {
            get {
                return ResourceManager.GetString("RemoveFileReferenceStoragesWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to All data of the database will be replaced. Go on?.
        /// </summary>
        internal static string ReplaceAllDataWarning {
            get {
                return ResourceManager.GetString("ReplaceAllDataWarning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The database is restored..
        /// </summary>
        internal static string RestoreDatabaseIsSuccessfullyCompleted {
            get {
                return ResourceManager.GetString("RestoreDatabaseIsSuccessfullyCompleted", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to See also the logs in {0}.
        /// </summary>
        internal static string SeeAlso {
            get {
                return ResourceManager.GetString("SeeAlso", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Select a folder.
        /// </summary>
        internal static string SelectFolderText {
            get {
                return ResourceManager.GetString("SelectFolderText", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The port {0} is in use..
        /// </summary>
        internal static string SelectedPortBusy {
            get {
                return ResourceManager.GetString("SelectedPortBusy", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to No server to update is found..
        /// </summary>
        internal static string ServerForUpdateNotFound {
            get {
                return ResourceManager.GetString("ServerForUpdateNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The setup finished with errors..
        /// </summary>
        internal static string SetupError {
            get {
                return ResourceManager.GetString("SetupError", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The setup is finished..
        /// </summary>
        internal static string SetupFinished {
            get {
                return ResourceManager.GetString("SetupFinished", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The storage was not created..
        /// </summary>
        internal static string StorageWasNotCreated {
            get {
                return ResourceManager.GetString("StorageWasNotCreated", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The transaction log is too small..
        /// </summary>
        internal static string TransactionLogTooSmall {
            get {
                return ResourceManager.GetString("TransactionLogTooSmall", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to User:.
        /// </summary>
        internal static string UserLabel {
            get {
                return ResourceManager.GetString("UserLabel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The user name or password of '{0}' is invalid..
        /// </summary>
        internal static string UserNameOrPasswordIsInvalidMessage {
            get {
                return ResourceManager.GetString("UserNameOrPasswordIsInvalidMessage", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Warning.
        /// </summary>
        internal static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to There are open connections to the database '{0}'..
        /// </summary>
        internal static string WarningThereAreOpenedDatabaseConnections {
            get {
                return ResourceManager.GetString("WarningThereAreOpenedDatabaseConnections", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Cancel: go back..
        /// </summary>
        internal static string WarningThereAreOpenedDatabaseConnectionsIfCancel {
            get {
                return ResourceManager.GetString("WarningThereAreOpenedDatabaseConnectionsIfCancel", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Yes: close them and go on..
        /// </summary>
        internal static string WarningThereAreOpenedDatabaseConnectionsIfYes {
            get {
                return ResourceManager.GetString("WarningThereAreOpenedDatabaseConnectionsIfYes", resourceCulture);
            }
        }

        internal static System.Drawing.Bitmap gettingstarted_16x16 {
            get {
                object obj = ResourceManager.GetObject("gettingstarted_16x16", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}

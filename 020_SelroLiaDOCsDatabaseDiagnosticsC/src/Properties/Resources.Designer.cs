namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources", typeof(Resources).Assembly);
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
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AppIsCompleted {
            get {
                return ResourceManager.GetString("AppIsCompleted", resourceCulture);
            }
        }
        
        public static string AppIsInterrupted {
            get {
                return ResourceManager.GetString("AppIsInterrupted", resourceCulture);
            }
        }
        
        public static string AvaliableVersion {
            get {
                return ResourceManager.GetString("AvaliableVersion", resourceCulture);
            }
        }
        
        public static string DatabaseDiagnosticsBegin {
            get {
                return ResourceManager.GetString("DatabaseDiagnosticsBegin", resourceCulture);
            }
        }
        
        public static string DatabaseDiagnosticsEnd {
            get {
                return ResourceManager.GetString("DatabaseDiagnosticsEnd", resourceCulture);
            }
        }
        
        public static string DatabaseDiagnosticsFail {
            get {
                return ResourceManager.GetString("DatabaseDiagnosticsFail", resourceCulture);
            }
        }
        
        public static string DatabaseDiagnosticsRunning {
            get {
                return ResourceManager.GetString("DatabaseDiagnosticsRunning", resourceCulture);
            }
        }
        
        public static string DatabaseDiagnosticsRunningWithObjectName {
            get {
                return ResourceManager.GetString("DatabaseDiagnosticsRunningWithObjectName", resourceCulture);
            }
        }
        
        public static string DatabaseDiagnosticsServerArgs {
            get {
                return ResourceManager.GetString("DatabaseDiagnosticsServerArgs", resourceCulture);
            }
        }
        
        public static string DatabaseDiagnosticsSwitches {
            get {
                return ResourceManager.GetString("DatabaseDiagnosticsSwitches", resourceCulture);
            }
        }
        
        public static string DatabaseIncompatibleVersion {
            get {
                return ResourceManager.GetString("DatabaseIncompatibleVersion", resourceCulture);
            }
        }
        
        public static string DatabaseNotAvaliableOrNotFound {
            get {
                return ResourceManager.GetString("DatabaseNotAvaliableOrNotFound", resourceCulture);
            }
        }
        
        public static string DatabaseServerDoesNotSupportSequences {
            get {
                return ResourceManager.GetString("DatabaseServerDoesNotSupportSequences", resourceCulture);
            }
        }
        
        public static string DatabaseServerNotAvailable {
            get {
                return ResourceManager.GetString("DatabaseServerNotAvailable", resourceCulture);
            }
        }
        
        public static string DoublingDiagnosticProcedures {
            get {
                return ResourceManager.GetString("DoublingDiagnosticProcedures", resourceCulture);
            }
        }
        
        public static string ErrorComplexHierarchyCyclesDiagnosticsHasCycle {
            get {
                return ResourceManager.GetString("ErrorComplexHierarchyCyclesDiagnosticsHasCycle", resourceCulture);
            }
        }
        
        public static string ErrorDatabaseObjectsDiagnosticsNoColumn {
            get {
                return ResourceManager.GetString("ErrorDatabaseObjectsDiagnosticsNoColumn", resourceCulture);
            }
        }
        
        public static string ErrorDatabaseObjectsDiagnosticsNoColumnDetails {
            get {
                return ResourceManager.GetString("ErrorDatabaseObjectsDiagnosticsNoColumnDetails", resourceCulture);
            }
        }
        
        public static string ErrorDatabaseObjectsDiagnosticsNoInitialGroup {
            get {
                return ResourceManager.GetString("ErrorDatabaseObjectsDiagnosticsNoInitialGroup", resourceCulture);
            }
        }
        
        public static string ErrorDatabaseObjectsDiagnosticsNoInitialParameter {
            get {
                return ResourceManager.GetString("ErrorDatabaseObjectsDiagnosticsNoInitialParameter", resourceCulture);
            }
        }
        
        public static string ErrorDatabaseObjectsDiagnosticsNoTable {
            get {
                return ResourceManager.GetString("ErrorDatabaseObjectsDiagnosticsNoTable", resourceCulture);
            }
        }
        
        public static string ErrorDatabaseObjectsDiagnosticsNoTableDetails {
            get {
                return ResourceManager.GetString("ErrorDatabaseObjectsDiagnosticsNoTableDetails", resourceCulture);
            }
        }
        
        public static string ErrorFieldNamesDiagnosticsNoValue {
            get {
                return ResourceManager.GetString("ErrorFieldNamesDiagnosticsNoValue", resourceCulture);
            }
        }
        
        public static string ErrorFieldNamesDiagnosticsNoValueDetails1 {
            get {
                return ResourceManager.GetString("ErrorFieldNamesDiagnosticsNoValueDetails1", resourceCulture);
            }
        }
        
        public static string ErrorFieldNamesDiagnosticsNoValueDetails2 {
            get {
                return ResourceManager.GetString("ErrorFieldNamesDiagnosticsNoValueDetails2", resourceCulture);
            }
        }
        
        public static string ErrorForeignKeysIndexingDiagnostics {
            get {
                return ResourceManager.GetString("ErrorForeignKeysIndexingDiagnostics", resourceCulture);
            }
        }
        
        public static string ErrorForeignKeysIndexingDiagnosticsDetails {
            get {
                return ResourceManager.GetString("ErrorForeignKeysIndexingDiagnosticsDetails", resourceCulture);
            }
        }
        
        public static string ErrorInitialDatabaseObjectsDiagnosticsUnboundGroup {
            get {
                return ResourceManager.GetString("ErrorInitialDatabaseObjectsDiagnosticsUnboundGroup", resourceCulture);
            }
        }
        
        public static string ErrorInitialDatabaseObjectsDiagnosticsUnboundParameter {
            get {
                return ResourceManager.GetString("ErrorInitialDatabaseObjectsDiagnosticsUnboundParameter", resourceCulture);
            }
        }
        
        public static string ErrorInitialParameterGroupsDiagnosticsNoGroup {
            get {
                return ResourceManager.GetString("ErrorInitialParameterGroupsDiagnosticsNoGroup", resourceCulture);
            }
        }
        
        public static string ErrorInitialParametersDiagnosticsNoParameter {
            get {
                return ResourceManager.GetString("ErrorInitialParametersDiagnosticsNoParameter", resourceCulture);
            }
        }
        
        public static string ErrorInitialParametersDiagnosticsUnboundGroup {
            get {
                return ResourceManager.GetString("ErrorInitialParametersDiagnosticsUnboundGroup", resourceCulture);
            }
        }
        
        public static string ErrorLaggedSequenceDiagnostics {
            get {
                return ResourceManager.GetString("ErrorLaggedSequenceDiagnostics", resourceCulture);
            }
        }
        
        public static string ErrorLaggedSequenceDiagnosticsDetails {
            get {
                return ResourceManager.GetString("ErrorLaggedSequenceDiagnosticsDetails", resourceCulture);
            }
        }
        
        public static string ErrorLinkTableRelationsDiagnosticsManyToOneViolation {
            get {
                return ResourceManager.GetString("ErrorLinkTableRelationsDiagnosticsManyToOneViolation", resourceCulture);
            }
        }
        
        public static string ErrorLinkTableRelationsDiagnosticsOneToManyViolation {
            get {
                return ResourceManager.GetString("ErrorLinkTableRelationsDiagnosticsOneToManyViolation", resourceCulture);
            }
        }
        
        public static string ErrorLinkTableRelationsDiagnosticsOneToOneMasterViolation {
            get {
                return ResourceManager.GetString("ErrorLinkTableRelationsDiagnosticsOneToOneMasterViolation", resourceCulture);
            }
        }
        
        public static string ErrorLinkTableRelationsDiagnosticsOneToOneSlaveViolation {
            get {
                return ResourceManager.GetString("ErrorLinkTableRelationsDiagnosticsOneToOneSlaveViolation", resourceCulture);
            }
        }
        
        public static string ErrorNoSystemParameterGroupTable {
            get {
                return ResourceManager.GetString("ErrorNoSystemParameterGroupTable", resourceCulture);
            }
        }
        
        public static string ErrorNoSystemParameterGroupTableDetails {
            get {
                return ResourceManager.GetString("ErrorNoSystemParameterGroupTableDetails", resourceCulture);
            }
        }
        
        public static string ErrorNoSystemTable {
            get {
                return ResourceManager.GetString("ErrorNoSystemTable", resourceCulture);
            }
        }
        
        public static string ErrorNoSystemTableDetails {
            get {
                return ResourceManager.GetString("ErrorNoSystemTableDetails", resourceCulture);
            }
        }
        
        public static string ErrorReferenceFilesDiagnosticsFilePossibleWorkingFolder {
            get {
                return ResourceManager.GetString("ErrorReferenceFilesDiagnosticsFilePossibleWorkingFolder", resourceCulture);
            }
        }
        
        public static string ErrorReferenceFilesDiagnosticsFileWorkingFolder {
            get {
                return ResourceManager.GetString("ErrorReferenceFilesDiagnosticsFileWorkingFolder", resourceCulture);
            }
        }
        
        public static string ErrorReferenceFilesDiagnosticsNoFileAnywhere {
            get {
                return ResourceManager.GetString("ErrorReferenceFilesDiagnosticsNoFileAnywhere", resourceCulture);
            }
        }
        
        public static string ErrorReferenceFilesDiagnosticsNoFileDetails {
            get {
                return ResourceManager.GetString("ErrorReferenceFilesDiagnosticsNoFileDetails", resourceCulture);
            }
        }
        
        public static string ErrorReferenceFilesDiagnosticsNoFileServer {
            get {
                return ResourceManager.GetString("ErrorReferenceFilesDiagnosticsNoFileServer", resourceCulture);
            }
        }
        
        public static string ErrorReferenceFilesDiagnosticsNoFileServerDetails {
            get {
                return ResourceManager.GetString("ErrorReferenceFilesDiagnosticsNoFileServerDetails", resourceCulture);
            }
        }
        
        public static string ErrorReferenceFilesDiagnosticsNotLocalStorage {
            get {
                return ResourceManager.GetString("ErrorReferenceFilesDiagnosticsNotLocalStorage", resourceCulture);
            }
        }
        
        public static string ErrorReferenceFilesDiagnosticsNotLocalStorageDetails {
            get {
                return ResourceManager.GetString("ErrorReferenceFilesDiagnosticsNotLocalStorageDetails", resourceCulture);
            }
        }
        
        public static string ErrorReferencesLinkedObjectsDiagnosticsInvalidTopReference {
            get {
                return ResourceManager.GetString("ErrorReferencesLinkedObjectsDiagnosticsInvalidTopReference", resourceCulture);
            }
        }
        
        public static string ErrorReferencesLinkedObjectsDiagnosticsNoMasterDetails {
            get {
                return ResourceManager.GetString("ErrorReferencesLinkedObjectsDiagnosticsNoMasterDetails", resourceCulture);
            }
        }
        
        public static string ErrorReferencesLinkedObjectsDiagnosticsNoObject {
            get {
                return ResourceManager.GetString("ErrorReferencesLinkedObjectsDiagnosticsNoObject", resourceCulture);
            }
        }
        
        public static string ErrorReferencesLinkedObjectsDiagnosticsNoSlaveDetails {
            get {
                return ResourceManager.GetString("ErrorReferencesLinkedObjectsDiagnosticsNoSlaveDetails", resourceCulture);
            }
        }
        
        public static string ErrorReferencesLinkedObjectsDiagnosticsNoTable {
            get {
                return ResourceManager.GetString("ErrorReferencesLinkedObjectsDiagnosticsNoTable", resourceCulture);
            }
        }
        
        public static string ErrorReferencesTypedObjectsDiagnosticsNoClass {
            get {
                return ResourceManager.GetString("ErrorReferencesTypedObjectsDiagnosticsNoClass", resourceCulture);
            }
        }
        
        public static string ErrorReferencesTypedObjectsDiagnosticsNoClassDetails {
            get {
                return ResourceManager.GetString("ErrorReferencesTypedObjectsDiagnosticsNoClassDetails", resourceCulture);
            }
        }
        
        public static string ErrorReferencesTypedObjectsDiagnosticsNoMaster {
            get {
                return ResourceManager.GetString("ErrorReferencesTypedObjectsDiagnosticsNoMaster", resourceCulture);
            }
        }
        
        public static string ErrorReferencesTypedObjectsDiagnosticsNoMasterDetails {
            get {
                return ResourceManager.GetString("ErrorReferencesTypedObjectsDiagnosticsNoMasterDetails", resourceCulture);
            }
        }
        
        public static string ErrorSimpleHierarchyDiagnosticsNoParent {
            get {
                return ResourceManager.GetString("ErrorSimpleHierarchyDiagnosticsNoParent", resourceCulture);
            }
        }
        
        public static string ErrorSystemColumnsDiagnosticsNoColumn {
            get {
                return ResourceManager.GetString("ErrorSystemColumnsDiagnosticsNoColumn", resourceCulture);
            }
        }
        
        public static string ErrorSystemColumnsDiagnosticsNoTable {
            get {
                return ResourceManager.GetString("ErrorSystemColumnsDiagnosticsNoTable", resourceCulture);
            }
        }
        
        public static string ErrorSystemColumnsDiagnosticsNotExecuted {
            get {
                return ResourceManager.GetString("ErrorSystemColumnsDiagnosticsNotExecuted", resourceCulture);
            }
        }
        
        public static string ErrorTableNamesDiagnosticsNoValue {
            get {
                return ResourceManager.GetString("ErrorTableNamesDiagnosticsNoValue", resourceCulture);
            }
        }
        
        public static string ErrorTableNamesDiagnosticsNoValueDetails1 {
            get {
                return ResourceManager.GetString("ErrorTableNamesDiagnosticsNoValueDetails1", resourceCulture);
            }
        }
        
        public static string ErrorTableNamesDiagnosticsNoValueDetails2 {
            get {
                return ResourceManager.GetString("ErrorTableNamesDiagnosticsNoValueDetails2", resourceCulture);
            }
        }
        
        public static string ErrorUnboundInitialParameterDetails {
            get {
                return ResourceManager.GetString("ErrorUnboundInitialParameterDetails", resourceCulture);
            }
        }
        
        public static string ErrorUnboundInitialParameterGroupDetails {
            get {
                return ResourceManager.GetString("ErrorUnboundInitialParameterGroupDetails", resourceCulture);
            }
        }
        
        public static string ExceptionInvalidDiagnosticsType {
            get {
                return ResourceManager.GetString("ExceptionInvalidDiagnosticsType", resourceCulture);
            }
        }
        
        public static string ExceptionNoFile {
            get {
                return ResourceManager.GetString("ExceptionNoFile", resourceCulture);
            }
        }
        
        public static string ExceptionNoReferenceStructure {
            get {
                return ResourceManager.GetString("ExceptionNoReferenceStructure", resourceCulture);
            }
        }
        
        public static string ExceptionUnknownReferenceStructure {
            get {
                return ResourceManager.GetString("ExceptionUnknownReferenceStructure", resourceCulture);
            }
        }
        
        public static string FatalError {
            get {
                return ResourceManager.GetString("FatalError", resourceCulture);
            }
        }
        
        public static string FormatDatabaseNotAvailableOrNotFound {
            get {
                return ResourceManager.GetString("FormatDatabaseNotAvailableOrNotFound", resourceCulture);
            }
        }
        
        public static string FormatProblemWithDatabase {
            get {
                return ResourceManager.GetString("FormatProblemWithDatabase", resourceCulture);
            }
        }
        
        public static string FormatSqlServerNeedSupportNETFramework4 {
            get {
                return ResourceManager.GetString("FormatSqlServerNeedSupportNETFramework4", resourceCulture);
            }
        }
        
        public static string FourStars {
            get {
                return ResourceManager.GetString("FourStars", resourceCulture);
            }
        }
        
        public static string InfoDatabaseDiagnosticsNoErrors {
            get {
                return ResourceManager.GetString("InfoDatabaseDiagnosticsNoErrors", resourceCulture);
            }
        }
        
        public static string InfoParameterGroupDiagnosticsBegin {
            get {
                return ResourceManager.GetString("InfoParameterGroupDiagnosticsBegin", resourceCulture);
            }
        }
        
        public static string InfoParameterGroupDiagnosticsEnd {
            get {
                return ResourceManager.GetString("InfoParameterGroupDiagnosticsEnd", resourceCulture);
            }
        }
        
        public static string InfoReferenceDiagnosticsBegin {
            get {
                return ResourceManager.GetString("InfoReferenceDiagnosticsBegin", resourceCulture);
            }
        }
        
        public static string InfoReferenceDiagnosticsEnd {
            get {
                return ResourceManager.GetString("InfoReferenceDiagnosticsEnd", resourceCulture);
            }
        }
        
        public static string InfoReferenceFilesDiagnosticsFileIsFetched {
            get {
                return ResourceManager.GetString("InfoReferenceFilesDiagnosticsFileIsFetched", resourceCulture);
            }
        }
        
        public static string InfoReferenceFilesDiagnosticsFileIsFetchedAndFound {
            get {
                return ResourceManager.GetString("InfoReferenceFilesDiagnosticsFileIsFetchedAndFound", resourceCulture);
            }
        }
        
        public static string InfoReferenceFilesDiagnosticsNoFileOnServerGood {
            get {
                return ResourceManager.GetString("InfoReferenceFilesDiagnosticsNoFileOnServerGood", resourceCulture);
            }
        }
        
        public static string InfoSkipNoTableRequired {
            get {
                return ResourceManager.GetString("InfoSkipNoTableRequired", resourceCulture);
            }
        }
        
        public static string InfoTableDiagnosticsBegin {
            get {
                return ResourceManager.GetString("InfoTableDiagnosticsBegin", resourceCulture);
            }
        }
        
        public static string InfoTableDiagnosticsEnd {
            get {
                return ResourceManager.GetString("InfoTableDiagnosticsEnd", resourceCulture);
            }
        }
        
        public static string NecessaryDiagnosticProceduresComment {
            get {
                return ResourceManager.GetString("NecessaryDiagnosticProceduresComment", resourceCulture);
            }
        }
        
        public static string NoDatabaseInfo {
            get {
                return ResourceManager.GetString("NoDatabaseInfo", resourceCulture);
            }
        }
        
        public static string NoSystemTable {
            get {
                return ResourceManager.GetString("NoSystemTable", resourceCulture);
            }
        }
        
        public static string NoTableOrReference {
            get {
                return ResourceManager.GetString("NoTableOrReference", resourceCulture);
            }
        }
        
        public static string NoTableOrReferenceByParameterGroupId {
            get {
                return ResourceManager.GetString("NoTableOrReferenceByParameterGroupId", resourceCulture);
            }
        }
        
        public static string ObjectIsDeleted {
            get {
                return ResourceManager.GetString("ObjectIsDeleted", resourceCulture);
            }
        }
        
        public static string ObjectIsNotActual {
            get {
                return ResourceManager.GetString("ObjectIsNotActual", resourceCulture);
            }
        }
        
        public static string OracleNotFound {
            get {
                return ResourceManager.GetString("OracleNotFound", resourceCulture);
            }
        }
        
        public static string OracleVersionNotDefined {
            get {
                return ResourceManager.GetString("OracleVersionNotDefined", resourceCulture);
            }
        }
        
        public static string PlaceholderServer {
            get {
                return ResourceManager.GetString("PlaceholderServer", resourceCulture);
            }
        }
        
        public static string PlaceholderUser {
            get {
                return ResourceManager.GetString("PlaceholderUser", resourceCulture);
            }
        }
        
        public static string PlatformNotSupportedInCurrentAppVersion {
            get {
                return ResourceManager.GetString("PlatformNotSupportedInCurrentAppVersion", resourceCulture);
            }
        }
        
        public static string PostgreSqlNotFound {
            get {
                return ResourceManager.GetString("PostgreSqlNotFound", resourceCulture);
            }
        }
        
        public static string PostgreSqlVersionNotDefined {
            get {
                return ResourceManager.GetString("PostgreSqlVersionNotDefined", resourceCulture);
            }
        }
        
        public static string SettingsObjectIsNotTypeOf {
            get {
                return ResourceManager.GetString("SettingsObjectIsNotTypeOf", resourceCulture);
            }
        }
        
        public static string SkipProcessReferencesObjectsFile {
            get {
                return ResourceManager.GetString("SkipProcessReferencesObjectsFile", resourceCulture);
            }
        }
        
        public static string SqlServerNeedSupportNETFramework4 {
            get {
                return ResourceManager.GetString("SqlServerNeedSupportNETFramework4", resourceCulture);
            }
        }
        
        public static string SqlServerNotFound {
            get {
                return ResourceManager.GetString("SqlServerNotFound", resourceCulture);
            }
        }
        
        public static string SelroLiaDOCsDatabaseOnly {
            get {
                return ResourceManager.GetString("SelroLiaDOCsDatabaseOnly", resourceCulture);
            }
        }
        
        public static string UndefinedInformer {
            get {
                return ResourceManager.GetString("UndefinedInformer", resourceCulture);
            }
        }
        
        public static string UndefinedLogger {
            get {
                return ResourceManager.GetString("UndefinedLogger", resourceCulture);
            }
        }
        
        public static string UnknownError {
            get {
                return ResourceManager.GetString("UnknownError", resourceCulture);
            }
        }
        
        public static string ValueVersion {
            get {
                return ResourceManager.GetString("ValueVersion", resourceCulture);
            }
        }
        
        public static string WarningSkipDiagnosticsNoParameterGroup {
            get {
                return ResourceManager.GetString("WarningSkipDiagnosticsNoParameterGroup", resourceCulture);
            }
        }
        
        public static string WarningSkipDiagnosticsNoParameterGroupDetails {
            get {
                return ResourceManager.GetString("WarningSkipDiagnosticsNoParameterGroupDetails", resourceCulture);
            }
        }
        
        public static string WarningSkipDiagnosticsNoTable {
            get {
                return ResourceManager.GetString("WarningSkipDiagnosticsNoTable", resourceCulture);
            }
        }
        
        public static string WarningSkipDiagnosticsNoTableDetails {
            get {
                return ResourceManager.GetString("WarningSkipDiagnosticsNoTableDetails", resourceCulture);
            }
        }
    }
}

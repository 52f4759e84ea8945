namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public partial class Messages {

        public static string SetSignaturesNotActualOnCheckOutObjectQuestion {
            get {
                return ResourceManager.GetString("SetSignaturesNotActualOnCheckOutObjectQuestion", resourceCulture);
            }
        }
        
        public static string SetSignaturesNotActualOnCheckOutObjectsQuestion {
            get {
                return ResourceManager.GetString("SetSignaturesNotActualOnCheckOutObjectsQuestion", resourceCulture);
            }
        }
        
        public static string SetSignatureUserWarning {
            get {
                return ResourceManager.GetString("SetSignatureUserWarning", resourceCulture);
            }
        }
        
        public static string SetSignatureWarning {
            get {
                return ResourceManager.GetString("SetSignatureWarning", resourceCulture);
            }
        }
        
        public static string SetStorageOnlyForRootFolderSupportedError {
            get {
                return ResourceManager.GetString("SetStorageOnlyForRootFolderSupportedError", resourceCulture);
            }
        }
        
        public static string SetTaskControllerQuestion {
            get {
                return ResourceManager.GetString("SetTaskControllerQuestion", resourceCulture);
            }
        }
        
        public static string SetTaskDialogToRunningWorkflowModeWarning {
            get {
                return ResourceManager.GetString("SetTaskDialogToRunningWorkflowModeWarning", resourceCulture);
            }
        }
        
        public static string SetTaskFinishTimeQuestion {
            get {
                return ResourceManager.GetString("SetTaskFinishTimeQuestion", resourceCulture);
            }
        }
        
        public static string SettingsDoesNotContainViewError {
            get {
                return ResourceManager.GetString("SettingsDoesNotContainViewError", resourceCulture);
            }
        }
        
        public static string SettingsDoesNotSupportViewsError {
            get {
                return ResourceManager.GetString("SettingsDoesNotSupportViewsError", resourceCulture);
            }
        }
        
        public static string SettingsInterfaceIsNullError {
            get {
                return ResourceManager.GetString("SettingsInterfaceIsNullError", resourceCulture);
            }
        }
        
        public static string SettingsRestoringError {
            get {
                return ResourceManager.GetString("SettingsRestoringError", resourceCulture);
            }
        }
        
        public static string SetUserPasswordExpiredQuestion {
            get {
                return ResourceManager.GetString("SetUserPasswordExpiredQuestion", resourceCulture);
            }
        }
        
        public static string SeverNotSavedError {
            get {
                return ResourceManager.GetString("SeverNotSavedError", resourceCulture);
            }
        }
        
        public static string ShortcutObjectIsEmptyMessage {
            get {
                return ResourceManager.GetString("ShortcutObjectIsEmptyMessage", resourceCulture);
            }
        }
        
        public static string ShortcutSettingsIsNotSpecified {
            get {
                return ResourceManager.GetString("ShortcutSettingsIsNotSpecified", resourceCulture);
            }
        }
        
        public static string ShouldDeactivateReference {
            get {
                return ResourceManager.GetString("ShouldDeactivateReference", resourceCulture);
            }
        }
        
        public static string ShouldDeactivateReferences {
            get {
                return ResourceManager.GetString("ShouldDeactivateReferences", resourceCulture);
            }
        }
        
        public static string ShouldSelectParentOfLinkedObjectsMessage {
            get {
                return ResourceManager.GetString("ShouldSelectParentOfLinkedObjectsMessage", resourceCulture);
            }
        }
        
        public static string ShowErrorMessageActivityDescription {
            get {
                return ResourceManager.GetString("ShowErrorMessageActivityDescription", resourceCulture);
            }
        }
        
        public static string ShowMessageActivityDescription {
            get {
                return ResourceManager.GetString("ShowMessageActivityDescription", resourceCulture);
            }
        }
        
        public static string ShowNewObjectPropertyInWindowError {
            get {
                return ResourceManager.GetString("ShowNewObjectPropertyInWindowError", resourceCulture);
            }
        }
        
        public static string ShowQuestionActivityDescription {
            get {
                return ResourceManager.GetString("ShowQuestionActivityDescription", resourceCulture);
            }
        }
        
        public static string SignatureAlreadyExistWarning {
            get {
                return ResourceManager.GetString("SignatureAlreadyExistWarning", resourceCulture);
            }
        }
        
        public static string SignatureAlreadySetError {
            get {
                return ResourceManager.GetString("SignatureAlreadySetError", resourceCulture);
            }
        }
        
        public static string SignatureAlreadySetWarning {
            get {
                return ResourceManager.GetString("SignatureAlreadySetWarning", resourceCulture);
            }
        }
        
        public static string SignatureDeleteQuestion {
            get {
                return ResourceManager.GetString("SignatureDeleteQuestion", resourceCulture);
            }
        }
        
        public static string SignatureDeleteWarning {
            get {
                return ResourceManager.GetString("SignatureDeleteWarning", resourceCulture);
            }
        }
        
        public static string SignatureTypeDeleteWarning {
            get {
                return ResourceManager.GetString("SignatureTypeDeleteWarning", resourceCulture);
            }
        }
        
        public static string SignatureTypeNotAccessibleForObjectsList {
            get {
                return ResourceManager.GetString("SignatureTypeNotAccessibleForObjectsList", resourceCulture);
            }
        }
        
        public static string SignatureTypeNotAccessibleForReference {
            get {
                return ResourceManager.GetString("SignatureTypeNotAccessibleForReference", resourceCulture);
            }
        }
        
        public static string SignatureTypeNotFound {
            get {
                return ResourceManager.GetString("SignatureTypeNotFound", resourceCulture);
            }
        }
        
        public static string SignedObjectChanged {
            get {
                return ResourceManager.GetString("SignedObjectChanged", resourceCulture);
            }
        }
        
        public static string SlaveReferenceIsNullError {
            get {
                return ResourceManager.GetString("SlaveReferenceIsNullError", resourceCulture);
            }
        }
        
        public static string SmtpServerNameIsRequiredMessage {
            get {
                return ResourceManager.GetString("SmtpServerNameIsRequiredMessage", resourceCulture);
            }
        }
        
        public static string SmtpServerPortIsRequiredMessage {
            get {
                return ResourceManager.GetString("SmtpServerPortIsRequiredMessage", resourceCulture);
            }
        }
        
        public static string SocketExceptionText {
            get {
                return ResourceManager.GetString("SocketExceptionText", resourceCulture);
            }
        }
        
        public static string SolutionWithoutExecutorQuestion {
            get {
                return ResourceManager.GetString("SolutionWithoutExecutorQuestion", resourceCulture);
            }
        }
        
        public static string SomeListValuesHaveExceedingLength {
            get {
                return ResourceManager.GetString("SomeListValuesHaveExceedingLength", resourceCulture);
            }
        }
        
        public static string SourceApplicabilityIntervalsChangedMessage {
            get {
                return ResourceManager.GetString("SourceApplicabilityIntervalsChangedMessage", resourceCulture);
            }
        }
        
        public static string SourceFileNotFoundError {
            get {
                return ResourceManager.GetString("SourceFileNotFoundError", resourceCulture);
            }
        }
        
        public static string SourceHasNotBeenSpecified {
            get {
                return ResourceManager.GetString("SourceHasNotBeenSpecified", resourceCulture);
            }
        }
        
        public static string SourceInstanceAndTargetHierarchyLinkParentStructuresMismatch {
            get {
                return ResourceManager.GetString("SourceInstanceAndTargetHierarchyLinkParentStructuresMismatch", resourceCulture);
            }
        }
        
        public static string SourceObjectNotSelectedError {
            get {
                return ResourceManager.GetString("SourceObjectNotSelectedError", resourceCulture);
            }
        }
        
        public static string SourceStructureNotSet {
            get {
                return ResourceManager.GetString("SourceStructureNotSet", resourceCulture);
            }
        }
        
        public static string SourceTreeNotInitialized {
            get {
                return ResourceManager.GetString("SourceTreeNotInitialized", resourceCulture);
            }
        }
        
        public static string SpecialReferenceDoesNotSupportObjectClassError {
            get {
                return ResourceManager.GetString("SpecialReferenceDoesNotSupportObjectClassError", resourceCulture);
            }
        }
        
        public static string SpecialReferenceNotRegisteredError {
            get {
                return ResourceManager.GetString("SpecialReferenceNotRegisteredError", resourceCulture);
            }
        }
        
        public static string SpecificationHasNoLinkedFiles {
            get {
                return ResourceManager.GetString("SpecificationHasNoLinkedFiles", resourceCulture);
            }
        }
        
        public static string SpecifiedFileNotFoundException {
            get {
                return ResourceManager.GetString("SpecifiedFileNotFoundException", resourceCulture);
            }
        }
        
        public static string SpellCheckerInitializationError {
            get {
                return ResourceManager.GetString("SpellCheckerInitializationError", resourceCulture);
            }
        }
        
        public static string StageDoesNotExistError {
            get {
                return ResourceManager.GetString("StageDoesNotExistError", resourceCulture);
            }
        }
        
        public static string StageIsNotInSchemeError {
            get {
                return ResourceManager.GetString("StageIsNotInSchemeError", resourceCulture);
            }
        }
        
        public static string StageNotFoundException {
            get {
                return ResourceManager.GetString("StageNotFoundException", resourceCulture);
            }
        }
        
        public static string StandardSizesCreatedInformation {
            get {
                return ResourceManager.GetString("StandardSizesCreatedInformation", resourceCulture);
            }
        }
        
        public static string StandardSizesCreatedWarning {
            get {
                return ResourceManager.GetString("StandardSizesCreatedWarning", resourceCulture);
            }
        }
        
        public static string StartNumberIsNegativeError {
            get {
                return ResourceManager.GetString("StartNumberIsNegativeError", resourceCulture);
            }
        }
        
        public static string StartShouldBeBeforeEnd {
            get {
                return ResourceManager.GetString("StartShouldBeBeforeEnd", resourceCulture);
            }
        }
        
        public static string StepVariableDataInvalidRegistrationToProduct {
            get {
                return ResourceManager.GetString("StepVariableDataInvalidRegistrationToProduct", resourceCulture);
            }
        }
        
        public static string StopMacroProcessing {
            get {
                return ResourceManager.GetString("StopMacroProcessing", resourceCulture);
            }
        }
        
        public static string StorageChangeNotSupportedError {
            get {
                return ResourceManager.GetString("StorageChangeNotSupportedError", resourceCulture);
            }
        }
        
        public static string StringConcatActivityDescription {
            get {
                return ResourceManager.GetString("StringConcatActivityDescription", resourceCulture);
            }
        }
        
        public static string StringFormatNoSupportsEncryption {
            get {
                return ResourceManager.GetString("StringFormatNoSupportsEncryption", resourceCulture);
            }
        }
        
        public static string StringJoinActivityDescription {
            get {
                return ResourceManager.GetString("StringJoinActivityDescription", resourceCulture);
            }
        }
        
        public static string StringParameterIsTooLong {
            get {
                return ResourceManager.GetString("StringParameterIsTooLong", resourceCulture);
            }
        }
        
        public static string StringParameterWithMaxLengthCanNotBeIndexedError {
            get {
                return ResourceManager.GetString("StringParameterWithMaxLengthCanNotBeIndexedError", resourceCulture);
            }
        }
        
        public static string StructuredDocumentFileVersionConflict {
            get {
                return ResourceManager.GetString("StructuredDocumentFileVersionConflict", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsCannotDefineNodeType {
            get {
                return ResourceManager.GetString("StructuredDocumentsCannotDefineNodeType", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsDialogCancelQuestion {
            get {
                return ResourceManager.GetString("StructuredDocumentsDialogCancelQuestion", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsDocumentObfuscating {
            get {
                return ResourceManager.GetString("StructuredDocumentsDocumentObfuscating", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsErrorWhileObfuscating {
            get {
                return ResourceManager.GetString("StructuredDocumentsErrorWhileObfuscating", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsExportError {
            get {
                return ResourceManager.GetString("StructuredDocumentsExportError", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsExportingToDOCs {
            get {
                return ResourceManager.GetString("StructuredDocumentsExportingToDOCs", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsFileEmpryError {
            get {
                return ResourceManager.GetString("StructuredDocumentsFileEmpryError", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsFileExportCanceled {
            get {
                return ResourceManager.GetString("StructuredDocumentsFileExportCanceled", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsFileImportError {
            get {
                return ResourceManager.GetString("StructuredDocumentsFileImportError", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsFileNotPicked {
            get {
                return ResourceManager.GetString("StructuredDocumentsFileNotPicked", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsImportingFile {
            get {
                return ResourceManager.GetString("StructuredDocumentsImportingFile", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsIncorrectTypeMessage {
            get {
                return ResourceManager.GetString("StructuredDocumentsIncorrectTypeMessage", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsLicenseNotFound {
            get {
                return ResourceManager.GetString("StructuredDocumentsLicenseNotFound", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsListNodeAddingError {
            get {
                return ResourceManager.GetString("StructuredDocumentsListNodeAddingError", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsLoadingDocumentBookmarks {
            get {
                return ResourceManager.GetString("StructuredDocumentsLoadingDocumentBookmarks", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsLoadingDocumentView {
            get {
                return ResourceManager.GetString("StructuredDocumentsLoadingDocumentView", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsNumberingNotExist {
            get {
                return ResourceManager.GetString("StructuredDocumentsNumberingNotExist", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsNumberToRomanArgumentIsNegative {
            get {
                return ResourceManager.GetString("StructuredDocumentsNumberToRomanArgumentIsNegative", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsObfuscationCanceled {
            get {
                return ResourceManager.GetString("StructuredDocumentsObfuscationCanceled", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsObfuscationCompleted {
            get {
                return ResourceManager.GetString("StructuredDocumentsObfuscationCompleted", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsParsingFile {
            get {
                return ResourceManager.GetString("StructuredDocumentsParsingFile", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsReadingDocumentError {
            get {
                return ResourceManager.GetString("StructuredDocumentsReadingDocumentError", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsReadingError {
            get {
                return ResourceManager.GetString("StructuredDocumentsReadingError", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsReferenceNotFound {
            get {
                return ResourceManager.GetString("StructuredDocumentsReferenceNotFound", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsStylesNotExist {
            get {
                return ResourceManager.GetString("StructuredDocumentsStylesNotExist", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsUpdatingNodes {
            get {
                return ResourceManager.GetString("StructuredDocumentsUpdatingNodes", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsUploadingCancelled {
            get {
                return ResourceManager.GetString("StructuredDocumentsUploadingCancelled", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsUploadingCompleted {
            get {
                return ResourceManager.GetString("StructuredDocumentsUploadingCompleted", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsUploadingInfo {
            get {
                return ResourceManager.GetString("StructuredDocumentsUploadingInfo", resourceCulture);
            }
        }
        
        public static string StructuredDocumentsWrongTokenType {
            get {
                return ResourceManager.GetString("StructuredDocumentsWrongTokenType", resourceCulture);
            }
        }
        
        public static string StructureNotContainsElements {
            get {
                return ResourceManager.GetString("StructureNotContainsElements", resourceCulture);
            }
        }
        
        public static string StructureOnDateDeniedEdit {
            get {
                return ResourceManager.GetString("StructureOnDateDeniedEdit", resourceCulture);
            }
        }
        
        public static string StructureTypesReferenceDefaultName {
            get {
                return ResourceManager.GetString("StructureTypesReferenceDefaultName", resourceCulture);
            }
        }
        
        public static string SubstituteAlreadyExistsExceptionMessage {
            get {
                return ResourceManager.GetString("SubstituteAlreadyExistsExceptionMessage", resourceCulture);
            }
        }
        
        public static string SubstituteForCurrentDesignContextForEditObjectError {
            get {
                return ResourceManager.GetString("SubstituteForCurrentDesignContextForEditObjectError", resourceCulture);
            }
        }
        
        public static string SuchFieldAlreadyExists {
            get {
                return ResourceManager.GetString("SuchFieldAlreadyExists", resourceCulture);
            }
        }
        
        public static string SuchSummaryExists {
            get {
                return ResourceManager.GetString("SuchSummaryExists", resourceCulture);
            }
        }
        
        public static string SupportPeriodExpiredErrorDetails {
            get {
                return ResourceManager.GetString("SupportPeriodExpiredErrorDetails", resourceCulture);
            }
        }
        
        public static string SupportPeriodExpiredErrorDetailsFromat {
            get {
                return ResourceManager.GetString("SupportPeriodExpiredErrorDetailsFromat", resourceCulture);
            }
        }
        
        public static string SuspendTaskError {
            get {
                return ResourceManager.GetString("SuspendTaskError", resourceCulture);
            }
        }
        
        public static string SwitchActivityDescription {
            get {
                return ResourceManager.GetString("SwitchActivityDescription", resourceCulture);
            }
        }
        
        public static string SyncRuleError {
            get {
                return ResourceManager.GetString("SyncRuleError", resourceCulture);
            }
        }
        
        public static string SystemActionIsNullError {
            get {
                return ResourceManager.GetString("SystemActionIsNullError", resourceCulture);
            }
        }
        
        public static string SystemEventCannotBeInitializedByMacro {
            get {
                return ResourceManager.GetString("SystemEventCannotBeInitializedByMacro", resourceCulture);
            }
        }
        
        public static string SystemNomenclatureParameterInRuleError {
            get {
                return ResourceManager.GetString("SystemNomenclatureParameterInRuleError", resourceCulture);
            }
        }
        
        public static string SystemParameterNotFoundError {
            get {
                return ResourceManager.GetString("SystemParameterNotFoundError", resourceCulture);
            }
        }
        
        public static string SystemParameterNotSupported {
            get {
                return ResourceManager.GetString("SystemParameterNotSupported", resourceCulture);
            }
        }
        
        public static string SystemReferenceParameterInRuleError {
            get {
                return ResourceManager.GetString("SystemReferenceParameterInRuleError", resourceCulture);
            }
        }
        
        public static string SystemWindowNotFoundWarning {
            get {
                return ResourceManager.GetString("SystemWindowNotFoundWarning", resourceCulture);
            }
        }
        
        public static string SystemWindowNotSelectedWarning {
            get {
                return ResourceManager.GetString("SystemWindowNotSelectedWarning", resourceCulture);
            }
        }
        
        public static string TableAlreadyExistInClass {
            get {
                return ResourceManager.GetString("TableAlreadyExistInClass", resourceCulture);
            }
        }
        
        public static string TableAlreadyExists {
            get {
                return ResourceManager.GetString("TableAlreadyExists", resourceCulture);
            }
        }
        
        public static string TableCellNotFound {
            get {
                return ResourceManager.GetString("TableCellNotFound", resourceCulture);
            }
        }
        
        public static string TableCellsNotFound {
            get {
                return ResourceManager.GetString("TableCellsNotFound", resourceCulture);
            }
        }
        
        public static string TableNameCanNotStartWithDigitError {
            get {
                return ResourceManager.GetString("TableNameCanNotStartWithDigitError", resourceCulture);
            }
        }
        
        public static string TableNameReservedExceptionMessage {
            get {
                return ResourceManager.GetString("TableNameReservedExceptionMessage", resourceCulture);
            }
        }
        
        public static string TableNotSelected {
            get {
                return ResourceManager.GetString("TableNotSelected", resourceCulture);
            }
        }
        
        public static string TableNotSelectedMessage {
            get {
                return ResourceManager.GetString("TableNotSelectedMessage", resourceCulture);
            }
        }
        
        public static string TableSettingsDoNotSpecifyLinkBetweenObjectInColumnOrRowAndIntermediateObject {
            get {
                return ResourceManager.GetString("TableSettingsDoNotSpecifyLinkBetweenObjectInColumnOrRowAndIntermediateObject", resourceCulture);
            }
        }
        
        public static string TableStringNotFound {
            get {
                return ResourceManager.GetString("TableStringNotFound", resourceCulture);
            }
        }
        
        public static string TableStringsNotFound {
            get {
                return ResourceManager.GetString("TableStringsNotFound", resourceCulture);
            }
        }
        
        public static string TargetDesignContextSelectedError {
            get {
                return ResourceManager.GetString("TargetDesignContextSelectedError", resourceCulture);
            }
        }
        
        public static string TargetObjectHasNotLinkToFileReference {
            get {
                return ResourceManager.GetString("TargetObjectHasNotLinkToFileReference", resourceCulture);
            }
        }
        
        public static string TargetRootObjectNotSet {
            get {
                return ResourceManager.GetString("TargetRootObjectNotSet", resourceCulture);
            }
        }
        
        public static string TargetTreeNotInitialized {
            get {
                return ResourceManager.GetString("TargetTreeNotInitialized", resourceCulture);
            }
        }
        
        public static string TaskContainsExecutorError {
            get {
                return ResourceManager.GetString("TaskContainsExecutorError", resourceCulture);
            }
        }
        
        public static string TaskFolderDeleteAccessError {
            get {
                return ResourceManager.GetString("TaskFolderDeleteAccessError", resourceCulture);
            }
        }
        
        public static string TaskIsAcceptedOrRejectedError {
            get {
                return ResourceManager.GetString("TaskIsAcceptedOrRejectedError", resourceCulture);
            }
        }
        
        public static string TaskIsCompleteError {
            get {
                return ResourceManager.GetString("TaskIsCompleteError", resourceCulture);
            }
        }
        
        public static string TaskNotAcceptedError {
            get {
                return ResourceManager.GetString("TaskNotAcceptedError", resourceCulture);
            }
        }
        
        public static string TaskNotSentError {
            get {
                return ResourceManager.GetString("TaskNotSentError", resourceCulture);
            }
        }
        
        public static string TaskPercentCompleteUpdateMessage {
            get {
                return ResourceManager.GetString("TaskPercentCompleteUpdateMessage", resourceCulture);
            }
        }
        
        public static string TasksIsCompleteError {
            get {
                return ResourceManager.GetString("TasksIsCompleteError", resourceCulture);
            }
        }
        
        public static string TaskWasSentOrHasInvalidStatus {
            get {
                return ResourceManager.GetString("TaskWasSentOrHasInvalidStatus", resourceCulture);
            }
        }
        
        public static string TechnologicalObjectAlreadyExist {
            get {
                return ResourceManager.GetString("TechnologicalObjectAlreadyExist", resourceCulture);
            }
        }
        
        public static string TechnologyAdapterNotExisting {
            get {
                return ResourceManager.GetString("TechnologyAdapterNotExisting", resourceCulture);
            }
        }
        
        public static string TechnologyAllParentsNotSupportingProducedProductsLink {
            get {
                return ResourceManager.GetString("TechnologyAllParentsNotSupportingProducedProductsLink", resourceCulture);
            }
        }
        
        public static string TechnologyAssemblyNodeNotLinked {
            get {
                return ResourceManager.GetString("TechnologyAssemblyNodeNotLinked", resourceCulture);
            }
        }
        
        public static string TechnologyAssemblyNodeNotSelected {
            get {
                return ResourceManager.GetString("TechnologyAssemblyNodeNotSelected", resourceCulture);
            }
        }
        
        public static string TechnologyAttempToWrongObjectTypeToAssemblyOperation {
            get {
                return ResourceManager.GetString("TechnologyAttempToWrongObjectTypeToAssemblyOperation", resourceCulture);
            }
        }
        
        public static string TechnologyBlankParameterNotFound {
            get {
                return ResourceManager.GetString("TechnologyBlankParameterNotFound", resourceCulture);
            }
        }
        
        public static string TechnologyCannotAddAssemblyNodeAsPart {
            get {
                return ResourceManager.GetString("TechnologyCannotAddAssemblyNodeAsPart", resourceCulture);
            }
        }
        
        public static string TechnologyCannotCreateDialogForType {
            get {
                return ResourceManager.GetString("TechnologyCannotCreateDialogForType", resourceCulture);
            }
        }
        
        public static string TechnologyCannotFindSupportReportsObject {
            get {
                return ResourceManager.GetString("TechnologyCannotFindSupportReportsObject", resourceCulture);
            }
        }
        
        public static string TechnologyCloseImageTokenExpected {
            get {
                return ResourceManager.GetString("TechnologyCloseImageTokenExpected", resourceCulture);
            }
        }
        
        public static string TechnologyCloseTableTokenExpected {
            get {
                return ResourceManager.GetString("TechnologyCloseTableTokenExpected", resourceCulture);
            }
        }
        
        public static string TechnologyDependencyTypeNotSet {
            get {
                return ResourceManager.GetString("TechnologyDependencyTypeNotSet", resourceCulture);
            }
        }
        
        public static string TechnologyDisconnectMaterial {
            get {
                return ResourceManager.GetString("TechnologyDisconnectMaterial", resourceCulture);
            }
        }
        
        public static string TechnologyDocumentKitIsMissing {
            get {
                return ResourceManager.GetString("TechnologyDocumentKitIsMissing", resourceCulture);
            }
        }
        
        public static string TechnologyFailToCreateHierarchyLink {
            get {
                return ResourceManager.GetString("TechnologyFailToCreateHierarchyLink", resourceCulture);
            }
        }
        
        public static string TechnologyFromObjectMissingInDependency {
            get {
                return ResourceManager.GetString("TechnologyFromObjectMissingInDependency", resourceCulture);
            }
        }
        
        public static string TechnologyGraphHasCycles {
            get {
                return ResourceManager.GetString("TechnologyGraphHasCycles", resourceCulture);
            }
        }
        
        public static string TechnologyImageNameExpected {
            get {
                return ResourceManager.GetString("TechnologyImageNameExpected", resourceCulture);
            }
        }
        
        public static string TechnologyLinkToSchemesIsMissing {
            get {
                return ResourceManager.GetString("TechnologyLinkToSchemesIsMissing", resourceCulture);
            }
        }
        
        public static string TechnologyLinkToTechnologyDependenciesIsMissing {
            get {
                return ResourceManager.GetString("TechnologyLinkToTechnologyDependenciesIsMissing", resourceCulture);
            }
        }
        
        public static string TechnologyMissingTechnologicalObjectInDocument {
            get {
                return ResourceManager.GetString("TechnologyMissingTechnologicalObjectInDocument", resourceCulture);
            }
        }
        
        public static string TechnologyMissingTechnologicalObjectInDocument_Duplicate_1_ {
            get {
                return ResourceManager.GetString("TechnologyMissingTechnologicalObjectInDocument_Duplicate[1]", resourceCulture);
            }
        }
        
        public static string TechnologyMoreThenOneStructureIsActive {
            get {
                return ResourceManager.GetString("TechnologyMoreThenOneStructureIsActive", resourceCulture);
            }
        }
        
        public static string TechnologyNeedAssemblyNodeLink {
            get {
                return ResourceManager.GetString("TechnologyNeedAssemblyNodeLink", resourceCulture);
            }
        }
        
        public static string TechnologyNeedPartsLink {
            get {
                return ResourceManager.GetString("TechnologyNeedPartsLink", resourceCulture);
            }
        }
        
        public static string TechnologyNeedToCreateAssemblyOperationForMainProductQuestion {
            get {
                return ResourceManager.GetString("TechnologyNeedToCreateAssemblyOperationForMainProductQuestion", resourceCulture);
            }
        }
        
        public static string TechnologyNetGraphHasCycles {
            get {
                return ResourceManager.GetString("TechnologyNetGraphHasCycles", resourceCulture);
            }
        }
        
        public static string TechnologyNextLineTokenExpected {
            get {
                return ResourceManager.GetString("TechnologyNextLineTokenExpected", resourceCulture);
            }
        }
        
        public static string TechnologyObjectIsNotChanging {
            get {
                return ResourceManager.GetString("TechnologyObjectIsNotChanging", resourceCulture);
            }
        }
        
        public static string TechnologyObjectMissingInSpecifiedPath {
            get {
                return ResourceManager.GetString("TechnologyObjectMissingInSpecifiedPath", resourceCulture);
            }
        }
        
        public static string TechnologyObjectNotSupportHighlighting {
            get {
                return ResourceManager.GetString("TechnologyObjectNotSupportHighlighting", resourceCulture);
            }
        }
        
        public static string TechnologyOnlyTechProcessCanCreateAssemblyOperations {
            get {
                return ResourceManager.GetString("TechnologyOnlyTechProcessCanCreateAssemblyOperations", resourceCulture);
            }
        }
        
        public static string TechnologyParameterNotFound {
            get {
                return ResourceManager.GetString("TechnologyParameterNotFound", resourceCulture);
            }
        }
        
        public static string TechnologyPickSizeType {
            get {
                return ResourceManager.GetString("TechnologyPickSizeType", resourceCulture);
            }
        }
        
        public static string TechnologyProcessRequiresInstructionType {
            get {
                return ResourceManager.GetString("TechnologyProcessRequiresInstructionType", resourceCulture);
            }
        }
        
        public static string TechnologyProducedProductNotExistInConfiguration {
            get {
                return ResourceManager.GetString("TechnologyProducedProductNotExistInConfiguration", resourceCulture);
            }
        }
        
        public static string TechnologyProducedProductNotLinked {
            get {
                return ResourceManager.GetString("TechnologyProducedProductNotLinked", resourceCulture);
            }
        }
        
        public static string TechnologyReportColumnNotFound {
            get {
                return ResourceManager.GetString("TechnologyReportColumnNotFound", resourceCulture);
            }
        }
        
        public static string TechnologyRoughnessNotSet {
            get {
                return ResourceManager.GetString("TechnologyRoughnessNotSet", resourceCulture);
            }
        }
        
        public static string TechnologySaveTechnologyObject {
            get {
                return ResourceManager.GetString("TechnologySaveTechnologyObject", resourceCulture);
            }
        }
        
        public static string TechnologySchemeObjectMustInheritReferenceObject {
            get {
                return ResourceManager.GetString("TechnologySchemeObjectMustInheritReferenceObject", resourceCulture);
            }
        }
        
        public static string TechnologySelectedAssemblyNodeNotContainingChildren {
            get {
                return ResourceManager.GetString("TechnologySelectedAssemblyNodeNotContainingChildren", resourceCulture);
            }
        }
        
        public static string TechnologySelectTypeInTreeTip {
            get {
                return ResourceManager.GetString("TechnologySelectTypeInTreeTip", resourceCulture);
            }
        }
        
        public static string TechnologyShowRoughnessInParameterValue {
            get {
                return ResourceManager.GetString("TechnologyShowRoughnessInParameterValue", resourceCulture);
            }
        }
        
        public static string TechnologyTableNameExpected {
            get {
                return ResourceManager.GetString("TechnologyTableNameExpected", resourceCulture);
            }
        }
        
        public static string TechnologyTakeFullSize {
            get {
                return ResourceManager.GetString("TechnologyTakeFullSize", resourceCulture);
            }
        }
        
        public static string TechnologyTextEditorInsertionIndexError {
            get {
                return ResourceManager.GetString("TechnologyTextEditorInsertionIndexError", resourceCulture);
            }
        }
        
        public static string TechnologyTextEditorSelectionLengthError {
            get {
                return ResourceManager.GetString("TechnologyTextEditorSelectionLengthError", resourceCulture);
            }
        }
    }
}

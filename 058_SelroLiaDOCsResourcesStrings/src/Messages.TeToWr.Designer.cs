namespace SelroLia.DOCs.Resources.Strings {
    public partial class Messages {
        
        public static string TechnologyVariableDataMustHaveProduct {
            get {
                return ResourceManager.GetString("TechnologyVariableDataMustHaveProduct", resourceCulture);
            }
        }
        
        public static string TechnologyWrongTypeMethodParameter {
            get {
                return ResourceManager.GetString("TechnologyWrongTypeMethodParameter", resourceCulture);
            }
        }
        
        public static string TechProcessParametersNeedTechProcessSketch {
            get {
                return ResourceManager.GetString("TechProcessParametersNeedTechProcessSketch", resourceCulture);
            }
        }
        
        public static string TemplateFileCopyError {
            get {
                return ResourceManager.GetString("TemplateFileCopyError", resourceCulture);
            }
        }
        
        public static string TermGroupItemSourceIsEmptyError {
            get {
                return ResourceManager.GetString("TermGroupItemSourceIsEmptyError", resourceCulture);
            }
        }
        
        public static string TermGroupItemSourceIsNotFilterSourceError {
            get {
                return ResourceManager.GetString("TermGroupItemSourceIsNotFilterSourceError", resourceCulture);
            }
        }
        
        public static string TermMasterGroupNotEqualFilterMasterGroupError {
            get {
                return ResourceManager.GetString("TermMasterGroupNotEqualFilterMasterGroupError", resourceCulture);
            }
        }
        
        public static string TestMailMessageException {
            get {
                return ResourceManager.GetString("TestMailMessageException", resourceCulture);
            }
        }
        
        public static string TestMailMessageSent {
            get {
                return ResourceManager.GetString("TestMailMessageSent", resourceCulture);
            }
        }
        
        public static string TestPeriodExpiredErrorDetails {
            get {
                return ResourceManager.GetString("TestPeriodExpiredErrorDetails", resourceCulture);
            }
        }
        
        public static string TextElementNotFound {
            get {
                return ResourceManager.GetString("TextElementNotFound", resourceCulture);
            }
        }
        
        public static string TextElementsNotFound {
            get {
                return ResourceManager.GetString("TextElementsNotFound", resourceCulture);
            }
        }
        
        public static string TextFilePrototypeNotFoundException {
            get {
                return ResourceManager.GetString("TextFilePrototypeNotFoundException", resourceCulture);
            }
        }
        
        public static string TextToTableOutputError {
            get {
                return ResourceManager.GetString("TextToTableOutputError", resourceCulture);
            }
        }
        
        public static string SelroLiaCADNotInstalled {
            get {
                return ResourceManager.GetString("SelroLiaCADNotInstalled", resourceCulture);
            }
        }
        
        public static string TimeoutExceptionText {
            get {
                return ResourceManager.GetString("TimeoutExceptionText", resourceCulture);
            }
        }
        
        public static string TimeSpanValueIsOutOfRange {
            get {
                return ResourceManager.GetString("TimeSpanValueIsOutOfRange", resourceCulture);
            }
        }
        
        public static string ToggleObjectInstanceCommandInstanceNotFound {
            get {
                return ResourceManager.GetString("ToggleObjectInstanceCommandInstanceNotFound", resourceCulture);
            }
        }
        
        public static string ToIsEmptyError {
            get {
                return ResourceManager.GetString("ToIsEmptyError", resourceCulture);
            }
        }
        
        public static string ToleranceErrorUsing {
            get {
                return ResourceManager.GetString("ToleranceErrorUsing", resourceCulture);
            }
        }
        
        public static string TransferringFileFromServerError {
            get {
                return ResourceManager.GetString("TransferringFileFromServerError", resourceCulture);
            }
        }
        
        public static string TransferringFileToServerError {
            get {
                return ResourceManager.GetString("TransferringFileToServerError", resourceCulture);
            }
        }
        
        public static string TransitionExistsError {
            get {
                return ResourceManager.GetString("TransitionExistsError", resourceCulture);
            }
        }
        
        public static string TriggerIsNullError {
            get {
                return ResourceManager.GetString("TriggerIsNullError", resourceCulture);
            }
        }
        
        public static string TryCatchActivityDescription {
            get {
                return ResourceManager.GetString("TryCatchActivityDescription", resourceCulture);
            }
        }
        
        public static string TypeCannotBeUsed {
            get {
                return ResourceManager.GetString("TypeCannotBeUsed", resourceCulture);
            }
        }
        
        public static string TypeConversionNotSupportedError {
            get {
                return ResourceManager.GetString("TypeConversionNotSupportedError", resourceCulture);
            }
        }
        
        public static string TypeGroupOperationHasNotVariableData {
            get {
                return ResourceManager.GetString("TypeGroupOperationHasNotVariableData", resourceCulture);
            }
        }
        
        public static string TypeInheritanceError {
            get {
                return ResourceManager.GetString("TypeInheritanceError", resourceCulture);
            }
        }
        
        public static string TypeIsNotSupportedByClassObjectAttribute {
            get {
                return ResourceManager.GetString("TypeIsNotSupportedByClassObjectAttribute", resourceCulture);
            }
        }
        
        public static string TypeNotMatchError {
            get {
                return ResourceManager.GetString("TypeNotMatchError", resourceCulture);
            }
        }
        
        public static string TypeNotSupportedException {
            get {
                return ResourceManager.GetString("TypeNotSupportedException", resourceCulture);
            }
        }
        
        public static string UnableConnectObjectOfInvisibleDatasetError {
            get {
                return ResourceManager.GetString("UnableConnectObjectOfInvisibleDatasetError", resourceCulture);
            }
        }

        public static string UnableGoToInnactiveReferenceObjectError {
            get {
                return ResourceManager.GetString("UnableGoToInnactiveReferenceObjectError", resourceCulture);
            }
        }
        
        public static string UnableGoToInvisibleObjectError {
            get {
                return ResourceManager.GetString("UnableGoToInvisibleObjectError", resourceCulture);
            }
        }
        
        public static string UnableGoToRemovedObjectError {
            get {
                return ResourceManager.GetString("UnableGoToRemovedObjectError", resourceCulture);
            }
        }
        
        public static string UnableOpenReferenceMessage {
            get {
                return ResourceManager.GetString("UnableOpenReferenceMessage", resourceCulture);
            }
        }
        
        public static string UnableToCheckOutFile {
            get {
                return ResourceManager.GetString("UnableToCheckOutFile", resourceCulture);
            }
        }
        
        public static string UnableToCreateFolderMessage {
            get {
                return ResourceManager.GetString("UnableToCreateFolderMessage", resourceCulture);
            }
        }
        
        public static string UnableToCreateNomenclatureObject {
            get {
                return ResourceManager.GetString("UnableToCreateNomenclatureObject", resourceCulture);
            }
        }
        
        public static string UnableToSaveFile {
            get {
                return ResourceManager.GetString("UnableToSaveFile", resourceCulture);
            }
        }
        
        public static string UnableToUpdateFile {
            get {
                return ResourceManager.GetString("UnableToUpdateFile", resourceCulture);
            }
        }
        
        public static string UnavailableLicensesMessage {
            get {
                return ResourceManager.GetString("UnavailableLicensesMessage", resourceCulture);
            }
        }
        
        public static string UnCheckedFileByCurrentUserException {
            get {
                return ResourceManager.GetString("UnCheckedFileByCurrentUserException", resourceCulture);
            }
        }
        
        public static string UncompletedTaskDeleteDenied {
            get {
                return ResourceManager.GetString("UncompletedTaskDeleteDenied", resourceCulture);
            }
        }
        
        public static string UncorrectAdminInPersonalSubscriptionError {
            get {
                return ResourceManager.GetString("UncorrectAdminInPersonalSubscriptionError", resourceCulture);
            }
        }
        
        public static string UncorrectEmailInPersonalSubscriptionError {
            get {
                return ResourceManager.GetString("UncorrectEmailInPersonalSubscriptionError", resourceCulture);
            }
        }
        
        public static string UncorrectMacroInPersonalSubscriptionError {
            get {
                return ResourceManager.GetString("UncorrectMacroInPersonalSubscriptionError", resourceCulture);
            }
        }
        
        public static string UncorrectUserInPersonalSubscriptionError {
            get {
                return ResourceManager.GetString("UncorrectUserInPersonalSubscriptionError", resourceCulture);
            }
        }
        
        public static string UndoCheckOutErrorExceptionMessage {
            get {
                return ResourceManager.GetString("UndoCheckOutErrorExceptionMessage", resourceCulture);
            }
        }
        
        public static string UndoCheckOutWarning {
            get {
                return ResourceManager.GetString("UndoCheckOutWarning", resourceCulture);
            }
        }
        
        public static string UndoChekOutExistAnyUsersObjectsQuestion {
            get {
                return ResourceManager.GetString("UndoChekOutExistAnyUsersObjectsQuestion", resourceCulture);
            }
        }
        
        public static string UndoSelectNoNameObjectChangesQuestion {
            get {
                return ResourceManager.GetString("UndoSelectNoNameObjectChangesQuestion", resourceCulture);
            }
        }
        
        public static string UndoSelectObjectChangesQuestion {
            get {
                return ResourceManager.GetString("UndoSelectObjectChangesQuestion", resourceCulture);
            }
        }
        
        public static string UndoSelectObjectsChangesQuestion {
            get {
                return ResourceManager.GetString("UndoSelectObjectsChangesQuestion", resourceCulture);
            }
        }
        
        public static string UnexpectedFilterMasterGroupError {
            get {
                return ResourceManager.GetString("UnexpectedFilterMasterGroupError", resourceCulture);
            }
        }
        
        public static string UnexpectedReferenceCatalogFolderError {
            get {
                return ResourceManager.GetString("UnexpectedReferenceCatalogFolderError", resourceCulture);
            }
        }
        
        public static string UnexpectedTypeError {
            get {
                return ResourceManager.GetString("UnexpectedTypeError", resourceCulture);
            }
        }
        
        public static string UnexpectedValueTypeError {
            get {
                return ResourceManager.GetString("UnexpectedValueTypeError", resourceCulture);
            }
        }
        
        public static string UnexpectedXmlElementMessage {
            get {
                return ResourceManager.GetString("UnexpectedXmlElementMessage", resourceCulture);
            }
        }
        
        public static string Unique {
            get {
                return ResourceManager.GetString("Unique", resourceCulture);
            }
        }
        
        public static string UniqueIndexNotSaved {
            get {
                return ResourceManager.GetString("UniqueIndexNotSaved", resourceCulture);
            }
        }
        
        public static string UniqueIndexParameterChangeNotSupportedError {
            get {
                return ResourceManager.GetString("UniqueIndexParameterChangeNotSupportedError", resourceCulture);
            }
        }
        
        public static string UniqueObjectAddedMessage {
            get {
                return ResourceManager.GetString("UniqueObjectAddedMessage", resourceCulture);
            }
        }
        
        public static string UniqueObjectObjectInRecycleBinMessage {
            get {
                return ResourceManager.GetString("UniqueObjectObjectInRecycleBinMessage", resourceCulture);
            }
        }
        
        public static string UniqueParametersNotSelectedWarning {
            get {
                return ResourceManager.GetString("UniqueParametersNotSelectedWarning", resourceCulture);
            }
        }
        
        public static string UnitMeasureNotFound {
            get {
                return ResourceManager.GetString("UnitMeasureNotFound", resourceCulture);
            }
        }
        
        public static string UnitsReferenceNotFound {
            get {
                return ResourceManager.GetString("UnitsReferenceNotFound", resourceCulture);
            }
        }
        
        public static string UnknownAccessTypeError {
            get {
                return ResourceManager.GetString("UnknownAccessTypeError", resourceCulture);
            }
        }
        
        public static string UnknownColumnTypeError {
            get {
                return ResourceManager.GetString("UnknownColumnTypeError", resourceCulture);
            }
        }
        
        public static string UnknownDataTypeError {
            get {
                return ResourceManager.GetString("UnknownDataTypeError", resourceCulture);
            }
        }
        
        public static string UnknownExecutorCandidateStatusError {
            get {
                return ResourceManager.GetString("UnknownExecutorCandidateStatusError", resourceCulture);
            }
        }
        
        public static string UnknownObjectFileStorageError {
            get {
                return ResourceManager.GetString("UnknownObjectFileStorageError", resourceCulture);
            }
        }
        
        public static string UnknownPermissionExceptionText {
            get {
                return ResourceManager.GetString("UnknownPermissionExceptionText", resourceCulture);
            }
        }
        
        public static string UnknownReferenceWarning {
            get {
                return ResourceManager.GetString("UnknownReferenceWarning", resourceCulture);
            }
        }
        
        public static string UnknownShortcutType {
            get {
                return ResourceManager.GetString("UnknownShortcutType", resourceCulture);
            }
        }
        
        public static string UnknownStandardSizesXmlStructure {
            get {
                return ResourceManager.GetString("UnknownStandardSizesXmlStructure", resourceCulture);
            }
        }
        
        public static string UnknownStructureGroupTypeError {
            get {
                return ResourceManager.GetString("UnknownStructureGroupTypeError", resourceCulture);
            }
        }
        
        public static string UnknownStructureModeError {
            get {
                return ResourceManager.GetString("UnknownStructureModeError", resourceCulture);
            }
        }
        
        public static string UnknownWorkFolderWarning {
            get {
                return ResourceManager.GetString("UnknownWorkFolderWarning", resourceCulture);
            }
        }
        
        public static string UnlimitedLengthError {
            get {
                return ResourceManager.GetString("UnlimitedLengthError", resourceCulture);
            }
        }
        
        public static string UnLockSelectObjectChangesQuestion {
            get {
                return ResourceManager.GetString("UnLockSelectObjectChangesQuestion", resourceCulture);
            }
        }
        
        public static string UnLockSelectObjectsChangesQuestion {
            get {
                return ResourceManager.GetString("UnLockSelectObjectsChangesQuestion", resourceCulture);
            }
        }
        
        public static string UnresolvedLinksImportMessage {
            get {
                return ResourceManager.GetString("UnresolvedLinksImportMessage", resourceCulture);
            }
        }
        
        public static string UnsafeValueChanging {
            get {
                return ResourceManager.GetString("UnsafeValueChanging", resourceCulture);
            }
        }
        
        public static string UnsavedTaskDeleteDenied {
            get {
                return ResourceManager.GetString("UnsavedTaskDeleteDenied", resourceCulture);
            }
        }
        
        public static string UnsubscribeReferenceObjectConfirmation {
            get {
                return ResourceManager.GetString("UnsubscribeReferenceObjectConfirmation", resourceCulture);
            }
        }
        
        public static string UntilActivityDescription {
            get {
                return ResourceManager.GetString("UntilActivityDescription", resourceCulture);
            }
        }
        
        public static string UnusedArgumentInFormatString {
            get {
                return ResourceManager.GetString("UnusedArgumentInFormatString", resourceCulture);
            }
        }
        
        public static string UnxepectedValueTypeForValueListOperatorError {
            get {
                return ResourceManager.GetString("UnxepectedValueTypeForValueListOperatorError", resourceCulture);
            }
        }
        
        public static string UpdateConfigurationLinkFromDesignNumber {
            get {
                return ResourceManager.GetString("UpdateConfigurationLinkFromDesignNumber", resourceCulture);
            }
        }
        
        public static string UpdateExistingSignatureQuestion {
            get {
                return ResourceManager.GetString("UpdateExistingSignatureQuestion", resourceCulture);
            }
        }
        
        public static string UpdateObjectPositionsQuestion {
            get {
                return ResourceManager.GetString("UpdateObjectPositionsQuestion", resourceCulture);
            }
        }
        
        public static string UpdateParametersAtUsersFormat {
            get {
                return ResourceManager.GetString("UpdateParametersAtUsersFormat", resourceCulture);
            }
        }
        
        public static string UpdateTaskPercentCompleteError {
            get {
                return ResourceManager.GetString("UpdateTaskPercentCompleteError", resourceCulture);
            }
        }
        
        public static string UpdateViewWithCurrentWindowSettingsQuestion {
            get {
                return ResourceManager.GetString("UpdateViewWithCurrentWindowSettingsQuestion", resourceCulture);
            }
        }
        
        public static string UseDefaultAndRemoveUserDialogsQuestion {
            get {
                return ResourceManager.GetString("UseDefaultAndRemoveUserDialogsQuestion", resourceCulture);
            }
        }
        
        public static string UseDesktopToDeleteObjectsOfCurrentReference {
            get {
                return ResourceManager.GetString("UseDesktopToDeleteObjectsOfCurrentReference", resourceCulture);
            }
        }
        
        public static string UseLinkedObjectAsParentBorrowCommandMessage {
            get {
                return ResourceManager.GetString("UseLinkedObjectAsParentBorrowCommandMessage", resourceCulture);
            }
        }
        
        public static string UserClassChangingDeniedError {
            get {
                return ResourceManager.GetString("UserClassChangingDeniedError", resourceCulture);
            }
        }
        
        public static string UserClientConfigurationDeleteError {
            get {
                return ResourceManager.GetString("UserClientConfigurationDeleteError", resourceCulture);
            }
        }
        
        public static string UserClientConfigurationEditError {
            get {
                return ResourceManager.GetString("UserClientConfigurationEditError", resourceCulture);
            }
        }
        
        public static string UserClientReloadApplicabilityCacheError {
            get {
                return ResourceManager.GetString("UserClientReloadApplicabilityCacheError", resourceCulture);
            }
        }
        
        public static string UserLayoutControlLoadingError {
            get {
                return ResourceManager.GetString("UserLayoutControlLoadingError", resourceCulture);
            }
        }
        
        public static string UserLoginLockedText {
            get {
                return ResourceManager.GetString("UserLoginLockedText", resourceCulture);
            }
        }
        
        public static string UserNotSelected {
            get {
                return ResourceManager.GetString("UserNotSelected", resourceCulture);
            }
        }
        
        public static string UserNotSetError {
            get {
                return ResourceManager.GetString("UserNotSetError", resourceCulture);
            }
        }
        
        public static string UserReferenceNotAvailableError {
            get {
                return ResourceManager.GetString("UserReferenceNotAvailableError", resourceCulture);
            }
        }
        
        public static string UsingInStructuresLinkIsEmptyError {
            get {
                return ResourceManager.GetString("UsingInStructuresLinkIsEmptyError", resourceCulture);
            }
        }
        
        public static string ValidateArgumentError {
            get {
                return ResourceManager.GetString("ValidateArgumentError", resourceCulture);
            }
        }
        
        public static string ValidateFilterDataTableValuesError {
            get {
                return ResourceManager.GetString("ValidateFilterDataTableValuesError", resourceCulture);
            }
        }
        
        public static string ValueListAddingValuesForbidden {
            get {
                return ResourceManager.GetString("ValueListAddingValuesForbidden", resourceCulture);
            }
        }
        
        public static string ValueListEditingForbidden {
            get {
                return ResourceManager.GetString("ValueListEditingForbidden", resourceCulture);
            }
        }
        
        public static string ValueListForParameterNotSetException {
            get {
                return ResourceManager.GetString("ValueListForParameterNotSetException", resourceCulture);
            }
        }
        
        public static string ValueListIsEmptyError {
            get {
                return ResourceManager.GetString("ValueListIsEmptyError", resourceCulture);
            }
        }
        
        public static string ValueListIsNullError {
            get {
                return ResourceManager.GetString("ValueListIsNullError", resourceCulture);
            }
        }
        
        public static string ValueNotSupport {
            get {
                return ResourceManager.GetString("ValueNotSupport", resourceCulture);
            }
        }
        
        public static string VariableAllowedValuesCalculationError {
            get {
                return ResourceManager.GetString("VariableAllowedValuesCalculationError", resourceCulture);
            }
        }
        
        public static string VariableAlreadyInTheCollectionException {
            get {
                return ResourceManager.GetString("VariableAlreadyInTheCollectionException", resourceCulture);
            }
        }
        
        public static string VariableGroupContainsNonVariableCharacteristicsError {
            get {
                return ResourceManager.GetString("VariableGroupContainsNonVariableCharacteristicsError", resourceCulture);
            }
        }
        
        public static string VariableIsNotContainedInFiltersVariablesList {
            get {
                return ResourceManager.GetString("VariableIsNotContainedInFiltersVariablesList", resourceCulture);
            }
        }
        
        public static string VariableNotFound {
            get {
                return ResourceManager.GetString("VariableNotFound", resourceCulture);
            }
        }
        
        public static string VariableNotFoundError {
            get {
                return ResourceManager.GetString("VariableNotFoundError", resourceCulture);
            }
        }
        
        public static string VariablesNotFound {
            get {
                return ResourceManager.GetString("VariablesNotFound", resourceCulture);
            }
        }
        
        public static string VariantCanNotBeABaseVersion {
            get {
                return ResourceManager.GetString("VariantCanNotBeABaseVersion", resourceCulture);
            }
        }
        
        public static string VariantExistsError {
            get {
                return ResourceManager.GetString("VariantExistsError", resourceCulture);
            }
        }
        
        public static string VariantNameIsEmptyError {
            get {
                return ResourceManager.GetString("VariantNameIsEmptyError", resourceCulture);
            }
        }
        
        public static string VariantVersionCreatingError {
            get {
                return ResourceManager.GetString("VariantVersionCreatingError", resourceCulture);
            }
        }
        
        public static string VersionCanNotBeABaseVersion {
            get {
                return ResourceManager.GetString("VersionCanNotBeABaseVersion", resourceCulture);
            }
        }
        
        public static string VersionExistsError {
            get {
                return ResourceManager.GetString("VersionExistsError", resourceCulture);
            }
        }
        
        public static string VersionNameIsEmptyError {
            get {
                return ResourceManager.GetString("VersionNameIsEmptyError", resourceCulture);
            }
        }
        
        public static string VersionNumberIntervalProductCountError {
            get {
                return ResourceManager.GetString("VersionNumberIntervalProductCountError", resourceCulture);
            }
        }
        
        public static string VersionNumberProductIsNullError {
            get {
                return ResourceManager.GetString("VersionNumberProductIsNullError", resourceCulture);
            }
        }
        
        public static string VersionOfObjectThatIsMappedToSchemeItemIsNotEqualToActualVersionError {
            get {
                return ResourceManager.GetString("VersionOfObjectThatIsMappedToSchemeItemIsNotEqualToActualVersionError", resourceCulture);
            }
        }
        
        public static string VersionOfSchemaDescriptionDiffersFromCurrentError {
            get {
                return ResourceManager.GetString("VersionOfSchemaDescriptionDiffersFromCurrentError", resourceCulture);
            }
        }
        
        public static string ViewNameExistWarning {
            get {
                return ResourceManager.GetString("ViewNameExistWarning", resourceCulture);
            }
        }
        
        public static string VirtualAssemblyGuidNotSet {
            get {
                return ResourceManager.GetString("VirtualAssemblyGuidNotSet", resourceCulture);
            }
        }
        
        public static string VisualStudioNotFound {
            get {
                return ResourceManager.GetString("VisualStudioNotFound", resourceCulture);
            }
        }

        public static string WarningInactiveGroup {
            get {
                return ResourceManager.GetString("WarningInactiveGroup", resourceCulture);
            }
        }
        
        public static string WarningNotAccessesLicenseToUseDocs {
            get {
                return ResourceManager.GetString("WarningNotAccessesLicenseToUseDocs", resourceCulture);
            }
        }
        
        public static string WarningNotLicenseToUseDocs {
            get {
                return ResourceManager.GetString("WarningNotLicenseToUseDocs", resourceCulture);
            }
        }
        
        public static string WarningPanelNameIsNotInputed {
            get {
                return ResourceManager.GetString("WarningPanelNameIsNotInputed", resourceCulture);
            }
        }
        
        public static string WebServerCanNotSetWorkingFolder {
            get {
                return ResourceManager.GetString("WebServerCanNotSetWorkingFolder", resourceCulture);
            }
        }
        
        public static string WhileActivityDescription {
            get {
                return ResourceManager.GetString("WhileActivityDescription", resourceCulture);
            }
        }
        
        public static string WindowsAuthenticationNotSupportedException {
            get {
                return ResourceManager.GetString("WindowsAuthenticationNotSupportedException", resourceCulture);
            }
        }
        
        public static string WindowsAuthorizationError {
            get {
                return ResourceManager.GetString("WindowsAuthorizationError", resourceCulture);
            }
        }

        public static string WorkingPageNotSelectedWarning {
            get {
                return ResourceManager.GetString("WorkingPageNotSelectedWarning", resourceCulture);
            }
        }
        
        public static string WorkingSessionIsClosedWarning {
            get {
                return ResourceManager.GetString("WorkingSessionIsClosedWarning", resourceCulture);
            }
        }
        
        public static string WorkObjectNotContainsParentWarning {
            get {
                return ResourceManager.GetString("WorkObjectNotContainsParentWarning", resourceCulture);
            }
        }
        
        public static string WorkPageIsNotSpecified {
            get {
                return ResourceManager.GetString("WorkPageIsNotSpecified", resourceCulture);
            }
        }
        
        public static string WorkplaceIsNotFoundError {
            get {
                return ResourceManager.GetString("WorkplaceIsNotFoundError", resourceCulture);
            }
        }
        
        public static string WorkTimeIsOverError {
            get {
                return ResourceManager.GetString("WorkTimeIsOverError", resourceCulture);
            }
        }
        
        public static string WriteFileError {
            get {
                return ResourceManager.GetString("WriteFileError", resourceCulture);
            }
        }
        
        public static string WrongAccessActualityPeriod {
            get {
                return ResourceManager.GetString("WrongAccessActualityPeriod", resourceCulture);
            }
        }
        
        public static string WrongAddVariableToCollectionException {
            get {
                return ResourceManager.GetString("WrongAddVariableToCollectionException", resourceCulture);
            }
        }
        
        public static string WrongAlertDelayValueWarning {
            get {
                return ResourceManager.GetString("WrongAlertDelayValueWarning", resourceCulture);
            }
        }
        
        public static string WrongAlertWindowHeightWarning {
            get {
                return ResourceManager.GetString("WrongAlertWindowHeightWarning", resourceCulture);
            }
        }
        
        public static string WrongAppointmentDates {
            get {
                return ResourceManager.GetString("WrongAppointmentDates", resourceCulture);
            }
        }
        
        public static string WrongAttachObjectToNomenclatureWarning {
            get {
                return ResourceManager.GetString("WrongAttachObjectToNomenclatureWarning", resourceCulture);
            }
        }
        
        public static string WrongAttemptToAddChildToPaintPath {
            get {
                return ResourceManager.GetString("WrongAttemptToAddChildToPaintPath", resourceCulture);
            }
        }
        
        public static string WrongAutoReadTimeoutWarning {
            get {
                return ResourceManager.GetString("WrongAutoReadTimeoutWarning", resourceCulture);
            }
        }
        
        public static string WrongBorrowObjectToThisObjectWarning {
            get {
                return ResourceManager.GetString("WrongBorrowObjectToThisObjectWarning", resourceCulture);
            }
        }
        
        public static string WrongBorrowRootObjectExistWarning {
            get {
                return ResourceManager.GetString("WrongBorrowRootObjectExistWarning", resourceCulture);
            }
        }
        
        public static string WrongBorrowRootObjectExistWithFormatWarning {
            get {
                return ResourceManager.GetString("WrongBorrowRootObjectExistWithFormatWarning", resourceCulture);
            }
        }
        
        public static string WrongBorrowRootObjectNotChangeParametersWarning {
            get {
                return ResourceManager.GetString("WrongBorrowRootObjectNotChangeParametersWarning", resourceCulture);
            }
        }
        
        public static string WrongBorrowRootObjectParametersNotChangedWithFormatWarning {
            get {
                return ResourceManager.GetString("WrongBorrowRootObjectParametersNotChangedWithFormatWarning", resourceCulture);
            }
        }
        
        public static string WrongBorrowRootObjectWarning {
            get {
                return ResourceManager.GetString("WrongBorrowRootObjectWarning", resourceCulture);
            }
        }
        
        public static string WrongBorrowRootObjectWithFormatWarning {
            get {
                return ResourceManager.GetString("WrongBorrowRootObjectWithFormatWarning", resourceCulture);
            }
        }
        
        public static string WrongBracketInFilterExpression {
            get {
                return ResourceManager.GetString("WrongBracketInFilterExpression", resourceCulture);
            }
        }
        
        public static string WrongChangingObjectDuringCancellingChanges {
            get {
                return ResourceManager.GetString("WrongChangingObjectDuringCancellingChanges", resourceCulture);
            }
        }
        
        public static string WrongChangingObjectDuringSaving {
            get {
                return ResourceManager.GetString("WrongChangingObjectDuringSaving", resourceCulture);
            }
        }
        
        public static string WrongCheckMessagesPeriodValueWarning {
            get {
                return ResourceManager.GetString("WrongCheckMessagesPeriodValueWarning", resourceCulture);
            }
        }
        
        public static string WrongColumnUnitWarning {
            get {
                return ResourceManager.GetString("WrongColumnUnitWarning", resourceCulture);
            }
        }
        
        public static string WrongComparisonType {
            get {
                return ResourceManager.GetString("WrongComparisonType", resourceCulture);
            }
        }
        
        public static string WrongCompleteEditingDuringInitializationEditing {
            get {
                return ResourceManager.GetString("WrongCompleteEditingDuringInitializationEditing", resourceCulture);
            }
        }
        
        public static string WrongContainsInRootTypeInCreatngWarning {
            get {
                return ResourceManager.GetString("WrongContainsInRootTypeInCreatngWarning", resourceCulture);
            }
        }
        
        public static string WrongContainsTypeInCreatngWarning {
            get {
                return ResourceManager.GetString("WrongContainsTypeInCreatngWarning", resourceCulture);
            }
        }
        
        public static string WrongContextFilterInNewObject {
            get {
                return ResourceManager.GetString("WrongContextFilterInNewObject", resourceCulture);
            }
        }
        
        public static string WrongCounterValue {
            get {
                return ResourceManager.GetString("WrongCounterValue", resourceCulture);
            }
        }
        
        public static string WrongCreateApplicationWarning {
            get {
                return ResourceManager.GetString("WrongCreateApplicationWarning", resourceCulture);
            }
        }
        
        public static string WrongDayNumber {
            get {
                return ResourceManager.GetString("WrongDayNumber", resourceCulture);
            }
        }
        
        public static string WrongDependentAppointmentDates {
            get {
                return ResourceManager.GetString("WrongDependentAppointmentDates", resourceCulture);
            }
        }
        
        public static string WrongDiagramParameterTypeWarning {
            get {
                return ResourceManager.GetString("WrongDiagramParameterTypeWarning", resourceCulture);
            }
        }
        
        public static string WrongDoOpearationOnEditingObjectWarning {
            get {
                return ResourceManager.GetString("WrongDoOpearationOnEditingObjectWarning", resourceCulture);
            }
        }
        
        public static string WrongEmptyAttribNameWarning {
            get {
                return ResourceManager.GetString("WrongEmptyAttribNameWarning", resourceCulture);
            }
        }
        
        public static string WrongEmptyUniqAttribNameWarning {
            get {
                return ResourceManager.GetString("WrongEmptyUniqAttribNameWarning", resourceCulture);
            }
        }
        
        public static string WrongExecutorsListWarning {
            get {
                return ResourceManager.GetString("WrongExecutorsListWarning", resourceCulture);
            }
        }
        
        public static string WrongExtensionMessage {
            get {
                return ResourceManager.GetString("WrongExtensionMessage", resourceCulture);
            }
        }
        
        public static string WrongExtensionsMessage {
            get {
                return ResourceManager.GetString("WrongExtensionsMessage", resourceCulture);
            }
        }
        
        public static string WrongExtMailSettingsWarning {
            get {
                return ResourceManager.GetString("WrongExtMailSettingsWarning", resourceCulture);
            }
        }
        
        public static string WrongFilePath {
            get {
                return ResourceManager.GetString("WrongFilePath", resourceCulture);
            }
        }
        
        public static string WrongFileVersionMessage {
            get {
                return ResourceManager.GetString("WrongFileVersionMessage", resourceCulture);
            }
        }
        
        public static string WrongFilterLogicalOperator {
            get {
                return ResourceManager.GetString("WrongFilterLogicalOperator", resourceCulture);
            }
        }
        
        public static string WrongFilterParseFormat {
            get {
                return ResourceManager.GetString("WrongFilterParseFormat", resourceCulture);
            }
        }
        
        public static string WrongFilterReferenceError {
            get {
                return ResourceManager.GetString("WrongFilterReferenceError", resourceCulture);
            }
        }
        
        public static string WrongFilterTermsFormat {
            get {
                return ResourceManager.GetString("WrongFilterTermsFormat", resourceCulture);
            }
        }
        
        public static string WrongFilterTermsWarning {
            get {
                return ResourceManager.GetString("WrongFilterTermsWarning", resourceCulture);
            }
        }
        
        public static string WrongFilterTermWarning {
            get {
                return ResourceManager.GetString("WrongFilterTermWarning", resourceCulture);
            }
        }
    }
}

namespace SelroLia.DOCs.Resources.Strings {
    public partial class Messages {
        
        public static string MacrosReferenceEventHandlingError {
            get {
                return ResourceManager.GetString("MacrosReferenceEventHandlingError", resourceCulture);
            }
        }
        
        public static string MacroValidationError {
            get {
                return ResourceManager.GetString("MacroValidationError", resourceCulture);
            }
        }
        
        public static string MailTaskLoadError {
            get {
                return ResourceManager.GetString("MailTaskLoadError", resourceCulture);
            }
        }
        
        public static string MainContextAccessForbidden {
            get {
                return ResourceManager.GetString("MainContextAccessForbidden", resourceCulture);
            }
        }
        
        public static string MakeFragmentsInternalQuestion {
            get {
                return ResourceManager.GetString("MakeFragmentsInternalQuestion", resourceCulture);
            }
        }
        
        public static string ManualBaseVersionChangeError {
            get {
                return ResourceManager.GetString("ManualBaseVersionChangeError", resourceCulture);
            }
        }
        
        public static string MasterObjectForSetNotDeterminaed {
            get {
                return ResourceManager.GetString("MasterObjectForSetNotDeterminaed", resourceCulture);
            }
        }
        
        public static string MasterObjectNotInEditModeError {
            get {
                return ResourceManager.GetString("MasterObjectNotInEditModeError", resourceCulture);
            }
        }
        
        public static string MaximalObjectsNumberErrorValue {
            get {
                return ResourceManager.GetString("MaximalObjectsNumberErrorValue", resourceCulture);
            }
        }
        
        public static string MaxParameterStringLengthError {
            get {
                return ResourceManager.GetString("MaxParameterStringLengthError", resourceCulture);
            }
        }
        
        public static string MeasuresForMoreThenTwoObjectsNotSupported {
            get {
                return ResourceManager.GetString("MeasuresForMoreThenTwoObjectsNotSupported", resourceCulture);
            }
        }
        
        public static string MenuHierarchyLevelError {
            get {
                return ResourceManager.GetString("MenuHierarchyLevelError", resourceCulture);
            }
        }
        
        public static string MessageAddressIsEmpty {
            get {
                return ResourceManager.GetString("MessageAddressIsEmpty", resourceCulture);
            }
        }
        
        public static string MessageDoesNotContainsExternalEmailsQuestion {
            get {
                return ResourceManager.GetString("MessageDoesNotContainsExternalEmailsQuestion", resourceCulture);
            }
        }
        
        public static string MessageIsSentAutomaticallyText {
            get {
                return ResourceManager.GetString("MessageIsSentAutomaticallyText", resourceCulture);
            }
        }
        
        public static string MessageNameIsEmpty {
            get {
                return ResourceManager.GetString("MessageNameIsEmpty", resourceCulture);
            }
        }
        
        public static string MessageNotSentText {
            get {
                return ResourceManager.GetString("MessageNotSentText", resourceCulture);
            }
        }
        
        public static string MessageRecipientsNotFound {
            get {
                return ResourceManager.GetString("MessageRecipientsNotFound", resourceCulture);
            }
        }
        
        public static string MessageSaveInDraftFolder {
            get {
                return ResourceManager.GetString("MessageSaveInDraftFolder", resourceCulture);
            }
        }
        
        public static string MessageTemplateNotFound {
            get {
                return ResourceManager.GetString("MessageTemplateNotFound", resourceCulture);
            }
        }
        
        public static string MessageTemplatesReferenceNotFound {
            get {
                return ResourceManager.GetString("MessageTemplatesReferenceNotFound", resourceCulture);
            }
        }
        
        public static string MethodParameterActivityDescription {
            get {
                return ResourceManager.GetString("MethodParameterActivityDescription", resourceCulture);
            }
        }
        
        public static string MilestonesRemovingInfo {
            get {
                return ResourceManager.GetString("MilestonesRemovingInfo", resourceCulture);
            }
        }
        
        public static string MinimalChangedSymbolsInPassword {
            get {
                return ResourceManager.GetString("MinimalChangedSymbolsInPassword", resourceCulture);
            }
        }
        
        public static string MinTaskIntervalMessage {
            get {
                return ResourceManager.GetString("MinTaskIntervalMessage", resourceCulture);
            }
        }
        
        public static string MissingCompilationCodeError {
            get {
                return ResourceManager.GetString("MissingCompilationCodeError", resourceCulture);
            }
        }
        
        public static string ModalDialogsClosingError {
            get {
                return ResourceManager.GetString("ModalDialogsClosingError", resourceCulture);
            }
        }
        
        public static string ModifiedApplicabilityBelongsToWrongStructureVariantError {
            get {
                return ResourceManager.GetString("ModifiedApplicabilityBelongsToWrongStructureVariantError", resourceCulture);
            }
        }
        
        public static string ModifiedApplicabilityCanHasOnlyClosedNumberError {
            get {
                return ResourceManager.GetString("ModifiedApplicabilityCanHasOnlyClosedNumberError", resourceCulture);
            }
        }
        
        public static string ModifiedApplicabilityHasWrongActionKindError {
            get {
                return ResourceManager.GetString("ModifiedApplicabilityHasWrongActionKindError", resourceCulture);
            }
        }
        
        public static string ModifiedLicenseQuotaDeleteNotAllowed {
            get {
                return ResourceManager.GetString("ModifiedLicenseQuotaDeleteNotAllowed", resourceCulture);
            }
        }
        
        public static string MonthsOfYearNotSetTrigger {
            get {
                return ResourceManager.GetString("MonthsOfYearNotSetTrigger", resourceCulture);
            }
        }
        
        public static string MoreThanOneObjectWithNameFoundInReference {
            get {
                return ResourceManager.GetString("MoreThanOneObjectWithNameFoundInReference", resourceCulture);
            }
        }
        
        public static string MoreThanOneSchemeRelationTemplatesFoundError {
            get {
                return ResourceManager.GetString("MoreThanOneSchemeRelationTemplatesFoundError", resourceCulture);
            }
        }
        
        public static string MoreThanOneSearchRulesInTermsError {
            get {
                return ResourceManager.GetString("MoreThanOneSearchRulesInTermsError", resourceCulture);
            }
        }
        
        public static string MoveCopyChangesAllowedOnlyToCustomDesignContext {
            get {
                return ResourceManager.GetString("MoveCopyChangesAllowedOnlyToCustomDesignContext", resourceCulture);
            }
        }
        
        public static string MoveFixingTaskWarning {
            get {
                return ResourceManager.GetString("MoveFixingTaskWarning", resourceCulture);
            }
        }
        
        public static string MoveFolderToDifferentMailAccountError {
            get {
                return ResourceManager.GetString("MoveFolderToDifferentMailAccountError", resourceCulture);
            }
        }
        
        public static string MoveFolderToItselfError {
            get {
                return ResourceManager.GetString("MoveFolderToItselfError", resourceCulture);
            }
        }
        
        public static string MoveMailFolderToRemote {
            get {
                return ResourceManager.GetString("MoveMailFolderToRemote", resourceCulture);
            }
        }
        
        public static string MoveNotPrototypeToPrototypeObjectError {
            get {
                return ResourceManager.GetString("MoveNotPrototypeToPrototypeObjectError", resourceCulture);
            }
        }
        
        public static string MovePrototypeToNotPrototypeObjectError {
            get {
                return ResourceManager.GetString("MovePrototypeToNotPrototypeObjectError", resourceCulture);
            }
        }
        
        public static string MoveSystemFolderError {
            get {
                return ResourceManager.GetString("MoveSystemFolderError", resourceCulture);
            }
        }
        
        public static string MoveTaskLinkError {
            get {
                return ResourceManager.GetString("MoveTaskLinkError", resourceCulture);
            }
        }
        
        public static string MovingFolderIntoItself {
            get {
                return ResourceManager.GetString("MovingFolderIntoItself", resourceCulture);
            }
        }
        
        public static string MulitipleMappingOnEachStructureNotSupported {
            get {
                return ResourceManager.GetString("MulitipleMappingOnEachStructureNotSupported", resourceCulture);
            }
        }
        
        public static string MultipageDraftInsertError {
            get {
                return ResourceManager.GetString("MultipageDraftInsertError", resourceCulture);
            }
        }
        
        public static string MultipleLoginsNotAllowedError {
            get {
                return ResourceManager.GetString("MultipleLoginsNotAllowedError", resourceCulture);
            }
        }
        
        public static string MustSelectEventActionWarning {
            get {
                return ResourceManager.GetString("MustSelectEventActionWarning", resourceCulture);
            }
        }
        
        public static string MustSelectEventTypeWarning {
            get {
                return ResourceManager.GetString("MustSelectEventTypeWarning", resourceCulture);
            }
        }
        
        public static string MyDocumentsFolderNotFoundError {
            get {
                return ResourceManager.GetString("MyDocumentsFolderNotFoundError", resourceCulture);
            }
        }
        
        public static string NameContainsInvalidSymbolsError {
            get {
                return ResourceManager.GetString("NameContainsInvalidSymbolsError", resourceCulture);
            }
        }
        
        public static string NameContainsSpaceOnStartOrEndError {
            get {
                return ResourceManager.GetString("NameContainsSpaceOnStartOrEndError", resourceCulture);
            }
        }
        
        public static string NameIsNotSpecified {
            get {
                return ResourceManager.GetString("NameIsNotSpecified", resourceCulture);
            }
        }
        
        public static string NameOfMeasuredParameterHasNotBeenSpecified {
            get {
                return ResourceManager.GetString("NameOfMeasuredParameterHasNotBeenSpecified", resourceCulture);
            }
        }
        
        public static string NameOfRangeNotSet {
            get {
                return ResourceManager.GetString("NameOfRangeNotSet", resourceCulture);
            }
        }
        
        public static string NavigationPanelReferenceNotAccessible {
            get {
                return ResourceManager.GetString("NavigationPanelReferenceNotAccessible", resourceCulture);
            }
        }
        
        public static string NavigationPanelReferenceNotFound {
            get {
                return ResourceManager.GetString("NavigationPanelReferenceNotFound", resourceCulture);
            }
        }
        
        public static string NavigationPrototypesDeleteOnlyForAdminisrator {
            get {
                return ResourceManager.GetString("NavigationPrototypesDeleteOnlyForAdminisrator", resourceCulture);
            }
        }
        
        public static string NavigationPrototypesEditOnlyForAdminisrator {
            get {
                return ResourceManager.GetString("NavigationPrototypesEditOnlyForAdminisrator", resourceCulture);
            }
        }
        
        public static string NecessaryChangePassword {
            get {
                return ResourceManager.GetString("NecessaryChangePassword", resourceCulture);
            }
        }
        
        public static string NecessaryMinimumLengtInPassword {
            get {
                return ResourceManager.GetString("NecessaryMinimumLengtInPassword", resourceCulture);
            }
        }
        
        public static string NecessarySelectConfiguration {
            get {
                return ResourceManager.GetString("NecessarySelectConfiguration", resourceCulture);
            }
        }
        
        public static string NecessarySelectUser {
            get {
                return ResourceManager.GetString("NecessarySelectUser", resourceCulture);
            }
        }
        
        public static string NecessaryUseCapitalLettersInPassword {
            get {
                return ResourceManager.GetString("NecessaryUseCapitalLettersInPassword", resourceCulture);
            }
        }
        
        public static string NecessaryUseDigitsInPassword {
            get {
                return ResourceManager.GetString("NecessaryUseDigitsInPassword", resourceCulture);
            }
        }
        
        public static string NecessaryUseSpecialSymbolsInPassword {
            get {
                return ResourceManager.GetString("NecessaryUseSpecialSymbolsInPassword", resourceCulture);
            }
        }
        
        public static string NeedActivateReferenceBeforeCreateObjectError {
            get {
                return ResourceManager.GetString("NeedActivateReferenceBeforeCreateObjectError", resourceCulture);
            }
        }
        
        public static string NeedActivateReferenceBeforeEditObjectError {
            get {
                return ResourceManager.GetString("NeedActivateReferenceBeforeEditObjectError", resourceCulture);
            }
        }
        
        public static string NeedCheckOutForCategoriesAttachMessage {
            get {
                return ResourceManager.GetString("NeedCheckOutForCategoriesAttachMessage", resourceCulture);
            }
        }
        
        public static string NeedCheckOutForStatusChangeMessage {
            get {
                return ResourceManager.GetString("NeedCheckOutForStatusChangeMessage", resourceCulture);
            }
        }
        
        public static string NeedCheckOutForStructureAttachMessage {
            get {
                return ResourceManager.GetString("NeedCheckOutForStructureAttachMessage", resourceCulture);
            }
        }
        
        public static string NeedCheckOutMessage {
            get {
                return ResourceManager.GetString("NeedCheckOutMessage", resourceCulture);
            }
        }
        
        public static string NeedRestartMessage {
            get {
                return ResourceManager.GetString("NeedRestartMessage", resourceCulture);
            }
        }
        
        public static string NeedRunInWindowsForConversion {
            get {
                return ResourceManager.GetString("NeedRunInWindowsForConversion", resourceCulture);
            }
        }
        
        public static string NeedSaveProcess {
            get {
                return ResourceManager.GetString("NeedSaveProcess", resourceCulture);
            }
        }
        
        public static string NeedSelectCertificateWarning {
            get {
                return ResourceManager.GetString("NeedSelectCertificateWarning", resourceCulture);
            }
        }
        
        public static string NeedSelectDocumentClassWarning {
            get {
                return ResourceManager.GetString("NeedSelectDocumentClassWarning", resourceCulture);
            }
        }
        
        public static string NeedSelectFileLinkWarning {
            get {
                return ResourceManager.GetString("NeedSelectFileLinkWarning", resourceCulture);
            }
        }
        
        public static string NeedSelectLinkOnReferenceCalendarWarning {
            get {
                return ResourceManager.GetString("NeedSelectLinkOnReferenceCalendarWarning", resourceCulture);
            }
        }
        
        public static string NeedSelectLinkOnReferenceScheduleTimeWarning {
            get {
                return ResourceManager.GetString("NeedSelectLinkOnReferenceScheduleTimeWarning", resourceCulture);
            }
        }
        
        public static string NeedSelectNewFileFolderWarning {
            get {
                return ResourceManager.GetString("NeedSelectNewFileFolderWarning", resourceCulture);
            }
        }
        
        public static string NeedSelectNonAbstractClassWarning {
            get {
                return ResourceManager.GetString("NeedSelectNonAbstractClassWarning", resourceCulture);
            }
        }
        
        public static string NeedSelectNonAbstractDocumentClassWarning {
            get {
                return ResourceManager.GetString("NeedSelectNonAbstractDocumentClassWarning", resourceCulture);
            }
        }
        
        public static string NeedSelectNotAbstractClass {
            get {
                return ResourceManager.GetString("NeedSelectNotAbstractClass", resourceCulture);
            }
        }
        
        public static string NeedSelectNotForbiddenClass {
            get {
                return ResourceManager.GetString("NeedSelectNotForbiddenClass", resourceCulture);
            }
        }
        
        public static string NeedSelectNotHiddenClass {
            get {
                return ResourceManager.GetString("NeedSelectNotHiddenClass", resourceCulture);
            }
        }
        
        public static string NeedSelectObjectClassWarning {
            get {
                return ResourceManager.GetString("NeedSelectObjectClassWarning", resourceCulture);
            }
        }
        
        public static string NeedSelectReferenceWarning {
            get {
                return ResourceManager.GetString("NeedSelectReferenceWarning", resourceCulture);
            }
        }
        
        public static string NeedSelectStageWarning {
            get {
                return ResourceManager.GetString("NeedSelectStageWarning", resourceCulture);
            }
        }
        
        public static string NeedSetAllObjectsParameters {
            get {
                return ResourceManager.GetString("NeedSetAllObjectsParameters", resourceCulture);
            }
        }
        
        public static string NeedSetFilterError {
            get {
                return ResourceManager.GetString("NeedSetFilterError", resourceCulture);
            }
        }
        
        public static string NeedsToEnableExtendedParametersSupport {
            get {
                return ResourceManager.GetString("NeedsToEnableExtendedParametersSupport", resourceCulture);
            }
        }
        
        public static string NeedToContinueText {
            get {
                return ResourceManager.GetString("NeedToContinueText", resourceCulture);
            }
        }
        
        public static string NestedFilterIsNotSpecified {
            get {
                return ResourceManager.GetString("NestedFilterIsNotSpecified", resourceCulture);
            }
        }
        
        public static string NewClassNotCompatibleWithChildObjectsError {
            get {
                return ResourceManager.GetString("NewClassNotCompatibleWithChildObjectsError", resourceCulture);
            }
        }
        
        public static string NewClassNotCompatibleWithParentObjectError {
            get {
                return ResourceManager.GetString("NewClassNotCompatibleWithParentObjectError", resourceCulture);
            }
        }
        
        public static string NewObjectLinkingErrorQuestion {
            get {
                return ResourceManager.GetString("NewObjectLinkingErrorQuestion", resourceCulture);
            }
        }
        
        public static string NewObjectsLinksRefereshingMessage {
            get {
                return ResourceManager.GetString("NewObjectsLinksRefereshingMessage", resourceCulture);
            }
        }
        
        public static string NoAccessForCloneEventHandlers {
            get {
                return ResourceManager.GetString("NoAccessForCloneEventHandlers", resourceCulture);
            }
        }
        
        public static string NoAccessForEditCommonEventHandlers {
            get {
                return ResourceManager.GetString("NoAccessForEditCommonEventHandlers", resourceCulture);
            }
        }
        
        public static string NoAccessForEditDesignContext {
            get {
                return ResourceManager.GetString("NoAccessForEditDesignContext", resourceCulture);
            }
        }
        
        public static string NoAccessForEditObjectHierarchy {
            get {
                return ResourceManager.GetString("NoAccessForEditObjectHierarchy", resourceCulture);
            }
        }
        
        public static string NoAccessForEditPersonalEventHandlers {
            get {
                return ResourceManager.GetString("NoAccessForEditPersonalEventHandlers", resourceCulture);
            }
        }
        
        public static string NoAccessForEditStructure {
            get {
                return ResourceManager.GetString("NoAccessForEditStructure", resourceCulture);
            }
        }
        
        public static string NoAccessNameWarning {
            get {
                return ResourceManager.GetString("NoAccessNameWarning", resourceCulture);
            }
        }
        
        public static string NoAccessObjectChangeMasterServer {
            get {
                return ResourceManager.GetString("NoAccessObjectChangeMasterServer", resourceCulture);
            }
        }
        
        public static string NoAccessToUseConfiguration {
            get {
                return ResourceManager.GetString("NoAccessToUseConfiguration", resourceCulture);
            }
        }
        
        public static string NoAccessToUserWarning {
            get {
                return ResourceManager.GetString("NoAccessToUserWarning", resourceCulture);
            }
        }
        
        public static string NoAdministratorRightsToEditParameterError {
            get {
                return ResourceManager.GetString("NoAdministratorRightsToEditParameterError", resourceCulture);
            }
        }
        
        public static string NoAvalibleStagesWarning {
            get {
                return ResourceManager.GetString("NoAvalibleStagesWarning", resourceCulture);
            }
        }
        
        public static string NoChangingObjectsError {
            get {
                return ResourceManager.GetString("NoChangingObjectsError", resourceCulture);
            }
        }
        
        public static string NoCommentsWarning {
            get {
                return ResourceManager.GetString("NoCommentsWarning", resourceCulture);
            }
        }
        
        public static string NoConditionsInGroup {
            get {
                return ResourceManager.GetString("NoConditionsInGroup", resourceCulture);
            }
        }
        
        public static string NoCurrentParameterInRange {
            get {
                return ResourceManager.GetString("NoCurrentParameterInRange", resourceCulture);
            }
        }
        
        public static string NodeWasNotFoundAtSpecifiedPosition {
            get {
                return ResourceManager.GetString("NodeWasNotFoundAtSpecifiedPosition", resourceCulture);
            }
        }
        
        public static string NoDiagramElementsWarning {
            get {
                return ResourceManager.GetString("NoDiagramElementsWarning", resourceCulture);
            }
        }
        
        public static string NoErrors {
            get {
                return ResourceManager.GetString("NoErrors", resourceCulture);
            }
        }
        
        public static string NoGroupsAttachToClass {
            get {
                return ResourceManager.GetString("NoGroupsAttachToClass", resourceCulture);
            }
        }
        
        public static string NoGroupsOneToManyAttachToClass {
            get {
                return ResourceManager.GetString("NoGroupsOneToManyAttachToClass", resourceCulture);
            }
        }
        
        public static string NoLicenseForAfterCreateReportActions {
            get {
                return ResourceManager.GetString("NoLicenseForAfterCreateReportActions", resourceCulture);
            }
        }
        
        public static string NoLicenseToCreateReferences {
            get {
                return ResourceManager.GetString("NoLicenseToCreateReferences", resourceCulture);
            }
        }
        
        public static string NoLicenseToCreateReports {
            get {
                return ResourceManager.GetString("NoLicenseToCreateReports", resourceCulture);
            }
        }
        
        public static string NoLicenseToEditAccesses {
            get {
                return ResourceManager.GetString("NoLicenseToEditAccesses", resourceCulture);
            }
        }
        
        public static string NoLicenseToEditApplications {
            get {
                return ResourceManager.GetString("NoLicenseToEditApplications", resourceCulture);
            }
        }
        
        public static string NoLicenseToEditEventHandlers {
            get {
                return ResourceManager.GetString("NoLicenseToEditEventHandlers", resourceCulture);
            }
        }
        
        public static string NoLicenseToEditEvents {
            get {
                return ResourceManager.GetString("NoLicenseToEditEvents", resourceCulture);
            }
        }
        
        public static string NoLicenseToEditReferenceStructure {
            get {
                return ResourceManager.GetString("NoLicenseToEditReferenceStructure", resourceCulture);
            }
        }
        
        public static string NoLicenseToEditSignatures {
            get {
                return ResourceManager.GetString("NoLicenseToEditSignatures", resourceCulture);
            }
        }
        
        public static string NoLicenseToEditStages {
            get {
                return ResourceManager.GetString("NoLicenseToEditStages", resourceCulture);
            }
        }
        
        public static string NoMailLicense {
            get {
                return ResourceManager.GetString("NoMailLicense", resourceCulture);
            }
        }
        
        public static string NomenclatureEditLicenseError {
            get {
                return ResourceManager.GetString("NomenclatureEditLicenseError", resourceCulture);
            }
        }
        
        public static string NomenclatureLinksBelongsToMainContextError {
            get {
                return ResourceManager.GetString("NomenclatureLinksBelongsToMainContextError", resourceCulture);
            }
        }
        
        public static string NomenclatureObjectWithoutLinkedCreatingError {
            get {
                return ResourceManager.GetString("NomenclatureObjectWithoutLinkedCreatingError", resourceCulture);
            }
        }
        
        public static string NomenclatureRuleChangeIsNotSupported {
            get {
                return ResourceManager.GetString("NomenclatureRuleChangeIsNotSupported", resourceCulture);
            }
        }
        
        public static string NonVariableGroupContainsVariableCharacteristicsError {
            get {
                return ResourceManager.GetString("NonVariableGroupContainsVariableCharacteristicsError", resourceCulture);
            }
        }
        
        public static string NoOneEditableStructuresError {
            get {
                return ResourceManager.GetString("NoOneEditableStructuresError", resourceCulture);
            }
        }
        
        public static string NoPasteData {
            get {
                return ResourceManager.GetString("NoPasteData", resourceCulture);
            }
        }
        
        public static string NoPathForParameter {
            get {
                return ResourceManager.GetString("NoPathForParameter", resourceCulture);
            }
        }
        
        public static string NoReferenceLicenseError {
            get {
                return ResourceManager.GetString("NoReferenceLicenseError", resourceCulture);
            }
        }
        
        public static string NoReferenceObjectLicenseError {
            get {
                return ResourceManager.GetString("NoReferenceObjectLicenseError", resourceCulture);
            }
        }
        
        public static string NoRightsAdmin {
            get {
                return ResourceManager.GetString("NoRightsAdmin", resourceCulture);
            }
        }
        
        public static string NoRightsForCatalogFoldersChange {
            get {
                return ResourceManager.GetString("NoRightsForCatalogFoldersChange", resourceCulture);
            }
        }
        
        public static string NoRightsForOperation {
            get {
                return ResourceManager.GetString("NoRightsForOperation", resourceCulture);
            }
        }
        
        public static string NoRightsToChangeAccess {
            get {
                return ResourceManager.GetString("NoRightsToChangeAccess", resourceCulture);
            }
        }
        
        public static string NoRightsToChangeClass {
            get {
                return ResourceManager.GetString("NoRightsToChangeClass", resourceCulture);
            }
        }
        
        public static string NoRightsToChangeExtendedParameters {
            get {
                return ResourceManager.GetString("NoRightsToChangeExtendedParameters", resourceCulture);
            }
        }
        
        public static string NoRightsToChangeObject {
            get {
                return ResourceManager.GetString("NoRightsToChangeObject", resourceCulture);
            }
        }
        
        public static string NoRightsToChangeObjectAccessError {
            get {
                return ResourceManager.GetString("NoRightsToChangeObjectAccessError", resourceCulture);
            }
        }
        
        public static string NoRightsToChangeObjectOwner {
            get {
                return ResourceManager.GetString("NoRightsToChangeObjectOwner", resourceCulture);
            }
        }
        
        public static string NoRightsToChangeReferenceAccessError {
            get {
                return ResourceManager.GetString("NoRightsToChangeReferenceAccessError", resourceCulture);
            }
        }
        
        public static string NoRightsToChangeReferenceStructure {
            get {
                return ResourceManager.GetString("NoRightsToChangeReferenceStructure", resourceCulture);
            }
        }
        
        public static string NoRightsToClearRecycleBin {
            get {
                return ResourceManager.GetString("NoRightsToClearRecycleBin", resourceCulture);
            }
        }
        
        public static string NoRightsToCreateObject {
            get {
                return ResourceManager.GetString("NoRightsToCreateObject", resourceCulture);
            }
        }
        
        public static string NoRightsToCreateReference {
            get {
                return ResourceManager.GetString("NoRightsToCreateReference", resourceCulture);
            }
        }
        
        public static string NoRightsToDeleteObject {
            get {
                return ResourceManager.GetString("NoRightsToDeleteObject", resourceCulture);
            }
        }
        
        public static string NoRightsToEditCommonFilter {
            get {
                return ResourceManager.GetString("NoRightsToEditCommonFilter", resourceCulture);
            }
        }
        
        public static string NoRightsToEditCommonSearchQuery {
            get {
                return ResourceManager.GetString("NoRightsToEditCommonSearchQuery", resourceCulture);
            }
        }
        
        public static string NoRightsToEditCurrentStructure {
            get {
                return ResourceManager.GetString("NoRightsToEditCurrentStructure", resourceCulture);
            }
        }
        
        public static string NoRightsToEditObject {
            get {
                return ResourceManager.GetString("NoRightsToEditObject", resourceCulture);
            }
        }
        
        public static string NoRightsToEditPersonalFilter {
            get {
                return ResourceManager.GetString("NoRightsToEditPersonalFilter", resourceCulture);
            }
        }
        
        public static string NoRightsToEditPersonalSearchQuery {
            get {
                return ResourceManager.GetString("NoRightsToEditPersonalSearchQuery", resourceCulture);
            }
        }
        
        public static string NoRightsToEditReference {
            get {
                return ResourceManager.GetString("NoRightsToEditReference", resourceCulture);
            }
        }
        
        public static string NoRightsToEditStructureOfObject {
            get {
                return ResourceManager.GetString("NoRightsToEditStructureOfObject", resourceCulture);
            }
        }
        
        public static string NoRightsToOpenWindowError {
            get {
                return ResourceManager.GetString("NoRightsToOpenWindowError", resourceCulture);
            }
        }
        
        public static string NoRightsToReadReference {
            get {
                return ResourceManager.GetString("NoRightsToReadReference", resourceCulture);
            }
        }
        
        public static string NoRightsToSetSignature {
            get {
                return ResourceManager.GetString("NoRightsToSetSignature", resourceCulture);
            }
        }
        
        public static string NoRouteWarning {
            get {
                return ResourceManager.GetString("NoRouteWarning", resourceCulture);
            }
        }
        
        public static string NoRuleForNameOrDenotationError {
            get {
                return ResourceManager.GetString("NoRuleForNameOrDenotationError", resourceCulture);
            }
        }
        
        public static string NoSelectedHierarchyLinksWarning {
            get {
                return ResourceManager.GetString("NoSelectedHierarchyLinksWarning", resourceCulture);
            }
        }
        
        public static string NoSelectedHierarchyLinkWarning {
            get {
                return ResourceManager.GetString("NoSelectedHierarchyLinkWarning", resourceCulture);
            }
        }
        
        public static string NoSelectedObjectsWarning {
            get {
                return ResourceManager.GetString("NoSelectedObjectsWarning", resourceCulture);
            }
        }
        
        public static string NoSelectedObjectWarning {
            get {
                return ResourceManager.GetString("NoSelectedObjectWarning", resourceCulture);
            }
        }
        
        public static string NoSetToMailFieldError {
            get {
                return ResourceManager.GetString("NoSetToMailFieldError", resourceCulture);
            }
        }
        
        public static string NotActionForVariableCaption {
            get {
                return ResourceManager.GetString("NotActionForVariableCaption", resourceCulture);
            }
        }
        
        public static string NotActualObjectSearchMessage {
            get {
                return ResourceManager.GetString("NotActualObjectSearchMessage", resourceCulture);
            }
        }
        
        public static string NotAdmissibleFormatOfImage {
            get {
                return ResourceManager.GetString("NotAdmissibleFormatOfImage", resourceCulture);
            }
        }
        
        public static string NotAFileType {
            get {
                return ResourceManager.GetString("NotAFileType", resourceCulture);
            }
        }
        
        public static string NotCompletedTasksExistWarning {
            get {
                return ResourceManager.GetString("NotCompletedTasksExistWarning", resourceCulture);
            }
        }
        
        public static string NotContainsClassError {
            get {
                return ResourceManager.GetString("NotContainsClassError", resourceCulture);
            }
        }
        
        public static string NotConvertedApplicabilityDataText {
            get {
                return ResourceManager.GetString("NotConvertedApplicabilityDataText", resourceCulture);
            }
        }
        
        public static string NotDeletedObjectsMessage {
            get {
                return ResourceManager.GetString("NotDeletedObjectsMessage", resourceCulture);
            }
        }
        
        public static string NotEntryPointText {
            get {
                return ResourceManager.GetString("NotEntryPointText", resourceCulture);
            }
        }
        
        public static string NotEqualPasswordsError {
            get {
                return ResourceManager.GetString("NotEqualPasswordsError", resourceCulture);
            }
        }
        
        public static string NotExportLinkedReferences {
            get {
                return ResourceManager.GetString("NotExportLinkedReferences", resourceCulture);
            }
        }
        
        public static string NotFoundLink {
            get {
                return ResourceManager.GetString("NotFoundLink", resourceCulture);
            }
        }
        
        public static string NotFoundReferenceImages {
            get {
                return ResourceManager.GetString("NotFoundReferenceImages", resourceCulture);
            }
        }
        
        public static string NotFoundRootObjectText {
            get {
                return ResourceManager.GetString("NotFoundRootObjectText", resourceCulture);
            }
        }
        
        public static string NotLicenseToSelectProductWarning {
            get {
                return ResourceManager.GetString("NotLicenseToSelectProductWarning", resourceCulture);
            }
        }
        
        public static string NotLicenseToUseProductWarning {
            get {
                return ResourceManager.GetString("NotLicenseToUseProductWarning", resourceCulture);
            }
        }
        
        public static string NotParameterException {
            get {
                return ResourceManager.GetString("NotParameterException", resourceCulture);
            }
        }
        
        public static string NotReferenceObjectException {
            get {
                return ResourceManager.GetString("NotReferenceObjectException", resourceCulture);
            }
        }
        
        public static string NotReferenceObjectsException {
            get {
                return ResourceManager.GetString("NotReferenceObjectsException", resourceCulture);
            }
        }
        
        public static string NotSelectedAnyElement {
            get {
                return ResourceManager.GetString("NotSelectedAnyElement", resourceCulture);
            }
        }
        
        public static string NotSelectedlPropertyDialogObjectError {
            get {
                return ResourceManager.GetString("NotSelectedlPropertyDialogObjectError", resourceCulture);
            }
        }
        
        public static string NotSetAssemblyClassNameWarning {
            get {
                return ResourceManager.GetString("NotSetAssemblyClassNameWarning", resourceCulture);
            }
        }
        
        public static string NotSetAssemblyPathWarning {
            get {
                return ResourceManager.GetString("NotSetAssemblyPathWarning", resourceCulture);
            }
        }
        
        public static string NotSetCodeParameterError {
            get {
                return ResourceManager.GetString("NotSetCodeParameterError", resourceCulture);
            }
        }
    }
}

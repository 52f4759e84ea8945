#pragma warning disable 1591

namespace SelroLia.DOCs.Resources.Strings {
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс был автоматически создан за счёт StronglyTypedResourceBuilder
    // класс с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX, а затем перезапустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public partial class Messages {
        
        /// <summary>
        /// Holds the shared manager after the first ResourceManager access. It stays null until
        /// then.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null by default. A null culture makes every GetString call below fall back to the
        /// calling thread's CurrentUICulture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// Instances are never needed, since every member is static. The internal constructor only
        /// keeps outside code from creating one.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages() {
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, использованного этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is created lazily on first access and then reused for every lookup.
                // No lock is taken, so two threads reaching this together may each build one. The
                // last assignment wins, and both read the same embedded resources.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must equal the namespace plus file name of the embedded .resx.
                    // If either is renamed without updating this string, every lookup throws
                    // MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelroLia.DOCs.Resources.Strings.Messages", typeof(Messages).Assembly);
                    resourceMan = temp;
                }
                // Always non-null from here on, because the field is only ever set to a newly
                // built manager.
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
                // Returns null unless a culture was explicitly assigned.
                return resourceCulture;
            }
            set {
                // The setting is static, so it changes the language for every caller on every
                // thread. Setting it back to null restores per-thread CurrentUICulture lookup.
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// Each property below reads its text fresh on every access, using the culture held in
        /// resourceCulture. If a key is missing from the chosen culture, the lookup falls back
        /// through parent cultures to the neutral resources. It returns null only when no culture
        /// in that chain has the key.
        /// </summary>
        public static string AccessGroupIsInUseError {
            get {
                // The key string must match the .resx entry name exactly. A renamed entry makes
                // this return null without any error.
                return ResourceManager.GetString("AccessGroupIsInUseError", resourceCulture);
            }
        }
        
        public static string AccessGroupNotFound {
            get {
                return ResourceManager.GetString("AccessGroupNotFound", resourceCulture);
            }
        }
        
        public static string AccessGroupNotSetError {
            get {
                return ResourceManager.GetString("AccessGroupNotSetError", resourceCulture);
            }
        }
        
        public static string AccessIsSpecifiedSeveralTimesWarning {
            get {
                return ResourceManager.GetString("AccessIsSpecifiedSeveralTimesWarning", resourceCulture);
            }
        }
        
        public static string AccessListNotBeEmptyWarning {
            get {
                return ResourceManager.GetString("AccessListNotBeEmptyWarning", resourceCulture);
            }
        }
        
        public static string AccessNoSelectedWarning {
            get {
                return ResourceManager.GetString("AccessNoSelectedWarning", resourceCulture);
            }
        }
        
        public static string AccessRightsLoadError {
            get {
                return ResourceManager.GetString("AccessRightsLoadError", resourceCulture);
            }
        }
        
        public static string AccessSettingsDeniedOnDeactivatedUsersMessage {
            get {
                return ResourceManager.GetString("AccessSettingsDeniedOnDeactivatedUsersMessage", resourceCulture);
            }
        }
        
        public static string AccessToExistingObjectError {
            get {
                return ResourceManager.GetString("AccessToExistingObjectError", resourceCulture);
            }
        }
        
        public static string AccountNotExistsOrDeleted {
            get {
                return ResourceManager.GetString("AccountNotExistsOrDeleted", resourceCulture);
            }
        }
        
        public static string AccountNotFound {
            get {
                return ResourceManager.GetString("AccountNotFound", resourceCulture);
            }
        }
        
        public static string ActionCanceledByMacro {
            get {
                return ResourceManager.GetString("ActionCanceledByMacro", resourceCulture);
            }
        }
        
        /// <summary>
        /// This text is expected to take the macro name as a format argument. ActionCanceledByMacro
        /// is the variant without a name.
        /// </summary>
        public static string ActionCanceledByNamedMacro {
            get {
                return ResourceManager.GetString("ActionCanceledByNamedMacro", resourceCulture);
            }
        }
        
        public static string ActionIsNullError {
            get {
                return ResourceManager.GetString("ActionIsNullError", resourceCulture);
            }
        }
        
        public static string ActivateReferenceWithoutClassesWarning {
            get {
                return ResourceManager.GetString("ActivateReferenceWithoutClassesWarning", resourceCulture);
            }
        }
        
        public static string ActivateReferenceWithoutOwnerAccessQuestion {
            get {
                return ResourceManager.GetString("ActivateReferenceWithoutOwnerAccessQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        /// Keys ending in Format hold composite-format placeholders, so callers pass the text to
        /// string.Format with the matching arguments. Too few arguments make string.Format throw
        /// FormatException.
        /// </summary>
        public static string ActiveDirectoryGroupNotFoundFormat {
            get {
                return ResourceManager.GetString("ActiveDirectoryGroupNotFoundFormat", resourceCulture);
            }
        }
        
        public static string ActivityCouldNotBeAChildError {
            get {
                return ResourceManager.GetString("ActivityCouldNotBeAChildError", resourceCulture);
            }
        }
        
        public static string ActualAssignmentInCancelledGroupError {
            get {
                return ResourceManager.GetString("ActualAssignmentInCancelledGroupError", resourceCulture);
            }
        }
        
        /// <summary>
        /// Keys ending in Question hold prompt text for a yes/no confirmation. The Error variant of
        /// the same situation reports the refusal instead of asking.
        /// </summary>
        public static string ActualAssignmentInCancelledGroupQuestion {
            get {
                return ResourceManager.GetString("ActualAssignmentInCancelledGroupQuestion", resourceCulture);
            }
        }
        
        public static string ActualObjectChangingVersionQuestion {
            get {
                return ResourceManager.GetString("ActualObjectChangingVersionQuestion", resourceCulture);
            }
        }
        
        public static string ActualObjectVersionError {
            get {
                return ResourceManager.GetString("ActualObjectVersionError", resourceCulture);
            }
        }
        
        public static string ActualObjectVersionInformation {
            get {
                return ResourceManager.GetString("ActualObjectVersionInformation", resourceCulture);
            }
        }
        
        public static string AddCommentToAssignment {
            get {
                return ResourceManager.GetString("AddCommentToAssignment", resourceCulture);
            }
        }
        
        public static string AddCommentToSelectedAssignmentsQuestion {
            get {
                return ResourceManager.GetString("AddCommentToSelectedAssignmentsQuestion", resourceCulture);
            }
        }
        
        public static string AddedParentCatalogFolderError {
            get {
                return ResourceManager.GetString("AddedParentCatalogFolderError", resourceCulture);
            }
        }
        
        public static string AddedWrongAssemblyNode {
            get {
                return ResourceManager.GetString("AddedWrongAssemblyNode", resourceCulture);
            }
        }
        
        /// <summary>
        /// Both this key and AddingVariableFormat take format arguments for the item being added.
        /// </summary>
        public static string AddingActivityToVariableFormat {
            get {
                return ResourceManager.GetString("AddingActivityToVariableFormat", resourceCulture);
            }
        }
        
        public static string AddingFilesToFolderMessage {
            get {
                return ResourceManager.GetString("AddingFilesToFolderMessage", resourceCulture);
            }
        }
        
        public static string AddingLinkedObjectIsNotInRequiredReferenceError {
            get {
                return ResourceManager.GetString("AddingLinkedObjectIsNotInRequiredReferenceError", resourceCulture);
            }
        }
        
        public static string AddingVariableFormat {
            get {
                return ResourceManager.GetString("AddingVariableFormat", resourceCulture);
            }
        }
        
        public static string AddLinkedFilesMessage {
            get {
                return ResourceManager.GetString("AddLinkedFilesMessage", resourceCulture);
            }
        }
        
        public static string AddParentInDependentAssignmentsError {
            get {
                return ResourceManager.GetString("AddParentInDependentAssignmentsError", resourceCulture);
            }
        }
        
        public static string AddRangeToCollectionActivityDescription {
            get {
                return ResourceManager.GetString("AddRangeToCollectionActivityDescription", resourceCulture);
            }
        }
        
        public static string AddSignatureActivityDescription {
            get {
                return ResourceManager.GetString("AddSignatureActivityDescription", resourceCulture);
            }
        }
        
        public static string AddSignatureWarning {
            get {
                return ResourceManager.GetString("AddSignatureWarning", resourceCulture);
            }
        }
        
        public static string AddToCollectionActivityDescription {
            get {
                return ResourceManager.GetString("AddToCollectionActivityDescription", resourceCulture);
            }
        }
        
        public static string AddUsersToGroupDeniedError {
            get {
                return ResourceManager.GetString("AddUsersToGroupDeniedError", resourceCulture);
            }
        }
        
        public static string AddWorkspaceHintText {
            get {
                return ResourceManager.GetString("AddWorkspaceHintText", resourceCulture);
            }
        }
        
        /// <summary>
        /// The spelling must stay as it is, because it matches the resource key.
        /// </summary>
        public static string AdministatorsOnlyAccountChange {
            get {
                return ResourceManager.GetString("AdministatorsOnlyAccountChange", resourceCulture);
            }
        }
        
        public static string AdministratorOnlyCanResetSignatures {
            get {
                return ResourceManager.GetString("AdministratorOnlyCanResetSignatures", resourceCulture);
            }
        }
        
        public static string AdministratorOrAuthorOnlyCanDeleteTasks {
            get {
                return ResourceManager.GetString("AdministratorOrAuthorOnlyCanDeleteTasks", resourceCulture);
            }
        }
        
        public static string AdministratorOrAuthorOnlyCanEditCommonEventHandlers {
            get {
                return ResourceManager.GetString("AdministratorOrAuthorOnlyCanEditCommonEventHandlers", resourceCulture);
            }
        }
        
        public static string AdministratorsGroupCanContainOnlyUsers {
            get {
                return ResourceManager.GetString("AdministratorsGroupCanContainOnlyUsers", resourceCulture);
            }
        }
        
        public static string AdministratorsOnlyAccountEdit {
            get {
                return ResourceManager.GetString("AdministratorsOnlyAccountEdit", resourceCulture);
            }
        }
        
        public static string AdministratorsOnlyDeleteCommonCategories {
            get {
                return ResourceManager.GetString("AdministratorsOnlyDeleteCommonCategories", resourceCulture);
            }
        }
        
        public static string AdministratorsOnlyMailCategoryTypeChange {
            get {
                return ResourceManager.GetString("AdministratorsOnlyMailCategoryTypeChange", resourceCulture);
            }
        }
        
        public static string AdminRightsRequired {
            get {
                return ResourceManager.GetString("AdminRightsRequired", resourceCulture);
            }
        }
        
        public static string AlertAbsenceCrossing {
            get {
                return ResourceManager.GetString("AlertAbsenceCrossing", resourceCulture);
            }
        }
        
        public static string AlgorithmParameterIsReadOnly {
            get {
                return ResourceManager.GetString("AlgorithmParameterIsReadOnly", resourceCulture);
            }
        }
        
        public static string AliasAlreadyContainsError {
            get {
                return ResourceManager.GetString("AliasAlreadyContainsError", resourceCulture);
            }
        }
        
        public static string AllowCreateSubstituteObjectQuestion {
            get {
                return ResourceManager.GetString("AllowCreateSubstituteObjectQuestion", resourceCulture);
            }
        }
        
        public static string AllowRemoveOnlySingleReferenceObjectsWarning {
            get {
                return ResourceManager.GetString("AllowRemoveOnlySingleReferenceObjectsWarning", resourceCulture);
            }
        }
        
        public static string AllowsEditValueUnitText {
            get {
                return ResourceManager.GetString("AllowsEditValueUnitText", resourceCulture);
            }
        }
        
        public static string AlreadyAddParameter {
            get {
                return ResourceManager.GetString("AlreadyAddParameter", resourceCulture);
            }
        }
        
        public static string AltRepAlreadyExistsError {
            get {
                return ResourceManager.GetString("AltRepAlreadyExistsError", resourceCulture);
            }
        }
        
        public static string AltRepCannotBeCreatedFromCurrentObjectError {
            get {
                return ResourceManager.GetString("AltRepCannotBeCreatedFromCurrentObjectError", resourceCulture);
            }
        }
        
        public static string AltRepCannotBeCreatedFromRevisionContainerError {
            get {
                return ResourceManager.GetString("AltRepCannotBeCreatedFromRevisionContainerError", resourceCulture);
            }
        }
        
        public static string AltRepCodeEmptyError {
            get {
                return ResourceManager.GetString("AltRepCodeEmptyError", resourceCulture);
            }
        }
        
        public static string AltRepNameEmptyError {
            get {
                return ResourceManager.GetString("AltRepNameEmptyError", resourceCulture);
            }
        }
        
        public static string AnnotationEditorNotInstalled {
            get {
                return ResourceManager.GetString("AnnotationEditorNotInstalled", resourceCulture);
            }
        }
        
        public static string AnyParameterPathNotSet {
            get {
                return ResourceManager.GetString("AnyParameterPathNotSet", resourceCulture);
            }
        }
        
        public static string AnySearchConditionWarning {
            get {
                return ResourceManager.GetString("AnySearchConditionWarning", resourceCulture);
            }
        }
        
        public static string ApplicabilityByIntervalsCacheError {
            get {
                return ResourceManager.GetString("ApplicabilityByIntervalsCacheError", resourceCulture);
            }
        }
        
        public static string ApplicabilityByIntervalsIsNotLoadedMessage {
            get {
                return ResourceManager.GetString("ApplicabilityByIntervalsIsNotLoadedMessage", resourceCulture);
            }
        }
        
        public static string ApplicabilityByIntervalsLinksLoadingError {
            get {
                return ResourceManager.GetString("ApplicabilityByIntervalsLinksLoadingError", resourceCulture);
            }
        }
        
        public static string ApplicabilityByIntervalsObjectsLoadingError {
            get {
                return ResourceManager.GetString("ApplicabilityByIntervalsObjectsLoadingError", resourceCulture);
            }
        }
        
        public static string ApplicabilityByOptionsCacheError {
            get {
                return ResourceManager.GetString("ApplicabilityByOptionsCacheError", resourceCulture);
            }
        }
        
        public static string ApplicabilityByOptionsLinksLoadingError {
            get {
                return ResourceManager.GetString("ApplicabilityByOptionsLinksLoadingError", resourceCulture);
            }
        }
        
        public static string ApplicabilityByOptionsObjectsLoadingError {
            get {
                return ResourceManager.GetString("ApplicabilityByOptionsObjectsLoadingError", resourceCulture);
            }
        }
        
        public static string ApplicabilityChangesHasConflictError {
            get {
                return ResourceManager.GetString("ApplicabilityChangesHasConflictError", resourceCulture);
            }
        }
        
        /// <summary>
        /// This text expects the reference name as a format argument.
        /// </summary>
        public static string ApplicabilityNotSupportedForReferenceFormat {
            get {
                return ResourceManager.GetString("ApplicabilityNotSupportedForReferenceFormat", resourceCulture);
            }
        }
        
        public static string ApplicabilityWasReloadedMessage {
            get {
                return ResourceManager.GetString("ApplicabilityWasReloadedMessage", resourceCulture);
            }
        }
        
        public static string ApplicationAssemblyNotFoundError {
            get {
                return ResourceManager.GetString("ApplicationAssemblyNotFoundError", resourceCulture);
            }
        }
        
        public static string ApplicationPathIsEmptyError {
            get {
                return ResourceManager.GetString("ApplicationPathIsEmptyError", resourceCulture);
            }
        }
        
        public static string ApplicationStartError {
            get {
                return ResourceManager.GetString("ApplicationStartError", resourceCulture);
            }
        }
        
        public static string ApplyCurrentSettingsToNewViewQuestion {
            get {
                return ResourceManager.GetString("ApplyCurrentSettingsToNewViewQuestion", resourceCulture);
            }
        }
        
        public static string ApplyWithoutCompleting {
            get {
                return ResourceManager.GetString("ApplyWithoutCompleting", resourceCulture);
            }
        }
        
        public static string AppointedSameExecutorError {
            get {
                return ResourceManager.GetString("AppointedSameExecutorError", resourceCulture);
            }
        }
        
        public static string ApprovedStageElementError {
            get {
                return ResourceManager.GetString("ApprovedStageElementError", resourceCulture);
            }
        }
        
        public static string AreaHeightCanNotBeZeroWarning {
            get {
                return ResourceManager.GetString("AreaHeightCanNotBeZeroWarning", resourceCulture);
            }
        }
        
        public static string AreasHeightSumWarning {
            get {
                return ResourceManager.GetString("AreasHeightSumWarning", resourceCulture);
            }
        }
        
        public static string ArgumentTemplateNotContainPresenter {
            get {
                return ResourceManager.GetString("ArgumentTemplateNotContainPresenter", resourceCulture);
            }
        }
        
        public static string AssemblyNodeCannotBeSourceForExpression {
            get {
                return ResourceManager.GetString("AssemblyNodeCannotBeSourceForExpression", resourceCulture);
            }
        }
        
        /// <summary>
        /// The property name keeps the spelling of the .resx key. Correcting it here alone would
        /// break the lookup.
        /// </summary>
        public static string AssemlbyNodeIsEmptyOrConnectedToAnotherOperation {
            get {
                return ResourceManager.GetString("AssemlbyNodeIsEmptyOrConnectedToAnotherOperation", resourceCulture);
            }
        }
        
        public static string AssignActivityDescription {
            get {
                return ResourceManager.GetString("AssignActivityDescription", resourceCulture);
            }
        }
        
        public static string AssignmentCheckDateOutsidePeriodError {
            get {
                return ResourceManager.GetString("AssignmentCheckDateOutsidePeriodError", resourceCulture);
            }
        }
        
        public static string AssignmentContainsExecutorError {
            get {
                return ResourceManager.GetString("AssignmentContainsExecutorError", resourceCulture);
            }
        }
        
        public static string AssignmentIsAcceptedOrRejectedError {
            get {
                return ResourceManager.GetString("AssignmentIsAcceptedOrRejectedError", resourceCulture);
            }
        }
        
        public static string AssignmentNotAcceptedError {
            get {
                return ResourceManager.GetString("AssignmentNotAcceptedError", resourceCulture);
            }
        }
        
        public static string AssignmentNotInEditModeError {
            get {
                return ResourceManager.GetString("AssignmentNotInEditModeError", resourceCulture);
            }
        }
        
        /// <summary>
        /// This text expects the name of the locking user as a format argument.
        /// </summary>
        public static string AssignmentNumberLockedByUserErrorFormat {
            get {
                return ResourceManager.GetString("AssignmentNumberLockedByUserErrorFormat", resourceCulture);
            }
        }
        
        /// <summary>
        /// This plural key and AssignmentWereNotCompleted below are separate entries. Callers
        /// choose between them by the number of assignments.
        /// </summary>
        public static string AssignmentsWereNotCompleted {
            get {
                return ResourceManager.GetString("AssignmentsWereNotCompleted", resourceCulture);
            }
        }
        
        public static string AssignmentWereNotCompleted {
            get {
                return ResourceManager.GetString("AssignmentWereNotCompleted", resourceCulture);
            }
        }
        
        public static string AssignVariableActivityDescription {
            get {
                return ResourceManager.GetString("AssignVariableActivityDescription", resourceCulture);
            }
        }
        
        public static string AssociatedApplicabilityObjectIsNotAvailableInTargetDesignContext {
            get {
                return ResourceManager.GetString("AssociatedApplicabilityObjectIsNotAvailableInTargetDesignContext", resourceCulture);
            }
        }
        
        public static string AtLeastOneParameterMustBeTrue {
            get {
                return ResourceManager.GetString("AtLeastOneParameterMustBeTrue", resourceCulture);
            }
        }
        
        public static string AttachInactiveLinkedReferenceError {
            get {
                return ResourceManager.GetString("AttachInactiveLinkedReferenceError", resourceCulture);
            }
        }
        
        public static string AttachLinkToClassError {
            get {
                return ResourceManager.GetString("AttachLinkToClassError", resourceCulture);
            }
        }
        
        public static string AttachManyObjectsQuestion {
            get {
                return ResourceManager.GetString("AttachManyObjectsQuestion", resourceCulture);
            }
        }
        
        public static string AttachObjectQuestion {
            get {
                return ResourceManager.GetString("AttachObjectQuestion", resourceCulture);
            }
        }
        
        public static string AttachObjectsToNomenclatureCompletedInformation {
            get {
                return ResourceManager.GetString("AttachObjectsToNomenclatureCompletedInformation", resourceCulture);
            }
        }
        
        public static string AttachObjectToNomenclatureCompletedQuestion {
            get {
                return ResourceManager.GetString("AttachObjectToNomenclatureCompletedQuestion", resourceCulture);
            }
        }
        
        public static string AttachSelectedUsersQuestion {
            get {
                return ResourceManager.GetString("AttachSelectedUsersQuestion", resourceCulture);
            }
        }
        
        public static string AttachTableToClassError {
            get {
                return ResourceManager.GetString("AttachTableToClassError", resourceCulture);
            }
        }
        
        public static string AttemptToAddMultipleObjectsInLinkToOneWarning {
            get {
                return ResourceManager.GetString("AttemptToAddMultipleObjectsInLinkToOneWarning", resourceCulture);
            }
        }
        
        public static string AttemptToChangeLinkOnDesktop {
            get {
                return ResourceManager.GetString("AttemptToChangeLinkOnDesktop", resourceCulture);
            }
        }
        
        public static string AuthorizationErrorExceptionDetails {
            get {
                return ResourceManager.GetString("AuthorizationErrorExceptionDetails", resourceCulture);
            }
        }
        
        public static string AuthorizationErrorExceptionMessage {
            get {
                return ResourceManager.GetString("AuthorizationErrorExceptionMessage", resourceCulture);
            }
        }
        
        public static string AutoCheckOutForChangingClassQuestion {
            get {
                return ResourceManager.GetString("AutoCheckOutForChangingClassQuestion", resourceCulture);
            }
        }
        
        public static string AutoCheckOutQuestion {
            get {
                return ResourceManager.GetString("AutoCheckOutQuestion", resourceCulture);
            }
        }
        
        public static string AutoGenerateAccountFailedMessage {
            get {
                return ResourceManager.GetString("AutoGenerateAccountFailedMessage", resourceCulture);
            }
        }
        
        public static string AutomateCreatePagesByTypeQuestion {
            get {
                return ResourceManager.GetString("AutomateCreatePagesByTypeQuestion", resourceCulture);
            }
        }
        
        public static string AutomaticCalculationToManualQuestion {
            get {
                return ResourceManager.GetString("AutomaticCalculationToManualQuestion", resourceCulture);
            }
        }
        
        public static string AutoSearchAreaNameQuestion {
            get {
                return ResourceManager.GetString("AutoSearchAreaNameQuestion", resourceCulture);
            }
        }
        
        public static string BadBaseFileTypeError {
            get {
                return ResourceManager.GetString("BadBaseFileTypeError", resourceCulture);
            }
        }
        
        public static string BadDateTimeError {
            get {
                return ResourceManager.GetString("BadDateTimeError", resourceCulture);
            }
        }
        
        public static string BadFieldNameSymbolError {
            get {
                return ResourceManager.GetString("BadFieldNameSymbolError", resourceCulture);
            }
        }
        
        public static string BadNomenclatureObjectTypeError {
            get {
                return ResourceManager.GetString("BadNomenclatureObjectTypeError", resourceCulture);
            }
        }
        
        public static string BadTableNameSymbolError {
            get {
                return ResourceManager.GetString("BadTableNameSymbolError", resourceCulture);
            }
        }
        
        public static string BadWorkingFolderError {
            get {
                return ResourceManager.GetString("BadWorkingFolderError", resourceCulture);
            }
        }
        
        public static string BaseApplicabilityBelongsToWrongStructureVariantError {
            get {
                return ResourceManager.GetString("BaseApplicabilityBelongsToWrongStructureVariantError", resourceCulture);
            }
        }
        
        public static string BaseApplicabilityHasWrongActionKindError {
            get {
                return ResourceManager.GetString("BaseApplicabilityHasWrongActionKindError", resourceCulture);
            }
        }
        
        public static string BaseClassNotFoundError {
            get {
                return ResourceManager.GetString("BaseClassNotFoundError", resourceCulture);
            }
        }
        
        public static string BaseVersionCanNotSetAsVersion {
            get {
                return ResourceManager.GetString("BaseVersionCanNotSetAsVersion", resourceCulture);
            }
        }
        
        public static string BaseVersionNotFoundError {
            get {
                return ResourceManager.GetString("BaseVersionNotFoundError", resourceCulture);
            }
        }
        
        public static string BaseVersionNotSetMessage {
            get {
                return ResourceManager.GetString("BaseVersionNotSetMessage", resourceCulture);
            }
        }
        
        public static string BeforeClientsideMessageQuestion {
            get {
                return ResourceManager.GetString("BeforeClientsideMessageQuestion", resourceCulture);
            }
        }
        
        public static string BeginChangesForDeletedDialogError {
            get {
                return ResourceManager.GetString("BeginChangesForDeletedDialogError", resourceCulture);
            }
        }
        
        public static string BeginChangesForDeletedDialogGroupError {
            get {
                return ResourceManager.GetString("BeginChangesForDeletedDialogGroupError", resourceCulture);
            }
        }
        
        public static string BeginChangesForDeletedDialogPageError {
            get {
                return ResourceManager.GetString("BeginChangesForDeletedDialogPageError", resourceCulture);
            }
        }
        
        public static string BeginChangesNotCalledError {
            get {
                return ResourceManager.GetString("BeginChangesNotCalledError", resourceCulture);
            }
        }
        
        public static string BeginChangesNotCalledInDialogError {
            get {
                return ResourceManager.GetString("BeginChangesNotCalledInDialogError", resourceCulture);
            }
        }
        
        public static string BeginChangesNotCalledInDialogGroupError {
            get {
                return ResourceManager.GetString("BeginChangesNotCalledInDialogGroupError", resourceCulture);
            }
        }
        
        public static string BeginChangesNotCalledInDialogPageError {
            get {
                return ResourceManager.GetString("BeginChangesNotCalledInDialogPageError", resourceCulture);
            }
        }
        
        public static string BeginChangesNotCalledInSchemeError {
            get {
                return ResourceManager.GetString("BeginChangesNotCalledInSchemeError", resourceCulture);
            }
        }
        
        public static string BeginChangesNotCalledInStageError {
            get {
                return ResourceManager.GetString("BeginChangesNotCalledInStageError", resourceCulture);
            }
        }
        
        public static string BeginChangesNotCalledInValuesSetError {
            get {
                return ResourceManager.GetString("BeginChangesNotCalledInValuesSetError", resourceCulture);
            }
        }
        
        public static string BOMLinkedFileNotFound {
            get {
                return ResourceManager.GetString("BOMLinkedFileNotFound", resourceCulture);
            }
        }
        
        public static string BOMNeedParentObject {
            get {
                return ResourceManager.GetString("BOMNeedParentObject", resourceCulture);
            }
        }
        
        public static string BorrowingObjectsOrderMessage {
            get {
                return ResourceManager.GetString("BorrowingObjectsOrderMessage", resourceCulture);
            }
        }
        
        public static string BorrowingObjectWarningText {
            get {
                return ResourceManager.GetString("BorrowingObjectWarningText", resourceCulture);
            }
        }
        
        public static string BothLimitsOfRangeAreEqual {
            get {
                return ResourceManager.GetString("BothLimitsOfRangeAreEqual", resourceCulture);
            }
        }
        
        public static string BothLimitsOfRangeNotSet {
            get {
                return ResourceManager.GetString("BothLimitsOfRangeNotSet", resourceCulture);
            }
        }
        
        public static string BreakMacroActivityDescription {
            get {
                return ResourceManager.GetString("BreakMacroActivityDescription", resourceCulture);
            }
        }
        
        public static string BreakPasteOnErrorQuestion {
            get {
                return ResourceManager.GetString("BreakPasteOnErrorQuestion", resourceCulture);
            }
        }
        
        public static string BreakProcessesQuestion {
            get {
                return ResourceManager.GetString("BreakProcessesQuestion", resourceCulture);
            }
        }
        
        public static string BreakProcessQuestion {
            get {
                return ResourceManager.GetString("BreakProcessQuestion", resourceCulture);
            }
        }
        
        public static string ButtonEventNameAndIconNotSet {
            get {
                return ResourceManager.GetString("ButtonEventNameAndIconNotSet", resourceCulture);
            }
        }
        
        public static string ButtonNameAndIconNotSet {
            get {
                return ResourceManager.GetString("ButtonNameAndIconNotSet", resourceCulture);
            }
        }
        
        public static string CalendarInheritedFromMessage {
            get {
                return ResourceManager.GetString("CalendarInheritedFromMessage", resourceCulture);
            }
        }
        
        public static string CallBeginChangesForMasterObjectBeforeCreateChildObjectError {
            get {
                return ResourceManager.GetString("CallBeginChangesForMasterObjectBeforeCreateChildObjectError", resourceCulture);
            }
        }
        
        public static string CallBeginChangesToEditObjectMessage {
            get {
                return ResourceManager.GetString("CallBeginChangesToEditObjectMessage", resourceCulture);
            }
        }
        
        public static string CancelCompleteTaskError {
            get {
                return ResourceManager.GetString("CancelCompleteTaskError", resourceCulture);
            }
        }
        
        public static string CancelCreateObjectQuestion {
            get {
                return ResourceManager.GetString("CancelCreateObjectQuestion", resourceCulture);
            }
        }
        
        public static string CancelDesignContextChangesQuestion {
            get {
                return ResourceManager.GetString("CancelDesignContextChangesQuestion", resourceCulture);
            }
        }
        
        public static string CancelEditAndUseExistingObjectQuestion {
            get {
                return ResourceManager.GetString("CancelEditAndUseExistingObjectQuestion", resourceCulture);
            }
        }
        
        public static string CancelExecutionQuestion {
            get {
                return ResourceManager.GetString("CancelExecutionQuestion", resourceCulture);
            }
        }
        
        public static string CancelExportQuestion {
            get {
                return ResourceManager.GetString("CancelExportQuestion", resourceCulture);
            }
        }
        
        public static string CancelImportQuestion {
            get {
                return ResourceManager.GetString("CancelImportQuestion", resourceCulture);
            }
        }
        
        public static string CancelMacroActivityDescription {
            get {
                return ResourceManager.GetString("CancelMacroActivityDescription", resourceCulture);
            }
        }
        
        public static string CancelTaskError {
            get {
                return ResourceManager.GetString("CancelTaskError", resourceCulture);
            }
        }
        
        /// <summary>
        /// This is the single-task format prompt. CancelTasksFormatQuestion covers several tasks,
        /// and CancelTaskQuestion has no placeholders.
        /// </summary>
        public static string CancelTaskFormatQuestion {
            get {
                return ResourceManager.GetString("CancelTaskFormatQuestion", resourceCulture);
            }
        }
        
        public static string CancelTaskQuestion {
            get {
                return ResourceManager.GetString("CancelTaskQuestion", resourceCulture);
            }
        }
        
        public static string CancelTasksFormatQuestion {
            get {
                return ResourceManager.GetString("CancelTasksFormatQuestion", resourceCulture);
            }
        }
        
        public static string CanCreateSubstituteObjectForMasterQuestion {
            get {
                return ResourceManager.GetString("CanCreateSubstituteObjectForMasterQuestion", resourceCulture);
            }
        }
        
        public static string CanEditParentQuestion {
            get {
                return ResourceManager.GetString("CanEditParentQuestion", resourceCulture);
            }
        }
        
        public static string CanNotAddClassObjectAttribute {
            get {
                return ResourceManager.GetString("CanNotAddClassObjectAttribute", resourceCulture);
            }
        }
        
        public static string CanNotAddDialogPageFormOtherGroupError {
            get {
                return ResourceManager.GetString("CanNotAddDialogPageFormOtherGroupError", resourceCulture);
            }
        }
        
        public static string CanNotAddLinkedObjectWithClass {
            get {
                return ResourceManager.GetString("CanNotAddLinkedObjectWithClass", resourceCulture);
            }
        }
        
        public static string CanNotApplyChangesBecauseOfConflictWithOriginal {
            get {
                return ResourceManager.GetString("CanNotApplyChangesBecauseOfConflictWithOriginal", resourceCulture);
            }
        }
        
        public static string CanNotApplyLockedDesignContextChange {
            get {
                return ResourceManager.GetString("CanNotApplyLockedDesignContextChange", resourceCulture);
            }
        }
        
        public static string CannotBeSavedBecauseWorkspacesHaveSameNameMessage {
            get {
                return ResourceManager.GetString("CannotBeSavedBecauseWorkspacesHaveSameNameMessage", resourceCulture);
            }
        }
        
        public static string CannotBeUndoneWarning {
            get {
                return ResourceManager.GetString("CannotBeUndoneWarning", resourceCulture);
            }
        }
        
        public static string CanNotChangeAccessForUnsavedStageError {
            get {
                return ResourceManager.GetString("CanNotChangeAccessForUnsavedStageError", resourceCulture);
            }
        }
        
        public static string CannotChangeAccessInstancesReferenceError {
            get {
                return ResourceManager.GetString("CannotChangeAccessInstancesReferenceError", resourceCulture);
            }
        }
        
        public static string CannotChangeAssignmentsForCompletedObject {
            get {
                return ResourceManager.GetString("CannotChangeAssignmentsForCompletedObject", resourceCulture);
            }
        }
        
        public static string CannotChangeAsymmetricLinkSupport {
            get {
                return ResourceManager.GetString("CannotChangeAsymmetricLinkSupport", resourceCulture);
            }
        }
        
        public static string CannotChangeCancelledAssignmentError {
            get {
                return ResourceManager.GetString("CannotChangeCancelledAssignmentError", resourceCulture);
            }
        }
        
        public static string CannotChangeExecutorForCompletedObject {
            get {
                return ResourceManager.GetString("CannotChangeExecutorForCompletedObject", resourceCulture);
            }
        }
        
        public static string CannotChangeExtendedParametersSetNumber {
            get {
                return ResourceManager.GetString("CannotChangeExtendedParametersSetNumber", resourceCulture);
            }
        }
        
        public static string CannotChangeExtendedParametersSupport {
            get {
                return ResourceManager.GetString("CannotChangeExtendedParametersSupport", resourceCulture);
            }
        }
        
        public static string CanNotChangeInheritAccessError {
            get {
                return ResourceManager.GetString("CanNotChangeInheritAccessError", resourceCulture);
            }
        }
        
        public static string CannotChangeLink {
            get {
                return ResourceManager.GetString("CannotChangeLink", resourceCulture);
            }
        }
        
        public static string CannotChangeLinkedGroup {
            get {
                return ResourceManager.GetString("CannotChangeLinkedGroup", resourceCulture);
            }
        }
        
        public static string CanNotChangeObject {
            get {
                return ResourceManager.GetString("CanNotChangeObject", resourceCulture);
            }
        }
    }
}

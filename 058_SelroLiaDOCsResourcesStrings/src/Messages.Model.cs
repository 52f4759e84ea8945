namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Strings of the client object model (050).
    /// </summary>
    public partial class Messages {
            
        /// <summary>
        ///   Looks up a localized string similar to No license to edit objects of the reference &#x27;{0}&#x27;.
        /// </summary>
        public static string NoLicenseToEditReferenceObjectsFormat {
            get {
                return ResourceManager.GetString("NoLicenseToEditReferenceObjectsFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No connection to the server is open..
        /// </summary>
        public static string ServerConnectionIsNotEstablishedError {
            get {
                return ResourceManager.GetString("ServerConnectionIsNotEstablishedError", resourceCulture);
            }
        }
            
        /// <summary>
        ///   Looks up a localized string similar to Change order disallow.
        /// </summary>
        public static string ChangeOrderDisallowError {
            get {
                return ResourceManager.GetString("ChangeOrderDisallowError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change order index access denied.
        /// </summary>
        public static string ChangeOrderIndexAccessDeniedError {
            get {
                return ResourceManager.GetString("ChangeOrderIndexAccessDeniedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change reference object signature denied.
        /// </summary>
        public static string ChangeReferenceObjectSignatureDenied {
            get {
                return ResourceManager.GetString("ChangeReferenceObjectSignatureDenied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change sent message property.
        /// </summary>
        public static string ChangeSentMessagePropertyError {
            get {
                return ResourceManager.GetString("ChangeSentMessagePropertyError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change sent task check date.
        /// </summary>
        public static string ChangeSentTaskCheckDateError {
            get {
                return ResourceManager.GetString("ChangeSentTaskCheckDateError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change sent task controller.
        /// </summary>
        public static string ChangeSentTaskControllerError {
            get {
                return ResourceManager.GetString("ChangeSentTaskControllerError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change sent task property.
        /// </summary>
        public static string ChangeSentTaskPropertyError {
            get {
                return ResourceManager.GetString("ChangeSentTaskPropertyError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Changing of file not avaliable: {0}.
        /// </summary>
        public static string ChangingOfFileNotAvaliableError {
            get {
                return ResourceManager.GetString("ChangingOfFileNotAvaliableError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Changing of folder not avaliable: {0}.
        /// </summary>
        public static string ChangingOfFolderNotAvaliableError {
            get {
                return ResourceManager.GetString("ChangingOfFolderNotAvaliableError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Changing of reference object not avaliable: {0}, {1}.
        /// </summary>
        public static string ChangingOfReferenceObjectNotAvaliableError {
            get {
                return ResourceManager.GetString("ChangingOfReferenceObjectNotAvaliableError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check in error.
        /// </summary>
        public static string CheckInErrorExceptionMessage {
            get {
                return ResourceManager.GetString("CheckInErrorExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check in error objects.
        /// </summary>
        public static string CheckInErrorObjectsExceptionMessage {
            get {
                return ResourceManager.GetString("CheckInErrorObjectsExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check in objects.
        /// </summary>
        public static string CheckInObjectsError {
            get {
                return ResourceManager.GetString("CheckInObjectsError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check in other objects question.
        /// </summary>
        public static string CheckInOtherObjectsQuestion {
            get {
                return ResourceManager.GetString("CheckInOtherObjectsQuestion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class does not contain item: {0}, {1}.
        /// </summary>
        public static string ClassDoesNotContainItem {
            get {
                return ResourceManager.GetString("ClassDoesNotContainItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class does not contain link: {0}, {1}.
        /// </summary>
        public static string ClassDoesNotContainLinkError {
            get {
                return ResourceManager.GetString("ClassDoesNotContainLinkError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class doesnt supports alt reps: {0}.
        /// </summary>
        public static string ClassDoesntSupportsAltRepsMessage {
            get {
                return ResourceManager.GetString("ClassDoesntSupportsAltRepsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class is not class of reference: {0}, {1}.
        /// </summary>
        public static string ClassIsNotClassOfReferenceError {
            get {
                return ResourceManager.GetString("ClassIsNotClassOfReferenceError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class not supported: {0}, {1}.
        /// </summary>
        public static string ClassNotSupportedError {
            get {
                return ResourceManager.GetString("ClassNotSupportedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class object attribute is read only.
        /// </summary>
        public static string ClassObjectAttributeIsReadOnlyError {
            get {
                return ResourceManager.GetString("ClassObjectAttributeIsReadOnlyError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class object attribute name satrts with digit.
        /// </summary>
        public static string ClassObjectAttributeNameSatrtsWithDigitError {
            get {
                return ResourceManager.GetString("ClassObjectAttributeNameSatrtsWithDigitError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class object attribute name symbol.
        /// </summary>
        public static string ClassObjectAttributeNameSymbolError {
            get {
                return ResourceManager.GetString("ClassObjectAttributeNameSymbolError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class object does not contain parameter: {0}, {1}.
        /// </summary>
        public static string ClassObjectDoesNotContainParameterError {
            get {
                return ResourceManager.GetString("ClassObjectDoesNotContainParameterError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class object is not supported: {0}.
        /// </summary>
        public static string ClassObjectIsNotSupportedError {
            get {
                return ResourceManager.GetString("ClassObjectIsNotSupportedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class object not found: {0}.
        /// </summary>
        public static string ClassObjectNotFoundError {
            get {
                return ResourceManager.GetString("ClassObjectNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class of object not contains link: {0}.
        /// </summary>
        public static string ClassOfObjectNotContainsLinkError {
            get {
                return ResourceManager.GetString("ClassOfObjectNotContainsLinkError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class required parameters: {0}, {1}.
        /// </summary>
        public static string ClassRequiredParametersExceptionMessage {
            get {
                return ResourceManager.GetString("ClassRequiredParametersExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Classes of objects are not equals.
        /// </summary>
        public static string ClassesOfObjectsAreNotEquals {
            get {
                return ResourceManager.GetString("ClassesOfObjectsAreNotEquals", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear object stage denied.
        /// </summary>
        public static string ClearObjectStageDeniedError {
            get {
                return ResourceManager.GetString("ClearObjectStageDeniedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Collection contains terms of other group.
        /// </summary>
        public static string CollectionContainsTermsOfOtherGroupError {
            get {
                return ResourceManager.GetString("CollectionContainsTermsOfOtherGroupError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Column is not contained in filters table: {0}.
        /// </summary>
        public static string ColumnIsNotContainedInFiltersTable {
            get {
                return ResourceManager.GetString("ColumnIsNotContainedInFiltersTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Communication error.
        /// </summary>
        public static string CommunicationErrorExceptionMessage {
            get {
                return ResourceManager.GetString("CommunicationErrorExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Complex hierarchy link does not contain parameter: {0}, {1}.
        /// </summary>
        public static string ComplexHierarchyLinkDoesNotContainParameterError {
            get {
                return ResourceManager.GetString("ComplexHierarchyLinkDoesNotContainParameterError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Complex hierarchy reference does not contain parameter: {0}.
        /// </summary>
        public static string ComplexHierarchyReferenceDoesNotContainParameterError {
            get {
                return ResourceManager.GetString("ComplexHierarchyReferenceDoesNotContainParameterError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Concurrency exception details: {0}, {1}.
        /// </summary>
        public static string ConcurrencyExceptionDetails {
            get {
                return ResourceManager.GetString("ConcurrencyExceptionDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Concurrency.
        /// </summary>
        public static string ConcurrencyExceptionMessage {
            get {
                return ResourceManager.GetString("ConcurrencyExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configuration not found.
        /// </summary>
        public static string ConfigurationNotFound {
            get {
                return ResourceManager.GetString("ConfigurationNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configurator can not contains configuration without product.
        /// </summary>
        public static string ConfiguratorCanNotContainsConfigurationWithoutProductError {
            get {
                return ResourceManager.GetString("ConfiguratorCanNotContainsConfigurationWithoutProductError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configurator can not contains duplicate system criterias.
        /// </summary>
        public static string ConfiguratorCanNotContainsDuplicateSystemCriteriasError {
            get {
                return ResourceManager.GetString("ConfiguratorCanNotContainsDuplicateSystemCriteriasError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configurator can not contains version without product.
        /// </summary>
        public static string ConfiguratorCanNotContainsVersionWithoutProductError {
            get {
                return ResourceManager.GetString("ConfiguratorCanNotContainsVersionWithoutProductError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connect rate limit exceeded.
        /// </summary>
        public static string ConnectRateLimitExceededError {
            get {
                return ResourceManager.GetString("ConnectRateLimitExceededError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connection already exists.
        /// </summary>
        public static string ConnectionAlreadyExists {
            get {
                return ResourceManager.GetString("ConnectionAlreadyExists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connection lost.
        /// </summary>
        public static string ConnectionLostExceptionMessage {
            get {
                return ResourceManager.GetString("ConnectionLostExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Content reference not found: {0}.
        /// </summary>
        public static string ContentReferenceNotFoundError {
            get {
                return ResourceManager.GetString("ContentReferenceNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Count object does not match error: {0}, {1}.
        /// </summary>
        public static string CountObjectDoesNotMatchErrorFormat {
            get {
                return ResourceManager.GetString("CountObjectDoesNotMatchErrorFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create canceled task.
        /// </summary>
        public static string CreateCanceledTaskError {
            get {
                return ResourceManager.GetString("CreateCanceledTaskError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create configuration denied.
        /// </summary>
        public static string CreateConfigurationDeniedError {
            get {
                return ResourceManager.GetString("CreateConfigurationDeniedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create file: {0}.
        /// </summary>
        public static string CreateFileError {
            get {
                return ResourceManager.GetString("CreateFileError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create file unknown file name warning.
        /// </summary>
        public static string CreateFileUnknownFileNameWarning {
            get {
                return ResourceManager.GetString("CreateFileUnknownFileNameWarning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create group in added dialog.
        /// </summary>
        public static string CreateGroupInAddedDialogError {
            get {
                return ResourceManager.GetString("CreateGroupInAddedDialogError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create linked message: {0}.
        /// </summary>
        public static string CreateLinkedMessageError {
            get {
                return ResourceManager.GetString("CreateLinkedMessageError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create object with added parent: {0}.
        /// </summary>
        public static string CreateObjectWithAddedParentError {
            get {
                return ResourceManager.GetString("CreateObjectWithAddedParentError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create object with deleted parent: {0}.
        /// </summary>
        public static string CreateObjectWithDeletedParentError {
            get {
                return ResourceManager.GetString("CreateObjectWithDeletedParentError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create objects of type denied: {0}.
        /// </summary>
        public static string CreateObjectsOfTypeDeniedError {
            get {
                return ResourceManager.GetString("CreateObjectsOfTypeDeniedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Creating folder for linked objects: {0}, {1}.
        /// </summary>
        public static string CreatingFolderForLinkedObjectsMessage {
            get {
                return ResourceManager.GetString("CreatingFolderForLinkedObjectsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Current hierarchy link activity description.
        /// </summary>
        public static string CurrentHierarchyLinkActivityDescription {
            get {
                return ResourceManager.GetString("CurrentHierarchyLinkActivityDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Current hierarchy link not specified.
        /// </summary>
        public static string CurrentHierarchyLinkNotSpecified {
            get {
                return ResourceManager.GetString("CurrentHierarchyLinkNotSpecified", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Current object activity description.
        /// </summary>
        public static string CurrentObjectActivityDescription {
            get {
                return ResourceManager.GetString("CurrentObjectActivityDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Current object not set.
        /// </summary>
        public static string CurrentObjectNotSet {
            get {
                return ResourceManager.GetString("CurrentObjectNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Current user activity description.
        /// </summary>
        public static string CurrentUserActivityDescription {
            get {
                return ResourceManager.GetString("CurrentUserActivityDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Current user is not executor.
        /// </summary>
        public static string CurrentUserIsNotExecutorError {
            get {
                return ResourceManager.GetString("CurrentUserIsNotExecutorError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Database server error exception.
        /// </summary>
        public static string DatabaseServerErrorExceptionException {
            get {
                return ResourceManager.GetString("DatabaseServerErrorExceptionException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Date time parameter offset value expected.
        /// </summary>
        public static string DateTimeParameterOffsetValueExpectedError {
            get {
                return ResourceManager.GetString("DateTimeParameterOffsetValueExpectedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delegate task.
        /// </summary>
        public static string DelegateTaskError {
            get {
                return ResourceManager.GetString("DelegateTaskError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete characteristic with usages.
        /// </summary>
        public static string DeleteCharacteristicWithUsagesError {
            get {
                return ResourceManager.GetString("DeleteCharacteristicWithUsagesError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete configuration denied.
        /// </summary>
        public static string DeleteConfigurationDeniedError {
            get {
                return ResourceManager.GetString("DeleteConfigurationDeniedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete hierarchy link denied.
        /// </summary>
        public static string DeleteHierarchyLinkDeniedError {
            get {
                return ResourceManager.GetString("DeleteHierarchyLinkDeniedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete not actual copy of object.
        /// </summary>
        public static string DeleteNotActualCopyOfObjectError {
            get {
                return ResourceManager.GetString("DeleteNotActualCopyOfObjectError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete role denied: {0}.
        /// </summary>
        public static string DeleteRoleDeniedError {
            get {
                return ResourceManager.GetString("DeleteRoleDeniedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete system parameter group: {0}.
        /// </summary>
        public static string DeleteSystemParameterGroupError {
            get {
                return ResourceManager.GetString("DeleteSystemParameterGroupError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleted license quota edit not allowed.
        /// </summary>
        public static string DeletedLicenseQuotaEditNotAllowed {
            get {
                return ResourceManager.GetString("DeletedLicenseQuotaEditNotAllowed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleted objects.
        /// </summary>
        public static string DeletedObjectsError {
            get {
                return ResourceManager.GetString("DeletedObjectsError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dependent references is missing for configurator criteria type.
        /// </summary>
        public static string DependentReferencesIsMissingForConfiguratorCriteriaTypeError {
            get {
                return ResourceManager.GetString("DependentReferencesIsMissingForConfiguratorCriteriaTypeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deserialization error: {0}.
        /// </summary>
        public static string DeserializationErrorFormat {
            get {
                return ResourceManager.GetString("DeserializationErrorFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Design contexts reference default name.
        /// </summary>
        public static string DesignContextsReferenceDefaultName {
            get {
                return ResourceManager.GetString("DesignContextsReferenceDefaultName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dialog exists: {0}.
        /// </summary>
        public static string DialogExistsError {
            get {
                return ResourceManager.GetString("DialogExistsError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dialog group does not contain page: {0}.
        /// </summary>
        public static string DialogGroupDoesNotContainPage {
            get {
                return ResourceManager.GetString("DialogGroupDoesNotContainPage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dialog group not found: {0}.
        /// </summary>
        public static string DialogGroupNotFoundError {
            get {
                return ResourceManager.GetString("DialogGroupNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Different object references.
        /// </summary>
        public static string DifferentObjectReferencesErrorMessage {
            get {
                return ResourceManager.GetString("DifferentObjectReferencesErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Different references.
        /// </summary>
        public static string DifferentReferencesErrorMessage {
            get {
                return ResourceManager.GetString("DifferentReferencesErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit checked out for delete object.
        /// </summary>
        public static string EditCheckedOutForDeleteObjectError {
            get {
                return ResourceManager.GetString("EditCheckedOutForDeleteObjectError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit deleted in design context object.
        /// </summary>
        public static string EditDeletedInDesignContextObjectError {
            get {
                return ResourceManager.GetString("EditDeletedInDesignContextObjectError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit deleted object.
        /// </summary>
        public static string EditDeletedObjectError {
            get {
                return ResourceManager.GetString("EditDeletedObjectError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit deleted task.
        /// </summary>
        public static string EditDeletedTaskError {
            get {
                return ResourceManager.GetString("EditDeletedTaskError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No rights to create file.
        /// </summary>
        public static string NoRightsToCreateFile {
            get {
                return ResourceManager.GetString("NoRightsToCreateFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No rights to create files.
        /// </summary>
        public static string NoRightsToCreateFiles {
            get {
                return ResourceManager.GetString("NoRightsToCreateFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No rights to edit file.
        /// </summary>
        public static string NoRightsToEditFile {
            get {
                return ResourceManager.GetString("NoRightsToEditFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No rights to edit files.
        /// </summary>
        public static string NoRightsToEditFiles {
            get {
                return ResourceManager.GetString("NoRightsToEditFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No rights to read file.
        /// </summary>
        public static string NoRightsToReadFile {
            get {
                return ResourceManager.GetString("NoRightsToReadFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter group not found.
        /// </summary>
        public static string ParameterGroupNotFoundExceptionMessage {
            get {
                return ResourceManager.GetString("ParameterGroupNotFoundExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter group not saved.
        /// </summary>
        public static string ParameterGroupNotSavedExceptionMessage {
            get {
                return ResourceManager.GetString("ParameterGroupNotSavedExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter group system protected.
        /// </summary>
        public static string ParameterGroupSystemProtectedExceptionMessage {
            get {
                return ResourceManager.GetString("ParameterGroupSystemProtectedExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter guid not set.
        /// </summary>
        public static string ParameterGuidNotSetException {
            get {
                return ResourceManager.GetString("ParameterGuidNotSetException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter is alias.
        /// </summary>
        public static string ParameterIsAliasException {
            get {
                return ResourceManager.GetString("ParameterIsAliasException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter is extended.
        /// </summary>
        public static string ParameterIsExtendedException {
            get {
                return ResourceManager.GetString("ParameterIsExtendedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter is not alias.
        /// </summary>
        public static string ParameterIsNotAliasException {
            get {
                return ResourceManager.GetString("ParameterIsNotAliasException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter is not extended.
        /// </summary>
        public static string ParameterIsNotExtendedException {
            get {
                return ResourceManager.GetString("ParameterIsNotExtendedException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter is not in group.
        /// </summary>
        public static string ParameterIsNotInGroup {
            get {
                return ResourceManager.GetString("ParameterIsNotInGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter is not nullable: {0}.
        /// </summary>
        public static string ParameterIsNotNullableError {
            get {
                return ResourceManager.GetString("ParameterIsNotNullableError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter is not set.
        /// </summary>
        public static string ParameterIsNotSet {
            get {
                return ResourceManager.GetString("ParameterIsNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter is read only.
        /// </summary>
        public static string ParameterIsReadOnly {
            get {
                return ResourceManager.GetString("ParameterIsReadOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter not contains value list: {0}, {1}.
        /// </summary>
        public static string ParameterNotContainsValueListException {
            get {
                return ResourceManager.GetString("ParameterNotContainsValueListException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter not found: {0}, {1}.
        /// </summary>
        public static string ParameterNotFound {
            get {
                return ResourceManager.GetString("ParameterNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter not found.
        /// </summary>
        public static string ParameterNotFoundExceptionMessage {
            get {
                return ResourceManager.GetString("ParameterNotFoundExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter not saved.
        /// </summary>
        public static string ParameterNotSavedExceptionMessage {
            get {
                return ResourceManager.GetString("ParameterNotSavedExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter not value list: {0}.
        /// </summary>
        public static string ParameterNotValueListError {
            get {
                return ResourceManager.GetString("ParameterNotValueListError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter or group not found: {0}.
        /// </summary>
        public static string ParameterOrGroupNotFoundError {
            get {
                return ResourceManager.GetString("ParameterOrGroupNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter system protected.
        /// </summary>
        public static string ParameterSystemProtectedExceptionMessage {
            get {
                return ResourceManager.GetString("ParameterSystemProtectedExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter type can not be full text search enabled: {0}.
        /// </summary>
        public static string ParameterTypeCanNotBeFullTextSearchEnabledError {
            get {
                return ResourceManager.GetString("ParameterTypeCanNotBeFullTextSearchEnabledError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter type can not be indexed: {0}.
        /// </summary>
        public static string ParameterTypeCanNotBeIndexedError {
            get {
                return ResourceManager.GetString("ParameterTypeCanNotBeIndexedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter type does not support size: {0}.
        /// </summary>
        public static string ParameterTypeDoesNotSupportSize {
            get {
                return ResourceManager.GetString("ParameterTypeDoesNotSupportSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter type does not support units: {0}.
        /// </summary>
        public static string ParameterTypeDoesNotSupportUnitsError {
            get {
                return ResourceManager.GetString("ParameterTypeDoesNotSupportUnitsError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameter type does not support value list: {0}.
        /// </summary>
        public static string ParameterTypeDoesNotSupportValueListError {
            get {
                return ResourceManager.GetString("ParameterTypeDoesNotSupportValueListError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parameters count in method.
        /// </summary>
        public static string ParametersCountInMethodError {
            get {
                return ResourceManager.GetString("ParametersCountInMethodError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Parents getting.
        /// </summary>
        public static string ParentsGettingError {
            get {
                return ResourceManager.GetString("ParentsGettingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path is not set.
        /// </summary>
        public static string PathIsNotSet {
            get {
                return ResourceManager.GetString("PathIsNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Path to parameter not set.
        /// </summary>
        public static string PathToParameterNotSet {
            get {
                return ResourceManager.GetString("PathToParameterNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Product load settings reference.
        /// </summary>
        public static string ProductLoadSettingsReferenceError {
            get {
                return ResourceManager.GetString("ProductLoadSettingsReferenceError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Product option empty.
        /// </summary>
        public static string ProductOptionEmptyError {
            get {
                return ResourceManager.GetString("ProductOptionEmptyError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Product option values empty: {0}.
        /// </summary>
        public static string ProductOptionValuesEmptyError {
            get {
                return ResourceManager.GetString("ProductOptionValuesEmptyError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Product option values reference default name.
        /// </summary>
        public static string ProductOptionValuesReferenceDefaultName {
            get {
                return ResourceManager.GetString("ProductOptionValuesReferenceDefaultName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Product options reference default name.
        /// </summary>
        public static string ProductOptionsReferenceDefaultName {
            get {
                return ResourceManager.GetString("ProductOptionsReferenceDefaultName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Product version reference default name.
        /// </summary>
        public static string ProductVersionReferenceDefaultName {
            get {
                return ResourceManager.GetString("ProductVersionReferenceDefaultName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Products classifier reference default name.
        /// </summary>
        public static string ProductsClassifierReferenceDefaultName {
            get {
                return ResourceManager.GetString("ProductsClassifierReferenceDefaultName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Products instances reference default name.
        /// </summary>
        public static string ProductsInstancesReferenceDefaultName {
            get {
                return ResourceManager.GetString("ProductsInstancesReferenceDefaultName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Property value not found: {0}.
        /// </summary>
        public static string PropertyValueNotFoundError {
            get {
                return ResourceManager.GetString("PropertyValueNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Prototypes not supported by reference: {0}.
        /// </summary>
        public static string PrototypesNotSupportedByReferenceError {
            get {
                return ResourceManager.GetString("PrototypesNotSupportedByReferenceError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recreating full text search indicies can not be done on active reference.
        /// </summary>
        public static string RecreatingFullTextSearchIndiciesCanNotBeDoneOnActiveReference {
            get {
                return ResourceManager.GetString("RecreatingFullTextSearchIndiciesCanNotBeDoneOnActiveReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Recycle bin support: {0}.
        /// </summary>
        public static string RecycleBinSupportError {
            get {
                return ResourceManager.GetString("RecycleBinSupportError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference catalog changing denied.
        /// </summary>
        public static string ReferenceCatalogChangingDenied {
            get {
                return ResourceManager.GetString("ReferenceCatalogChangingDenied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference catalog folder not found: {0}, {1}.
        /// </summary>
        public static string ReferenceCatalogFolderNotFoundExceptionMessage {
            get {
                return ResourceManager.GetString("ReferenceCatalogFolderNotFoundExceptionMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference class tree already registered: {0}.
        /// </summary>
        public static string ReferenceClassTreeAlreadyRegisteredError {
            get {
                return ResourceManager.GetString("ReferenceClassTreeAlreadyRegisteredError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference contains locked objects.
        /// </summary>
        public static string ReferenceContainsLockedObjects {
            get {
                return ResourceManager.GetString("ReferenceContainsLockedObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference copy to different reference.
        /// </summary>
        public static string ReferenceCopyToDifferentReferenceError {
            get {
                return ResourceManager.GetString("ReferenceCopyToDifferentReferenceError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference does not contain reference object: {0}, {1}.
        /// </summary>
        public static string ReferenceDoesNotContainReferenceObject {
            get {
                return ResourceManager.GetString("ReferenceDoesNotContainReferenceObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference does not support object access: {0}.
        /// </summary>
        public static string ReferenceDoesNotSupportObjectAccessError {
            get {
                return ResourceManager.GetString("ReferenceDoesNotSupportObjectAccessError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference does not support owner parameter: {0}.
        /// </summary>
        public static string ReferenceDoesNotSupportOwnerParameter {
            get {
                return ResourceManager.GetString("ReferenceDoesNotSupportOwnerParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference does not support stages: {0}.
        /// </summary>
        public static string ReferenceDoesNotSupportStages {
            get {
                return ResourceManager.GetString("ReferenceDoesNotSupportStages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference does not support type registration: {0}.
        /// </summary>
        public static string ReferenceDoesNotSupportTypeRegistrationError {
            get {
                return ResourceManager.GetString("ReferenceDoesNotSupportTypeRegistrationError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference doesnt supports alt reps: {0}.
        /// </summary>
        public static string ReferenceDoesntSupportsAltRepsMessage {
            get {
                return ResourceManager.GetString("ReferenceDoesntSupportsAltRepsMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference has no default parameter.
        /// </summary>
        public static string ReferenceHasNoDefaultParameterError {
            get {
                return ResourceManager.GetString("ReferenceHasNoDefaultParameterError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference id not match: {0}, {1}.
        /// </summary>
        public static string ReferenceIdNotMatchError {
            get {
                return ResourceManager.GetString("ReferenceIdNotMatchError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference not contains link: {0}.
        /// </summary>
        public static string ReferenceNotContainsLinkError {
            get {
                return ResourceManager.GetString("ReferenceNotContainsLinkError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference not contains named object: {0}, {1}.
        /// </summary>
        public static string ReferenceNotContainsNamedObjectError {
            get {
                return ResourceManager.GetString("ReferenceNotContainsNamedObjectError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference not contains object: {0}.
        /// </summary>
        public static string ReferenceNotContainsObjectError {
            get {
                return ResourceManager.GetString("ReferenceNotContainsObjectError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference not found: {0}.
        /// </summary>
        public static string ReferenceNotFoundException {
            get {
                return ResourceManager.GetString("ReferenceNotFoundException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference not found: {0}.
        /// </summary>
        public static string ReferenceNotFoundFormat {
            get {
                return ResourceManager.GetString("ReferenceNotFoundFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference not selected.
        /// </summary>
        public static string ReferenceNotSelectedError {
            get {
                return ResourceManager.GetString("ReferenceNotSelectedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference not support activity dates: {0}.
        /// </summary>
        public static string ReferenceNotSupportActivityDates {
            get {
                return ResourceManager.GetString("ReferenceNotSupportActivityDates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference not support configuration settings: {0}.
        /// </summary>
        public static string ReferenceNotSupportConfigurationSettings {
            get {
                return ResourceManager.GetString("ReferenceNotSupportConfigurationSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference not support design contexts: {0}.
        /// </summary>
        public static string ReferenceNotSupportDesignContexts {
            get {
                return ResourceManager.GetString("ReferenceNotSupportDesignContexts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference not support revisions: {0}.
        /// </summary>
        public static string ReferenceNotSupportRevisionsError {
            get {
                return ResourceManager.GetString("ReferenceNotSupportRevisionsError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference not supports instances and structure types: {0}.
        /// </summary>
        public static string ReferenceNotSupportsInstancesAndStructureTypesErrorMessage {
            get {
                return ResourceManager.GetString("ReferenceNotSupportsInstancesAndStructureTypesErrorMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference not supports object instances: {0}.
        /// </summary>
        public static string ReferenceNotSupportsObjectInstances {
            get {
                return ResourceManager.GetString("ReferenceNotSupportsObjectInstances", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference not supports structure types: {0}.
        /// </summary>
        public static string ReferenceNotSupportsStructureTypes {
            get {
                return ResourceManager.GetString("ReferenceNotSupportsStructureTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference object is in save set.
        /// </summary>
        public static string ReferenceObjectIsInSaveSetError {
            get {
                return ResourceManager.GetString("ReferenceObjectIsInSaveSetError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference object not found: {0}.
        /// </summary>
        public static string ReferenceObjectNotFound {
            get {
                return ResourceManager.GetString("ReferenceObjectNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference objects are new.
        /// </summary>
        public static string ReferenceObjectsAreNewError {
            get {
                return ResourceManager.GetString("ReferenceObjectsAreNewError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference objects belongs to main context.
        /// </summary>
        public static string ReferenceObjectsBelongsToMainContextError {
            get {
                return ResourceManager.GetString("ReferenceObjectsBelongsToMainContextError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference objects do not belong to ancestor design context.
        /// </summary>
        public static string ReferenceObjectsDoNotBelongToAncestorDesignContext {
            get {
                return ResourceManager.GetString("ReferenceObjectsDoNotBelongToAncestorDesignContext", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference structure edit license: {0}.
        /// </summary>
        public static string ReferenceStructureEditLicenseError {
            get {
                return ResourceManager.GetString("ReferenceStructureEditLicenseError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Register macro object.
        /// </summary>
        public static string RegisterMacroObjectException {
            get {
                return ResourceManager.GetString("RegisterMacroObjectException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Relation is not link to many or any reference: {0}.
        /// </summary>
        public static string RelationIsNotLinkToManyOrAnyReference {
            get {
                return ResourceManager.GetString("RelationIsNotLinkToManyOrAnyReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Relation is not one to many: {0}.
        /// </summary>
        public static string RelationIsNotOneToManyError {
            get {
                return ResourceManager.GetString("RelationIsNotOneToManyError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Relation not found: {0}.
        /// </summary>
        public static string RelationNotFoundError {
            get {
                return ResourceManager.GetString("RelationNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove changing hierarchy link.
        /// </summary>
        public static string RemoveChangingHierarchyLinkError {
            get {
                return ResourceManager.GetString("RemoveChangingHierarchyLinkError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove checked out for edit object.
        /// </summary>
        public static string RemoveCheckedOutForEditObjectError {
            get {
                return ResourceManager.GetString("RemoveCheckedOutForEditObjectError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove folder with childs.
        /// </summary>
        public static string RemoveFolderWithChildsError {
            get {
                return ResourceManager.GetString("RemoveFolderWithChildsError", resourceCulture);
            }
        }
            
        /// <summary>
        ///   Looks up a localized string similar to Change not saved object class.
        /// </summary>
        public static string ChangeNotSavedObjectClassError {
            get {
                return ResourceManager.GetString("ChangeNotSavedObjectClassError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Change object denied: {0}.
        /// </summary>
        public static string ChangeObjectDeniedError {
            get {
                return ResourceManager.GetString("ChangeObjectDeniedError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Changes counter: {0}, {1}.
        /// </summary>
        public static string ChangesCounterFormat {
            get {
                return ResourceManager.GetString("ChangesCounterFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Changing password forbidden.
        /// </summary>
        public static string ChangingPasswordForbidden {
            get {
                return ResourceManager.GetString("ChangingPasswordForbidden", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check out failed: {0}.
        /// </summary>
        public static string CheckOutFailed {
            get {
                return ResourceManager.GetString("CheckOutFailed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class has not unique rule: {0}.
        /// </summary>
        public static string ClassHasNotUniqueRule {
            get {
                return ResourceManager.GetString("ClassHasNotUniqueRule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Code changed by codifier.
        /// </summary>
        public static string CodeChangedByCodifier {
            get {
                return ResourceManager.GetString("CodeChangedByCodifier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Could not create reference object instance in target structure: {0}.
        /// </summary>
        public static string CouldNotCreateReferenceObjectInstanceInTargetStructure {
            get {
                return ResourceManager.GetString("CouldNotCreateReferenceObjectInstanceInTargetStructure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Counter is busy try later.
        /// </summary>
        public static string CounterIsBusyTryLater {
            get {
                return ResourceManager.GetString("CounterIsBusyTryLater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create duplicate file.
        /// </summary>
        public static string CreateDuplicateFileError {
            get {
                return ResourceManager.GetString("CreateDuplicateFileError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create object with abstract class.
        /// </summary>
        public static string CreateObjectWithAbstractClassError {
            get {
                return ResourceManager.GetString("CreateObjectWithAbstractClassError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Current signature activity description.
        /// </summary>
        public static string CurrentSignatureActivityDescription {
            get {
                return ResourceManager.GetString("CurrentSignatureActivityDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete user groups: {0}.
        /// </summary>
        public static string DeleteUserGroupsFormat {
            get {
                return ResourceManager.GetString("DeleteUserGroupsFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleting user: {0}.
        /// </summary>
        public static string DeletingUserError {
            get {
                return ResourceManager.GetString("DeletingUserError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Design context not set.
        /// </summary>
        public static string DesignContextNotSetError {
            get {
                return ResourceManager.GetString("DesignContextNotSetError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Disconnect users: {0}.
        /// </summary>
        public static string DisconnectUsersFormat {
            get {
                return ResourceManager.GetString("DisconnectUsersFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Domain user exists: {0}.
        /// </summary>
        public static string DomainUserExistsError {
            get {
                return ResourceManager.GetString("DomainUserExistsError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dot in the end of folder name.
        /// </summary>
        public static string DotInTheEndOfFolderName {
            get {
                return ResourceManager.GetString("DotInTheEndOfFolderName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Editing not supported for loading object in static reference: {0}.
        /// </summary>
        public static string EditingNotSupportedForLoadingObjectInStaticReferenceError {
            get {
                return ResourceManager.GetString("EditingNotSupportedForLoadingObjectInStaticReferenceError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Password policy settings available only to administrators.
        /// </summary>
        public static string PasswordPolicySettingsAvailableOnlyToAdministrators {
            get {
                return ResourceManager.GetString("PasswordPolicySettingsAvailableOnlyToAdministrators", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Project auto save.
        /// </summary>
        public static string ProjectAutoSaveMessage {
            get {
                return ResourceManager.GetString("ProjectAutoSaveMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference already contains object with code: {0}, {1}.
        /// </summary>
        public static string ReferenceAlreadyContainsObjectWithCodeError {
            get {
                return ResourceManager.GetString("ReferenceAlreadyContainsObjectWithCodeError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference not supports classes: {0}.
        /// </summary>
        public static string ReferenceNotSupportsClassesError {
            get {
                return ResourceManager.GetString("ReferenceNotSupportsClassesError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference object parameter not found: {0}.
        /// </summary>
        public static string ReferenceObjectParameterNotFoundError {
            get {
                return ResourceManager.GetString("ReferenceObjectParameterNotFoundError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference storage in reference.
        /// </summary>
        public static string ReferenceStorageInReferenceError {
            get {
                return ResourceManager.GetString("ReferenceStorageInReferenceError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference storage link.
        /// </summary>
        public static string ReferenceStorageLinkError {
            get {
                return ResourceManager.GetString("ReferenceStorageLinkError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reference storage static.
        /// </summary>
        public static string ReferenceStorageStaticError {
            get {
                return ResourceManager.GetString("ReferenceStorageStaticError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Relation is not object list: {0}.
        /// </summary>
        public static string RelationIsNotObjectListError {
            get {
                return ResourceManager.GetString("RelationIsNotObjectListError", resourceCulture);
            }
        }
    }
}

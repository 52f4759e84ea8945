namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Strings of the client object model (050).
    /// </summary>
    public partial class Texts {
            
        /// <summary>
        ///   Looks up a localized string similar to End product.
        /// </summary>
        public static string EndProductText {
            get {
                return ResourceManager.GetString("EndProductText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not loaded.
        /// </summary>
        public static string NotLoaded {
            get {
                return ResourceManager.GetString("NotLoaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start product.
        /// </summary>
        public static string StartProductText {
            get {
                return ResourceManager.GetString("StartProductText", resourceCulture);
            }
        }
            
        /// <summary>
        ///   Looks up a localized string similar to Add range to collection.
        /// </summary>
        public static string AddRangeToCollectionDescriptionText {
            get {
                return ResourceManager.GetString("AddRangeToCollectionDescriptionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add signature.
        /// </summary>
        public static string AddSignatureDescriptionText {
            get {
                return ResourceManager.GetString("AddSignatureDescriptionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Add to collection.
        /// </summary>
        public static string AddToCollectionDescriptionText {
            get {
                return ResourceManager.GetString("AddToCollectionDescriptionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Arguments.
        /// </summary>
        public static string ArgumentsText {
            get {
                return ResourceManager.GetString("ArgumentsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign.
        /// </summary>
        public static string AssignDescriptionText {
            get {
                return ResourceManager.GetString("AssignDescriptionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign field value input dialog.
        /// </summary>
        public static string AssignFieldValueInputDialogText {
            get {
                return ResourceManager.GetString("AssignFieldValueInputDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign object property.
        /// </summary>
        public static string AssignObjectPropertyText {
            get {
                return ResourceManager.GetString("AssignObjectPropertyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign.
        /// </summary>
        public static string AssignText {
            get {
                return ResourceManager.GetString("AssignText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign value to filter variable.
        /// </summary>
        public static string AssignValueToFilterVariableText {
            get {
                return ResourceManager.GetString("AssignValueToFilterVariableText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign value to global parameter.
        /// </summary>
        public static string AssignValueToGlobalParameterText {
            get {
                return ResourceManager.GetString("AssignValueToGlobalParameterText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign value to parameter.
        /// </summary>
        public static string AssignValueToParameterText {
            get {
                return ResourceManager.GetString("AssignValueToParameterText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign value to variable.
        /// </summary>
        public static string AssignValueToVariableDescriptionText {
            get {
                return ResourceManager.GetString("AssignValueToVariableDescriptionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assign value to variable.
        /// </summary>
        public static string AssignValueToVariableText {
            get {
                return ResourceManager.GetString("AssignValueToVariableText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assignment executor changing.
        /// </summary>
        public static string AssignmentExecutorChangingText {
            get {
                return ResourceManager.GetString("AssignmentExecutorChangingText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attach object to nomenclature.
        /// </summary>
        public static string AttachObjectToNomenclatureText {
            get {
                return ResourceManager.GetString("AttachObjectToNomenclatureText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Attachments.
        /// </summary>
        public static string AttachmentsText {
            get {
                return ResourceManager.GetString("AttachmentsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Author name.
        /// </summary>
        public static string AuthorName {
            get {
                return ResourceManager.GetString("AuthorName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto create.
        /// </summary>
        public static string AutoCreateText {
            get {
                return ResourceManager.GetString("AutoCreateText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Auto select revision.
        /// </summary>
        public static string AutoSelectRevisionText {
            get {
                return ResourceManager.GetString("AutoSelectRevisionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Bom.
        /// </summary>
        public static string BOMText {
            get {
                return ResourceManager.GetString("BOMText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Basic lic.
        /// </summary>
        public static string BasicLic {
            get {
                return ResourceManager.GetString("BasicLic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Before today operation.
        /// </summary>
        public static string BeforeTodayOperationText {
            get {
                return ResourceManager.GetString("BeforeTodayOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Big int parameter type.
        /// </summary>
        public static string BigIntParameterTypeText {
            get {
                return ResourceManager.GetString("BigIntParameterTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Binary parameter type.
        /// </summary>
        public static string BinaryParameterTypeText {
            get {
                return ResourceManager.GetString("BinaryParameterTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Boolean parameter type.
        /// </summary>
        public static string BooleanParameterTypeText {
            get {
                return ResourceManager.GetString("BooleanParameterTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Borrowing object: {0}, {1}, {2}.
        /// </summary>
        public static string BorrowingObjectText {
            get {
                return ResourceManager.GetString("BorrowingObjectText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Break macro.
        /// </summary>
        public static string BreakMacroText {
            get {
                return ResourceManager.GetString("BreakMacroText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Business processes.
        /// </summary>
        public static string BusinessProcessesText {
            get {
                return ResourceManager.GetString("BusinessProcessesText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Button.
        /// </summary>
        public static string ButtonText {
            get {
                return ResourceManager.GetString("ButtonText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to By any user.
        /// </summary>
        public static string ByAnyUser {
            get {
                return ResourceManager.GetString("ByAnyUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to By current user.
        /// </summary>
        public static string ByCurrentUser {
            get {
                return ResourceManager.GetString("ByCurrentUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to By user.
        /// </summary>
        public static string ByUser {
            get {
                return ResourceManager.GetString("ByUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calculate formula value.
        /// </summary>
        public static string CalculateFormulaValueText {
            get {
                return ResourceManager.GetString("CalculateFormulaValueText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Calendar.
        /// </summary>
        public static string CalendarText {
            get {
                return ResourceManager.GetString("CalendarText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel action: {0}.
        /// </summary>
        public static string CancelActionText {
            get {
                return ResourceManager.GetString("CancelActionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancel macro.
        /// </summary>
        public static string CancelMacroText {
            get {
                return ResourceManager.GetString("CancelMacroText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Canceled by reason task removal: {0}.
        /// </summary>
        public static string CanceledByReasonTaskRemovalText {
            get {
                return ResourceManager.GetString("CanceledByReasonTaskRemovalText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Canceled task status.
        /// </summary>
        public static string CanceledTaskStatusText {
            get {
                return ResourceManager.GetString("CanceledTaskStatusText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cancellery set.
        /// </summary>
        public static string CancellerySet {
            get {
                return ResourceManager.GetString("CancellerySet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Check box.
        /// </summary>
        public static string CheckBoxText {
            get {
                return ResourceManager.GetString("CheckBoxText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Child hierarchy links.
        /// </summary>
        public static string ChildHierarchyLinksText {
            get {
                return ResourceManager.GetString("ChildHierarchyLinksText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Child object.
        /// </summary>
        public static string ChildObjectText {
            get {
                return ResourceManager.GetString("ChildObjectText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Child objects.
        /// </summary>
        public static string ChildObjects {
            get {
                return ResourceManager.GetString("ChildObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class: {0}.
        /// </summary>
        public static string Class {
            get {
                return ResourceManager.GetString("Class", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Class object parameters.
        /// </summary>
        public static string ClassObjectParametersText {
            get {
                return ResourceManager.GetString("ClassObjectParametersText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Classifiers app name.
        /// </summary>
        public static string ClassifiersAppName {
            get {
                return ResourceManager.GetString("ClassifiersAppName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear collection.
        /// </summary>
        public static string ClearCollectionDescriptionText {
            get {
                return ResourceManager.GetString("ClearCollectionDescriptionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Clear collection.
        /// </summary>
        public static string ClearCollectionText {
            get {
                return ResourceManager.GetString("ClearCollectionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Client configuration.
        /// </summary>
        public static string ClientConfigurationText {
            get {
                return ResourceManager.GetString("ClientConfigurationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Client view host.
        /// </summary>
        public static string ClientViewHostText {
            get {
                return ResourceManager.GetString("ClientViewHostText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Comment.
        /// </summary>
        public static string CommentText {
            get {
                return ResourceManager.GetString("CommentText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Common parameter group.
        /// </summary>
        public static string CommonParameterGroup {
            get {
                return ResourceManager.GetString("CommonParameterGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compare.
        /// </summary>
        public static string CompareText {
            get {
                return ResourceManager.GetString("CompareText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compilation failed.
        /// </summary>
        public static string CompilationFailedText {
            get {
                return ResourceManager.GetString("CompilationFailedText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Complete task notification subject: {0}.
        /// </summary>
        public static string CompleteTaskNotificationSubject {
            get {
                return ResourceManager.GetString("CompleteTaskNotificationSubject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Complete task notification.
        /// </summary>
        public static string CompleteTaskNotificationText {
            get {
                return ResourceManager.GetString("CompleteTaskNotificationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Completed task status.
        /// </summary>
        public static string CompletedTaskStatusText {
            get {
                return ResourceManager.GetString("CompletedTaskStatusText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Completing objects copying.
        /// </summary>
        public static string CompletingObjectsCopying {
            get {
                return ResourceManager.GetString("CompletingObjectsCopying", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Complex hierarchy link name: {0}, {1}.
        /// </summary>
        public static string ComplexHierarchyLinkName {
            get {
                return ResourceManager.GetString("ComplexHierarchyLinkName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Compositions comparison.
        /// </summary>
        public static string CompositionsComparison {
            get {
                return ResourceManager.GetString("CompositionsComparison", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Condition.
        /// </summary>
        public static string ConditionText {
            get {
                return ResourceManager.GetString("ConditionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Configuration context panel.
        /// </summary>
        public static string ConfigurationContextPanelText {
            get {
                return ResourceManager.GetString("ConfigurationContextPanelText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Conflict.
        /// </summary>
        public static string ConflictText {
            get {
                return ResourceManager.GetString("ConflictText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Connected users.
        /// </summary>
        public static string ConnectedUsers {
            get {
                return ResourceManager.GetString("ConnectedUsers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Contains mail category operation.
        /// </summary>
        public static string ContainsMailCategoryOperationText {
            get {
                return ResourceManager.GetString("ContainsMailCategoryOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Contains operation.
        /// </summary>
        public static string ContainsOperationText {
            get {
                return ResourceManager.GetString("ContainsOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Context changes.
        /// </summary>
        public static string ContextChangesText {
            get {
                return ResourceManager.GetString("ContextChangesText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Context.
        /// </summary>
        public static string ContextText {
            get {
                return ResourceManager.GetString("ContextText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Contract version.
        /// </summary>
        public static string ContractVersionText {
            get {
                return ResourceManager.GetString("ContractVersionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Controller.
        /// </summary>
        public static string ControllerText {
            get {
                return ResourceManager.GetString("ControllerText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copying children by level: {0}.
        /// </summary>
        public static string CopyingChildrenByLevelText {
            get {
                return ResourceManager.GetString("CopyingChildrenByLevelText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copying links prepare.
        /// </summary>
        public static string CopyingLinksPrepareText {
            get {
                return ResourceManager.GetString("CopyingLinksPrepareText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copying object files: {0}.
        /// </summary>
        public static string CopyingObjectFilesText {
            get {
                return ResourceManager.GetString("CopyingObjectFilesText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copying parameters.
        /// </summary>
        public static string CopyingParametersText {
            get {
                return ResourceManager.GetString("CopyingParametersText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copying prepare.
        /// </summary>
        public static string CopyingPrepareText {
            get {
                return ResourceManager.GetString("CopyingPrepareText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Copying.
        /// </summary>
        public static string CopyingText {
            get {
                return ResourceManager.GetString("CopyingText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Corresponds to mask operator.
        /// </summary>
        public static string CorrespondsToMaskOperatorText {
            get {
                return ResourceManager.GetString("CorrespondsToMaskOperatorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Count description.
        /// </summary>
        public static string CountDescription {
            get {
                return ResourceManager.GetString("CountDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Count of items in collection.
        /// </summary>
        public static string CountOfItemsInCollectionText {
            get {
                return ResourceManager.GetString("CountOfItemsInCollectionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Counter selection rule template.
        /// </summary>
        public static string CounterSelectionRuleTemplate {
            get {
                return ResourceManager.GetString("CounterSelectionRuleTemplate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create command collection event name.
        /// </summary>
        public static string CreateCommandCollectionEventName {
            get {
                return ResourceManager.GetString("CreateCommandCollectionEventName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create copy object.
        /// </summary>
        public static string CreateCopyObjectText {
            get {
                return ResourceManager.GetString("CreateCopyObjectText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create full copy object.
        /// </summary>
        public static string CreateFullCopyObjectText {
            get {
                return ResourceManager.GetString("CreateFullCopyObjectText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create hierarchy link.
        /// </summary>
        public static string CreateHierarchyLinkText {
            get {
                return ResourceManager.GetString("CreateHierarchyLinkText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Create import mode.
        /// </summary>
        public static string CreateImportMode {
            get {
                return ResourceManager.GetString("CreateImportMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Created event type.
        /// </summary>
        public static string CreatedEventTypeText {
            get {
                return ResourceManager.GetString("CreatedEventTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Date time parameter type.
        /// </summary>
        public static string DateTimeParameterTypeText {
            get {
                return ResourceManager.GetString("DateTimeParameterTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Day trigger name: {0}, {1}.
        /// </summary>
        public static string DayTriggerName {
            get {
                return ResourceManager.GetString("DayTriggerName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Days genitive.
        /// </summary>
        public static string DaysGenitive {
            get {
                return ResourceManager.GetString("DaysGenitive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Days plural.
        /// </summary>
        public static string DaysPlural {
            get {
                return ResourceManager.GetString("DaysPlural", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Days singular.
        /// </summary>
        public static string DaysSingular {
            get {
                return ResourceManager.GetString("DaysSingular", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Db version.
        /// </summary>
        public static string DbVersionText {
            get {
                return ResourceManager.GetString("DbVersionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Decimal parameter type.
        /// </summary>
        public static string DecimalParameterTypeText {
            get {
                return ResourceManager.GetString("DecimalParameterTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Decomposition.
        /// </summary>
        public static string DecompositionText {
            get {
                return ResourceManager.GetString("DecompositionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete action to string: {0}, {1}.
        /// </summary>
        public static string DeleteActionToStringText {
            get {
                return ResourceManager.GetString("DeleteActionToStringText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete signature.
        /// </summary>
        public static string DeleteSignatureDescriptionText {
            get {
                return ResourceManager.GetString("DeleteSignatureDescriptionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Delete signature.
        /// </summary>
        public static string DeleteSignatureText {
            get {
                return ResourceManager.GetString("DeleteSignatureText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleted.
        /// </summary>
        public static string Deleted {
            get {
                return ResourceManager.GetString("Deleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleted event type.
        /// </summary>
        public static string DeletedEventTypeText {
            get {
                return ResourceManager.GetString("DeletedEventTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleted in design context.
        /// </summary>
        public static string DeletedInDesignContextText {
            get {
                return ResourceManager.GetString("DeletedInDesignContextText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleted object.
        /// </summary>
        public static string DeletedObject {
            get {
                return ResourceManager.GetString("DeletedObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleted object description.
        /// </summary>
        public static string DeletedObjectDescription {
            get {
                return ResourceManager.GetString("DeletedObjectDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deleted with points.
        /// </summary>
        public static string DeletedWithPoints {
            get {
                return ResourceManager.GetString("DeletedWithPoints", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Deletion.
        /// </summary>
        public static string DeletionText {
            get {
                return ResourceManager.GetString("DeletionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Denied for users.
        /// </summary>
        public static string DeniedForUsers {
            get {
                return ResourceManager.GetString("DeniedForUsers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Denotation.
        /// </summary>
        public static string Denotation {
            get {
                return ResourceManager.GetString("Denotation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description amount parameter.
        /// </summary>
        public static string DescriptionAmountParameter {
            get {
                return ResourceManager.GetString("DescriptionAmountParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Description docs type.
        /// </summary>
        public static string DescriptionDocsType {
            get {
                return ResourceManager.GetString("DescriptionDocsType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Design context changes.
        /// </summary>
        public static string DesignContextChangesText {
            get {
                return ResourceManager.GetString("DesignContextChangesText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Design context id.
        /// </summary>
        public static string DesignContextIdText {
            get {
                return ResourceManager.GetString("DesignContextIdText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Display name read only attribute.
        /// </summary>
        public static string DisplayNameReadOnlyAttribute {
            get {
                return ResourceManager.GetString("DisplayNameReadOnlyAttribute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Do while cycle.
        /// </summary>
        public static string DoWhileCycleText {
            get {
                return ResourceManager.GetString("DoWhileCycleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Docs paramater cannot be empty: {0}.
        /// </summary>
        public static string DocsParamaterCannotBeEmpty {
            get {
                return ResourceManager.GetString("DocsParamaterCannotBeEmpty", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Does not correspond to mask operator.
        /// </summary>
        public static string DoesNotCorrespondToMaskOperatorText {
            get {
                return ResourceManager.GetString("DoesNotCorrespondToMaskOperatorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Double value.
        /// </summary>
        public static string DoubleValueText {
            get {
                return ResourceManager.GetString("DoubleValueText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ecm set.
        /// </summary>
        public static string ECMSet {
            get {
                return ResourceManager.GetString("ECMSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit action to string: {0}.
        /// </summary>
        public static string EditActionToStringText {
            get {
                return ResourceManager.GetString("EditActionToStringText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Edit date.
        /// </summary>
        public static string EditDateText {
            get {
                return ResourceManager.GetString("EditDateText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Editing remarks.
        /// </summary>
        public static string EditingRemarks {
            get {
                return ResourceManager.GetString("EditingRemarks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Editing.
        /// </summary>
        public static string EditingText {
            get {
                return ResourceManager.GetString("EditingText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Editor name.
        /// </summary>
        public static string EditorNameText {
            get {
                return ResourceManager.GetString("EditorNameText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Electronic manuals.
        /// </summary>
        public static string ElectronicManuals {
            get {
                return ResourceManager.GetString("ElectronicManuals", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Element.
        /// </summary>
        public static string Element {
            get {
                return ResourceManager.GetString("Element", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Element enabled.
        /// </summary>
        public static string ElementEnabledText {
            get {
                return ResourceManager.GetString("ElementEnabledText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Element.
        /// </summary>
        public static string ElementText {
            get {
                return ResourceManager.GetString("ElementText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Element visibility.
        /// </summary>
        public static string ElementVisibilityText {
            get {
                return ResourceManager.GetString("ElementVisibilityText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Elements.
        /// </summary>
        public static string ElementsText {
            get {
                return ResourceManager.GetString("ElementsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Else logical operator.
        /// </summary>
        public static string ElseLogicalOperatorText {
            get {
                return ResourceManager.GetString("ElseLogicalOperatorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Empty data one.
        /// </summary>
        public static string EmptyDataOneText {
            get {
                return ResourceManager.GetString("EmptyDataOneText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to End change link event name.
        /// </summary>
        public static string EndChangeLinkEventName {
            get {
                return ResourceManager.GetString("EndChangeLinkEventName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to End change parameter event name.
        /// </summary>
        public static string EndChangeParameterEventName {
            get {
                return ResourceManager.GetString("EndChangeParameterEventName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to End date parameter.
        /// </summary>
        public static string EndDateParameterText {
            get {
                return ResourceManager.GetString("EndDateParameterText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to End product path.
        /// </summary>
        public static string EndProductPath {
            get {
                return ResourceManager.GetString("EndProductPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ends with operation.
        /// </summary>
        public static string EndsWithOperationText {
            get {
                return ResourceManager.GetString("EndsWithOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Enterprise set.
        /// </summary>
        public static string EnterpriseSet {
            get {
                return ResourceManager.GetString("EnterpriseSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Entrance changing action: {0}, {1}.
        /// </summary>
        public static string EntranceChangingActionText {
            get {
                return ResourceManager.GetString("EntranceChangingActionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error.
        /// </summary>
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error code.
        /// </summary>
        public static string ErrorCode {
            get {
                return ResourceManager.GetString("ErrorCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error preview message.
        /// </summary>
        public static string ErrorPreviewMessageText {
            get {
                return ResourceManager.GetString("ErrorPreviewMessageText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Error sending mail when raising server event.
        /// </summary>
        public static string ErrorSendingMailWhenRaisingServerEvent {
            get {
                return ResourceManager.GetString("ErrorSendingMailWhenRaisingServerEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event name.
        /// </summary>
        public static string EventNameText {
            get {
                return ResourceManager.GetString("EventNameText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event time.
        /// </summary>
        public static string EventTime {
            get {
                return ResourceManager.GetString("EventTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Event type.
        /// </summary>
        public static string EventTypeText {
            get {
                return ResourceManager.GetString("EventTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exception in side process: {0}, {1}, {2}.
        /// </summary>
        public static string ExceptionInSideProcessError {
            get {
                return ResourceManager.GetString("ExceptionInSideProcessError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exception sending mail when raising server event: {0}, {1}.
        /// </summary>
        public static string ExceptionSendingMailWhenRaisingServerEvent {
            get {
                return ResourceManager.GetString("ExceptionSendingMailWhenRaisingServerEvent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Execute macros.
        /// </summary>
        public static string ExecuteMacrosText {
            get {
                return ResourceManager.GetString("ExecuteMacrosText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Executors: {0}.
        /// </summary>
        public static string ExecutorsText {
            get {
                return ResourceManager.GetString("ExecutorsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Exists in collection.
        /// </summary>
        public static string ExistsInCollectionText {
            get {
                return ResourceManager.GetString("ExistsInCollectionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Expression.
        /// </summary>
        public static string ExpressionText {
            get {
                return ResourceManager.GetString("ExpressionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Extended parameters menu.
        /// </summary>
        public static string ExtendedParametersMenuCaption {
            get {
                return ResourceManager.GetString("ExtendedParametersMenuCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Farther: {0}.
        /// </summary>
        public static string FartherText {
            get {
                return ResourceManager.GetString("FartherText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Favorites.
        /// </summary>
        public static string FavoritesText {
            get {
                return ResourceManager.GetString("FavoritesText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Field name.
        /// </summary>
        public static string FieldName {
            get {
                return ResourceManager.GetString("FieldName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Field name.
        /// </summary>
        public static string FieldNameText {
            get {
                return ResourceManager.GetString("FieldNameText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File content.
        /// </summary>
        public static string FileContent {
            get {
                return ResourceManager.GetString("FileContent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File extension.
        /// </summary>
        public static string FileExtension {
            get {
                return ResourceManager.GetString("FileExtension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Get signature property.
        /// </summary>
        public static string GetSignaturePropertyDescriptionText {
            get {
                return ResourceManager.GetString("GetSignaturePropertyDescriptionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Get signatures.
        /// </summary>
        public static string GetSignaturesDescriptionText {
            get {
                return ResourceManager.GetString("GetSignaturesDescriptionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Ip address.
        /// </summary>
        public static string IPAddress {
            get {
                return ResourceManager.GetString("IPAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Image parameter type.
        /// </summary>
        public static string ImageParameterTypeText {
            get {
                return ResourceManager.GetString("ImageParameterTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Image preview module.
        /// </summary>
        public static string ImagePreviewModuleText {
            get {
                return ResourceManager.GetString("ImagePreviewModuleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Immediately trigger name.
        /// </summary>
        public static string ImmediatelyTriggerName {
            get {
                return ResourceManager.GetString("ImmediatelyTriggerName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Import from parent structure not valid reference: {0}.
        /// </summary>
        public static string ImportFromParentStructureNotValidReferenceError {
            get {
                return ResourceManager.GetString("ImportFromParentStructureNotValidReferenceError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Importance.
        /// </summary>
        public static string ImportanceText {
            get {
                return ResourceManager.GetString("ImportanceText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to In progress task status.
        /// </summary>
        public static string InProgressTaskStatusText {
            get {
                return ResourceManager.GetString("InProgressTaskStatusText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Included in group.
        /// </summary>
        public static string IncludedInGroup {
            get {
                return ResourceManager.GetString("IncludedInGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Index.
        /// </summary>
        public static string IndexText {
            get {
                return ResourceManager.GetString("IndexText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Inherit from.
        /// </summary>
        public static string InheritFromText {
            get {
                return ResourceManager.GetString("InheritFromText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Input dialog.
        /// </summary>
        public static string InputDialogText {
            get {
                return ResourceManager.GetString("InputDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance group guid parameter.
        /// </summary>
        public static string InstanceGroupGuidParameterCaption {
            get {
                return ResourceManager.GetString("InstanceGroupGuidParameterCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance mapping type parameter.
        /// </summary>
        public static string InstanceMappingTypeParameterCaption {
            get {
                return ResourceManager.GetString("InstanceMappingTypeParameterCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance mapping type parameter comment.
        /// </summary>
        public static string InstanceMappingTypeParameterComment {
            get {
                return ResourceManager.GetString("InstanceMappingTypeParameterComment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance sequence numbers parameter.
        /// </summary>
        public static string InstanceSequenceNumbersParameterCaption {
            get {
                return ResourceManager.GetString("InstanceSequenceNumbersParameterCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instance sequence numbers parameter comment.
        /// </summary>
        public static string InstanceSequenceNumbersParameterComment {
            get {
                return ResourceManager.GetString("InstanceSequenceNumbersParameterComment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instances group instance main class id: {0}.
        /// </summary>
        public static string InstancesGroupInstanceMainClassId {
            get {
                return ResourceManager.GetString("InstancesGroupInstanceMainClassId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instances group instances reference id: {0}.
        /// </summary>
        public static string InstancesGroupInstancesReferenceId {
            get {
                return ResourceManager.GetString("InstancesGroupInstancesReferenceId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instances group link to hierarchy id: {0}.
        /// </summary>
        public static string InstancesGroupLinkToHierarchyId {
            get {
                return ResourceManager.GetString("InstancesGroupLinkToHierarchyId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instances group link to object id: {0}.
        /// </summary>
        public static string InstancesGroupLinkToObjectId {
            get {
                return ResourceManager.GetString("InstancesGroupLinkToObjectId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Instances group master reference id: {0}.
        /// </summary>
        public static string InstancesGroupMasterReferenceId {
            get {
                return ResourceManager.GetString("InstancesGroupMasterReferenceId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Int parameter type.
        /// </summary>
        public static string IntParameterTypeText {
            get {
                return ResourceManager.GetString("IntParameterTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Integer value.
        /// </summary>
        public static string IntegerValueText {
            get {
                return ResourceManager.GetString("IntegerValueText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Interactive links.
        /// </summary>
        public static string InteractiveLinks {
            get {
                return ResourceManager.GetString("InteractiveLinks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Interval task run operation.
        /// </summary>
        public static string IntervalTaskRunOperationText {
            get {
                return ResourceManager.GetString("IntervalTaskRunOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is actual feminine.
        /// </summary>
        public static string IsActualFeminine {
            get {
                return ResourceManager.GetString("IsActualFeminine", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is empty string operator.
        /// </summary>
        public static string IsEmptyStringOperatorText {
            get {
                return ResourceManager.GetString("IsEmptyStringOperatorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is inherit class object.
        /// </summary>
        public static string IsInheritClassObjectText {
            get {
                return ResourceManager.GetString("IsInheritClassObjectText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is not empty string operator.
        /// </summary>
        public static string IsNotEmptyStringOperatorText {
            get {
                return ResourceManager.GetString("IsNotEmptyStringOperatorText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is not one of.
        /// </summary>
        public static string IsNotOneOf {
            get {
                return ResourceManager.GetString("IsNotOneOf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is object matching filter.
        /// </summary>
        public static string IsObjectMatchingFilterText {
            get {
                return ResourceManager.GetString("IsObjectMatchingFilterText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is one of.
        /// </summary>
        public static string IsOneOf {
            get {
                return ResourceManager.GetString("IsOneOf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Is standalone product parameter.
        /// </summary>
        public static string IsStandaloneProductParameterCaption {
            get {
                return ResourceManager.GetString("IsStandaloneProductParameterCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kanban boards.
        /// </summary>
        public static string KanbanBoards {
            get {
                return ResourceManager.GetString("KanbanBoards", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Knowledge base app name.
        /// </summary>
        public static string KnowledgeBaseAppName {
            get {
                return ResourceManager.GetString("KnowledgeBaseAppName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Kompas integration license.
        /// </summary>
        public static string KompasIntegrationLicense {
            get {
                return ResourceManager.GetString("KompasIntegrationLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last day.
        /// </summary>
        public static string LastDayText {
            get {
                return ResourceManager.GetString("LastDayText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last hour operation.
        /// </summary>
        public static string LastHourOperationText {
            get {
                return ResourceManager.GetString("LastHourOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last month operation.
        /// </summary>
        public static string LastMonthOperationText {
            get {
                return ResourceManager.GetString("LastMonthOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last object change date time.
        /// </summary>
        public static string LastObjectChangeDateTime {
            get {
                return ResourceManager.GetString("LastObjectChangeDateTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last object editor.
        /// </summary>
        public static string LastObjectEditor {
            get {
                return ResourceManager.GetString("LastObjectEditor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last revision name column.
        /// </summary>
        public static string LastRevisionNameColumnCaption {
            get {
                return ResourceManager.GetString("LastRevisionNameColumnCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last week operation.
        /// </summary>
        public static string LastWeekOperationText {
            get {
                return ResourceManager.GetString("LastWeekOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Last year operation.
        /// </summary>
        public static string LastYearOperationText {
            get {
                return ResourceManager.GetString("LastYearOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Later than today.
        /// </summary>
        public static string LaterThanToday {
            get {
                return ResourceManager.GetString("LaterThanToday", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Lenght: {0}.
        /// </summary>
        public static string Lenght {
            get {
                return ResourceManager.GetString("Lenght", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Library.
        /// </summary>
        public static string Library {
            get {
                return ResourceManager.GetString("Library", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License client.
        /// </summary>
        public static string LicenseClient {
            get {
                return ResourceManager.GetString("LicenseClient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License materials.
        /// </summary>
        public static string LicenseMaterials {
            get {
                return ResourceManager.GetString("LicenseMaterials", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to License selro lia integration.
        /// </summary>
        public static string LicenseSelroLiaIntegration {
            get {
                return ResourceManager.GetString("LicenseSelroLiaIntegration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Licenses.
        /// </summary>
        public static string Licenses {
            get {
                return ResourceManager.GetString("Licenses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Line.
        /// </summary>
        public static string Line {
            get {
                return ResourceManager.GetString("Line", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Line count.
        /// </summary>
        public static string LineCountText {
            get {
                return ResourceManager.GetString("LineCountText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link: {0}.
        /// </summary>
        public static string Link {
            get {
                return ResourceManager.GetString("Link", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link copying.
        /// </summary>
        public static string LinkCopyingText {
            get {
                return ResourceManager.GetString("LinkCopyingText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link required anywhere.
        /// </summary>
        public static string LinkRequiredAnywhere {
            get {
                return ResourceManager.GetString("LinkRequiredAnywhere", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link required master only.
        /// </summary>
        public static string LinkRequiredMasterOnly {
            get {
                return ResourceManager.GetString("LinkRequiredMasterOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link required not required.
        /// </summary>
        public static string LinkRequiredNotRequired {
            get {
                return ResourceManager.GetString("LinkRequiredNotRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link required slave only.
        /// </summary>
        public static string LinkRequiredSlaveOnly {
            get {
                return ResourceManager.GetString("LinkRequiredSlaveOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link visibility anywhere.
        /// </summary>
        public static string LinkVisibilityAnywhere {
            get {
                return ResourceManager.GetString("LinkVisibilityAnywhere", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link visibility invisible.
        /// </summary>
        public static string LinkVisibilityInvisible {
            get {
                return ResourceManager.GetString("LinkVisibilityInvisible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link visibility master only.
        /// </summary>
        public static string LinkVisibilityMasterOnly {
            get {
                return ResourceManager.GetString("LinkVisibilityMasterOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Link visibility slave only.
        /// </summary>
        public static string LinkVisibilitySlaveOnly {
            get {
                return ResourceManager.GetString("LinkVisibilitySlaveOnly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Linked to nomenclature.
        /// </summary>
        public static string LinkedToNomenclature {
            get {
                return ResourceManager.GetString("LinkedToNomenclature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Linked to nomenclature object.
        /// </summary>
        public static string LinkedToNomenclatureObject {
            get {
                return ResourceManager.GetString("LinkedToNomenclatureObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Links list: {0}.
        /// </summary>
        public static string LinksList {
            get {
                return ResourceManager.GetString("LinksList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Links.
        /// </summary>
        public static string LinksText {
            get {
                return ResourceManager.GetString("LinksText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to List x: {0}.
        /// </summary>
        public static string ListXText {
            get {
                return ResourceManager.GetString("ListXText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Load options.
        /// </summary>
        public static string LoadOptions {
            get {
                return ResourceManager.GetString("LoadOptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Local path.
        /// </summary>
        public static string LocalPath {
            get {
                return ResourceManager.GetString("LocalPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Locked.
        /// </summary>
        public static string Locked {
            get {
                return ResourceManager.GetString("Locked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Log type.
        /// </summary>
        public static string LogType {
            get {
                return ResourceManager.GetString("LogType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Logical object guid.
        /// </summary>
        public static string LogicalObjectGuidText {
            get {
                return ResourceManager.GetString("LogicalObjectGuidText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Logical object identifier.
        /// </summary>
        public static string LogicalObjectIdentifierText {
            get {
                return ResourceManager.GetString("LogicalObjectIdentifierText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Macro.
        /// </summary>
        public static string Macro {
            get {
                return ResourceManager.GetString("Macro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Macro language tools.
        /// </summary>
        public static string MacroLanguageToolsText {
            get {
                return ResourceManager.GetString("MacroLanguageToolsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Macros task action type.
        /// </summary>
        public static string MacrosTaskActionTypeText {
            get {
                return ResourceManager.GetString("MacrosTaskActionTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mail.
        /// </summary>
        public static string Mail {
            get {
                return ResourceManager.GetString("Mail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mail accounts.
        /// </summary>
        public static string MailAccounts {
            get {
                return ResourceManager.GetString("MailAccounts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mail app name.
        /// </summary>
        public static string MailAppName {
            get {
                return ResourceManager.GetString("MailAppName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mail field check status.
        /// </summary>
        public static string MailFieldCheckStatus {
            get {
                return ResourceManager.GetString("MailFieldCheckStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mail field comment.
        /// </summary>
        public static string MailFieldComment {
            get {
                return ResourceManager.GetString("MailFieldComment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mail field responsible.
        /// </summary>
        public static string MailFieldResponsible {
            get {
                return ResourceManager.GetString("MailFieldResponsible", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mail item not found: {0}.
        /// </summary>
        public static string MailItemNotFound {
            get {
                return ResourceManager.GetString("MailItemNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mails.
        /// </summary>
        public static string MailsText {
            get {
                return ResourceManager.GetString("MailsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Many to many link type.
        /// </summary>
        public static string ManyToManyLinkType {
            get {
                return ResourceManager.GetString("ManyToManyLinkType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Many to one link type.
        /// </summary>
        public static string ManyToOneLinkType {
            get {
                return ResourceManager.GetString("ManyToOneLinkType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mask type.
        /// </summary>
        public static string MaskTypeText {
            get {
                return ResourceManager.GetString("MaskTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Master server parameter comment.
        /// </summary>
        public static string MasterServerParameterComment {
            get {
                return ResourceManager.GetString("MasterServerParameterComment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Master server parameter name.
        /// </summary>
        public static string MasterServerParameterName {
            get {
                return ResourceManager.GetString("MasterServerParameterName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Materials license.
        /// </summary>
        public static string MaterialsLicense {
            get {
                return ResourceManager.GetString("MaterialsLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mathematical tools.
        /// </summary>
        public static string MathematicalToolsText {
            get {
                return ResourceManager.GetString("MathematicalToolsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mdi type not set.
        /// </summary>
        public static string MdiTypeNotSet {
            get {
                return ResourceManager.GetString("MdiTypeNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mdm basic license.
        /// </summary>
        public static string MdmBasicLicense {
            get {
                return ResourceManager.GetString("MdmBasicLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Mdm license.
        /// </summary>
        public static string MdmLicense {
            get {
                return ResourceManager.GetString("MdmLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message object high importance.
        /// </summary>
        public static string MessageObjectHighImportanceText {
            get {
                return ResourceManager.GetString("MessageObjectHighImportanceText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message object low importance.
        /// </summary>
        public static string MessageObjectLowImportanceText {
            get {
                return ResourceManager.GetString("MessageObjectLowImportanceText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message object standart importance.
        /// </summary>
        public static string MessageObjectStandartImportanceText {
            get {
                return ResourceManager.GetString("MessageObjectStandartImportanceText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Message task action type.
        /// </summary>
        public static string MessageTaskActionTypeText {
            get {
                return ResourceManager.GetString("MessageTaskActionTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Metrology license.
        /// </summary>
        public static string MetrologyLicense {
            get {
                return ResourceManager.GetString("MetrologyLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Minutes short: {0}.
        /// </summary>
        public static string MinutesShort {
            get {
                return ResourceManager.GetString("MinutesShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to N text parameter type.
        /// </summary>
        public static string NTextParameterTypeText {
            get {
                return ResourceManager.GetString("NTextParameterTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to N var char parameter type.
        /// </summary>
        public static string NVarCharParameterTypeText {
            get {
                return ResourceManager.GetString("NVarCharParameterTypeText", resourceCulture);
            }
        }
        
        
        /// <summary>
        ///   Looks up a localized string similar to Not change.
        /// </summary>
        public static string NotChange {
            get {
                return ResourceManager.GetString("NotChange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not complex hierarchy in reference: {0}.
        /// </summary>
        public static string NotComplexHierarchyInReferenceFormat {
            get {
                return ResourceManager.GetString("NotComplexHierarchyInReferenceFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not contains mail category operation.
        /// </summary>
        public static string NotContainsMailCategoryOperationText {
            get {
                return ResourceManager.GetString("NotContainsMailCategoryOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not contains operation.
        /// </summary>
        public static string NotContainsOperationText {
            get {
                return ResourceManager.GetString("NotContainsOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not current user.
        /// </summary>
        public static string NotCurrentUser {
            get {
                return ResourceManager.GetString("NotCurrentUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not included in group.
        /// </summary>
        public static string NotIncludedInGroup {
            get {
                return ResourceManager.GetString("NotIncludedInGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not inherit from.
        /// </summary>
        public static string NotInheritFromText {
            get {
                return ResourceManager.GetString("NotInheritFromText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not owner.
        /// </summary>
        public static string NotOwnerText {
            get {
                return ResourceManager.GetString("NotOwnerText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not replace.
        /// </summary>
        public static string NotReplace {
            get {
                return ResourceManager.GetString("NotReplace", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not set 3.
        /// </summary>
        public static string NotSet3Text {
            get {
                return ResourceManager.GetString("NotSet3Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not system.
        /// </summary>
        public static string NotSystem {
            get {
                return ResourceManager.GetString("NotSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not.
        /// </summary>
        public static string NotText {
            get {
                return ResourceManager.GetString("NotText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not transfer master server.
        /// </summary>
        public static string NotTransferMasterServer {
            get {
                return ResourceManager.GetString("NotTransferMasterServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Notify copy to subject: {0}.
        /// </summary>
        public static string NotifyCopyToSubject {
            get {
                return ResourceManager.GetString("NotifyCopyToSubject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Notify copy to: {0}, {1}.
        /// </summary>
        public static string NotifyCopyToText {
            get {
                return ResourceManager.GetString("NotifyCopyToText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Notify responsible subject: {0}.
        /// </summary>
        public static string NotifyResponsibleSubject {
            get {
                return ResourceManager.GetString("NotifyResponsibleSubject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Notify responsible: {0}.
        /// </summary>
        public static string NotifyResponsibleText {
            get {
                return ResourceManager.GetString("NotifyResponsibleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Null value activity.
        /// </summary>
        public static string NullValueActivityText {
            get {
                return ResourceManager.GetString("NullValueActivityText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Null value.
        /// </summary>
        public static string NullValueText {
            get {
                return ResourceManager.GetString("NullValueText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number.
        /// </summary>
        public static string NumberText {
            get {
                return ResourceManager.GetString("NumberText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Numbers.
        /// </summary>
        public static string NumbersText {
            get {
                return ResourceManager.GetString("NumbersText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object apply changes.
        /// </summary>
        public static string ObjectApplyChanges {
            get {
                return ResourceManager.GetString("ObjectApplyChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object cancel changes.
        /// </summary>
        public static string ObjectCancelChanges {
            get {
                return ResourceManager.GetString("ObjectCancelChanges", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object: {0}.
        /// </summary>
        public static string ObjectCaption {
            get {
                return ResourceManager.GetString("ObjectCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object change instances access.
        /// </summary>
        public static string ObjectChangeInstancesAccess {
            get {
                return ResourceManager.GetString("ObjectChangeInstancesAccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object change master server.
        /// </summary>
        public static string ObjectChangeMasterServer {
            get {
                return ResourceManager.GetString("ObjectChangeMasterServer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object change order index.
        /// </summary>
        public static string ObjectChangeOrderIndex {
            get {
                return ResourceManager.GetString("ObjectChangeOrderIndex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object change signature.
        /// </summary>
        public static string ObjectChangeSignature {
            get {
                return ResourceManager.GetString("ObjectChangeSignature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object change stage.
        /// </summary>
        public static string ObjectChangeStage {
            get {
                return ResourceManager.GetString("ObjectChangeStage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object check in event name.
        /// </summary>
        public static string ObjectCheckInEventName {
            get {
                return ResourceManager.GetString("ObjectCheckInEventName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object check out for edit.
        /// </summary>
        public static string ObjectCheckOutForEdit {
            get {
                return ResourceManager.GetString("ObjectCheckOutForEdit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object create hierarchy link.
        /// </summary>
        public static string ObjectCreateHierarchyLink {
            get {
                return ResourceManager.GetString("ObjectCreateHierarchyLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object create link.
        /// </summary>
        public static string ObjectCreateLink {
            get {
                return ResourceManager.GetString("ObjectCreateLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object creating event name: {0}.
        /// </summary>
        public static string ObjectCreatingEventName {
            get {
                return ResourceManager.GetString("ObjectCreatingEventName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object creation date time.
        /// </summary>
        public static string ObjectCreationDateTime {
            get {
                return ResourceManager.GetString("ObjectCreationDateTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object delete hierarchy link.
        /// </summary>
        public static string ObjectDeleteHierarchyLink {
            get {
                return ResourceManager.GetString("ObjectDeleteHierarchyLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object delete link.
        /// </summary>
        public static string ObjectDeleteLink {
            get {
                return ResourceManager.GetString("ObjectDeleteLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object deleting event name: {0}.
        /// </summary>
        public static string ObjectDeletingEventName {
            get {
                return ResourceManager.GetString("ObjectDeletingEventName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object deleting from recycle bin event name.
        /// </summary>
        public static string ObjectDeletingFromRecycleBinEventName {
            get {
                return ResourceManager.GetString("ObjectDeletingFromRecycleBinEventName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object end edit properties.
        /// </summary>
        public static string ObjectEndEditProperties {
            get {
                return ResourceManager.GetString("ObjectEndEditProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object event source.
        /// </summary>
        public static string ObjectEventSourceText {
            get {
                return ResourceManager.GetString("ObjectEventSourceText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object guid.
        /// </summary>
        public static string ObjectGuid {
            get {
                return ResourceManager.GetString("ObjectGuid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object id parameter.
        /// </summary>
        public static string ObjectIdParameter {
            get {
                return ResourceManager.GetString("ObjectIdParameter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object instance.
        /// </summary>
        public static string ObjectInstanceText {
            get {
                return ResourceManager.GetString("ObjectInstanceText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object lists.
        /// </summary>
        public static string ObjectListsText {
            get {
                return ResourceManager.GetString("ObjectListsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object locked.
        /// </summary>
        public static string ObjectLocked {
            get {
                return ResourceManager.GetString("ObjectLocked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object name.
        /// </summary>
        public static string ObjectName {
            get {
                return ResourceManager.GetString("ObjectName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object not found: {0}, {1}.
        /// </summary>
        public static string ObjectNotFound {
            get {
                return ResourceManager.GetString("ObjectNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object number: {0}.
        /// </summary>
        public static string ObjectNumber {
            get {
                return ResourceManager.GetString("ObjectNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object order number.
        /// </summary>
        public static string ObjectOrderNumber {
            get {
                return ResourceManager.GetString("ObjectOrderNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object parameter changed event name.
        /// </summary>
        public static string ObjectParameterChangedEventName {
            get {
                return ResourceManager.GetString("ObjectParameterChangedEventName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object relations menu.
        /// </summary>
        public static string ObjectRelationsMenuCaption {
            get {
                return ResourceManager.GetString("ObjectRelationsMenuCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object save link.
        /// </summary>
        public static string ObjectSaveLink {
            get {
                return ResourceManager.GetString("ObjectSaveLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object saving event name.
        /// </summary>
        public static string ObjectSavingEventName {
            get {
                return ResourceManager.GetString("ObjectSavingEventName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object stage.
        /// </summary>
        public static string ObjectStage {
            get {
                return ResourceManager.GetString("ObjectStage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object stages.
        /// </summary>
        public static string ObjectStages {
            get {
                return ResourceManager.GetString("ObjectStages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object start edit properties.
        /// </summary>
        public static string ObjectStartEditProperties {
            get {
                return ResourceManager.GetString("ObjectStartEditProperties", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object type.
        /// </summary>
        public static string ObjectType {
            get {
                return ResourceManager.GetString("ObjectType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object version.
        /// </summary>
        public static string ObjectVersion {
            get {
                return ResourceManager.GetString("ObjectVersion", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Object version delete.
        /// </summary>
        public static string ObjectVersionDelete {
            get {
                return ResourceManager.GetString("ObjectVersionDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objects list.
        /// </summary>
        public static string ObjectsList {
            get {
                return ResourceManager.GetString("ObjectsList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objects list name of object: {0}, {1}.
        /// </summary>
        public static string ObjectsListNameOfObject {
            get {
                return ResourceManager.GetString("ObjectsListNameOfObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objects moving.
        /// </summary>
        public static string ObjectsMoving {
            get {
                return ResourceManager.GetString("ObjectsMoving", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objects search.
        /// </summary>
        public static string ObjectsSearchText {
            get {
                return ResourceManager.GetString("ObjectsSearchText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Objects.
        /// </summary>
        public static string ObjectsText {
            get {
                return ResourceManager.GetString("ObjectsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Obsolete nomenclature object.
        /// </summary>
        public static string ObsoleteNomenclatureObject {
            get {
                return ResourceManager.GetString("ObsoleteNomenclatureObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Office app name.
        /// </summary>
        public static string OfficeAppName {
            get {
                return ResourceManager.GetString("OfficeAppName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Office set.
        /// </summary>
        public static string OfficeSet {
            get {
                return ResourceManager.GetString("OfficeSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to On behalf of parameter comment.
        /// </summary>
        public static string OnBehalfOfParameterComment {
            get {
                return ResourceManager.GetString("OnBehalfOfParameterComment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to On behalf of parameter name.
        /// </summary>
        public static string OnBehalfOfParameterName {
            get {
                return ResourceManager.GetString("OnBehalfOfParameterName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to On behalf.
        /// </summary>
        public static string OnBehalfText {
            get {
                return ResourceManager.GetString("OnBehalfText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to One to many link type.
        /// </summary>
        public static string OneToManyLinkType {
            get {
                return ResourceManager.GetString("OneToManyLinkType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to One to one link type.
        /// </summary>
        public static string OneToOneLinkType {
            get {
                return ResourceManager.GetString("OneToOneLinkType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Only children objects.
        /// </summary>
        public static string OnlyChildrenObjects {
            get {
                return ResourceManager.GetString("OnlyChildrenObjects", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reminders.
        /// </summary>
        public static string Reminders {
            get {
                return ResourceManager.GetString("Reminders", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove from collection.
        /// </summary>
        public static string RemoveFromCollectionText {
            get {
                return ResourceManager.GetString("RemoveFromCollectionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove from product structure.
        /// </summary>
        public static string RemoveFromProductStructure {
            get {
                return ResourceManager.GetString("RemoveFromProductStructure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Remove linked object.
        /// </summary>
        public static string RemoveLinkedObjectText {
            get {
                return ResourceManager.GetString("RemoveLinkedObjectText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replace action to string: {0}, {1}, {2}.
        /// </summary>
        public static string ReplaceActionToStringText {
            get {
                return ResourceManager.GetString("ReplaceActionToStringText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replace file action check in.
        /// </summary>
        public static string ReplaceFileActionCheckInText {
            get {
                return ResourceManager.GetString("ReplaceFileActionCheckInText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replace file action: {0}, {1}.
        /// </summary>
        public static string ReplaceFileActionText {
            get {
                return ResourceManager.GetString("ReplaceFileActionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replace import mode.
        /// </summary>
        public static string ReplaceImportMode {
            get {
                return ResourceManager.GetString("ReplaceImportMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Replacement.
        /// </summary>
        public static string ReplacementText {
            get {
                return ResourceManager.GetString("ReplacementText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Reports license.
        /// </summary>
        public static string ReportsLicense {
            get {
                return ResourceManager.GetString("ReportsLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Requirements management license.
        /// </summary>
        public static string RequirementsManagementLicense {
            get {
                return ResourceManager.GetString("RequirementsManagementLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Requirements management set license.
        /// </summary>
        public static string RequirementsManagementSetLicense {
            get {
                return ResourceManager.GetString("RequirementsManagementSetLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restoration.
        /// </summary>
        public static string RestorationText {
            get {
                return ResourceManager.GetString("RestorationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restore object event name.
        /// </summary>
        public static string RestoreObjectEventName {
            get {
                return ResourceManager.GetString("RestoreObjectEventName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Restoring object event name.
        /// </summary>
        public static string RestoringObjectEventName {
            get {
                return ResourceManager.GetString("RestoringObjectEventName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Result.
        /// </summary>
        public static string ResultText {
            get {
                return ResourceManager.GetString("ResultText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Revision naming rule.
        /// </summary>
        public static string RevisionNamingRuleText {
            get {
                return ResourceManager.GetString("RevisionNamingRuleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Revision.
        /// </summary>
        public static string RevisionText {
            get {
                return ResourceManager.GetString("RevisionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Revisions container.
        /// </summary>
        public static string RevisionsContainerText {
            get {
                return ResourceManager.GetString("RevisionsContainerText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Revisions.
        /// </summary>
        public static string RevisionsText {
            get {
                return ResourceManager.GetString("RevisionsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Risks management license.
        /// </summary>
        public static string RisksManagementLicense {
            get {
                return ResourceManager.GetString("RisksManagementLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Root object.
        /// </summary>
        public static string RootObject {
            get {
                return ResourceManager.GetString("RootObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Rtf preview module.
        /// </summary>
        public static string RtfPreviewModuleText {
            get {
                return ResourceManager.GetString("RtfPreviewModuleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Run data exchange.
        /// </summary>
        public static string RunDataExchange {
            get {
                return ResourceManager.GetString("RunDataExchange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save all.
        /// </summary>
        public static string SaveAllText {
            get {
                return ResourceManager.GetString("SaveAllText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Save signature access.
        /// </summary>
        public static string SaveSignatureAccess {
            get {
                return ResourceManager.GetString("SaveSignatureAccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scheduling app name.
        /// </summary>
        public static string SchedulingAppName {
            get {
                return ResourceManager.GetString("SchedulingAppName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Scheme stage.
        /// </summary>
        public static string SchemeStage {
            get {
                return ResourceManager.GetString("SchemeStage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Schemes app name.
        /// </summary>
        public static string SchemesAppName {
            get {
                return ResourceManager.GetString("SchemesAppName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Search mode.
        /// </summary>
        public static string SearchModeText {
            get {
                return ResourceManager.GetString("SearchModeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Search query link type.
        /// </summary>
        public static string SearchQueryLinkType {
            get {
                return ResourceManager.GetString("SearchQueryLinkType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Search query.
        /// </summary>
        public static string SearchQueryText {
            get {
                return ResourceManager.GetString("SearchQueryText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Search.
        /// </summary>
        public static string SearchText {
            get {
                return ResourceManager.GetString("SearchText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Seconds short: {0}.
        /// </summary>
        public static string SecondsShort {
            get {
                return ResourceManager.GetString("SecondsShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Section.
        /// </summary>
        public static string Section {
            get {
                return ResourceManager.GetString("Section", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select child from object: {0}.
        /// </summary>
        public static string SelectChildFromObjectText {
            get {
                return ResourceManager.GetString("SelectChildFromObjectText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select from list.
        /// </summary>
        public static string SelectFromListText {
            get {
                return ResourceManager.GetString("SelectFromListText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Select object from reference.
        /// </summary>
        public static string SelectObjectFromReferenceText {
            get {
                return ResourceManager.GetString("SelectObjectFromReferenceText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send message task action name.
        /// </summary>
        public static string SendMessageTaskActionName {
            get {
                return ResourceManager.GetString("SendMessageTaskActionName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send message.
        /// </summary>
        public static string SendMessageText {
            get {
                return ResourceManager.GetString("SendMessageText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Send task.
        /// </summary>
        public static string SendTaskText {
            get {
                return ResourceManager.GetString("SendTaskText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sended.
        /// </summary>
        public static string Sended {
            get {
                return ResourceManager.GetString("Sended", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sender.
        /// </summary>
        public static string SenderText {
            get {
                return ResourceManager.GetString("SenderText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sent: {0}.
        /// </summary>
        public static string SentText {
            get {
                return ResourceManager.GetString("SentText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sequence.
        /// </summary>
        public static string SequenceText {
            get {
                return ResourceManager.GetString("SequenceText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server event subscriptions.
        /// </summary>
        public static string ServerEventSubscriptions {
            get {
                return ResourceManager.GetString("ServerEventSubscriptions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Server tasks main menu.
        /// </summary>
        public static string ServerTasksMainMenuCaption {
            get {
                return ResourceManager.GetString("ServerTasksMainMenuCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set result.
        /// </summary>
        public static string SetResultText {
            get {
                return ResourceManager.GetString("SetResultText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set signature.
        /// </summary>
        public static string SetSignatureDescriptionText {
            get {
                return ResourceManager.GetString("SetSignatureDescriptionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Set signature menu.
        /// </summary>
        public static string SetSignatureMenuCaption {
            get {
                return ResourceManager.GetString("SetSignatureMenuCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Settings view type default.
        /// </summary>
        public static string SettingsViewTypeDefault {
            get {
                return ResourceManager.GetString("SettingsViewTypeDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Settings view type private.
        /// </summary>
        public static string SettingsViewTypePrivate {
            get {
                return ResourceManager.GetString("SettingsViewTypePrivate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Settings view type shared.
        /// </summary>
        public static string SettingsViewTypeShared {
            get {
                return ResourceManager.GetString("SettingsViewTypeShared", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Seven days after operation.
        /// </summary>
        public static string SevenDaysAfterOperationText {
            get {
                return ResourceManager.GetString("SevenDaysAfterOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Seven days before operation.
        /// </summary>
        public static string SevenDaysBeforeOperationText {
            get {
                return ResourceManager.GetString("SevenDaysBeforeOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Shared.
        /// </summary>
        public static string SharedText {
            get {
                return ResourceManager.GetString("SharedText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show error message.
        /// </summary>
        public static string ShowErrorMessageText {
            get {
                return ResourceManager.GetString("ShowErrorMessageText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show input dialog.
        /// </summary>
        public static string ShowInputDialogText {
            get {
                return ResourceManager.GetString("ShowInputDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show message.
        /// </summary>
        public static string ShowMessageText {
            get {
                return ResourceManager.GetString("ShowMessageText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show property dialog.
        /// </summary>
        public static string ShowPropertyDialogDescriptionText {
            get {
                return ResourceManager.GetString("ShowPropertyDialogDescriptionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show property dialog.
        /// </summary>
        public static string ShowPropertyDialogText {
            get {
                return ResourceManager.GetString("ShowPropertyDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Show question.
        /// </summary>
        public static string ShowQuestionText {
            get {
                return ResourceManager.GetString("ShowQuestionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signature date column.
        /// </summary>
        public static string SignatureDateColumnText {
            get {
                return ResourceManager.GetString("SignatureDateColumnText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signature image column.
        /// </summary>
        public static string SignatureImageColumnText {
            get {
                return ResourceManager.GetString("SignatureImageColumnText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signature is actual.
        /// </summary>
        public static string SignatureIsActualText {
            get {
                return ResourceManager.GetString("SignatureIsActualText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signature is set.
        /// </summary>
        public static string SignatureIsSetText {
            get {
                return ResourceManager.GetString("SignatureIsSetText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signature last name column.
        /// </summary>
        public static string SignatureLastNameColumnText {
            get {
                return ResourceManager.GetString("SignatureLastNameColumnText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signature resolution column.
        /// </summary>
        public static string SignatureResolutionColumnText {
            get {
                return ResourceManager.GetString("SignatureResolutionColumnText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signature short name column.
        /// </summary>
        public static string SignatureShortNameColumnText {
            get {
                return ResourceManager.GetString("SignatureShortNameColumnText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signature.
        /// </summary>
        public static string SignatureText {
            get {
                return ResourceManager.GetString("SignatureText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signature type column.
        /// </summary>
        public static string SignatureTypeColumnText {
            get {
                return ResourceManager.GetString("SignatureTypeColumnText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signature type.
        /// </summary>
        public static string SignatureTypeText {
            get {
                return ResourceManager.GetString("SignatureTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signature types.
        /// </summary>
        public static string SignatureTypesText {
            get {
                return ResourceManager.GetString("SignatureTypesText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signatures.
        /// </summary>
        public static string SignaturesText {
            get {
                return ResourceManager.GetString("SignaturesText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Signing parameters.
        /// </summary>
        public static string SigningParameters {
            get {
                return ResourceManager.GetString("SigningParameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Size column.
        /// </summary>
        public static string SizeColumnCaption {
            get {
                return ResourceManager.GetString("SizeColumnCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Skip description.
        /// </summary>
        public static string SkipDescription {
            get {
                return ResourceManager.GetString("SkipDescription", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Small int parameter type.
        /// </summary>
        public static string SmallIntParameterTypeText {
            get {
                return ResourceManager.GetString("SmallIntParameterTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Small money parameter type.
        /// </summary>
        public static string SmallMoneyParameterTypeText {
            get {
                return ResourceManager.GetString("SmallMoneyParameterTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Sort field.
        /// </summary>
        public static string SortField {
            get {
                return ResourceManager.GetString("SortField", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source instance deleted.
        /// </summary>
        public static string SourceInstanceDeletedText {
            get {
                return ResourceManager.GetString("SourceInstanceDeletedText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source revision column name.
        /// </summary>
        public static string SourceRevisionColumnName {
            get {
                return ResourceManager.GetString("SourceRevisionColumnName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stage.
        /// </summary>
        public static string Stage {
            get {
                return ResourceManager.GetString("Stage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stage edit date.
        /// </summary>
        public static string StageEditDate {
            get {
                return ResourceManager.GetString("StageEditDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stage edit date comment.
        /// </summary>
        public static string StageEditDateComment {
            get {
                return ResourceManager.GetString("StageEditDateComment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stages.
        /// </summary>
        public static string Stages {
            get {
                return ResourceManager.GetString("Stages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Standard set.
        /// </summary>
        public static string StandardSet {
            get {
                return ResourceManager.GetString("StandardSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Standart lic.
        /// </summary>
        public static string StandartLic {
            get {
                return ResourceManager.GetString("StandartLic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start date parameter.
        /// </summary>
        public static string StartDateParameterText {
            get {
                return ResourceManager.GetString("StartDateParameterText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start date time: {0}.
        /// </summary>
        public static string StartDateTimeText {
            get {
                return ResourceManager.GetString("StartDateTimeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start product path.
        /// </summary>
        public static string StartProductPath {
            get {
                return ResourceManager.GetString("StartProductPath", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Starts with operation.
        /// </summary>
        public static string StartsWithOperationText {
            get {
                return ResourceManager.GetString("StartsWithOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to State.
        /// </summary>
        public static string State {
            get {
                return ResourceManager.GetString("State", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to State checked out for add.
        /// </summary>
        public static string StateCheckedOutForAdd {
            get {
                return ResourceManager.GetString("StateCheckedOutForAdd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to State checked out for delete.
        /// </summary>
        public static string StateCheckedOutForDelete {
            get {
                return ResourceManager.GetString("StateCheckedOutForDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to State checked out for edit.
        /// </summary>
        public static string StateCheckedOutForEdit {
            get {
                return ResourceManager.GetString("StateCheckedOutForEdit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to State in storage.
        /// </summary>
        public static string StateInStorage {
            get {
                return ResourceManager.GetString("StateInStorage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to State locked by current user.
        /// </summary>
        public static string StateLockedByCurrentUser {
            get {
                return ResourceManager.GetString("StateLockedByCurrentUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to State locked by other user.
        /// </summary>
        public static string StateLockedByOtherUser {
            get {
                return ResourceManager.GetString("StateLockedByOtherUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Status.
        /// </summary>
        public static string StatusText {
            get {
                return ResourceManager.GetString("StatusText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Step.
        /// </summary>
        public static string StepText {
            get {
                return ResourceManager.GetString("StepText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Stop select.
        /// </summary>
        public static string StopSelectText {
            get {
                return ResourceManager.GetString("StopSelectText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to String concat.
        /// </summary>
        public static string StringConcatText {
            get {
                return ResourceManager.GetString("StringConcatText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to String join.
        /// </summary>
        public static string StringJoinText {
            get {
                return ResourceManager.GetString("StringJoinText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to String.
        /// </summary>
        public static string StringText {
            get {
                return ResourceManager.GetString("StringText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to String type format formated: {0}.
        /// </summary>
        public static string StringTypeFormatFormatedText {
            get {
                return ResourceManager.GetString("StringTypeFormatFormatedText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to String type format html: {0}.
        /// </summary>
        public static string StringTypeFormatHTML {
            get {
                return ResourceManager.GetString("StringTypeFormatHTML", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to String value.
        /// </summary>
        public static string StringValueText {
            get {
                return ResourceManager.GetString("StringValueText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to String xml parameter type.
        /// </summary>
        public static string StringXmlParameterTypeText {
            get {
                return ResourceManager.GetString("StringXmlParameterTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Structure.
        /// </summary>
        public static string Structure {
            get {
                return ResourceManager.GetString("Structure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Structure type id parameter.
        /// </summary>
        public static string StructureTypeIdParameterCaption {
            get {
                return ResourceManager.GetString("StructureTypeIdParameterCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Structure types.
        /// </summary>
        public static string StructureTypesText {
            get {
                return ResourceManager.GetString("StructureTypesText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Structured documents app name.
        /// </summary>
        public static string StructuredDocumentsAppName {
            get {
                return ResourceManager.GetString("StructuredDocumentsAppName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Structured documents license.
        /// </summary>
        public static string StructuredDocumentsLicense {
            get {
                return ResourceManager.GetString("StructuredDocumentsLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Subject: {0}.
        /// </summary>
        public static string SubjectText {
            get {
                return ResourceManager.GetString("SubjectText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Substituted link id.
        /// </summary>
        public static string SubstitutedLinkIdText {
            get {
                return ResourceManager.GetString("SubstitutedLinkIdText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Suspend task notification subject: {0}.
        /// </summary>
        public static string SuspendTaskNotificationSubject {
            get {
                return ResourceManager.GetString("SuspendTaskNotificationSubject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Suspend task notification.
        /// </summary>
        public static string SuspendTaskNotificationText {
            get {
                return ResourceManager.GetString("SuspendTaskNotificationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Suspended task status.
        /// </summary>
        public static string SuspendedTaskStatusText {
            get {
                return ResourceManager.GetString("SuspendedTaskStatusText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to System columns group.
        /// </summary>
        public static string SystemColumnsGroup {
            get {
                return ResourceManager.GetString("SystemColumnsGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to System configurations.
        /// </summary>
        public static string SystemConfigurationsText {
            get {
                return ResourceManager.GetString("SystemConfigurationsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to System group name.
        /// </summary>
        public static string SystemGroupName {
            get {
                return ResourceManager.GetString("SystemGroupName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to System log.
        /// </summary>
        public static string SystemLog {
            get {
                return ResourceManager.GetString("SystemLog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to System security administrator.
        /// </summary>
        public static string SystemSecurityAdministrator {
            get {
                return ResourceManager.GetString("SystemSecurityAdministrator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to System task action type.
        /// </summary>
        public static string SystemTaskActionTypeText {
            get {
                return ResourceManager.GetString("SystemTaskActionTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to System window.
        /// </summary>
        public static string SystemWindowText {
            get {
                return ResourceManager.GetString("SystemWindowText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Task body.
        /// </summary>
        public static string TaskBodyText {
            get {
                return ResourceManager.GetString("TaskBodyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Task control end.
        /// </summary>
        public static string TaskControlEndText {
            get {
                return ResourceManager.GetString("TaskControlEndText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Task end.
        /// </summary>
        public static string TaskEndText {
            get {
                return ResourceManager.GetString("TaskEndText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Task start.
        /// </summary>
        public static string TaskStartText {
            get {
                return ResourceManager.GetString("TaskStartText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Task.
        /// </summary>
        public static string TaskText {
            get {
                return ResourceManager.GetString("TaskText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Task tree.
        /// </summary>
        public static string TaskTreeText {
            get {
                return ResourceManager.GetString("TaskTreeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tasks.
        /// </summary>
        public static string Tasks {
            get {
                return ResourceManager.GetString("Tasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tasks and mail.
        /// </summary>
        public static string TasksAndMailText {
            get {
                return ResourceManager.GetString("TasksAndMailText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tasks.
        /// </summary>
        public static string TasksText {
            get {
                return ResourceManager.GetString("TasksText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Technology app name.
        /// </summary>
        public static string TechnologyAppName {
            get {
                return ResourceManager.GetString("TechnologyAppName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Technology generate parameter value event name.
        /// </summary>
        public static string TechnologyGenerateParameterValueEventName {
            get {
                return ResourceManager.GetString("TechnologyGenerateParameterValueEventName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Technology license.
        /// </summary>
        public static string TechnologyLicense {
            get {
                return ResourceManager.GetString("TechnologyLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Technology model app name.
        /// </summary>
        public static string TechnologyModelAppName {
            get {
                return ResourceManager.GetString("TechnologyModelAppName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Technology set.
        /// </summary>
        public static string TechnologySet {
            get {
                return ResourceManager.GetString("TechnologySet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Templates tools.
        /// </summary>
        public static string TemplatesToolsText {
            get {
                return ResourceManager.GetString("TemplatesToolsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Temporary access group name.
        /// </summary>
        public static string TemporaryAccessGroupName {
            get {
                return ResourceManager.GetString("TemporaryAccessGroupName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Terms.
        /// </summary>
        public static string TermsText {
            get {
                return ResourceManager.GetString("TermsText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Test mail message: {0}.
        /// </summary>
        public static string TestMailMessageText {
            get {
                return ResourceManager.GetString("TestMailMessageText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Text.
        /// </summary>
        public static string Text {
            get {
                return ResourceManager.GetString("Text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Text message.
        /// </summary>
        public static string TextMessageText {
            get {
                return ResourceManager.GetString("TextMessageText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Text parameter type.
        /// </summary>
        public static string TextParameterTypeText {
            get {
                return ResourceManager.GetString("TextParameterTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Text preview module.
        /// </summary>
        public static string TextPreviewModuleText {
            get {
                return ResourceManager.GetString("TextPreviewModuleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Throw.
        /// </summary>
        public static string ThrowText {
            get {
                return ResourceManager.GetString("ThrowText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time parameter type.
        /// </summary>
        public static string TimeParameterTypeText {
            get {
                return ResourceManager.GetString("TimeParameterTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Time trigger name: {0}.
        /// </summary>
        public static string TimeTriggerName {
            get {
                return ResourceManager.GetString("TimeTriggerName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tiny int parameter type.
        /// </summary>
        public static string TinyIntParameterTypeText {
            get {
                return ResourceManager.GetString("TinyIntParameterTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To.
        /// </summary>
        public static string To {
            get {
                return ResourceManager.GetString("To", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To date string.
        /// </summary>
        public static string ToDateString {
            get {
                return ResourceManager.GetString("ToDateString", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To mail field: {0}.
        /// </summary>
        public static string ToMailFieldText {
            get {
                return ResourceManager.GetString("ToMailFieldText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to To.
        /// </summary>
        public static string ToText {
            get {
                return ResourceManager.GetString("ToText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Today operation.
        /// </summary>
        public static string TodayOperationText {
            get {
                return ResourceManager.GetString("TodayOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Today.
        /// </summary>
        public static string TodayText {
            get {
                return ResourceManager.GetString("TodayText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tommorow operation.
        /// </summary>
        public static string TommorowOperationText {
            get {
                return ResourceManager.GetString("TommorowOperationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Tools.
        /// </summary>
        public static string Tools {
            get {
                return ResourceManager.GetString("Tools", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Type rule element only one: {0}, {1}.
        /// </summary>
        public static string TypeRuleElementOnlyOne {
            get {
                return ResourceManager.GetString("TypeRuleElementOnlyOne", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Undefined event source.
        /// </summary>
        public static string UndefinedEventSourceText {
            get {
                return ResourceManager.GetString("UndefinedEventSourceText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Undefined event type.
        /// </summary>
        public static string UndefinedEventTypeText {
            get {
                return ResourceManager.GetString("UndefinedEventTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Undefined link type.
        /// </summary>
        public static string UndefinedLinkType {
            get {
                return ResourceManager.GetString("UndefinedLinkType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Undefined task action type.
        /// </summary>
        public static string UndefinedTaskActionTypeText {
            get {
                return ResourceManager.GetString("UndefinedTaskActionTypeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Undeletable.
        /// </summary>
        public static string Undeletable {
            get {
                return ResourceManager.GetString("Undeletable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Under control.
        /// </summary>
        public static string UnderControl {
            get {
                return ResourceManager.GetString("UnderControl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Variant.
        /// </summary>
        public static string Variant {
            get {
                return ResourceManager.GetString("Variant", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Variant replace action: {0}, {1}.
        /// </summary>
        public static string VariantReplaceActionText {
            get {
                return ResourceManager.GetString("VariantReplaceActionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Variant replace action to string: {0}, {1}.
        /// </summary>
        public static string VariantReplaceActionToStringText {
            get {
                return ResourceManager.GetString("VariantReplaceActionToStringText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Version creation.
        /// </summary>
        public static string VersionCreationText {
            get {
                return ResourceManager.GetString("VersionCreationText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Version deleted.
        /// </summary>
        public static string VersionDeleted {
            get {
                return ResourceManager.GetString("VersionDeleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Version.
        /// </summary>
        public static string VersionText {
            get {
                return ResourceManager.GetString("VersionText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Warning.
        /// </summary>
        public static string WarningText {
            get {
                return ResourceManager.GetString("WarningText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Week trigger name: {0}, {1}.
        /// </summary>
        public static string WeekTriggerName {
            get {
                return ResourceManager.GetString("WeekTriggerName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to While cycle.
        /// </summary>
        public static string WhileCycleText {
            get {
                return ResourceManager.GetString("WhileCycleText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Width.
        /// </summary>
        public static string WidthText {
            get {
                return ResourceManager.GetString("WidthText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Window object property prototype mode.
        /// </summary>
        public static string WindowObjectPropertyPrototypeModeText {
            get {
                return ResourceManager.GetString("WindowObjectPropertyPrototypeModeText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Window object property.
        /// </summary>
        public static string WindowObjectPropertyText {
            get {
                return ResourceManager.GetString("WindowObjectPropertyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Without control.
        /// </summary>
        public static string WithoutControl {
            get {
                return ResourceManager.GetString("WithoutControl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Work page.
        /// </summary>
        public static string WorkPageText {
            get {
                return ResourceManager.GetString("WorkPageText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Workflow license.
        /// </summary>
        public static string WorkflowLicense {
            get {
                return ResourceManager.GetString("WorkflowLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Workflow progress page control.
        /// </summary>
        public static string WorkflowProgressPageControlText {
            get {
                return ResourceManager.GetString("WorkflowProgressPageControlText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Years genitive.
        /// </summary>
        public static string YearsGenitive {
            get {
                return ResourceManager.GetString("YearsGenitive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Years plural.
        /// </summary>
        public static string YearsPlural {
            get {
                return ResourceManager.GetString("YearsPlural", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Years singular.
        /// </summary>
        public static string YearsSingular {
            get {
                return ResourceManager.GetString("YearsSingular", resourceCulture);
            }
        }
        
        
        /// <summary>
        ///   Looks up a localized string similar to Yesterday operation.
        /// </summary>
        public static string YesterdayOperationText {
            get {
                return ResourceManager.GetString("YesterdayOperationText", resourceCulture);
            }
        }
            
        /// <summary>
        ///   Looks up a localized string similar to Auto duplicate.
        /// </summary>
        public static string AutoDuplicate {
            get {
                return ResourceManager.GetString("AutoDuplicate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Renumbering.
        /// </summary>
        public static string RenumberingCaption {
            get {
                return ResourceManager.GetString("RenumberingCaption", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Saving.
        /// </summary>
        public static string Saving {
            get {
                return ResourceManager.GetString("Saving", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Types catalog.
        /// </summary>
        public static string TypesCatalog {
            get {
                return ResourceManager.GetString("TypesCatalog", resourceCulture);
            }
        }
    }
}

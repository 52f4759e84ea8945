namespace SelroLia.DOCs.Resources.Strings {
    public partial class Texts {
        
        public static string RationingCoatingLicense {
            get {
                return ResourceManager.GetString("RationingCoatingLicense", resourceCulture);
            }
        }
        
        public static string RationingLicense {
            get {
                return ResourceManager.GetString("RationingLicense", resourceCulture);
            }
        }
        
        public static string RationingSet {
            get {
                return ResourceManager.GetString("RationingSet", resourceCulture);
            }
        }
        
        public static string RationingWeldingLicense {
            get {
                return ResourceManager.GetString("RationingWeldingLicense", resourceCulture);
            }
        }
        
        public static string ReadDateText {
            get {
                return ResourceManager.GetString("ReadDateText", resourceCulture);
            }
        }
        
        public static string ReadExternalDataStructure {
            get {
                return ResourceManager.GetString("ReadExternalDataStructure", resourceCulture);
            }
        }
        
        public static string ReadOnlyObjectsList {
            get {
                return ResourceManager.GetString("ReadOnlyObjectsList", resourceCulture);
            }
        }
        
        public static string ReadOnlyStatusCaption {
            get {
                return ResourceManager.GetString("ReadOnlyStatusCaption", resourceCulture);
            }
        }
        
        public static string ReadPacketSize {
            get {
                return ResourceManager.GetString("ReadPacketSize", resourceCulture);
            }
        }
        
        public static string ReadReferenceObjectDenied {
            get {
                return ResourceManager.GetString("ReadReferenceObjectDenied", resourceCulture);
            }
        }
        
        public static string ReadText {
            get {
                return ResourceManager.GetString("ReadText", resourceCulture);
            }
        }
        
        public static string ReadyWorkflowStatusText {
            get {
                return ResourceManager.GetString("ReadyWorkflowStatusText", resourceCulture);
            }
        }
        
        public static string RealParameterTypeText {
            get {
                return ResourceManager.GetString("RealParameterTypeText", resourceCulture);
            }
        }
        
        public static string RealSenderText {
            get {
                return ResourceManager.GetString("RealSenderText", resourceCulture);
            }
        }
        
        public static string RealSizeText {
            get {
                return ResourceManager.GetString("RealSizeText", resourceCulture);
            }
        }
        
        public static string RealTypeLong {
            get {
                return ResourceManager.GetString("RealTypeLong", resourceCulture);
            }
        }
        
        public static string RealTypeShort {
            get {
                return ResourceManager.GetString("RealTypeShort", resourceCulture);
            }
        }
        
        public static string RealTypeUnitClassEmpty {
            get {
                return ResourceManager.GetString("RealTypeUnitClassEmpty", resourceCulture);
            }
        }
        
        public static string RealTypeUnitClassPercent {
            get {
                return ResourceManager.GetString("RealTypeUnitClassPercent", resourceCulture);
            }
        }
        
        public static string ReasonRemoveFromControl {
            get {
                return ResourceManager.GetString("ReasonRemoveFromControl", resourceCulture);
            }
        }
        
        public static string RecalcParameters {
            get {
                return ResourceManager.GetString("RecalcParameters", resourceCulture);
            }
        }
        
        public static string ReceiveDateText {
            get {
                return ResourceManager.GetString("ReceiveDateText", resourceCulture);
            }
        }
        
        public static string ReceivedBytesDescription {
            get {
                return ResourceManager.GetString("ReceivedBytesDescription", resourceCulture);
            }
        }
        
        public static string ReceivedBytesText {
            get {
                return ResourceManager.GetString("ReceivedBytesText", resourceCulture);
            }
        }
        
        public static string ReceivedNObjects {
            get {
                return ResourceManager.GetString("ReceivedNObjects", resourceCulture);
            }
        }
        
        public static string ReceivedServerDataText {
            get {
                return ResourceManager.GetString("ReceivedServerDataText", resourceCulture);
            }
        }
        
        public static string ReceivedText {
            get {
                return ResourceManager.GetString("ReceivedText", resourceCulture);
            }
        }
        
        public static string Receiver {
            get {
                return ResourceManager.GetString("Receiver", resourceCulture);
            }
        }
        
        public static string ReceiverClass {
            get {
                return ResourceManager.GetString("ReceiverClass", resourceCulture);
            }
        }
        
        public static string ReceiverReference {
            get {
                return ResourceManager.GetString("ReceiverReference", resourceCulture);
            }
        }
        
        public static string ReceivingTimeColumnCaption {
            get {
                return ResourceManager.GetString("ReceivingTimeColumnCaption", resourceCulture);
            }
        }
        
        public static string RecentlyUsedText {
            get {
                return ResourceManager.GetString("RecentlyUsedText", resourceCulture);
            }
        }
        
        public static string RecipientsText {
            get {
                return ResourceManager.GetString("RecipientsText", resourceCulture);
            }
        }
        
        public static string RecreateCommandCaption {
            get {
                return ResourceManager.GetString("RecreateCommandCaption", resourceCulture);
            }
        }
        
        public static string RecreateFullTextSearchIndicesMenuCaption {
            get {
                return ResourceManager.GetString("RecreateFullTextSearchIndicesMenuCaption", resourceCulture);
            }
        }
        
        public static string RectangleModelTypeText {
            get {
                return ResourceManager.GetString("RectangleModelTypeText", resourceCulture);
            }
        }
        
        public static string RecursiveParentText {
            get {
                return ResourceManager.GetString("RecursiveParentText", resourceCulture);
            }
        }
        
        public static string RecycleBinClearMenuCaption {
            get {
                return ResourceManager.GetString("RecycleBinClearMenuCaption", resourceCulture);
            }
        }
        
        public static string RecycleBinObjectsCount {
            get {
                return ResourceManager.GetString("RecycleBinObjectsCount", resourceCulture);
            }
        }
        
        public static string RecycleBinRemoveObjectCommandDescriptionText {
            get {
                return ResourceManager.GetString("RecycleBinRemoveObjectCommandDescriptionText", resourceCulture);
            }
        }
        
        public static string RecycleBinRestoreObjectMenuCaption {
            get {
                return ResourceManager.GetString("RecycleBinRestoreObjectMenuCaption", resourceCulture);
            }
        }
        
        public static string RecycleBinText {
            get {
                return ResourceManager.GetString("RecycleBinText", resourceCulture);
            }
        }
        
        public static string RedefineColumnsText {
            get {
                return ResourceManager.GetString("RedefineColumnsText", resourceCulture);
            }
        }
        
        public static string RedirectActionText {
            get {
                return ResourceManager.GetString("RedirectActionText", resourceCulture);
            }
        }
        
        public static string RedirectAsymmetricLinksCommandCaption {
            get {
                return ResourceManager.GetString("RedirectAsymmetricLinksCommandCaption", resourceCulture);
            }
        }
        
        public static string RedirectAsymmetricLinksDialogCaption {
            get {
                return ResourceManager.GetString("RedirectAsymmetricLinksDialogCaption", resourceCulture);
            }
        }
        
        public static string Redo {
            get {
                return ResourceManager.GetString("Redo", resourceCulture);
            }
        }
        
        public static string Reference {
            get {
                return ResourceManager.GetString("Reference", resourceCulture);
            }
        }
        
        public static string ReferenceA {
            get {
                return ResourceManager.GetString("ReferenceA", resourceCulture);
            }
        }
        
        public static string ReferenceAccessType {
            get {
                return ResourceManager.GetString("ReferenceAccessType", resourceCulture);
            }
        }
        
        public static string ReferenceATypesText {
            get {
                return ResourceManager.GetString("ReferenceATypesText", resourceCulture);
            }
        }
        
        public static string ReferenceB {
            get {
                return ResourceManager.GetString("ReferenceB", resourceCulture);
            }
        }
        
        public static string ReferenceBTypesText {
            get {
                return ResourceManager.GetString("ReferenceBTypesText", resourceCulture);
            }
        }
        
        public static string ReferenceBuilderText {
            get {
                return ResourceManager.GetString("ReferenceBuilderText", resourceCulture);
            }
        }
        
        public static string ReferenceCatalogText {
            get {
                return ResourceManager.GetString("ReferenceCatalogText", resourceCulture);
            }
        }
        
        public static string ReferenceCatalogTooltip {
            get {
                return ResourceManager.GetString("ReferenceCatalogTooltip", resourceCulture);
            }
        }
        
        public static string ReferenceChangedInfo {
            get {
                return ResourceManager.GetString("ReferenceChangedInfo", resourceCulture);
            }
        }
        
        public static string ReferenceChangesText {
            get {
                return ResourceManager.GetString("ReferenceChangesText", resourceCulture);
            }
        }
        
        public static string ReferenceChangeWindowSettings {
            get {
                return ResourceManager.GetString("ReferenceChangeWindowSettings", resourceCulture);
            }
        }
        
        public static string ReferenceClassA {
            get {
                return ResourceManager.GetString("ReferenceClassA", resourceCulture);
            }
        }
        
        public static string ReferenceClassB {
            get {
                return ResourceManager.GetString("ReferenceClassB", resourceCulture);
            }
        }
        
        public static string ReferenceClasses {
            get {
                return ResourceManager.GetString("ReferenceClasses", resourceCulture);
            }
        }
        
        public static string ReferenceEntryText {
            get {
                return ResourceManager.GetString("ReferenceEntryText", resourceCulture);
            }
        }
        
        public static string ReferenceEvents {
            get {
                return ResourceManager.GetString("ReferenceEvents", resourceCulture);
            }
        }
        
        public static string ReferenceEventSourceText {
            get {
                return ResourceManager.GetString("ReferenceEventSourceText", resourceCulture);
            }
        }
        
        public static string ReferenceEventTextFormat {
            get {
                return ResourceManager.GetString("ReferenceEventTextFormat", resourceCulture);
            }
        }
        
        public static string ReferenceFilter {
            get {
                return ResourceManager.GetString("ReferenceFilter", resourceCulture);
            }
        }
        
        public static string ReferenceFilterOperatorUniTooltip {
            get {
                return ResourceManager.GetString("ReferenceFilterOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string ReferenceFolderNotFoundText {
            get {
                return ResourceManager.GetString("ReferenceFolderNotFoundText", resourceCulture);
            }
        }
        
        public static string ReferenceGroupIsNotReferenceOrTableOneToMany {
            get {
                return ResourceManager.GetString("ReferenceGroupIsNotReferenceOrTableOneToMany", resourceCulture);
            }
        }
        
        public static string ReferenceGroupMenuCaption {
            get {
                return ResourceManager.GetString("ReferenceGroupMenuCaption", resourceCulture);
            }
        }
        
        public static string ReferenceGuid {
            get {
                return ResourceManager.GetString("ReferenceGuid", resourceCulture);
            }
        }
        
        public static string ReferenceHierarchyTypeComplex {
            get {
                return ResourceManager.GetString("ReferenceHierarchyTypeComplex", resourceCulture);
            }
        }
        
        public static string ReferenceHierarchyTypeNone {
            get {
                return ResourceManager.GetString("ReferenceHierarchyTypeNone", resourceCulture);
            }
        }
        
        public static string ReferenceHierarchyTypeSimple {
            get {
                return ResourceManager.GetString("ReferenceHierarchyTypeSimple", resourceCulture);
            }
        }
        
        public static string ReferenceIdStoredInParameter {
            get {
                return ResourceManager.GetString("ReferenceIdStoredInParameter", resourceCulture);
            }
        }
        
        public static string ReferenceInfoObjectDialogNewTitle {
            get {
                return ResourceManager.GetString("ReferenceInfoObjectDialogNewTitle", resourceCulture);
            }
        }
        
        public static string ReferenceInfoObjectDialogPropertiesTitle {
            get {
                return ResourceManager.GetString("ReferenceInfoObjectDialogPropertiesTitle", resourceCulture);
            }
        }
        
        public static string ReferenceInformationText {
            get {
                return ResourceManager.GetString("ReferenceInformationText", resourceCulture);
            }
        }
        
        public static string ReferenceLinkMenuCaption {
            get {
                return ResourceManager.GetString("ReferenceLinkMenuCaption", resourceCulture);
            }
        }
        
        public static string ReferenceLinkObjectDialogLinkConnectTypeAggregation {
            get {
                return ResourceManager.GetString("ReferenceLinkObjectDialogLinkConnectTypeAggregation", resourceCulture);
            }
        }
        
        public static string ReferenceLinkObjectDialogLinkConnectTypeBiderectional {
            get {
                return ResourceManager.GetString("ReferenceLinkObjectDialogLinkConnectTypeBiderectional", resourceCulture);
            }
        }
        
        public static string ReferenceLinkObjectDialogLinkConnectTypeManyToMany {
            get {
                return ResourceManager.GetString("ReferenceLinkObjectDialogLinkConnectTypeManyToMany", resourceCulture);
            }
        }
        
        public static string ReferenceLinkObjectDialogLinkConnectTypeUnidirectional {
            get {
                return ResourceManager.GetString("ReferenceLinkObjectDialogLinkConnectTypeUnidirectional", resourceCulture);
            }
        }
        
        public static string ReferenceLinkObjectDialogLinkTypeToListOfObjects {
            get {
                return ResourceManager.GetString("ReferenceLinkObjectDialogLinkTypeToListOfObjects", resourceCulture);
            }
        }
        
        public static string ReferenceLinkObjectDialogLinkTypeToOneObject {
            get {
                return ResourceManager.GetString("ReferenceLinkObjectDialogLinkTypeToOneObject", resourceCulture);
            }
        }
        
        public static string ReferenceLinkSettingsDialogNewTitle {
            get {
                return ResourceManager.GetString("ReferenceLinkSettingsDialogNewTitle", resourceCulture);
            }
        }
        
        public static string ReferenceLinkSettingsDialogPropertiesTitle {
            get {
                return ResourceManager.GetString("ReferenceLinkSettingsDialogPropertiesTitle", resourceCulture);
            }
        }
        
        public static string ReferenceNameNotSet {
            get {
                return ResourceManager.GetString("ReferenceNameNotSet", resourceCulture);
            }
        }
        
        public static string ReferenceNameText {
            get {
                return ResourceManager.GetString("ReferenceNameText", resourceCulture);
            }
        }
        
        public static string ReferenceNotActivatedFormat {
            get {
                return ResourceManager.GetString("ReferenceNotActivatedFormat", resourceCulture);
            }
        }
        
        public static string ReferenceNotFoundFormat {
            get {
                return ResourceManager.GetString("ReferenceNotFoundFormat", resourceCulture);
            }
        }
        
        public static string ReferenceNotSelectedText {
            get {
                return ResourceManager.GetString("ReferenceNotSelectedText", resourceCulture);
            }
        }
        
        public static string ReferenceNotSupportsObjectsInstances {
            get {
                return ResourceManager.GetString("ReferenceNotSupportsObjectsInstances", resourceCulture);
            }
        }
        
        public static string ReferenceObject {
            get {
                return ResourceManager.GetString("ReferenceObject", resourceCulture);
            }
        }
        
        public static string ReferenceObjectChangesText {
            get {
                return ResourceManager.GetString("ReferenceObjectChangesText", resourceCulture);
            }
        }
        
        public static string ReferenceObjectClassChangingEventName {
            get {
                return ResourceManager.GetString("ReferenceObjectClassChangingEventName", resourceCulture);
            }
        }
        
        public static string ReferenceObjectIconOperatorUniToolTip {
            get {
                return ResourceManager.GetString("ReferenceObjectIconOperatorUniToolTip", resourceCulture);
            }
        }
        
        public static string ReferenceObjectIconText {
            get {
                return ResourceManager.GetString("ReferenceObjectIconText", resourceCulture);
            }
        }
        
        public static string ReferenceObjectIsNotCheckedOutByCurrentUser {
            get {
                return ResourceManager.GetString("ReferenceObjectIsNotCheckedOutByCurrentUser", resourceCulture);
            }
        }
        
        public static string ReferenceObjectLinkAccessCommandMenuCaption {
            get {
                return ResourceManager.GetString("ReferenceObjectLinkAccessCommandMenuCaption", resourceCulture);
            }
        }
        
        public static string ReferenceObjectLockStateCheckedOutForAdd {
            get {
                return ResourceManager.GetString("ReferenceObjectLockStateCheckedOutForAdd", resourceCulture);
            }
        }
        
        public static string ReferenceObjectLockStateCheckedOutForDelete {
            get {
                return ResourceManager.GetString("ReferenceObjectLockStateCheckedOutForDelete", resourceCulture);
            }
        }
        
        public static string ReferenceObjectLockStateCheckedOutForEdit {
            get {
                return ResourceManager.GetString("ReferenceObjectLockStateCheckedOutForEdit", resourceCulture);
            }
        }
        
        public static string ReferenceObjectLockStateLockedByCurrentUser {
            get {
                return ResourceManager.GetString("ReferenceObjectLockStateLockedByCurrentUser", resourceCulture);
            }
        }
        
        public static string ReferenceObjectLockStateLockedByOtherUser {
            get {
                return ResourceManager.GetString("ReferenceObjectLockStateLockedByOtherUser", resourceCulture);
            }
        }
        
        public static string ReferenceObjectLockStateNone {
            get {
                return ResourceManager.GetString("ReferenceObjectLockStateNone", resourceCulture);
            }
        }
        
        public static string ReferenceObjectLockStateText {
            get {
                return ResourceManager.GetString("ReferenceObjectLockStateText", resourceCulture);
            }
        }
        
        public static string ReferenceObjectOrderChangedEventName {
            get {
                return ResourceManager.GetString("ReferenceObjectOrderChangedEventName", resourceCulture);
            }
        }
        
        public static string ReferenceObjectsAccessesTable {
            get {
                return ResourceManager.GetString("ReferenceObjectsAccessesTable", resourceCulture);
            }
        }
        
        public static string ReferenceObjectsAccessType {
            get {
                return ResourceManager.GetString("ReferenceObjectsAccessType", resourceCulture);
            }
        }
        
        public static string ReferenceObjectSavedEventName {
            get {
                return ResourceManager.GetString("ReferenceObjectSavedEventName", resourceCulture);
            }
        }
        
        public static string ReferenceObjectStageChangedEventName {
            get {
                return ResourceManager.GetString("ReferenceObjectStageChangedEventName", resourceCulture);
            }
        }
        
        public static string ReferenceObjectSubscriptions {
            get {
                return ResourceManager.GetString("ReferenceObjectSubscriptions", resourceCulture);
            }
        }
        
        public static string ReferenceObjectVariable {
            get {
                return ResourceManager.GetString("ReferenceObjectVariable", resourceCulture);
            }
        }
        
        public static string ReferenceObjectVersion {
            get {
                return ResourceManager.GetString("ReferenceObjectVersion", resourceCulture);
            }
        }
        
        public static string ReferencePagesList {
            get {
                return ResourceManager.GetString("ReferencePagesList", resourceCulture);
            }
        }
        
        public static string ReferencePathUniTooltip {
            get {
                return ResourceManager.GetString("ReferencePathUniTooltip", resourceCulture);
            }
        }
        
        public static string ReferencePrototypeModeText {
            get {
                return ResourceManager.GetString("ReferencePrototypeModeText", resourceCulture);
            }
        }
        
        public static string ReferenceRule {
            get {
                return ResourceManager.GetString("ReferenceRule", resourceCulture);
            }
        }
        
        public static string ReferencesList {
            get {
                return ResourceManager.GetString("ReferencesList", resourceCulture);
            }
        }
        
        public static string ReferencesText {
            get {
                return ResourceManager.GetString("ReferencesText", resourceCulture);
            }
        }
        
        public static string ReferencesToExport {
            get {
                return ResourceManager.GetString("ReferencesToExport", resourceCulture);
            }
        }
        
        public static string ReferencesToImport {
            get {
                return ResourceManager.GetString("ReferencesToImport", resourceCulture);
            }
        }
        
        public static string ReferenceStruct {
            get {
                return ResourceManager.GetString("ReferenceStruct", resourceCulture);
            }
        }
        
        public static string ReferenceStructure {
            get {
                return ResourceManager.GetString("ReferenceStructure", resourceCulture);
            }
        }
        
        public static string ReferenceTableSettingsDialogNewOneToManyTitle {
            get {
                return ResourceManager.GetString("ReferenceTableSettingsDialogNewOneToManyTitle", resourceCulture);
            }
        }
        
        public static string ReferenceTableSettingsDialogNewTitle {
            get {
                return ResourceManager.GetString("ReferenceTableSettingsDialogNewTitle", resourceCulture);
            }
        }
        
        public static string ReferenceTableSettingsDialogPropertiesOneToManyTitle {
            get {
                return ResourceManager.GetString("ReferenceTableSettingsDialogPropertiesOneToManyTitle", resourceCulture);
            }
        }
        
        public static string ReferenceTableSettingsDialogPropertiesTitle {
            get {
                return ResourceManager.GetString("ReferenceTableSettingsDialogPropertiesTitle", resourceCulture);
            }
        }
        
        public static string ReferenceToTechProcessParameterMacroCommand {
            get {
                return ResourceManager.GetString("ReferenceToTechProcessParameterMacroCommand", resourceCulture);
            }
        }
        
        public static string ReferenceView {
            get {
                return ResourceManager.GetString("ReferenceView", resourceCulture);
            }
        }
        
        public static string ReferenceVisibility {
            get {
                return ResourceManager.GetString("ReferenceVisibility", resourceCulture);
            }
        }
        
        public static string ReferenceWithContextFilter {
            get {
                return ResourceManager.GetString("ReferenceWithContextFilter", resourceCulture);
            }
        }
        
        public static string ReferenceWithFilterText {
            get {
                return ResourceManager.GetString("ReferenceWithFilterText", resourceCulture);
            }
        }
        
        public static string ReferenceWithLinkInfoName {
            get {
                return ResourceManager.GetString("ReferenceWithLinkInfoName", resourceCulture);
            }
        }
        
        public static string ReferenceXText {
            get {
                return ResourceManager.GetString("ReferenceXText", resourceCulture);
            }
        }
        
        public static string RefreshAccesses {
            get {
                return ResourceManager.GetString("RefreshAccesses", resourceCulture);
            }
        }
        
        public static string RefreshInheritedAccesses {
            get {
                return ResourceManager.GetString("RefreshInheritedAccesses", resourceCulture);
            }
        }
        
        public static string RefreshMailAccountTimeText {
            get {
                return ResourceManager.GetString("RefreshMailAccountTimeText", resourceCulture);
            }
        }
        
        public static string RefreshMenuCaption {
            get {
                return ResourceManager.GetString("RefreshMenuCaption", resourceCulture);
            }
        }
        
        public static string RefreshNodeContentsWhenExpanded {
            get {
                return ResourceManager.GetString("RefreshNodeContentsWhenExpanded", resourceCulture);
            }
        }
        
        public static string RefreshPages {
            get {
                return ResourceManager.GetString("RefreshPages", resourceCulture);
            }
        }
        
        public static string RefreshRowHeightOnScroll {
            get {
                return ResourceManager.GetString("RefreshRowHeightOnScroll", resourceCulture);
            }
        }
        
        public static string RefreshSearchFolderByParameterMenuCaption {
            get {
                return ResourceManager.GetString("RefreshSearchFolderByParameterMenuCaption", resourceCulture);
            }
        }
        
        public static string RefreshText {
            get {
                return ResourceManager.GetString("RefreshText", resourceCulture);
            }
        }
        
        public static string RefreshTokenName {
            get {
                return ResourceManager.GetString("RefreshTokenName", resourceCulture);
            }
        }
        
        public static string RegardlessOfProductText {
            get {
                return ResourceManager.GetString("RegardlessOfProductText", resourceCulture);
            }
        }
        
        public static string RegexOperatorName {
            get {
                return ResourceManager.GetString("RegexOperatorName", resourceCulture);
            }
        }
        
        public static string RegistryKeyText {
            get {
                return ResourceManager.GetString("RegistryKeyText", resourceCulture);
            }
        }
        
        public static string RegistrySection {
            get {
                return ResourceManager.GetString("RegistrySection", resourceCulture);
            }
        }
        
        public static string RegularGridText {
            get {
                return ResourceManager.GetString("RegularGridText", resourceCulture);
            }
        }
        
        public static string RegularStyle {
            get {
                return ResourceManager.GetString("RegularStyle", resourceCulture);
            }
        }
        
        public static string RegularTimeTriggerName {
            get {
                return ResourceManager.GetString("RegularTimeTriggerName", resourceCulture);
            }
        }
        
        public static string RegularTriggerPageHelperName {
            get {
                return ResourceManager.GetString("RegularTriggerPageHelperName", resourceCulture);
            }
        }
        
        public static string RejectedTaskStatusText {
            get {
                return ResourceManager.GetString("RejectedTaskStatusText", resourceCulture);
            }
        }
        
        public static string RejectTaskMenuCaption {
            get {
                return ResourceManager.GetString("RejectTaskMenuCaption", resourceCulture);
            }
        }
        
        public static string RejectTaskMessageText {
            get {
                return ResourceManager.GetString("RejectTaskMessageText", resourceCulture);
            }
        }
        
        public static string RejectTaskNotificationSubject {
            get {
                return ResourceManager.GetString("RejectTaskNotificationSubject", resourceCulture);
            }
        }
        
        public static string RejectTaskNotificationText {
            get {
                return ResourceManager.GetString("RejectTaskNotificationText", resourceCulture);
            }
        }
        
        public static string RejectTaskReasonDialogText {
            get {
                return ResourceManager.GetString("RejectTaskReasonDialogText", resourceCulture);
            }
        }
        
        public static string RejectText {
            get {
                return ResourceManager.GetString("RejectText", resourceCulture);
            }
        }
        
        public static string RelationsFormatText {
            get {
                return ResourceManager.GetString("RelationsFormatText", resourceCulture);
            }
        }
        
        public static string RelationshipsText {
            get {
                return ResourceManager.GetString("RelationshipsText", resourceCulture);
            }
        }
        
        public static string RelationshipTableCalculatingIntermediateObjectParameterFormulaAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableCalculatingIntermediateObjectParameterFormulaAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableColumn {
            get {
                return ResourceManager.GetString("RelationshipTableColumn", resourceCulture);
            }
        }
        
        public static string RelationshipTableColumnFilterAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableColumnFilterAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableColumnParametersAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableColumnParametersAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableColumnReferenceAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableColumnReferenceAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableColumnToIntermediateLinkAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableColumnToIntermediateLinkAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableColumnToRowLinkAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableColumnToRowLinkAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableCommandsGroup {
            get {
                return ResourceManager.GetString("RelationshipTableCommandsGroup", resourceCulture);
            }
        }
        
        public static string RelationshipTableControlName {
            get {
                return ResourceManager.GetString("RelationshipTableControlName", resourceCulture);
            }
        }
        
        public static string RelationshipTableIntermediateGroup {
            get {
                return ResourceManager.GetString("RelationshipTableIntermediateGroup", resourceCulture);
            }
        }
        
        public static string RelationshipTableIntermediateObjectCellFillMethodAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableIntermediateObjectCellFillMethodAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableIntermediateObjectOwnerParameterAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableIntermediateObjectOwnerParameterAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableIntermediateObjectReferenceAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableIntermediateObjectReferenceAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableObjectParameterAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableObjectParameterAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableOwnerReferenceAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableOwnerReferenceAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableOwnerToColumnLinkAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableOwnerToColumnLinkAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableOwnerToRowLinkAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableOwnerToRowLinkAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableRow {
            get {
                return ResourceManager.GetString("RelationshipTableRow", resourceCulture);
            }
        }
        
        public static string RelationshipTableRowFilterAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableRowFilterAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableRowParametersAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableRowParametersAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableRowReferenceAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableRowReferenceAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableRowToIntermediateLinkAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableRowToIntermediateLinkAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableShowClassIconColumnAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableShowClassIconColumnAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableShowClassIconRowAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableShowClassIconRowAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableShowSummaryValueColumnAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableShowSummaryValueColumnAttribute", resourceCulture);
            }
        }
        
        public static string RelationshipTableShowSummaryValueRowAttribute {
            get {
                return ResourceManager.GetString("RelationshipTableShowSummaryValueRowAttribute", resourceCulture);
            }
        }
        
        public static string RelationText {
            get {
                return ResourceManager.GetString("RelationText", resourceCulture);
            }
        }
        
        public static string RelayoutCaption {
            get {
                return ResourceManager.GetString("RelayoutCaption", resourceCulture);
            }
        }
        
        public static string ReloadKeyInfoCommandToolTip {
            get {
                return ResourceManager.GetString("ReloadKeyInfoCommandToolTip", resourceCulture);
            }
        }
        
        public static string RemarksForObject {
            get {
                return ResourceManager.GetString("RemarksForObject", resourceCulture);
            }
        }
        
        public static string RemarkToAssignmentExecutionText {
            get {
                return ResourceManager.GetString("RemarkToAssignmentExecutionText", resourceCulture);
            }
        }
        
        public static string RememberMacroExecutionHistoryText {
            get {
                return ResourceManager.GetString("RememberMacroExecutionHistoryText", resourceCulture);
            }
        }
        
        public static string RememberMe {
            get {
                return ResourceManager.GetString("RememberMe", resourceCulture);
            }
        }
        
        public static string RememberMeAndPassword {
            get {
                return ResourceManager.GetString("RememberMeAndPassword", resourceCulture);
            }
        }
        
        public static string RememberMyChoice {
            get {
                return ResourceManager.GetString("RememberMyChoice", resourceCulture);
            }
        }
        
        public static string Reminder {
            get {
                return ResourceManager.GetString("Reminder", resourceCulture);
            }
        }
        
        public static string ReminderCommandCaption {
            get {
                return ResourceManager.GetString("ReminderCommandCaption", resourceCulture);
            }
        }
        
        public static string ReminderDialogViewDate {
            get {
                return ResourceManager.GetString("ReminderDialogViewDate", resourceCulture);
            }
        }
        
        public static string ReminderDialogViewObject {
            get {
                return ResourceManager.GetString("ReminderDialogViewObject", resourceCulture);
            }
        }
        
        public static string ReminderDialogViewText {
            get {
                return ResourceManager.GetString("ReminderDialogViewText", resourceCulture);
            }
        }
        
        public static string ReminderDialogViewTime {
            get {
                return ResourceManager.GetString("ReminderDialogViewTime", resourceCulture);
            }
        }
    }
}

namespace SelroLia.DOCs.Resources.Strings {
    public partial class Texts {

        public static string CreateInHierarchyWithoutCopyingParameters {
            get {
                return ResourceManager.GetString("CreateInHierarchyWithoutCopyingParameters", resourceCulture);
            }
        }
        
        public static string CreateInputDialogText {
            get {
                return ResourceManager.GetString("CreateInputDialogText", resourceCulture);
            }
        }
        
        public static string CreateInRoot {
            get {
                return ResourceManager.GetString("CreateInRoot", resourceCulture);
            }
        }
        
        public static string CreateIntervalOperatorUniTooltip {
            get {
                return ResourceManager.GetString("CreateIntervalOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string CreateIntervalText {
            get {
                return ResourceManager.GetString("CreateIntervalText", resourceCulture);
            }
        }
        
        public static string CreateLibraryElement {
            get {
                return ResourceManager.GetString("CreateLibraryElement", resourceCulture);
            }
        }
        
        public static string CreateLicenseQuotaCommand {
            get {
                return ResourceManager.GetString("CreateLicenseQuotaCommand", resourceCulture);
            }
        }
        
        public static string CreateLinearProcessFromPrototypeDescription {
            get {
                return ResourceManager.GetString("CreateLinearProcessFromPrototypeDescription", resourceCulture);
            }
        }
        
        public static string CreateLinearProcessFromPrototypeText {
            get {
                return ResourceManager.GetString("CreateLinearProcessFromPrototypeText", resourceCulture);
            }
        }
        
        public static string CreateLinkedMessageMenuCaption {
            get {
                return ResourceManager.GetString("CreateLinkedMessageMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateLinkedObjectsText {
            get {
                return ResourceManager.GetString("CreateLinkedObjectsText", resourceCulture);
            }
        }
        
        public static string CreateLinkEventType {
            get {
                return ResourceManager.GetString("CreateLinkEventType", resourceCulture);
            }
        }
        
        public static string CreateLinkMenuCaption {
            get {
                return ResourceManager.GetString("CreateLinkMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateLinkReferenceEventType {
            get {
                return ResourceManager.GetString("CreateLinkReferenceEventType", resourceCulture);
            }
        }
        
        public static string CreateLinkText {
            get {
                return ResourceManager.GetString("CreateLinkText", resourceCulture);
            }
        }
        
        public static string CreateLocalApplicationMenuCaption {
            get {
                return ResourceManager.GetString("CreateLocalApplicationMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateMacrosShortcutText {
            get {
                return ResourceManager.GetString("CreateMacrosShortcutText", resourceCulture);
            }
        }
        
        public static string CreateMailAccountMenuCaption {
            get {
                return ResourceManager.GetString("CreateMailAccountMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateMenuCaption {
            get {
                return ResourceManager.GetString("CreateMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateNearCommandText {
            get {
                return ResourceManager.GetString("CreateNearCommandText", resourceCulture);
            }
        }
        
        public static string CreateNewField {
            get {
                return ResourceManager.GetString("CreateNewField", resourceCulture);
            }
        }
        
        public static string CreateNewFontStyle {
            get {
                return ResourceManager.GetString("CreateNewFontStyle", resourceCulture);
            }
        }
        
        public static string CreateNewObjectMenuHint {
            get {
                return ResourceManager.GetString("CreateNewObjectMenuHint", resourceCulture);
            }
        }
        
        public static string CreateNewObjects {
            get {
                return ResourceManager.GetString("CreateNewObjects", resourceCulture);
            }
        }
        
        public static string CreateNewRevisionAndRedirectAction {
            get {
                return ResourceManager.GetString("CreateNewRevisionAndRedirectAction", resourceCulture);
            }
        }
        
        public static string CreateNewVersionOfSignatureEventType {
            get {
                return ResourceManager.GetString("CreateNewVersionOfSignatureEventType", resourceCulture);
            }
        }
        
        public static string CreateNSIClassifierLink {
            get {
                return ResourceManager.GetString("CreateNSIClassifierLink", resourceCulture);
            }
        }
        
        public static string CreateObjectActionType {
            get {
                return ResourceManager.GetString("CreateObjectActionType", resourceCulture);
            }
        }
        
        public static string CreateObjectInListDialogCaption {
            get {
                return ResourceManager.GetString("CreateObjectInListDialogCaption", resourceCulture);
            }
        }
        
        public static string CreateObjectInReferenceDialogCaption {
            get {
                return ResourceManager.GetString("CreateObjectInReferenceDialogCaption", resourceCulture);
            }
        }
        
        public static string CreateObjectList {
            get {
                return ResourceManager.GetString("CreateObjectList", resourceCulture);
            }
        }
        
        public static string CreateObjectListText {
            get {
                return ResourceManager.GetString("CreateObjectListText", resourceCulture);
            }
        }
        
        public static string CreateObjectOfSelectedTypeText {
            get {
                return ResourceManager.GetString("CreateObjectOfSelectedTypeText", resourceCulture);
            }
        }
        
        public static string CreateObjectOrSelectClassCommandDescription {
            get {
                return ResourceManager.GetString("CreateObjectOrSelectClassCommandDescription", resourceCulture);
            }
        }
        
        public static string CreateObjectText {
            get {
                return ResourceManager.GetString("CreateObjectText", resourceCulture);
            }
        }
        
        public static string CreateOnKey {
            get {
                return ResourceManager.GetString("CreateOnKey", resourceCulture);
            }
        }
        
        public static string CreatePage {
            get {
                return ResourceManager.GetString("CreatePage", resourceCulture);
            }
        }
        
        public static string CreatePageGroup {
            get {
                return ResourceManager.GetString("CreatePageGroup", resourceCulture);
            }
        }
        
        public static string CreatePagesByTypeDlgDescription {
            get {
                return ResourceManager.GetString("CreatePagesByTypeDlgDescription", resourceCulture);
            }
        }
        
        public static string CreateParameterGroupEventType {
            get {
                return ResourceManager.GetString("CreateParameterGroupEventType", resourceCulture);
            }
        }
        
        public static string CreateParameterGroupText {
            get {
                return ResourceManager.GetString("CreateParameterGroupText", resourceCulture);
            }
        }
        
        public static string CreateParameterInClassMenuCaption {
            get {
                return ResourceManager.GetString("CreateParameterInClassMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateParameterMenuCaption {
            get {
                return ResourceManager.GetString("CreateParameterMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateParameterText {
            get {
                return ResourceManager.GetString("CreateParameterText", resourceCulture);
            }
        }
        
        public static string CreatePath {
            get {
                return ResourceManager.GetString("CreatePath", resourceCulture);
            }
        }
        
        public static string CreatePhysicalStructure {
            get {
                return ResourceManager.GetString("CreatePhysicalStructure", resourceCulture);
            }
        }
        
        public static string CreateQuery {
            get {
                return ResourceManager.GetString("CreateQuery", resourceCulture);
            }
        }
        
        public static string CreateReferencClassEventType {
            get {
                return ResourceManager.GetString("CreateReferencClassEventType", resourceCulture);
            }
        }
        
        public static string CreateReferenceDenied {
            get {
                return ResourceManager.GetString("CreateReferenceDenied", resourceCulture);
            }
        }
        
        public static string CreateReferenceEventType {
            get {
                return ResourceManager.GetString("CreateReferenceEventType", resourceCulture);
            }
        }
        
        public static string CreateReferenceFromFileMenuCaption {
            get {
                return ResourceManager.GetString("CreateReferenceFromFileMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateReferenceMenuCaption {
            get {
                return ResourceManager.GetString("CreateReferenceMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateReferenceMenuHint {
            get {
                return ResourceManager.GetString("CreateReferenceMenuHint", resourceCulture);
            }
        }
        
        public static string CreateReferenceObjectDenied {
            get {
                return ResourceManager.GetString("CreateReferenceObjectDenied", resourceCulture);
            }
        }
        
        public static string CreateReferenceParameterEventType {
            get {
                return ResourceManager.GetString("CreateReferenceParameterEventType", resourceCulture);
            }
        }
        
        public static string CreateReferenceText {
            get {
                return ResourceManager.GetString("CreateReferenceText", resourceCulture);
            }
        }
        
        public static string CreateReferencObjectCommandDescription {
            get {
                return ResourceManager.GetString("CreateReferencObjectCommandDescription", resourceCulture);
            }
        }
        
        public static string CreateRelationshipCommandCaption {
            get {
                return ResourceManager.GetString("CreateRelationshipCommandCaption", resourceCulture);
            }
        }
        
        public static string CreateRevisionEventName {
            get {
                return ResourceManager.GetString("CreateRevisionEventName", resourceCulture);
            }
        }
        
        public static string CreateRevisionFromObjectCommandCaption {
            get {
                return ResourceManager.GetString("CreateRevisionFromObjectCommandCaption", resourceCulture);
            }
        }
        
        public static string CreateRevisionsContainerText {
            get {
                return ResourceManager.GetString("CreateRevisionsContainerText", resourceCulture);
            }
        }
        
        public static string CreateRevisionText {
            get {
                return ResourceManager.GetString("CreateRevisionText", resourceCulture);
            }
        }
        
        public static string CreateRuleText {
            get {
                return ResourceManager.GetString("CreateRuleText", resourceCulture);
            }
        }
        
        public static string CreateScheme {
            get {
                return ResourceManager.GetString("CreateScheme", resourceCulture);
            }
        }
        
        public static string CreateSearchFolderByParameterMenuCaption {
            get {
                return ResourceManager.GetString("CreateSearchFolderByParameterMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateServerEventHandlerCommandCaption {
            get {
                return ResourceManager.GetString("CreateServerEventHandlerCommandCaption", resourceCulture);
            }
        }
        
        public static string CreateServerEventHandlerCommandHintText {
            get {
                return ResourceManager.GetString("CreateServerEventHandlerCommandHintText", resourceCulture);
            }
        }
        
        public static string CreateServerEventSubscriptionCommandCaption {
            get {
                return ResourceManager.GetString("CreateServerEventSubscriptionCommandCaption", resourceCulture);
            }
        }
        
        public static string CreateServerEventSubscriptionCommandHintText {
            get {
                return ResourceManager.GetString("CreateServerEventSubscriptionCommandHintText", resourceCulture);
            }
        }
        
        public static string CreateServerTask {
            get {
                return ResourceManager.GetString("CreateServerTask", resourceCulture);
            }
        }
        
        public static string CreateServerTaskDescription {
            get {
                return ResourceManager.GetString("CreateServerTaskDescription", resourceCulture);
            }
        }
        
        public static string CreateSetOfDocuments {
            get {
                return ResourceManager.GetString("CreateSetOfDocuments", resourceCulture);
            }
        }
        
        public static string CreateSettingCommandMenuCaption {
            get {
                return ResourceManager.GetString("CreateSettingCommandMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateShortcutCommandCaption {
            get {
                return ResourceManager.GetString("CreateShortcutCommandCaption", resourceCulture);
            }
        }
        
        public static string CreateShortcutCommandCollectionMenuCaption {
            get {
                return ResourceManager.GetString("CreateShortcutCommandCollectionMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateShortcutOnWindowDialogText {
            get {
                return ResourceManager.GetString("CreateShortcutOnWindowDialogText", resourceCulture);
            }
        }
        
        public static string CreateShortcutReferenceMenuCaption {
            get {
                return ResourceManager.GetString("CreateShortcutReferenceMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateShortcutReferenceMenuHint {
            get {
                return ResourceManager.GetString("CreateShortcutReferenceMenuHint", resourceCulture);
            }
        }
        
        public static string CreateShortcutReferenceObjectMenuCaption {
            get {
                return ResourceManager.GetString("CreateShortcutReferenceObjectMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateShortcutReferenceObjectMenuHint {
            get {
                return ResourceManager.GetString("CreateShortcutReferenceObjectMenuHint", resourceCulture);
            }
        }
        
        public static string CreateShortcutWindowMenuCaption {
            get {
                return ResourceManager.GetString("CreateShortcutWindowMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateShortcutWindowMenuHint {
            get {
                return ResourceManager.GetString("CreateShortcutWindowMenuHint", resourceCulture);
            }
        }
        
        public static string CreateSqlScriptForCreatingDatabaseTable {
            get {
                return ResourceManager.GetString("CreateSqlScriptForCreatingDatabaseTable", resourceCulture);
            }
        }
        
        public static string CreateSqlScriptForInsertDataToDatabaseTable {
            get {
                return ResourceManager.GetString("CreateSqlScriptForInsertDataToDatabaseTable", resourceCulture);
            }
        }
        
        public static string CreateStage {
            get {
                return ResourceManager.GetString("CreateStage", resourceCulture);
            }
        }
        
        public static string CreateStandardSizes {
            get {
                return ResourceManager.GetString("CreateStandardSizes", resourceCulture);
            }
        }
        
        public static string CreateStartText {
            get {
                return ResourceManager.GetString("CreateStartText", resourceCulture);
            }
        }
        
        public static string CreateStyles {
            get {
                return ResourceManager.GetString("CreateStyles", resourceCulture);
            }
        }
        
        public static string CreateSum {
            get {
                return ResourceManager.GetString("CreateSum", resourceCulture);
            }
        }
        
        public static string CreateSystemEventHandlerMenuCaption {
            get {
                return ResourceManager.GetString("CreateSystemEventHandlerMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateTableMenuCaption {
            get {
                return ResourceManager.GetString("CreateTableMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateTaskCaption {
            get {
                return ResourceManager.GetString("CreateTaskCaption", resourceCulture);
            }
        }
        
        public static string CreateTaskMenuCaption {
            get {
                return ResourceManager.GetString("CreateTaskMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateTemplateText {
            get {
                return ResourceManager.GetString("CreateTemplateText", resourceCulture);
            }
        }
        
        public static string CreateToClass {
            get {
                return ResourceManager.GetString("CreateToClass", resourceCulture);
            }
        }
        
        public static string CreateTransfer {
            get {
                return ResourceManager.GetString("CreateTransfer", resourceCulture);
            }
        }
        
        public static string CreateTupleOperatorUniTooltip {
            get {
                return ResourceManager.GetString("CreateTupleOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string CreateTupleText {
            get {
                return ResourceManager.GetString("CreateTupleText", resourceCulture);
            }
        }
        
        public static string CreateTypeText {
            get {
                return ResourceManager.GetString("CreateTypeText", resourceCulture);
            }
        }
        
        public static string CreateUnderdeterminedComponentLink {
            get {
                return ResourceManager.GetString("CreateUnderdeterminedComponentLink", resourceCulture);
            }
        }
        
        public static string CreateUnderdeterminedParam {
            get {
                return ResourceManager.GetString("CreateUnderdeterminedParam", resourceCulture);
            }
        }
        
        public static string CreateUnknownParameters {
            get {
                return ResourceManager.GetString("CreateUnknownParameters", resourceCulture);
            }
        }
        
        public static string CreateUseLibraryElementsRule {
            get {
                return ResourceManager.GetString("CreateUseLibraryElementsRule", resourceCulture);
            }
        }
        
        public static string CreateUserFolderMenuCaption {
            get {
                return ResourceManager.GetString("CreateUserFolderMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateUserSubfoldersText {
            get {
                return ResourceManager.GetString("CreateUserSubfoldersText", resourceCulture);
            }
        }
        
        public static string CreateVariableText {
            get {
                return ResourceManager.GetString("CreateVariableText", resourceCulture);
            }
        }
        
        public static string CreateVersionMenuCaption {
            get {
                return ResourceManager.GetString("CreateVersionMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateWebConfigurationMenuCaption {
            get {
                return ResourceManager.GetString("CreateWebConfigurationMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateWithParameterMenuCaption {
            get {
                return ResourceManager.GetString("CreateWithParameterMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateWorkingAreaMenuCaption {
            get {
                return ResourceManager.GetString("CreateWorkingAreaMenuCaption", resourceCulture);
            }
        }
        
        public static string CreateWorkingAreaMenuHint {
            get {
                return ResourceManager.GetString("CreateWorkingAreaMenuHint", resourceCulture);
            }
        }
        
        public static string Creating {
            get {
                return ResourceManager.GetString("Creating", resourceCulture);
            }
        }
        
        public static string CreatingComments {
            get {
                return ResourceManager.GetString("CreatingComments", resourceCulture);
            }
        }
        
        public static string CreatingLinkToParentText {
            get {
                return ResourceManager.GetString("CreatingLinkToParentText", resourceCulture);
            }
        }
        
        public static string CreationDateText {
            get {
                return ResourceManager.GetString("CreationDateText", resourceCulture);
            }
        }
        
        public static string Credential {
            get {
                return ResourceManager.GetString("Credential", resourceCulture);
            }
        }
        
        public static string CredentialAccess {
            get {
                return ResourceManager.GetString("CredentialAccess", resourceCulture);
            }
        }
        
        public static string CredentialId {
            get {
                return ResourceManager.GetString("CredentialId", resourceCulture);
            }
        }
        
        public static string CredentialIdParameterComment {
            get {
                return ResourceManager.GetString("CredentialIdParameterComment", resourceCulture);
            }
        }
        
        public static string CredentialIdParameterName {
            get {
                return ResourceManager.GetString("CredentialIdParameterName", resourceCulture);
            }
        }
        
        public static string CriteriaText {
            get {
                return ResourceManager.GetString("CriteriaText", resourceCulture);
            }
        }
        
        public static string CrossText {
            get {
                return ResourceManager.GetString("CrossText", resourceCulture);
            }
        }
        
        public static string CsvFileFilterName {
            get {
                return ResourceManager.GetString("CsvFileFilterName", resourceCulture);
            }
        }
        
        public static string CubeModelTypeText {
            get {
                return ResourceManager.GetString("CubeModelTypeText", resourceCulture);
            }
        }
        
        public static string Current {
            get {
                return ResourceManager.GetString("Current", resourceCulture);
            }
        }
        
        public static string CurrentClientViewFilterMode {
            get {
                return ResourceManager.GetString("CurrentClientViewFilterMode", resourceCulture);
            }
        }
        
        public static string CurrentDateTime {
            get {
                return ResourceManager.GetString("CurrentDateTime", resourceCulture);
            }
        }
        
        public static string CurrentDateTimeUniTooltip {
            get {
                return ResourceManager.GetString("CurrentDateTimeUniTooltip", resourceCulture);
            }
        }
        
        public static string CurrentFilterText {
            get {
                return ResourceManager.GetString("CurrentFilterText", resourceCulture);
            }
        }
        
        public static string CurrentHierarchyLinkText {
            get {
                return ResourceManager.GetString("CurrentHierarchyLinkText", resourceCulture);
            }
        }
        
        public static string CurrentMonthOperation {
            get {
                return ResourceManager.GetString("CurrentMonthOperation", resourceCulture);
            }
        }
        
        public static string CurrentObjectText {
            get {
                return ResourceManager.GetString("CurrentObjectText", resourceCulture);
            }
        }
        
        public static string CurrentObjectUniTooltip {
            get {
                return ResourceManager.GetString("CurrentObjectUniTooltip", resourceCulture);
            }
        }
        
        public static string CurrentSettings {
            get {
                return ResourceManager.GetString("CurrentSettings", resourceCulture);
            }
        }
        
        public static string CurrentSignatureText {
            get {
                return ResourceManager.GetString("CurrentSignatureText", resourceCulture);
            }
        }
        
        public static string CurrentSelroliaCadNotSupportDynamicPreview {
            get {
                return ResourceManager.GetString("CurrentSelroliaCadNotSupportDynamicPreview", resourceCulture);
            }
        }
        
        public static string CurrentUserFilterMode {
            get {
                return ResourceManager.GetString("CurrentUserFilterMode", resourceCulture);
            }
        }
        
        public static string CurrentUserText {
            get {
                return ResourceManager.GetString("CurrentUserText", resourceCulture);
            }
        }
        
        public static string CurrentWeek {
            get {
                return ResourceManager.GetString("CurrentWeek", resourceCulture);
            }
        }
        
        public static string CurrentWeekOperationText {
            get {
                return ResourceManager.GetString("CurrentWeekOperationText", resourceCulture);
            }
        }
        
        public static string CurrentWindowText {
            get {
                return ResourceManager.GetString("CurrentWindowText", resourceCulture);
            }
        }
        
        public static string CurrentYearOperationText {
            get {
                return ResourceManager.GetString("CurrentYearOperationText", resourceCulture);
            }
        }
        
        public static string Custom {
            get {
                return ResourceManager.GetString("Custom", resourceCulture);
            }
        }
        
        public static string CustomButtonsPanel {
            get {
                return ResourceManager.GetString("CustomButtonsPanel", resourceCulture);
            }
        }
        
        public static string CustomColumnCalculateErrorText {
            get {
                return ResourceManager.GetString("CustomColumnCalculateErrorText", resourceCulture);
            }
        }
        
        public static string CustomColumnEmptyValueError {
            get {
                return ResourceManager.GetString("CustomColumnEmptyValueError", resourceCulture);
            }
        }
        
        public static string CustomColumnsGroupText {
            get {
                return ResourceManager.GetString("CustomColumnsGroupText", resourceCulture);
            }
        }
        
        public static string CustomColumnUniTooltip {
            get {
                return ResourceManager.GetString("CustomColumnUniTooltip", resourceCulture);
            }
        }
        
        public static string CustomDateRangePrintHintText {
            get {
                return ResourceManager.GetString("CustomDateRangePrintHintText", resourceCulture);
            }
        }
        
        public static string CustomDateRangePrintText {
            get {
                return ResourceManager.GetString("CustomDateRangePrintText", resourceCulture);
            }
        }
        
        public static string CustomIcon {
            get {
                return ResourceManager.GetString("CustomIcon", resourceCulture);
            }
        }
        
        public static string CustomiseMenuText {
            get {
                return ResourceManager.GetString("CustomiseMenuText", resourceCulture);
            }
        }
        
        public static string CustomizeMenuCaption {
            get {
                return ResourceManager.GetString("CustomizeMenuCaption", resourceCulture);
            }
        }
        
        public static string CustomizeReportDesignCommandCaption {
            get {
                return ResourceManager.GetString("CustomizeReportDesignCommandCaption", resourceCulture);
            }
        }
        
        public static string CustomizeReportDesignCommandHintText {
            get {
                return ResourceManager.GetString("CustomizeReportDesignCommandHintText", resourceCulture);
            }
        }
        
        public static string CustomizeText {
            get {
                return ResourceManager.GetString("CustomizeText", resourceCulture);
            }
        }
        
        public static string CustomPageMarginsSize {
            get {
                return ResourceManager.GetString("CustomPageMarginsSize", resourceCulture);
            }
        }
        
        public static string CustomText {
            get {
                return ResourceManager.GetString("CustomText", resourceCulture);
            }
        }
        
        public static string CustomTimeDiapason {
            get {
                return ResourceManager.GetString("CustomTimeDiapason", resourceCulture);
            }
        }
        
        public static string CustomUserDialogLibraryFileName {
            get {
                return ResourceManager.GetString("CustomUserDialogLibraryFileName", resourceCulture);
            }
        }
        
        public static string CustomUserDialogTypeName {
            get {
                return ResourceManager.GetString("CustomUserDialogTypeName", resourceCulture);
            }
        }
        
        public static string CustUniTooltip {
            get {
                return ResourceManager.GetString("CustUniTooltip", resourceCulture);
            }
        }
        
        public static string CutHintText {
            get {
                return ResourceManager.GetString("CutHintText", resourceCulture);
            }
        }
        
        public static string CutIntervalNameIsDuplicate {
            get {
                return ResourceManager.GetString("CutIntervalNameIsDuplicate", resourceCulture);
            }
        }
        
        public static string CutIntervals {
            get {
                return ResourceManager.GetString("CutIntervals", resourceCulture);
            }
        }
        
        public static string CutIntervalsHasErrors {
            get {
                return ResourceManager.GetString("CutIntervalsHasErrors", resourceCulture);
            }
        }
        
        public static string CutIntervalsHasWarnings {
            get {
                return ResourceManager.GetString("CutIntervalsHasWarnings", resourceCulture);
            }
        }
        
        public static string CutMenuCaption {
            get {
                return ResourceManager.GetString("CutMenuCaption", resourceCulture);
            }
        }
        
        public static string CutText {
            get {
                return ResourceManager.GetString("CutText", resourceCulture);
            }
        }
        
        public static string CycleGraph {
            get {
                return ResourceManager.GetString("CycleGraph", resourceCulture);
            }
        }
        
        public static string CycleLength {
            get {
                return ResourceManager.GetString("CycleLength", resourceCulture);
            }
        }
        
        public static string CycleOperatorUniTooltip {
            get {
                return ResourceManager.GetString("CycleOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string CyclePosition {
            get {
                return ResourceManager.GetString("CyclePosition", resourceCulture);
            }
        }
        
        public static string CycleSizeCantBeZero {
            get {
                return ResourceManager.GetString("CycleSizeCantBeZero", resourceCulture);
            }
        }
        
        public static string CycleText {
            get {
                return ResourceManager.GetString("CycleText", resourceCulture);
            }
        }
        
        public static string CylinderModelTypeText {
            get {
                return ResourceManager.GetString("CylinderModelTypeText", resourceCulture);
            }
        }
        
        public static string DarkTheme {
            get {
                return ResourceManager.GetString("DarkTheme", resourceCulture);
            }
        }
        
        public static string DataAlgorithmsHint {
            get {
                return ResourceManager.GetString("DataAlgorithmsHint", resourceCulture);
            }
        }
        
        public static string Database {
            get {
                return ResourceManager.GetString("Database", resourceCulture);
            }
        }
        
        public static string DatabaseName {
            get {
                return ResourceManager.GetString("DatabaseName", resourceCulture);
            }
        }
        
        public static string DataComputingText {
            get {
                return ResourceManager.GetString("DataComputingText", resourceCulture);
            }
        }
        
        public static string DataEditingLic {
            get {
                return ResourceManager.GetString("DataEditingLic", resourceCulture);
            }
        }
        
        public static string DataExchange {
            get {
                return ResourceManager.GetString("DataExchange", resourceCulture);
            }
        }
        
        public static string DataExchangeAppName {
            get {
                return ResourceManager.GetString("DataExchangeAppName", resourceCulture);
            }
        }
        
        public static string DataExport {
            get {
                return ResourceManager.GetString("DataExport", resourceCulture);
            }
        }
        
        public static string DataExportCompleted {
            get {
                return ResourceManager.GetString("DataExportCompleted", resourceCulture);
            }
        }
        
        public static string DataExportCompletedWithErrors {
            get {
                return ResourceManager.GetString("DataExportCompletedWithErrors", resourceCulture);
            }
        }
        
        public static string DataExportFormat {
            get {
                return ResourceManager.GetString("DataExportFormat", resourceCulture);
            }
        }
        
        public static string DataForReport {
            get {
                return ResourceManager.GetString("DataForReport", resourceCulture);
            }
        }
        
        public static string DataHasAlreadyLoaded {
            get {
                return ResourceManager.GetString("DataHasAlreadyLoaded", resourceCulture);
            }
        }
        
        public static string DataImport {
            get {
                return ResourceManager.GetString("DataImport", resourceCulture);
            }
        }
        
        public static string DataImportCompleted {
            get {
                return ResourceManager.GetString("DataImportCompleted", resourceCulture);
            }
        }
        
        public static string DataImportCompletedWithErrors {
            get {
                return ResourceManager.GetString("DataImportCompletedWithErrors", resourceCulture);
            }
        }
        
        public static string DataImportFormat {
            get {
                return ResourceManager.GetString("DataImportFormat", resourceCulture);
            }
        }
        
        public static string DataLoading {
            get {
                return ResourceManager.GetString("DataLoading", resourceCulture);
            }
        }
        
        public static string DataLog {
            get {
                return ResourceManager.GetString("DataLog", resourceCulture);
            }
        }
        
        public static string DataModelText {
            get {
                return ResourceManager.GetString("DataModelText", resourceCulture);
            }
        }
        
        public static string DataPasting {
            get {
                return ResourceManager.GetString("DataPasting", resourceCulture);
            }
        }
        
        public static string DataPathText {
            get {
                return ResourceManager.GetString("DataPathText", resourceCulture);
            }
        }
        
        public static string DataPreparation {
            get {
                return ResourceManager.GetString("DataPreparation", resourceCulture);
            }
        }
        
        public static string DataSerializerAlgorithm {
            get {
                return ResourceManager.GetString("DataSerializerAlgorithm", resourceCulture);
            }
        }
        
        public static string DatasetText {
            get {
                return ResourceManager.GetString("DatasetText", resourceCulture);
            }
        }
        
        public static string DatasetText2 {
            get {
                return ResourceManager.GetString("DatasetText2", resourceCulture);
            }
        }
        
        public static string DataSserializationAlgorithm {
            get {
                return ResourceManager.GetString("DataSserializationAlgorithm", resourceCulture);
            }
        }
        
        public static string DataStructure {
            get {
                return ResourceManager.GetString("DataStructure", resourceCulture);
            }
        }
        
        public static string DataStructureTooltipText {
            get {
                return ResourceManager.GetString("DataStructureTooltipText", resourceCulture);
            }
        }
        
        public static string DataTableParameterTypeText {
            get {
                return ResourceManager.GetString("DataTableParameterTypeText", resourceCulture);
            }
        }
        
        public static string DataText {
            get {
                return ResourceManager.GetString("DataText", resourceCulture);
            }
        }
        
        public static string DataTransfer {
            get {
                return ResourceManager.GetString("DataTransfer", resourceCulture);
            }
        }
        
        public static string DataTransferCompleted {
            get {
                return ResourceManager.GetString("DataTransferCompleted", resourceCulture);
            }
        }
        
        public static string DataTransferCompletedWithErrors {
            get {
                return ResourceManager.GetString("DataTransferCompletedWithErrors", resourceCulture);
            }
        }
        
        public static string DataTransferFormat {
            get {
                return ResourceManager.GetString("DataTransferFormat", resourceCulture);
            }
        }
        
        public static string DataTypeText {
            get {
                return ResourceManager.GetString("DataTypeText", resourceCulture);
            }
        }
        
        public static string DateFormat {
            get {
                return ResourceManager.GetString("DateFormat", resourceCulture);
            }
        }
        
        public static string DateFormatString {
            get {
                return ResourceManager.GetString("DateFormatString", resourceCulture);
            }
        }
        
        public static string DateOnlyTemplate {
            get {
                return ResourceManager.GetString("DateOnlyTemplate", resourceCulture);
            }
        }
        
        public static string DateParameterTypeText {
            get {
                return ResourceManager.GetString("DateParameterTypeText", resourceCulture);
            }
        }
        
        public static string DateRangePrintText {
            get {
                return ResourceManager.GetString("DateRangePrintText", resourceCulture);
            }
        }
        
        public static string DatesText {
            get {
                return ResourceManager.GetString("DatesText", resourceCulture);
            }
        }
        
        public static string DateTimeDataTypeText {
            get {
                return ResourceManager.GetString("DateTimeDataTypeText", resourceCulture);
            }
        }
        
        public static string DateTimeFormatStringTooltip {
            get {
                return ResourceManager.GetString("DateTimeFormatStringTooltip", resourceCulture);
            }
        }
        
        public static string DateTimeFrom {
            get {
                return ResourceManager.GetString("DateTimeFrom", resourceCulture);
            }
        }
        
        public static string DateTimeIntervalTypeText {
            get {
                return ResourceManager.GetString("DateTimeIntervalTypeText", resourceCulture);
            }
        }
    }
}

namespace SelroLia.DOCs.Resources.Strings {
    
    public partial class Texts {
        
        public static string OnlyWebClientDialogs {
            get {
                return ResourceManager.GetString("OnlyWebClientDialogs", resourceCulture);
            }
        }
        
        public static string OnRightColumnText {
            get {
                return ResourceManager.GetString("OnRightColumnText", resourceCulture);
            }
        }
        
        public static string OnRightOutsideText {
            get {
                return ResourceManager.GetString("OnRightOutsideText", resourceCulture);
            }
        }
        
        public static string OnRigth {
            get {
                return ResourceManager.GetString("OnRigth", resourceCulture);
            }
        }
        
        public static string OnsetDateEventTypeText {
            get {
                return ResourceManager.GetString("OnsetDateEventTypeText", resourceCulture);
            }
        }
        
        public static string OnSetDateHandlerPageCaption {
            get {
                return ResourceManager.GetString("OnSetDateHandlerPageCaption", resourceCulture);
            }
        }
        
        public static string OnStructureGroup {
            get {
                return ResourceManager.GetString("OnStructureGroup", resourceCulture);
            }
        }
        
        public static string OnStructureObjects {
            get {
                return ResourceManager.GetString("OnStructureObjects", resourceCulture);
            }
        }
        
        public static string OnText {
            get {
                return ResourceManager.GetString("OnText", resourceCulture);
            }
        }
        
        public static string OnTop {
            get {
                return ResourceManager.GetString("OnTop", resourceCulture);
            }
        }
        
        public static string OnTop2Text {
            get {
                return ResourceManager.GetString("OnTop2Text", resourceCulture);
            }
        }
        
        public static string OnTopOutsideText {
            get {
                return ResourceManager.GetString("OnTopOutsideText", resourceCulture);
            }
        }
        
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        public static string OpenAs {
            get {
                return ResourceManager.GetString("OpenAs", resourceCulture);
            }
        }
        
        public static string OpenAsCadSettingsText {
            get {
                return ResourceManager.GetString("OpenAsCadSettingsText", resourceCulture);
            }
        }
        
        public static string OpenAsRootWithViewDescription {
            get {
                return ResourceManager.GetString("OpenAsRootWithViewDescription", resourceCulture);
            }
        }
        
        public static string OpenAsSelroLiaCadAsText {
            get {
                return ResourceManager.GetString("OpenAsSelroLiaCadAsText", resourceCulture);
            }
        }
        
        public static string OpenAsSelroLiaCadText {
            get {
                return ResourceManager.GetString("OpenAsSelroLiaCadText", resourceCulture);
            }
        }
        
        public static string OpenColumnPropertiesButtonTooltipText {
            get {
                return ResourceManager.GetString("OpenColumnPropertiesButtonTooltipText", resourceCulture);
            }
        }
        
        public static string OpenDesignStructureCommandText {
            get {
                return ResourceManager.GetString("OpenDesignStructureCommandText", resourceCulture);
            }
        }
        
        public static string OpenDesktopBeforeExitDlgDescription {
            get {
                return ResourceManager.GetString("OpenDesktopBeforeExitDlgDescription", resourceCulture);
            }
        }
        
        public static string OpenDynamicColumnPropertiesButtonTooltipText {
            get {
                return ResourceManager.GetString("OpenDynamicColumnPropertiesButtonTooltipText", resourceCulture);
            }
        }
        
        public static string OpenFileDialogFilterText {
            get {
                return ResourceManager.GetString("OpenFileDialogFilterText", resourceCulture);
            }
        }
        
        public static string OpenFileMenuCaption {
            get {
                return ResourceManager.GetString("OpenFileMenuCaption", resourceCulture);
            }
        }
        
        public static string OpenFileNewObjectDlgDescription {
            get {
                return ResourceManager.GetString("OpenFileNewObjectDlgDescription", resourceCulture);
            }
        }
        
        public static string OpenFileTypesListMenuCaption {
            get {
                return ResourceManager.GetString("OpenFileTypesListMenuCaption", resourceCulture);
            }
        }
        
        public static string OpenFileTypesListMenuHint {
            get {
                return ResourceManager.GetString("OpenFileTypesListMenuHint", resourceCulture);
            }
        }
        
        public static string OpenFlowchartTemplateHintText {
            get {
                return ResourceManager.GetString("OpenFlowchartTemplateHintText", resourceCulture);
            }
        }
        
        public static string OpenFollowingWindowsInCompatibilityMode {
            get {
                return ResourceManager.GetString("OpenFollowingWindowsInCompatibilityMode", resourceCulture);
            }
        }
        
        public static string OpenForEditing {
            get {
                return ResourceManager.GetString("OpenForEditing", resourceCulture);
            }
        }
        
        public static string OpenFormat {
            get {
                return ResourceManager.GetString("OpenFormat", resourceCulture);
            }
        }

        public static string OpenImageFileDialogFilterText {
            get {
                return ResourceManager.GetString("OpenImageFileDialogFilterText", resourceCulture);
            }
        }
        
        public static string OpenInCad {
            get {
                return ResourceManager.GetString("OpenInCad", resourceCulture);
            }
        }
        
        public static string OpenInExternalCodeEditor {
            get {
                return ResourceManager.GetString("OpenInExternalCodeEditor", resourceCulture);
            }
        }
        
        public static string OpeningMethod {
            get {
                return ResourceManager.GetString("OpeningMethod", resourceCulture);
            }
        }
        
        public static string OpeningWindowText {
            get {
                return ResourceManager.GetString("OpeningWindowText", resourceCulture);
            }
        }
        
        public static string OpenInNewWindowMenuCaption {
            get {
                return ResourceManager.GetString("OpenInNewWindowMenuCaption", resourceCulture);
            }
        }
        
        public static string OpenInProduct {
            get {
                return ResourceManager.GetString("OpenInProduct", resourceCulture);
            }
        }
        
        public static string OpenInVisualStudio {
            get {
                return ResourceManager.GetString("OpenInVisualStudio", resourceCulture);
            }
        }
        
        public static string OpenInVisualStudioHint {
            get {
                return ResourceManager.GetString("OpenInVisualStudioHint", resourceCulture);
            }
        }
        
        public static string OpenLegacyReferenceViewCommandCaption {
            get {
                return ResourceManager.GetString("OpenLegacyReferenceViewCommandCaption", resourceCulture);
            }
        }
        
        public static string OpenLinuxImageFileDialogFilterText {
            get {
                return ResourceManager.GetString("OpenLinuxImageFileDialogFilterText", resourceCulture);
            }
        }
        
        public static string OpenLocationInProduct {
            get {
                return ResourceManager.GetString("OpenLocationInProduct", resourceCulture);
            }
        }
        
        public static string OpenLog {
            get {
                return ResourceManager.GetString("OpenLog", resourceCulture);
            }
        }
        
        public static string OpenMenuCaption {
            get {
                return ResourceManager.GetString("OpenMenuCaption", resourceCulture);
            }
        }
        
        public static string OpenObjectPropertiesAsText {
            get {
                return ResourceManager.GetString("OpenObjectPropertiesAsText", resourceCulture);
            }
        }
        
        public static string OpenOffice {
            get {
                return ResourceManager.GetString("OpenOffice", resourceCulture);
            }
        }
        
        public static string OpenPreviewFileCommandDescription {
            get {
                return ResourceManager.GetString("OpenPreviewFileCommandDescription", resourceCulture);
            }
        }
        
        public static string OpenPropertiesAsNewApplicationMenuCaption {
            get {
                return ResourceManager.GetString("OpenPropertiesAsNewApplicationMenuCaption", resourceCulture);
            }
        }
        
        public static string OpenPropertiesAsNewSimpleApplicationMenuCaption {
            get {
                return ResourceManager.GetString("OpenPropertiesAsNewSimpleApplicationMenuCaption", resourceCulture);
            }
        }
        
        public static string OpenPropertiesInNewWindowMenuCaption {
            get {
                return ResourceManager.GetString("OpenPropertiesInNewWindowMenuCaption", resourceCulture);
            }
        }
        
        public static string OpenPropertyDialogOfObjectSelectedOnPreviousStage {
            get {
                return ResourceManager.GetString("OpenPropertyDialogOfObjectSelectedOnPreviousStage", resourceCulture);
            }
        }
        
        public static string OpenPropertyDlgDescription {
            get {
                return ResourceManager.GetString("OpenPropertyDlgDescription", resourceCulture);
            }
        }
        
        public static string OpenPropertyWindowActionType {
            get {
                return ResourceManager.GetString("OpenPropertyWindowActionType", resourceCulture);
            }
        }
        
        public static string OpenReference {
            get {
                return ResourceManager.GetString("OpenReference", resourceCulture);
            }
        }
        
        public static string OpenReferenceFormat {
            get {
                return ResourceManager.GetString("OpenReferenceFormat", resourceCulture);
            }
        }
        
        public static string OpenReferenceMenuCaption {
            get {
                return ResourceManager.GetString("OpenReferenceMenuCaption", resourceCulture);
            }
        }
        
        public static string OpenSavedFileDlgDescription {
            get {
                return ResourceManager.GetString("OpenSavedFileDlgDescription", resourceCulture);
            }
        }
        
        public static string OpenScheme {
            get {
                return ResourceManager.GetString("OpenScheme", resourceCulture);
            }
        }
        
        public static string OpenServersListMenuHint {
            get {
                return ResourceManager.GetString("OpenServersListMenuHint", resourceCulture);
            }
        }
        
        public static string OpenShortCutProperties {
            get {
                return ResourceManager.GetString("OpenShortCutProperties", resourceCulture);
            }
        }
        
        public static string OpenStructure {
            get {
                return ResourceManager.GetString("OpenStructure", resourceCulture);
            }
        }
        
        public static string OpenStructureOnly {
            get {
                return ResourceManager.GetString("OpenStructureOnly", resourceCulture);
            }
        }
        
        public static string OpenTemplateText {
            get {
                return ResourceManager.GetString("OpenTemplateText", resourceCulture);
            }
        }
        
        public static string OpenUniversalPathEditDialogButtonTooltipText {
            get {
                return ResourceManager.GetString("OpenUniversalPathEditDialogButtonTooltipText", resourceCulture);
            }
        }
        
        public static string OpenUniversalPathFastEditDialogButtonTooltipText {
            get {
                return ResourceManager.GetString("OpenUniversalPathFastEditDialogButtonTooltipText", resourceCulture);
            }
        }
        
        public static string OpenValueText {
            get {
                return ResourceManager.GetString("OpenValueText", resourceCulture);
            }
        }
        
        public static string OpenViewsMenuCaption {
            get {
                return ResourceManager.GetString("OpenViewsMenuCaption", resourceCulture);
            }
        }
        
        public static string OpenWindowActionType {
            get {
                return ResourceManager.GetString("OpenWindowActionType", resourceCulture);
            }
        }
        
        public static string OpenWithFileCommandHint {
            get {
                return ResourceManager.GetString("OpenWithFileCommandHint", resourceCulture);
            }
        }
        
        public static string OpenWithFileCommandText {
            get {
                return ResourceManager.GetString("OpenWithFileCommandText", resourceCulture);
            }
        }
        
        public static string OpenWithProjectManagementEditor {
            get {
                return ResourceManager.GetString("OpenWithProjectManagementEditor", resourceCulture);
            }
        }
        
        public static string OperandsNotSpecified {
            get {
                return ResourceManager.GetString("OperandsNotSpecified", resourceCulture);
            }
        }
        
        public static string OperationAdditionalMenuCaption {
            get {
                return ResourceManager.GetString("OperationAdditionalMenuCaption", resourceCulture);
            }
        }
        
        public static string OperationContext {
            get {
                return ResourceManager.GetString("OperationContext", resourceCulture);
            }
        }
        
        public static string OperationName {
            get {
                return ResourceManager.GetString("OperationName", resourceCulture);
            }
        }
        
        public static string Operations {
            get {
                return ResourceManager.GetString("Operations", resourceCulture);
            }
        }
        
        public static string OperationsMenuCaption {
            get {
                return ResourceManager.GetString("OperationsMenuCaption", resourceCulture);
            }
        }
        
        public static string OperationsPanelText {
            get {
                return ResourceManager.GetString("OperationsPanelText", resourceCulture);
            }
        }
        
        public static string OperationTestingEndDateText {
            get {
                return ResourceManager.GetString("OperationTestingEndDateText", resourceCulture);
            }
        }
        
        public static string OperationText {
            get {
                return ResourceManager.GetString("OperationText", resourceCulture);
            }
        }
        
        public static string OperatorArgumentCantBeEmpty {
            get {
                return ResourceManager.GetString("OperatorArgumentCantBeEmpty", resourceCulture);
            }
        }
        
        public static string OperatorArgumentIncorrectType {
            get {
                return ResourceManager.GetString("OperatorArgumentIncorrectType", resourceCulture);
            }
        }
        
        public static string OperatorDonHaveThisArguments {
            get {
                return ResourceManager.GetString("OperatorDonHaveThisArguments", resourceCulture);
            }
        }
        
        public static string OperatorDontSupportSettings {
            get {
                return ResourceManager.GetString("OperatorDontSupportSettings", resourceCulture);
            }
        }
        
        public static string OperatorSettingsIncorrectType {
            get {
                return ResourceManager.GetString("OperatorSettingsIncorrectType", resourceCulture);
            }
        }
        
        public static string OperatorSettingsIsNull {
            get {
                return ResourceManager.GetString("OperatorSettingsIsNull", resourceCulture);
            }
        }
        
        public static string OperatorText {
            get {
                return ResourceManager.GetString("OperatorText", resourceCulture);
            }
        }
        
        public static string OperatorUniTooltip {
            get {
                return ResourceManager.GetString("OperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string OptionalText {
            get {
                return ResourceManager.GetString("OptionalText", resourceCulture);
            }
        }
        
        public static string OptionGroupNotSet {
            get {
                return ResourceManager.GetString("OptionGroupNotSet", resourceCulture);
            }
        }
        
        public static string OptionsMainMenuCaption {
            get {
                return ResourceManager.GetString("OptionsMainMenuCaption", resourceCulture);
            }
        }
        
        public static string OptionsMenuCaption {
            get {
                return ResourceManager.GetString("OptionsMenuCaption", resourceCulture);
            }
        }
        
        public static string OptionsTableCaption {
            get {
                return ResourceManager.GetString("OptionsTableCaption", resourceCulture);
            }
        }
        
        public static string OptionsText {
            get {
                return ResourceManager.GetString("OptionsText", resourceCulture);
            }
        }
        
        public static string OptionText {
            get {
                return ResourceManager.GetString("OptionText", resourceCulture);
            }
        }
        
        public static string OracleName {
            get {
                return ResourceManager.GetString("OracleName", resourceCulture);
            }
        }
        
        public static string OrderParameter {
            get {
                return ResourceManager.GetString("OrderParameter", resourceCulture);
            }
        }
        
        public static string OrEqualsText {
            get {
                return ResourceManager.GetString("OrEqualsText", resourceCulture);
            }
        }
        
        public static string OrOperatorUniTooltip {
            get {
                return ResourceManager.GetString("OrOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string OrText {
            get {
                return ResourceManager.GetString("OrText", resourceCulture);
            }
        }
        
        public static string Other {
            get {
                return ResourceManager.GetString("Other", resourceCulture);
            }
        }
        
        public static string OtherFiltersMenuCaption {
            get {
                return ResourceManager.GetString("OtherFiltersMenuCaption", resourceCulture);
            }
        }
        
        public static string OtherOperatorText {
            get {
                return ResourceManager.GetString("OtherOperatorText", resourceCulture);
            }
        }
        
        public static string OtherOperatorTooltipText {
            get {
                return ResourceManager.GetString("OtherOperatorTooltipText", resourceCulture);
            }
        }
        
        public static string OtherSettings {
            get {
                return ResourceManager.GetString("OtherSettings", resourceCulture);
            }
        }
        
        public static string OthrerObjectsFilterMenuCaption {
            get {
                return ResourceManager.GetString("OthrerObjectsFilterMenuCaption", resourceCulture);
            }
        }
        
        public static string OuterText {
            get {
                return ResourceManager.GetString("OuterText", resourceCulture);
            }
        }
        
        public static string OuterTextIntends {
            get {
                return ResourceManager.GetString("OuterTextIntends", resourceCulture);
            }
        }
        
        public static string OuterTextsWithinRow {
            get {
                return ResourceManager.GetString("OuterTextsWithinRow", resourceCulture);
            }
        }
        
        public static string OutgoingMail {
            get {
                return ResourceManager.GetString("OutgoingMail", resourceCulture);
            }
        }
        
        public static string OutgoingMessagesServer {
            get {
                return ResourceManager.GetString("OutgoingMessagesServer", resourceCulture);
            }
        }
        
        public static string OutputItemsType {
            get {
                return ResourceManager.GetString("OutputItemsType", resourceCulture);
            }
        }
        
        public static string OutputTypeText {
            get {
                return ResourceManager.GetString("OutputTypeText", resourceCulture);
            }
        }
        
        public static string OutputValueFormatText {
            get {
                return ResourceManager.GetString("OutputValueFormatText", resourceCulture);
            }
        }
        
        public static string OutputValues {
            get {
                return ResourceManager.GetString("OutputValues", resourceCulture);
            }
        }
        
        public static string OutsideText {
            get {
                return ResourceManager.GetString("OutsideText", resourceCulture);
            }
        }
        
        public static string OverrideRevisionNamingRuleText {
            get {
                return ResourceManager.GetString("OverrideRevisionNamingRuleText", resourceCulture);
            }
        }
        
        public static string OverrideStagesText {
            get {
                return ResourceManager.GetString("OverrideStagesText", resourceCulture);
            }
        }
        
        public static string Owner {
            get {
                return ResourceManager.GetString("Owner", resourceCulture);
            }
        }
        
        public static string OwnerAccessText {
            get {
                return ResourceManager.GetString("OwnerAccessText", resourceCulture);
            }
        }
        
        public static string OwnerParameterComment {
            get {
                return ResourceManager.GetString("OwnerParameterComment", resourceCulture);
            }
        }
        
        public static string OwnerParameterName {
            get {
                return ResourceManager.GetString("OwnerParameterName", resourceCulture);
            }
        }
        
        public static string OwnerText {
            get {
                return ResourceManager.GetString("OwnerText", resourceCulture);
            }
        }
        
        public static string OwnObjects {
            get {
                return ResourceManager.GetString("OwnObjects", resourceCulture);
            }
        }
        
        public static string PacketSetText {
            get {
                return ResourceManager.GetString("PacketSetText", resourceCulture);
            }
        }
        
        public static string PageCaptionInPrototypeMode {
            get {
                return ResourceManager.GetString("PageCaptionInPrototypeMode", resourceCulture);
            }
        }
        
        public static string PageEditCaption {
            get {
                return ResourceManager.GetString("PageEditCaption", resourceCulture);
            }
        }
        
        public static string PageFooterText {
            get {
                return ResourceManager.GetString("PageFooterText", resourceCulture);
            }
        }
        
        public static string PageGroup {
            get {
                return ResourceManager.GetString("PageGroup", resourceCulture);
            }
        }
        
        public static string PageHeaderFooterSettingsText {
            get {
                return ResourceManager.GetString("PageHeaderFooterSettingsText", resourceCulture);
            }
        }
        
        public static string PageHeaderText {
            get {
                return ResourceManager.GetString("PageHeaderText", resourceCulture);
            }
        }
        
        public static string PageMargins {
            get {
                return ResourceManager.GetString("PageMargins", resourceCulture);
            }
        }
        
        public static string PageMarginsHint {
            get {
                return ResourceManager.GetString("PageMarginsHint", resourceCulture);
            }
        }
        
        public static string PageMediaSize {
            get {
                return ResourceManager.GetString("PageMediaSize", resourceCulture);
            }
        }
        
        public static string PagesAssemblyFileFormat {
            get {
                return ResourceManager.GetString("PagesAssemblyFileFormat", resourceCulture);
            }
        }
        
        public static string PagesText {
            get {
                return ResourceManager.GetString("PagesText", resourceCulture);
            }
        }
        
        public static string PageText {
            get {
                return ResourceManager.GetString("PageText", resourceCulture);
            }
        }
        
        public static string PageVisibilityConditions {
            get {
                return ResourceManager.GetString("PageVisibilityConditions", resourceCulture);
            }
        }
        
        public static string PageXFromY {
            get {
                return ResourceManager.GetString("PageXFromY", resourceCulture);
            }
        }
        
        public static string Pallete {
            get {
                return ResourceManager.GetString("Pallete", resourceCulture);
            }
        }
        
        public static string PalletteNotSetted {
            get {
                return ResourceManager.GetString("PalletteNotSetted", resourceCulture);
            }
        }
        
        public static string PanelPropertiesText {
            get {
                return ResourceManager.GetString("PanelPropertiesText", resourceCulture);
            }
        }
        
        public static string PanelSettings {
            get {
                return ResourceManager.GetString("PanelSettings", resourceCulture);
            }
        }
        
        public static string PanelsText {
            get {
                return ResourceManager.GetString("PanelsText", resourceCulture);
            }
        }
        
        public static string PanelText {
            get {
                return ResourceManager.GetString("PanelText", resourceCulture);
            }
        }
        
        public static string PanelToolbarText {
            get {
                return ResourceManager.GetString("PanelToolbarText", resourceCulture);
            }
        }
        
        public static string ParallelOperatorName {
            get {
                return ResourceManager.GetString("ParallelOperatorName", resourceCulture);
            }
        }
        
        public static string ParallelOperatorUniTooltip {
            get {
                return ResourceManager.GetString("ParallelOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string ParameterActivityStatusAccessDenied {
            get {
                return ResourceManager.GetString("ParameterActivityStatusAccessDenied", resourceCulture);
            }
        }
        
        public static string ParameterActivityStatusAdministrateOnly {
            get {
                return ResourceManager.GetString("ParameterActivityStatusAdministrateOnly", resourceCulture);
            }
        }
        
        public static string ParameterActivityStatusNormal {
            get {
                return ResourceManager.GetString("ParameterActivityStatusNormal", resourceCulture);
            }
        }
        
        public static string ParameterEditTypeAnyChangeDenied {
            get {
                return ResourceManager.GetString("ParameterEditTypeAnyChangeDenied", resourceCulture);
            }
        }
        
        public static string ParameterEditTypeChangeFromGridAllowed {
            get {
                return ResourceManager.GetString("ParameterEditTypeChangeFromGridAllowed", resourceCulture);
            }
        }
        
        public static string ParameterEditTypeChangeFromGridDenied {
            get {
                return ResourceManager.GetString("ParameterEditTypeChangeFromGridDenied", resourceCulture);
            }
        }
        
        public static string ParameterEditTypeChangeFromUIAllowed {
            get {
                return ResourceManager.GetString("ParameterEditTypeChangeFromUIAllowed", resourceCulture);
            }
        }
        
        public static string ParameterEditTypeChangeFromUIDenied {
            get {
                return ResourceManager.GetString("ParameterEditTypeChangeFromUIDenied", resourceCulture);
            }
        }
        
        public static string ParameterGroup {
            get {
                return ResourceManager.GetString("ParameterGroup", resourceCulture);
            }
        }
        
        public static string ParameterGroupHierarchyTypeComplex {
            get {
                return ResourceManager.GetString("ParameterGroupHierarchyTypeComplex", resourceCulture);
            }
        }
        
        public static string ParameterGroupHierarchyTypeNone {
            get {
                return ResourceManager.GetString("ParameterGroupHierarchyTypeNone", resourceCulture);
            }
        }
        
        public static string ParameterGroupHierarchyTypeSimple {
            get {
                return ResourceManager.GetString("ParameterGroupHierarchyTypeSimple", resourceCulture);
            }
        }
        
        public static string ParameterGroupId {
            get {
                return ResourceManager.GetString("ParameterGroupId", resourceCulture);
            }
        }
        
        public static string ParameterGroupKeys {
            get {
                return ResourceManager.GetString("ParameterGroupKeys", resourceCulture);
            }
        }
        
        public static string ParameterGroupNameText {
            get {
                return ResourceManager.GetString("ParameterGroupNameText", resourceCulture);
            }
        }
        
        public static string ParameterGroups {
            get {
                return ResourceManager.GetString("ParameterGroups", resourceCulture);
            }
        }
        
        public static string ParameterGroupsText {
            get {
                return ResourceManager.GetString("ParameterGroupsText", resourceCulture);
            }
        }
        
        public static string ParameterGroupVisibilityInvisible {
            get {
                return ResourceManager.GetString("ParameterGroupVisibilityInvisible", resourceCulture);
            }
        }
        
        public static string ParameterGroupVisibilityInvisibleInCatalog {
            get {
                return ResourceManager.GetString("ParameterGroupVisibilityInvisibleInCatalog", resourceCulture);
            }
        }
        
        public static string ParameterGroupVisibilityVisible {
            get {
                return ResourceManager.GetString("ParameterGroupVisibilityVisible", resourceCulture);
            }
        }
        
        public static string ParameterGuid {
            get {
                return ResourceManager.GetString("ParameterGuid", resourceCulture);
            }
        }
        
        public static string ParameterId {
            get {
                return ResourceManager.GetString("ParameterId", resourceCulture);
            }
        }
        
        public static string ParameterIntermediateObjectCellFillMethod {
            get {
                return ResourceManager.GetString("ParameterIntermediateObjectCellFillMethod", resourceCulture);
            }
        }
        
        public static string ParameterIsntPartOfClass {
            get {
                return ResourceManager.GetString("ParameterIsntPartOfClass", resourceCulture);
            }
        }
        
        public static string ParameterIsntPartOfGroup {
            get {
                return ResourceManager.GetString("ParameterIsntPartOfGroup", resourceCulture);
            }
        }
        
        public static string ParameterIsntPartOfRootGroup {
            get {
                return ResourceManager.GetString("ParameterIsntPartOfRootGroup", resourceCulture);
            }
        }
        
        public static string ParameterIsProtectedWithEncryption {
            get {
                return ResourceManager.GetString("ParameterIsProtectedWithEncryption", resourceCulture);
            }
        }
        
        public static string ParameterIsSystemAndCantBeSet {
            get {
                return ResourceManager.GetString("ParameterIsSystemAndCantBeSet", resourceCulture);
            }
        }
        
        public static string ParameterKeys {
            get {
                return ResourceManager.GetString("ParameterKeys", resourceCulture);
            }
        }
        
        public static string ParameterLengthIsLimitedText {
            get {
                return ResourceManager.GetString("ParameterLengthIsLimitedText", resourceCulture);
            }
        }
        
        public static string ParameterMatchingCategoryNameText {
            get {
                return ResourceManager.GetString("ParameterMatchingCategoryNameText", resourceCulture);
            }
        }
        
        public static string ParameterMatchingControlDescriptionText {
            get {
                return ResourceManager.GetString("ParameterMatchingControlDescriptionText", resourceCulture);
            }
        }
        
        public static string ParameterMatchingControlName {
            get {
                return ResourceManager.GetString("ParameterMatchingControlName", resourceCulture);
            }
        }
        
        public static string ParameterMatchingLink {
            get {
                return ResourceManager.GetString("ParameterMatchingLink", resourceCulture);
            }
        }
        
        public static string ParameterMatchingParameter {
            get {
                return ResourceManager.GetString("ParameterMatchingParameter", resourceCulture);
            }
        }
        
        public static string ParameterMatchingReference {
            get {
                return ResourceManager.GetString("ParameterMatchingReference", resourceCulture);
            }
        }
        
        public static string ParameterMatchingView {
            get {
                return ResourceManager.GetString("ParameterMatchingView", resourceCulture);
            }
        }
        
        public static string ParameterNameNotSetFormat {
            get {
                return ResourceManager.GetString("ParameterNameNotSetFormat", resourceCulture);
            }
        }
        
        public static string ParameterNotFound {
            get {
                return ResourceManager.GetString("ParameterNotFound", resourceCulture);
            }
        }
        
        public static string ParameterNotFoundInClassFormat {
            get {
                return ResourceManager.GetString("ParameterNotFoundInClassFormat", resourceCulture);
            }
        }
        
        public static string ParameterNotFoundInReferenceFormat {
            get {
                return ResourceManager.GetString("ParameterNotFoundInReferenceFormat", resourceCulture);
            }
        }
        
        public static string ParameterNotSetText {
            get {
                return ResourceManager.GetString("ParameterNotSetText", resourceCulture);
            }
        }
        
        public static string ParameterObjectDialogNewTitle {
            get {
                return ResourceManager.GetString("ParameterObjectDialogNewTitle", resourceCulture);
            }
        }
        
        public static string ParameterObjectDialogPropertiesTitle {
            get {
                return ResourceManager.GetString("ParameterObjectDialogPropertiesTitle", resourceCulture);
            }
        }
        
        public static string ParameterPathShouldBeSetted {
            get {
                return ResourceManager.GetString("ParameterPathShouldBeSetted", resourceCulture);
            }
        }
        
        public static string ParameterSearchFolder {
            get {
                return ResourceManager.GetString("ParameterSearchFolder", resourceCulture);
            }
        }
        
        public static string ParameterSelection {
            get {
                return ResourceManager.GetString("ParameterSelection", resourceCulture);
            }
        }
        
        public static string ParametersEqualityText {
            get {
                return ResourceManager.GetString("ParametersEqualityText", resourceCulture);
            }
        }
        
        public static string ParameterSet {
            get {
                return ResourceManager.GetString("ParameterSet", resourceCulture);
            }
        }
        
        public static string ParametersGroupModeByObjectText {
            get {
                return ResourceManager.GetString("ParametersGroupModeByObjectText", resourceCulture);
            }
        }
        
        public static string ParametersGroupModeByParameterText {
            get {
                return ResourceManager.GetString("ParametersGroupModeByParameterText", resourceCulture);
            }
        }
        
        public static string ParametersList {
            get {
                return ResourceManager.GetString("ParametersList", resourceCulture);
            }
        }
        
        public static string ParametersNotSet {
            get {
                return ResourceManager.GetString("ParametersNotSet", resourceCulture);
            }
        }
        
        public static string ParametersNotSpecified {
            get {
                return ResourceManager.GetString("ParametersNotSpecified", resourceCulture);
            }
        }
        
        public static string ParametersSettings {
            get {
                return ResourceManager.GetString("ParametersSettings", resourceCulture);
            }
        }
        
        public static string ParametersSpecified {
            get {
                return ResourceManager.GetString("ParametersSpecified", resourceCulture);
            }
        }
        
        public static string ParametersText {
            get {
                return ResourceManager.GetString("ParametersText", resourceCulture);
            }
        }
        
        public static string ParameterText {
            get {
                return ResourceManager.GetString("ParameterText", resourceCulture);
            }
        }
        
        public static string ParameterType {
            get {
                return ResourceManager.GetString("ParameterType", resourceCulture);
            }
        }
        
        public static string ParameterValueGeneratorCaption {
            get {
                return ResourceManager.GetString("ParameterValueGeneratorCaption", resourceCulture);
            }
        }
        
        public static string ParameterValuesList {
            get {
                return ResourceManager.GetString("ParameterValuesList", resourceCulture);
            }
        }
        
        public static string ParameterValueText {
            get {
                return ResourceManager.GetString("ParameterValueText", resourceCulture);
            }
        }
        
        public static string ParameterValueTextFormat {
            get {
                return ResourceManager.GetString("ParameterValueTextFormat", resourceCulture);
            }
        }
        
        public static string ParameterWithReferenceId {
            get {
                return ResourceManager.GetString("ParameterWithReferenceId", resourceCulture);
            }
        }
        
        public static string ParamsArgumentTypeNotEqualFourthArgumentType {
            get {
                return ResourceManager.GetString("ParamsArgumentTypeNotEqualFourthArgumentType", resourceCulture);
            }
        }
        
        public static string ParamsArgumentTypeNotEqualSecondArgumentType {
            get {
                return ResourceManager.GetString("ParamsArgumentTypeNotEqualSecondArgumentType", resourceCulture);
            }
        }
        
        public static string ParentComplexHierarchyLinksCaption {
            get {
                return ResourceManager.GetString("ParentComplexHierarchyLinksCaption", resourceCulture);
            }
        }
        
        public static string ParentDenotation {
            get {
                return ResourceManager.GetString("ParentDenotation", resourceCulture);
            }
        }
        
        public static string ParentHierarchyLinksText {
            get {
                return ResourceManager.GetString("ParentHierarchyLinksText", resourceCulture);
            }
        }
        
        public static string ParentId {
            get {
                return ResourceManager.GetString("ParentId", resourceCulture);
            }
        }
        
        public static string ParentObjectAccess {
            get {
                return ResourceManager.GetString("ParentObjectAccess", resourceCulture);
            }
        }
    }
}

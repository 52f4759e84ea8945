namespace SelroLia.DOCs.Resources.Strings {
    public partial class Texts {
        
        public static string DetailCompositionObject {
            get {
                return ResourceManager.GetString("DetailCompositionObject", resourceCulture);
            }
        }
        
        public static string DetailedDiffOfParameters {
            get {
                return ResourceManager.GetString("DetailedDiffOfParameters", resourceCulture);
            }
        }
        
        public static string DetailsText {
            get {
                return ResourceManager.GetString("DetailsText", resourceCulture);
            }
        }
        
        public static string DeterminaingLoadDataInterval {
            get {
                return ResourceManager.GetString("DeterminaingLoadDataInterval", resourceCulture);
            }
        }
        
        public static string DeveloperSet {
            get {
                return ResourceManager.GetString("DeveloperSet", resourceCulture);
            }
        }
        
        public static string DevelopmentLicense {
            get {
                return ResourceManager.GetString("DevelopmentLicense", resourceCulture);
            }
        }
        
        public static string DevelopmentSetLic {
            get {
                return ResourceManager.GetString("DevelopmentSetLic", resourceCulture);
            }
        }
        
        public static string DiagramControlSettingsHasValidationErrorText {
            get {
                return ResourceManager.GetString("DiagramControlSettingsHasValidationErrorText", resourceCulture);
            }
        }
        
        public static string DiagramControlValidatorBaseParameterNoParameterText {
            get {
                return ResourceManager.GetString("DiagramControlValidatorBaseParameterNoParameterText", resourceCulture);
            }
        }
        
        public static string DiagramControlValidatorBaseParameterNoTypeText {
            get {
                return ResourceManager.GetString("DiagramControlValidatorBaseParameterNoTypeText", resourceCulture);
            }
        }
        
        public static string DiagramControlValidatorIntegrationNotSupportedText {
            get {
                return ResourceManager.GetString("DiagramControlValidatorIntegrationNotSupportedText", resourceCulture);
            }
        }
        
        public static string DiagramControlValidatorIntegrationValueTypeNotSupportedText {
            get {
                return ResourceManager.GetString("DiagramControlValidatorIntegrationValueTypeNotSupportedText", resourceCulture);
            }
        }
        
        public static string DiagramControlValidatorNoDataSourceFormula {
            get {
                return ResourceManager.GetString("DiagramControlValidatorNoDataSourceFormula", resourceCulture);
            }
        }
        
        public static string DiagramControlValidatorNoSummaryAggregationGroupingFormula {
            get {
                return ResourceManager.GetString("DiagramControlValidatorNoSummaryAggregationGroupingFormula", resourceCulture);
            }
        }
        
        public static string DiagramControlValidatorNoSummaryAggregationParameterFormula {
            get {
                return ResourceManager.GetString("DiagramControlValidatorNoSummaryAggregationParameterFormula", resourceCulture);
            }
        }
        
        public static string DiagramControlValidatorNoSummaryAggregationPointsFormula {
            get {
                return ResourceManager.GetString("DiagramControlValidatorNoSummaryAggregationPointsFormula", resourceCulture);
            }
        }
        
        public static string DiagramControlValidatorSummaryGroupingNoInputTypeText {
            get {
                return ResourceManager.GetString("DiagramControlValidatorSummaryGroupingNoInputTypeText", resourceCulture);
            }
        }
        
        public static string DiagramControlValidatorSummaryGroupingNoOutputTypeText {
            get {
                return ResourceManager.GetString("DiagramControlValidatorSummaryGroupingNoOutputTypeText", resourceCulture);
            }
        }
        
        public static string DiagramControlValidatorSummaryGroupingNotMatchInputOutputTypeText {
            get {
                return ResourceManager.GetString("DiagramControlValidatorSummaryGroupingNotMatchInputOutputTypeText", resourceCulture);
            }
        }
        
        public static string DiagramControlValidatorSummaryGroupingNotSupportingInputTypeText {
            get {
                return ResourceManager.GetString("DiagramControlValidatorSummaryGroupingNotSupportingInputTypeText", resourceCulture);
            }
        }
        
        public static string DiagramControlValidatorSummaryGroupingNotSupportingOutputTypeText {
            get {
                return ResourceManager.GetString("DiagramControlValidatorSummaryGroupingNotSupportingOutputTypeText", resourceCulture);
            }
        }
        
        public static string DiagramDesignerAppName {
            get {
                return ResourceManager.GetString("DiagramDesignerAppName", resourceCulture);
            }
        }
        
        public static string DiagramElementsFormulaHintText {
            get {
                return ResourceManager.GetString("DiagramElementsFormulaHintText", resourceCulture);
            }
        }
        
        public static string DiagramLabelFormatStringTooltip {
            get {
                return ResourceManager.GetString("DiagramLabelFormatStringTooltip", resourceCulture);
            }
        }
        
        public static string DiagramLegendCheckbox {
            get {
                return ResourceManager.GetString("DiagramLegendCheckbox", resourceCulture);
            }
        }
        
        public static string DiagramLegendCheckBoxAndMarker {
            get {
                return ResourceManager.GetString("DiagramLegendCheckBoxAndMarker", resourceCulture);
            }
        }
        
        public static string DiagramLegendFormatTextTooltip {
            get {
                return ResourceManager.GetString("DiagramLegendFormatTextTooltip", resourceCulture);
            }
        }
        
        public static string DiagramLegendMarker {
            get {
                return ResourceManager.GetString("DiagramLegendMarker", resourceCulture);
            }
        }
        
        public static string DiagramLegendMarkerAndCheckBox {
            get {
                return ResourceManager.GetString("DiagramLegendMarkerAndCheckBox", resourceCulture);
            }
        }
        
        public static string DiagramLegendMarkerMode {
            get {
                return ResourceManager.GetString("DiagramLegendMarkerMode", resourceCulture);
            }
        }
        
        public static string DiagramLegendNone {
            get {
                return ResourceManager.GetString("DiagramLegendNone", resourceCulture);
            }
        }
        
        public static string DiagramPanelCaption {
            get {
                return ResourceManager.GetString("DiagramPanelCaption", resourceCulture);
            }
        }
        
        public static string DiagramPointsFormulaHintText {
            get {
                return ResourceManager.GetString("DiagramPointsFormulaHintText", resourceCulture);
            }
        }
        
        public static string DiagramSettingsText {
            get {
                return ResourceManager.GetString("DiagramSettingsText", resourceCulture);
            }
        }
        
        public static string DiagramText {
            get {
                return ResourceManager.GetString("DiagramText", resourceCulture);
            }
        }
        
        public static string DialogAssembly {
            get {
                return ResourceManager.GetString("DialogAssembly", resourceCulture);
            }
        }
        
        public static string DialogClass {
            get {
                return ResourceManager.GetString("DialogClass", resourceCulture);
            }
        }
        
        public static string DialogGroup {
            get {
                return ResourceManager.GetString("DialogGroup", resourceCulture);
            }
        }
        
        public static string DialogGroupRelatedDialogText {
            get {
                return ResourceManager.GetString("DialogGroupRelatedDialogText", resourceCulture);
            }
        }
        
        public static string DialogHasNativeData {
            get {
                return ResourceManager.GetString("DialogHasNativeData", resourceCulture);
            }
        }
        
        public static string DialogId {
            get {
                return ResourceManager.GetString("DialogId", resourceCulture);
            }
        }
        
        public static string DialogPage {
            get {
                return ResourceManager.GetString("DialogPage", resourceCulture);
            }
        }
        
        public static string DialogPageAccessTypeAllowedOnlyForPageUsers {
            get {
                return ResourceManager.GetString("DialogPageAccessTypeAllowedOnlyForPageUsers", resourceCulture);
            }
        }
        
        public static string DialogPageAccessTypeDeniedForPageUsers {
            get {
                return ResourceManager.GetString("DialogPageAccessTypeDeniedForPageUsers", resourceCulture);
            }
        }
        
        public static string DialogPageAssemblyClassName {
            get {
                return ResourceManager.GetString("DialogPageAssemblyClassName", resourceCulture);
            }
        }
        
        public static string DialogPageClientDefault {
            get {
                return ResourceManager.GetString("DialogPageClientDefault", resourceCulture);
            }
        }
        
        public static string DialogPageClientSelroLiaDOCs {
            get {
                return ResourceManager.GetString("DialogPageClientSelroLiaDOCs", resourceCulture);
            }
        }
        
        public static string DialogPageClientSelroLiaDOCsClient {
            get {
                return ResourceManager.GetString("DialogPageClientSelroLiaDOCsClient", resourceCulture);
            }
        }
        
        public static string DialogPageFilesFilterText {
            get {
                return ResourceManager.GetString("DialogPageFilesFilterText", resourceCulture);
            }
        }
        
        public static string DialogPageGeneratedForGroup {
            get {
                return ResourceManager.GetString("DialogPageGeneratedForGroup", resourceCulture);
            }
        }
        
        public static string DialogPageHidden {
            get {
                return ResourceManager.GetString("DialogPageHidden", resourceCulture);
            }
        }
        
        public static string DialogPages {
            get {
                return ResourceManager.GetString("DialogPages", resourceCulture);
            }
        }
        
        public static string DialogPageTypeExternal {
            get {
                return ResourceManager.GetString("DialogPageTypeExternal", resourceCulture);
            }
        }
        
        public static string DialogPageTypeSystem {
            get {
                return ResourceManager.GetString("DialogPageTypeSystem", resourceCulture);
            }
        }
        
        public static string DialogPageTypeUser {
            get {
                return ResourceManager.GetString("DialogPageTypeUser", resourceCulture);
            }
        }
        
        public static string DialogParameterGroup {
            get {
                return ResourceManager.GetString("DialogParameterGroup", resourceCulture);
            }
        }
        
        public static string DialogPropertiesText {
            get {
                return ResourceManager.GetString("DialogPropertiesText", resourceCulture);
            }
        }
        
        public static string DialogsCategoryNameText {
            get {
                return ResourceManager.GetString("DialogsCategoryNameText", resourceCulture);
            }
        }
        
        public static string DialogSelectionText {
            get {
                return ResourceManager.GetString("DialogSelectionText", resourceCulture);
            }
        }
        
        public static string DialogSizeText {
            get {
                return ResourceManager.GetString("DialogSizeText", resourceCulture);
            }
        }
        
        public static string DialogText {
            get {
                return ResourceManager.GetString("DialogText", resourceCulture);
            }
        }
        
        public static string DialogType {
            get {
                return ResourceManager.GetString("DialogType", resourceCulture);
            }
        }
        
        public static string DialogTypeWeb {
            get {
                return ResourceManager.GetString("DialogTypeWeb", resourceCulture);
            }
        }
        
        public static string DialogTypeWindows {
            get {
                return ResourceManager.GetString("DialogTypeWindows", resourceCulture);
            }
        }
        
        public static string Dictionary {
            get {
                return ResourceManager.GetString("Dictionary", resourceCulture);
            }
        }
        
        public static string DictionaryType {
            get {
                return ResourceManager.GetString("DictionaryType", resourceCulture);
            }
        }
        
        public static string Difference {
            get {
                return ResourceManager.GetString("Difference", resourceCulture);
            }
        }
        
        public static string DifferentApplicabilityIntervalsText {
            get {
                return ResourceManager.GetString("DifferentApplicabilityIntervalsText", resourceCulture);
            }
        }
        
        public static string DifferentApplicabilityText {
            get {
                return ResourceManager.GetString("DifferentApplicabilityText", resourceCulture);
            }
        }
        
        public static string DifferentFirstPageText {
            get {
                return ResourceManager.GetString("DifferentFirstPageText", resourceCulture);
            }
        }
        
        public static string DifferentLastPageText {
            get {
                return ResourceManager.GetString("DifferentLastPageText", resourceCulture);
            }
        }
        
        public static string DifferentProductsText {
            get {
                return ResourceManager.GetString("DifferentProductsText", resourceCulture);
            }
        }
        
        public static string DifferentTermsText {
            get {
                return ResourceManager.GetString("DifferentTermsText", resourceCulture);
            }
        }
        
        public static string DigitalStructureObjectRootForMapping {
            get {
                return ResourceManager.GetString("DigitalStructureObjectRootForMapping", resourceCulture);
            }
        }
        
        public static string DigitalSummaryType {
            get {
                return ResourceManager.GetString("DigitalSummaryType", resourceCulture);
            }
        }
        
        public static string DirectAccess {
            get {
                return ResourceManager.GetString("DirectAccess", resourceCulture);
            }
        }
        
        public static string DirectEntrancesCount {
            get {
                return ResourceManager.GetString("DirectEntrancesCount", resourceCulture);
            }
        }
        
        public static string Direction {
            get {
                return ResourceManager.GetString("Direction", resourceCulture);
            }
        }
        
        public static string DirectMappingText {
            get {
                return ResourceManager.GetString("DirectMappingText", resourceCulture);
            }
        }
        
        public static string DirectorSet {
            get {
                return ResourceManager.GetString("DirectorSet", resourceCulture);
            }
        }
        
        public static string DisabledText {
            get {
                return ResourceManager.GetString("DisabledText", resourceCulture);
            }
        }
        
        public static string DisableInstancesSupportCommand {
            get {
                return ResourceManager.GetString("DisableInstancesSupportCommand", resourceCulture);
            }
        }
        
        public static string DisableReferenceEventType {
            get {
                return ResourceManager.GetString("DisableReferenceEventType", resourceCulture);
            }
        }
        
        public static string DisableServerEventHandlersCommandHintText {
            get {
                return ResourceManager.GetString("DisableServerEventHandlersCommandHintText", resourceCulture);
            }
        }
        
        public static string DisableServerEventHandlersCommandText {
            get {
                return ResourceManager.GetString("DisableServerEventHandlersCommandText", resourceCulture);
            }
        }
        
        public static string DisableSharedWorkspaceCommandCaption {
            get {
                return ResourceManager.GetString("DisableSharedWorkspaceCommandCaption", resourceCulture);
            }
        }
        
        public static string DisableSharedWorkspaceCommandDescription {
            get {
                return ResourceManager.GetString("DisableSharedWorkspaceCommandDescription", resourceCulture);
            }
        }
        
        public static string DisableText {
            get {
                return ResourceManager.GetString("DisableText", resourceCulture);
            }
        }
        
        public static string Disclosure {
            get {
                return ResourceManager.GetString("Disclosure", resourceCulture);
            }
        }
        
        public static string DisconnectCommandText {
            get {
                return ResourceManager.GetString("DisconnectCommandText", resourceCulture);
            }
        }
        
        public static string DisconnectPage {
            get {
                return ResourceManager.GetString("DisconnectPage", resourceCulture);
            }
        }
        
        public static string DisconnectStage {
            get {
                return ResourceManager.GetString("DisconnectStage", resourceCulture);
            }
        }
        
        public static string DisconnectStageDlgDescritption {
            get {
                return ResourceManager.GetString("DisconnectStageDlgDescritption", resourceCulture);
            }
        }
        
        public static string DisconnectStageTransitionDlgDescription {
            get {
                return ResourceManager.GetString("DisconnectStageTransitionDlgDescription", resourceCulture);
            }
        }
        
        public static string DisconnectUser {
            get {
                return ResourceManager.GetString("DisconnectUser", resourceCulture);
            }
        }
        
        public static string DispersionText {
            get {
                return ResourceManager.GetString("DispersionText", resourceCulture);
            }
        }
        
        public static string DisplayCharacteristicsSettings {
            get {
                return ResourceManager.GetString("DisplayCharacteristicsSettings", resourceCulture);
            }
        }
        
        public static string DisplayCreateObjectButtonAttribute {
            get {
                return ResourceManager.GetString("DisplayCreateObjectButtonAttribute", resourceCulture);
            }
        }
        
        public static string DisplayingText {
            get {
                return ResourceManager.GetString("DisplayingText", resourceCulture);
            }
        }
        
        public static string DisplayNameActionAttribute {
            get {
                return ResourceManager.GetString("DisplayNameActionAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameActionType {
            get {
                return ResourceManager.GetString("DisplayNameActionType", resourceCulture);
            }
        }
        
        public static string DisplayNameAllowClear {
            get {
                return ResourceManager.GetString("DisplayNameAllowClear", resourceCulture);
            }
        }
        
        public static string DisplayNameAllowContextMenuAttribute {
            get {
                return ResourceManager.GetString("DisplayNameAllowContextMenuAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameAllowedClasses {
            get {
                return ResourceManager.GetString("DisplayNameAllowedClasses", resourceCulture);
            }
        }
        
        public static string DisplayNameAllowHorizontalSizingAttribute {
            get {
                return ResourceManager.GetString("DisplayNameAllowHorizontalSizingAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameAllowSelectFromDialog {
            get {
                return ResourceManager.GetString("DisplayNameAllowSelectFromDialog", resourceCulture);
            }
        }
        
        public static string DisplayNameAllowVerticalSizingAttribute {
            get {
                return ResourceManager.GetString("DisplayNameAllowVerticalSizingAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameAlwaisEnabled {
            get {
                return ResourceManager.GetString("DisplayNameAlwaisEnabled", resourceCulture);
            }
        }
        
        public static string DisplayNameAlwaysShowCreateCommand {
            get {
                return ResourceManager.GetString("DisplayNameAlwaysShowCreateCommand", resourceCulture);
            }
        }
        
        public static string DisplayNameAsyncModeSupported {
            get {
                return ResourceManager.GetString("DisplayNameAsyncModeSupported", resourceCulture);
            }
        }
        
        public static string DisplayNameAutoCompleteInSimpleListAttribute {
            get {
                return ResourceManager.GetString("DisplayNameAutoCompleteInSimpleListAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameAutoConnectAttribute {
            get {
                return ResourceManager.GetString("DisplayNameAutoConnectAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameAutoPreviewAttribute {
            get {
                return ResourceManager.GetString("DisplayNameAutoPreviewAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameAvailableLinksAttribute {
            get {
                return ResourceManager.GetString("DisplayNameAvailableLinksAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameAvailableReportsAttribute {
            get {
                return ResourceManager.GetString("DisplayNameAvailableReportsAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameBackgroundColorAttribute {
            get {
                return ResourceManager.GetString("DisplayNameBackgroundColorAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameBorderStyleAttribute {
            get {
                return ResourceManager.GetString("DisplayNameBorderStyleAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameButtonLocationAttribute {
            get {
                return ResourceManager.GetString("DisplayNameButtonLocationAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameButtonTypeAttribute {
            get {
                return ResourceManager.GetString("DisplayNameButtonTypeAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameCanUseNotExistValues {
            get {
                return ResourceManager.GetString("DisplayNameCanUseNotExistValues", resourceCulture);
            }
        }
        
        public static string DisplayNameCatalogAttribute {
            get {
                return ResourceManager.GetString("DisplayNameCatalogAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameCatalogFolderAttribute {
            get {
                return ResourceManager.GetString("DisplayNameCatalogFolderAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameClassifierAttribute {
            get {
                return ResourceManager.GetString("DisplayNameClassifierAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameClassifierParameterAttribute {
            get {
                return ResourceManager.GetString("DisplayNameClassifierParameterAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameClassObjectAttribute {
            get {
                return ResourceManager.GetString("DisplayNameClassObjectAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameClearLinkAction {
            get {
                return ResourceManager.GetString("DisplayNameClearLinkAction", resourceCulture);
            }
        }
        
        public static string DisplayNameConformityParameters {
            get {
                return ResourceManager.GetString("DisplayNameConformityParameters", resourceCulture);
            }
        }
        
        public static string DisplayNameConnectToDocsAttribute {
            get {
                return ResourceManager.GetString("DisplayNameConnectToDocsAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameContentsAttribute {
            get {
                return ResourceManager.GetString("DisplayNameContentsAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameContextAttribute {
            get {
                return ResourceManager.GetString("DisplayNameContextAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameControlAttribute {
            get {
                return ResourceManager.GetString("DisplayNameControlAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameControlNameAttribute {
            get {
                return ResourceManager.GetString("DisplayNameControlNameAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameControlPropertiesAttribute {
            get {
                return ResourceManager.GetString("DisplayNameControlPropertiesAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameControlsAttribute {
            get {
                return ResourceManager.GetString("DisplayNameControlsAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameControlTypeAttribute {
            get {
                return ResourceManager.GetString("DisplayNameControlTypeAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameDatabaseNameAttribute {
            get {
                return ResourceManager.GetString("DisplayNameDatabaseNameAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameDatabaseTableNameAttribute {
            get {
                return ResourceManager.GetString("DisplayNameDatabaseTableNameAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameDataModelAttribute {
            get {
                return ResourceManager.GetString("DisplayNameDataModelAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameDataSource {
            get {
                return ResourceManager.GetString("DisplayNameDataSource", resourceCulture);
            }
        }
        
        public static string DisplayNameDefaultFontAttribute {
            get {
                return ResourceManager.GetString("DisplayNameDefaultFontAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameDisableFilterInDialog {
            get {
                return ResourceManager.GetString("DisplayNameDisableFilterInDialog", resourceCulture);
            }
        }
        
        public static string DisplayNameDisableFilterWhenLinkFilled {
            get {
                return ResourceManager.GetString("DisplayNameDisableFilterWhenLinkFilled", resourceCulture);
            }
        }
        
        public static string DisplayNameDisplayFormatAttribute {
            get {
                return ResourceManager.GetString("DisplayNameDisplayFormatAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameDistanceFromButtonsToTextAttribute {
            get {
                return ResourceManager.GetString("DisplayNameDistanceFromButtonsToTextAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameDistanceToControlAttribute {
            get {
                return ResourceManager.GetString("DisplayNameDistanceToControlAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameDllClassNameAttribute {
            get {
                return ResourceManager.GetString("DisplayNameDllClassNameAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameDllFileFromReferenceAttribute {
            get {
                return ResourceManager.GetString("DisplayNameDllFileFromReferenceAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameDllFileNameAttribute {
            get {
                return ResourceManager.GetString("DisplayNameDllFileNameAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameDllViewModelClassNameAttribute {
            get {
                return ResourceManager.GetString("DisplayNameDllViewModelClassNameAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameEditFormatAttribute {
            get {
                return ResourceManager.GetString("DisplayNameEditFormatAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameEditingIfYouCanAttribute {
            get {
                return ResourceManager.GetString("DisplayNameEditingIfYouCanAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameExpandedAttribute {
            get {
                return ResourceManager.GetString("DisplayNameExpandedAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameFilterAttribute {
            get {
                return ResourceManager.GetString("DisplayNameFilterAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameFontAttribute {
            get {
                return ResourceManager.GetString("DisplayNameFontAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameFontColorAttribute {
            get {
                return ResourceManager.GetString("DisplayNameFontColorAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameFontSize {
            get {
                return ResourceManager.GetString("DisplayNameFontSize", resourceCulture);
            }
        }
        
        public static string DisplayNameFormatAttribute {
            get {
                return ResourceManager.GetString("DisplayNameFormatAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameFormulaAttribute {
            get {
                return ResourceManager.GetString("DisplayNameFormulaAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameFullControlOverValueAttribute {
            get {
                return ResourceManager.GetString("DisplayNameFullControlOverValueAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameFullPathAttribute {
            get {
                return ResourceManager.GetString("DisplayNameFullPathAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameGanttSettingNameAttribute {
            get {
                return ResourceManager.GetString("DisplayNameGanttSettingNameAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameGlobalParameter {
            get {
                return ResourceManager.GetString("DisplayNameGlobalParameter", resourceCulture);
            }
        }
        
        public static string DisplayNameGroupOrientationAttribute {
            get {
                return ResourceManager.GetString("DisplayNameGroupOrientationAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameHorizontalAttribute {
            get {
                return ResourceManager.GetString("DisplayNameHorizontalAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameHorizontalTextAlignmentButtonsAttribute {
            get {
                return ResourceManager.GetString("DisplayNameHorizontalTextAlignmentButtonsAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameHtmlFileNameAttribute {
            get {
                return ResourceManager.GetString("DisplayNameHtmlFileNameAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameIconAttribute {
            get {
                return ResourceManager.GetString("DisplayNameIconAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameImageAlignmentAttribute {
            get {
                return ResourceManager.GetString("DisplayNameImageAlignmentAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameImageAttribute {
            get {
                return ResourceManager.GetString("DisplayNameImageAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameImageSizeAttribute {
            get {
                return ResourceManager.GetString("DisplayNameImageSizeAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameIsRequiredAttribute {
            get {
                return ResourceManager.GetString("DisplayNameIsRequiredAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameIsTabStop {
            get {
                return ResourceManager.GetString("DisplayNameIsTabStop", resourceCulture);
            }
        }
        
        public static string DisplayNameItemSpaceAttribute {
            get {
                return ResourceManager.GetString("DisplayNameItemSpaceAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameKnowledgeBaseObject {
            get {
                return ResourceManager.GetString("DisplayNameKnowledgeBaseObject", resourceCulture);
            }
        }
        
        public static string DisplayNameKnowledgeShowResultView {
            get {
                return ResourceManager.GetString("DisplayNameKnowledgeShowResultView", resourceCulture);
            }
        }
        
        public static string DisplayNameLinkAttribute {
            get {
                return ResourceManager.GetString("DisplayNameLinkAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameLinkToAttach {
            get {
                return ResourceManager.GetString("DisplayNameLinkToAttach", resourceCulture);
            }
        }
        
        public static string DisplayNameLinkToFilesAttribute {
            get {
                return ResourceManager.GetString("DisplayNameLinkToFilesAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameLinkToObjectAttribute {
            get {
                return ResourceManager.GetString("DisplayNameLinkToObjectAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameMacroHandlerAttribute {
            get {
                return ResourceManager.GetString("DisplayNameMacroHandlerAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameMacroHandlerMethodAttribute {
            get {
                return ResourceManager.GetString("DisplayNameMacroHandlerMethodAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameMacros {
            get {
                return ResourceManager.GetString("DisplayNameMacros", resourceCulture);
            }
        }
        
        public static string DisplayNameMailFolderTypeAttribute {
            get {
                return ResourceManager.GetString("DisplayNameMailFolderTypeAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameMailItemsTypeAttribute {
            get {
                return ResourceManager.GetString("DisplayNameMailItemsTypeAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameMailSettingAttribute {
            get {
                return ResourceManager.GetString("DisplayNameMailSettingAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameMailUsersTypeAttribute {
            get {
                return ResourceManager.GetString("DisplayNameMailUsersTypeAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameMargingAttribute {
            get {
                return ResourceManager.GetString("DisplayNameMargingAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameMaxObjectCount {
            get {
                return ResourceManager.GetString("DisplayNameMaxObjectCount", resourceCulture);
            }
        }
        
        public static string DisplayNameMethod {
            get {
                return ResourceManager.GetString("DisplayNameMethod", resourceCulture);
            }
        }
        
        public static string DisplayNameMinimalSizeAttribute {
            get {
                return ResourceManager.GetString("DisplayNameMinimalSizeAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameMultilineAttribute {
            get {
                return ResourceManager.GetString("DisplayNameMultilineAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameMultilineTabsAttribute {
            get {
                return ResourceManager.GetString("DisplayNameMultilineTabsAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameMultipleSelect {
            get {
                return ResourceManager.GetString("DisplayNameMultipleSelect", resourceCulture);
            }
        }
        
        public static string DisplayNameNullableAttribute {
            get {
                return ResourceManager.GetString("DisplayNameNullableAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameObjectsListAttribute {
            get {
                return ResourceManager.GetString("DisplayNameObjectsListAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameObjectSource {
            get {
                return ResourceManager.GetString("DisplayNameObjectSource", resourceCulture);
            }
        }
        
        public static string DisplayNameOneToManyAttribute {
            get {
                return ResourceManager.GetString("DisplayNameOneToManyAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNameOneToOneAttribute {
            get {
                return ResourceManager.GetString("DisplayNameOneToOneAttribute", resourceCulture);
            }
        }
        
        public static string DisplayNamePaddingAttribute {
            get {
                return ResourceManager.GetString("DisplayNamePaddingAttribute", resourceCulture);
            }
        }
    }
}

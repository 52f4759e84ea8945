namespace SelroLia.DOCs.Resources.Strings {
    using System;
    
    
    public partial class Texts {
        
        public static string GetArrayLengthText {
            get {
                return ResourceManager.GetString("GetArrayLengthText", resourceCulture);
            }
        }
        
        public static string GetCatalogFromFolderText {
            get {
                return ResourceManager.GetString("GetCatalogFromFolderText", resourceCulture);
            }
        }
        
        public static string GetCatalogFromFolderTooltip {
            get {
                return ResourceManager.GetString("GetCatalogFromFolderTooltip", resourceCulture);
            }
        }
        
        public static string GetCatalogIconTooltip {
            get {
                return ResourceManager.GetString("GetCatalogIconTooltip", resourceCulture);
            }
        }
        
        public static string GetCatalogNameTooltip {
            get {
                return ResourceManager.GetString("GetCatalogNameTooltip", resourceCulture);
            }
        }
        
        public static string GetCatalogsFromReferenceObjectText {
            get {
                return ResourceManager.GetString("GetCatalogsFromReferenceObjectText", resourceCulture);
            }
        }
        
        public static string GetCatalogsFromReferenceObjectTooltip {
            get {
                return ResourceManager.GetString("GetCatalogsFromReferenceObjectTooltip", resourceCulture);
            }
        }
        
        public static string GetCatalogsFromReferenceText {
            get {
                return ResourceManager.GetString("GetCatalogsFromReferenceText", resourceCulture);
            }
        }
        
        public static string GetCatalogsFromReferenceTooltip {
            get {
                return ResourceManager.GetString("GetCatalogsFromReferenceTooltip", resourceCulture);
            }
        }
        
        public static string GetChildrenCatalogFoldersText {
            get {
                return ResourceManager.GetString("GetChildrenCatalogFoldersText", resourceCulture);
            }
        }
        
        public static string GetChildrenCatalogFoldersTooltip {
            get {
                return ResourceManager.GetString("GetChildrenCatalogFoldersTooltip", resourceCulture);
            }
        }
        
        public static string GetClassFromReferenceObjectOperatorTexts {
            get {
                return ResourceManager.GetString("GetClassFromReferenceObjectOperatorTexts", resourceCulture);
            }
        }
        
        public static string GetClassFromReferenceObjectOperatorTooltipTexts {
            get {
                return ResourceManager.GetString("GetClassFromReferenceObjectOperatorTooltipTexts", resourceCulture);
            }
        }
        
        public static string GetFieldValueInputDialogText {
            get {
                return ResourceManager.GetString("GetFieldValueInputDialogText", resourceCulture);
            }
        }
        
        public static string GetFilterVariableValueText {
            get {
                return ResourceManager.GetString("GetFilterVariableValueText", resourceCulture);
            }
        }
        
        public static string GetFromArrayByIndexOperatorUniTooltip {
            get {
                return ResourceManager.GetString("GetFromArrayByIndexOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string GetFromArrayByIndexText {
            get {
                return ResourceManager.GetString("GetFromArrayByIndexText", resourceCulture);
            }
        }
        
        public static string GetGlobalParameterValueText {
            get {
                return ResourceManager.GetString("GetGlobalParameterValueText", resourceCulture);
            }
        }
        
        public static string GetHeadRevisionMenuCaption {
            get {
                return ResourceManager.GetString("GetHeadRevisionMenuCaption", resourceCulture);
            }
        }
        
        public static string GetHeadRevisionMenuHint {
            get {
                return ResourceManager.GetString("GetHeadRevisionMenuHint", resourceCulture);
            }
        }
        
        public static string GetHierarchyLinkPropertyText {
            get {
                return ResourceManager.GetString("GetHierarchyLinkPropertyText", resourceCulture);
            }
        }
        
        public static string GetHierarchyLinkText {
            get {
                return ResourceManager.GetString("GetHierarchyLinkText", resourceCulture);
            }
        }
        
        public static string GetIconFromClassOperatorTexts {
            get {
                return ResourceManager.GetString("GetIconFromClassOperatorTexts", resourceCulture);
            }
        }
        
        public static string GetIconFromClassOperatorTooltipTexts {
            get {
                return ResourceManager.GetString("GetIconFromClassOperatorTooltipTexts", resourceCulture);
            }
        }
        
        public static string GetIntervalEndOperatorUniTooltip {
            get {
                return ResourceManager.GetString("GetIntervalEndOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string GetIntervalEndText {
            get {
                return ResourceManager.GetString("GetIntervalEndText", resourceCulture);
            }
        }
        
        public static string GetIntervalLengthOperatorUniTooltip {
            get {
                return ResourceManager.GetString("GetIntervalLengthOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string GetIntervalLengthText {
            get {
                return ResourceManager.GetString("GetIntervalLengthText", resourceCulture);
            }
        }
        
        public static string GetIntervalMiddleOperatorUniTooltip {
            get {
                return ResourceManager.GetString("GetIntervalMiddleOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string GetIntervalMiddleText {
            get {
                return ResourceManager.GetString("GetIntervalMiddleText", resourceCulture);
            }
        }
        
        public static string GetIntervalStartOperatorUniTooltip {
            get {
                return ResourceManager.GetString("GetIntervalStartOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string GetIntervalStartText {
            get {
                return ResourceManager.GetString("GetIntervalStartText", resourceCulture);
            }
        }
        
        public static string GetMacroMethod {
            get {
                return ResourceManager.GetString("GetMacroMethod", resourceCulture);
            }
        }
        
        public static string GetMethodParameterText {
            get {
                return ResourceManager.GetString("GetMethodParameterText", resourceCulture);
            }
        }
        
        public static string GetObjectPropertyText {
            get {
                return ResourceManager.GetString("GetObjectPropertyText", resourceCulture);
            }
        }
        
        public static string GetObjectText {
            get {
                return ResourceManager.GetString("GetObjectText", resourceCulture);
            }
        }
        
        public static string GetParameterValueListNameText {
            get {
                return ResourceManager.GetString("GetParameterValueListNameText", resourceCulture);
            }
        }
        
        public static string GetParameterValueListText {
            get {
                return ResourceManager.GetString("GetParameterValueListText", resourceCulture);
            }
        }
        
        public static string GetParameterValueText {
            get {
                return ResourceManager.GetString("GetParameterValueText", resourceCulture);
            }
        }
        
        public static string GetParentCatalogFolderText {
            get {
                return ResourceManager.GetString("GetParentCatalogFolderText", resourceCulture);
            }
        }
        
        public static string GetParentCatalogFolderTooltip {
            get {
                return ResourceManager.GetString("GetParentCatalogFolderTooltip", resourceCulture);
            }
        }
        
        public static string GetRangeText {
            get {
                return ResourceManager.GetString("GetRangeText", resourceCulture);
            }
        }
        
        public static string GetReferenceCatalogFromReferenceText {
            get {
                return ResourceManager.GetString("GetReferenceCatalogFromReferenceText", resourceCulture);
            }
        }
        
        public static string GetReferenceObjectsFromCatalogText {
            get {
                return ResourceManager.GetString("GetReferenceObjectsFromCatalogText", resourceCulture);
            }
        }
        
        public static string GetReferenceObjectsFromCatalogTooltip {
            get {
                return ResourceManager.GetString("GetReferenceObjectsFromCatalogTooltip", resourceCulture);
            }
        }
        
        public static string GetReferencePropertyText {
            get {
                return ResourceManager.GetString("GetReferencePropertyText", resourceCulture);
            }
        }
        
        public static string GetSignaturePropertyText {
            get {
                return ResourceManager.GetString("GetSignaturePropertyText", resourceCulture);
            }
        }
        
        public static string GetSignaturesText {
            get {
                return ResourceManager.GetString("GetSignaturesText", resourceCulture);
            }
        }
        
        public static string GetText {
            get {
                return ResourceManager.GetString("GetText", resourceCulture);
            }
        }
        
        public static string GetTupleItemOperatorUniTooltip {
            get {
                return ResourceManager.GetString("GetTupleItemOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string GetTupleItemText {
            get {
                return ResourceManager.GetString("GetTupleItemText", resourceCulture);
            }
        }
        
        public static string GetValuesListText {
            get {
                return ResourceManager.GetString("GetValuesListText", resourceCulture);
            }
        }
        
        public static string GetVariableHierarchyLinkText {
            get {
                return ResourceManager.GetString("GetVariableHierarchyLinkText", resourceCulture);
            }
        }
        
        public static string GetVariableObjectText {
            get {
                return ResourceManager.GetString("GetVariableObjectText", resourceCulture);
            }
        }
        
        public static string GetVariableValueText {
            get {
                return ResourceManager.GetString("GetVariableValueText", resourceCulture);
            }
        }
        
        public static string GlareModelTypeText {
            get {
                return ResourceManager.GetString("GlareModelTypeText", resourceCulture);
            }
        }
        
        public static string GlassCylinderModelTypeText {
            get {
                return ResourceManager.GetString("GlassCylinderModelTypeText", resourceCulture);
            }
        }
        
        public static string GlassModelTypeText {
            get {
                return ResourceManager.GetString("GlassModelTypeText", resourceCulture);
            }
        }
        
        public static string GlobalOrderingText {
            get {
                return ResourceManager.GetString("GlobalOrderingText", resourceCulture);
            }
        }
        
        public static string GlobalParameterText {
            get {
                return ResourceManager.GetString("GlobalParameterText", resourceCulture);
            }
        }
        
        public static string GlossyModelTypeText {
            get {
                return ResourceManager.GetString("GlossyModelTypeText", resourceCulture);
            }
        }
        
        public static string GoDownToLevel {
            get {
                return ResourceManager.GetString("GoDownToLevel", resourceCulture);
            }
        }
        
        public static string GoToChangelistMenuCaption {
            get {
                return ResourceManager.GetString("GoToChangelistMenuCaption", resourceCulture);
            }
        }
        
        public static string GoToComparisonCommandCaption {
            get {
                return ResourceManager.GetString("GoToComparisonCommandCaption", resourceCulture);
            }
        }
        
        public static string GoToDate {
            get {
                return ResourceManager.GetString("GoToDate", resourceCulture);
            }
        }
        
        public static string GoToDateCommandDialogToLabel {
            get {
                return ResourceManager.GetString("GoToDateCommandDialogToLabel", resourceCulture);
            }
        }
        
        public static string GotoDateDialogAvailableRangeText {
            get {
                return ResourceManager.GetString("GotoDateDialogAvailableRangeText", resourceCulture);
            }
        }
        
        public static string GoToDateDialogFromText {
            get {
                return ResourceManager.GetString("GoToDateDialogFromText", resourceCulture);
            }
        }
        
        public static string GoTodateDialogToText {
            get {
                return ResourceManager.GetString("GoTodateDialogToText", resourceCulture);
            }
        }
        
        public static string GoToFirstElementMenuCaption {
            get {
                return ResourceManager.GetString("GoToFirstElementMenuCaption", resourceCulture);
            }
        }
        
        public static string GoToInfoObjectMenuCaption {
            get {
                return ResourceManager.GetString("GoToInfoObjectMenuCaption", resourceCulture);
            }
        }
        
        public static string GoToLinkedObject {
            get {
                return ResourceManager.GetString("GoToLinkedObject", resourceCulture);
            }
        }
        
        public static string GoToLinkedReference {
            get {
                return ResourceManager.GetString("GoToLinkedReference", resourceCulture);
            }
        }
        
        public static string GoToNomenclatureObjectCommandText {
            get {
                return ResourceManager.GetString("GoToNomenclatureObjectCommandText", resourceCulture);
            }
        }
        
        public static string GoToObjectMenuCaption {
            get {
                return ResourceManager.GetString("GoToObjectMenuCaption", resourceCulture);
            }
        }
        
        public static string GoToProductsComparison {
            get {
                return ResourceManager.GetString("GoToProductsComparison", resourceCulture);
            }
        }
        
        public static string GoToProjectMenuCaption {
            get {
                return ResourceManager.GetString("GoToProjectMenuCaption", resourceCulture);
            }
        }
        
        public static string GoToSourceObjectCommandCaption {
            get {
                return ResourceManager.GetString("GoToSourceObjectCommandCaption", resourceCulture);
            }
        }
        
        public static string GoToSpecificationRequirements {
            get {
                return ResourceManager.GetString("GoToSpecificationRequirements", resourceCulture);
            }
        }
        
        public static string GoToTaskMenuCaption {
            get {
                return ResourceManager.GetString("GoToTaskMenuCaption", resourceCulture);
            }
        }
        
        public static string GoToToday {
            get {
                return ResourceManager.GetString("GoToToday", resourceCulture);
            }
        }
        
        public static string GoToWorkflowMenuCaption {
            get {
                return ResourceManager.GetString("GoToWorkflowMenuCaption", resourceCulture);
            }
        }
        
        public static string GradientModelTypeText {
            get {
                return ResourceManager.GetString("GradientModelTypeText", resourceCulture);
            }
        }
        
        public static string Grammar {
            get {
                return ResourceManager.GetString("Grammar", resourceCulture);
            }
        }
        
        public static string GraphicSettings {
            get {
                return ResourceManager.GetString("GraphicSettings", resourceCulture);
            }
        }
        
        public static string GreeceAlphabet {
            get {
                return ResourceManager.GetString("GreeceAlphabet", resourceCulture);
            }
        }
        
        public static string GridLinesMinorText {
            get {
                return ResourceManager.GetString("GridLinesMinorText", resourceCulture);
            }
        }
        
        public static string GridLinesText {
            get {
                return ResourceManager.GetString("GridLinesText", resourceCulture);
            }
        }
        
        public static string GridMenuCaption {
            get {
                return ResourceManager.GetString("GridMenuCaption", resourceCulture);
            }
        }
        
        public static string GridSettings {
            get {
                return ResourceManager.GetString("GridSettings", resourceCulture);
            }
        }
        
        public static string Group {
            get {
                return ResourceManager.GetString("Group", resourceCulture);
            }
        }
        
        public static string GroupBindModeGroupOperatorUnipathTooltipText {
            get {
                return ResourceManager.GetString("GroupBindModeGroupOperatorUnipathTooltipText", resourceCulture);
            }
        }
        
        public static string GroupBindModeText {
            get {
                return ResourceManager.GetString("GroupBindModeText", resourceCulture);
            }
        }
        
        public static string GroupBindModeTypeText {
            get {
                return ResourceManager.GetString("GroupBindModeTypeText", resourceCulture);
            }
        }
        
        public static string GroupBindModeTypeUniTooltip {
            get {
                return ResourceManager.GetString("GroupBindModeTypeUniTooltip", resourceCulture);
            }
        }
        
        public static string GroupBoundText {
            get {
                return ResourceManager.GetString("GroupBoundText", resourceCulture);
            }
        }
        
        public static string GroupByThisColumn {
            get {
                return ResourceManager.GetString("GroupByThisColumn", resourceCulture);
            }
        }
        
        public static string GroupContatinsParameterException {
            get {
                return ResourceManager.GetString("GroupContatinsParameterException", resourceCulture);
            }
        }
        
        public static string GroupFormulaText {
            get {
                return ResourceManager.GetString("GroupFormulaText", resourceCulture);
            }
        }
        
        public static string GroupId {
            get {
                return ResourceManager.GetString("GroupId", resourceCulture);
            }
        }
        
        public static string Grouping {
            get {
                return ResourceManager.GetString("Grouping", resourceCulture);
            }
        }
        
        public static string GroupingText {
            get {
                return ResourceManager.GetString("GroupingText", resourceCulture);
            }
        }
        
        public static string GroupItemOperatorUniTooltip {
            get {
                return ResourceManager.GetString("GroupItemOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string GroupItemText {
            get {
                return ResourceManager.GetString("GroupItemText", resourceCulture);
            }
        }
        
        public static string GroupLinks {
            get {
                return ResourceManager.GetString("GroupLinks", resourceCulture);
            }
        }
        
        public static string GroupList {
            get {
                return ResourceManager.GetString("GroupList", resourceCulture);
            }
        }
        
        public static string GroupNotSupportConfigurationFilterText {
            get {
                return ResourceManager.GetString("GroupNotSupportConfigurationFilterText", resourceCulture);
            }
        }
        
        public static string GroupPropertiesText {
            get {
                return ResourceManager.GetString("GroupPropertiesText", resourceCulture);
            }
        }
        
        public static string GroupSidEditCaption {
            get {
                return ResourceManager.GetString("GroupSidEditCaption", resourceCulture);
            }
        }
        
        public static string GroupStepText {
            get {
                return ResourceManager.GetString("GroupStepText", resourceCulture);
            }
        }
        
        public static string GroupsToDelete {
            get {
                return ResourceManager.GetString("GroupsToDelete", resourceCulture);
            }
        }

        public static string GroupTermsMenuCaption {
            get {
                return ResourceManager.GetString("GroupTermsMenuCaption", resourceCulture);
            }
        }

        public static string GroupTermsMenuHint {
            get {
                return ResourceManager.GetString("GroupTermsMenuHint", resourceCulture);
            }
        }

        public static string GroupTypeText {
            get {
                return ResourceManager.GetString("GroupTypeText", resourceCulture);
            }
        }
        
        public static string Guid {
            get {
                return ResourceManager.GetString("Guid", resourceCulture);
            }
        }
        
        public static string GuidParameterEditControlName {
            get {
                return ResourceManager.GetString("GuidParameterEditControlName", resourceCulture);
            }
        }
        
        public static string GuidParameterEditDescriptionText {
            get {
                return ResourceManager.GetString("GuidParameterEditDescriptionText", resourceCulture);
            }
        }
        
        public static string GUIDTextField {
            get {
                return ResourceManager.GetString("GUIDTextField", resourceCulture);
            }
        }
        
        public static string HandleChildrenEventsText {
            get {
                return ResourceManager.GetString("HandleChildrenEventsText", resourceCulture);
            }
        }
        
        public static string HandleParametersEventsText {
            get {
                return ResourceManager.GetString("HandleParametersEventsText", resourceCulture);
            }
        }
        
        public static string HandlerColumnCaption {
            get {
                return ResourceManager.GetString("HandlerColumnCaption", resourceCulture);
            }
        }
        
        public static string HandlerPageText {
            get {
                return ResourceManager.GetString("HandlerPageText", resourceCulture);
            }
        }
        
        public static string HandlerText {
            get {
                return ResourceManager.GetString("HandlerText", resourceCulture);
            }
        }
        
        public static string HasAccessTimeLimit {
            get {
                return ResourceManager.GetString("HasAccessTimeLimit", resourceCulture);
            }
        }
        
        public static string HasChildrenText {
            get {
                return ResourceManager.GetString("HasChildrenText", resourceCulture);
            }
        }
        
        public static string HasDigitalSignature {
            get {
                return ResourceManager.GetString("HasDigitalSignature", resourceCulture);
            }
        }
        
        public static string HasIcon {
            get {
                return ResourceManager.GetString("HasIcon", resourceCulture);
            }
        }
        
        public static string HaspIdText {
            get {
                return ResourceManager.GetString("HaspIdText", resourceCulture);
            }
        }
        
        public static string HasSubfoldersText {
            get {
                return ResourceManager.GetString("HasSubfoldersText", resourceCulture);
            }
        }
        
        public static string HeaderColor {
            get {
                return ResourceManager.GetString("HeaderColor", resourceCulture);
            }
        }
        
        public static string HeaderCurrentColor {
            get {
                return ResourceManager.GetString("HeaderCurrentColor", resourceCulture);
            }
        }
        
        public static string HeaderFont {
            get {
                return ResourceManager.GetString("HeaderFont", resourceCulture);
            }
        }
        
        public static string HeaderStepText {
            get {
                return ResourceManager.GetString("HeaderStepText", resourceCulture);
            }
        }
        
        public static string HeaderText {
            get {
                return ResourceManager.GetString("HeaderText", resourceCulture);
            }
        }
        
        public static string Heading1StyleName {
            get {
                return ResourceManager.GetString("Heading1StyleName", resourceCulture);
            }
        }
        
        public static string Heading2StyleName {
            get {
                return ResourceManager.GetString("Heading2StyleName", resourceCulture);
            }
        }
        
        public static string Heading3StyleName {
            get {
                return ResourceManager.GetString("Heading3StyleName", resourceCulture);
            }
        }
        
        public static string HeightAlignment {
            get {
                return ResourceManager.GetString("HeightAlignment", resourceCulture);
            }
        }
        
        public static string HeightText {
            get {
                return ResourceManager.GetString("HeightText", resourceCulture);
            }
        }
        
        public static string HelpManuCaption {
            get {
                return ResourceManager.GetString("HelpManuCaption", resourceCulture);
            }
        }
        
        public static string HexagonModelTypeText {
            get {
                return ResourceManager.GetString("HexagonModelTypeText", resourceCulture);
            }
        }
        
        public static string HiddenCalendarCategories {
            get {
                return ResourceManager.GetString("HiddenCalendarCategories", resourceCulture);
            }
        }
        
        public static string HiddenClass {
            get {
                return ResourceManager.GetString("HiddenClass", resourceCulture);
            }
        }
        
        public static string Hide {
            get {
                return ResourceManager.GetString("Hide", resourceCulture);
            }
        }
        
        public static string HideCommandsText {
            get {
                return ResourceManager.GetString("HideCommandsText", resourceCulture);
            }
        }
        
        public static string HideEmptyFoldersMenuCaption {
            get {
                return ResourceManager.GetString("HideEmptyFoldersMenuCaption", resourceCulture);
            }
        }
        
        public static string HideExcludedObjects {
            get {
                return ResourceManager.GetString("HideExcludedObjects", resourceCulture);
            }
        }
        
        public static string HideMappedInstances {
            get {
                return ResourceManager.GetString("HideMappedInstances", resourceCulture);
            }
        }
        
        public static string HideNavigationMenu {
            get {
                return ResourceManager.GetString("HideNavigationMenu", resourceCulture);
            }
        }
        
        public static string HideReferences {
            get {
                return ResourceManager.GetString("HideReferences", resourceCulture);
            }
        }
        
        public static string HideReferenceTextAndIcon {
            get {
                return ResourceManager.GetString("HideReferenceTextAndIcon", resourceCulture);
            }
        }
        
        public static string HideText {
            get {
                return ResourceManager.GetString("HideText", resourceCulture);
            }
        }
        
        public static string HideTextCaption {
            get {
                return ResourceManager.GetString("HideTextCaption", resourceCulture);
            }
        }
        
        public static string HideToolbarInSeparateWindow {
            get {
                return ResourceManager.GetString("HideToolbarInSeparateWindow", resourceCulture);
            }
        }
        
        public static string HierarchyFromLeaves {
            get {
                return ResourceManager.GetString("HierarchyFromLeaves", resourceCulture);
            }
        }
        
        public static string HierarchyGroupingColumnCaption {
            get {
                return ResourceManager.GetString("HierarchyGroupingColumnCaption", resourceCulture);
            }
        }
        
        public static string HierarchyIdentifier {
            get {
                return ResourceManager.GetString("HierarchyIdentifier", resourceCulture);
            }
        }
        
        public static string HierarchyLinkIdParameter {
            get {
                return ResourceManager.GetString("HierarchyLinkIdParameter", resourceCulture);
            }
        }
        
        public static string HierarchyLinkParameterText {
            get {
                return ResourceManager.GetString("HierarchyLinkParameterText", resourceCulture);
            }
        }
        
        public static string HierarchyLinks {
            get {
                return ResourceManager.GetString("HierarchyLinks", resourceCulture);
            }
        }
        
        public static string HierarchyLinkText {
            get {
                return ResourceManager.GetString("HierarchyLinkText", resourceCulture);
            }
        }
        
        public static string HierarchyOneLevel {
            get {
                return ResourceManager.GetString("HierarchyOneLevel", resourceCulture);
            }
        }
        
        public static string HierarchyParametersControlCaption {
            get {
                return ResourceManager.GetString("HierarchyParametersControlCaption", resourceCulture);
            }
        }
        
        public static string HierarchyTable {
            get {
                return ResourceManager.GetString("HierarchyTable", resourceCulture);
            }
        }
        
        public static string HierarchyText {
            get {
                return ResourceManager.GetString("HierarchyText", resourceCulture);
            }
        }
        
        public static string HierarchyType {
            get {
                return ResourceManager.GetString("HierarchyType", resourceCulture);
            }
        }
        
        public static string Highlight {
            get {
                return ResourceManager.GetString("Highlight", resourceCulture);
            }
        }
        
        public static string HighlightAllRow {
            get {
                return ResourceManager.GetString("HighlightAllRow", resourceCulture);
            }
        }
        
        public static string HighlightColumnCell {
            get {
                return ResourceManager.GetString("HighlightColumnCell", resourceCulture);
            }
        }
        
        public static string HighlightCurrentDate {
            get {
                return ResourceManager.GetString("HighlightCurrentDate", resourceCulture);
            }
        }
        
        public static string Highlighting {
            get {
                return ResourceManager.GetString("Highlighting", resourceCulture);
            }
        }
        
        public static string HighlightingMode {
            get {
                return ResourceManager.GetString("HighlightingMode", resourceCulture);
            }
        }
        
        public static string HighValueText {
            get {
                return ResourceManager.GetString("HighValueText", resourceCulture);
            }
        }
        
        public static string Hint {
            get {
                return ResourceManager.GetString("Hint", resourceCulture);
            }
        }
        
        public static string HintInButton {
            get {
                return ResourceManager.GetString("HintInButton", resourceCulture);
            }
        }
        
        public static string HintMode {
            get {
                return ResourceManager.GetString("HintMode", resourceCulture);
            }
        }
        
        public static string HintsReference {
            get {
                return ResourceManager.GetString("HintsReference", resourceCulture);
            }
        }
        
        public static string HintWithControl {
            get {
                return ResourceManager.GetString("HintWithControl", resourceCulture);
            }
        }
        
        public static string HintWithoutControl {
            get {
                return ResourceManager.GetString("HintWithoutControl", resourceCulture);
            }
        }
        
        public static string HistoryText {
            get {
                return ResourceManager.GetString("HistoryText", resourceCulture);
            }
        }
        
        public static string HOffsetTooltip {
            get {
                return ResourceManager.GetString("HOffsetTooltip", resourceCulture);
            }
        }
        
        public static string HoleLabelTemplateText {
            get {
                return ResourceManager.GetString("HoleLabelTemplateText", resourceCulture);
            }
        }
        
        public static string HoleRadiusText {
            get {
                return ResourceManager.GetString("HoleRadiusText", resourceCulture);
            }
        }
        
        public static string HorizontalAlignment {
            get {
                return ResourceManager.GetString("HorizontalAlignment", resourceCulture);
            }
        }
        
        public static string HorizontalOrientationText {
            get {
                return ResourceManager.GetString("HorizontalOrientationText", resourceCulture);
            }
        }
        
        public static string HorizontalPositionText {
            get {
                return ResourceManager.GetString("HorizontalPositionText", resourceCulture);
            }
        }
        
        public static string HorizontalScallingText {
            get {
                return ResourceManager.GetString("HorizontalScallingText", resourceCulture);
            }
        }
        
        public static string HorizontalTextAlignment {
            get {
                return ResourceManager.GetString("HorizontalTextAlignment", resourceCulture);
            }
        }
        
        public static string Host {
            get {
                return ResourceManager.GetString("Host", resourceCulture);
            }
        }
        
        public static string HostText {
            get {
                return ResourceManager.GetString("HostText", resourceCulture);
            }
        }
        
        public static string Hotkey {
            get {
                return ResourceManager.GetString("Hotkey", resourceCulture);
            }
        }
        
        public static string Hours {
            get {
                return ResourceManager.GetString("Hours", resourceCulture);
            }
        }
        
        public static string HoursShort {
            get {
                return ResourceManager.GetString("HoursShort", resourceCulture);
            }
        }
        
        public static string HoursText {
            get {
                return ResourceManager.GetString("HoursText", resourceCulture);
            }
        }
        
        public static string HourText {
            get {
                return ResourceManager.GetString("HourText", resourceCulture);
            }
        }
        
        public static string HtmlBodyTypeMenuCaption {
            get {
                return ResourceManager.GetString("HtmlBodyTypeMenuCaption", resourceCulture);
            }
        }
        
        public static string HtmlEditControlCaption {
            get {
                return ResourceManager.GetString("HtmlEditControlCaption", resourceCulture);
            }
        }
        
        public static string HtmlEditDescriptionText {
            get {
                return ResourceManager.GetString("HtmlEditDescriptionText", resourceCulture);
            }
        }
        
        public static string HtmlPreviewModuleText {
            get {
                return ResourceManager.GetString("HtmlPreviewModuleText", resourceCulture);
            }
        }
        
        public static string HttpProtocol {
            get {
                return ResourceManager.GetString("HttpProtocol", resourceCulture);
            }
        }
        
        public static string HundredPercentMenuCaption {
            get {
                return ResourceManager.GetString("HundredPercentMenuCaption", resourceCulture);
            }
        }
        
        public static string HundredPercentMenuHint {
            get {
                return ResourceManager.GetString("HundredPercentMenuHint", resourceCulture);
            }
        }
        
        public static string Hunspell {
            get {
                return ResourceManager.GetString("Hunspell", resourceCulture);
            }
        }
        
        public static string HyperLinkEditDescriptionText {
            get {
                return ResourceManager.GetString("HyperLinkEditDescriptionText", resourceCulture);
            }
        }
        
        public static string HyperLinkMenuCaption {
            get {
                return ResourceManager.GetString("HyperLinkMenuCaption", resourceCulture);
            }
        }
        
        public static string HyperlinkPropertiesText {
            get {
                return ResourceManager.GetString("HyperlinkPropertiesText", resourceCulture);
            }
        }
        
        public static string HyperLinkText {
            get {
                return ResourceManager.GetString("HyperLinkText", resourceCulture);
            }
        }
        
        public static string Icon {
            get {
                return ResourceManager.GetString("Icon", resourceCulture);
            }
        }
        
        public static string IconAndName {
            get {
                return ResourceManager.GetString("IconAndName", resourceCulture);
            }
        }

        public static string IconFileFormat {
            get {
                return ResourceManager.GetString("IconFileFormat", resourceCulture);
            }
        }
        
        public static string IconImportFromFileMenuCaption {
            get {
                return ResourceManager.GetString("IconImportFromFileMenuCaption", resourceCulture);
            }
        }
        
        public static string IconPathHasIncorrectInput {
            get {
                return ResourceManager.GetString("IconPathHasIncorrectInput", resourceCulture);
            }
        }
        
        public static string IconSizeMenuCaption {
            get {
                return ResourceManager.GetString("IconSizeMenuCaption", resourceCulture);
            }
        }
        
        public static string IconSizeMenuHint {
            get {
                return ResourceManager.GetString("IconSizeMenuHint", resourceCulture);
            }
        }
        
        public static string IconsReferenceCategoryText {
            get {
                return ResourceManager.GetString("IconsReferenceCategoryText", resourceCulture);
            }
        }
        
        public static string IcoPreviewModuleText {
            get {
                return ResourceManager.GetString("IcoPreviewModuleText", resourceCulture);
            }
        }
        
        public static string Identifier {
            get {
                return ResourceManager.GetString("Identifier", resourceCulture);
            }
        }
        
        public static string IfCellContentOfColumn {
            get {
                return ResourceManager.GetString("IfCellContentOfColumn", resourceCulture);
            }
        }
        
        public static string IfElseText {
            get {
                return ResourceManager.GetString("IfElseText", resourceCulture);
            }
        }
        
        public static string IfNotDataText {
            get {
                return ResourceManager.GetString("IfNotDataText", resourceCulture);
            }
        }
        
        public static string IfOperatorName {
            get {
                return ResourceManager.GetString("IfOperatorName", resourceCulture);
            }
        }
        
        public static string IfOperatorUniTooltip {
            get {
                return ResourceManager.GetString("IfOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string IfText {
            get {
                return ResourceManager.GetString("IfText", resourceCulture);
            }
        }
        
        public static string IgnoreDateText {
            get {
                return ResourceManager.GetString("IgnoreDateText", resourceCulture);
            }
        }
        
        public static string IgnoredText {
            get {
                return ResourceManager.GetString("IgnoredText", resourceCulture);
            }
        }
        
        public static string IgnoreSchemeStageCaption {
            get {
                return ResourceManager.GetString("IgnoreSchemeStageCaption", resourceCulture);
            }
        }
        
        public static string IgnoreStageTransitionScheme {
            get {
                return ResourceManager.GetString("IgnoreStageTransitionScheme", resourceCulture);
            }
        }
        
        public static string ImageInFormatText {
            get {
                return ResourceManager.GetString("ImageInFormatText", resourceCulture);
            }
        }
    }
}

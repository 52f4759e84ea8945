#pragma warning disable 1591

namespace SelroLia.DOCs.Resources.Strings {
    public partial class Texts {

        public static string AddServer {
            get {
                return ResourceManager.GetString("AddServer", resourceCulture);
            }
        }

        public static string AddSetObjectSignatureCaption {
            get {
                return ResourceManager.GetString("AddSetObjectSignatureCaption", resourceCulture);
            }
        }

        public static string AddSettingText {
            get {
                return ResourceManager.GetString("AddSettingText", resourceCulture);
            }
        }

        public static string AddSignatureDialogText {
            get {
                return ResourceManager.GetString("AddSignatureDialogText", resourceCulture);
            }
        }

        public static string AddSignatureEventType {
            get {
                return ResourceManager.GetString("AddSignatureEventType", resourceCulture);
            }
        }

        public static string AddSignatureMenuCaption {
            get {
                return ResourceManager.GetString("AddSignatureMenuCaption", resourceCulture);
            }
        }

        public static string AddSignatureTypeDialogText {
            get {
                return ResourceManager.GetString("AddSignatureTypeDialogText", resourceCulture);
            }
        }

        public static string AddStageToStageSchemeText {
            get {
                return ResourceManager.GetString("AddStageToStageSchemeText", resourceCulture);
            }
        }

        public static string AddTable {
            get {
                return ResourceManager.GetString("AddTable", resourceCulture);
            }
        }

        public static string AddTaskCommentMenuCaption {
            get {
                return ResourceManager.GetString("AddTaskCommentMenuCaption", resourceCulture);
            }
        }

        public static string AddTechnologyObjectCaption {
            get {
                return ResourceManager.GetString("AddTechnologyObjectCaption", resourceCulture);
            }
        }

        public static string AddToCollectionText {
            get {
                return ResourceManager.GetString("AddToCollectionText", resourceCulture);
            }
        }

        public static string AddToComparisonCommandCaption {
            get {
                return ResourceManager.GetString("AddToComparisonCommandCaption", resourceCulture);
            }
        }

        public static string AddToComposition {
            get {
                return ResourceManager.GetString("AddToComposition", resourceCulture);
            }
        }

        public static string AddToFavoritesCommandText {
            get {
                return ResourceManager.GetString("AddToFavoritesCommandText", resourceCulture);
            }
        }

        public static string AddToFavoritesText {
            get {
                return ResourceManager.GetString("AddToFavoritesText", resourceCulture);
            }
        }

        public static string AddToObjectsComparison {
            get {
                return ResourceManager.GetString("AddToObjectsComparison", resourceCulture);
            }
        }

        public static string AddToProductsComparison {
            get {
                return ResourceManager.GetString("AddToProductsComparison", resourceCulture);
            }
        }

        public static string AddToSession {
            get {
                return ResourceManager.GetString("AddToSession", resourceCulture);
            }
        }

        public static string AddTransition {
            get {
                return ResourceManager.GetString("AddTransition", resourceCulture);
            }
        }

        public static string AddValueToDefaulListMenuCaption {
            get {
                return ResourceManager.GetString("AddValueToDefaulListMenuCaption", resourceCulture);
            }
        }

        public static string AddVariableForActivityResultCaption {
            get {
                return ResourceManager.GetString("AddVariableForActivityResultCaption", resourceCulture);
            }
        }

        public static string AddVariableForContextCaption {
            get {
                return ResourceManager.GetString("AddVariableForContextCaption", resourceCulture);
            }
        }

        public static string AddWorfklowLinkedObjectMenuCaption {
            get {
                return ResourceManager.GetString("AddWorfklowLinkedObjectMenuCaption", resourceCulture);
            }
        }

        public static string AddWorkflowLinkedDocumentsText {
            get {
                return ResourceManager.GetString("AddWorkflowLinkedDocumentsText", resourceCulture);
            }
        }

        public static string AddСonditionOnVariableHintText {
            get {
                return ResourceManager.GetString("AddСonditionOnVariableHintText", resourceCulture);
            }
        }

        public static string AddСonditionOnVariableText {
            get {
                return ResourceManager.GetString("AddСonditionOnVariableText", resourceCulture);
            }
        }

        public static string AdjustHeightText {
            get {
                return ResourceManager.GetString("AdjustHeightText", resourceCulture);
            }
        }

        public static string AdjustSchemeItemsHeightDescription {
            get {
                return ResourceManager.GetString("AdjustSchemeItemsHeightDescription", resourceCulture);
            }
        }

        public static string AdjustSchemeItemsWidthDescription {
            get {
                return ResourceManager.GetString("AdjustSchemeItemsWidthDescription", resourceCulture);
            }
        }

        public static string AdjustWidthText {
            get {
                return ResourceManager.GetString("AdjustWidthText", resourceCulture);
            }
        }

        public static string AdminHelpMenuCaption {
            get {
                return ResourceManager.GetString("AdminHelpMenuCaption", resourceCulture);
            }
        }

        public static string AdministrationCategoryNameText {
            get {
                return ResourceManager.GetString("AdministrationCategoryNameText", resourceCulture);
            }
        }

        public static string AdministrationLicense {
            get {
                return ResourceManager.GetString("AdministrationLicense", resourceCulture);
            }
        }

        public static string AdministrationText {
            get {
                return ResourceManager.GetString("AdministrationText", resourceCulture);
            }
        }

        public static string AdministratorSet {
            get {
                return ResourceManager.GetString("AdministratorSet", resourceCulture);
            }
        }

        public static string AdministratorSetLic {
            get {
                return ResourceManager.GetString("AdministratorSetLic", resourceCulture);
            }
        }

        public static string AdministratorsText {
            get {
                return ResourceManager.GetString("AdministratorsText", resourceCulture);
            }
        }

        public static string AdvancedDataLogging {
            get {
                return ResourceManager.GetString("AdvancedDataLogging", resourceCulture);
            }
        }

        public static string AdvancedLogin {
            get {
                return ResourceManager.GetString("AdvancedLogin", resourceCulture);
            }
        }

        public static string AdvancedMode {
            get {
                return ResourceManager.GetString("AdvancedMode", resourceCulture);
            }
        }

        public static string AdvancedSearch {
            get {
                return ResourceManager.GetString("AdvancedSearch", resourceCulture);
            }
        }

        public static string AdvancedSettings {
            get {
                return ResourceManager.GetString("AdvancedSettings", resourceCulture);
            }
        }

        public static string AdvancedSettingsMenuCaption {
            get {
                return ResourceManager.GetString("AdvancedSettingsMenuCaption", resourceCulture);
            }
        }

        public static string AfterCommandText {
            get {
                return ResourceManager.GetString("AfterCommandText", resourceCulture);
            }
        }

        public static string AfterOffsetTextFormat {
            get {
                return ResourceManager.GetString("AfterOffsetTextFormat", resourceCulture);
            }
        }

        public static string AfterText {
            get {
                return ResourceManager.GetString("AfterText", resourceCulture);
            }
        }

        public static string AggregationText {
            get {
                return ResourceManager.GetString("AggregationText", resourceCulture);
            }
        }

        public static string AgreeText {
            get {
                return ResourceManager.GetString("AgreeText", resourceCulture);
            }
        }

        public static string AgregateValuesText {
            get {
                return ResourceManager.GetString("AgregateValuesText", resourceCulture);
            }
        }

        public static string AgregationFormulaReturnPointsText {
            get {
                return ResourceManager.GetString("AgregationFormulaReturnPointsText", resourceCulture);
            }
        }

        public static string AgregationFormulaReturnPointsTooltipText {
            get {
                return ResourceManager.GetString("AgregationFormulaReturnPointsTooltipText", resourceCulture);
            }
        }

        public static string AgregationFormulaText {
            get {
                return ResourceManager.GetString("AgregationFormulaText", resourceCulture);
            }
        }

        public static string AgregationText {
            get {
                return ResourceManager.GetString("AgregationText", resourceCulture);
            }
        }

        public static string AgregationTypeText {
            get {
                return ResourceManager.GetString("AgregationTypeText", resourceCulture);
            }
        }

        public static string AlbumOrientationText {
            get {
                return ResourceManager.GetString("AlbumOrientationText", resourceCulture);
            }
        }

        public static string AliasedParameter {
            get {
                return ResourceManager.GetString("AliasedParameter", resourceCulture);
            }
        }

        public static string AliasedParameterObjectDialogNewTitle {
            get {
                return ResourceManager.GetString("AliasedParameterObjectDialogNewTitle", resourceCulture);
            }
        }

        public static string AliasedParameterObjectDialogPropertiesTitle {
            get {
                return ResourceManager.GetString("AliasedParameterObjectDialogPropertiesTitle", resourceCulture);
            }
        }

        public static string AliasedParameters {
            get {
                return ResourceManager.GetString("AliasedParameters", resourceCulture);
            }
        }

        public static string AliasesInReference {
            get {
                return ResourceManager.GetString("AliasesInReference", resourceCulture);
            }
        }

        public static string AliasText {
            get {
                return ResourceManager.GetString("AliasText", resourceCulture);
            }
        }

        public static string AligmentModeSelectorText {
            get {
                return ResourceManager.GetString("AligmentModeSelectorText", resourceCulture);
            }
        }

        public static string AligmentText {
            get {
                return ResourceManager.GetString("AligmentText", resourceCulture);
            }
        }

        public static string AlignBottomText {
            get {
                return ResourceManager.GetString("AlignBottomText", resourceCulture);
            }
        }

        public static string AlignCenterText {
            get {
                return ResourceManager.GetString("AlignCenterText", resourceCulture);
            }
        }

        public static string AlignHorizontalHeaderItemsByWeeks {
            get {
                return ResourceManager.GetString("AlignHorizontalHeaderItemsByWeeks", resourceCulture);
            }
        }

        public static string AlignLeftText {
            get {
                return ResourceManager.GetString("AlignLeftText", resourceCulture);
            }
        }

        public static string AlignMiddleText {
            get {
                return ResourceManager.GetString("AlignMiddleText", resourceCulture);
            }
        }

        public static string AlignRightText {
            get {
                return ResourceManager.GetString("AlignRightText", resourceCulture);
            }
        }

        public static string AlignSchemeItemsBottomDescription {
            get {
                return ResourceManager.GetString("AlignSchemeItemsBottomDescription", resourceCulture);
            }
        }

        public static string AlignSchemeItemsCenterDescription {
            get {
                return ResourceManager.GetString("AlignSchemeItemsCenterDescription", resourceCulture);
            }
        }

        public static string AlignSchemeItemsLeftDescription {
            get {
                return ResourceManager.GetString("AlignSchemeItemsLeftDescription", resourceCulture);
            }
        }

        public static string AlignSchemeItemsMiddleDescription {
            get {
                return ResourceManager.GetString("AlignSchemeItemsMiddleDescription", resourceCulture);
            }
        }

        public static string AlignSchemeItemsRightDescription {
            get {
                return ResourceManager.GetString("AlignSchemeItemsRightDescription", resourceCulture);
            }
        }

        public static string AlignSchemeItemsTopDescription {
            get {
                return ResourceManager.GetString("AlignSchemeItemsTopDescription", resourceCulture);
            }
        }

        public static string AlignTopText {
            get {
                return ResourceManager.GetString("AlignTopText", resourceCulture);
            }
        }

        public static string AllAliases {
            get {
                return ResourceManager.GetString("AllAliases", resourceCulture);
            }
        }

        public static string AllAssociatedItemsText {
            get {
                return ResourceManager.GetString("AllAssociatedItemsText", resourceCulture);
            }
        }

        public static string AllCategoriesText {
            get {
                return ResourceManager.GetString("AllCategoriesText", resourceCulture);
            }
        }

        public static string AllChildrenOperatorText {
            get {
                return ResourceManager.GetString("AllChildrenOperatorText", resourceCulture);
            }
        }

        public static string AllClasses {
            get {
                return ResourceManager.GetString("AllClasses", resourceCulture);
            }
        }

        public static string AllCommandsByDefaultText {
            get {
                return ResourceManager.GetString("AllCommandsByDefaultText", resourceCulture);
            }
        }

        public static string AllContacts {
            get {
                return ResourceManager.GetString("AllContacts", resourceCulture);
            }
        }

        public static string AllContentOnOnePageText {
            get {
                return ResourceManager.GetString("AllContentOnOnePageText", resourceCulture);
            }
        }

        public static string AllDataWindowCategoryNameText {
            get {
                return ResourceManager.GetString("AllDataWindowCategoryNameText", resourceCulture);
            }
        }

        public static string AllDates {
            get {
                return ResourceManager.GetString("AllDates", resourceCulture);
            }
        }

        public static string AllDayText {
            get {
                return ResourceManager.GetString("AllDayText", resourceCulture);
            }
        }

        public static string AllDescendants {
            get {
                return ResourceManager.GetString("AllDescendants", resourceCulture);
            }
        }

        public static string AllDesignContexts {
            get {
                return ResourceManager.GetString("AllDesignContexts", resourceCulture);
            }
        }

        public static string AllDestinationsAccessInheritText {
            get {
                return ResourceManager.GetString("AllDestinationsAccessInheritText", resourceCulture);
            }
        }

        public static string AllDialogs {
            get {
                return ResourceManager.GetString("AllDialogs", resourceCulture);
            }
        }

        public static string AllElementsText {
            get {
                return ResourceManager.GetString("AllElementsText", resourceCulture);
            }
        }

        public static string AllFilesMenuCaption {
            get {
                return ResourceManager.GetString("AllFilesMenuCaption", resourceCulture);
            }
        }

        public static string AllFiltersMenuCaption {
            get {
                return ResourceManager.GetString("AllFiltersMenuCaption", resourceCulture);
            }
        }

        public static string AllInnerObjectsMenuCaption {
            get {
                return ResourceManager.GetString("AllInnerObjectsMenuCaption", resourceCulture);
            }
        }

        public static string AllLinksText {
            get {
                return ResourceManager.GetString("AllLinksText", resourceCulture);
            }
        }

        public static string AllObjectsPrintHintText {
            get {
                return ResourceManager.GetString("AllObjectsPrintHintText", resourceCulture);
            }
        }

        public static string AllObjectsText {
            get {
                return ResourceManager.GetString("AllObjectsText", resourceCulture);
            }
        }

        public static string AllowChangeListValue {
            get {
                return ResourceManager.GetString("AllowChangeListValue", resourceCulture);
            }
        }

        public static string AllowColumnFilter {
            get {
                return ResourceManager.GetString("AllowColumnFilter", resourceCulture);
            }
        }

        public static string AllowColumnsCustomizationCaption {
            get {
                return ResourceManager.GetString("AllowColumnsCustomizationCaption", resourceCulture);
            }
        }

        public static string AllowColumnsSort {
            get {
                return ResourceManager.GetString("AllowColumnsSort", resourceCulture);
            }
        }

        public static string AllowCreateNewObjects {
            get {
                return ResourceManager.GetString("AllowCreateNewObjects", resourceCulture);
            }
        }

        public static string AllowCreateObjectsOnEdit {
            get {
                return ResourceManager.GetString("AllowCreateObjectsOnEdit", resourceCulture);
            }
        }

        public static string AllowDatesInplaceEditInCalendar {
            get {
                return ResourceManager.GetString("AllowDatesInplaceEditInCalendar", resourceCulture);
            }
        }

        public static string AllowedCaption {
            get {
                return ResourceManager.GetString("AllowedCaption", resourceCulture);
            }
        }

        public static string AllowEditListValues {
            get {
                return ResourceManager.GetString("AllowEditListValues", resourceCulture);
            }
        }

        public static string AllowEditText {
            get {
                return ResourceManager.GetString("AllowEditText", resourceCulture);
            }
        }

        public static string AllowedOnlyForUsers {
            get {
                return ResourceManager.GetString("AllowedOnlyForUsers", resourceCulture);
            }
        }

        public static string AllowedTypesCaption {
            get {
                return ResourceManager.GetString("AllowedTypesCaption", resourceCulture);
            }
        }

        public static string AllowedValueList {
            get {
                return ResourceManager.GetString("AllowedValueList", resourceCulture);
            }
        }

        public static string AllowedValuesSourceType {
            get {
                return ResourceManager.GetString("AllowedValuesSourceType", resourceCulture);
            }
        }

        public static string AllowEmptyValue {
            get {
                return ResourceManager.GetString("AllowEmptyValue", resourceCulture);
            }
        }

        public static string AllowExpandListValues {
            get {
                return ResourceManager.GetString("AllowExpandListValues", resourceCulture);
            }
        }

        public static string AllowGrouping {
            get {
                return ResourceManager.GetString("AllowGrouping", resourceCulture);
            }
        }

        public static string AllowHierarchyLinksGroupingText {
            get {
                return ResourceManager.GetString("AllowHierarchyLinksGroupingText", resourceCulture);
            }
        }

        public static string AllowLogging {
            get {
                return ResourceManager.GetString("AllowLogging", resourceCulture);
            }
        }

        public static string AllowNegativeValues {
            get {
                return ResourceManager.GetString("AllowNegativeValues", resourceCulture);
            }
        }

        public static string AllowPerPixelScrolling {
            get {
                return ResourceManager.GetString("AllowPerPixelScrolling", resourceCulture);
            }
        }

        public static string AllowProtectedPreviewText {
            get {
                return ResourceManager.GetString("AllowProtectedPreviewText", resourceCulture);
            }
        }

        public static string AllowRowFixing {
            get {
                return ResourceManager.GetString("AllowRowFixing", resourceCulture);
            }
        }

        public static string AllowSelectConfiguratorText {
            get {
                return ResourceManager.GetString("AllowSelectConfiguratorText", resourceCulture);
            }
        }

        public static string AllowSelectTypicalConfigurationText {
            get {
                return ResourceManager.GetString("AllowSelectTypicalConfigurationText", resourceCulture);
            }
        }

        public static string AllowTextWrappting {
            get {
                return ResourceManager.GetString("AllowTextWrappting", resourceCulture);
            }
        }

        public static string AllowTrace {
            get {
                return ResourceManager.GetString("AllowTrace", resourceCulture);
            }
        }

        public static string AllowUserChangeInputType {
            get {
                return ResourceManager.GetString("AllowUserChangeInputType", resourceCulture);
            }
        }

        public static string AllowValidation {
            get {
                return ResourceManager.GetString("AllowValidation", resourceCulture);
            }
        }

        public static string AllPagesText {
            get {
                return ResourceManager.GetString("AllPagesText", resourceCulture);
            }
        }

        public static string AllParameters {
            get {
                return ResourceManager.GetString("AllParameters", resourceCulture);
            }
        }

        public static string AllParents {
            get {
                return ResourceManager.GetString("AllParents", resourceCulture);
            }
        }

        public static string AllProducts {
            get {
                return ResourceManager.GetString("AllProducts", resourceCulture);
            }
        }

        public static string AllQuantifierText {
            get {
                return ResourceManager.GetString("AllQuantifierText", resourceCulture);
            }
        }

        public static string AllReferenceObjects {
            get {
                return ResourceManager.GetString("AllReferenceObjects", resourceCulture);
            }
        }

        public static string AllReferences {
            get {
                return ResourceManager.GetString("AllReferences", resourceCulture);
            }
        }

        public static string AllReferencesCategoryNameText {
            get {
                return ResourceManager.GetString("AllReferencesCategoryNameText", resourceCulture);
            }
        }

        public static string AllRowText {
            get {
                return ResourceManager.GetString("AllRowText", resourceCulture);
            }
        }

        public static string AllSearchParametersName {
            get {
                return ResourceManager.GetString("AllSearchParametersName", resourceCulture);
            }
        }

        public static string AllSelected {
            get {
                return ResourceManager.GetString("AllSelected", resourceCulture);
            }
        }

        public static string AllSides {
            get {
                return ResourceManager.GetString("AllSides", resourceCulture);
            }
        }

        public static string AllTasksForWorkflowDoneText {
            get {
                return ResourceManager.GetString("AllTasksForWorkflowDoneText", resourceCulture);
            }
        }

        public static string AllTechnologicalProcesses {
            get {
                return ResourceManager.GetString("AllTechnologicalProcesses", resourceCulture);
            }
        }

        public static string AllTechRoutes {
            get {
                return ResourceManager.GetString("AllTechRoutes", resourceCulture);
            }
        }

        public static string AllText {
            get {
                return ResourceManager.GetString("AllText", resourceCulture);
            }
        }

        public static string AllUsersFilterMode {
            get {
                return ResourceManager.GetString("AllUsersFilterMode", resourceCulture);
            }
        }

        public static string AllUsersMenuCaption {
            get {
                return ResourceManager.GetString("AllUsersMenuCaption", resourceCulture);
            }
        }

        public static string AllUsersSelection {
            get {
                return ResourceManager.GetString("AllUsersSelection", resourceCulture);
            }
        }

        public static string AllUsersSubscriptionsFilterCommandCaption {
            get {
                return ResourceManager.GetString("AllUsersSubscriptionsFilterCommandCaption", resourceCulture);
            }
        }

        public static string AllWorksForTaskDone {
            get {
                return ResourceManager.GetString("AllWorksForTaskDone", resourceCulture);
            }
        }

        public static string AllWorksOnTaskCancelledText {
            get {
                return ResourceManager.GetString("AllWorksOnTaskCancelledText", resourceCulture);
            }
        }

        public static string AllWorksOnTaskCompletedText {
            get {
                return ResourceManager.GetString("AllWorksOnTaskCompletedText", resourceCulture);
            }
        }

        public static string AllWorksOnWorkflowCompletedText {
            get {
                return ResourceManager.GetString("AllWorksOnWorkflowCompletedText", resourceCulture);
            }
        }

        public static string Alphabet {
            get {
                return ResourceManager.GetString("Alphabet", resourceCulture);
            }
        }

        public static string AltRepCodeText {
            get {
                return ResourceManager.GetString("AltRepCodeText", resourceCulture);
            }
        }

        public static string AltRepCreationViewCaption {
            get {
                return ResourceManager.GetString("AltRepCreationViewCaption", resourceCulture);
            }
        }

        public static string AltRepNameText {
            get {
                return ResourceManager.GetString("AltRepNameText", resourceCulture);
            }
        }

        public static string AlwaysRequestPassword {
            get {
                return ResourceManager.GetString("AlwaysRequestPassword", resourceCulture);
            }
        }

        public static string AlwaysShow {
            get {
                return ResourceManager.GetString("AlwaysShow", resourceCulture);
            }
        }

        public static string AlwaysShowDialog {
            get {
                return ResourceManager.GetString("AlwaysShowDialog", resourceCulture);
            }
        }

        public static string AlwaysShowInformation {
            get {
                return ResourceManager.GetString("AlwaysShowInformation", resourceCulture);
            }
        }

        public static string AlwaysShowQuestion {
            get {
                return ResourceManager.GetString("AlwaysShowQuestion", resourceCulture);
            }
        }

        public static string Amount {
            get {
                return ResourceManager.GetString("Amount", resourceCulture);
            }
        }

        public static string AnchoringToSides {
            get {
                return ResourceManager.GetString("AnchoringToSides", resourceCulture);
            }
        }

        public static string AndNMoreObjects {
            get {
                return ResourceManager.GetString("AndNMoreObjects", resourceCulture);
            }
        }

        public static string AndOperatorUniTooltip {
            get {
                return ResourceManager.GetString("AndOperatorUniTooltip", resourceCulture);
            }
        }

        public static string AndText {
            get {
                return ResourceManager.GetString("AndText", resourceCulture);
            }
        }

        public static string AnnotateCommandMenuCaption {
            get {
                return ResourceManager.GetString("AnnotateCommandMenuCaption", resourceCulture);
            }
        }

        public static string AnnotateCommandMenuHint {
            get {
                return ResourceManager.GetString("AnnotateCommandMenuHint", resourceCulture);
            }
        }

        public static string AnotherObjects {
            get {
                return ResourceManager.GetString("AnotherObjects", resourceCulture);
            }
        }

        public static string AnyDate {
            get {
                return ResourceManager.GetString("AnyDate", resourceCulture);
            }
        }

        public static string AnyLinkedObjectItemDefaultName {
            get {
                return ResourceManager.GetString("AnyLinkedObjectItemDefaultName", resourceCulture);
            }
        }

        public static string AnyObjectColumnGroup {
            get {
                return ResourceManager.GetString("AnyObjectColumnGroup", resourceCulture);
            }
        }

        public static string AnyReferenceLinkText {
            get {
                return ResourceManager.GetString("AnyReferenceLinkText", resourceCulture);
            }
        }

        public static string AnyReferenceLinkType {
            get {
                return ResourceManager.GetString("AnyReferenceLinkType", resourceCulture);
            }
        }

        public static string AnyText {
            get {
                return ResourceManager.GetString("AnyText", resourceCulture);
            }
        }

        public static string AnyTimeTimeDiapason {
            get {
                return ResourceManager.GetString("AnyTimeTimeDiapason", resourceCulture);
            }
        }

        public static string AnyValueListControlDescription {
            get {
                return ResourceManager.GetString("AnyValueListControlDescription", resourceCulture);
            }
        }

        public static string AnyValueListControlText {
            get {
                return ResourceManager.GetString("AnyValueListControlText", resourceCulture);
            }
        }

        public static string AObjectsInheritBObjectsAccessText {
            get {
                return ResourceManager.GetString("AObjectsInheritBObjectsAccessText", resourceCulture);
            }
        }

        public static string ApiHelpManuCaption {
            get {
                return ResourceManager.GetString("ApiHelpManuCaption", resourceCulture);
            }
        }

        public static string AppendObjectsOnSearchView {
            get {
                return ResourceManager.GetString("AppendObjectsOnSearchView", resourceCulture);
            }
        }

        public static string AppendObjectsText {
            get {
                return ResourceManager.GetString("AppendObjectsText", resourceCulture);
            }
        }

        public static string Applicability {
            get {
                return ResourceManager.GetString("Applicability", resourceCulture);
            }
        }

        public static string ApplicabilityChangedText {
            get {
                return ResourceManager.GetString("ApplicabilityChangedText", resourceCulture);
            }
        }

        public static string ApplicabilityConditions {
            get {
                return ResourceManager.GetString("ApplicabilityConditions", resourceCulture);
            }
        }

        public static string ApplicabilityConditionsSet {
            get {
                return ResourceManager.GetString("ApplicabilityConditionsSet", resourceCulture);
            }
        }

        public static string ApplicabilityConditionsSetIsNull {
            get {
                return ResourceManager.GetString("ApplicabilityConditionsSetIsNull", resourceCulture);
            }
        }

        public static string ApplicabilityIntervals {
            get {
                return ResourceManager.GetString("ApplicabilityIntervals", resourceCulture);
            }
        }

        public static string ApplicationLoading {
            get {
                return ResourceManager.GetString("ApplicationLoading", resourceCulture);
            }
        }

        public static string ApplicationPropertiesDialogCaption {
            get {
                return ResourceManager.GetString("ApplicationPropertiesDialogCaption", resourceCulture);
            }
        }

        public static string ApplicationSettingsLoading {
            get {
                return ResourceManager.GetString("ApplicationSettingsLoading", resourceCulture);
            }
        }

        public static string ApplicationStarting {
            get {
                return ResourceManager.GetString("ApplicationStarting", resourceCulture);
            }
        }

        public static string ApplicationsText {
            get {
                return ResourceManager.GetString("ApplicationsText", resourceCulture);
            }
        }

        public static string ApplicationText {
            get {
                return ResourceManager.GetString("ApplicationText", resourceCulture);
            }
        }

        public static string ApplicationVersionText {
            get {
                return ResourceManager.GetString("ApplicationVersionText", resourceCulture);
            }
        }

        public static string AppliedUpdates {
            get {
                return ResourceManager.GetString("AppliedUpdates", resourceCulture);
            }
        }

        public static string Apply {
            get {
                return ResourceManager.GetString("Apply", resourceCulture);
            }
        }

        public static string ApplyAllChangesCaption {
            get {
                return ResourceManager.GetString("ApplyAllChangesCaption", resourceCulture);
            }
        }

        public static string ApplyAllReferenceChangesCaption {
            get {
                return ResourceManager.GetString("ApplyAllReferenceChangesCaption", resourceCulture);
            }
        }

        public static string ApplyChangesToOtherContextCommandCaption {
            get {
                return ResourceManager.GetString("ApplyChangesToOtherContextCommandCaption", resourceCulture);
            }
        }

        public static string ApplyContextChangesCommandCaption {
            get {
                return ResourceManager.GetString("ApplyContextChangesCommandCaption", resourceCulture);
            }
        }

        public static string ApplyDesignContextChanges {
            get {
                return ResourceManager.GetString("ApplyDesignContextChanges", resourceCulture);
            }
        }

        public static string ApplyEverywhereCaption {
            get {
                return ResourceManager.GetString("ApplyEverywhereCaption", resourceCulture);
            }
        }

        public static string ApplyEveryWhereText {
            get {
                return ResourceManager.GetString("ApplyEveryWhereText", resourceCulture);
            }
        }

        public static string ApplyFilterMenuCaption {
            get {
                return ResourceManager.GetString("ApplyFilterMenuCaption", resourceCulture);
            }
        }

        public static string ApplyingLayoutToSchemeItems {
            get {
                return ResourceManager.GetString("ApplyingLayoutToSchemeItems", resourceCulture);
            }
        }

        public static string ApplyInProjectText {
            get {
                return ResourceManager.GetString("ApplyInProjectText", resourceCulture);
            }
        }

        public static string ApplyRestrictive {
            get {
                return ResourceManager.GetString("ApplyRestrictive", resourceCulture);
            }
        }

        public static string ApplyToAllObjects {
            get {
                return ResourceManager.GetString("ApplyToAllObjects", resourceCulture);
            }
        }

        public static string ApplyToFoundObjects {
            get {
                return ResourceManager.GetString("ApplyToFoundObjects", resourceCulture);
            }
        }

        public static string ApplyToSelectedObjects {
            get {
                return ResourceManager.GetString("ApplyToSelectedObjects", resourceCulture);
            }
        }

        public static string ApproachOfTheDateText {
            get {
                return ResourceManager.GetString("ApproachOfTheDateText", resourceCulture);
            }
        }

        public static string AppServerSystemModeText {
            get {
                return ResourceManager.GetString("AppServerSystemModeText", resourceCulture);
            }
        }

        public static string April {
            get {
                return ResourceManager.GetString("April", resourceCulture);
            }
        }

        public static string AreaFullStackedText {
            get {
                return ResourceManager.GetString("AreaFullStackedText", resourceCulture);
            }
        }

        public static string AreaStackedText {
            get {
                return ResourceManager.GetString("AreaStackedText", resourceCulture);
            }
        }

        public static string AreaStepText {
            get {
                return ResourceManager.GetString("AreaStepText", resourceCulture);
            }
        }

        public static string AreasText {
            get {
                return ResourceManager.GetString("AreasText", resourceCulture);
            }
        }

        public static string AreaText {
            get {
                return ResourceManager.GetString("AreaText", resourceCulture);
            }
        }

        public static string ArgCanHaveZeroOrOneValueTooltip {
            get {
                return ResourceManager.GetString("ArgCanHaveZeroOrOneValueTooltip", resourceCulture);
            }
        }

        public static string ArgCantBeEmptyTooltip {
            get {
                return ResourceManager.GetString("ArgCantBeEmptyTooltip", resourceCulture);
            }
        }

        public static string ArgIsTransparent {
            get {
                return ResourceManager.GetString("ArgIsTransparent", resourceCulture);
            }
        }

        public static string ArgSupportMultipleValue {
            get {
                return ResourceManager.GetString("ArgSupportMultipleValue", resourceCulture);
            }
        }

        public static string ArgumentAndValueText {
            get {
                return ResourceManager.GetString("ArgumentAndValueText", resourceCulture);
            }
        }

        public static string ArgumentFormatTooltip {
            get {
                return ResourceManager.GetString("ArgumentFormatTooltip", resourceCulture);
            }
        }

        public static string ArgumentInputTypeNotEqualOperatorInputType {
            get {
                return ResourceManager.GetString("ArgumentInputTypeNotEqualOperatorInputType", resourceCulture);
            }
        }
    }
}

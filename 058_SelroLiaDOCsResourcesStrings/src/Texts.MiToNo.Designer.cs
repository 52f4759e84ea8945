namespace SelroLia.DOCs.Resources.Strings {
    public partial class Texts {
        
        public static string MissingLinksText {
            get {
                return ResourceManager.GetString("MissingLinksText", resourceCulture);
            }
        }
        
        public static string MissingParametersText {
            get {
                return ResourceManager.GetString("MissingParametersText", resourceCulture);
            }
        }
        
        public static string ModelPointText {
            get {
                return ResourceManager.GetString("ModelPointText", resourceCulture);
            }
        }
        
        public static string ModelText {
            get {
                return ResourceManager.GetString("ModelText", resourceCulture);
            }
        }
        
        public static string ModeNotSupportingFormat {
            get {
                return ResourceManager.GetString("ModeNotSupportingFormat", resourceCulture);
            }
        }
        
        public static string ModeText {
            get {
                return ResourceManager.GetString("ModeText", resourceCulture);
            }
        }
        
        public static string ModificationNoticesMenuCaption {
            get {
                return ResourceManager.GetString("ModificationNoticesMenuCaption", resourceCulture);
            }
        }
        
        public static string ModificationNoticeStateChange {
            get {
                return ResourceManager.GetString("ModificationNoticeStateChange", resourceCulture);
            }
        }
        
        public static string ModificationSettings {
            get {
                return ResourceManager.GetString("ModificationSettings", resourceCulture);
            }
        }
        
        public static string ModifiersText {
            get {
                return ResourceManager.GetString("ModifiersText", resourceCulture);
            }
        }
        
        public static string ModuleFullNameFormat {
            get {
                return ResourceManager.GetString("ModuleFullNameFormat", resourceCulture);
            }
        }
        
        public static string ModuleSetFullNameFormat {
            get {
                return ResourceManager.GetString("ModuleSetFullNameFormat", resourceCulture);
            }
        }
        
        public static string ModuleText {
            get {
                return ResourceManager.GetString("ModuleText", resourceCulture);
            }
        }
        
        public static string Monday {
            get {
                return ResourceManager.GetString("Monday", resourceCulture);
            }
        }
        
        public static string MondayOfFirstWeekOfYear {
            get {
                return ResourceManager.GetString("MondayOfFirstWeekOfYear", resourceCulture);
            }
        }
        
        public static string MondayOfFirstWeekOfYearUniTooltip {
            get {
                return ResourceManager.GetString("MondayOfFirstWeekOfYearUniTooltip", resourceCulture);
            }
        }
        
        public static string MoneyParameterTypeText {
            get {
                return ResourceManager.GetString("MoneyParameterTypeText", resourceCulture);
            }
        }
        
        public static string Month {
            get {
                return ResourceManager.GetString("Month", resourceCulture);
            }
        }
        
        public static string Months {
            get {
                return ResourceManager.GetString("Months", resourceCulture);
            }
        }
        
        public static string MonthsShort {
            get {
                return ResourceManager.GetString("MonthsShort", resourceCulture);
            }
        }
        
        public static string MonthTriggerNamePart {
            get {
                return ResourceManager.GetString("MonthTriggerNamePart", resourceCulture);
            }
        }
        
        public static string MonthTriggerPageText {
            get {
                return ResourceManager.GetString("MonthTriggerPageText", resourceCulture);
            }
        }
        
        public static string MonthUniTooltip {
            get {
                return ResourceManager.GetString("MonthUniTooltip", resourceCulture);
            }
        }
        
        public static string MoreOrEqual {
            get {
                return ResourceManager.GetString("MoreOrEqual", resourceCulture);
            }
        }
        
        public static string MoreText {
            get {
                return ResourceManager.GetString("MoreText", resourceCulture);
            }
        }
        
        public static string MoreThanValueShortText {
            get {
                return ResourceManager.GetString("MoreThanValueShortText", resourceCulture);
            }
        }
        
        public static string MoreThanValueText {
            get {
                return ResourceManager.GetString("MoreThanValueText", resourceCulture);
            }
        }
        
        public static string MoveDeletedMessagesToDeletedFolder {
            get {
                return ResourceManager.GetString("MoveDeletedMessagesToDeletedFolder", resourceCulture);
            }
        }
        
        public static string MoveDeletedMessagesToFolderOnServer {
            get {
                return ResourceManager.GetString("MoveDeletedMessagesToFolderOnServer", resourceCulture);
            }
        }
        
        public static string MoveDownText {
            get {
                return ResourceManager.GetString("MoveDownText", resourceCulture);
            }
        }
        
        public static string MoveToDateMenuCaptiion {
            get {
                return ResourceManager.GetString("MoveToDateMenuCaptiion", resourceCulture);
            }
        }
        
        public static string MoveToFirstPosition {
            get {
                return ResourceManager.GetString("MoveToFirstPosition", resourceCulture);
            }
        }
        
        public static string MoveToFormText {
            get {
                return ResourceManager.GetString("MoveToFormText", resourceCulture);
            }
        }
        
        public static string MoveToOtherContext {
            get {
                return ResourceManager.GetString("MoveToOtherContext", resourceCulture);
            }
        }
        
        public static string MoveToOtherContextText {
            get {
                return ResourceManager.GetString("MoveToOtherContextText", resourceCulture);
            }
        }
        
        public static string MoveToRecycleBinEventType {
            get {
                return ResourceManager.GetString("MoveToRecycleBinEventType", resourceCulture);
            }
        }
        
        public static string MoveToWorkingHoursCaption {
            get {
                return ResourceManager.GetString("MoveToWorkingHoursCaption", resourceCulture);
            }
        }
        
        public static string MoveUpMenuHint {
            get {
                return ResourceManager.GetString("MoveUpMenuHint", resourceCulture);
            }
        }
        
        public static string MoveUpText {
            get {
                return ResourceManager.GetString("MoveUpText", resourceCulture);
            }
        }
        
        public static string Moving {
            get {
                return ResourceManager.GetString("Moving", resourceCulture);
            }
        }
        
        public static string MovingProcessText {
            get {
                return ResourceManager.GetString("MovingProcessText", resourceCulture);
            }
        }
        
        public static string MultiAttachment {
            get {
                return ResourceManager.GetString("MultiAttachment", resourceCulture);
            }
        }
        
        public static string MultiFilesPreviewEnvironmentControlCaption {
            get {
                return ResourceManager.GetString("MultiFilesPreviewEnvironmentControlCaption", resourceCulture);
            }
        }
        
        public static string MultilieText {
            get {
                return ResourceManager.GetString("MultilieText", resourceCulture);
            }
        }
        
        public static string MultipleChoiceOperatorTexts {
            get {
                return ResourceManager.GetString("MultipleChoiceOperatorTexts", resourceCulture);
            }
        }
        
        public static string MultipleChoiceOperatorTooltipTexts {
            get {
                return ResourceManager.GetString("MultipleChoiceOperatorTooltipTexts", resourceCulture);
            }
        }
        
        public static string MultipleValue {
            get {
                return ResourceManager.GetString("MultipleValue", resourceCulture);
            }
        }
        
        public static string MultiReferenceParameterColumnTypeName {
            get {
                return ResourceManager.GetString("MultiReferenceParameterColumnTypeName", resourceCulture);
            }
        }
        
        public static string MultiTextEditCaption {
            get {
                return ResourceManager.GetString("MultiTextEditCaption", resourceCulture);
            }
        }
        
        public static string MultiTextEditDescription {
            get {
                return ResourceManager.GetString("MultiTextEditDescription", resourceCulture);
            }
        }
        
        public static string MultOperatorUniTooltip {
            get {
                return ResourceManager.GetString("MultOperatorUniTooltip", resourceCulture);
            }
        }
        
        public static string MultText {
            get {
                return ResourceManager.GetString("MultText", resourceCulture);
            }
        }
        
        public static string MustBeAssigned {
            get {
                return ResourceManager.GetString("MustBeAssigned", resourceCulture);
            }
        }
        
        public static string MyCurrentObjectsFilterMenuCaption {
            get {
                return ResourceManager.GetString("MyCurrentObjectsFilterMenuCaption", resourceCulture);
            }
        }
        
        public static string MyCurrentViewFiltersMenuCaption {
            get {
                return ResourceManager.GetString("MyCurrentViewFiltersMenuCaption", resourceCulture);
            }
        }
        
        public static string MyFiltersMenuCaption {
            get {
                return ResourceManager.GetString("MyFiltersMenuCaption", resourceCulture);
            }
        }
        
        public static string MyObjectsFilterMenuCaption {
            get {
                return ResourceManager.GetString("MyObjectsFilterMenuCaption", resourceCulture);
            }
        }
        
        public static string MySubscriptionsFilterCommandCaption {
            get {
                return ResourceManager.GetString("MySubscriptionsFilterCommandCaption", resourceCulture);
            }
        }
        
        public static string NameAlreadyUsed {
            get {
                return ResourceManager.GetString("NameAlreadyUsed", resourceCulture);
            }
        }
        
        public static string NameEditCaptionText {
            get {
                return ResourceManager.GetString("NameEditCaptionText", resourceCulture);
            }
        }
        
        public static string NameObjectText {
            get {
                return ResourceManager.GetString("NameObjectText", resourceCulture);
            }
        }
        
        public static string NameOfValueList {
            get {
                return ResourceManager.GetString("NameOfValueList", resourceCulture);
            }
        }
        
        public static string NamePathHasIncorrectInput {
            get {
                return ResourceManager.GetString("NamePathHasIncorrectInput", resourceCulture);
            }
        }
        
        public static string NamePathItem {
            get {
                return ResourceManager.GetString("NamePathItem", resourceCulture);
            }
        }
        
        public static string NamePathShouldBeSet {
            get {
                return ResourceManager.GetString("NamePathShouldBeSet", resourceCulture);
            }
        }
        
        public static string NamePathText {
            get {
                return ResourceManager.GetString("NamePathText", resourceCulture);
            }
        }
        
        public static string NameShoudBeFilled {
            get {
                return ResourceManager.GetString("NameShoudBeFilled", resourceCulture);
            }
        }
        
        public static string Namespace {
            get {
                return ResourceManager.GetString("Namespace", resourceCulture);
            }
        }
        
        public static string NameText {
            get {
                return ResourceManager.GetString("NameText", resourceCulture);
            }
        }
        
        public static string NatureColorsPaletteText {
            get {
                return ResourceManager.GetString("NatureColorsPaletteText", resourceCulture);
            }
        }
        
        public static string NavigationBarMenuCaption {
            get {
                return ResourceManager.GetString("NavigationBarMenuCaption", resourceCulture);
            }
        }
        
        public static string NavigationBarMenuHint {
            get {
                return ResourceManager.GetString("NavigationBarMenuHint", resourceCulture);
            }
        }
        
        public static string NavigationPanelText {
            get {
                return ResourceManager.GetString("NavigationPanelText", resourceCulture);
            }
        }
        
        public static string NaviPanelCategoryNameText {
            get {
                return ResourceManager.GetString("NaviPanelCategoryNameText", resourceCulture);
            }
        }
        
        public static string NCharParameterTypeText {
            get {
                return ResourceManager.GetString("NCharParameterTypeText", resourceCulture);
            }
        }
        
        public static string NearCommandPosition {
            get {
                return ResourceManager.GetString("NearCommandPosition", resourceCulture);
            }
        }
        
        public static string NearText {
            get {
                return ResourceManager.GetString("NearText", resourceCulture);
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
        
        public static string NecessaryUseSpecialSymbols {
            get {
                return ResourceManager.GetString("NecessaryUseSpecialSymbols", resourceCulture);
            }
        }
        
        public static string NeedAppointExecutors {
            get {
                return ResourceManager.GetString("NeedAppointExecutors", resourceCulture);
            }
        }
        
        public static string NeedElaborationTaskStateText {
            get {
                return ResourceManager.GetString("NeedElaborationTaskStateText", resourceCulture);
            }
        }
        
        public static string NeedRefreshSubpathesError {
            get {
                return ResourceManager.GetString("NeedRefreshSubpathesError", resourceCulture);
            }
        }
        
        public static string NeedTypeConversion {
            get {
                return ResourceManager.GetString("NeedTypeConversion", resourceCulture);
            }
        }
        
        public static string NegativeValuesNotAllowed {
            get {
                return ResourceManager.GetString("NegativeValuesNotAllowed", resourceCulture);
            }
        }
        
        public static string NestedDonutText {
            get {
                return ResourceManager.GetString("NestedDonutText", resourceCulture);
            }
        }
        
        public static string NeverShowInformation {
            get {
                return ResourceManager.GetString("NeverShowInformation", resourceCulture);
            }
        }
        
        public static string NeverShowQuestion {
            get {
                return ResourceManager.GetString("NeverShowQuestion", resourceCulture);
            }
        }
        
        public static string New {
            get {
                return ResourceManager.GetString("New", resourceCulture);
            }
        }
        
        public static string NewAccountDialogCaption {
            get {
                return ResourceManager.GetString("NewAccountDialogCaption", resourceCulture);
            }
        }
        
        public static string NewAltRepMenuCaption {
            get {
                return ResourceManager.GetString("NewAltRepMenuCaption", resourceCulture);
            }
        }
        
        public static string NewApplicationDialogCaption {
            get {
                return ResourceManager.GetString("NewApplicationDialogCaption", resourceCulture);
            }
        }
        
        public static string NewAppointment {
            get {
                return ResourceManager.GetString("NewAppointment", resourceCulture);
            }
        }
        
        public static string NewAssignmentCommandByTypeCaption {
            get {
                return ResourceManager.GetString("NewAssignmentCommandByTypeCaption", resourceCulture);
            }
        }
        
        public static string NewAssignmentCommandCaption {
            get {
                return ResourceManager.GetString("NewAssignmentCommandCaption", resourceCulture);
            }
        }
        
        public static string NewCatalogFolderGroupMenuCaption {
            get {
                return ResourceManager.GetString("NewCatalogFolderGroupMenuCaption", resourceCulture);
            }
        }
        
        public static string NewCatalogFolderText {
            get {
                return ResourceManager.GetString("NewCatalogFolderText", resourceCulture);
            }
        }
        
        public static string NewCatalogText {
            get {
                return ResourceManager.GetString("NewCatalogText", resourceCulture);
            }
        }
        
        public static string NewCategory {
            get {
                return ResourceManager.GetString("NewCategory", resourceCulture);
            }
        }
        
        public static string NewComparableProductText {
            get {
                return ResourceManager.GetString("NewComparableProductText", resourceCulture);
            }
        }
        
        public static string NewConfigurationDialogCaption {
            get {
                return ResourceManager.GetString("NewConfigurationDialogCaption", resourceCulture);
            }
        }
        
        public static string NewContextText {
            get {
                return ResourceManager.GetString("NewContextText", resourceCulture);
            }
        }
        
        public static string NewEventHandler {
            get {
                return ResourceManager.GetString("NewEventHandler", resourceCulture);
            }
        }
        
        public static string NewEventHandlerWizardFinishPageText {
            get {
                return ResourceManager.GetString("NewEventHandlerWizardFinishPageText", resourceCulture);
            }
        }
        
        public static string NewExecutorSelectionDialogCaption {
            get {
                return ResourceManager.GetString("NewExecutorSelectionDialogCaption", resourceCulture);
            }
        }
        
        public static string NewFile {
            get {
                return ResourceManager.GetString("NewFile", resourceCulture);
            }
        }
        
        public static string NewFilesFolderPathText {
            get {
                return ResourceManager.GetString("NewFilesFolderPathText", resourceCulture);
            }
        }
        
        public static string NewFolder {
            get {
                return ResourceManager.GetString("NewFolder", resourceCulture);
            }
        }
        
        public static string NewFontStyleName {
            get {
                return ResourceManager.GetString("NewFontStyleName", resourceCulture);
            }
        }
        
        public static string NewGroupText {
            get {
                return ResourceManager.GetString("NewGroupText", resourceCulture);
            }
        }
        
        public static string NewHyperlinkText {
            get {
                return ResourceManager.GetString("NewHyperlinkText", resourceCulture);
            }
        }
        
        public static string NewLinkForHierarchyInReference {
            get {
                return ResourceManager.GetString("NewLinkForHierarchyInReference", resourceCulture);
            }
        }
        
        public static string NewMessageCommandCaption {
            get {
                return ResourceManager.GetString("NewMessageCommandCaption", resourceCulture);
            }
        }
        
        public static string NewMessageIconText {
            get {
                return ResourceManager.GetString("NewMessageIconText", resourceCulture);
            }
        }
        
        public static string NewNote {
            get {
                return ResourceManager.GetString("NewNote", resourceCulture);
            }
        }
        
        public static string NewObject {
            get {
                return ResourceManager.GetString("NewObject", resourceCulture);
            }
        }
        
        public static string NewObjectClass {
            get {
                return ResourceManager.GetString("NewObjectClass", resourceCulture);
            }
        }
        
        public static string NewObjectsType {
            get {
                return ResourceManager.GetString("NewObjectsType", resourceCulture);
            }
        }
        
        public static string NewPageCaption {
            get {
                return ResourceManager.GetString("NewPageCaption", resourceCulture);
            }
        }
        
        public static string NewPanelText {
            get {
                return ResourceManager.GetString("NewPanelText", resourceCulture);
            }
        }
        
        public static string NewParentText {
            get {
                return ResourceManager.GetString("NewParentText", resourceCulture);
            }
        }
        
        public static string NewPassword {
            get {
                return ResourceManager.GetString("NewPassword", resourceCulture);
            }
        }
        
        public static string NewRedirectRule {
            get {
                return ResourceManager.GetString("NewRedirectRule", resourceCulture);
            }
        }
        
        public static string NewRedirectRuleAction {
            get {
                return ResourceManager.GetString("NewRedirectRuleAction", resourceCulture);
            }
        }
        
        public static string NewRedirectRuleMenuCaption {
            get {
                return ResourceManager.GetString("NewRedirectRuleMenuCaption", resourceCulture);
            }
        }
        
        public static string NewReferenceHyperlinkPropertiesText {
            get {
                return ResourceManager.GetString("NewReferenceHyperlinkPropertiesText", resourceCulture);
            }
        }
        
        public static string NewReferenceHyperlinkText {
            get {
                return ResourceManager.GetString("NewReferenceHyperlinkText", resourceCulture);
            }
        }
        
        public static string NewReminderCommandCaption {
            get {
                return ResourceManager.GetString("NewReminderCommandCaption", resourceCulture);
            }
        }
        
        public static string NewRemindersExistText {
            get {
                return ResourceManager.GetString("NewRemindersExistText", resourceCulture);
            }
        }
        
        public static string NewRemindersText {
            get {
                return ResourceManager.GetString("NewRemindersText", resourceCulture);
            }
        }
        
        public static string NewReportSection {
            get {
                return ResourceManager.GetString("NewReportSection", resourceCulture);
            }
        }
        
        public static string NewRuleText {
            get {
                return ResourceManager.GetString("NewRuleText", resourceCulture);
            }
        }
        
        public static string NewScheme {
            get {
                return ResourceManager.GetString("NewScheme", resourceCulture);
            }
        }
        
        public static string NewSearchFolder {
            get {
                return ResourceManager.GetString("NewSearchFolder", resourceCulture);
            }
        }
        
        public static string NewServerEventHandlerText {
            get {
                return ResourceManager.GetString("NewServerEventHandlerText", resourceCulture);
            }
        }
        
        public static string NewSessionText {
            get {
                return ResourceManager.GetString("NewSessionText", resourceCulture);
            }
        }
        
        public static string NewSortRule {
            get {
                return ResourceManager.GetString("NewSortRule", resourceCulture);
            }
        }
        
        public static string NewSortRuleAction {
            get {
                return ResourceManager.GetString("NewSortRuleAction", resourceCulture);
            }
        }
        
        public static string NewStage {
            get {
                return ResourceManager.GetString("NewStage", resourceCulture);
            }
        }
        
        public static string NewSubscribtionText {
            get {
                return ResourceManager.GetString("NewSubscribtionText", resourceCulture);
            }
        }
        
        public static string NewSystemEventHandlerText {
            get {
                return ResourceManager.GetString("NewSystemEventHandlerText", resourceCulture);
            }
        }
        
        public static string NewSystemWindowLinkText {
            get {
                return ResourceManager.GetString("NewSystemWindowLinkText", resourceCulture);
            }
        }
        
        public static string NewTaskCommandCaption {
            get {
                return ResourceManager.GetString("NewTaskCommandCaption", resourceCulture);
            }
        }
        
        public static string NewTaskOnWorkflowStartedText {
            get {
                return ResourceManager.GetString("NewTaskOnWorkflowStartedText", resourceCulture);
            }
        }
        
        public static string NewTaskOnWorkflowText {
            get {
                return ResourceManager.GetString("NewTaskOnWorkflowText", resourceCulture);
            }
        }
        
        public static string NewTaskResponsibleText {
            get {
                return ResourceManager.GetString("NewTaskResponsibleText", resourceCulture);
            }
        }
        
        public static string NewTaskStatusText {
            get {
                return ResourceManager.GetString("NewTaskStatusText", resourceCulture);
            }
        }
        
        public static string NewText {
            get {
                return ResourceManager.GetString("NewText", resourceCulture);
            }
        }
        
        public static string NewVariable {
            get {
                return ResourceManager.GetString("NewVariable", resourceCulture);
            }
        }
        
        public static string NewVariableCaption {
            get {
                return ResourceManager.GetString("NewVariableCaption", resourceCulture);
            }
        }
        
        public static string NewVariableText {
            get {
                return ResourceManager.GetString("NewVariableText", resourceCulture);
            }
        }
        
        public static string NewVariantMenuCaption {
            get {
                return ResourceManager.GetString("NewVariantMenuCaption", resourceCulture);
            }
        }
        
        public static string NewVersionMenuCaption {
            get {
                return ResourceManager.GetString("NewVersionMenuCaption", resourceCulture);
            }
        }
        
        public static string NewWindowMenuCaption {
            get {
                return ResourceManager.GetString("NewWindowMenuCaption", resourceCulture);
            }
        }
        
        public static string NewWindowText {
            get {
                return ResourceManager.GetString("NewWindowText", resourceCulture);
            }
        }
        
        public static string NewWorkflowMenuCaption {
            get {
                return ResourceManager.GetString("NewWorkflowMenuCaption", resourceCulture);
            }
        }
        
        public static string NewWorkflowText {
            get {
                return ResourceManager.GetString("NewWorkflowText", resourceCulture);
            }
        }
        
        public static string NewWorkingPageLinkText {
            get {
                return ResourceManager.GetString("NewWorkingPageLinkText", resourceCulture);
            }
        }
        
        public static string NewWorkingPageText {
            get {
                return ResourceManager.GetString("NewWorkingPageText", resourceCulture);
            }
        }
        
        public static string NextCaptionText {
            get {
                return ResourceManager.GetString("NextCaptionText", resourceCulture);
            }
        }
        
        public static string NextCurrentMonth {
            get {
                return ResourceManager.GetString("NextCurrentMonth", resourceCulture);
            }
        }
        
        public static string NextCurrentWeek {
            get {
                return ResourceManager.GetString("NextCurrentWeek", resourceCulture);
            }
        }
        
        public static string NextExecuteDateColumnCaption {
            get {
                return ResourceManager.GetString("NextExecuteDateColumnCaption", resourceCulture);
            }
        }
        
        public static string NextHourOperationText {
            get {
                return ResourceManager.GetString("NextHourOperationText", resourceCulture);
            }
        }
        
        public static string NextItemText {
            get {
                return ResourceManager.GetString("NextItemText", resourceCulture);
            }
        }
        
        public static string NextMonthOperationText {
            get {
                return ResourceManager.GetString("NextMonthOperationText", resourceCulture);
            }
        }
        
        public static string NextPage {
            get {
                return ResourceManager.GetString("NextPage", resourceCulture);
            }
        }
        
        public static string NextText {
            get {
                return ResourceManager.GetString("NextText", resourceCulture);
            }
        }
        
        public static string NextVisibleMonth {
            get {
                return ResourceManager.GetString("NextVisibleMonth", resourceCulture);
            }
        }
        
        public static string NextVisibleWeek {
            get {
                return ResourceManager.GetString("NextVisibleWeek", resourceCulture);
            }
        }
        
        public static string NextWeekOperationText {
            get {
                return ResourceManager.GetString("NextWeekOperationText", resourceCulture);
            }
        }
        
        public static string NextWizardPageText {
            get {
                return ResourceManager.GetString("NextWizardPageText", resourceCulture);
            }
        }
        
        public static string NextYearOperationText {
            get {
                return ResourceManager.GetString("NextYearOperationText", resourceCulture);
            }
        }
        
        public static string NoAssignments {
            get {
                return ResourceManager.GetString("NoAssignments", resourceCulture);
            }
        }
        
        public static string NoDataOnScheduleChart {
            get {
                return ResourceManager.GetString("NoDataOnScheduleChart", resourceCulture);
            }
        }
        
        public static string NoEntryPoints {
            get {
                return ResourceManager.GetString("NoEntryPoints", resourceCulture);
            }
        }
        
        public static string NoErrorsText {
            get {
                return ResourceManager.GetString("NoErrorsText", resourceCulture);
            }
        }
        
        public static string NoFixText {
            get {
                return ResourceManager.GetString("NoFixText", resourceCulture);
            }
        }
        
        public static string NoGroupColumn {
            get {
                return ResourceManager.GetString("NoGroupColumn", resourceCulture);
            }
        }
        
        public static string NoIcon {
            get {
                return ResourceManager.GetString("NoIcon", resourceCulture);
            }
        }
        
        public static string NoIfOperatorUnipathTooltipText {
            get {
                return ResourceManager.GetString("NoIfOperatorUnipathTooltipText", resourceCulture);
            }
        }
        
        public static string NoInputParameters {
            get {
                return ResourceManager.GetString("NoInputParameters", resourceCulture);
            }
        }
        
        public static string NoLinks {
            get {
                return ResourceManager.GetString("NoLinks", resourceCulture);
            }
        }
        
        public static string NoMatches {
            get {
                return ResourceManager.GetString("NoMatches", resourceCulture);
            }
        }
        
        public static string NomenclatureAllObjectCompareType {
            get {
                return ResourceManager.GetString("NomenclatureAllObjectCompareType", resourceCulture);
            }
        }
        
        public static string NomenclatureAndProductsText {
            get {
                return ResourceManager.GetString("NomenclatureAndProductsText", resourceCulture);
            }
        }
        
        public static string NomenclatureAppName {
            get {
                return ResourceManager.GetString("NomenclatureAppName", resourceCulture);
            }
        }
        
        public static string NomenclatureCategoryNameText {
            get {
                return ResourceManager.GetString("NomenclatureCategoryNameText", resourceCulture);
            }
        }
        
        public static string NomenclatureClassAdditionalSettingsDialogName {
            get {
                return ResourceManager.GetString("NomenclatureClassAdditionalSettingsDialogName", resourceCulture);
            }
        }
        
        public static string NomenclatureComparingText {
            get {
                return ResourceManager.GetString("NomenclatureComparingText", resourceCulture);
            }
        }
        
        public static string NomenclatureCreateAltRepEventName {
            get {
                return ResourceManager.GetString("NomenclatureCreateAltRepEventName", resourceCulture);
            }
        }
        
        public static string NomenclatureCreateVariantEventName {
            get {
                return ResourceManager.GetString("NomenclatureCreateVariantEventName", resourceCulture);
            }
        }
        
        public static string NomenclatureCreateVersionEventName {
            get {
                return ResourceManager.GetString("NomenclatureCreateVersionEventName", resourceCulture);
            }
        }
        
        public static string NomenclatureEntrancesOnOneLevelText {
            get {
                return ResourceManager.GetString("NomenclatureEntrancesOnOneLevelText", resourceCulture);
            }
        }
        
        public static string NomenclatureEqualsObjectCompareType {
            get {
                return ResourceManager.GetString("NomenclatureEqualsObjectCompareType", resourceCulture);
            }
        }
        
        public static string NomenclatureLicense {
            get {
                return ResourceManager.GetString("NomenclatureLicense", resourceCulture);
            }
        }
        
        public static string NomenclatureNotEqualsObjectCompareType {
            get {
                return ResourceManager.GetString("NomenclatureNotEqualsObjectCompareType", resourceCulture);
            }
        }
        
        public static string NomenclatureObject {
            get {
                return ResourceManager.GetString("NomenclatureObject", resourceCulture);
            }
        }
        
        public static string NomenclatureParameter {
            get {
                return ResourceManager.GetString("NomenclatureParameter", resourceCulture);
            }
        }
        
        public static string NomenclatureParameterID {
            get {
                return ResourceManager.GetString("NomenclatureParameterID", resourceCulture);
            }
        }
        
        public static string NomenclatureSave {
            get {
                return ResourceManager.GetString("NomenclatureSave", resourceCulture);
            }
        }
        
        public static string NomenclatureShowTypeEntrancesText {
            get {
                return ResourceManager.GetString("NomenclatureShowTypeEntrancesText", resourceCulture);
            }
        }
        
        public static string NomenclatureText {
            get {
                return ResourceManager.GetString("NomenclatureText", resourceCulture);
            }
        }
        
        public static string NomenclatureUpdateByVariantEventName {
            get {
                return ResourceManager.GetString("NomenclatureUpdateByVariantEventName", resourceCulture);
            }
        }
        
        public static string Nominal {
            get {
                return ResourceManager.GetString("Nominal", resourceCulture);
            }
        }
        
        public static string NoName {
            get {
                return ResourceManager.GetString("NoName", resourceCulture);
            }
        }
        
        public static string NoNameCaption {
            get {
                return ResourceManager.GetString("NoNameCaption", resourceCulture);
            }
        }
        
        public static string NoNameText {
            get {
                return ResourceManager.GetString("NoNameText", resourceCulture);
            }
        }
        
        public static string NoneSummaryType {
            get {
                return ResourceManager.GetString("NoneSummaryType", resourceCulture);
            }
        }
        
        public static string NonExistentDomain {
            get {
                return ResourceManager.GetString("NonExistentDomain", resourceCulture);
            }
        }
        
        public static string NoObjects {
            get {
                return ResourceManager.GetString("NoObjects", resourceCulture);
            }
        }
        
        public static string NoParameters {
            get {
                return ResourceManager.GetString("NoParameters", resourceCulture);
            }
        }
        
        public static string NoPicture {
            get {
                return ResourceManager.GetString("NoPicture", resourceCulture);
            }
        }
        
        public static string NoPrintableData {
            get {
                return ResourceManager.GetString("NoPrintableData", resourceCulture);
            }
        }
        
        public static string NoPrototypesText {
            get {
                return ResourceManager.GetString("NoPrototypesText", resourceCulture);
            }
        }
        
        public static string NormalFontStyle {
            get {
                return ResourceManager.GetString("NormalFontStyle", resourceCulture);
            }
        }
        
        public static string NormalizedFieldName {
            get {
                return ResourceManager.GetString("NormalizedFieldName", resourceCulture);
            }
        }
        
        public static string NormalText {
            get {
                return ResourceManager.GetString("NormalText", resourceCulture);
            }
        }
        
        public static string NorthernLightsPaletteText {
            get {
                return ResourceManager.GetString("NorthernLightsPaletteText", resourceCulture);
            }
        }
        
        public static string NoSubjectText {
            get {
                return ResourceManager.GetString("NoSubjectText", resourceCulture);
            }
        }
        
        public static string NotAccessible {
            get {
                return ResourceManager.GetString("NotAccessible", resourceCulture);
            }
        }
        
        public static string NotActualObjectVersionDlgDescription {
            get {
                return ResourceManager.GetString("NotActualObjectVersionDlgDescription", resourceCulture);
            }
        }
        
        public static string NotAllObjectsAreListsOfObjects {
            get {
                return ResourceManager.GetString("NotAllObjectsAreListsOfObjects", resourceCulture);
            }
        }
        
        public static string NotAllObjectsBelongToSameListOfObjects {
            get {
                return ResourceManager.GetString("NotAllObjectsBelongToSameListOfObjects", resourceCulture);
            }
        }
        
        public static string NotApplyInProjectText {
            get {
                return ResourceManager.GetString("NotApplyInProjectText", resourceCulture);
            }
        }
        
        public static string NoTaskResponsibleText {
            get {
                return ResourceManager.GetString("NoTaskResponsibleText", resourceCulture);
            }
        }
        
        public static string NoTasks {
            get {
                return ResourceManager.GetString("NoTasks", resourceCulture);
            }
        }
        
        public static string NotationKeys {
            get {
                return ResourceManager.GetString("NotationKeys", resourceCulture);
            }
        }
        
        public static string NotBindGroupBindModeTypeText {
            get {
                return ResourceManager.GetString("NotBindGroupBindModeTypeText", resourceCulture);
            }
        }
    }
}

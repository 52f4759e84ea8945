namespace SelroLia.DOCs.Resources.Strings {
    public partial class Texts {
        
        public static string ParentObjectForNewObjectsText {
            get {
                return ResourceManager.GetString("ParentObjectForNewObjectsText", resourceCulture);
            }
        }
        
        public static string ParentObjectNotCreated {
            get {
                return ResourceManager.GetString("ParentObjectNotCreated", resourceCulture);
            }
        }
        
        public static string ParentObjectNotFound {
            get {
                return ResourceManager.GetString("ParentObjectNotFound", resourceCulture);
            }
        }
        
        public static string ParentObjectsText {
            get {
                return ResourceManager.GetString("ParentObjectsText", resourceCulture);
            }
        }
        
        public static string ParentObjectText {
            get {
                return ResourceManager.GetString("ParentObjectText", resourceCulture);
            }
        }
        
        public static string ParentParameter {
            get {
                return ResourceManager.GetString("ParentParameter", resourceCulture);
            }
        }
        
        public static string ParentReferenceAccess {
            get {
                return ResourceManager.GetString("ParentReferenceAccess", resourceCulture);
            }
        }
        
        public static string ParentSetModeNotSetText {
            get {
                return ResourceManager.GetString("ParentSetModeNotSetText", resourceCulture);
            }
        }
        
        public static string ParentSetModeNotSupportedForComplexHierarchyLink {
            get {
                return ResourceManager.GetString("ParentSetModeNotSupportedForComplexHierarchyLink", resourceCulture);
            }
        }
        
        public static string ParentSetModeReplaceText {
            get {
                return ResourceManager.GetString("ParentSetModeReplaceText", resourceCulture);
            }
        }
        
        public static string ParentSetModeText {
            get {
                return ResourceManager.GetString("ParentSetModeText", resourceCulture);
            }
        }
        
        public static string ParentTaskLabelTextFormat {
            get {
                return ResourceManager.GetString("ParentTaskLabelTextFormat", resourceCulture);
            }
        }
        
        public static string PartConvertFromOperatorUnipathTooltipText {
            get {
                return ResourceManager.GetString("PartConvertFromOperatorUnipathTooltipText", resourceCulture);
            }
        }
        
        public static string PartLoadedComplexObjectsGenitive {
            get {
                return ResourceManager.GetString("PartLoadedComplexObjectsGenitive", resourceCulture);
            }
        }
        
        public static string PartLoadedComplexObjectsPlural {
            get {
                return ResourceManager.GetString("PartLoadedComplexObjectsPlural", resourceCulture);
            }
        }
        
        public static string PartLoadedComplexObjectsSingular {
            get {
                return ResourceManager.GetString("PartLoadedComplexObjectsSingular", resourceCulture);
            }
        }
        
        public static string PartLoadedObjectsGenitive {
            get {
                return ResourceManager.GetString("PartLoadedObjectsGenitive", resourceCulture);
            }
        }
        
        public static string PartLoadedObjectsPlural {
            get {
                return ResourceManager.GetString("PartLoadedObjectsPlural", resourceCulture);
            }
        }
        
        public static string PartLoadedObjectsSingular {
            get {
                return ResourceManager.GetString("PartLoadedObjectsSingular", resourceCulture);
            }
        }
        
        public static string PartLoadedObjectsText {
            get {
                return ResourceManager.GetString("PartLoadedObjectsText", resourceCulture);
            }
        }
        
        public static string PartLoadedObjectsText_NotFull {
            get {
                return ResourceManager.GetString("PartLoadedObjectsText_NotFull", resourceCulture);
            }
        }
        
        public static string Password {
            get {
                return ResourceManager.GetString("Password", resourceCulture);
            }
        }
        
        public static string PasswordChangingText {
            get {
                return ResourceManager.GetString("PasswordChangingText", resourceCulture);
            }
        }
        
        public static string PasswordDuration {
            get {
                return ResourceManager.GetString("PasswordDuration", resourceCulture);
            }
        }
        
        public static string PasswordEditCaption {
            get {
                return ResourceManager.GetString("PasswordEditCaption", resourceCulture);
            }
        }
        
        public static string PasswordExpired {
            get {
                return ResourceManager.GetString("PasswordExpired", resourceCulture);
            }
        }
        
        public static string PasswordParameterTypeText {
            get {
                return ResourceManager.GetString("PasswordParameterTypeText", resourceCulture);
            }
        }
        
        public static string PasswordPolicyDialogTitle {
            get {
                return ResourceManager.GetString("PasswordPolicyDialogTitle", resourceCulture);
            }
        }
        
        public static string PasswordPolicyMenuCaption {
            get {
                return ResourceManager.GetString("PasswordPolicyMenuCaption", resourceCulture);
            }
        }
        
        public static string PasteAs {
            get {
                return ResourceManager.GetString("PasteAs", resourceCulture);
            }
        }
        
        public static string PasteCaption {
            get {
                return ResourceManager.GetString("PasteCaption", resourceCulture);
            }
        }
        
        public static string PasteFromCurrentColumn {
            get {
                return ResourceManager.GetString("PasteFromCurrentColumn", resourceCulture);
            }
        }
        
        public static string PasteHintText {
            get {
                return ResourceManager.GetString("PasteHintText", resourceCulture);
            }
        }
        
        public static string PastelKitPaletteText {
            get {
                return ResourceManager.GetString("PastelKitPaletteText", resourceCulture);
            }
        }
        
        public static string PasteMenuCaption {
            get {
                return ResourceManager.GetString("PasteMenuCaption", resourceCulture);
            }
        }
        
        public static string PasteViewSelectionWarning {
            get {
                return ResourceManager.GetString("PasteViewSelectionWarning", resourceCulture);
            }
        }
        
        public static string PathA {
            get {
                return ResourceManager.GetString("PathA", resourceCulture);
            }
        }
        
        public static string PathB {
            get {
                return ResourceManager.GetString("PathB", resourceCulture);
            }
        }
        
        public static string PathIsNotSet {
            get {
                return ResourceManager.GetString("PathIsNotSet", resourceCulture);
            }
        }
        
        public static string PathReturnIncorrectType {
            get {
                return ResourceManager.GetString("PathReturnIncorrectType", resourceCulture);
            }
        }
        
        public static string PathReturnIncorrectTypeForMany {
            get {
                return ResourceManager.GetString("PathReturnIncorrectTypeForMany", resourceCulture);
            }
        }
        
        public static string PathReturnPossiblyIncorrectTypeForMany {
            get {
                return ResourceManager.GetString("PathReturnPossiblyIncorrectTypeForMany", resourceCulture);
            }
        }
        
        public static string PathShouldNotReturnParameter {
            get {
                return ResourceManager.GetString("PathShouldNotReturnParameter", resourceCulture);
            }
        }
        
        public static string PathShouldReturnParameterType {
            get {
                return ResourceManager.GetString("PathShouldReturnParameterType", resourceCulture);
            }
        }
        
        public static string PathShouldReturnParameterTypeAber {
            get {
                return ResourceManager.GetString("PathShouldReturnParameterTypeAber", resourceCulture);
            }
        }
        
        public static string PathText {
            get {
                return ResourceManager.GetString("PathText", resourceCulture);
            }
        }
        
        public static string PathToLink {
            get {
                return ResourceManager.GetString("PathToLink", resourceCulture);
            }
        }
        
        public static string PathToObjectFormat {
            get {
                return ResourceManager.GetString("PathToObjectFormat", resourceCulture);
            }
        }
        
        public static string PathToParameterText {
            get {
                return ResourceManager.GetString("PathToParameterText", resourceCulture);
            }
        }
        
        public static string PauseWorkflowStatusText {
            get {
                return ResourceManager.GetString("PauseWorkflowStatusText", resourceCulture);
            }
        }
        
        public static string PdfPreviewModuleText {
            get {
                return ResourceManager.GetString("PdfPreviewModuleText", resourceCulture);
            }
        }
        
        public static string PentagonModelTypeText {
            get {
                return ResourceManager.GetString("PentagonModelTypeText", resourceCulture);
            }
        }
        
        public static string PercentageOfCompletionColumnCaption {
            get {
                return ResourceManager.GetString("PercentageOfCompletionColumnCaption", resourceCulture);
            }
        }
        
        public static string PercentColumnCaption {
            get {
                return ResourceManager.GetString("PercentColumnCaption", resourceCulture);
            }
        }
        
        public static string PercentCompleteText {
            get {
                return ResourceManager.GetString("PercentCompleteText", resourceCulture);
            }
        }
        
        public static string PercentPerformanceText {
            get {
                return ResourceManager.GetString("PercentPerformanceText", resourceCulture);
            }
        }
        
        public static string PercentRatioText {
            get {
                return ResourceManager.GetString("PercentRatioText", resourceCulture);
            }
        }
        
        public static string PercentText {
            get {
                return ResourceManager.GetString("PercentText", resourceCulture);
            }
        }
        
        public static string PersonalViews {
            get {
                return ResourceManager.GetString("PersonalViews", resourceCulture);
            }
        }
        
        public static string PersonalViewsAllUsers {
            get {
                return ResourceManager.GetString("PersonalViewsAllUsers", resourceCulture);
            }
        }
        
        public static string PickAll {
            get {
                return ResourceManager.GetString("PickAll", resourceCulture);
            }
        }
        
        public static string PickAType {
            get {
                return ResourceManager.GetString("PickAType", resourceCulture);
            }
        }
        
        public static string Picture {
            get {
                return ResourceManager.GetString("Picture", resourceCulture);
            }
        }
        
        public static string PieceSelection {
            get {
                return ResourceManager.GetString("PieceSelection", resourceCulture);
            }
        }
        
        public static string PieText {
            get {
                return ResourceManager.GetString("PieText", resourceCulture);
            }
        }
        
        public static string PivotTable {
            get {
                return ResourceManager.GetString("PivotTable", resourceCulture);
            }
        }
        
        public static string PlaceOfExecutionCodeText {
            get {
                return ResourceManager.GetString("PlaceOfExecutionCodeText", resourceCulture);
            }
        }
        
        public static string PlanEndTime {
            get {
                return ResourceManager.GetString("PlanEndTime", resourceCulture);
            }
        }
        
        public static string PlannedDateColumnCaption {
            get {
                return ResourceManager.GetString("PlannedDateColumnCaption", resourceCulture);
            }
        }
        
        public static string PlannedDateFixedColumnCaption {
            get {
                return ResourceManager.GetString("PlannedDateFixedColumnCaption", resourceCulture);
            }
        }
        
        public static string PlannedFinishColumnCaption {
            get {
                return ResourceManager.GetString("PlannedFinishColumnCaption", resourceCulture);
            }
        }
        
        public static string PlannedStartColumnCaption {
            get {
                return ResourceManager.GetString("PlannedStartColumnCaption", resourceCulture);
            }
        }
        
        public static string PlaySoundOnNewMessageText {
            get {
                return ResourceManager.GetString("PlaySoundOnNewMessageText", resourceCulture);
            }
        }
        
        public static string PleaseWait {
            get {
                return ResourceManager.GetString("PleaseWait", resourceCulture);
            }
        }
        
        public static string Plugins {
            get {
                return ResourceManager.GetString("Plugins", resourceCulture);
            }
        }
        
        public static string PluginsMenuCaption {
            get {
                return ResourceManager.GetString("PluginsMenuCaption", resourceCulture);
            }
        }
        
        public static string PluginsRegistration {
            get {
                return ResourceManager.GetString("PluginsRegistration", resourceCulture);
            }
        }
        
        public static string PMInspectorEnableButtonToolTip {
            get {
                return ResourceManager.GetString("PMInspectorEnableButtonToolTip", resourceCulture);
            }
        }
        
        public static string PointAlignmentHintText {
            get {
                return ResourceManager.GetString("PointAlignmentHintText", resourceCulture);
            }
        }
        
        public static string PointAlignmentText {
            get {
                return ResourceManager.GetString("PointAlignmentText", resourceCulture);
            }
        }
        
        public static string PointIntegrationTabName {
            get {
                return ResourceManager.GetString("PointIntegrationTabName", resourceCulture);
            }
        }
        
        public static string PointsFormulaText {
            get {
                return ResourceManager.GetString("PointsFormulaText", resourceCulture);
            }
        }
        
        public static string PointsText {
            get {
                return ResourceManager.GetString("PointsText", resourceCulture);
            }
        }
        
        public static string Polar2DDiagram {
            get {
                return ResourceManager.GetString("Polar2DDiagram", resourceCulture);
            }
        }
        
        public static string PolygonText {
            get {
                return ResourceManager.GetString("PolygonText", resourceCulture);
            }
        }
        
        public static string PopUpMenuBarTypeText {
            get {
                return ResourceManager.GetString("PopUpMenuBarTypeText", resourceCulture);
            }
        }
        
        public static string PopupRtfEditControlName {
            get {
                return ResourceManager.GetString("PopupRtfEditControlName", resourceCulture);
            }
        }
        
        public static string Port {
            get {
                return ResourceManager.GetString("Port", resourceCulture);
            }
        }
        
        public static string PortClosed {
            get {
                return ResourceManager.GetString("PortClosed", resourceCulture);
            }
        }
        
        public static string PortIsBusyOnStartServerFormat {
            get {
                return ResourceManager.GetString("PortIsBusyOnStartServerFormat", resourceCulture);
            }
        }
        
        public static string PortOpened {
            get {
                return ResourceManager.GetString("PortOpened", resourceCulture);
            }
        }
        
        public static string PortSynSent {
            get {
                return ResourceManager.GetString("PortSynSent", resourceCulture);
            }
        }
        
        public static string Position {
            get {
                return ResourceManager.GetString("Position", resourceCulture);
            }
        }
        
        public static string PossibleValues {
            get {
                return ResourceManager.GetString("PossibleValues", resourceCulture);
            }
        }
        
        public static string PostgreSqlName {
            get {
                return ResourceManager.GetString("PostgreSqlName", resourceCulture);
            }
        }
        
        public static string Precision {
            get {
                return ResourceManager.GetString("Precision", resourceCulture);
            }
        }
        
        public static string PrevCaptionText {
            get {
                return ResourceManager.GetString("PrevCaptionText", resourceCulture);
            }
        }
        
        public static string PrevDbVersionText {
            get {
                return ResourceManager.GetString("PrevDbVersionText", resourceCulture);
            }
        }
        
        public static string PreviewCurrentFileText {
            get {
                return ResourceManager.GetString("PreviewCurrentFileText", resourceCulture);
            }
        }
        
        public static string PreviewDdxText {
            get {
                return ResourceManager.GetString("PreviewDdxText", resourceCulture);
            }
        }
        
        public static string PreviewersManagementText {
            get {
                return ResourceManager.GetString("PreviewersManagementText", resourceCulture);
            }
        }
        
        public static string PreviewersNameColumnCaption {
            get {
                return ResourceManager.GetString("PreviewersNameColumnCaption", resourceCulture);
            }
        }
        
        public static string PreviewersText {
            get {
                return ResourceManager.GetString("PreviewersText", resourceCulture);
            }
        }
        
        public static string PreviewFilesFromFileReferenceText {
            get {
                return ResourceManager.GetString("PreviewFilesFromFileReferenceText", resourceCulture);
            }
        }
        
        public static string PreviewFilesFromLinkXText {
            get {
                return ResourceManager.GetString("PreviewFilesFromLinkXText", resourceCulture);
            }
        }
        
        public static string PreviewFilesFromText {
            get {
                return ResourceManager.GetString("PreviewFilesFromText", resourceCulture);
            }
        }
        
        public static string PreviewFilesFromXText {
            get {
                return ResourceManager.GetString("PreviewFilesFromXText", resourceCulture);
            }
        }
        
        public static string PreviewFilteredObjectsCount {
            get {
                return ResourceManager.GetString("PreviewFilteredObjectsCount", resourceCulture);
            }
        }
        
        public static string PreviewMenuCaption {
            get {
                return ResourceManager.GetString("PreviewMenuCaption", resourceCulture);
            }
        }
        
        public static string PreviewMenuHint {
            get {
                return ResourceManager.GetString("PreviewMenuHint", resourceCulture);
            }
        }
        
        public static string PreviewModuleInformation {
            get {
                return ResourceManager.GetString("PreviewModuleInformation", resourceCulture);
            }
        }
        
        public static string PreviewModuleText {
            get {
                return ResourceManager.GetString("PreviewModuleText", resourceCulture);
            }
        }
        
        public static string PreviewPanel {
            get {
                return ResourceManager.GetString("PreviewPanel", resourceCulture);
            }
        }
        
        public static string PreviewReportsText {
            get {
                return ResourceManager.GetString("PreviewReportsText", resourceCulture);
            }
        }
        
        public static string PreviewText {
            get {
                return ResourceManager.GetString("PreviewText", resourceCulture);
            }
        }
        
        public static string PreviewWindowMenuCaption {
            get {
                return ResourceManager.GetString("PreviewWindowMenuCaption", resourceCulture);
            }
        }
        
        public static string PreviousCurrentMonth {
            get {
                return ResourceManager.GetString("PreviousCurrentMonth", resourceCulture);
            }
        }
        
        public static string PreviousCurrentWeek {
            get {
                return ResourceManager.GetString("PreviousCurrentWeek", resourceCulture);
            }
        }
        
        public static string PreviousItemText {
            get {
                return ResourceManager.GetString("PreviousItemText", resourceCulture);
            }
        }
        
        public static string PreviousPage {
            get {
                return ResourceManager.GetString("PreviousPage", resourceCulture);
            }
        }
        
        public static string PreviousVisibleMonth {
            get {
                return ResourceManager.GetString("PreviousVisibleMonth", resourceCulture);
            }
        }
        
        public static string PreviousVisibleWeek {
            get {
                return ResourceManager.GetString("PreviousVisibleWeek", resourceCulture);
            }
        }
        
        public static string PrimaryKeyText {
            get {
                return ResourceManager.GetString("PrimaryKeyText", resourceCulture);
            }
        }
        
        public static string PrimaryObjectUsage {
            get {
                return ResourceManager.GetString("PrimaryObjectUsage", resourceCulture);
            }
        }
        
        public static string PrimaryUsage {
            get {
                return ResourceManager.GetString("PrimaryUsage", resourceCulture);
            }
        }
        
        public static string PrimitivesText {
            get {
                return ResourceManager.GetString("PrimitivesText", resourceCulture);
            }
        }
        
        public static string PrintAndExportMenuCaption {
            get {
                return ResourceManager.GetString("PrintAndExportMenuCaption", resourceCulture);
            }
        }
        
        public static string PrinterText {
            get {
                return ResourceManager.GetString("PrinterText", resourceCulture);
            }
        }
        
        public static string PrintingOfChartNotAvailableWhileLoading {
            get {
                return ResourceManager.GetString("PrintingOfChartNotAvailableWhileLoading", resourceCulture);
            }
        }
        
        public static string PrintingProcess {
            get {
                return ResourceManager.GetString("PrintingProcess", resourceCulture);
            }
        }
        
        public static string PrintMenuCaption {
            get {
                return ResourceManager.GetString("PrintMenuCaption", resourceCulture);
            }
        }
        
        public static string PrintObjectMenuHint {
            get {
                return ResourceManager.GetString("PrintObjectMenuHint", resourceCulture);
            }
        }
        
        public static string PrintPreview {
            get {
                return ResourceManager.GetString("PrintPreview", resourceCulture);
            }
        }
        
        public static string PrintPreviewMenuCaption {
            get {
                return ResourceManager.GetString("PrintPreviewMenuCaption", resourceCulture);
            }
        }
        
        public static string PrintProfileNotSelected {
            get {
                return ResourceManager.GetString("PrintProfileNotSelected", resourceCulture);
            }
        }
        
        public static string PrintResolutionText {
            get {
                return ResourceManager.GetString("PrintResolutionText", resourceCulture);
            }
        }
        
        public static string PrintScheduleChart {
            get {
                return ResourceManager.GetString("PrintScheduleChart", resourceCulture);
            }
        }
        
        public static string PrintText {
            get {
                return ResourceManager.GetString("PrintText", resourceCulture);
            }
        }
        
        public static string PriorityText {
            get {
                return ResourceManager.GetString("PriorityText", resourceCulture);
            }
        }
        
        public static string PrivateFolderPrototypeId {
            get {
                return ResourceManager.GetString("PrivateFolderPrototypeId", resourceCulture);
            }
        }
        
        public static string PrivateSearchQueries {
            get {
                return ResourceManager.GetString("PrivateSearchQueries", resourceCulture);
            }
        }
        
        public static string PrivateText {
            get {
                return ResourceManager.GetString("PrivateText", resourceCulture);
            }
        }
        
        public static string ProceduresCategoryNameText {
            get {
                return ResourceManager.GetString("ProceduresCategoryNameText", resourceCulture);
            }
        }
        
        public static string ProceedToObjectDlgDescription {
            get {
                return ResourceManager.GetString("ProceedToObjectDlgDescription", resourceCulture);
            }
        }
        
        public static string ProcentParameterTypeText {
            get {
                return ResourceManager.GetString("ProcentParameterTypeText", resourceCulture);
            }
        }
        
        public static string ProcessesCategoryNameText {
            get {
                return ResourceManager.GetString("ProcessesCategoryNameText", resourceCulture);
            }
        }
        
        public static string ProcessesCommandsText {
            get {
                return ResourceManager.GetString("ProcessesCommandsText", resourceCulture);
            }
        }
        
        public static string ProcessesModelAppName {
            get {
                return ResourceManager.GetString("ProcessesModelAppName", resourceCulture);
            }
        }
        
        public static string ProcessesUIAppName {
            get {
                return ResourceManager.GetString("ProcessesUIAppName", resourceCulture);
            }
        }
        
        public static string ProcessingServerAnswer {
            get {
                return ResourceManager.GetString("ProcessingServerAnswer", resourceCulture);
            }
        }
        
        public static string ProcessMonitorText {
            get {
                return ResourceManager.GetString("ProcessMonitorText", resourceCulture);
            }
        }
        
        public static string ProcessStartText {
            get {
                return ResourceManager.GetString("ProcessStartText", resourceCulture);
            }
        }
        
        public static string ProducedProductNotFound {
            get {
                return ResourceManager.GetString("ProducedProductNotFound", resourceCulture);
            }
        }
        
        public static string ProductIsNotSelected {
            get {
                return ResourceManager.GetString("ProductIsNotSelected", resourceCulture);
            }
        }
        
        public static string ProductMilestone {
            get {
                return ResourceManager.GetString("ProductMilestone", resourceCulture);
            }
        }
        
        public static string ProductMilestones {
            get {
                return ResourceManager.GetString("ProductMilestones", resourceCulture);
            }
        }
        
        public static string ProductNumbersText {
            get {
                return ResourceManager.GetString("ProductNumbersText", resourceCulture);
            }
        }
        
        public static string ProductOrModificationIsNotSet {
            get {
                return ResourceManager.GetString("ProductOrModificationIsNotSet", resourceCulture);
            }
        }
        
        public static string ProductsComparison {
            get {
                return ResourceManager.GetString("ProductsComparison", resourceCulture);
            }
        }
        
        public static string ProductsComparisonSettingsDialogViewModelCaption {
            get {
                return ResourceManager.GetString("ProductsComparisonSettingsDialogViewModelCaption", resourceCulture);
            }
        }
        
        public static string ProductSite {
            get {
                return ResourceManager.GetString("ProductSite", resourceCulture);
            }
        }
        
        public static string ProductSlashModification {
            get {
                return ResourceManager.GetString("ProductSlashModification", resourceCulture);
            }
        }
        
        public static string ProductsText {
            get {
                return ResourceManager.GetString("ProductsText", resourceCulture);
            }
        }
        
        public static string ProductStructureText {
            get {
                return ResourceManager.GetString("ProductStructureText", resourceCulture);
            }
        }
        
        public static string ProductText {
            get {
                return ResourceManager.GetString("ProductText", resourceCulture);
            }
        }
        
        public static string ProductVersionText {
            get {
                return ResourceManager.GetString("ProductVersionText", resourceCulture);
            }
        }
        
        public static string ProfessionalSet {
            get {
                return ResourceManager.GetString("ProfessionalSet", resourceCulture);
            }
        }
        
        public static string ProgectsImportExport {
            get {
                return ResourceManager.GetString("ProgectsImportExport", resourceCulture);
            }
        }
        
        public static string ProgramLicencedToText {
            get {
                return ResourceManager.GetString("ProgramLicencedToText", resourceCulture);
            }
        }
        
        public static string ProgressColorText {
            get {
                return ResourceManager.GetString("ProgressColorText", resourceCulture);
            }
        }
        
        public static string Project {
            get {
                return ResourceManager.GetString("Project", resourceCulture);
            }
        }
        
        public static string ProjectMailTaskCopyToField {
            get {
                return ResourceManager.GetString("ProjectMailTaskCopyToField", resourceCulture);
            }
        }
        
        public static string ProjectMailTaskProjectField {
            get {
                return ResourceManager.GetString("ProjectMailTaskProjectField", resourceCulture);
            }
        }
        
        public static string ProjectMailTaskResponsibleField {
            get {
                return ResourceManager.GetString("ProjectMailTaskResponsibleField", resourceCulture);
            }
        }
        
        public static string ProjectManagementAppName {
            get {
                return ResourceManager.GetString("ProjectManagementAppName", resourceCulture);
            }
        }
        
        public static string ProjectManagementInterfaceAppName {
            get {
                return ResourceManager.GetString("ProjectManagementInterfaceAppName", resourceCulture);
            }
        }
        
        public static string ProjectManagementSet {
            get {
                return ResourceManager.GetString("ProjectManagementSet", resourceCulture);
            }
        }
        
        public static string ProjectManagementTypeNameFormat {
            get {
                return ResourceManager.GetString("ProjectManagementTypeNameFormat", resourceCulture);
            }
        }
        
        public static string ProjectManagerSet {
            get {
                return ResourceManager.GetString("ProjectManagerSet", resourceCulture);
            }
        }
        
        public static string ProjectNotSetText {
            get {
                return ResourceManager.GetString("ProjectNotSetText", resourceCulture);
            }
        }
        
        public static string ProjectOne {
            get {
                return ResourceManager.GetString("ProjectOne", resourceCulture);
            }
        }
        
        public static string ProjectsAppName {
            get {
                return ResourceManager.GetString("ProjectsAppName", resourceCulture);
            }
        }
        
        public static string ProjectsCategoryNameText {
            get {
                return ResourceManager.GetString("ProjectsCategoryNameText", resourceCulture);
            }
        }
        
        public static string ProjectsEditor {
            get {
                return ResourceManager.GetString("ProjectsEditor", resourceCulture);
            }
        }
        
        public static string ProjectsLicense {
            get {
                return ResourceManager.GetString("ProjectsLicense", resourceCulture);
            }
        }
        
        public static string ProjectsManagementText {
            get {
                return ResourceManager.GetString("ProjectsManagementText", resourceCulture);
            }
        }
        
        public static string ProjectTwo {
            get {
                return ResourceManager.GetString("ProjectTwo", resourceCulture);
            }
        }
        
        public static string PropertiesDialog {
            get {
                return ResourceManager.GetString("PropertiesDialog", resourceCulture);
            }
        }
        
        public static string PropertiesDisplayType {
            get {
                return ResourceManager.GetString("PropertiesDisplayType", resourceCulture);
            }
        }
        
        public static string PropertiesDisplayTypeModalDialog {
            get {
                return ResourceManager.GetString("PropertiesDisplayTypeModalDialog", resourceCulture);
            }
        }
        
        public static string PropertiesDisplayTypeNewSimpleWindow {
            get {
                return ResourceManager.GetString("PropertiesDisplayTypeNewSimpleWindow", resourceCulture);
            }
        }
        
        public static string PropertiesDisplayTypeNewWindow {
            get {
                return ResourceManager.GetString("PropertiesDisplayTypeNewWindow", resourceCulture);
            }
        }
        
        public static string PropertiesDisplayTypeWindow {
            get {
                return ResourceManager.GetString("PropertiesDisplayTypeWindow", resourceCulture);
            }
        }
        
        public static string PropertiesInModalWindowMenuCaption {
            get {
                return ResourceManager.GetString("PropertiesInModalWindowMenuCaption", resourceCulture);
            }
        }
        
        public static string PropertiesMenuCaption {
            get {
                return ResourceManager.GetString("PropertiesMenuCaption", resourceCulture);
            }
        }
        
        public static string PropertiesTabCaption {
            get {
                return ResourceManager.GetString("PropertiesTabCaption", resourceCulture);
            }
        }
        
        public static string PropertiesText {
            get {
                return ResourceManager.GetString("PropertiesText", resourceCulture);
            }
        }
        
        public static string PropertyChangeText {
            get {
                return ResourceManager.GetString("PropertyChangeText", resourceCulture);
            }
        }
        
        public static string PropertyName {
            get {
                return ResourceManager.GetString("PropertyName", resourceCulture);
            }
        }
        
        public static string PropertyObjectDialogText {
            get {
                return ResourceManager.GetString("PropertyObjectDialogText", resourceCulture);
            }
        }
        
        public static string PropertyPanelDockableTabsMenuCaption {
            get {
                return ResourceManager.GetString("PropertyPanelDockableTabsMenuCaption", resourceCulture);
            }
        }
        
        public static string PropertyPanelMenuCaption {
            get {
                return ResourceManager.GetString("PropertyPanelMenuCaption", resourceCulture);
            }
        }
        
        public static string PropertyPanelMenuHint {
            get {
                return ResourceManager.GetString("PropertyPanelMenuHint", resourceCulture);
            }
        }
        
        public static string PropertyText {
            get {
                return ResourceManager.GetString("PropertyText", resourceCulture);
            }
        }
        
        public static string PropertyType {
            get {
                return ResourceManager.GetString("PropertyType", resourceCulture);
            }
        }
        
        public static string ProtectedPreviewAttributeCaption {
            get {
                return ResourceManager.GetString("ProtectedPreviewAttributeCaption", resourceCulture);
            }
        }
        
        public static string Protocol {
            get {
                return ResourceManager.GetString("Protocol", resourceCulture);
            }
        }
        
        public static string PrototypesComboBoxEmptyPrototype {
            get {
                return ResourceManager.GetString("PrototypesComboBoxEmptyPrototype", resourceCulture);
            }
        }
        
        public static string PrototypesText {
            get {
                return ResourceManager.GetString("PrototypesText", resourceCulture);
            }
        }
        
        public static string PrototypeText {
            get {
                return ResourceManager.GetString("PrototypeText", resourceCulture);
            }
        }
        
        public static string PublicCategory {
            get {
                return ResourceManager.GetString("PublicCategory", resourceCulture);
            }
        }
        
        public static string PublicFolderText {
            get {
                return ResourceManager.GetString("PublicFolderText", resourceCulture);
            }
        }
        
        public static string PublishDate {
            get {
                return ResourceManager.GetString("PublishDate", resourceCulture);
            }
        }
        
        public static string PyramidModelTypeText {
            get {
                return ResourceManager.GetString("PyramidModelTypeText", resourceCulture);
            }
        }
        
        public static string Quarter {
            get {
                return ResourceManager.GetString("Quarter", resourceCulture);
            }
        }
        
        public static string Quasi3DModelTypeText {
            get {
                return ResourceManager.GetString("Quasi3DModelTypeText", resourceCulture);
            }
        }
        
        public static string QuerySuccessfullyCompleted {
            get {
                return ResourceManager.GetString("QuerySuccessfullyCompleted", resourceCulture);
            }
        }
        
        public static string QuestionText {
            get {
                return ResourceManager.GetString("QuestionText", resourceCulture);
            }
        }
        
        public static string QuickAccessPanelCommand {
            get {
                return ResourceManager.GetString("QuickAccessPanelCommand", resourceCulture);
            }
        }
        
        public static string QuotaSize {
            get {
                return ResourceManager.GetString("QuotaSize", resourceCulture);
            }
        }
        
        public static string Radar2DDiagram {
            get {
                return ResourceManager.GetString("Radar2DDiagram", resourceCulture);
            }
        }
        
        public static string RaiseEventText {
            get {
                return ResourceManager.GetString("RaiseEventText", resourceCulture);
            }
        }
        
        public static string RaisePriorityHint {
            get {
                return ResourceManager.GetString("RaisePriorityHint", resourceCulture);
            }
        }
        
        public static string RaisePriorityMenuCaption {
            get {
                return ResourceManager.GetString("RaisePriorityMenuCaption", resourceCulture);
            }
        }
        
        public static string RangeAreaText {
            get {
                return ResourceManager.GetString("RangeAreaText", resourceCulture);
            }
        }
        
        public static string RangeBarOverlappedText {
            get {
                return ResourceManager.GetString("RangeBarOverlappedText", resourceCulture);
            }
        }
        
        public static string RangeBarSideBySideText {
            get {
                return ResourceManager.GetString("RangeBarSideBySideText", resourceCulture);
            }
        }
        
        public static string RangeSettingsTitle {
            get {
                return ResourceManager.GetString("RangeSettingsTitle", resourceCulture);
            }
        }
        
        public static string RangeText {
            get {
                return ResourceManager.GetString("RangeText", resourceCulture);
            }
        }
    }
}

namespace SelroLia.DOCs.Resources.ProjectManagement {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Texts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Texts() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelroLia.DOCs.Resources.ProjectManagement.Texts", typeof(Texts).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string Abort {
            get {
                return ResourceManager.GetString("Abort", resourceCulture);
            }
        }
        
        public static string Aborted {
            get {
                return ResourceManager.GetString("Aborted", resourceCulture);
            }
        }
        
        public static string AddSynchronization {
            get {
                return ResourceManager.GetString("AddSynchronization", resourceCulture);
            }
        }
        
        public static string AmbiguousGroup {
            get {
                return ResourceManager.GetString("AmbiguousGroup", resourceCulture);
            }
        }
        
        public static string Begin {
            get {
                return ResourceManager.GetString("Begin", resourceCulture);
            }
        }
        
        public static string BeginFixed {
            get {
                return ResourceManager.GetString("BeginFixed", resourceCulture);
            }
        }
        
        public static string BreakDependency {
            get {
                return ResourceManager.GetString("BreakDependency", resourceCulture);
            }
        }
        
        public static string BreakLink {
            get {
                return ResourceManager.GetString("BreakLink", resourceCulture);
            }
        }
        
        public static string BufferWorkName {
            get {
                return ResourceManager.GetString("BufferWorkName", resourceCulture);
            }
        }
        
        public static string CalendarIsEmpty {
            get {
                return ResourceManager.GetString("CalendarIsEmpty", resourceCulture);
            }
        }
        
        public static string ChangeCurrentTaskDates {
            get {
                return ResourceManager.GetString("ChangeCurrentTaskDates", resourceCulture);
            }
        }
        
        public static string ChangeParentDates {
            get {
                return ResourceManager.GetString("ChangeParentDates", resourceCulture);
            }
        }
        
        public static string ChangeParentDatesByChildren {
            get {
                return ResourceManager.GetString("ChangeParentDatesByChildren", resourceCulture);
            }
        }
        
        public static string ChangeRUPlanningSpace {
            get {
                return ResourceManager.GetString("ChangeRUPlanningSpace", resourceCulture);
            }
        }
        
        public static string CheckDate {
            get {
                return ResourceManager.GetString("CheckDate", resourceCulture);
            }
        }
        
        public static string ChildOutOfGroupTimeInclude {
            get {
                return ResourceManager.GetString("ChildOutOfGroupTimeInclude", resourceCulture);
            }
        }
        
        public static string Complete {
            get {
                return ResourceManager.GetString("Complete", resourceCulture);
            }
        }
        
        public static string Completed {
            get {
                return ResourceManager.GetString("Completed", resourceCulture);
            }
        }
        
        public static string CopyLinkedParameters {
            get {
                return ResourceManager.GetString("CopyLinkedParameters", resourceCulture);
            }
        }
        
        public static string CutGroupUsedByIncludedTypesSolutionCaption {
            get {
                return ResourceManager.GetString("CutGroupUsedByIncludedTypesSolutionCaption", resourceCulture);
            }
        }
        
        public static string Dates {
            get {
                return ResourceManager.GetString("Dates", resourceCulture);
            }
        }
        
        public static string Day {
            get {
                return ResourceManager.GetString("Day", resourceCulture);
            }
        }
        
        public static string DeclarifyResourceUsing {
            get {
                return ResourceManager.GetString("DeclarifyResourceUsing", resourceCulture);
            }
        }
        
        public static string DeclarifyResourceUsingWithSpliting {
            get {
                return ResourceManager.GetString("DeclarifyResourceUsingWithSpliting", resourceCulture);
            }
        }
        
        public static string Dependencies {
            get {
                return ResourceManager.GetString("Dependencies", resourceCulture);
            }
        }
        
        public static string DependencyDeleting {
            get {
                return ResourceManager.GetString("DependencyDeleting", resourceCulture);
            }
        }
        
        public static string DependencyFailure {
            get {
                return ResourceManager.GetString("DependencyFailure", resourceCulture);
            }
        }
        
        public static string DependencyFinishToFinish {
            get {
                return ResourceManager.GetString("DependencyFinishToFinish", resourceCulture);
            }
        }
        
        public static string DependencyFinishToStart {
            get {
                return ResourceManager.GetString("DependencyFinishToStart", resourceCulture);
            }
        }
        
        public static string DependencyParentToChild {
            get {
                return ResourceManager.GetString("DependencyParentToChild", resourceCulture);
            }
        }
        
        public static string DependencyStartToFinish {
            get {
                return ResourceManager.GetString("DependencyStartToFinish", resourceCulture);
            }
        }
        
        public static string DependencyStartToStart {
            get {
                return ResourceManager.GetString("DependencyStartToStart", resourceCulture);
            }
        }
        
        public static string DependencySynchronization {
            get {
                return ResourceManager.GetString("DependencySynchronization", resourceCulture);
            }
        }
        
        public static string Detailing {
            get {
                return ResourceManager.GetString("Detailing", resourceCulture);
            }
        }
        
        public static string EditInPropertyDialog {
            get {
                return ResourceManager.GetString("EditInPropertyDialog", resourceCulture);
            }
        }
        
        public static string EditResourceInPropertyDialog {
            get {
                return ResourceManager.GetString("EditResourceInPropertyDialog", resourceCulture);
            }
        }
        
        public static string EndFixed {
            get {
                return ResourceManager.GetString("EndFixed", resourceCulture);
            }
        }
        
        public static string ExceptionObjectToLoadNotSet {
            get {
                return ResourceManager.GetString("ExceptionObjectToLoadNotSet", resourceCulture);
            }
        }
        
        public static string Executing {
            get {
                return ResourceManager.GetString("Executing", resourceCulture);
            }
        }
        
        public static string ExpandableResource {
            get {
                return ResourceManager.GetString("ExpandableResource", resourceCulture);
            }
        }
        
        public static string Finish {
            get {
                return ResourceManager.GetString("Finish", resourceCulture);
            }
        }
        
        public static string GoToResourceObject {
            get {
                return ResourceManager.GetString("GoToResourceObject", resourceCulture);
            }
        }
        
        public static string GoToTask {
            get {
                return ResourceManager.GetString("GoToTask", resourceCulture);
            }
        }
        
        public static string GroupIsNotSet {
            get {
                return ResourceManager.GetString("GroupIsNotSet", resourceCulture);
            }
        }
        
        public static string GroupUsedResourcesUsed {
            get {
                return ResourceManager.GetString("GroupUsedResourcesUsed", resourceCulture);
            }
        }
        
        public static string HierarchyFailure {
            get {
                return ResourceManager.GetString("HierarchyFailure", resourceCulture);
            }
        }
        
        public static string HierarchyFailureBetweenTasks {
            get {
                return ResourceManager.GetString("HierarchyFailureBetweenTasks", resourceCulture);
            }
        }
        
        public static string Hour {
            get {
                return ResourceManager.GetString("Hour", resourceCulture);
            }
        }
        
        public static string ImpossibleToPutInIntervalReplaceWithOne {
            get {
                return ResourceManager.GetString("ImpossibleToPutInIntervalReplaceWithOne", resourceCulture);
            }
        }
        
        public static string InclusionObjectsToProject {
            get {
                return ResourceManager.GetString("InclusionObjectsToProject", resourceCulture);
            }
        }
        
        public static string IsNotSet {
            get {
                return ResourceManager.GetString("IsNotSet", resourceCulture);
            }
        }
        
        public static string LaborFact {
            get {
                return ResourceManager.GetString("LaborFact", resourceCulture);
            }
        }
        
        public static string LaborOvertimeFact {
            get {
                return ResourceManager.GetString("LaborOvertimeFact", resourceCulture);
            }
        }
        
        public static string LaborOvertimePlan {
            get {
                return ResourceManager.GetString("LaborOvertimePlan", resourceCulture);
            }
        }
        
        public static string LaborPlan {
            get {
                return ResourceManager.GetString("LaborPlan", resourceCulture);
            }
        }
        
        public static string LinkIdentifier {
            get {
                return ResourceManager.GetString("LinkIdentifier", resourceCulture);
            }
        }
        
        public static string LinkTypeIdentifier {
            get {
                return ResourceManager.GetString("LinkTypeIdentifier", resourceCulture);
            }
        }
        
        public static string Links {
            get {
                return ResourceManager.GetString("Links", resourceCulture);
            }
        }
        
        public static string MailFieldCopyTo {
            get {
                return ResourceManager.GetString("MailFieldCopyTo", resourceCulture);
            }
        }
        
        public static string MailFieldProjectElement {
            get {
                return ResourceManager.GetString("MailFieldProjectElement", resourceCulture);
            }
        }
        
        public static string MailFieldResponsible {
            get {
                return ResourceManager.GetString("MailFieldResponsible", resourceCulture);
            }
        }
        
        public static string MailProjectHasNewTask {
            get {
                return ResourceManager.GetString("MailProjectHasNewTask", resourceCulture);
            }
        }
        
        public static string MaxDelayLessThanMinDelayErrorText {
            get {
                return ResourceManager.GetString("MaxDelayLessThanMinDelayErrorText", resourceCulture);
            }
        }
        
        public static string Milestone {
            get {
                return ResourceManager.GetString("Milestone", resourceCulture);
            }
        }
        
        public static string MilestoneCanNotContainsChildren {
            get {
                return ResourceManager.GetString("MilestoneCanNotContainsChildren", resourceCulture);
            }
        }
        
        public static string MissingNumbersInSequence {
            get {
                return ResourceManager.GetString("MissingNumbersInSequence", resourceCulture);
            }
        }
        
        public static string Month {
            get {
                return ResourceManager.GetString("Month", resourceCulture);
            }
        }
        
        public static string MoveProjectToRUActualStart {
            get {
                return ResourceManager.GetString("MoveProjectToRUActualStart", resourceCulture);
            }
        }
        
        public static string MoveRUToProjectStart {
            get {
                return ResourceManager.GetString("MoveRUToProjectStart", resourceCulture);
            }
        }
        
        public static string MoveRuSolutionCaption {
            get {
                return ResourceManager.GetString("MoveRuSolutionCaption", resourceCulture);
            }
        }
        
        public static string MoveToRootLeastCommonIncludedTypeRuSolutionCaption {
            get {
                return ResourceManager.GetString("MoveToRootLeastCommonIncludedTypeRuSolutionCaption", resourceCulture);
            }
        }
        
        public static string NestedObjects {
            get {
                return ResourceManager.GetString("NestedObjects", resourceCulture);
            }
        }
        
        public static string NonExpandableResource {
            get {
                return ResourceManager.GetString("NonExpandableResource", resourceCulture);
            }
        }
        
        public static string NonExpendableResourceDifferentTypes {
            get {
                return ResourceManager.GetString("NonExpendableResourceDifferentTypes", resourceCulture);
            }
        }
        
        public static string NonExpendableResourceDifferentTypesInGroupUsed {
            get {
                return ResourceManager.GetString("NonExpendableResourceDifferentTypesInGroupUsed", resourceCulture);
            }
        }
        
        public static string NonWorkingTime {
            get {
                return ResourceManager.GetString("NonWorkingTime", resourceCulture);
            }
        }
        
        public static string NoncomplianceSummaryTaskDates {
            get {
                return ResourceManager.GetString("NoncomplianceSummaryTaskDates", resourceCulture);
            }
        }
        
        public static string NumberOrderSolutionCaption {
            get {
                return ResourceManager.GetString("NumberOrderSolutionCaption", resourceCulture);
            }
        }
        
        public static string ObjectSaving {
            get {
                return ResourceManager.GetString("ObjectSaving", resourceCulture);
            }
        }
        
        public static string OnMilestone {
            get {
                return ResourceManager.GetString("OnMilestone", resourceCulture);
            }
        }
        
        public static string OnProject {
            get {
                return ResourceManager.GetString("OnProject", resourceCulture);
            }
        }
        
        public static string OnTask {
            get {
                return ResourceManager.GetString("OnTask", resourceCulture);
            }
        }
        
        public static string OutOfGroupTimeInclude {
            get {
                return ResourceManager.GetString("OutOfGroupTimeInclude", resourceCulture);
            }
        }
        
        public static string ParameterChanges {
            get {
                return ResourceManager.GetString("ParameterChanges", resourceCulture);
            }
        }
        
        public static string ParametersCopyFromSubordinate {
            get {
                return ResourceManager.GetString("ParametersCopyFromSubordinate", resourceCulture);
            }
        }
        
        public static string ParametersCopyFromSupervisor {
            get {
                return ResourceManager.GetString("ParametersCopyFromSupervisor", resourceCulture);
            }
        }
        
        public static string ParametersFailure {
            get {
                return ResourceManager.GetString("ParametersFailure", resourceCulture);
            }
        }
        
        public static string ParametersSettingsForSubordinate {
            get {
                return ResourceManager.GetString("ParametersSettingsForSubordinate", resourceCulture);
            }
        }
        
        public static string ParametersSettingsForSupervisor {
            get {
                return ResourceManager.GetString("ParametersSettingsForSupervisor", resourceCulture);
            }
        }
        
        public static string ParametersSynchronization {
            get {
                return ResourceManager.GetString("ParametersSynchronization", resourceCulture);
            }
        }
        
        public static string PartialOutOfGroupTimeInclude {
            get {
                return ResourceManager.GetString("PartialOutOfGroupTimeInclude", resourceCulture);
            }
        }
        
        public static string Plan {
            get {
                return ResourceManager.GetString("Plan", resourceCulture);
            }
        }
        
        public static string PlanDifferenceFromComparedPlan {
            get {
                return ResourceManager.GetString("PlanDifferenceFromComparedPlan", resourceCulture);
            }
        }
        
        public static string PlanFromComparedPlan {
            get {
                return ResourceManager.GetString("PlanFromComparedPlan", resourceCulture);
            }
        }
        
        public static string PlanGreaterThanComparedPlan {
            get {
                return ResourceManager.GetString("PlanGreaterThanComparedPlan", resourceCulture);
            }
        }
        
        public static string PlanLesserThanComparedPlan {
            get {
                return ResourceManager.GetString("PlanLesserThanComparedPlan", resourceCulture);
            }
        }
        
        public static string Planning {
            get {
                return ResourceManager.GetString("Planning", resourceCulture);
            }
        }
        
        public static string PlanningSpace {
            get {
                return ResourceManager.GetString("PlanningSpace", resourceCulture);
            }
        }
        
        public static string ProcessingElementDependencies {
            get {
                return ResourceManager.GetString("ProcessingElementDependencies", resourceCulture);
            }
        }
        
        public static string ProjectManagementMailTaskChangedEventText {
            get {
                return ResourceManager.GetString("ProjectManagementMailTaskChangedEventText", resourceCulture);
            }
        }
        
        public static string ProjectsWithoutWorks {
            get {
                return ResourceManager.GetString("ProjectsWithoutWorks", resourceCulture);
            }
        }
        
        public static string Quarter {
            get {
                return ResourceManager.GetString("Quarter", resourceCulture);
            }
        }
        
        public static string ReadOnly {
            get {
                return ResourceManager.GetString("ReadOnly", resourceCulture);
            }
        }
        
        public static string RecalcDelay {
            get {
                return ResourceManager.GetString("RecalcDelay", resourceCulture);
            }
        }
        
        public static string RecalcDependencyDelay {
            get {
                return ResourceManager.GetString("RecalcDependencyDelay", resourceCulture);
            }
        }
        
        public static string RecalcMaximumSlaveTaskEndDate {
            get {
                return ResourceManager.GetString("RecalcMaximumSlaveTaskEndDate", resourceCulture);
            }
        }
        
        public static string RecalcMaximumSlaveTaskStartDate {
            get {
                return ResourceManager.GetString("RecalcMaximumSlaveTaskStartDate", resourceCulture);
            }
        }
        
        public static string RecalcMinimumSlaveTaskEndDate {
            get {
                return ResourceManager.GetString("RecalcMinimumSlaveTaskEndDate", resourceCulture);
            }
        }
        
        public static string RecalcMinimumSlaveTaskStartDate {
            get {
                return ResourceManager.GetString("RecalcMinimumSlaveTaskStartDate", resourceCulture);
            }
        }
        
        public static string RecalcNearestSlaveTaskEndDate {
            get {
                return ResourceManager.GetString("RecalcNearestSlaveTaskEndDate", resourceCulture);
            }
        }
        
        public static string RecalcNearestSlaveTaskStartDate {
            get {
                return ResourceManager.GetString("RecalcNearestSlaveTaskStartDate", resourceCulture);
            }
        }
        
        public static string RecalcResourceUtilization {
            get {
                return ResourceManager.GetString("RecalcResourceUtilization", resourceCulture);
            }
        }
        
        public static string RecalcTaskEndDate {
            get {
                return ResourceManager.GetString("RecalcTaskEndDate", resourceCulture);
            }
        }
        
        public static string RecalcTaskStartDate {
            get {
                return ResourceManager.GetString("RecalcTaskStartDate", resourceCulture);
            }
        }
        
        public static string RemoveAllChildren {
            get {
                return ResourceManager.GetString("RemoveAllChildren", resourceCulture);
            }
        }
        
        public static string RemoveFlag {
            get {
                return ResourceManager.GetString("RemoveFlag", resourceCulture);
            }
        }
        
        public static string RemoveGroupUsedSolutionCaption {
            get {
                return ResourceManager.GetString("RemoveGroupUsedSolutionCaption", resourceCulture);
            }
        }
        
        public static string RemoveLeastCommonIncludedTypeRuSolutionCaption {
            get {
                return ResourceManager.GetString("RemoveLeastCommonIncludedTypeRuSolutionCaption", resourceCulture);
            }
        }
        
        public static string RemoveMilestoneChildren {
            get {
                return ResourceManager.GetString("RemoveMilestoneChildren", resourceCulture);
            }
        }
        
        public static string RemoveSynchronization {
            get {
                return ResourceManager.GetString("RemoveSynchronization", resourceCulture);
            }
        }
        
        public static string RepairHierachy {
            get {
                return ResourceManager.GetString("RepairHierachy", resourceCulture);
            }
        }
        
        public static string RepairHierachyBetween {
            get {
                return ResourceManager.GetString("RepairHierachyBetween", resourceCulture);
            }
        }
        
        public static string ResourceCalendarIsEmpty {
            get {
                return ResourceManager.GetString("ResourceCalendarIsEmpty", resourceCulture);
            }
        }
        
        public static string ResourceDescription {
            get {
                return ResourceManager.GetString("ResourceDescription", resourceCulture);
            }
        }
        
        public static string ResourceDifferenceFromComparedProjectCaption {
            get {
                return ResourceManager.GetString("ResourceDifferenceFromComparedProjectCaption", resourceCulture);
            }
        }
        
        public static string ResourceEndDateLessThanBeginDateErrorText {
            get {
                return ResourceManager.GetString("ResourceEndDateLessThanBeginDateErrorText", resourceCulture);
            }
        }
        
        public static string ResourceFromComparedProjectVisualTypeCaption {
            get {
                return ResourceManager.GetString("ResourceFromComparedProjectVisualTypeCaption", resourceCulture);
            }
        }
        
        public static string ResourceGreaterThanComparedProjectTypeCaption {
            get {
                return ResourceManager.GetString("ResourceGreaterThanComparedProjectTypeCaption", resourceCulture);
            }
        }
        
        public static string ResourceGroupMatchingTimeIncludeNotFound {
            get {
                return ResourceManager.GetString("ResourceGroupMatchingTimeIncludeNotFound", resourceCulture);
            }
        }
        
        public static string ResourceIsNotSet {
            get {
                return ResourceManager.GetString("ResourceIsNotSet", resourceCulture);
            }
        }
        
        public static string ResourceLesserThanComparedProjectCaption {
            get {
                return ResourceManager.GetString("ResourceLesserThanComparedProjectCaption", resourceCulture);
            }
        }
        
        public static string ResourceLoadException {
            get {
                return ResourceManager.GetString("ResourceLoadException", resourceCulture);
            }
        }
        
        public static string ResourceUsage {
            get {
                return ResourceManager.GetString("ResourceUsage", resourceCulture);
            }
        }
        
        public static string ResourceUsageAmountError {
            get {
                return ResourceManager.GetString("ResourceUsageAmountError", resourceCulture);
            }
        }
        
        public static string ResourceUsageChildOutOfGroupTimeInclude {
            get {
                return ResourceManager.GetString("ResourceUsageChildOutOfGroupTimeInclude", resourceCulture);
            }
        }
        
        public static string ResourceUsageGroupNotSet {
            get {
                return ResourceManager.GetString("ResourceUsageGroupNotSet", resourceCulture);
            }
        }
        
        public static string ResourceUsageHasAmbiguousGroup {
            get {
                return ResourceManager.GetString("ResourceUsageHasAmbiguousGroup", resourceCulture);
            }
        }
        
        public static string ResourceUsageHasWrongPlanningSpace {
            get {
                return ResourceManager.GetString("ResourceUsageHasWrongPlanningSpace", resourceCulture);
            }
        }
        
        public static string ResourceUsageHasWrongWorkTime {
            get {
                return ResourceManager.GetString("ResourceUsageHasWrongWorkTime", resourceCulture);
            }
        }
        
        public static string ResourceUsageNeedToRecalc {
            get {
                return ResourceManager.GetString("ResourceUsageNeedToRecalc", resourceCulture);
            }
        }
        
        public static string ResourceUsageOutOfGroupTimeInclude {
            get {
                return ResourceManager.GetString("ResourceUsageOutOfGroupTimeInclude", resourceCulture);
            }
        }
        
        public static string ResourceUsagePartialOutOfGroupTimeInclude {
            get {
                return ResourceManager.GetString("ResourceUsagePartialOutOfGroupTimeInclude", resourceCulture);
            }
        }
        
        public static string ResourceUsageResourceIsNotSet {
            get {
                return ResourceManager.GetString("ResourceUsageResourceIsNotSet", resourceCulture);
            }
        }
        
        public static string ResourceUsageUnitNotSet {
            get {
                return ResourceManager.GetString("ResourceUsageUnitNotSet", resourceCulture);
            }
        }
        
        public static string ResourceUsagesResourceIsNotSet {
            get {
                return ResourceManager.GetString("ResourceUsagesResourceIsNotSet", resourceCulture);
            }
        }
        
        public static string ResourceWorkloadExceededWorkTimeFundCaption {
            get {
                return ResourceManager.GetString("ResourceWorkloadExceededWorkTimeFundCaption", resourceCulture);
            }
        }
        
        public static string ResourceWorkloadPlaceholderVisualTypeCaption {
            get {
                return ResourceManager.GetString("ResourceWorkloadPlaceholderVisualTypeCaption", resourceCulture);
            }
        }
        
        public static string ResourceWorkloadVisualTypeCaption {
            get {
                return ResourceManager.GetString("ResourceWorkloadVisualTypeCaption", resourceCulture);
            }
        }
        
        public static string Resources {
            get {
                return ResourceManager.GetString("Resources", resourceCulture);
            }
        }
        
        public static string ResourcesCopyFromSubordinate {
            get {
                return ResourceManager.GetString("ResourcesCopyFromSubordinate", resourceCulture);
            }
        }
        
        public static string ResourcesCopyFromSupervisor {
            get {
                return ResourceManager.GetString("ResourcesCopyFromSupervisor", resourceCulture);
            }
        }
        
        public static string ResourcesMatchingTimeIncludeNotFound {
            get {
                return ResourceManager.GetString("ResourcesMatchingTimeIncludeNotFound", resourceCulture);
            }
        }
        
        public static string ResourcesSyncronization {
            get {
                return ResourceManager.GetString("ResourcesSyncronization", resourceCulture);
            }
        }
        
        public static string SelectGroup {
            get {
                return ResourceManager.GetString("SelectGroup", resourceCulture);
            }
        }
        
        public static string SelectOtherResourceFromSameGroup {
            get {
                return ResourceManager.GetString("SelectOtherResourceFromSameGroup", resourceCulture);
            }
        }
        
        public static string SelectResourceGroupMatchingTimeUsing {
            get {
                return ResourceManager.GetString("SelectResourceGroupMatchingTimeUsing", resourceCulture);
            }
        }
        
        public static string SetBaseUnitForRU {
            get {
                return ResourceManager.GetString("SetBaseUnitForRU", resourceCulture);
            }
        }
        
        public static string SetChildEndDate {
            get {
                return ResourceManager.GetString("SetChildEndDate", resourceCulture);
            }
        }
        
        public static string SetChildStartDate {
            get {
                return ResourceManager.GetString("SetChildStartDate", resourceCulture);
            }
        }
        
        public static string SetChildrenFlag {
            get {
                return ResourceManager.GetString("SetChildrenFlag", resourceCulture);
            }
        }
        
        public static string SetLinkedObject {
            get {
                return ResourceManager.GetString("SetLinkedObject", resourceCulture);
            }
        }
        
        public static string SetParentEndDate {
            get {
                return ResourceManager.GetString("SetParentEndDate", resourceCulture);
            }
        }
        
        public static string SetParentStartDate {
            get {
                return ResourceManager.GetString("SetParentStartDate", resourceCulture);
            }
        }
        
        public static string SetRUDefaultResourceGroup {
            get {
                return ResourceManager.GetString("SetRUDefaultResourceGroup", resourceCulture);
            }
        }
        
        public static string ShiftToWorkTimeCaption {
            get {
                return ResourceManager.GetString("ShiftToWorkTimeCaption", resourceCulture);
            }
        }
        
        public static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }
        
        public static string StructureCopyFromSubordinate {
            get {
                return ResourceManager.GetString("StructureCopyFromSubordinate", resourceCulture);
            }
        }
        
        public static string StructureCopyFromSupervisor {
            get {
                return ResourceManager.GetString("StructureCopyFromSupervisor", resourceCulture);
            }
        }
        
        public static string StructureSyncronization {
            get {
                return ResourceManager.GetString("StructureSyncronization", resourceCulture);
            }
        }
        
        public static string SubordinateDatesFailure {
            get {
                return ResourceManager.GetString("SubordinateDatesFailure", resourceCulture);
            }
        }
        
        public static string SummaryTaskDatesFailure {
            get {
                return ResourceManager.GetString("SummaryTaskDatesFailure", resourceCulture);
            }
        }
        
        public static string SupervisorDatesFailure {
            get {
                return ResourceManager.GetString("SupervisorDatesFailure", resourceCulture);
            }
        }
        
        public static string Suspend {
            get {
                return ResourceManager.GetString("Suspend", resourceCulture);
            }
        }
        
        public static string Suspended {
            get {
                return ResourceManager.GetString("Suspended", resourceCulture);
            }
        }
        
        public static string SynchronizationCreation {
            get {
                return ResourceManager.GetString("SynchronizationCreation", resourceCulture);
            }
        }
        
        public static string SynchronizationDeletion {
            get {
                return ResourceManager.GetString("SynchronizationDeletion", resourceCulture);
            }
        }
        
        public static string SynchronizationOfDependencies {
            get {
                return ResourceManager.GetString("SynchronizationOfDependencies", resourceCulture);
            }
        }
        
        public static string SyncronizationSubordinateDatesFailureBetween {
            get {
                return ResourceManager.GetString("SyncronizationSubordinateDatesFailureBetween", resourceCulture);
            }
        }
        
        public static string SyncronizationSupervisorDatesFailureBetween {
            get {
                return ResourceManager.GetString("SyncronizationSupervisorDatesFailureBetween", resourceCulture);
            }
        }
        
        public static string Task {
            get {
                return ResourceManager.GetString("Task", resourceCulture);
            }
        }
        
        public static string TaskAndLinkedObjectHaveDifferentParameter {
            get {
                return ResourceManager.GetString("TaskAndLinkedObjectHaveDifferentParameter", resourceCulture);
            }
        }
        
        public static string TaskAndLinkedObjectHaveDifferentParameters {
            get {
                return ResourceManager.GetString("TaskAndLinkedObjectHaveDifferentParameters", resourceCulture);
            }
        }
        
        public static string TaskAndLinkedObjectHaveManyDifferentParameters {
            get {
                return ResourceManager.GetString("TaskAndLinkedObjectHaveManyDifferentParameters", resourceCulture);
            }
        }
        
        public static string TaskAndLinkedObjectHaveManyDifferentParameters1 {
            get {
                return ResourceManager.GetString("TaskAndLinkedObjectHaveManyDifferentParameters1", resourceCulture);
            }
        }
        
        public static string TaskCannotEndAfter {
            get {
                return ResourceManager.GetString("TaskCannotEndAfter", resourceCulture);
            }
        }
        
        public static string TaskCannotStartBefore {
            get {
                return ResourceManager.GetString("TaskCannotStartBefore", resourceCulture);
            }
        }
        
        public static string TaskDependencyLinkedToNotExistedObject {
            get {
                return ResourceManager.GetString("TaskDependencyLinkedToNotExistedObject", resourceCulture);
            }
        }
        
        public static string TaskEndFailure {
            get {
                return ResourceManager.GetString("TaskEndFailure", resourceCulture);
            }
        }
        
        public static string TaskHasNotLinkedObject {
            get {
                return ResourceManager.GetString("TaskHasNotLinkedObject", resourceCulture);
            }
        }
        
        public static string TaskLinkedObjectAbsence {
            get {
                return ResourceManager.GetString("TaskLinkedObjectAbsence", resourceCulture);
            }
        }
        
        public static string TaskMustEndBeforeMasterEnd {
            get {
                return ResourceManager.GetString("TaskMustEndBeforeMasterEnd", resourceCulture);
            }
        }
        
        public static string TaskMustEndBeforeMasterStart {
            get {
                return ResourceManager.GetString("TaskMustEndBeforeMasterStart", resourceCulture);
            }
        }
        
        public static string TaskMustStartAfterMasterEnd {
            get {
                return ResourceManager.GetString("TaskMustStartAfterMasterEnd", resourceCulture);
            }
        }
        
        public static string TaskMustStartAfterMasterStart {
            get {
                return ResourceManager.GetString("TaskMustStartAfterMasterStart", resourceCulture);
            }
        }
        
        public static string TaskNonWorkingEnd {
            get {
                return ResourceManager.GetString("TaskNonWorkingEnd", resourceCulture);
            }
        }
        
        public static string TaskNonWorkingStart {
            get {
                return ResourceManager.GetString("TaskNonWorkingStart", resourceCulture);
            }
        }
        
        public static string TaskStartFailure {
            get {
                return ResourceManager.GetString("TaskStartFailure", resourceCulture);
            }
        }
        
        public static string TasksIntervalDoesNotMatchDelayInDays {
            get {
                return ResourceManager.GetString("TasksIntervalDoesNotMatchDelayInDays", resourceCulture);
            }
        }
        
        public static string TasksIntervalDoesNotMatchDelayInHours {
            get {
                return ResourceManager.GetString("TasksIntervalDoesNotMatchDelayInHours", resourceCulture);
            }
        }
        
        public static string TasksIntervalDoesNotMatchDelayRangeInHours {
            get {
                return ResourceManager.GetString("TasksIntervalDoesNotMatchDelayRangeInHours", resourceCulture);
            }
        }
        
        public static string TransferObjectsToResources {
            get {
                return ResourceManager.GetString("TransferObjectsToResources", resourceCulture);
            }
        }
        
        public static string TrimResourceUsedByGroupTimeInclude {
            get {
                return ResourceManager.GetString("TrimResourceUsedByGroupTimeInclude", resourceCulture);
            }
        }
        
        public static string Undefined {
            get {
                return ResourceManager.GetString("Undefined", resourceCulture);
            }
        }
        
        public static string UnderloadingFact {
            get {
                return ResourceManager.GetString("UnderloadingFact", resourceCulture);
            }
        }
        
        public static string UnderloadingPlan {
            get {
                return ResourceManager.GetString("UnderloadingPlan", resourceCulture);
            }
        }
        
        public static string UnitNotSet {
            get {
                return ResourceManager.GetString("UnitNotSet", resourceCulture);
            }
        }
        
        public static string Unlimited {
            get {
                return ResourceManager.GetString("Unlimited", resourceCulture);
            }
        }
        
        public static string UseInheritTypes {
            get {
                return ResourceManager.GetString("UseInheritTypes", resourceCulture);
            }
        }
        
        public static string ViolatedDatesInResourcesUsedSequence {
            get {
                return ResourceManager.GetString("ViolatedDatesInResourcesUsedSequence", resourceCulture);
            }
        }
        
        public static string ViolatedDatesInSequence {
            get {
                return ResourceManager.GetString("ViolatedDatesInSequence", resourceCulture);
            }
        }
        
        public static string Week {
            get {
                return ResourceManager.GetString("Week", resourceCulture);
            }
        }
        
        public static string WithoutStep {
            get {
                return ResourceManager.GetString("WithoutStep", resourceCulture);
            }
        }
        
        public static string Workload {
            get {
                return ResourceManager.GetString("Workload", resourceCulture);
            }
        }
        
        public static string WorkloadBeyondProjectElementIntervalPlaceholderVisualTypeCaption {
            get {
                return ResourceManager.GetString("WorkloadBeyondProjectElementIntervalPlaceholderVisualTypeCaption", resourceCulture);
            }
        }
        
        public static string WorkloadBeyondProjectElementIntervalVisualTypeCaption {
            get {
                return ResourceManager.GetString("WorkloadBeyondProjectElementIntervalVisualTypeCaption", resourceCulture);
            }
        }
        
        public static string WorkloadPendingSaveVisualTypeCaption {
            get {
                return ResourceManager.GetString("WorkloadPendingSaveVisualTypeCaption", resourceCulture);
            }
        }
        
        public static string WorktimeFond {
            get {
                return ResourceManager.GetString("WorktimeFond", resourceCulture);
            }
        }
        
        public static string Year {
            get {
                return ResourceManager.GetString("Year", resourceCulture);
            }
        }
        
        public static string bySubordinate {
            get {
                return ResourceManager.GetString("bySubordinate", resourceCulture);
            }
        }
        
        public static string bySupervisor {
            get {
                return ResourceManager.GetString("bySupervisor", resourceCulture);
            }
        }
        public static string UnitsDoNotMatchError {
            get {
                return ResourceManager.GetString("UnitsDoNotMatchError", resourceCulture);
            }
        }

    }
}

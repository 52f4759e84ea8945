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
    public class Messages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Messages() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelroLia.DOCs.Resources.ProjectManagement.Messages", typeof(Messages).Assembly);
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

        public static string AbsoluteDateControlPointsCorrectionQuestion {
            get {
                return ResourceManager.GetString("AbsoluteDateControlPointsCorrectionQuestion", resourceCulture);
            }
        }

        public static string ActualEndDateToActualStartChanging {
            get {
                return ResourceManager.GetString("ActualEndDateToActualStartChanging", resourceCulture);
            }
        }

        public static string ActualResourceUsingForDate {
            get {
                return ResourceManager.GetString("ActualResourceUsingForDate", resourceCulture);
            }
        }

        public static string ActualStartDateIsEmpty {
            get {
                return ResourceManager.GetString("ActualStartDateIsEmpty", resourceCulture);
            }
        }

        public static string ActualStartDateMustBeGreaterThenActualEndDate {
            get {
                return ResourceManager.GetString("ActualStartDateMustBeGreaterThenActualEndDate", resourceCulture);
            }
        }

        public static string ActualStartDateToActualEndChanging {
            get {
                return ResourceManager.GetString("ActualStartDateToActualEndChanging", resourceCulture);
            }
        }

        public static string AdjustingStartEndTimeByParentText {
            get {
                return ResourceManager.GetString("AdjustingStartEndTimeByParentText", resourceCulture);
            }
        }
        
        public static string AllChildrenWillBeAborted {
            get {
                return ResourceManager.GetString("AllChildrenWillBeAborted", resourceCulture);
            }
        }
        
        public static string AllChildrenWillBeCompleted {
            get {
                return ResourceManager.GetString("AllChildrenWillBeCompleted", resourceCulture);
            }
        }
        
        public static string AllChildrenWillBeSuspended {
            get {
                return ResourceManager.GetString("AllChildrenWillBeSuspended", resourceCulture);
            }
        }
        
        public static string AllWorksActualEndWillBeCurrentDate {
            get {
                return ResourceManager.GetString("AllWorksActualEndWillBeCurrentDate", resourceCulture);
            }
        }
        
        public static string AmountMustBeNonNegative {
            get {
                return ResourceManager.GetString("AmountMustBeNonNegative", resourceCulture);
            }
        }
        
        public static string BaseUnitNotSelected {
            get {
                return ResourceManager.GetString("BaseUnitNotSelected", resourceCulture);
            }
        }
        
        public static string CalendarChangeAlreadyExists {
            get {
                return ResourceManager.GetString("CalendarChangeAlreadyExists", resourceCulture);
            }
        }
        
        public static string CalendarPrototypeNotSelected {
            get {
                return ResourceManager.GetString("CalendarPrototypeNotSelected", resourceCulture);
            }
        }
        
        public static string CancelRelatedAssigmentsAndAbortProjectsQuestion {
            get {
                return ResourceManager.GetString("CancelRelatedAssigmentsAndAbortProjectsQuestion", resourceCulture);
            }
        }
        
        public static string CannotChangeCalendarCauseOfProjectState {
            get {
                return ResourceManager.GetString("CannotChangeCalendarCauseOfProjectState", resourceCulture);
            }
        }
        
        public static string CannotCompareProjects {
            get {
                return ResourceManager.GetString("CannotCompareProjects", resourceCulture);
            }
        }
        
        public static string CannotCreateChildObjectCauseOfState {
            get {
                return ResourceManager.GetString("CannotCreateChildObjectCauseOfState", resourceCulture);
            }
        }
        
        public static string CannotCreateCycleDependency {
            get {
                return ResourceManager.GetString("CannotCreateCycleDependency", resourceCulture);
            }
        }

        public static string CannotCreateDependency {
            get {
                return ResourceManager.GetString("CannotCreateDependency", resourceCulture);
            }
        }

        public static string CannotCreatePlanCauseOfProjectState {
            get {
                return ResourceManager.GetString("CannotCreatePlanCauseOfProjectState", resourceCulture);
            }
        }

        public static string CannotCreateSelfDependency {
            get {
                return ResourceManager.GetString("CannotCreateSelfDependency", resourceCulture);
            }
        }

        public static string CannotDeleteDependency {
            get {
                return ResourceManager.GetString("CannotDeleteDependency", resourceCulture);
            }
        }
        
        public static string CannotEditDependency {
            get {
                return ResourceManager.GetString("CannotEditDependency", resourceCulture);
            }
        }
        
        public static string CannotStartElement {
            get {
                return ResourceManager.GetString("CannotStartElement", resourceCulture);
            }
        }
        
        public static string ChangeFixDates {
            get {
                return ResourceManager.GetString("ChangeFixDates", resourceCulture);
            }
        }
        
        public static string ChangeParametersAndDependedObjects {
            get {
                return ResourceManager.GetString("ChangeParametersAndDependedObjects", resourceCulture);
            }
        }
        
        public static string ChildrenChangingNotAvailable {
            get {
                return ResourceManager.GetString("ChildrenChangingNotAvailable", resourceCulture);
            }
        }
        
        public static string CollectionsParentToChild {
            get {
                return ResourceManager.GetString("CollectionsParentToChild", resourceCulture);
            }
        }
        
        public static string CopyingParametersBetween {
            get {
                return ResourceManager.GetString("CopyingParametersBetween", resourceCulture);
            }
        }
        
        public static string CopyingRUToProject {
            get {
                return ResourceManager.GetString("CopyingRUToProject", resourceCulture);
            }
        }
        
        public static string CopyingRUToTask {
            get {
                return ResourceManager.GetString("CopyingRUToTask", resourceCulture);
            }
        }
        
        public static string CopyOrInsertRU {
            get {
                return ResourceManager.GetString("CopyOrInsertRU", resourceCulture);
            }
        }
        
        public static string CorrectionNotRequaredText {
            get {
                return ResourceManager.GetString("CorrectionNotRequaredText", resourceCulture);
            }
        }
        
        public static string CreatePlanNotAvailable {
            get {
                return ResourceManager.GetString("CreatePlanNotAvailable", resourceCulture);
            }
        }
        
        public static string CreatingCorrelation {
            get {
                return ResourceManager.GetString("CreatingCorrelation", resourceCulture);
            }
        }
        
        public static string CurrentTaskIsDoneMakeParentDone {
            get {
                return ResourceManager.GetString("CurrentTaskIsDoneMakeParentDone", resourceCulture);
            }
        }

        public static string CurrentTaskIsEndedMakeChildrenEnded {
            get {
                return ResourceManager.GetString("CurrentTaskIsEndedMakeChildrenEnded", resourceCulture);
            }
        }

        public static string CurrentTaskIsStartedMakeParentStarted {
            get {
                return ResourceManager.GetString("CurrentTaskIsStartedMakeParentStarted", resourceCulture);
            }
        }
        
        public static string DecisionSearchValidatorDefaultException {
            get {
                return ResourceManager.GetString("DecisionSearchValidatorDefaultException", resourceCulture);
            }
        }
        
        public static string DefaultStateChangeAlgorithmNotUsed {
            get {
                return ResourceManager.GetString("DefaultStateChangeAlgorithmNotUsed", resourceCulture);
            }
        }
        
        public static string DefaultStyleSetNotFound {
            get {
                return ResourceManager.GetString("DefaultStyleSetNotFound", resourceCulture);
            }
        }
        
        public static string DeleteAssignmentUsedResourcesQuestion {
            get {
                return ResourceManager.GetString("DeleteAssignmentUsedResourcesQuestion", resourceCulture);
            }
        }
        
        public static string DeleteChildrenResourcesQuestion {
            get {
                return ResourceManager.GetString("DeleteChildrenResourcesQuestion", resourceCulture);
            }
        }
        
        public static string DeleteGroupUsedResourceUsagesQuestion {
            get {
                return ResourceManager.GetString("DeleteGroupUsedResourceUsagesQuestion", resourceCulture);
            }
        }
        
        public static string DeleteLinkedResourcesUsedQuestion {
            get {
                return ResourceManager.GetString("DeleteLinkedResourcesUsedQuestion", resourceCulture);
            }
        }
        
        public static string DeleteResourcesUsedWithResourcesQuestion {
            get {
                return ResourceManager.GetString("DeleteResourcesUsedWithResourcesQuestion", resourceCulture);
            }
        }
        
        public static string DeleteResourceUsedQuestion {
            get {
                return ResourceManager.GetString("DeleteResourceUsedQuestion", resourceCulture);
            }
        }
        
        public static string DeletingGroupUsedResourceUsages {
            get {
                return ResourceManager.GetString("DeletingGroupUsedResourceUsages", resourceCulture);
            }
        }
        
        public static string DependencyAlreadyExists {
            get {
                return ResourceManager.GetString("DependencyAlreadyExists", resourceCulture);
            }
        }
        
        public static string DependencyAlreadyExistsNotSpecified {
            get {
                return ResourceManager.GetString("DependencyAlreadyExistsNotSpecified", resourceCulture);
            }
        }
        
        public static string DependencyWillBeRemoved {
            get {
                return ResourceManager.GetString("DependencyWillBeRemoved", resourceCulture);
            }
        }
        
        public static string DoActionOnSelectedTasks {
            get {
                return ResourceManager.GetString("DoActionOnSelectedTasks", resourceCulture);
            }
        }
        
        public static string DurationOutOfRange {
            get {
                return ResourceManager.GetString("DurationOutOfRange", resourceCulture);
            }
        }
        
        public static string EndDateMustBeGreaterThenStartDate {
            get {
                return ResourceManager.GetString("EndDateMustBeGreaterThenStartDate", resourceCulture);
            }
        }
        
        public static string ErrorOnDependencyCreation {
            get {
                return ResourceManager.GetString("ErrorOnDependencyCreation", resourceCulture);
            }
        }
        
        public static string ErrorOnDependencyDeletion {
            get {
                return ResourceManager.GetString("ErrorOnDependencyDeletion", resourceCulture);
            }
        }
        
        public static string ErrorOnDependencyTypeChanging {
            get {
                return ResourceManager.GetString("ErrorOnDependencyTypeChanging", resourceCulture);
            }
        }
        
        public static string ExceedingMaximumResourceUsage {
            get {
                return ResourceManager.GetString("ExceedingMaximumResourceUsage", resourceCulture);
            }
        }
        
        public static string ExecuteActionOnLinkedTask {
            get {
                return ResourceManager.GetString("ExecuteActionOnLinkedTask", resourceCulture);
            }
        }
        
        public static string ExecutionOfProject {
            get {
                return ResourceManager.GetString("ExecutionOfProject", resourceCulture);
            }
        }
        
        public static string ExecutionOfTask {
            get {
                return ResourceManager.GetString("ExecutionOfTask", resourceCulture);
            }
        }
        
        public static string GlobalDefaultStyleSetGuidWrongFormat {
            get {
                return ResourceManager.GetString("GlobalDefaultStyleSetGuidWrongFormat", resourceCulture);
            }
        }
        
        public static string HardLinkHasParallelHardLinks {
            get {
                return ResourceManager.GetString("HardLinkHasParallelHardLinks", resourceCulture);
            }
        }
        
        public static string HardLinkHasParallelLinksEndToStart {
            get {
                return ResourceManager.GetString("HardLinkHasParallelLinksEndToStart", resourceCulture);
            }
        }
        
        public static string IgnoreSomeResources {
            get {
                return ResourceManager.GetString("IgnoreSomeResources", resourceCulture);
            }
        }
        
        public static string InclusionDatesCollision {
            get {
                return ResourceManager.GetString("InclusionDatesCollision", resourceCulture);
            }
        }
        
        public static string IncorrectDependenciesListFormat {
            get {
                return ResourceManager.GetString("IncorrectDependenciesListFormat", resourceCulture);
            }
        }
        
        public static string InvalidParameterValue {
            get {
                return ResourceManager.GetString("InvalidParameterValue", resourceCulture);
            }
        }
        
        public static string IsDeleteAllDependencies {
            get {
                return ResourceManager.GetString("IsDeleteAllDependencies", resourceCulture);
            }
        }
        
        public static string IsDeleteDependencies {
            get {
                return ResourceManager.GetString("IsDeleteDependencies", resourceCulture);
            }
        }
        
        public static string IsDeleteDependency {
            get {
                return ResourceManager.GetString("IsDeleteDependency", resourceCulture);
            }
        }
        
        public static string IsNeedSaveChanges {
            get {
                return ResourceManager.GetString("IsNeedSaveChanges", resourceCulture);
            }
        }
        
        public static string ManufactureOrderNotCreated {
            get {
                return ResourceManager.GetString("ManufactureOrderNotCreated", resourceCulture);
            }
        }
        
        public static string ModificationCountOutOfRange {
            get {
                return ResourceManager.GetString("ModificationCountOutOfRange", resourceCulture);
            }
        }
        
        public static string NeedToContinue {
            get {
                return ResourceManager.GetString("NeedToContinue", resourceCulture);
            }
        }
        
        public static string NoAccess {
            get {
                return ResourceManager.GetString("NoAccess", resourceCulture);
            }
        }
        
        public static string NoAccessToChangeProjectElement {
            get {
                return ResourceManager.GetString("NoAccessToChangeProjectElement", resourceCulture);
            }
        }
        
        public static string NoAccessToCreateChildObject {
            get {
                return ResourceManager.GetString("NoAccessToCreateChildObject", resourceCulture);
            }
        }

        public static string NoAccessToDeleteObject {
            get {
                return ResourceManager.GetString("NoAccessToDeleteObject", resourceCulture);
            }
        }

        public static string NoAccessToImplementOperation {
            get {
                return ResourceManager.GetString("NoAccessToImplementOperation", resourceCulture);
            }
        }

        public static string NoAccessToImplementOperationForObject {
            get {
                return ResourceManager.GetString("NoAccessToImplementOperationForObject", resourceCulture);
            }
        }
        
        public static string NoAnswerableInProject {
            get {
                return ResourceManager.GetString("NoAnswerableInProject", resourceCulture);
            }
        }
        
        public static string NoAnswerableInTask {
            get {
                return ResourceManager.GetString("NoAnswerableInTask", resourceCulture);
            }
        }
        
        public static string NoAnswerableInTasks {
            get {
                return ResourceManager.GetString("NoAnswerableInTasks", resourceCulture);
            }
        }
        
        public static string NoAvailableTasksToStart {
            get {
                return ResourceManager.GetString("NoAvailableTasksToStart", resourceCulture);
            }
        }
        
        public static string NoConcreteAccess {
            get {
                return ResourceManager.GetString("NoConcreteAccess", resourceCulture);
            }
        }
        
        public static string NoConcreteAccessToImplementOperation {
            get {
                return ResourceManager.GetString("NoConcreteAccessToImplementOperation", resourceCulture);
            }
        }
        
        public static string NoConcreteAccessToImplementOperationForObject {
            get {
                return ResourceManager.GetString("NoConcreteAccessToImplementOperationForObject", resourceCulture);
            }
        }
        
        public static string NoConcreteAccessToImplementOperationForProjects {
            get {
                return ResourceManager.GetString("NoConcreteAccessToImplementOperationForProjects", resourceCulture);
            }
        }
        
        public static string NoLinkedResources {
            get {
                return ResourceManager.GetString("NoLinkedResources", resourceCulture);
            }
        }
        
        public static string NoResourcesToSyncronization {
            get {
                return ResourceManager.GetString("NoResourcesToSyncronization", resourceCulture);
            }
        }

        public static string NoResponsibleOnTaskRunningError {
            get {
                return ResourceManager.GetString("NoResponsibleOnTaskRunningError", resourceCulture);
            }
        }

        public static string NoSelectedObjectsToSyncronization {
            get {
                return ResourceManager.GetString("NoSelectedObjectsToSyncronization", resourceCulture);
            }
        }

        public static string NoSelectedResourcesToSyncronization {
            get {
                return ResourceManager.GetString("NoSelectedResourcesToSyncronization", resourceCulture);
            }
        }
        
        public static string NoSuitableResourceInTheReferenceError {
            get {
                return ResourceManager.GetString("NoSuitableResourceInTheReferenceError", resourceCulture);
            }
        }
        
        public static string NoSuitableResourceInTheReferenceQuestion {
            get {
                return ResourceManager.GetString("NoSuitableResourceInTheReferenceQuestion", resourceCulture);
            }
        }
        
        public static string NoSyncronizedObjects {
            get {
                return ResourceManager.GetString("NoSyncronizedObjects", resourceCulture);
            }
        }
        
        public static string NotAllRuOnDisplayMessagePart1 {
            get {
                return ResourceManager.GetString("NotAllRuOnDisplayMessagePart1", resourceCulture);
            }
        }
        
        public static string NotAllRuOnDisplayMessagePart2 {
            get {
                return ResourceManager.GetString("NotAllRuOnDisplayMessagePart2", resourceCulture);
            }
        }
        
        public static string NotAllRuOnDisplayMessagePart3 {
            get {
                return ResourceManager.GetString("NotAllRuOnDisplayMessagePart3", resourceCulture);
            }
        }
        
        public static string NotAllRuOnDisplayMessagePart4 {
            get {
                return ResourceManager.GetString("NotAllRuOnDisplayMessagePart4", resourceCulture);
            }
        }

        public static string NotAllRuOnDisplayMessagePart5 {
            get {
                return ResourceManager.GetString("NotAllRuOnDisplayMessagePart5", resourceCulture);
            }
        }

        public static string NotAllRuOnDisplayMessagePart6 {
            get {
                return ResourceManager.GetString("NotAllRuOnDisplayMessagePart6", resourceCulture);
            }
        }
        
        public static string ObjectChangingNotAvailable {
            get {
                return ResourceManager.GetString("ObjectChangingNotAvailable", resourceCulture);
            }
        }

        public static string ObjectDeletingNotAvailable {
            get {
                return ResourceManager.GetString("ObjectDeletingNotAvailable", resourceCulture);
            }
        }

        public static string ObjectIsNotEditing {
            get {
                return ResourceManager.GetString("ObjectIsNotEditing", resourceCulture);
            }
        }

        public static string ObjectsThatCanNotBeEdited {
            get {
                return ResourceManager.GetString("ObjectsThatCanNotBeEdited", resourceCulture);
            }
        }

        public static string OperandNotFoundAmongLinkedPlanningCategories {
            get {
                return ResourceManager.GetString("OperandNotFoundAmongLinkedPlanningCategories", resourceCulture);
            }
        }
        
        public static string OrderItemOutOfRange {
            get {
                return ResourceManager.GetString("OrderItemOutOfRange", resourceCulture);
            }
        }
        
        public static string ParameterSetNotAvailable {
            get {
                return ResourceManager.GetString("ParameterSetNotAvailable", resourceCulture);
            }
        }
        
        public static string ParametersToSyncronizationNotSelected {
            get {
                return ResourceManager.GetString("ParametersToSyncronizationNotSelected", resourceCulture);
            }
        }
        
        public static string ParentNotDefined {
            get {
                return ResourceManager.GetString("ParentNotDefined", resourceCulture);
            }
        }
        
        public static string ProjectBranchReading {
            get {
                return ResourceManager.GetString("ProjectBranchReading", resourceCulture);
            }
        }
        
        public static string ProjectBranchSqueezing {
            get {
                return ResourceManager.GetString("ProjectBranchSqueezing", resourceCulture);
            }
        }

        public static string ProjectIsCompleted {
            get {
                return ResourceManager.GetString("ProjectIsCompleted", resourceCulture);
            }
        }
        
        public static string ProjectReading {
            get {
                return ResourceManager.GetString("ProjectReading", resourceCulture);
            }
        }
        
        public static string ProjectResourcesLoading {
            get {
                return ResourceManager.GetString("ProjectResourcesLoading", resourceCulture);
            }
        }
        
        public static string ProjectResourcesProcessing {
            get {
                return ResourceManager.GetString("ProjectResourcesProcessing", resourceCulture);
            }
        }
        
        public static string ProjectSqueezing {
            get {
                return ResourceManager.GetString("ProjectSqueezing", resourceCulture);
            }
        }
        
        public static string ProjectsWithoutPriority {
            get {
                return ResourceManager.GetString("ProjectsWithoutPriority", resourceCulture);
            }
        }
        
        public static string ProjectsWithoutResources {
            get {
                return ResourceManager.GetString("ProjectsWithoutResources", resourceCulture);
            }
        }
        
        public static string RemoveSelectedRule {
            get {
                return ResourceManager.GetString("RemoveSelectedRule", resourceCulture);
            }
        }
        
        public static string RemoveSelectedRules {
            get {
                return ResourceManager.GetString("RemoveSelectedRules", resourceCulture);
            }
        }
        
        public static string RemovingProjectRU {
            get {
                return ResourceManager.GetString("RemovingProjectRU", resourceCulture);
            }
        }
        
        public static string RemovingTaskRU {
            get {
                return ResourceManager.GetString("RemovingTaskRU", resourceCulture);
            }
        }
        
        public static string ResourceHasDuplicateLinks {
            get {
                return ResourceManager.GetString("ResourceHasDuplicateLinks", resourceCulture);
            }
        }
        
        public static string ResourceHasLinksRing {
            get {
                return ResourceManager.GetString("ResourceHasLinksRing", resourceCulture);
            }
        }

        public static string ResourceHasWorkToWorkDuplicate {
            get {
                return ResourceManager.GetString("ResourceHasWorkToWorkDuplicate", resourceCulture);
            }
        }

        public static string ResourceIsFoundInSourceProjectButWillNotBeMoved {
            get {
                return ResourceManager.GetString("ResourceIsFoundInSourceProjectButWillNotBeMoved", resourceCulture);
            }
        }
        
        public static string ResourcesManagerHint {
            get {
                return ResourceManager.GetString("ResourcesManagerHint", resourceCulture);
            }
        }
        
        public static string ResourcesManagerLoading {
            get {
                return ResourceManager.GetString("ResourcesManagerLoading", resourceCulture);
            }
        }
        
        public static string ResourcesManagerNotFound {
            get {
                return ResourceManager.GetString("ResourcesManagerNotFound", resourceCulture);
            }
        }
        
        public static string ResourcesTreePreparing {
            get {
                return ResourceManager.GetString("ResourcesTreePreparing", resourceCulture);
            }
        }
        
        public static string ResourcesWillBeRemoved {
            get {
                return ResourceManager.GetString("ResourcesWillBeRemoved", resourceCulture);
            }
        }
        
        public static string ResourceUsedAlreadyExistIn {
            get {
                return ResourceManager.GetString("ResourceUsedAlreadyExistIn", resourceCulture);
            }
        }
        
        public static string ResourceUsedNotRecalced {
            get {
                return ResourceManager.GetString("ResourceUsedNotRecalced", resourceCulture);
            }
        }
        
        public static string ResourceUsingIsNotInWorkingTimeMessage {
            get {
                return ResourceManager.GetString("ResourceUsingIsNotInWorkingTimeMessage", resourceCulture);
            }
        }
        
        public static string ResponsibleMessageText {
            get {
                return ResourceManager.GetString("ResponsibleMessageText", resourceCulture);
            }
        }
        
        public static string ResponsibleMessageTextProjectEnd {
            get {
                return ResourceManager.GetString("ResponsibleMessageTextProjectEnd", resourceCulture);
            }
        }
        
        public static string ResponsibleMessageTextProjectTaskEnd {
            get {
                return ResourceManager.GetString("ResponsibleMessageTextProjectTaskEnd", resourceCulture);
            }
        }
        
        public static string ResumeRelatedAssigmentsAndProjectsQuestion {
            get {
                return ResourceManager.GetString("ResumeRelatedAssigmentsAndProjectsQuestion", resourceCulture);
            }
        }
        
        public static string SavingProjectRU {
            get {
                return ResourceManager.GetString("SavingProjectRU", resourceCulture);
            }
        }
        
        public static string SavingTaskRU {
            get {
                return ResourceManager.GetString("SavingTaskRU", resourceCulture);
            }
        }
        
        public static string SearchingDifferentParametersValues {
            get {
                return ResourceManager.GetString("SearchingDifferentParametersValues", resourceCulture);
            }
        }

        public static string SelectObjectOfTypeOrDerived {
            get {
                return ResourceManager.GetString("SelectObjectOfTypeOrDerived", resourceCulture);
            }
        }

        public static string SetPredictedPositionToModelConfirmationQuestion {
            get {
                return ResourceManager.GetString("SetPredictedPositionToModelConfirmationQuestion", resourceCulture);
            }
        }

        public static string SetPredictedPositionToModelConfirmationQuestionFixedTaskPart {
            get {
                return ResourceManager.GetString("SetPredictedPositionToModelConfirmationQuestionFixedTaskPart", resourceCulture);
            }
        }

        public static string SeveralUnitsSelectedAsBase {
            get {
                return ResourceManager.GetString("SeveralUnitsSelectedAsBase", resourceCulture);
            }
        }
        
        public static string SolveCollisionGroupNotAvailable {
            get {
                return ResourceManager.GetString("SolveCollisionGroupNotAvailable", resourceCulture);
            }
        }
        
        public static string StartDateMustBeGreaterThenEndDate {
            get {
                return ResourceManager.GetString("StartDateMustBeGreaterThenEndDate", resourceCulture);
            }
        }

        public static string StartTimeShouldBeSmallerThanEndTime {
            get {
                return ResourceManager.GetString("StartTimeShouldBeSmallerThanEndTime", resourceCulture);
            }
        }

        public static string StateAsignmentToElement {
            get {
                return ResourceManager.GetString("StateAsignmentToElement", resourceCulture);
            }
        }
        
        public static string StylesSetsNotFound {
            get {
                return ResourceManager.GetString("StylesSetsNotFound", resourceCulture);
            }
        }
        
        public static string SuspendRelatedAssigmentsAndProjectsQuestion {
            get {
                return ResourceManager.GetString("SuspendRelatedAssigmentsAndProjectsQuestion", resourceCulture);
            }
        }
        
        public static string SyncronizationCreatingFor {
            get {
                return ResourceManager.GetString("SyncronizationCreatingFor", resourceCulture);
            }
        }
        
        public static string SyncronizationRemovingBetween {
            get {
                return ResourceManager.GetString("SyncronizationRemovingBetween", resourceCulture);
            }
        }
        
        public static string SyncronizationResourcesUsed {
            get {
                return ResourceManager.GetString("SyncronizationResourcesUsed", resourceCulture);
            }
        }
        
        public static string SyncronizationSettingsHaveCriticalErrors {
            get {
                return ResourceManager.GetString("SyncronizationSettingsHaveCriticalErrors", resourceCulture);
            }
        }
        
        public static string SyncStateAskUserToChangeUnSynchronizedItems {
            get {
                return ResourceManager.GetString("SyncStateAskUserToChangeUnSynchronizedItems", resourceCulture);
            }
        }
        
        public static string SyncStateErrorCantChangeState {
            get {
                return ResourceManager.GetString("SyncStateErrorCantChangeState", resourceCulture);
            }
        }
        
        public static string SyncStateErrorCantMergeStates {
            get {
                return ResourceManager.GetString("SyncStateErrorCantMergeStates", resourceCulture);
            }
        }
        
        public static string TaskDurationRecalculating {
            get {
                return ResourceManager.GetString("TaskDurationRecalculating", resourceCulture);
            }
        }
        
        public static string TaskDurationRecalculatingResult {
            get {
                return ResourceManager.GetString("TaskDurationRecalculatingResult", resourceCulture);
            }
        }

        public static string TaskIsCompleted {
            get {
                return ResourceManager.GetString("TaskIsCompleted", resourceCulture);
            }
        }

        public static string TaskResourcesLoading {
            get {
                return ResourceManager.GetString("TaskResourcesLoading", resourceCulture);
            }
        }
        
        public static string TaskResourcesProcessing {
            get {
                return ResourceManager.GetString("TaskResourcesProcessing", resourceCulture);
            }
        }
        
        public static string TaskSendModeNotSupported {
            get {
                return ResourceManager.GetString("TaskSendModeNotSupported", resourceCulture);
            }
        }
        
        public static string TaskSqueezing {
            get {
                return ResourceManager.GetString("TaskSqueezing", resourceCulture);
            }
        }
        
        public static string TaskStateChangeNotPossible {
            get {
                return ResourceManager.GetString("TaskStateChangeNotPossible", resourceCulture);
            }
        }
        
        public static string TaskStateNotAllowChangingParameter {
            get {
                return ResourceManager.GetString("TaskStateNotAllowChangingParameter", resourceCulture);
            }
        }
        
        public static string TwoGroupsHaveAnotherLinks {
            get {
                return ResourceManager.GetString("TwoGroupsHaveAnotherLinks", resourceCulture);
            }
        }
        
        public static string UniversalPathFromProjectElementNotSet {
            get {
                return ResourceManager.GetString("UniversalPathFromProjectElementNotSet", resourceCulture);
            }
        }
        
        public static string UniversalPathNotSet {
            get {
                return ResourceManager.GetString("UniversalPathNotSet", resourceCulture);
            }
        }
        
        public static string UnknownCollisionCategoryType {
            get {
                return ResourceManager.GetString("UnknownCollisionCategoryType", resourceCulture);
            }
        }

        public static string UseTheSolution {
            get {
                return ResourceManager.GetString("UseTheSolution", resourceCulture);
            }
        }
        
        public static string ValueSavingIsInProcess {
            get {
                return ResourceManager.GetString("ValueSavingIsInProcess", resourceCulture);
            }
        }
        
        public static string WorkHasHardLinksWorks {
            get {
                return ResourceManager.GetString("WorkHasHardLinksWorks", resourceCulture);
            }
        }
        
        public static string WorkHasLinksRing {
            get {
                return ResourceManager.GetString("WorkHasLinksRing", resourceCulture);
            }
        }

        public static string WorkHasResourceWithSeveralResourceUsagesWithIntersections {
            get {
                return ResourceManager.GetString("WorkHasResourceWithSeveralResourceUsagesWithIntersections", resourceCulture);
            }
        }

        public static string WorkHasResourceWithSeveralResourceUsagesWithoutAdditionalInfo {
            get {
                return ResourceManager.GetString("WorkHasResourceWithSeveralResourceUsagesWithoutAdditionalInfo", resourceCulture);
            }
        }
        
        public static string WorkHasSeveralHardLinksEndToStart {
            get {
                return ResourceManager.GetString("WorkHasSeveralHardLinksEndToStart", resourceCulture);
            }
        }
        
        public static string WorkHasTwoParallelWorkDependencies {
            get {
                return ResourceManager.GetString("WorkHasTwoParallelWorkDependencies", resourceCulture);
            }
        }
        
        public static string YouAssignResponsibilityForProject {
            get {
                return ResourceManager.GetString("YouAssignResponsibilityForProject", resourceCulture);
            }
        }
        
        public static string YouAssignResponsibilityForTask {
            get {
                return ResourceManager.GetString("YouAssignResponsibilityForTask", resourceCulture);
            }
        }
        public static string StartDatesToolTipText {
            get {
                return ResourceManager.GetString("StartDatesToolTipText", resourceCulture);
            }
        }

        public static string EndDatesToolTipText {
            get {
                return ResourceManager.GetString("EndDatesToolTipText", resourceCulture);
            }
        }

    }
}

/*
 * Builds project elements from a tree of inclusion results inside one save set. Execute opens the
 * save set, and CreateTasks walks the top-level entries marked Include. CreateTask then
 * recursively creates or reuses a task, attaches resource-usage records for its included resource
 * children, adds a hierarchy dependency for a newly created task, and descends into its included
 * task children. Every step reports progress through the waiting service, and a false answer from
 * NextStep makes the whole chain return null. Execute treats a null result as cancellation and
 * rolls back both the save set and the current undo block.
 */
using System.Linq;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Operations.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.WorkingTimeCalendars;
using SelroLia.DOCs.Model.ProjectManagement.AssociatedParameters;
using SelroLia.DOCs.Model.Undo;
using SelroLia.DOCs.References;
using SelroLia.DOCs.References.ProjectManagement;
using SelroLia.DOCs.References.Dependencies;
using SelroLia.DOCs.References.ResourcesUsed;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.Operations.Include
{
    public static class IncludeInProjectLogic
    {
        #region Обработчики события OnProcessWaitingHandler

        /// <summary>
        /// Forwards each process message from the project manager to the waiting service as a
        /// progress step; the result of NextStep is not used here.
        /// </summary>
        private class OnProcessWaitingHandler
        {
            private readonly IWaitingService _waitingService;

            public OnProcessWaitingHandler(IWaitingService waitingService)
            {
                _waitingService = waitingService;
            }

            public void projectManager_OnProcess(object sender, SelroLia.DOCs.Model.References.ProcessEventArgs e)
            {
                _waitingService.NextStep(e.Message);
            }
        }

        #endregion Обработчики события OnProcessWaitingHandler

        #region Проверка и создание задач
        /// <summary>
        /// Returns the created or reused top-level elements, or null when any progress step is
        /// refused, including the final Saving step. On null the save set changes and the undo
        /// block are cancelled, so a partially built tree is not kept.
        /// </summary>
        internal static List<ProjectElement> Execute(ProjectElement parentObject, TaskInclusionResultObject[] inclusionResult,
            bool isAmountCompute, IWaitingService waitingService, ProjectManager projectManager, UndoManager undoManager)
        {
            return ReferenceObjectSaveSetExtensions.RunWithSaveSet(saveSet =>
            {
                List<ProjectElement> resultElements = ExecuteImpl(parentObject, inclusionResult,
                    isAmountCompute, waitingService, saveSet, projectManager);
                // The Saving step is asked even after a successful build, so refusing it here
                // still discards every element already prepared.
                if (!waitingService.NextStep(string.Format(SelroLia.DOCs.Resources.Strings.Texts.Saving)))
                    resultElements = null;
                if (resultElements == null)
                {
                    saveSet.CancelChanges();
                    undoManager.CancelUndoBlock();
                }
                return resultElements;
            });
        }

        private static List<ProjectElement> ExecuteImpl(ProjectElement parentObject, TaskInclusionResultObject[] inclusionResult,
            bool isAmountCompute, IWaitingService waitingService, ReferenceObjectSaveSet saveSet, ProjectManager projectManager)
        {
            List<ProjectElement> resultElements = CreateTasks(parentObject, inclusionResult, isAmountCompute, waitingService, saveSet);
            return resultElements;
        }

        /// <summary>
        /// Only entries with Include set are processed; an empty or fully excluded array yields an
        /// empty list, not null, so Execute keeps it.
        /// </summary>
        private static List<ProjectElement> CreateTasks(ProjectElement parentObject, TaskInclusionResultObject[] inclusionResult,
            bool isAmountCompute, IWaitingService waitingService, ReferenceObjectSaveSet saveSet)
        {
            List<ProjectElement> res = new List<ProjectElement>();
            foreach (TaskInclusionResultObject item in inclusionResult.Where(o => o.Include))
            {
                if (!waitingService.NextStep(string.Format("{0}: {1}", Texts.InclusionObjectsToProject, item.LinkedObject)))
                    return null;
                ProjectElement task = CreateTask(item, parentObject, saveSet, isAmountCompute, waitingService);
                if (task == null)
                    return null;

                res.Add(task);
            }
            return res;
        }

        /// <summary>
        /// Recursive step that returns the element for this entry, or null as soon as a progress
        /// step or a nested call is refused. Earlier additions are left in the save set for Execute
        /// to cancel.
        /// </summary>
        private static ProjectElement CreateTask(TaskInclusionResultObject inclusionResult, ProjectElement parentObject, ReferenceObjectSaveSet saveSet,
            bool isAmountCompute, IWaitingService waitingService)
        {
            IEnumerable<InclusionResultObject> children = inclusionResult.Children.Where(o => o.Include);
            // An existing element is reused; otherwise a new object of the entry's element type is
            // created under parentObject.
            ProjectElement newObject = inclusionResult.ExistingElement ??
                               parentObject.Reference.CreateReferenceObject(parentObject, inclusionResult.ElementType) as ProjectElement;
            // Checking Changing first means a reused element that is already being edited is not
            // opened for changes a second time.
            if (!newObject.Changing)
                newObject.BeginChanges(false);

            newObject.InclusionRulesetId.Value = inclusionResult.ReferenceDataProvider.RuleSetId;

            newObject.SetTaskLinkedObject(inclusionResult.LinkedObject);

            saveSet.Add(newObject);

            // The parent's planning space is read once and applied to every resource record
            // created below when it differs.
            var planningSpace = parentObject.GetPlanningSpace();
            foreach (ResourceInclusionResultObject item in children.OfType<ResourceInclusionResultObject>().Where(o => o.Include))
            {
                if (!waitingService.NextStep(string.Format("{0}: {1}", Texts.InclusionObjectsToProject, item.LinkedObject)))
                    return null;
                ResourcesUsedReferenceObject resourceUsed = item.ReferenceDataProvider.ResourcesUsedReference.CreateReferenceObject(item.ResourceUsedType);
                resourceUsed.Resource = item.ProjectResourceObject;
                AssociatedParametersCopier.CopyParameters(resourceUsed, item.LinkedObject, item.ResourceRule.AssociatedParameters.ToArray());

                // Resource dates still empty after parameter copying fall back to the task's start
                // and end dates.
                if (resourceUsed.StartDate.IsEmpty)
                    resourceUsed.StartDate.Value = newObject.StartDate.Value;
                if (resourceUsed.EndDate.IsEmpty)
                    resourceUsed.EndDate.Value = newObject.EndDate.Value;

                if (planningSpace != resourceUsed.PlanningSpace.GetGuid())
                {
                    resourceUsed.PlanningSpace.Value = planningSpace;
                }

                resourceUsed.Number.Value = (!isAmountCompute) ? item.Amount : item.TotalAmount;
                if (item.ResourceUnit != null)
                    resourceUsed.SetUnitByStandartUnit(item.ResourceUnit);

                saveSet.Add(resourceUsed);

                resourceUsed.ProjectElementResLinks = newObject;
            }

            // Only a newly created element gets a hierarchy dependency, and no dependency is
            // created for a reused ExistingElement. The service may return null, in which case
            // nothing is added to the save set.
            if (inclusionResult.ExistingElement == null)
            {
                DependencyObject hierarchyDependency = newObject.Project.ProjectManager.DependencyService.CreateHierarchyDependencyForNewObject(newObject, false);
                if (hierarchyDependency != null)
                    saveSet.Add(hierarchyDependency);
            }

            // Task children are created after this element's resources and dependency, with
            // newObject as their parent, so nesting in the inclusion tree becomes nesting in the
            // project.
            foreach (TaskInclusionResultObject item in children.OfType<TaskInclusionResultObject>().Where(o => o.Include))
            {
                if (!waitingService.NextStep(string.Format("{0}: {1}", Texts.InclusionObjectsToProject, item.LinkedObject)))
                    return null;
                if (CreateTask(item, newObject, saveSet, isAmountCompute, waitingService) == null)
                    return null;
            }

            return newObject;
        }

        #endregion Проверка и создание задач
    }
}

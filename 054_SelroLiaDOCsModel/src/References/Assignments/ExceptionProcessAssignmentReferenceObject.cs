/*
 * Base for exception-handling assignments. It always completes its task, uses the simple exit,
 * saves a single executor and refuses suspension. Acceptance depends on the executor count.
 * FindSolutions lets subclasses turn decision GUIDs into branch objects of the state recorded in
 * the active action's exception data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Dictionaries;
using SelroLia.DOCs.Model.Notifications.Notifications;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Assignments.Assignees;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;

namespace SelroLia.DOCs.Model.References.Assignments
{
    public class ExceptionProcessAssignmentReferenceObject : ProcessAssignmentReferenceObject
    {
        /// <summary>
        /// With exactly one executor the first one decides; with zero or several, all executors are
        /// required.
        /// </summary>
        public override AssignmentAcceptType AcceptType => Executors.AsList.Count == 1 ? AssignmentAcceptType.FirstExecutor : AssignmentAcceptType.AllExecutors;
        
        protected override bool IsAlwaysCompleteTask => true;

        protected override bool UseComplexExit => false;

        protected override bool SaveSingleExecutor => true;

        /// <summary>
        /// Suspension is never allowed: it throws when asked to, and otherwise returns false
        /// whatever reload is.
        /// </summary>
        protected override bool ValidateSuspend(bool throwOnError, bool reload = true)
        {
            if(throwOnError)
                throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.CantChangeAssignmentStateError);

            return false;
        }

        protected static List<BranchObject> FindSolutions(ActiveActionReferenceObject activeAction, Guid[] solutionGuids)
        {
            // Null or empty GUIDs give null, not an empty list.
            if(solutionGuids.IsNullOrEmpty())
                return null;

            // Without state context data in the active action there are no branches to look up, so
            // null is returned.
            if(!(activeAction.GetData<ActiveActionExceptionData>().Data is StateContextData contextData))
                return null;

            var branchesReference = contextData.State.BranchesReference;

            // One entry per GUID, in input order; the results of Find are not filtered.
            return solutionGuids.Select(g => branchesReference.Find(g)).ToList();
        }

        internal ExceptionProcessAssignmentReferenceObject(AssignmentReference reference) : base(reference)
        {
        }
    }
}

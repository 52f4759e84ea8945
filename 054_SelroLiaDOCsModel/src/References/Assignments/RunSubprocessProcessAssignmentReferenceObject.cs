/*
 * Represents a process assignment whose completion starts a subprocess. It is accepted
 * automatically only when exactly one executor is assigned, always completes its task and does not
 * keep a single executor. Complete validates the assignment, runs the subprocess from the
 * assignment data and the creation context, then performs the base completion, returning false at
 * the first step that fails.
 */
using System;

using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Objects.Interfaces;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Assignments
{
    public class RunSubprocessProcessAssignmentReferenceObject
        : ProcessAssignmentReferenceObject,
        ISupportRunSubprocessTask
    {
        public override AssignmentAcceptType AcceptType
        {
            // One executor gives Auto; zero or two or more give AllExecutors.
            get { return Executors.AsList.Count != 1 ? AssignmentAcceptType.AllExecutors : AssignmentAcceptType.Auto; }
        }

        protected override bool IsAlwaysCompleteTask
        {
            get { return true; }
        }

        protected override bool SaveSingleExecutor
        {
            get { return false; }
        }


        #region ISupportRunSubprocessTask Members

        /// <summary>
        /// The subprocess is started before the base completion, so a false result from the base
        /// step comes after the subprocess has already run.
        /// </summary>
        public bool Complete(CreateProcessContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (!ValidateComplete(true, true))
                return false;

            if (!EventHandlerHelper.RunSubprocess(Data, context))
                return false;

            // Completes without text arguments; the casts select the overload taking two strings.
            if (!base.Complete((string)null, (string)null))
                return false;

            return true;
        }

        #endregion


        internal RunSubprocessProcessAssignmentReferenceObject(AssignmentReference reference)
            : base(reference)
        {
        }
    }
}

/*
 * Represents a process assignment for a work state. It is accepted automatically only with a
 * single executor on a work state that has no custom acceptance, and rejection additionally
 * requires the action data to provide a cancel branch.
 */
using System;

using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.Assignments
{
    public class WorkProcessAssignmentReferenceObject : ProcessAssignmentReferenceObject
    {
        public override AssignmentAcceptType AcceptType
        {
            get
            {
                // Auto requires all three: exactly one executor, a WorkObject state and
                // CustomAccept false; anything else, including a non-work state, needs acceptance
                // by all executors.
                if (Executors.AsList.Count == 1 && Data.State is WorkObject work && !work.CustomAccept)
                    return AssignmentAcceptType.Auto;

                return AssignmentAcceptType.AllExecutors;
            }
        }

        protected override bool ValidateReject(bool throwOnError)
        {
            // Rejecting is valid only when accepting would be valid and a cancel branch exists to
            // follow.
            bool result = ValidateAccept(throwOnError, true) && Data.GetCancelBranch() != null;

            // When throwOnError is set, a failure throws the standard state-change error instead
            // of returning false.
            if (!result && throwOnError)
                throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.CantChangeAssignmentStateError);

            return result;
        }


        internal WorkProcessAssignmentReferenceObject(AssignmentReference reference)
            : base(reference)
        {
        }
    }
}

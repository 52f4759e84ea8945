/*
 * Configures an agreement assignment as a process assignment that always completes its task, is
 * accepted by the first executor, and has single-executor saving turned off.
 */
using SelroLia.DOCs.Model.Dictionaries;
using SelroLia.DOCs.Model.References.Assignments.Assignees;

namespace SelroLia.DOCs.Model.References.Assignments
{
    public class AgreementProcessAssignmentReferenceObject : ProcessAssignmentReferenceObject
    {
        protected override bool IsAlwaysCompleteTask => true;

        public override AssignmentAcceptType AcceptType => AssignmentAcceptType.FirstExecutor;

        protected override bool SaveSingleExecutor => false;

        internal AgreementProcessAssignmentReferenceObject(AssignmentReference reference) : base(reference)
        {
        }
    }
}

/*
 * Macro assignment that reports the Auto accept type and turns on IsAlwaysCompleteTask and
 * UseComplexExit. Its Complete overload takes only variable changes and passes an empty comment
 * and nulls for the other arguments to the base Complete.
 */
using SelroLia.DOCs.Model.Processes.Objects.Interfaces;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.References.Assignments
{
    public class MacroProcessAssignmentReferenceObject : ProcessAssignmentReferenceObject, ISupportMacroTask, ISupportTask
    {
        public override AssignmentAcceptType AcceptType => AssignmentAcceptType.Auto;

        protected override bool IsAlwaysCompleteTask => true;

        protected override bool UseComplexExit => true;

        internal MacroProcessAssignmentReferenceObject( AssignmentReference reference )
            : base( reference )
        {
        }

        public bool Complete( ProcessVariableCollection variableChanges, ProcessVariableCollection localVariableChanges )
        {
            return Complete( string.Empty, null, variableChanges, localVariableChanges, null );
        }
    }
}

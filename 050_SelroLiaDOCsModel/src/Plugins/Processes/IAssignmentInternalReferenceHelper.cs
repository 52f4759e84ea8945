/*
 * Creates assignment objects of a given type and exposes a settable process helper.
 */
using SelroLia.DOCs.Model.References.Assignments;

namespace SelroLia.DOCs.Model.Plugins.Processes
{
    public interface IAssignmentInternalReferenceHelper
    {
        IAssignmentReferenceHelper ProcessHelper { get; set; }

        AssignmentReferenceObject CreateReferenceObjectForClass(AssignmentReference reference, AssignmentType type);
    }
}

/*
 * Creates an assignment object of a given type in an assignment reference.
 */
using SelroLia.DOCs.Model.References.Assignments;

namespace SelroLia.DOCs.Model.Plugins.ProjectManagement
{
    public interface IAssignmentInternalReferenceHelper
    {
        AssignmentReferenceObject CreateReferenceObjectForClass(AssignmentReference reference, AssignmentType type);
    }
}

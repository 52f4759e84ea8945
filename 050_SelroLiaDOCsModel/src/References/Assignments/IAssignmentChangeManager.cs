/*
 * Checks whether a parameter or a link of an assignment may change to a new value; TAssignment
 * narrows the manager to one assignment type.
 */
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.ProcessManagement;
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.DOCs.Model.References.Assignments
{
    public interface IAssignmentChangeManager<TAssignment>
        where TAssignment : AssignmentReferenceObject
    {
        bool CanChangeParameter(TAssignment assignment, Parameter parameter, object newValue);
        bool CanChangeLink(TAssignment assignment, LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject);

        /// <summary>
        /// Internal interface member, so only code in this assembly can call it.
        /// </summary>
        internal bool ValidateChangePercent(
            TAssignment assignment, double newPercentComplete, bool throwOnError);
    }
}

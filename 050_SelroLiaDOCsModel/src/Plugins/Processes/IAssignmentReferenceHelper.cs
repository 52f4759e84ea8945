/*
 * Exposes one flag telling whether users may create objects themselves.
 */
namespace SelroLia.DOCs.Model.Plugins.Processes
{
    public interface IAssignmentReferenceHelper
    {
        bool DisableUserCreateObject { get; }
    }
}

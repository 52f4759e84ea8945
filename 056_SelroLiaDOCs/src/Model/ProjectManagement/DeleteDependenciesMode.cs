/*
 * Selects deleting all dependencies, or only those of inner elements.
 */
namespace SelroLia.DOCs.Model.ProjectManagement
{
    public enum DeleteDependenciesMode
    {
        All = 0,
        InnerElements = 1
    }
}

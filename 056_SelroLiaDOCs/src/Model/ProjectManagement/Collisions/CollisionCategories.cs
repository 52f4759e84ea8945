/*
 * Lists the categories collisions fall into, with None for no category.
 */
namespace SelroLia.DOCs.Model.ProjectManagement.Collisions
{
    public enum CollisionCategories
    {
        None,
        Hierarchy,
        Dependencies,
        Links,
        Resources,
        Dates
    }
}

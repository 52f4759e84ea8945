/*
 * Two-way choice: Exclude is 0 and therefore the default, and ListOnly is 1.
 */
namespace SelroLia.DOCs.Model.Configuration
{
    public enum ItemListUseType
    {
        Exclude,
        ListOnly
    }
}

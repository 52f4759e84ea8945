/*
 * Gives a hierarchy item's owner, parent and top parent as same-typed items.
 */
namespace SelroLia.DOCs.Common.Collections
{
    public interface IHierarchyItem<TOwnerType>
    {
        IHierarchyItem<TOwnerType> Owner { get; }
        IHierarchyItem<TOwnerType> Parent { get; }
        IHierarchyItem<TOwnerType> TopParent { get; }
    }
}

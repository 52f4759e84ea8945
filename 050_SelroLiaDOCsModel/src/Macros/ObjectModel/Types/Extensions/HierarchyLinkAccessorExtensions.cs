/*
 * Reads a hierarchy link's parent or child object through the English-named property when
 * AccessorManager.Culture is EN, and through the non-English counterpart otherwise.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions
{
    public static class HierarchyLinkAccessorExtensions
    {
        public static ObjectAccessor GetParentObject(this HierarchyLinkAccessor hierarchyLink)
        {
            return AccessorManager.Culture == Language.EN ? hierarchyLink.ParentObject : hierarchyLink.РодительскийОбъект;
        }

        public static ObjectAccessor GetChildObject(this HierarchyLinkAccessor hierarchyLink)
        {
            return AccessorManager.Culture == Language.EN ? hierarchyLink.ChildObject : hierarchyLink.ДочернийОбъект;
        }
    }
}

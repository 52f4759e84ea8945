/*
 * Helpers on ClassObject: one follows the owner chain to the reference info, the other returns a
 * copy of the class icon, or null when it has none.
 */
using System.Drawing;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types.Extensions
{
    public static class ClassObjectExtensions
    {
        public static ReferenceInfo GetReferenceInfo(this ClassObject classObject)
        {
            return classObject.Classes.Owner.ReferenceGroup.ReferenceGroup.ReferenceInfo;
        }

        public static Icon CloneIcon(this ClassObject classObject)
        {
            return (Icon)classObject.Icon.InternalIcon?.Clone();
        }
    }
}

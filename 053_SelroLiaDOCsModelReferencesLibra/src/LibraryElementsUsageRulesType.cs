/*
 * Class object of the usage-rules tree: Classes returns the owning tree already typed, and
 * IsLibraryElementUsageRule tests IsInherit against that tree's LibraryElementUsageRule key.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Libraries
{
	public class LibraryElementsUsageRulesType : ClassObject
    {
        internal LibraryElementsUsageRulesType(LibraryElementsUsageRulesTypes owner) : base(owner)
        { }

        new public LibraryElementsUsageRulesTypes Classes => (LibraryElementsUsageRulesTypes)base.Classes;

        public bool IsLibraryElementUsageRule => IsInherit(LibraryElementsUsageRulesTypes.Keys.LibraryElementUsageRule);
    }
}

/*
 * Class object of the library tree: Classes returns the owning LibraryTypes, and IsLibrary tests
 * IsInherit against the tree's Library key.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Libraries
{
	public class LibraryType : ClassObject
    {
        internal LibraryType(LibraryTypes owner)
            : base(owner)
        { }

        new public LibraryTypes Classes
        {
            get { return (LibraryTypes)base.Classes; }
        }

        public bool IsLibrary => IsInherit(LibraryTypes.Keys.Library);
    }
}

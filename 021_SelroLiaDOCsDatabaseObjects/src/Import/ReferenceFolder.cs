using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
    /// <summary>
    /// A folder of the reference catalog created by an import, with its subfolders; imports of
    /// one setup run share the tree so that a folder is created once.
    /// </summary>
    public class ReferenceFolder
    {
        private List<ReferenceFolder> _folders;

        public int Id { get; set; }

        public string Name { get; set; }

        public List<ReferenceFolder> Folders => _folders ?? (_folders = new List<ReferenceFolder>());
    }
}

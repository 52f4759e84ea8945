using System.Collections.Generic;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
    /// <summary>
    /// The links of one imported object, kept by the import context until all objects are in the
    /// database and the links can be restored: links to other objects by group, links to objects
    /// of any reference, and the linked (nomenclature) object with its class.
    /// </summary>
    internal sealed class ObjectLinks
    {
        public List<GroupObjects<int>> Links { get; set; }

        public List<GroupObjects<AnyReferenceLink>> AnyReferenceLinks { get; set; }

        public int LinkedObjectId { get; set; }

        public int LinkedObjectClassId { get; set; }
    }
}

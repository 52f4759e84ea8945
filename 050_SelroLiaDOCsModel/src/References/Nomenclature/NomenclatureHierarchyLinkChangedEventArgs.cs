/*
 * Event data pairing the changed nomenclature hierarchy link with a flag telling whether the
 * change was a deletion.
 */
using System;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
    public class NomenclatureHierarchyLinkChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Omitting isDeleted yields false, which is how the link class raises its change events.
        /// </summary>
        public NomenclatureHierarchyLinkChangedEventArgs(NomenclatureHierarchyLink nomenclatureHierarchyLink, bool isDeleted = false)
        {
            IsDeleted = isDeleted;
            NomenclatureHierarchyLink = nomenclatureHierarchyLink;
        }

        public bool IsDeleted { get; private set; }
        public NomenclatureHierarchyLink NomenclatureHierarchyLink { get; private set; }
    }
}

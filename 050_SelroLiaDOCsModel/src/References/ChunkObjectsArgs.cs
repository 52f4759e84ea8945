/*
 * Immutable holder that pairs a part number with a required list of reference objects and an
 * optional list of hierarchy links, with ToString reporting the part and object count.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.References
{
    public sealed class ChunkObjectsArgs
    {
        /// <summary>
        /// Part 0 with two empty lists, so here HierarchyLinks is not null, unlike a constructor
        /// call that omits it.
        /// </summary>
        public static ChunkObjectsArgs Empty { get; } = new ChunkObjectsArgs(0,
            new List<ReferenceObject>(), new List<ComplexHierarchyLink>());

        #region Construction

        internal ChunkObjectsArgs(int part, List<ReferenceObject> objects,
            List<ComplexHierarchyLink> hierarchyLinks = null)
        {
            Part = part;
            Objects = objects ?? throw new System.ArgumentNullException(nameof(objects));
            // Stays null when the caller omits the links, so readers must check it.
            HierarchyLinks = hierarchyLinks;
        }

        #endregion

        #region Properties

        public int Part { get; }

        public List<ReferenceObject> Objects { get; }

        public List<ComplexHierarchyLink> HierarchyLinks { get; }

        #endregion

        #region Methods

        public override string ToString()
        {
            return $"Part:{Part} Count:{Objects.Count}";
        }

        #endregion
    }
}

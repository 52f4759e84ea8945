/*
 * Pairs a complex hierarchy link being saved with an optional source link. The link itself is
 * required and checked at construction, Source may be null, and ToString shows the link.
 */
using System;

namespace SelroLia.DOCs.Model.References.PacketSets
{
	internal sealed class SaveHierarchyLinkData
    {
        #region Constructors

        public SaveHierarchyLinkData(ComplexHierarchyLink hierarchyLink, ComplexHierarchyLink source)
        {
            HierarchyLink = hierarchyLink ?? throw new ArgumentNullException(nameof(hierarchyLink));

            Source = source;
        }

        #endregion

        #region Properties

        public ComplexHierarchyLink HierarchyLink { get; }

        public ComplexHierarchyLink Source { get; }

        #endregion

        #region Methods

        public override string ToString()
        {
            return HierarchyLink.ToString();
        }

        #endregion
    }

}

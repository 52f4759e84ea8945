/*
 * Supplies the relation manager for a desktop object's any-reference links. The link groups come
 * from the owner's reference parameter group through its shared links cache, and each group
 * becomes an AnyReferenceLink bound to this manager.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Links
{
    internal sealed class AnyReferenceLinkKey
    {
        public Dictionary<int, List<VersionKey>> SourceObjectKeys;
        public int Capacity;
    }

    public sealed class AnyReferenceLinkManager : RelationManager<AnyReferenceLink>
    {
        #region Constructors

        internal AnyReferenceLinkManager(DesktopObject owner)
            : base(owner)
        { }

        #endregion

        #region Properties

        public override SelroLia.DOCs.Model.Structure.ParameterGroupCollection LinkGroups
        {
            // Looks up the cache by the owner's class, so objects of one class share a single
            // collection instance, and all hierarchy-link owners share one entry.
            get { return OwnerDesktopObject.Reference.ParameterGroup.Links.GetAnyReferenceLinks(OwnerDesktopObject); }
        }

        #endregion

        #region Methods

        protected override AnyReferenceLink CreateLinkInstance(SelroLia.DOCs.Model.Structure.ParameterGroup linkGroup, RelationManager<AnyReferenceLink> relationManager)
        {
            return new AnyReferenceLink(linkGroup, this);
        }

        #endregion
    }
}

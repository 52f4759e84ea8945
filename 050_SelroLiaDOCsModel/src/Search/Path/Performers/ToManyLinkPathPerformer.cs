/*
 * Follows a single to-many link from the starting object and returns the linked reference objects
 * themselves. The link is found among the to-many links first, then the swapped ones. When it is
 * unloaded and a OneToManyLink, the objects come from the slave group's storage; otherwise they
 * come from the link's Objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    internal sealed class ToManyLinkPathPerformer : PathPerformer
    {
        private readonly int _linkId;

        public ToManyLinkPathPerformer(LinkPathPerformerSettings settings) : base(settings)
        {
            _linkId = settings.LinkId;
        }

        /// <summary>
        /// Objects, not parameter values, are returned, so the type is ReferenceObject[] with the
        /// default ParameterType.
        /// </summary>
        public sealed override (Type DataType, ParameterType ParameterType) GetValueLanguageType()
            => (typeof(ReferenceObject[]), default);

        public sealed override (Type DataType, ParameterType ParameterType) GetOneValueLanguageType()
            => (typeof(ReferenceObject), default);

        public sealed override object GetValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
        {
            var master = _getMaster(referenceObject, hierarchyLink);
            var links = master.Links.ToMany.Find(_linkId) ?? master.Links.SwappedToMany.Find(_linkId);

            // No link or no linked ids gives an empty array, not null.
            if (links == null || links.IsEmptyLinkedObjectsId)
                return Array.Empty<ReferenceObject>();

            if (links.State != LoadState.Loaded)
                if (links is OneToManyLink link)
                    if (master.Reference.FindStorageInReference()?.Get(links.LinkGroup.SlaveGroupId, preferCache: false) is { } referenceCache)
                        return link.GetObjectsFromReference(referenceCache);

            // Copies Objects into a new list so the caller does not hold the link's own
            // collection.
            return new List<ReferenceObject>(links.Objects);
        }

        /// <summary>
        /// First linked object, read the same way as in GetValue, or null when there is none.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
        {
            var master = _getMaster(referenceObject, hierarchyLink);
            var links = master.Links.ToMany.Find(_linkId) ?? master.Links.SwappedToMany.Find(_linkId);

            if (links == null || links.IsEmptyLinkedObjectsId)
                return null;

            if (links.State != LoadState.Loaded)
                if (links is OneToManyLink link)
                    if (master.Reference.FindStorageInReference()?.Get(links.LinkGroup.SlaveGroupId, preferCache: false) is { } referenceCache)
                        return link.GetObjectsFromReference(referenceCache).FirstOrDefault();

            return links.Objects.FirstOrDefault();
        }
    }
}

/*
 * Follows one to-one link and returns the linked reference object, or null when the link is
 * missing or empty. Unloaded links are read from the slave group's storage when the reference has
 * one; otherwise LinkedObject is returned.
 */
using System;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    internal sealed class ToOneLinkPathPerformer : PathPerformer
    {
        private readonly int _linkId;

        public ToOneLinkPathPerformer(LinkPathPerformerSettings settings) : base(settings)
        {
            _linkId = settings.LinkId;
        }

        /// <summary>
        /// At most one object results, so the whole value and the single value share the type
        /// ReferenceObject.
        /// </summary>
        public sealed override (Type DataType, ParameterType ParameterType) GetValueLanguageType()
            => (typeof(ReferenceObject), default);

        public sealed override (Type DataType, ParameterType ParameterType) GetOneValueLanguageType()
            => (typeof(ReferenceObject), default);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
        {
            var master = _getMaster(referenceObject, hierarchyLink);
            var links = master.Links.ToOne.Find(_linkId) ?? master.Links.SwappedToOne.Find(_linkId);

            if (links == null || links.IsEmptyLinkedObjectsId)
                return null;

            // preferCache is false; with no storage or no cache entry, the code falls back to
            // LinkedObject.
            if (links.State != LoadState.Loaded)
                if (master.Reference.FindStorageInReference()?.Get(links.LinkGroup.SlaveGroupId, preferCache: false) is { } referenceCache)
                    return links.GetObjectFromReference(referenceCache);

            return links.LinkedObject;
        }
    }

}

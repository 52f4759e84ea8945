/*
 * Reads one parameter from the objects at the far end of a single to-many link. Both value methods
 * get the starting object from _getMaster and look the link up among the plain to-many links, then
 * the swapped ones. They return nothing when the link is absent or holds no linked ids. When the
 * link is not loaded and is a OneToManyLink, objects come from the slave group's storage in the
 * reference instead of the link's own Objects.
 */
using System;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Extensions;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    internal sealed class ToManyLinkParameterPathPerformer : PathPerformer
    {
        private readonly int _linkId;
        private readonly ParameterInfo _parameterInfo;
        private readonly Int32 _parameterId;
        /// <summary>
        /// Real data type and parameter type, worked out once in the constructor and reported by
        /// the language-type methods.
        /// </summary>
        private readonly (Type DataType, ParameterType ParameterType) _parameterType;

        public ToManyLinkParameterPathPerformer(LinkParameterPathPerformerSettings settings) : base(settings)
        {
            _linkId = settings.LinkId;
            _parameterInfo = settings.Parameter;
            _parameterId = _parameterInfo.Id;
            _parameterType = (_parameterInfo.GetRealType(), _parameterInfo.GetRealParameterType());
        }

        /// <summary>
        /// The whole value is a list of per-object values, so its type is the array form of the
        /// parameter's type, e.g. Int32 gives Int32[].
        /// </summary>
        public sealed override (Type DataType, ParameterType ParameterType) GetValueLanguageType()
            => (_parameterType.DataType.MakeArrayType(), _parameterType.ParameterType);

        public sealed override (Type DataType, ParameterType ParameterType) GetOneValueLanguageType()
            => _parameterType;

        public sealed override object GetValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
        {
            var master = _getMaster(referenceObject, hierarchyLink);
            var links = master.Links.ToMany.Find(_linkId) ?? master.Links.SwappedToMany.Find(_linkId);

            // A missing or empty link yields an empty array rather than null.
            if (links == null || links.IsEmptyLinkedObjectsId)
                return Array.Empty<object>();

            // Storage is asked with preferCache false; with no storage or no entry for the slave
            // group, the code falls through to links.Objects.
            if (links.State != LoadState.Loaded)
                if (links is OneToManyLink link)
                    if (master.Reference.FindStorageInReference()?.Get(links.LinkGroup.SlaveGroupId, preferCache: false) is { } referenceCache)
                        return link.GetObjectsFromReference(referenceCache).Select(ro => ro.ParameterValues.GetParameter(_parameterId)?.Value).ToList();

            // Objects lacking the parameter contribute null, so three linked objects with one
            // missing the parameter give three items, one of them null.
            return links.Objects.Select(ro => ro.ParameterValues.GetParameter(_parameterId)?.Value).ToList();
        }

        /// <summary>
        /// Same lookup as GetValue but returns only the first linked object's value, or null when
        /// there is no link, no object or no such parameter.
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
                        return link.GetObjectsFromReference(referenceCache).FirstOrDefault()?.ParameterValues.GetParameter(_parameterId)?.Value;

            return links.Objects.FirstOrDefault()?.ParameterValues.GetParameter(_parameterId)?.Value;
        }
    }
}

/*
 * Follows one to-one link from the starting object and reads a single parameter from the linked
 * object. The link is looked up among plain to-one links, then swapped ones. When it is not
 * loaded, the object is taken from the slave group's storage if the reference has one; otherwise
 * it is taken from LinkedObject.
 */
using System;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Extensions;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    internal sealed class ToOneLinkParameterPathPerformer : PathPerformer
    {
        private readonly int _linkId;
        private readonly ParameterInfo _parameterInfo;
        private readonly Int32 _parameterId;
        private readonly (Type DataType, ParameterType ParameterType) _parameterType;

        public ToOneLinkParameterPathPerformer(LinkParameterPathPerformerSettings settings) : base(settings)
        {
            _linkId = settings.LinkId;
            _parameterInfo = settings.Parameter;
            _parameterId = _parameterInfo.Id;
            _parameterType = (_parameterInfo.GetRealType(), _parameterInfo.GetRealParameterType());
        }

        /// <summary>
        /// Both methods report the parameter's own type, since at most one object is reached.
        /// </summary>
        public sealed override (Type DataType, ParameterType ParameterType) GetValueLanguageType()
          => _parameterType;

        public sealed override (Type DataType, ParameterType ParameterType) GetOneValueLanguageType()
            => _parameterType;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
        {
            var master = _getMaster(referenceObject, hierarchyLink);
            var links = master.Links.ToOne.Find(_linkId) ?? master.Links.SwappedToOne.Find(_linkId);

            // A missing link, no linked ids, no object or no such parameter all give null.
            if (links == null || links.IsEmptyLinkedObjectsId)
                return null;

            // Unlike the to-many performers, any unloaded to-one link may be read from storage;
            // the link's class is not checked.
            if (links.State != LoadState.Loaded)
                if (master.Reference.FindStorageInReference()?.Get(links.LinkGroup.SlaveGroupId, preferCache: false) is { } referenceCache)
                    return links.GetObjectFromReference(referenceCache)?.ParameterValues.GetParameter(_parameterId)?.Value;

            return links.LinkedObject?.ParameterValues.GetParameter(_parameterId)?.Value;
        }
    }
}

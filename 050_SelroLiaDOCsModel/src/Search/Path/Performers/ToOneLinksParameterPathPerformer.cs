/*
 * Follows a chain of to-one links, one id after another, and reads one parameter from the object
 * at the end. Each step replaces master with the linked object, using storage for unloaded links.
 * Any missing link, empty link or missing object ends the walk with null. With an empty id list,
 * the starting object's own parameter is read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Extensions;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    internal sealed class ToOneLinksParameterPathPerformer : PathPerformer
    {
        private readonly List<int> _linkIds;
        private readonly ParameterInfo _parameterInfo;
        private readonly Int32 _parameterId;
        private readonly (Type DataType, ParameterType ParameterType) _parameterType;

        public ToOneLinksParameterPathPerformer(LinksParameterPathPerformerSettings settings) : base(settings)
        {
            _linkIds = settings.LinkIds;
            _parameterInfo = settings.Parameter;
            _parameterId = _parameterInfo.Id;
            _parameterType = (_parameterInfo.GetRealType(), _parameterInfo.GetRealParameterType());
        }

        /// <summary>
        /// Only to-one links are followed, so a single value results and both types are the
        /// parameter's own.
        /// </summary>
        public sealed override (Type DataType, ParameterType ParameterType) GetValueLanguageType()
          => _parameterType;

        public sealed override (Type DataType, ParameterType ParameterType) GetOneValueLanguageType()
          => _parameterType;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
        {
            var master = _getMaster(referenceObject, hierarchyLink);

            foreach (int linkId in _linkIds)
            {
                // Each step searches the current master's links, so the ids must form a path in
                // order, e.g. [A, B] reads link B from the object reached by A.
                var links = master.Links.ToOne.Find(linkId) ?? master.Links.SwappedToOne.Find(linkId);

                if (links == null || links.IsEmptyLinkedObjectsId)
                    return null;

                if (links.State != LoadState.Loaded)
                    if (master.Reference.FindStorageInReference()?.Get(links.LinkGroup.SlaveGroupId, preferCache: false) is { } referenceCache)
                    {
                        master = links.GetObjectFromReference(referenceCache);
                        if (master == null)
                            return null;

                        // Skips the LinkedObject read below, since master already holds the object
                        // taken from storage.
                        continue;
                    }

                master = links.LinkedObject;
                if (master == null)
                    return null;
            }

            var parameter = master.ParameterValues.GetParameter(_parameterId);
            if (parameter == null)
                return null;

            return parameter.Value;
        }
    }
}

/*
 * Follows a chain of link ids from a starting record and returns the value of one parameter on
 * every record reached at the end of the chain. GetValue keeps a frontier list seeded with the
 * master object and replaces it once per link id with the objects linked from it, trying to-one
 * links before to-many links. Unloaded links are read from a store found through master's
 * reference with the cache bypassed. GetOneValue runs the same walk and keeps the first value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Extensions;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    internal sealed class ToManyLinksParameterPathPerformer : PathPerformer
    {
        private readonly List<int> _linkIds;
        private readonly ParameterInfo _parameterInfo;
        private readonly Int32 _parameterId;
        /// <summary>
        /// The real data type and parameter type, computed once in the constructor and reported as
        /// is by GetOneValueLanguageType.
        /// </summary>
        private readonly (Type DataType, ParameterType ParameterType) _parameterType;

        public ToManyLinksParameterPathPerformer(LinksParameterPathPerformerSettings settings) : base(settings)
        {
            _linkIds = settings.LinkIds;
            _parameterInfo = settings.Parameter;
            _parameterId = _parameterInfo.Id;
            _parameterType = (_parameterInfo.GetRealType(), _parameterInfo.GetRealParameterType());
        }

        /// <summary>
        /// Reports an array of the element type because GetValue yields one value per reached
        /// record; for example a real type of string becomes string[] with the same parameter type.
        /// </summary>
        public sealed override (Type DataType, ParameterType ParameterType) GetValueLanguageType()
            => (_parameterType.DataType.MakeArrayType(), _parameterType.ParameterType);

        public sealed override (Type DataType, ParameterType ParameterType) GetOneValueLanguageType()
            => _parameterType;

        public sealed override object GetValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
        {
            var master = _getMaster(referenceObject, hierarchyLink);

            List<DesktopObject> parents = new List<DesktopObject> { master };

            // Each pass moves one hop. With no link ids the frontier stays as master alone, so the
            // result holds master's own value. Records are not deduplicated, so one reached by two
            // paths appears twice.
            foreach (int currentLinkId in _linkIds)
            {
                var newParents = new List<DesktopObject>();

                foreach (var currentObject in parents)
                {
                    var currentLinks = currentObject.Links;
                    // The direct set is searched before the swapped set; only when neither holds a
                    // to-one link is the to-many side tried, and an object with neither link adds
                    // nothing.
                    var links = currentLinks.ToOne.Find(currentLinkId) ?? currentLinks.SwappedToOne.Find(currentLinkId);

                    if (links != null)
                    {
                        if (links.IsEmptyLinkedObjectsId)
                            continue;

                        // If the link is unloaded but no store is found, control falls through to
                        // LinkedObject below, as it does for loaded links.
                        if (links.State != LoadState.Loaded)
                            if (master.Reference.FindStorageInReference()?.Get(links.LinkGroup.SlaveGroupId, preferCache: false) is { } referenceCache)
                            {
                                // The linked record is kept apart from master, so every record in
                                // the frontier looks up its store through the same master.
                                var loadedObject = links.GetObjectFromReference(referenceCache);
                                if (loadedObject is null)
                                    continue;

                                newParents.Add(loadedObject);
                                continue;
                            }

                        var linkedObject = links.LinkedObject;
                        if (linkedObject is not null)
                            newParents.Add(linkedObject);
                    }
                    else
                    {
                        var manyLinks = currentLinks.ToMany.Find(currentLinkId) ?? currentLinks.SwappedToMany.Find(currentLinkId);

                        if (manyLinks is not null && !manyLinks.IsEmptyLinkedObjectsId)
                        {
                            // Only a OneToManyLink is filled from the store; any other unloaded
                            // many-link falls back to its Objects.
                            if (manyLinks.State != LoadState.Loaded && manyLinks is OneToManyLink link)
                                if (master.Reference.FindStorageInReference()?.Get(manyLinks.LinkGroup.SlaveGroupId, preferCache: false) is { } referenceCache)
                                {
                                    newParents.AddRange(link.GetObjectsFromReference(referenceCache));
                                    continue;
                                }

                            newParents.AddRange(manyLinks.Objects);
                        }
                    }
                }

                parents = newParents;
            }

            // A record without the parameter gives null, so the list keeps one entry per reached
            // record.
            return parents.Select(ro => ro.ParameterValues.GetParameter(_parameterId)?.Value).ToList();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
            => ((IReadOnlyList<object>)GetValue(referenceObject, hierarchyLink)).FirstOrDefault();
    }
}

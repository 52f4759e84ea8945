/*
 * Follows a chain of link ids from a starting record and returns the records reached at the end of
 * the chain. GetValue replaces a frontier list, seeded with the master object, once per link id
 * with every object linked from it. It tries to-one links before to-many links and loads unloaded
 * links from a store found through master's reference. GetOneValue runs the same walk and keeps
 * the first record.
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
    internal sealed class ToManyLinksPathPerformer : PathPerformer
    {
        /// <summary>
        /// Link ids in walk order; each one is a single hop from the current frontier.
        /// </summary>
        private readonly List<int> _linkIds;

        public ToManyLinksPathPerformer(LinksPathPerformerSettings settings) : base(settings)
        {
            _linkIds = settings.LinkIds;
        }

        public sealed override (Type DataType, ParameterType ParameterType) GetValueLanguageType()
        => (typeof(ReferenceObject[]), default);

        public sealed override (Type DataType, ParameterType ParameterType) GetOneValueLanguageType()
            => (typeof(ReferenceObject), default);

        public sealed override object GetValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
        {
            var master = _getMaster(referenceObject, hierarchyLink);

            List<DesktopObject> parents = new List<DesktopObject> { master };

            // With no link ids the loop is skipped and the result is a list holding master alone.
            // Objects reached by more than one path are added once per path.
            foreach (int currentLinkId in _linkIds)
            {
                var newParents = new List<DesktopObject>();

                foreach (var currentObject in parents)
                {
                    var currentLinks = currentObject.Links;
                    var links = currentLinks.ToOne.Find(currentLinkId) ?? currentLinks.SwappedToOne.Find(currentLinkId);

                    if (links != null)
                    {
                        // A to-one link with no linked id ends this object's branch without adding
                        // anything.
                        if (links.IsEmptyLinkedObjectsId)
                            continue;

                        // The store is looked up from master for every object in the frontier,
                        // bypassing the cache; if none is found the code falls through to
                        // LinkedObject.
                        if (links.State != LoadState.Loaded)
                            if (master.Reference.FindStorageInReference()?.Get(links.LinkGroup.SlaveGroupId, preferCache: false) is { } referenceCache)
                            {
                                // A null result from the store drops this object rather than
                                // falling back to LinkedObject.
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
                            // Only a OneToManyLink reads from the store; other unloaded many-links
                            // and loaded ones add their Objects.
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

                // Objects with no matching link vanish here, so the frontier can shrink to empty
                // and stay empty for later hops.
                parents = newParents;
            }

            // Returns a List<DesktopObject>, which GetOneValue relies on for its cast.
            return parents;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
            => ((IReadOnlyList<DesktopObject>)GetValue(referenceObject, hierarchyLink)).FirstOrDefault();
    }
}

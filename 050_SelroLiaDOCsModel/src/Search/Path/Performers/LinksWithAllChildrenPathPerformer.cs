/*
 * Follows a chain of links to a set of objects and then gathers all descendants of each object. It
 * combines two performers. The to-many links performer, built from the same settings, resolves the
 * linked objects. An all-children performer then expands each one. The results are joined into one
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Search.Path.Performers
{
    internal sealed class LinksWithAllChildrenPathPerformer : PathPerformer
    {
        private readonly ToManyLinksPathPerformer _linksPerformer;
        private readonly AllChildrenPathPerformer _performer;

        public LinksWithAllChildrenPathPerformer(PathPerformerSettings settings) : base(settings)
        {
            // The settings must be a LinksPathPerformerSettings or derive from it, or this cast
            // throws InvalidCastException.
            _linksPerformer = new ToManyLinksPathPerformer((LinksPathPerformerSettings)settings);
            _performer = new AllChildrenPathPerformer(settings);
        }

        public sealed override (Type DataType, ParameterType ParameterType) GetValueLanguageType() => (typeof(DesktopObject[]), null);

        public sealed override (Type DataType, ParameterType ParameterType) GetOneValueLanguageType() => (typeof(DesktopObject), null);

        public sealed override object GetValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
        {
            var links = (List<DesktopObject>)_linksPerformer.GetValue(referenceObject, hierarchyLink);
            // An empty link result is returned as it is, so no all-children lookup runs.
            if(links.Count == 0)
            {
                return links;
            }

            // With a single linked object, the all-children result is passed through without
            // copying. Its list type depends on whether that object's reference uses a complex
            // hierarchy.
            if(links.Count == 1)
            {
                return _performer.GetValue((ReferenceObject)links[0]);
            }

            // links.Count is only a starting capacity; the list grows as each object's descendants
            // are added.
            var allChildren = new List<DesktopObject>(links.Count);
            // Linked items that are not ReferenceObject are skipped, because the all-children
            // performer needs a ReferenceObject to walk.
            foreach(var link in links.OfType<ReferenceObject>())
            {
                allChildren.AddRange((IEnumerable<DesktopObject>)_performer.GetValue(link));
            }

            return allChildren;
        }

        public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null) =>
            ((IReadOnlyList<DesktopObject>)GetValue(referenceObject, hierarchyLink)).FirstOrDefault();
    }
}

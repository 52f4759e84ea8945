/*
 * Remembers whether a parameter group or class contains a given link group, and uses this to
 * decide whether a link group is reachable from only one of its ends. Both kinds of answer share
 * one dictionary keyed by a pair of Guids. The dictionary is locked only around reads and writes,
 * so concurrent callers may compute the same entry twice and the last write stands. Clear drops
 * every entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.ObjectStructure
{
    public class GroupCache
    {
        public void Clear()
        {
            lock (_cache)
                _cache.Clear();
        }

        public bool IsUnidirectionalLink(ParameterGroup group, ParameterGroup prefix)
        {
            if (group == null)
                return false;

            // Only ordinary link groups qualify: non-link groups, any-reference links,
            // search-query links and links missing a master or slave end all return false.
            if (!group.IsLinkGroup || group.IsAnyReferenceLink || group.IsSearchQueryLink)
                return false;

            if (group.MasterGroup == null || group.SlaveGroup == null)
                return false;

            // With a prefix, only that side is tested, and the link is unidirectional when the
            // prefix does not contain it. Without a prefix, a link missing from either end is
            // enough.
            if (prefix != null)
                return !TestSource(prefix);

            return !TestSource(group.MasterGroup) || !TestSource(group.SlaveGroup);

            bool TestSource(ParameterGroup target)
            {
                var key = (target.Guid, group.Guid);
                lock (_cache)
                {
                    if (_cache.TryGetValue(key, out bool cached))
                        return cached;
                }

                var result = GetCache();
                lock (_cache)
                    _cache[key] = result;
                return result;

                bool GetCache()
                {
                    // For a reference group, the link counts as contained when any class of that
                    // reference holds it. IsAnyReferenceLink is already false at this point, so
                    // only the non-any link lists are checked.
                    if (target.IsReference)
                        return target.Classes.AllClasses.Any(x => ContainsInClass(x, group));

                    return target.Contains(group);
                }
            }
        }

        private bool ContainsInClass(ClassObject classObject, ParameterGroup group)
        {
            return ContainsInClass(classObject, group.Guid, group.IsAnyReferenceLink);
        }

        public bool ContainsInClass(ClassObject classObject, Guid linkId, bool isToAny)
        {
            var key = (classObject.Guid, linkId);
            lock (_cache)
            {
                if (_cache.TryGetValue(key, out bool cached))
                    return cached;
            }

            var result = GetContainsInClass(classObject, linkId, isToAny);

            lock (_cache)
                _cache[key] = result;

            return result;
        }

        private bool GetContainsInClass(ClassObject classObject, Guid linkId, bool isToAny)
        {
            // isToAny selects the lists: true checks only AnyReferenceLinks, and false checks the
            // five other link collections in turn.
            if (!isToAny && classObject.OneToManyLinks.Contains(linkId))
                return true;

            if (!isToAny && classObject.OneToManyLinksToComplexHierarchy.Contains(linkId))
                return true;

            if (!isToAny && classObject.OneToOneLinks.Contains(linkId))
                return true;

            if (!isToAny && classObject.OneToOneLinksToComplexHierarchy.Contains(linkId))
                return true;

            if (!isToAny && classObject.SearchQueryLinks.Contains(linkId))
                return true;

            return isToAny && classObject.AnyReferenceLinks.Contains(linkId);
        }

        private readonly Dictionary<(Guid, Guid), bool> _cache = new Dictionary<(Guid, Guid), bool>();
    }
}

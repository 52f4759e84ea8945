/*
 * Caches, per owning parameter group, filtered collections of the link groups that apply to a
 * desktop object, with one entry per link kind, class id and swapped flag. Each public getter
 * hands GetLinksInternal two factories: one for a ReferenceObject owner, keyed by its class id,
 * and one for a ComplexHierarchyLink owner, keyed by class id -1. On a cache miss the matching
 * factory builds a new ParameterGroupCollection from the class's or hierarchy group's links,
 * dropping corrupted ones, and AddToCache stores it. Empty results are replaced by the
 * connection's shared empty collection. A ReaderWriterLockSlim guards the dictionary, so readers
 * share access and writes are exclusive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Model.References.Links
{
    // Создана только для того, чтобы значительно ускорить работу ParameterGroup.HierarchyGroup.GetToOneLinks()
    // и class.GetOneToManyRelationCollection() из класса Relation.
    // В общих случаях следует использовать ParameterGroup.Links или Class.Links, которые возвращают прямой
    // доступ ко всем связям. В этом объекте хранятся скопированные из Class и ParameterGroup списки связей
    // без учёта их положения как в структуре, так и в списках классов.
    internal sealed class LinksManager
    {
        /// <summary>
        /// No code in this class removes entries, so a collection, once built, is reused for the
        /// manager's lifetime.
        /// </summary>
        private readonly Dictionary<Key, SelroLia.DOCs.Model.Structure.ParameterGroupCollection> _links
            = new Dictionary<Key, SelroLia.DOCs.Model.Structure.ParameterGroupCollection>();


        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();

        internal LinksManager(SelroLia.DOCs.Model.Structure.ParameterGroup owner)
        {
            Owner = owner;
        }

        public SelroLia.DOCs.Model.Structure.ParameterGroup Owner { get; }

        public SelroLia.DOCs.Model.Structure.ParameterGroupCollection GetToOneLinks(DesktopObject owner, bool swapped)
        {
            return GetLinksInternal(owner, LinksType.ToOne, swapped,
                CreateReferenceObjectToOneLinks,
                CreateHierarchyLinkToOneLinks);
        }

        private SelroLia.DOCs.Model.Structure.ParameterGroupCollection CreateReferenceObjectToOneLinks(
            ReferenceObject referenceObject, bool swapped)
        {
            // Swapped to-one links come from the class's swapped list and are filtered only for
            // corruption. Direct links must also have a slave group unless they are table
            // one-to-many.
            if (swapped)
            {
                var groups = referenceObject.Class.GetSwappedToOneLinksInternal();
                return Create(groups);
            }
            else
            {
                var groups = referenceObject.Class.GetToOneLinks();
                return CreateWithSlaveGroup(groups);
            }
        }

        /// <summary>
        /// Has no swapped parameter: hierarchy owners always read the hierarchy group's links,
        /// matching the key that forces swapped to false.
        /// </summary>
        private SelroLia.DOCs.Model.Structure.ParameterGroupCollection CreateHierarchyLinkToOneLinks(ComplexHierarchyLink hierarchyLink)
        {
            var groups = hierarchyLink.Reference.ParameterGroup.HierarchyGroup.GetToOneLinks();
            return CreateWithSlaveGroup(groups);
        }

        public SelroLia.DOCs.Model.Structure.ParameterGroupCollection GetToManyLinks(DesktopObject owner, bool swapped)
        {
            return GetLinksInternal(owner, LinksType.ToMany, swapped,
                CreateReferenceObjectToManyLinks,
                CreateHierarchyLinkToManyLinks);
        }

        private SelroLia.DOCs.Model.Structure.ParameterGroupCollection CreateReferenceObjectToManyLinks(
            ReferenceObject referenceObject, bool swapped)
        {
            if (swapped)
            {
                var groups = referenceObject.Class.GetSwappedToManyLinksInternal();
                return Create(groups);
            }
            else
            {
                var groups = referenceObject.Class.GetOneToManyRelationsInternal();
                return CreateWithSlaveGroup(groups);
            }
        }

        private SelroLia.DOCs.Model.Structure.ParameterGroupCollection CreateHierarchyLinkToManyLinks(ComplexHierarchyLink hierarchyLink)
        {
            var groups = hierarchyLink.Reference.ParameterGroup.HierarchyGroup.GetOneToManyRelationsInternal();
            return CreateWithSlaveGroup(groups);
        }

        /// <summary>
        /// Swapped is always false for any-reference links, and neither factory requires a slave
        /// group.
        /// </summary>
        public SelroLia.DOCs.Model.Structure.ParameterGroupCollection GetAnyReferenceLinks(DesktopObject owner)
        {
            return GetLinksInternal(owner, LinksType.AnyReference, false,
                CreateReferenceObjectAnyReferenceLinks,
                CreateHierarchyLinkAnyReferenceLinks);
        }

        private SelroLia.DOCs.Model.Structure.ParameterGroupCollection CreateReferenceObjectAnyReferenceLinks(
            ReferenceObject referenceObject, bool swapped)
        {
            var groups = referenceObject.Class.GetAnyReferenceLinks();
            return Create(groups);
        }

        private SelroLia.DOCs.Model.Structure.ParameterGroupCollection CreateHierarchyLinkAnyReferenceLinks(ComplexHierarchyLink hierarchyLink)
        {
            var groups = hierarchyLink.Reference.ParameterGroup.HierarchyGroup.GetAnyReferenceLinks();
            return Create(groups);
        }

        public SelroLia.DOCs.Model.Structure.ParameterGroupCollection GetToOneLinksToComplexHierarchy(DesktopObject owner)
        {
            // Both factories share one name; overload resolution picks each by the delegate type
            // it must fit.
            return GetLinksInternal(owner, LinksType.ToOneToComplexHierarchy, false,
                CreateToOneLinksToComplexHierarchy,
                CreateToOneLinksToComplexHierarchy);
        }

        private SelroLia.DOCs.Model.Structure.ParameterGroupCollection CreateToOneLinksToComplexHierarchy(
            ReferenceObject referenceObject, bool swapped)
        {
            var groups = referenceObject.Class.GetLinksToOneToComplexHierarchy();
            return CreateWithSlaveGroup(groups);
        }

        private SelroLia.DOCs.Model.Structure.ParameterGroupCollection CreateToOneLinksToComplexHierarchy(ComplexHierarchyLink hierarchyLink)
        {
            var groups = hierarchyLink.Reference.ParameterGroup.HierarchyGroup.GetLinksToOneToComplexHierarchy();
            return CreateWithSlaveGroup(groups);
        }

        public SelroLia.DOCs.Model.Structure.ParameterGroupCollection GetToManyLinksToComplexHierarchy(DesktopObject owner)
        {
            return GetLinksInternal(owner, LinksType.ToManyToComplexHierarchy, false,
                CreateToManyLinksToComplexHierarchy,
                CreateToManyLinksToComplexHierarchy);
        }

        private SelroLia.DOCs.Model.Structure.ParameterGroupCollection CreateToManyLinksToComplexHierarchy(
            ReferenceObject referenceObject, bool swapped)
        {
            var groups = referenceObject.Class.GetLinksToManyToComplexHierarchy();
            return CreateWithSlaveGroup(groups);
        }

        private SelroLia.DOCs.Model.Structure.ParameterGroupCollection CreateToManyLinksToComplexHierarchy(ComplexHierarchyLink hierarchyLink)
        {
            var groups = hierarchyLink.Reference.ParameterGroup.HierarchyGroup.GetLinksToManyToComplexHierarchy();
            return CreateWithSlaveGroup(groups);
        }

        public SelroLia.DOCs.Model.Structure.ParameterGroupCollection GetSearchQueryLinks(DesktopObject owner)
        {
            return GetLinksInternal(owner, LinksType.SearchQuery, false,
                CreateReferenceObjectSearchQueryLinks,
                CreateHierarchyLinkSearchQueryLinks);
        }

        private SelroLia.DOCs.Model.Structure.ParameterGroupCollection CreateReferenceObjectSearchQueryLinks(
            ReferenceObject referenceObject, bool swapped)
        {
            var groups = referenceObject.Class.GetSearchQueryLinks();
            return CreateWithSlaveGroup(groups);
        }

        private SelroLia.DOCs.Model.Structure.ParameterGroupCollection CreateHierarchyLinkSearchQueryLinks(ComplexHierarchyLink link)
        {
            var groups = link.Reference.ParameterGroup.HierarchyGroup.GetSearchQueryLinks();
            return CreateWithSlaveGroup(groups);
        }

        /// <summary>
        /// For example, a ReferenceObject of class 12 asking for swapped to-many links uses the key
        /// (ToMany, 12, true). Any ComplexHierarchyLink uses (ToMany, -1, false), so all hierarchy
        /// links under this group share one entry, whichever link asked.
        /// </summary>
        private SelroLia.DOCs.Model.Structure.ParameterGroupCollection GetLinksInternal(DesktopObject owner, LinksType linksType, bool swapped,
            Func<ReferenceObject, bool, SelroLia.DOCs.Model.Structure.ParameterGroupCollection> referenceObjectLinksFactory,
            Func<ComplexHierarchyLink, SelroLia.DOCs.Model.Structure.ParameterGroupCollection> hierarchyLinkLinksFactory)
        {
            var referenceObject = owner as ReferenceObject;

            if (referenceObject != null)
            {
                var key = new Key(linksType, referenceObject.Class.Id, swapped);

                if (GetCached(key, out var groups))
                {
                    return groups;
                }

                // The factory runs outside the lock. Two threads that miss at the same time may
                // both build a collection, and the later write replaces the earlier one in the
                // dictionary.
                groups = referenceObjectLinksFactory(referenceObject, swapped);
                return AddToCache(key, groups);
            }

            var hierarchyLink = owner as ComplexHierarchyLink;

            if (hierarchyLink != null)
            {
                var key = new Key(linksType, -1, false);

                if (GetCached(key, out var groups))
                {
                    return groups;
                }

                groups = hierarchyLinkLinksFactory(hierarchyLink);
                return AddToCache(key, groups);
            }

            // Owners of any other type are rejected, and a null owner gives a null message.
            throw new NotSupportedException(owner?.GetType().Name);
        }

        private SelroLia.DOCs.Model.Structure.ParameterGroupCollection AddToCache(Key key, SelroLia.DOCs.Model.Structure.ParameterGroupCollection groups)
        {
            // Empty results are swapped for the connection's shared empty collection, so every
            // empty lookup returns that one instance.
            if (groups.Count == 0)
            {
                groups = groups.Connection.Data.EmptyParameterGroupCollection;
            }

            // The write lock is held only for the assignment. The indexer overwrites an existing
            // entry instead of throwing on a duplicate key.
            using (new WriteLockSlimHelper(_lock, 60000))
            {
                _links[key] = groups;
            }

            return groups;
        }

        /// <summary>
        /// Returns false when the key is absent, leaving groups null.
        /// </summary>
        private bool GetCached(Key key, out SelroLia.DOCs.Model.Structure.ParameterGroupCollection groups)
        {
            using (new ReadLockSlimHelper(_lock, 60000))
            {
                return _links.TryGetValue(key, out groups);
            }
        }

        private SelroLia.DOCs.Model.Structure.ParameterGroupCollection Create(IEnumerable<SelroLia.DOCs.Model.Structure.ParameterGroup> groups)
        {
            return new SelroLia.DOCs.Model.Structure.ParameterGroupCollection(Owner.Connection, groups.Where(l => !l.IsCorruptedLink));
        }

        /// <summary>
        /// Table one-to-many links are kept even without a slave group, any other link must have
        /// one, and corrupted links are always dropped.
        /// </summary>
        private SelroLia.DOCs.Model.Structure.ParameterGroupCollection CreateWithSlaveGroup(IEnumerable<SelroLia.DOCs.Model.Structure.ParameterGroup> groups)
        {
            return new SelroLia.DOCs.Model.Structure.ParameterGroupCollection(Owner.Connection, groups.Where(l => !l.IsCorruptedLink && (l.IsTableOneToMany || l.HasSlaveGroup())));
        }

        private enum LinksType
        {
            ToOne,
            ToMany,
            AnyReference,
            ToOneToComplexHierarchy,
            ToManyToComplexHierarchy,
            SearchQuery
        }

        /// <summary>
        /// Immutable cache key. The hash is computed once in the constructor, and equality compares
        /// all three fields, so a hash collision only costs a field comparison.
        /// </summary>
        private readonly struct Key : IEquatable<Key>
        {
            private readonly int _hash;
            public readonly LinksType Type;
            public readonly int ClassId;
            public readonly bool Swapped;
            
            public Key(LinksType type, int classId, bool swapped = false)
            {
                Type = type;
                ClassId = classId;
                Swapped = swapped;

                // Multiplication binds tighter than xor, so this is type ^ (397 * classId) ^
                // (157609 * swapped hash). For ToMany (1), class 2, not swapped: 1 ^ 794 ^ 0 =
                // 795.
                _hash = (int)type ^ 397 * classId ^ 157609 * swapped.GetHashCode();
            }

            public override int GetHashCode()
            {
                return _hash;
            }

            public override bool Equals(object obj)
            {
                if (obj is Key key)
                {
                    return Type == key.Type && ClassId == key.ClassId && Swapped == key.Swapped;
                }

                return false;
            }

            public bool Equals(Key other)
            {
                return Type == other.Type && ClassId == other.ClassId && Swapped == other.Swapped;
            }

            public override string ToString()
            {
                // A null in interpolation prints nothing, so an unswapped key ends with a trailing
                // space.
                return $"{Type} {ClassId} {(Swapped ? "Swapped" : null)}";
            }
        }
    }
}

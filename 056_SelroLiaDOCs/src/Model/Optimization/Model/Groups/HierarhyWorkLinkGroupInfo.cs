/*
 * Bundles a set of soft link groups and folder works into one read-only unit whose identity is its
 * Guid. The constructor precomputes three lookups: every member work, a work-to-group map and a
 * folder/work multimap. The query methods only read these lookups and never rebuild them.
 * Enumerating the instance yields the combined works.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using SelroLia.DOCs.Model.Optimization.Model.Total;
using SelroLia.DOCs.Common.DataStructures;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Model.Optimization.Model.Groups
{
    [ReadOnly(true)]
    internal sealed class HierarhyWorkLinkGroupInfo : IEnumerable<Work>, IEquatable<HierarhyWorkLinkGroupInfo>
    {
        public readonly ReadOnlyCollection<SoftWorkLinkGroupInfo> Groups;
        public readonly ReadOnlyCollection<Work> Folders;

        private readonly List<Work> _allWorks;

        private readonly Dictionary<Work, SoftWorkLinkGroupInfo> _workToGroupMap;
        private readonly TwoDirectionMultiMap<Work, Work> _workFolderMap = new TwoDirectionMultiMap<Work, Work>();
        
        public readonly Guid Guid;

        public HierarhyWorkLinkGroupInfo(ReadOnlyCollection<SoftWorkLinkGroupInfo> groups,
            ReadOnlyCollection<Work> folders, Guid guid)
        {
            Groups = groups;
            Folders = folders;
            Guid = guid;

            // Group members and folders are merged and duplicates removed, then sorted by Guid, so
            // enumeration order stays the same for the same contents regardless of input order.
            _allWorks =
                Groups.SelectMany(x => x).Concat(Folders).Distinct().OrderBy(x => x.Guid).ToList();

            _workToGroupMap = Groups.ToChildToParentMap(x => x);
            // For each folder, the linked works reachable through its child hierarchy are expanded
            // uniquely by Guid, and nested folders are dropped, so only leaf works are paired with
            // the folder. TryAdd keeps a repeated pair from being stored twice.
            foreach (var folder in Folders)
            {
                folder.FlattenManyUnique(x => x.Get().Child().Hierarhy().LinkedWorks(), x => x.Guid).Where(x=>!x.IsFolder).ToArray().
                    Iter(x => _workFolderMap.TryAdd(folder, x));
            }  
        }

        public IEnumerable<Work> GetFoldersForWork(Work work)
        {
            return _workFolderMap.GetByT2Values(work);
        }

        public IEnumerable<Work> GetWorksForFolder(Work folder)
        {
            return _workFolderMap.GetByT1Values(folder);
        }

        /// <summary>
        /// Uses the dictionary indexer, so a work that belongs to no group throws
        /// KeyNotFoundException instead of returning null.
        /// </summary>
        public SoftWorkLinkGroupInfo GetGroup(Work work)
        {
            return _workToGroupMap[work];
        }


        public IEnumerator<Work> GetEnumerator()
        {
            return _allWorks.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }


        /// <summary>
        /// Equality reduces to comparing GetHashCode results, which come only from Guid, so group
        /// and folder contents play no part.
        /// </summary>
        public bool Equals(HierarhyWorkLinkGroupInfo other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;

            return GetHashCode() == other.GetHashCode();
        }


        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            if (ReferenceEquals(this, obj)) return true;

            return obj is HierarhyWorkLinkGroupInfo && Equals((HierarhyWorkLinkGroupInfo)obj);
        }


        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

        /// <summary>
        /// The static object.Equals handles null operands and then dispatches to the overridden
        /// Equals, so two nulls compare equal and one null compares unequal.
        /// </summary>
        public static bool operator ==(HierarhyWorkLinkGroupInfo left, HierarhyWorkLinkGroupInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(HierarhyWorkLinkGroupInfo left, HierarhyWorkLinkGroupInfo right)
        {
            return !Equals(left, right);
        }
    }
}

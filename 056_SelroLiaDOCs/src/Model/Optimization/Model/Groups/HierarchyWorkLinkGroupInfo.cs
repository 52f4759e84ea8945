/*
 * Bundles work groups and folder works into one enumerable unit identified by a Guid. The
 * constructor does all the building: it merges every work into one sorted list, builds a
 * work-to-group lookup, and links each folder to the non-folder works reached from it in a two-way
 * map. After that the object is only read, through enumeration, group lookup and folder queries in
 * either direction.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization.Model.Total;

namespace SelroLia.DOCs.Model.Optimization.Model.Groups
{
    [System.ComponentModel.ReadOnly(true)]
    internal sealed class HierarchyWorkLinkGroupInfo : IEnumerable<Work>, System.IEquatable<HierarchyWorkLinkGroupInfo>
    {
        public readonly ReadOnlyCollection<SoftWorkLinkGroupInfo> Groups;
        public readonly ReadOnlyCollection<Work> Folders;

        private readonly List<Work> _allWorks;
        private readonly Dictionary<Work, SoftWorkLinkGroupInfo> _workToGroupMap;

        private readonly TwoDirectionMultiMap<Work, Work> _workFolderMap = new TwoDirectionMultiMap<Work, Work>();

        public HierarchyWorkLinkGroupInfo(ReadOnlyCollection<SoftWorkLinkGroupInfo> groups, ReadOnlyCollection<Work> folders, System.Guid guid)
        {
            Groups = groups;
            Folders = folders;
            Guid = guid;

            // A work found in both a group and the folders appears once, and sorting by Guid fixes
            // the enumeration order whatever the input order.
            _allWorks = Groups.SelectMany(x => x)
                              .Concat(Folders)
                              .Distinct()
                              .OrderBy(x => x.Guid)
                              .ToList();

            _workToGroupMap = Groups.ToChildToParentMap(x => x);

            foreach (var folder in Folders)
            {
                // Folder entries are filtered out so only ordinary works get linked; a work
                // reached from several folders is mapped to each of them.
                folder.FlattenManyUnique(x => x.Get().Child().Hierarchy().LinkedWorks(), x => x.Guid)
                      .Where(x => !x.IsFolder)
                      .ToArray()
                      .ForEach(x => _workFolderMap.TryAdd(folder, x));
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

        public SoftWorkLinkGroupInfo GetGroup(Work work)
        {
            // The Dictionary indexer throws KeyNotFoundException for a work absent from the map
            // rather than returning null.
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

        public readonly System.Guid Guid;

        public bool Equals(HierarchyWorkLinkGroupInfo other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Distinct instances count as equal when their Guid hash codes match; works and groups
            // are not compared.
            return GetHashCode() == other.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if(ReferenceEquals(this, obj))
                return true;

            return (obj is HierarchyWorkLinkGroupInfo) && Equals((HierarchyWorkLinkGroupInfo) obj);
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

        public static bool operator ==(HierarchyWorkLinkGroupInfo left, HierarchyWorkLinkGroupInfo right)
        {
            // The static object.Equals handles null on either side before calling the overridden
            // Equals.
            return Equals(left, right);
        }

        public static bool operator !=(HierarchyWorkLinkGroupInfo left, HierarchyWorkLinkGroupInfo right)
        {
            return !Equals(left, right);
        }
    }
}

/*
 * Supporting types and helpers for preparing the optimization model: a holder for the prepared
 * result, routines that split a set of works into start-to-start connected groups and wrap such a
 * group with its shared resources, an order-independent work group with value equality, a rewriter
 * that rebuilds soft and hard link group trees with computed offsets and shifts, and a
 * resource/folder composite key. The split routine returns work arrays of the same shape that
 * MakeSsGroupHierarhy accepts. SoftGroupOffsetsSetter reads all its data from three dictionaries
 * given at construction, so these must already hold an entry for every group it visits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.DataStructures.Intervals;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization.Helpers;
using SelroLia.DOCs.Model.Optimization.Model.Groups;
using SelroLia.DOCs.Model.Optimization.Model.Total;

namespace SelroLia.DOCs.Model.Optimization
{
    internal static partial class OptimizationModelPreparator
    {
        /// <summary>
        /// Bundles the prepared model; the fields are readonly references, but the lists and set
        /// they point to stay mutable and are stored as passed, not copied.
        /// </summary>
        public class PreparedModel
        {
            public readonly TotalInfo TotalInfo;
			public readonly IList<Work> AllWorks;
            public readonly HashSet<Work> FixedWorks;
            public readonly List<HierarhyWorkLinkGroupInfo> Groups;

            public PreparedModel(TotalInfo totalInfo, IList<Work> allWorks, HashSet<Work> fixedWorks, List<HierarhyWorkLinkGroupInfo> groups)
            {
                this.TotalInfo = totalInfo;
                this.AllWorks = allWorks;
                this.FixedWorks = fixedWorks;
                this.Groups = groups;
            }
        }

        /// <summary>
        /// Picks as group resources only those that appear in more than one resource usage across
        /// the works, e.g. A uses R1 and R2 and B uses R1, giving just R1. Usages are counted
        /// rather than works, so one work with two usages of the same resource also qualifies it.
        /// Each call makes a fresh random id, so two calls on the same works give groups with
        /// different ids.
        /// </summary>
        private static HardStartToStartWorkLinkGroupInfo MakeSsGroupHierarhy(Work[] works)
        {
            var resources = works
                .SelectMany(x => x.ResourceUsages)
                .GroupBy(x => x.Resource)
                .Where(x => x.Count() > 1)
                .Select(x => x.Key)
                .ToList().AsReadOnly();

            return new HardStartToStartWorkLinkGroupInfo(
                works.ToList().AsReadOnly(),
                resources,
                id: Guid.NewGuid());
        }

        /// <summary>
        /// Partitions the works into clusters joined by hard start-to-start links: a work is taken
        /// from the pending set, everything reachable from it over such links is collected
        /// (deduplicated by Guid), and all of that is removed from the pending set so no work seeds
        /// a second cluster. Empty input gives an empty list; cluster order follows hash set
        /// enumeration.
        /// </summary>
        private static List<Work[]> SplitHardGroupByEsLink(Work[] works)
        {
            var worksHashSet = works.ToHashSet();
            var groups = new List<Work[]>();

            while (worksHashSet.Count > 0)
            {
                // The seed is removed before the traversal so the loop shrinks the set even if the
                // traversal did not return the seed itself.
                var work = worksHashSet.First();
                worksHashSet.Remove(work);

                var group = work
                    .FlattenManyUnique(
                        x => x
                            .Get()
                            .Flat()
                            .Hard()
                            .Where(y => y.LinkType == WorkLinkType.StartToStart)
                            .LinkedWorks(),
                        x => x.Guid)
                    .ToArray();

                worksHashSet.ExceptWith(group);
                groups.Add(group);
            }

            return groups;
        }

        /// <summary>
        /// Immutable set of works kept sorted by Guid, so groups built from the same works in any
        /// order, e.g. {B, A} and {A, B}, are equal and hash alike.
        /// </summary>
        private class WorkGroup
            : IEnumerable<Work>
                , IEquatable<WorkGroup>
        {
            private readonly List<Work> _allWorks;

            public WorkGroup(Work work)
                : this(work.AsEnumerable())
            {
            }

            public WorkGroup(IEnumerable<Work> allWorks)
            {
                // Sorting here is what makes Equals and GetHashCode independent of input order;
                // duplicates are kept, so a group with a work listed twice differs from one
                // listing it once.
                this._allWorks = allWorks
                    .OrderBy(x => x.Guid)
                    .ToList();
            }

            public IEnumerator<Work> GetEnumerator()
            {
                return this._allWorks.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }

            public bool Equals(WorkGroup other)
            {
                if (other == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                // Equality compares the sorted work Guids in order.
                return this._allWorks.Select(x => x.Guid).SequenceEqual(other._allWorks.Select(x => x.Guid));
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                // The exact type check keeps an instance of a derived type from ever comparing
                // equal to a base instance.
                if (obj.GetType() != this.GetType())
                {
                    return false;
                }

                return this.Equals((WorkGroup)obj);
            }

            /// <summary>
            /// Folds each Guid hash in sorted order with the 397 multiplier; unchecked lets the
            /// product wrap on overflow instead of throwing, and an empty group hashes to 0.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    var result = 0;

                    foreach (var item in this._allWorks)
                    {
                        result = (result * 397) ^ item.Guid.GetHashCode();
                    }

                    return result;
                }
            }

            public static bool operator ==(WorkGroup left, WorkGroup right)
            {
                return Object.Equals(left, right);
            }

            public static bool operator !=(WorkGroup left, WorkGroup right)
            {
                return !Object.Equals(left, right);
            }
        }

        /// <summary>
        /// Rebuilds a soft group and its hard and start-to-start subgroups as new objects carrying
        /// offsets and shifts; every lookup is keyed by the original group instance, so a group
        /// missing from a dictionary throws KeyNotFoundException.
        /// </summary>
        private class SoftGroupOffsetsSetter
        {
            private readonly Dictionary<HardStartToStartWorkLinkGroupInfo, Dictionary<Work, TimeSpan>> _hardOffsets;
            private readonly Dictionary<SoftWorkLinkGroupInfo, Dictionary<HardStartToStartWorkLinkGroupInfo, Dictionary<Work, TimeSpanInterval>>> _softShifts;
            private readonly Dictionary<HardStartToStartWorkLinkGroupInfo, Work> _firstWorks;

            public SoftGroupOffsetsSetter(
                Dictionary<HardStartToStartWorkLinkGroupInfo, Dictionary<Work, TimeSpan>> hardOffsets,
                Dictionary<SoftWorkLinkGroupInfo, Dictionary<HardStartToStartWorkLinkGroupInfo, Dictionary<Work, TimeSpanInterval>>> softShifts,
                Dictionary<HardStartToStartWorkLinkGroupInfo, Work> firstWorks)
            {
                this._hardOffsets = hardOffsets;
                this._softShifts = softShifts;
                this._firstWorks = firstWorks;
            }

            /// <summary>
            /// The child-to-parent map is rebuilt from the new hard groups because the input map
            /// would still point at the replaced objects; the shifts are looked up with the
            /// original soft group as key.
            /// </summary>
            public SoftWorkLinkGroupInfo Set(SoftWorkLinkGroupInfo group)
            {
                var allWorks = group.ToHashSet();
                var hardGroups = group.HardWorkGroups.Select(this.Set).ToList().AsReadOnly();

                return new SoftWorkLinkGroupInfo(
                    allWorks,
                    hardGroups,
                    hardGroups.ToChildToParentMap(x => x),
                    group.SingleWorks,
                    group.Roots,
                    group.ExternalDependencies,
                    group.Guid,
                    this._softShifts[group]);
            }

            /// <summary>
            /// Each start-to-start group gets its work offsets and first work from the
            /// dictionaries, both keyed by the unrewritten group, while the end-to-start hard links
            /// and Guid are carried over unchanged.
            /// </summary>
            private HardWorkLinkGroupInfo Set(HardWorkLinkGroupInfo hardGroup)
            {
                var allWorks = hardGroup.ToHashSet();

                var ssWorkGroups = hardGroup.StartToStartWorkGroups
                    .Select(x => x.SetOffsets(this._hardOffsets[x], this._firstWorks[x])).ToList().AsReadOnly();

                return new HardWorkLinkGroupInfo(
                    allWorks,
                    ssWorkGroups,
                    hardGroup.EsHardLinks,
                    hardGroup.Guid);
            }
        }

        /// <summary>
        /// Value key pairing a resource with a folder for dictionary use; equality and hash depend
        /// on both members' own Equals and GetHashCode.
        /// </summary>
        private class ResourceFolderKey : IEquatable<ResourceFolderKey>
        {
            public readonly Resource Resource;
            public readonly Resource Folder;

            public ResourceFolderKey(Resource resource, Resource folder)
            {
                this.Resource = resource;
                this.Folder = folder;
            }

            public bool Equals(ResourceFolderKey other)
            {
                if (other == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                return this.Resource.Equals(other.Resource) && this.Folder.Equals(other.Folder);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                if (obj.GetType() != this.GetType())
                {
                    return false;
                }

                return this.Equals((ResourceFolderKey)obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Multiplying the resource hash by 397 before xor keeps swapped pairs, (R, F)
                    // versus (F, R), from always hashing alike.
                    return (this.Resource.GetHashCode() * 397) ^ this.Folder.GetHashCode();
                }
            }

            public static bool operator ==(ResourceFolderKey left, ResourceFolderKey right)
            {
                return Object.Equals(left, right);
            }

            public static bool operator !=(ResourceFolderKey left, ResourceFolderKey right)
            {
                return !Object.Equals(left, right);
            }
        }
    }
}

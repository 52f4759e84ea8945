/*
 * Describes groups of hard-linked works for the optimization model. A start-to-start group holds
 * its works, shared resources and a Guid, and gains per-work time offsets and a first work through
 * SetOffsets, which returns a new instance instead of changing the old one. A larger group holds a
 * set of works, its start-to-start groups and hard links, and maps each link to the start-to-start
 * groups of its master and slave works. Both classes compare and hash through their Guid, so a
 * copy made by SetOffsets equals its source.
 */
namespace SelroLia.DOCs.Model.Optimization.Model.Groups
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    using SelroLia.DOCs.Common.DataStructures;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Model.Optimization.Model.Total;

    using WorkLink = SelroLia.DOCs.Model.Optimization.Model.Total.WorkLink;

    [ReadOnly(true)]
    internal sealed class HardStartToStartWorkLinkGroupInfo : IEquatable<HardStartToStartWorkLinkGroupInfo>
    {
        public readonly ReadOnlyCollection<Work> Works;

        public readonly ReadOnlyCollection<Resource> SharedResources;
        public readonly Guid Guid;

        /// <summary>
        /// Null until offsets are supplied; GetOffset then throws for a null dictionary or for a
        /// work with no entry.
        /// </summary>
        private readonly Dictionary<Work, TimeSpan> _offsets;
        private readonly HashSet<Work> _allWorks;

        private readonly Work _first;

        /// <summary>
        /// Throws a plain Exception when no first work was given, and ToString reads this property,
        /// so ToString throws in that case too.
        /// </summary>
        public Work First => _first ?? throw new Exception();

        public HardStartToStartWorkLinkGroupInfo(
            ReadOnlyCollection<Work> works,
            ReadOnlyCollection<Resource> sharedResources,
            Guid guid,
            Dictionary<Work, TimeSpan>? offsets = null,
            Work? first = null)
        {
            Works = works;
            SharedResources = sharedResources;
            Guid = guid;

            // Built from Works so Contains is a hash lookup; duplicate works in Works collapse to
            // one entry.
            _allWorks = Works.ToHashSet();
            _offsets = offsets;
            _first = first;
        }

        /// <summary>
        /// Keeps Works, SharedResources and Guid, so the result equals this instance; the
        /// dictionary is stored by reference, so later edits to it show through GetOffset.
        /// </summary>
        public HardStartToStartWorkLinkGroupInfo SetOffsets(Dictionary<Work, TimeSpan> offsets, Work first) => new(Works, SharedResources, Guid, offsets, first);

        public bool Contains(Work work) => _allWorks.Contains(work);

        public TimeSpan GetOffset(Work work) => _offsets[work];

        public bool Equals(HardStartToStartWorkLinkGroupInfo? other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Identity is the Guid alone, matching GetHashCode; works and offsets play no part.
            return Guid.Equals(other.Guid);
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            return obj is HardStartToStartWorkLinkGroupInfo info && Equals(info);
        }

        public override int GetHashCode() => Guid.GetHashCode();

        /// <summary>
        /// The static object.Equals returns true for two nulls and false for one null, and
        /// otherwise calls the overridden Equals.
        /// </summary>
        public static bool operator ==(HardStartToStartWorkLinkGroupInfo? left, HardStartToStartWorkLinkGroupInfo? right) => Equals(left, right);

        public static bool operator !=(HardStartToStartWorkLinkGroupInfo? left, HardStartToStartWorkLinkGroupInfo? right) => !Equals(left, right);

        public override string ToString() => $"SS Group {First.Name}";
    }

    /// <summary>
    /// Группа связанных работ.
    /// </summary>
    [ReadOnly(true)]
    internal sealed class HardWorkLinkGroupInfo : IEnumerable<Work>, IEquatable<HardWorkLinkGroupInfo>
    {
        /// <summary>
        /// The set is stored as passed, not copied; enumeration and Contains read it directly.
        /// </summary>
        private readonly HashSet<Work> _allWorks;
        private readonly Dictionary<Work, HardStartToStartWorkLinkGroupInfo> _workToGroupMap;

        public readonly ReadOnlyCollection<HardStartToStartWorkLinkGroupInfo> StartToStartWorkGroups;
        public readonly ReadOnlyCollection<WorkLink> EsHardLinks;

        public readonly TwoDirectionLinkMap<HardStartToStartWorkLinkGroupInfo, HardStartToStartWorkLinkGroupInfo, WorkLink> EsLinkMap;

        public readonly Guid Guid;

        public HardWorkLinkGroupInfo(
            HashSet<Work> allWorks,
            ReadOnlyCollection<HardStartToStartWorkLinkGroupInfo> startToStartWorkGroups,
            ReadOnlyCollection<WorkLink> esHardLinks,
            Guid guid)
        {
            _allWorks = allWorks;
            StartToStartWorkGroups = startToStartWorkGroups;
            EsHardLinks = esHardLinks;
            Guid = guid;

            // Must run before EsLinkMap is filled, because its selectors call GetGroup, which
            // reads this map.
            _workToGroupMap = StartToStartWorkGroups.ToChildToParentMap(x => x.Works);

            // One side of each link is keyed by its master work's start-to-start group, the other
            // by its slave work's group; a link whose work is in no group makes GetGroup throw
            // KeyNotFoundException here in the constructor.
            EsLinkMap = new TwoDirectionLinkMap<HardStartToStartWorkLinkGroupInfo, HardStartToStartWorkLinkGroupInfo, WorkLink>(
                x => GetGroup(x.MasterWork),
                x => GetGroup(x.SlaveWork));

            EsHardLinks.ForEach(x => EsLinkMap.Add(x));
        }

        public bool Contains(Work work) => _allWorks.Contains(work);

        public HardStartToStartWorkLinkGroupInfo GetGroup(Work work) => _workToGroupMap[work];

        public IEnumerator<Work> GetEnumerator() => _allWorks.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Equals(HardWorkLinkGroupInfo? other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Both hash codes come from the Guid, so this compares Guid hashes.
            return GetHashCode() == other.GetHashCode();
        }

        public override bool Equals(object? obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            return obj is HardWorkLinkGroupInfo info && Equals(info);
        }

        public override int GetHashCode() => Guid.GetHashCode();

        public static bool operator ==(HardWorkLinkGroupInfo? left, HardWorkLinkGroupInfo? right) => Equals(left, right);

        public static bool operator !=(HardWorkLinkGroupInfo? left, HardWorkLinkGroupInfo? right) => !Equals(left, right);
    }
}

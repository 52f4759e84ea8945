/*
 * Finds links between works whose ordering rule already follows from other links, and detaches
 * them. Each non-hierarchy link becomes a PositionRestriction that compares a start or end of its
 * master with a start or end of its slave. These restrictions are indexed in a RestrictionStorage
 * together with their symmetric and extended forms. For each link's restriction, the code first
 * looks for a rule with the same shape from another source, then walks restriction paths from the
 * slave back to the master and chains pairs of restrictions until a pass adds nothing new.
 * Redundant links are collected first and detached afterwards, and map entries whose key link is
 * no longer attached are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Optimization.Model.Total;

namespace SelroLia.DOCs.Model.Optimization.OptimizationModelPreparation.WorkHierarchy
{
    /// <summary>
    /// A static helper: all of its state lives in a RestrictionStorage created by each call to
    /// RemoveRedunantLinks, so separate calls share nothing.
    /// </summary>
    internal static class RedunandLinkRemover
    {
        /// <summary>
        /// Mutates its inputs: redundant links are detached through RemoveFromWorks, and
        /// newLinkToOldMap loses the keys of detached links. Within this method, links are only
        /// ever removed.
        /// </summary>
        public static void RemoveRedunantLinks(
            Work[] allWorks,
            Dictionary<WorkLink, WorkLink> newLinkToOldMap)
        {
            // Links are gathered from the works and from both sides of the map, then deduplicated
            // by Guid so that a link reachable several ways yields one restriction; ParentToChild
            // links and links not attached to works are left out.
            var allLinks =
                allWorks
                    .SelectMany(x => x.Get().Links())
                    .Concat(newLinkToOldMap.Keys)
                    .Concat(newLinkToOldMap.Values)
                    .Distinct(x => x.Guid)
                    .Where(x => x.LinkType != WorkLinkType.ParentToChild)
                    .Where(x => x.IsAddedToWorks())
                    .ToArray();

            // Equality includes the source link, so each distinct link gives its own entry even
            // when two links state the same rule.
            var conclusions = new HashSet<PositionRestriction>();
            foreach (var link in allLinks)
            {
                switch (link.LinkType)
                {
                    // ParentToChild links were filtered out above, so this case is not reached and
                    // such links produce no restriction.
                    case WorkLinkType.ParentToChild:
                        break;
                    // RightThen prints as "<=": StartToStart becomes Master.Start <= Slave.Start,
                    // and EndToStart becomes Master.End <= Slave.Start.
                    case WorkLinkType.StartToStart:
                    {
                        conclusions.Add(new PositionRestriction(
                            RestrictionType.RightThen,
                            PositionType.Start,
                            PositionType.Start,
                            link.MasterWork,
                            link.SlaveWork,
                            link));
                        break;
                    }
                    case WorkLinkType.EndToStart:
                    {
                        conclusions.Add(new PositionRestriction(
                            RestrictionType.RightThen,
                            PositionType.End,
                            PositionType.Start,
                            link.MasterWork,
                            link.SlaveWork,
                            link));
                        break;
                    }
                    // LeftThan prints as ">=": StartToEnd becomes Master.Start >= Slave.End, and
                    // EndToEnd becomes Master.End >= Slave.End.
                    case WorkLinkType.StartToEnd:
                    {
                        conclusions.Add(new PositionRestriction(
                            RestrictionType.LeftThan,
                            PositionType.Start,
                            PositionType.End,
                            link.MasterWork,
                            link.SlaveWork,
                            link));
                        break;
                    }
                    case WorkLinkType.EndToEnd:
                    {
                        conclusions.Add(new PositionRestriction(
                            RestrictionType.LeftThan,
                            PositionType.End,
                            PositionType.End,
                            link.MasterWork,
                            link.SlaveWork,
                            link));
                        break;
                    }
                    default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }
            }

            // The works of each link (a WorkLink enumerates works) and every input work are
            // registered as BySlave keys first, because the path search and the direct-duplicate
            // check index BySlave without checking that the key exists.
            var storage = new RestrictionStorage();
            allLinks
                .SelectMany(x => x)
                .Concat(allWorks)
                .ForEach(x => storage.Add(x));
            // Link restrictions are added before the symmetric and extended forms are derived, so
            // that those forms are also built from them.
            conclusions.ForEach(x => storage.Add(x));

            AddSymmectricAndExtendedRestriction(storage);


            // Redundant links are only collected here and detached after the loop. A marked
            // link's own restriction leaves the slave index, so it cannot mark an identical rule.
            var restrictionsToRemove = new List<WorkLink>();
            foreach (var restriction in conclusions)
            {
                if (IsConclusedFromOthers(storage, restriction))
                {
                    // Each conclusion was built from a single link, so Sources[0] is the link that
                    // produced it.
                    restrictionsToRemove.Add(restriction.Sources[0]);
                    storage.BySlave[restriction.Slave].Remove(restriction);
                }
            }

            foreach (var restriction in restrictionsToRemove)
            {
                restriction.RemoveFromWorks();
            }

            // ToArray snapshots the keys first, because removing from a dictionary while
            // enumerating its keys throws.
            newLinkToOldMap
                .Keys
                .Where(x => !x.IsAddedToWorks())
                .ToArray()
                .ForEach(x => newLinkToOldMap.Remove(x));
        }

        /// <summary>
        /// Runs two tests in order: a cheap duplicate check in the slave's index, then deduction
        /// along paths from master to slave. Both tests compare with IsSameRestriction, so a match
        /// counts whatever links it came from.
        /// </summary>
        private static bool IsConclusedFromOthers(
            RestrictionStorage storage,
            PositionRestriction restriction)
        {
            // Except drops the restriction itself, so only an equal-shaped rule from other links
            // counts. Example: a StartToEnd link from B to A gives B.Start >= A.End, whose
            // symmetric form A.End <= B.Start matches an EndToStart link from A to B.
            if (storage
                .BySlave[restriction.Slave]
                .Except(restriction)
                .Any(x => IsSameRestriction(x, restriction)))
            {
                return true;
            }

            // Paths are read through BySlave, so each step follows a restriction from a master to
            // its slave.
            var allPaths = GetAllUniqPathsBetween(
                    storage.BySlave,
                    restriction.Master,
                    restriction.Slave);
            // Any stops at the first deduced match, which also stops the lazy deduction partway
            // through.
            return allPaths
                .Any(path => MakeDeductiveRestrictionSet(storage, path)
                    .Any(x => IsSameRestriction(x, restriction)));
        }

        /// <summary>
        /// Performs a depth-first search backward from slave through the masters of each work's
        /// restrictions. Each yielded array starts with master and ends with slave, because
        /// Stack.ToArray lists the top first. A work is pushed only if it has not been popped yet,
        /// and a path is yielded only when it contains a work absent from every earlier yielded
        /// path, so not every possible path is produced.
        /// </summary>
        private static IEnumerable<Work[]> GetAllUniqPathsBetween(
            Dictionary<Work,HashSet<PositionRestriction>> restrictionsBySlave,
            Work master, Work slave)
        {
            var pathStack = new Stack<Work>();
            // Pairs each work with the work it was reached from, so that pathStack can be unwound
            // to that parent when the entry is popped.
            var seqStack = new Stack<(Work slave, Work parent)>();
            var processed = new HashSet<Work>();

            // watcher counts the works on pathStack that are not in returned. It rises on push and
            // falls on pop, and it is reset to zero after a yield because every work on the path
            // is then in returned.
            int watcher = 0;
            var returned = new HashSet<Work>();
            
            seqStack.Push((slave, null));
            while (seqStack.Count > 0)
            {
                var (current, parent) = seqStack.Pop();
                processed.Add(current);
                
                // Unwinds the current path back to the popped entry's parent; for the first entry
                // the parent is null and pathStack is empty.
                while (pathStack.Count > 0 && pathStack.Peek() != parent)
                {
                    var item = pathStack.Pop();
                    if (!returned.Contains(item))
                    {
                        watcher--;
                    }
                }
                
                pathStack.Push(current);
                if (!returned.Contains(current))
                {
                    watcher++;
                }
                    
                // The master ends a path and is never expanded. Example: after A-B-C is yielded,
                // reaching A again through A-C leaves watcher at 0, since A and C are both in
                // returned, so that path is skipped.
                if (current == master)
                {
                    if (watcher > 0)
                    {
                        yield return pathStack.ToArray();
                        returned.AddRange(pathStack);
                        watcher = 0;
                    }
                }
                else
                {
                    // Distinct by Guid collapses several restrictions from the same master into a
                    // single push.
                    restrictionsBySlave[current]
                        .Select(x => x.Master)
                        .Distinct(x => x.Guid)
                        .Where(x => !processed.Contains(x))
                        .ForEach(x => seqStack.Push((x, current)));
                }
            }
        }

        /// <summary>
        /// Holds indexes of restrictions shared by the whole run. Add keeps BySlave, All and Tms in
        /// step, while RemoveRedunantLinks removes restrictions from BySlave alone.
        /// </summary>
        private class RestrictionStorage
        {
            /// <summary>
            /// Restrictions keyed by their slave work; the path search and the duplicate check read
            /// from here.
            /// </summary>
            public readonly Dictionary<Work, HashSet<PositionRestriction>>
                BySlave =
                    new Dictionary<Work, HashSet<PositionRestriction>>();

            /// <summary>
            /// Every restriction added, including derived ones; its Count decides when the
            /// deduction loop stops.
            /// </summary>
            public readonly HashSet<PositionRestriction> All =
                new HashSet<PositionRestriction>();

            /// <summary>
            /// Restrictions keyed by (type, master, slave), read through Get during deduction.
            /// </summary>
            public readonly
                Dictionary<(RestrictionType, Work, Work), HashSet<PositionRestriction>>
                Tms =
                    new Dictionary<(RestrictionType, Work, Work), HashSet<PositionRestriction>>();
            
            /// <summary>
            /// Pairs of an incoming and an outgoing restriction around a middle work that were
            /// already combined, so each pair is chained once for the whole run.
            /// </summary>
            public readonly
                HashSet<(PositionRestriction Child, PositionRestriction Parent)>
                ConclusionSet =
                    new HashSet<(PositionRestriction Child, PositionRestriction Parent)>();

            public void Add(Work slave)
            {
                BySlave.GetOrAdd(
                    slave,
                    () => new HashSet<PositionRestriction>());
            }

            /// <summary>
            /// Registers the slave key first, so that BySlave can be indexed right after.
            /// </summary>
            public void Add(PositionRestriction restriction)
            {
                Add(restriction.Slave);
                BySlave[restriction.Slave].Add(restriction);
                All.Add(restriction);

                Tms.GetOrAdd(
                        GetTmsKey(restriction.Type, restriction.Master, restriction.Slave),
                        () => new HashSet<PositionRestriction>())
                    .Add(restriction);
            }

            private (RestrictionType type, Work master, Work slave) GetTmsKey(
                RestrictionType type, Work master, Work slave)
            {
                return (type, master, slave);
            }

            /// <summary>
            /// Returns the live set from Tms, or an empty sequence; that set must not grow while a
            /// caller enumerates it, which is why deduction uses AddDelayed.
            /// </summary>
            public IEnumerable<PositionRestriction> Get(RestrictionType type, Work master,
                Work slave)
            {
                IEnumerable<PositionRestriction> single = Tms.GetDictValueOrDefault((type, master, slave), null);
                return single ?? Enumerable.Empty<PositionRestriction>();
            }

            /// <summary>
            /// Restrictions held back from BySlave and Tms until Refresh is called.
            /// </summary>
            private readonly List<PositionRestriction> _neu =
                new List<PositionRestriction>();

            public void AddDelayed(PositionRestriction restriction)
            {
                _neu.Add(restriction);
            }

            /// <summary>
            /// Add also puts each restriction into All, which already contains them by this point.
            /// </summary>
            public void Refresh()
            {
                _neu.ForEach(Add);
                _neu.Clear();
            }
        }

        /// <summary>
        /// A rule comparing one position of Master with one position of Slave ("&lt;=" for
        /// RightThen, "&gt;=" for LeftThan), together with the links it was derived from. Equality
        /// includes Sources, whereas IsSameRestriction compares only the rule.
        /// </summary>
        private class PositionRestriction : IEquatable<PositionRestriction>
        {
            public readonly RestrictionType Type;
            public readonly PositionType MasterPosition;
            public readonly PositionType SlavePosition;
            public readonly Work Master;
            public readonly Work Slave;
            public readonly IReadOnlyList<WorkLink> Sources;

            public PositionRestriction(
                RestrictionType type,
                PositionType masterPosition,
                PositionType slavePosition,
                Work master,
                Work slave,
                params WorkLink[] sources)
            {
                Type = type;
                MasterPosition = masterPosition;
                SlavePosition = slavePosition;
                Master = master;
                Slave = slave;
                // Sorting by Guid makes the same set of links compare and hash equal whatever
                // their order.
                Sources = sources.Length <= 1
                    ? sources
                    : sources.OrderBy(x => x.Guid).ToArray();
            }

            /// <summary>
            /// Swaps the two sides and flips the sign while keeping the sources: A.End &lt;=
            /// B.Start becomes B.Start &gt;= A.End.
            /// </summary>
            public PositionRestriction GetSymmetric()
            {
                RestrictionType symType;
                switch (Type)
                {
                    case RestrictionType.LeftThan:
                    {
                        symType = RestrictionType.RightThen;
                        break;
                    }
                    case RestrictionType.RightThen:
                    {
                        symType = RestrictionType.LeftThan;
                        break;
                    }
                    default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }

                return new PositionRestriction(
                    symType,
                    SlavePosition,
                    MasterPosition,
                    Slave,
                    Master,
                    Sources.ToArray());
            }

            /// <summary>
            /// Moves the slave side to its other end where the rule allows it: M &gt;= S.End also
            /// gives M &gt;= S.Start, and M &lt;= S.Start also gives M &lt;= S.End. This treats
            /// each work's start as not after its end; every other shape returns null.
            /// </summary>
            public PositionRestriction GetExtended()
            {
                switch (Type)
                {
                    case RestrictionType.LeftThan when SlavePosition == PositionType.End:
                    {
                        return new PositionRestriction(
                            Type,
                            MasterPosition,
                            PositionType.Start,
                            Master,
                            Slave,
                            Sources.ToArray());
                    }
                    case RestrictionType.RightThen when SlavePosition == PositionType.Start:
                    {
                        return new PositionRestriction(
                            Type,
                            MasterPosition,
                            PositionType.End,
                            Master,
                            Slave,
                            Sources.ToArray());
                    }
                }

                return null;
            }
            

            /// <summary>
            /// Builds debug text such as "A.End &lt;= B.Start", using Work's own ToString.
            /// </summary>
            public override string ToString()
            {
                string sign;
                switch (Type)
                {
                    case RestrictionType.LeftThan:
                    {
                        sign = ">=";
                        break;
                    }
                    case RestrictionType.RightThen:
                    {
                        sign = "<=";
                        break;
                    }
                    default:
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }

                return $"{Master}.{MasterPosition} {sign} {Slave}.{SlavePosition}";
            }

            /// <summary>
            /// Compares field by field, then compares Sources in their sorted order using
            /// WorkLink's != operator.
            /// </summary>
            public bool Equals(PositionRestriction other)
            {
                if (other is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, other))
                {
                    return true;
                }

                if (!(Type == other.Type))
                {
                    return false;
                }
                
                if (!(MasterPosition == other.MasterPosition))
                {
                    return false;
                }
                
                if (!(SlavePosition == other.SlavePosition))
                {
                    return false;
                }

                if (!Equals(Master, other.Master))
                {
                    return false;
                }
                
                if (!Equals(Slave, other.Slave))
                {
                    return false;
                }

                if (Sources.Count != other.Sources.Count)
                {
                    return false;
                }

                for (int i = 0; i < Sources.Count; i++)
                {
                    if (Sources[i] != other.Sources[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            public override bool Equals(object obj)
            {
                if (obj is null)
                {
                    return false;
                }

                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                return obj is PositionRestriction &&
                       Equals((PositionRestriction) obj);
            }

            /// <summary>
            /// Folds in the same fields Equals compares, in the same order, so equal restrictions
            /// hash equal.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = (int) Type;
                    hashCode = (hashCode * 397) ^ (int) MasterPosition;
                    hashCode = (hashCode * 397) ^ (int) SlavePosition;
                    hashCode = (hashCode * 397) ^
                               (Master != null ? Master.GetHashCode() : 0);
                    hashCode = (hashCode * 397) ^
                               (Slave != null ? Slave.GetHashCode() : 0);
                    for (int i = 0; i < Sources.Count; i++)
                    {
                        hashCode = (hashCode * 397) ^ Sources[i].GetHashCode();
                    }
                    
                    return hashCode;
                }
            }

            public static bool operator ==(PositionRestriction left, PositionRestriction right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(PositionRestriction left, PositionRestriction right)
            {
                return !Equals(left, right);
            }
        }

        private enum PositionType
        {
            Start = 0,
            End = 1,
        }

        private enum RestrictionType
        {
            LeftThan = 0,
            RightThen = 1,
        }

        /// <summary>
        /// Repeats passes over the path until a pass leaves storage.All unchanged. Each new
        /// restriction is yielded as soon as it is derived, so a caller that stops early leaves the
        /// remaining passes unrun.
        /// </summary>
        private static IEnumerable<PositionRestriction> MakeDeductiveRestrictionSet(
            RestrictionStorage storage, Work[] path)
        {
            // A path of fewer than three works has no work from the third position on to act as
            // slave.
            if (path.Length < 3)
                yield break;

            var leftMap = MakeLeftMap(path);

            // previousCount starts at 0, so at least one pass runs whenever All is not empty.
            int previousCount = 0;
            int count = storage.All.Count;
            while (previousCount != count)
            {
                foreach (var deductiveRestriction in
                    MakeDeductiveRestriction(storage, path, leftMap))
                {
                    yield return deductiveRestriction;
                }

                previousCount = count;
                count = storage.All.Count;
            }
        }

        /// <summary>
        /// Runs one pass. For each work from the third position on, it chains a restriction y -&gt;
        /// x with a restriction x -&gt; slave of the same type, where leftMap puts y before x and x
        /// before slave, into y -&gt; slave.
        /// </summary>
        private static IEnumerable<PositionRestriction> MakeDeductiveRestriction(
            RestrictionStorage storage,
            Work[] path,
            Dictionary<Work, Work[]> leftMap)
        {
            foreach (var slave in path.Skip(2))
            {
                foreach (var type in AdvancedEnumsExtensions.EnumHelper<RestrictionType>.AllValues)
                {
                    // leftMap[slave] lists the works before slave on the path, so only
                    // restrictions entering slave from earlier works are taken.
                    var probablyParents = leftMap[slave]
                        .SelectMany(x => storage.Get(
                            type,
                            x,
                            slave));
                    foreach (var parent1Restr in probablyParents)
                    {
                        var probablyParents2 = leftMap[parent1Restr.Master]
                            .SelectMany(x => storage.Get(
                                type,
                                x,
                                parent1Restr.Master));
                        foreach (var parent2Restr in probablyParents2)
                        {
                            var master = parent2Restr.Master;
                            // Handles the case where the two restrictions meet at different ends
                            // of the middle work x. For ">=", y >= x.End and x.Start >= slave
                            // chain through x.End >= x.Start, while y >= x.Start with x.End >=
                            // slave does not, so it is skipped. "<=" mirrors this.
                            if (parent1Restr.MasterPosition !=
                                parent2Restr.SlavePosition)
                            {
                                switch (parent1Restr.Type)
                                {
                                    case RestrictionType.LeftThan:

                                        if (parent2Restr.SlavePosition ==
                                            PositionType.Start)
                                        {
                                            continue;
                                        }

                                        break;
                                    case RestrictionType.RightThen:
                                        if (parent2Restr.SlavePosition ==
                                            PositionType.End)
                                        {
                                            continue;
                                        }
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }

                            // HashSet.Add returns false for a pair already combined, on any path
                            // or for any earlier restriction.
                            if (!storage.ConclusionSet.Add(
                                (Child: parent2Restr,
                                    Parent: parent1Restr)))
                            {
                                continue;
                            }

                            // Takes the links of both restrictions, deduplicated by Guid; the
                            // constructor then sorts them.
                            var sources = parent1Restr.Sources
                                .Concat(parent2Restr.Sources)
                                .Distinct(x=>x.Guid)
                                .ToArray();
                            
                            // Example: A.End <= B.Start as the y -> x restriction and B.End <=
                            // C.Start as the x -> slave restriction give A.End <= C.Start, with
                            // the sources of both.
                            var newRestriction = new PositionRestriction(
                                parent1Restr.Type,
                                parent2Restr.MasterPosition,
                                parent1Restr.SlavePosition,
                                master,
                                slave,
                                sources);
                            // Equality includes sources, so the same rule reached through a
                            // different set of links still counts as new.
                            if (storage.All.Contains(newRestriction))
                            {
                                continue;
                            }

                            // Each new form goes into All at once, so repeats within this pass are
                            // skipped. It enters BySlave and Tms only at Refresh, because the Tms
                            // sets read through Get may still be mid-enumeration.
                            foreach (var x in GetSymAndExt(newRestriction))
                            {
                                if (storage.All.Add(x))
                                {
                                    yield return x;
                                    storage.AddDelayed(x);
                                }
                            }
                        }
                    }
                }

                // Refreshes after each slave, so restrictions derived for it can serve as parents
                // for works later on the path in the same pass.
                storage.Refresh();
            }
        }

        /// <summary>
        /// Maps path[0] and path[1] to empty arrays, and each later work to every work before it on
        /// the path.
        /// </summary>
        private static Dictionary<Work, Work[]> MakeLeftMap(Work[] path)
        {
            var sequqnce = new Dictionary<Work, Work[]>();

            sequqnce[path[0]] = Array.Empty<Work>();
            sequqnce[path[1]] = Array.Empty<Work>();
            var ancestors = new List<Work>(2) {path[0], path[1]};

            foreach (var work in path.Skip(2))
            {
                sequqnce[work] = ancestors.ToArray();
                ancestors.Add(work);
            }

            return sequqnce;
        }

        /// <summary>
        /// Collects the restriction's symmetric and extended forms through FlattenManyUnique;
        /// SkipNulls drops the null that GetExtended returns for shapes it does not extend.
        /// </summary>
        private static IEnumerable<PositionRestriction> GetSymAndExt(PositionRestriction source)
        {
            return source.FlattenManyUnique(
                x => new[] {x.GetSymmetric(), x.GetExtended()}.SkipNulls(),
                x => x);
        }

        /// <summary>
        /// ToArray materializes all the new forms before any is added, because Add changes All
        /// while the query is still reading it.
        /// </summary>
        private static void
            AddSymmectricAndExtendedRestriction(RestrictionStorage storage)
        {
            foreach (var x in storage.All
                .SelectMany(x => GetSymAndExt(x).Except(x))
                .ToArray())
            {
                storage.Add(x);
            }
        }

        /// <summary>
        /// Ignores Sources, so a deduced restriction matches a link's restriction whatever links it
        /// was derived from.
        /// </summary>
        private static bool IsSameRestriction(
            PositionRestriction left,
            PositionRestriction right)
        {
            return left.Type == right.Type &&
                   left.Master == right.Master &&
                   left.MasterPosition == right.MasterPosition &&
                   left.Slave == right.Slave &&
                   left.SlavePosition == right.SlavePosition;
        }
    }
}

/*
 * Keeps the ordered joins that a select query builder adds, together with the main group alias
 * and, for a complex hierarchy, a separately set hierarchy group. The AddJoin overloads wrap their
 * arguments in a mapping join and pass it to the core AddJoin, which creates the list on first use
 * and skips duplicates. The lookup properties scan that list from the front or the back by join
 * type and joined group type. They return null when nothing matches or nothing was added.
 * Enumeration yields joins in insertion order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database.Select
{
    [DebuggerDisplay("[MainGroup: {MainGroupAlias ?? 'n/a'}] [HierarchyGroup: {HierarchyGroupAlias ?? 'n/a'}] [Joins: {Count}]")]
    public class SelectQueryBuilderJoinsMap : IEnumerable, IEnumerable<MappingBaseJoin>
    {
        /// <summary>
        /// An empty alias is rejected with ArgumentNullException as well as a null one. MainGroup
        /// stays null here, so FirstHierarchyGroupJoin returns null and SetHierarchyGroup throws.
        /// </summary>
        public SelectQueryBuilderJoinsMap(SelectQueryBuilder query, string mainGroupAlias)
        {
            Query = query ?? throw new ArgumentNullException(nameof(query));
            if (String.IsNullOrEmpty(mainGroupAlias))
                throw new ArgumentNullException(nameof(mainGroupAlias));

            MainGroupAlias = mainGroupAlias;
        }
        /// <summary>
        /// Query and alias are validated by the chained constructor before the main group is
        /// checked.
        /// </summary>
        public SelectQueryBuilderJoinsMap(SelectQueryBuilder query, ParameterGroup mainGroup, string mainGroupAlias) : this(query, mainGroupAlias)
        {
            MainGroup = mainGroup ?? throw new ArgumentNullException(nameof(mainGroup));
        }

        public SelectQueryBuilder Query { get; }
        public ParameterGroup MainGroup { get; }
        public string MainGroupAlias { get; }

        public ParameterGroup HierarchyGroup { get; private set; }
        public string HierarchyGroupAlias { get; private set; }

        /// <summary>
        /// Stays null until the first AddJoin; Count and the enumerators treat null as an empty
        /// list.
        /// </summary>
        internal List<MappingBaseJoin> Joins { get; private set; }
        public int Count => Joins?.Count ?? 0;
        public bool IsEmpty => Count == 0;

        /// <summary>
        /// Applies only when the main group is a complex hierarchy. It picks the earliest join to a
        /// hierarchy table whose master group id equals the main group's key id.
        /// </summary>
        public MappingParameterGroupJoin FirstHierarchyGroupJoin
        {
            get
            {
                if (MainGroup == null || MainGroup.HierarchyType != ParameterGroupHierarchyType.Complex)
                    return null;

                return Joins?.FirstOrDefault(
                           join =>
                           {
                               if (!(join is MappingParameterGroupJoin hierarchyJoin))
                                   return false;

                               return
                                   hierarchyJoin.JoinedGroup.GroupType == ParameterGroupType.HierarchyTable
                                   && hierarchyJoin.JoinedGroup.MasterGroupId == MainGroup.Key.Id;
                           }) as MappingParameterGroupJoin;
            }
        }
        /// <summary>
        /// Unlike FirstHierarchyGroupJoin, this checks neither the main group nor the master id, so
        /// any hierarchy table join matches.
        /// </summary>
        public MappingParameterGroupJoin AnyHierarchyGroupJoin => Joins?.FirstOrDefault(
            join => join is MappingParameterGroupJoin hierarchyJoin &&
                    hierarchyJoin.JoinedGroup.GroupType == ParameterGroupType.HierarchyTable) as MappingParameterGroupJoin;

        /// <summary>
        /// Searches from the end, so it returns the most recently added reference or link group
        /// join.
        /// </summary>
        public MappingParameterGroupJoin LastReferenceJoin => Joins?.LastOrDefault(
            tableJoin => tableJoin is MappingParameterGroupJoin t && (t.JoinedGroup.GroupType == ParameterGroupType.Reference || t.JoinedGroup.GroupType == ParameterGroupType.Link)) as MappingParameterGroupJoin;


        public string FirstHierarchyGroupJoinAlias => FirstHierarchyGroupJoin?.JoinAlias;
        public string AnyHierarchyGroupJoinAlias => AnyHierarchyGroupJoin?.JoinAlias;
        public string LastReferenceJoinAlias => LastReferenceJoin?.JoinAlias;

        /// <summary>
        /// The alias comparison ignores case. The first alias match is cast, and if that join is
        /// not a MappingTableJoin the result is null; no further joins are searched.
        /// </summary>
        public MappingTableJoin FindJoin(string joinAlias)
        {
            return Joins?.FirstOrDefault(join => String.Equals(join.JoinAlias, joinAlias, StringComparison.OrdinalIgnoreCase)) as MappingTableJoin;
        }

        /// <summary>
        /// Matches by key id rather than by reference, so a different instance of the same group is
        /// found. When a group is joined more than once, this returns the earliest join and
        /// FindLastParameterGroupJoin the latest.
        /// </summary>
        public MappingParameterGroupJoin FindFirstParameterGroupJoin(ParameterGroup joinedReference)
        {
            if (joinedReference == null)
                return null;

            return Joins?.FirstOrDefault(
                join => join is MappingParameterGroupJoin groupJoin && groupJoin.JoinedGroup.Key.Id == joinedReference.Key.Id) as MappingParameterGroupJoin;
        }
        public MappingParameterGroupJoin FindLastParameterGroupJoin(ParameterGroup joinedReference)
        {
            if (joinedReference == null)
                return null;

            return Joins?.LastOrDefault(
                join => join is MappingParameterGroupJoin groupJoin && groupJoin.JoinedGroup.Key.Id == joinedReference.Key.Id) as MappingParameterGroupJoin;
        }

        public MappingParameterGroupJoin LastHierarchyTableJoin => Joins?.LastOrDefault(joinMap => joinMap is MappingParameterGroupJoin h && h.JoinedGroup.GroupType == ParameterGroupType.HierarchyTable) as MappingParameterGroupJoin;
        public MappingParameterGroupJoin LastTableJoin => Joins?.LastOrDefault(joinMap => joinMap is MappingParameterGroupJoin t && t.JoinedGroup.IsTable) as MappingParameterGroupJoin;

        /// <summary>
        /// Silently does nothing in three cases: the main group is not a complex hierarchy, a
        /// hierarchy group is already set, or the given group's master is not the main group. The
        /// first qualifying call therefore wins.
        /// </summary>
        public void TrySetHierarchyGroup(ParameterGroup hierarchyGroup, string hierarchyGroupAlias)
        {
            if (hierarchyGroup == null)
                throw new ArgumentNullException(nameof(hierarchyGroup));

            if (MainGroup == null || MainGroup.HierarchyType != ParameterGroupHierarchyType.Complex || HierarchyGroup != null || hierarchyGroup.MasterGroupId != MainGroup.Key.Id)
                return;

            SetHierarchyGroup(hierarchyGroup, hierarchyGroupAlias);
        }
        /// <summary>
        /// Looser than TrySetHierarchyGroup: it also accepts a main group that is a hierarchy
        /// table, skips the master id check, and overwrites any existing hierarchy group.
        /// </summary>
        public void SetHierarchyGroup(ParameterGroup hierarchyGroup, string hierarchyGroupAlias)
        {
            if (MainGroup == null || (MainGroup.HierarchyType != ParameterGroupHierarchyType.Complex && MainGroup.GroupType != ParameterGroupType.HierarchyTable))
                throw new InvalidOperationException("MainGroup is null or is not a complex hierarchy / hierarchy table");

            if (hierarchyGroup == null)
                throw new ArgumentNullException(nameof(hierarchyGroup));

            if (String.IsNullOrEmpty(hierarchyGroupAlias))
                throw new ArgumentNullException(nameof(hierarchyGroupAlias));

            HierarchyGroup = hierarchyGroup;
            HierarchyGroupAlias = hierarchyGroupAlias;
        }


        /// <summary>
        /// A join is skipped if it equals a stored one or shares its alias, ignoring case. The
        /// argument is returned either way, so with "t1" stored, adding "T1" returns the new join
        /// while Count is unchanged.
        /// </summary>
        public MappingBaseJoin AddJoin(MappingBaseJoin join)
        {
            if (join == null)
                throw new ArgumentNullException(nameof(join));

            if (Joins == null)
                Joins = new List<MappingBaseJoin>(4);

            if (!Joins.Exists(innerJoin => Object.Equals(innerJoin, join) || String.Equals(innerJoin.JoinAlias, join.JoinAlias, StringComparison.OrdinalIgnoreCase)))
                Joins.Add(join);
            return join;
        }
        public MappingBaseJoin AddJoin(Join joinBySelect, SelectQueryBuilder innerSelect, string previousGroupAlias, bool isTemporaryJoin)
        {
            return AddJoin(new MappingInnerSelectJoin(joinBySelect, innerSelect, previousGroupAlias, isTemporaryJoin));
        }
        public MappingTableJoin AddJoin(Join join, string joinedTableName, string previousGroupAlias, bool isTemporaryJoin)
        {
            return AddJoin(new MappingTableJoin(join, joinedTableName, previousGroupAlias, isTemporaryJoin)) as MappingTableJoin;
        }
        public MappingParameterGroupJoin AddJoin(Join join, ParameterGroup joinedGroup, string previousGroupAlias = "")
        {
            return AddJoin(new MappingParameterGroupJoin(join, joinedGroup, previousGroupAlias)) as MappingParameterGroupJoin;
        }

        #region Реализация интерфейсов

        /// <summary>
        /// Returns an empty enumerator when no join was ever added, so foreach works on a fresh
        /// map.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return Joins?.GetEnumerator() ?? Enumerable.Empty<MappingBaseJoin>().GetEnumerator();
        }

        IEnumerator<MappingBaseJoin> IEnumerable<MappingBaseJoin>.GetEnumerator()
        {
            return Joins?.GetEnumerator() ?? Enumerable.Empty<MappingBaseJoin>().GetEnumerator();
        }

        #endregion
    }
}

/*
 * Builds the recursive SQL that walks a self-referencing hierarchy, plus a few shared helpers for
 * the readers built on it. BuildTreeSimpleHierarchyQuery adds a recursive "LevelObjects" table to
 * a query. Its anchor selects the starting rows for ObjectIds, and its recursive part repeatedly
 * joins the main group's rows to the previous level, either down through ParentId or up through
 * ObjectId. BuildDistinctTreeSimpleHierarchyQuery and BuildTableDistinctTreeSimpleHierarchyJoin
 * read that table, so they must run after it. The table-adding builders return early when their
 * table or join already exists, so calling them twice is harmless. The static sets and flag are
 * shared by every reader in the process.
 */
#pragma warning disable RSTN002 // Свойство должно быть закрытым или защищённым
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    public abstract partial class BaseReferenceDataReader : PageReader<DynamicDataSet>
    {
        /// <summary>
        /// Only IncludeParents changes the queries built here: it anchors the walk on the requested
        /// objects themselves and keeps them in the result when walking upward.
        /// </summary>
        public enum LoadTreeMode
        {
            Default,
            Force,
            IncludeParents,
        }

        /// <summary>
        /// LinkId is fixed at construction. The other options are settable: LoadObjects starts as
        /// true, while CheckVersion and HasLinkedParameter start as false.
        /// </summary>
        internal sealed class ToOneLinkToParameters
        {
            public ToOneLinkToParameters(Int32 linkId)
            {
                LinkId = linkId;
            }

            //Обязательные параметры
            public Int32 LinkId { get; }

            public Boolean CheckVersion { get; set; }
            public Boolean HasLinkedParameter { get; set; }
            public Boolean LoadObjects { get; set; } = true;
        }

        /// <summary>
        /// A bit field whose values can be combined: each bit turns on level-by-level reading for
        /// one direction, and None turns it off for both.
        /// </summary>
        [Flags]
        protected enum UseLevelByLevelNotRecursionModeType
        {
            None = 0,

            LevelDownObjects = 1,
            LevelUpObjects = 1 << 1,
        }

        /// <summary>
        /// Static, so the value is shared by all reader instances; the private setter means only
        /// this class can change it.
        /// </summary>
        internal static Boolean GlobalAllowedNonRecursionQueries { get; private set; } = true;

        internal static HashSet<Guid> GlobalNonRecursiveQueriesReferencesGuid { get; } = new HashSet<Guid>(16);

        internal static HashSet<Guid> TryOptimizeObjectsReadReferences { get; } = new HashSet<Guid>(16);

        #region Variables

        private static readonly List<SystemFields> _userTypes = new List<SystemFields>(4) { (SystemFields)9, (SystemFields)11, (SystemFields)37, (SystemFields)33 };
        private static readonly List<OperationType> _userAndValuesListOperatorTypes = new List<OperationType>(6) { (OperationType)10, (OperationType)11, (OperationType)12, (OperationType)13, (OperationType)21, (OperationType)22 };

        #endregion Variables

        #region Level By Level Search
        /// <summary>
        /// A one-shot flag. It returns true once after SkipTerm has been set and clears SkipTerm,
        /// so the next call returns false until something sets the flag again.
        /// </summary>
        internal static Boolean ConsumeSkipTerm(SearchFieldParameterContext context)
        {
            if (context.SkipTerm)
            {
                context.SkipTerm = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a SQL expression, not a value: the field cast to string, with NULL replaced by
        /// the database's empty-string value.
        /// </summary>
        internal static String CastToStringOrEmpty(BaseReferenceDataReader reader, String fieldName)
        {
            var sysFunc = reader.SysFunc;
            return sysFunc.IsNull(sysFunc.CastToString(fieldName), reader.Database.ValuesManager.EmptyStringValue);
        }
        #endregion Level By Level Search

        /// <summary>
        /// Reads ObjectIds[0] even when ObjectIds has several entries, so ObjectIds must hold at
        /// least one id. The Level column is added to both parts only when addLevel is true.
        /// </summary>
        private void BuildTreeSimpleHierarchyQuery(SelectQueryBuilder query, ParameterGroup mainGroup, Boolean addLevel, Int32 inheritanceLevel, LoadTreeMode mode)
        {
            // A query keeps only one LevelObjects table, so a second call leaves the first build
            // unchanged.
            if (query.FindRecursiveQuery(Table("LevelObjects", true)) != null)
                return;

            var levelObjectsQuery = query.CreateRecursiveQuery(Table("LevelObjects", true))
                .AddField(Field("Ref_s_PK"), ParameterTypeId.Int, true)
                .AddField(Field("Ref_s_ObjectID"))
                .AddField(Field("Ref_s_ParentID"))
                .AddFieldIf(addLevel, Field("Level"));
            // For example, with mode Default and inheritanceLevel 1, the anchor takes rows whose
            // ParentId is in ObjectIds, which are the direct children. With IncludeParents, or
            // with a negative level, the anchor takes the rows of the objects themselves.
            var fieldDescription = mode == LoadTreeMode.IncludeParents || inheritanceLevel < 0 ? SystemFields.ObjectId : SystemFields.ParentId;

            var levelRecursiveQuery = levelObjectsQuery.RecursiveUnion.AddSelect(mainGroup)
                .AddField(ParameterGroupsGateway.RowKey(mainGroup))
                .AddField(SystemFields.ObjectId)
                .AddField(SystemFields.ParentId)
                .AddValueFieldIf(addLevel, 1, "Level", true)
                .WithOneOfTermIf(ObjectIds.Count > 1, fieldDescription, ObjectIds, LogicalOperatorType.And)
                .WithTermIf(ObjectIds.Count <= 1, fieldDescription, OperationType.Equal, ObjectIds[0]);
            // A null alias applies the desktop, owner and state filters to the anchor rows under
            // the main group's own alias.
            AddRecursiveTerms(mainGroup, null, levelRecursiveQuery.Where);

            // The recursive member reads the main group again under the alias Ref_ChildID and
            // joins it to the rows found at the previous level.
            var joinRecursiveQuery = levelObjectsQuery.RecursiveUnion.AddSelect(mainGroup, "Ref_ChildID")
                .AddField("Ref_ChildID", ParameterGroupsGateway.RowKey(mainGroup))
                .AddField("Ref_ChildID", SystemFields.ObjectId)
                .AddField("Ref_ChildID", SystemFields.ParentId)
                .AddFieldIf(addLevel, Field("LevelObjectsJoin", "Level") + " + 1");
            var joinCte = joinRecursiveQuery.AddTemporaryTableJoin("LevelObjects", "LevelObjectsJoin", JoinType.Inner);

            // A level of zero or more walks down by matching a child's ParentId to the previous
            // row's ObjectId. A negative level walks up by matching a row's ObjectId to the
            // previous row's ParentId.
            if (inheritanceLevel >= 0)
                joinCte.On.AddTerm("LevelObjectsJoin", "Ref_s_ObjectID", OperationType.Equal, "Ref_ChildID", SystemFields.ParentId);
            else
                joinCte.On.AddTerm("LevelObjectsJoin", "Ref_s_ParentID", OperationType.Equal, "Ref_ChildID", SystemFields.ObjectId);

            // Recursion continues while the previous Level is below the absolute value of
            // inheritanceLevel. For example, with -3 the anchor is at level 1 and the walk stops
            // after level 3. Zero and Int32.MinValue add no limit, and leaving out MinValue also
            // keeps Math.Abs from throwing OverflowException.
            if (inheritanceLevel != 0 && inheritanceLevel != Int32.MinValue)
                joinRecursiveQuery.WithTerm("LevelObjectsJoin", "Level", OperationType.LessThan, Math.Abs(inheritanceLevel), LogicalOperatorType.And);

            // The same filters run at every step. A row excluded here is never produced, so the
            // walk cannot continue through it to the rows beyond it.
            AddRecursiveTerms(mainGroup, "Ref_ChildID", joinRecursiveQuery.Where);

            // With several starting ids, the walks can reach the same row more than once, so the
            // outer query is made DISTINCT.
            if (ObjectIds.Count > 1)
                query.Distinct = true;
        }

        /// <summary>
        /// Adds a second recursive table that selects the distinct Ref_s_PK and Ref_s_ObjectID
        /// pairs from LevelObjects. It returns early if that table already exists.
        /// </summary>
        private void BuildDistinctTreeSimpleHierarchyQuery(SelectQueryBuilder query)
        {
            if (query.FindRecursiveQuery(Table("DistinctLevelObjects", true)) != null)
                return;

            query.CreateRecursiveQuery(Table("DistinctLevelObjects", true))
                .AddField(Field("Ref_s_PK"), ParameterTypeId.Int, true)
                .AddField(Field("Ref_s_ObjectID"), ParameterTypeId.Int, true)
                .RecursiveUnion.AddSelect(Table("LevelObjects", true))
                .Distinct(true)
                .AddField(Field("Ref_s_PK"))
                .AddField(Field("Ref_s_ObjectID"));
        }

        /// <summary>
        /// Joins the outer query's rows to the LevelObjects rows by row key, so only rows reached
        /// by the walk remain. It throws if BuildTreeSimpleHierarchyQuery has not run first.
        /// </summary>
        private void BuildTableDistinctTreeSimpleHierarchyJoin(SelectQueryBuilder query, ParameterGroup mainGroup, Int32 inheritanceLevel, Boolean sortByLevel, LoadTreeMode mode)
        {
            if (query.GetJoinByAlias("DistinctLevelObjectsJoin") != null)
                return;

            var levelObjects = query.FindRecursiveQuery(Table("LevelObjects", true)) ?? throw new InvalidOperationException("CTE 'LevelObjects' not found in main query");
            // When LevelObjects is stored in a table variable, the join has to name that variable
            // instead of the CTE.
            var distinctTableName = levelObjects.CreateTableVariable ? levelObjects.TableVariableName : levelObjects.Table;
            var join = query.AddTemporaryTableJoin(distinctTableName, "DistinctLevelObjectsJoin", JoinType.Inner);
            join.On.AddTerm("DistinctLevelObjectsJoin", "Ref_s_PK", OperationType.Equal, Alias(mainGroup), ParameterGroupsGateway.RowKey(mainGroup));

            // An upward walk anchors on the requested objects themselves, so unless IncludeParents
            // is set, those ids are removed here and only their ancestors remain.
            if (mode != LoadTreeMode.IncludeParents && inheritanceLevel < 0)
            {
                if (ObjectIds.Count > 1)
                {
                    join.On.AddOneOfTerm("DistinctLevelObjectsJoin", "Ref_s_ObjectID", ObjectIds).Not = true;
                }
                else
                {
                    join.On.AddTerm("DistinctLevelObjectsJoin", "Ref_s_ObjectID", OperationType.NotEqual, ObjectIds[0]);
                }
            }

            // Sorting uses the Level column, which exists only when the tree query was built with
            // addLevel set.
            if (sortByLevel)
                query.AddOrder("DistinctLevelObjectsJoin", "Level", null);
        }

        /// <summary>
        /// A null tableAlias means the main group's own alias, which the anchor part uses; the
        /// recursive part passes Ref_ChildID.
        /// </summary>
        private void AddRecursiveTerms(ParameterGroup mainGroup, string tableAlias, TermBlock where)
        {
            ReferenceTermsBuilder.AddDesktopTerms(GroupsGateway, mainGroup, tableAlias, where, ClientViewId, Settings, false, false, false);
            ReferenceTermsBuilder.AddOwnerTerms(mainGroup, tableAlias, where, Settings);
            ReferenceTermsBuilder.AddStateTerms(tableAlias, where, Settings, false, IgnoreDesktopTerms);
        }

        /// <summary>
        /// Two PathInfo objects are equal when their CheckSum values match and their Alias values
        /// match ignoring case. Only CheckSum feeds the hash, so changing Alias never changes the
        /// hash.
        /// </summary>
        internal class PathInfo
        {
            public Int32 CheckSum { get; }

            public String Alias { get; set; }

            public SearchFieldResult SearchField { get; }

            public Object FilterResult { get; set; }

            public PathInfo(Int32 checkSum, String alias, SearchFieldResult searchField)
            {
                CheckSum = checkSum;
                Alias = alias;
                SearchField = searchField;
            }

            public override Int32 GetHashCode()
            {
                return CheckSum;
            }

            public override String ToString()
            {
                return Alias;
            }

            /// <summary>
            /// For example, (42, "t1") equals (42, "T1") but not (42, "t2"), even though all three
            /// have the same hash.
            /// </summary>
            public override Boolean Equals(Object obj)
            {
                return obj is PathInfo path && path.CheckSum == this.CheckSum && String.Equals(path.Alias, this.Alias, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
#pragma warning restore RSTN002 // Свойство должно быть закрытым или защищённым

/*
 * Holds the description of one join for a select query. An abstract base keeps the Join, the alias
 * of the group it attaches to and a temporary flag, and three subclasses each add a join target. A
 * table join carries a table name and an inner-select join carries a nested SelectQueryBuilder. A
 * parameter-group join is a table join whose name comes from the group and is never temporary. All
 * values are set in constructors and never change afterwards.
 */
namespace SelroLia.DOCs.Database.Select
{
    using System.Diagnostics;
    using SelroLia.DOCs.Data;

    [DebuggerDisplay("{JoinType} '{JoinAlias}' WITH '{PreviousGroupAlias}' [{isTemporaryJoin}]")]
    public abstract class MappingBaseJoin
    {
        public MappingBaseJoin(Join join, string previousGroupAlias, bool isTemporaryJoin)
        {
            // A null join is rejected here, so every instance holds a Join from construction on.
            Join = join ?? throw new System.ArgumentNullException(nameof(join));
            PreviousGroupAlias = previousGroupAlias;
            IsTemporaryJoin = isTemporaryJoin;
        }

        public Join Join { get; }
        public string JoinAlias => Join?.Alias ?? string.Empty;
        public string PreviousGroupAlias { get; }
        public bool IsTemporaryJoin { get; }
        public JoinType JoinType => Join?.Type ?? JoinType.LeftOuter;
    }

    [DebuggerDisplay("{JoinType} '{JoinedTableName}' AS '{JoinAlias}' WITH '{PreviousGroupAlias}' [{isTemporaryJoin}]")]
    public class MappingTableJoin : MappingBaseJoin
    {
        public MappingTableJoin(Join join, string joinedTableName, string previousGroupAlias, bool isTemporaryJoin) : base(join, previousGroupAlias, isTemporaryJoin)
        {
            // An empty name is rejected as well as a null one, and both throw
            // ArgumentNullException rather than ArgumentException.
            if (string.IsNullOrEmpty(joinedTableName))
            {
                throw new System.ArgumentNullException(nameof(joinedTableName));
            }

            JoinedTableName = joinedTableName;
        }

        public string JoinedTableName { get; }
    }

    [DebuggerDisplay("{JoinType} (Inner select) AS '{JoinAlias}' WITH '{PreviousGroupAlias}' [{isTemporaryJoin}]")]
    public class MappingInnerSelectJoin : MappingBaseJoin
    {
        public MappingInnerSelectJoin(Join join, SelectQueryBuilder innerSelect, string previousGroupAlias, bool isTemporaryJoin) : base(join, previousGroupAlias, isTemporaryJoin)
        {
            InnerSelect = innerSelect ?? throw new System.ArgumentNullException(nameof(innerSelect));
        }
        
        public SelectQueryBuilder InnerSelect { get; }
    }

    [DebuggerDisplay("{JoinType} '{JoinedTableName}' AS '{JoinAlias}' WITH '{PreviousGroupAlias}'")]
    public class MappingParameterGroupJoin : MappingTableJoin
    {
        /// <summary>
        /// A null group gives a null table name, which the base constructor rejects with
        /// ArgumentNullException for joinedTableName. The temporary flag is always false.
        /// </summary>
        public MappingParameterGroupJoin(Join join, ParameterGroup joinedGroup, string previousGroupAlias) 
            : base(join, joinedGroup?.TableName, previousGroupAlias, false)
        {
            JoinedGroup = joinedGroup;
        }

        public ParameterGroup JoinedGroup { get; }
    }
}

/*
 * Produces a query that disables or re-enables the indexes of one table, or one named index, by
 * filling a query template named DisableTableIndexes. The same text method serves every server.
 * The template receives an index-information query built for the table, the schema without
 * parentheses, the table name, the flag as 1 or 0, and a fresh unique number.
 */
using System;
using System.Text;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Resources;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.Database.Structure
{
    public class DisableTableIndexesQueryBuilder : Query
    {
        private readonly string _tableName;
        private readonly string _indexName;
        private readonly bool _disable;

        private string _indexesInfoQueryText;

        /// <summary>
        /// The table name is required: a null or empty one throws ArgumentNullException at
        /// construction. The index name may be null.
        /// </summary>
        private DisableTableIndexesQueryBuilder(string tableName, string indexName, bool disable, DatabaseGateway database)
            : base(database)
        {
            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentNullException(nameof(tableName));

            _tableName = tableName;
            _indexName = indexName;
            _disable = disable;
        }

        public static DisableTableIndexesQueryBuilder Create(string tableName, bool disable, DatabaseGateway database)
        {
            return Create(tableName, (string)null, disable, database);
        }

        /// <summary>
        /// The enum overloads use the member's string form as the table name.
        /// </summary>
        public static DisableTableIndexesQueryBuilder Create<TEnum>(TEnum tableNameItem, bool disable, DatabaseGateway database) where TEnum : Enum
        {
            return Create(tableNameItem, (string)null, disable, database);
        }

        public static DisableTableIndexesQueryBuilder Create(string tableName, string indexName, bool disable, DatabaseGateway database)
        {
            return new DisableTableIndexesQueryBuilder(tableName, indexName, disable, database);
        }

        public static DisableTableIndexesQueryBuilder Create<TEnum>(TEnum tableNameItem, string indexName, bool disable, DatabaseGateway database) where TEnum : Enum
        {
            return new DisableTableIndexesQueryBuilder(tableNameItem.EnumToString(), indexName, disable, database);
        }

        public override void GetSqlText(StringBuilder builder)
        {
            BuildQueryText(builder);
        }

        public override void GetOracleText(StringBuilder builder)
        {
            BuildQueryText(builder);
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            BuildQueryText(builder);
        }

        private void BuildQueryText(StringBuilder queryTextBuilder)
        {
            // The index-information query text is built on the first call and reused by later
            // builds; a null index name is passed to it as an empty string.
            if (_indexesInfoQueryText == null)
                _indexesInfoQueryText = IndexesInfoQueryBuilder.Create(_tableName, _indexName ?? string.Empty, false, Database).GetQueryText();

            // A new global unique number is generated on each build, so two builds of the same
            // builder can yield different text.
            string queryText = QueriesRepository.GetQuery(
                Database,
                "DisableTableIndexes",
                SqlValidatorMode.None,
                null,
                _indexesInfoQueryText,
                Database.Schema.RemoveParentheses(),
                _tableName,
                _disable ? 1 : 0,
                UniqueNaming.GenerateGlobalUniqueNumber()
            );

            queryTextBuilder.Append(queryText);
        }
    }
}

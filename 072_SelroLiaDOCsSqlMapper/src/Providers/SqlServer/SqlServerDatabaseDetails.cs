/*
 * Reports fixed SQL Server capability limits to the mapper, with only the schema name and
 * bulk-insert support varying per instance.
 */
namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer
{
    using System;
    internal sealed class SqlServerDatabaseDetails : SelroLia.DOCs.SqlMapper.Databases.DatabaseDetails
    {
        private readonly string _schemaName;
        private readonly bool _supportBulkInsert;
        public SqlServerDatabaseDetails(Version version, string schemaName, bool supportBulkInsert) : base(version)
        {
            this._schemaName      = schemaName;
            this._supportBulkInsert = supportBulkInsert;
        }

        public override string SchemaName => this._schemaName;
        /// <summary>
        /// A single IN list is allowed up to 25000 items, and batched inserts, updates and deletes
        /// up to 1000 rows.
        /// </summary>
        public override int MaxInListItems => 25000;
        public override bool SupportMultiChanging => true;
        public override int MaxRowsPerChanging => 1000;
        public override bool LikeEscaping => false;
        public override bool TableEndsEmptyRows => false;
        public override bool SupportComments => true;
        public override bool SupportOffset => true;
        public override bool SupportBulkInsert => this._supportBulkInsert;
        public override bool SupportViews => true;
        public override bool SupportIndexes => true;
    }
}

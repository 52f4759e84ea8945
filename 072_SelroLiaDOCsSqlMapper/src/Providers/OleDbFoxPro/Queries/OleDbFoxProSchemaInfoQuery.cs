/*
 * Narrows OleDb schema discovery for FoxPro. A table is kept only when its name matches the
 * connection's database name, ignoring case. A column is kept only when its table schema equals
 * the current table's schema.
 */
using System;
using System.Data.OleDb;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Providers.OleDb;
using SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDbFoxPro.Queries
{
    internal sealed class OleDbFoxProSchemaInfoQuery : OleDbSchemaInfoQuery
    {
        public OleDbFoxProSchemaInfoQuery(Database database) : base(database)
        {
        }

        protected override bool CanAddTable(DatabaseInfo schema, string tableSchema, string tableName, string tableType)
        {
            // For example, a database name of "orders" keeps a table named "ORDERS" and rejects
            // every other table name.
            return string.Equals(Database.Parameters.DatabaseName, tableName, StringComparison.OrdinalIgnoreCase);
        }
        
        protected override bool CanAddField(string fieldName, string columnTableSchema, string tableSchema)
        {
            // The comparison is ordinal string equality, so two null schemas count as equal.
            return columnTableSchema == tableSchema;
        }
    }
}

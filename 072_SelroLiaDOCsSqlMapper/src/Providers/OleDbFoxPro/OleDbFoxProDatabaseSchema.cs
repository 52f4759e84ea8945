/*
 * Gives the OleDb schema FoxPro factories, so CREATE TABLE, table-size and schema-info queries
 * come from FoxPro query types. Other schema behaviour stays with OleDbDatabaseSchema.
 */
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Providers.OleDb;
using SelroLia.DOCs.SqlMapper.Providers.OleDbFoxPro.Queries;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDbFoxPro
{
    internal sealed class OleDbFoxProDatabaseSchema : OleDbDatabaseSchema
    {
        public OleDbFoxProDatabaseSchema(Database database) : base(database)
        {
        }

        protected override CreateTableQuery CreateTableQueryCore(string tableName)
        {
            return new OleDbFoxProCreateTableQuery(Database, tableName);
        }

        protected override TableSizeQuery TableSizeQueryCore(string tableName)
        {
            return new OleDbFoxProTableSizeQuery(Database, tableName);
        }

        public override SchemaInfoQuery InfoQuery()
        {
            return new OleDbFoxProSchemaInfoQuery(Database);
        }
    }
}

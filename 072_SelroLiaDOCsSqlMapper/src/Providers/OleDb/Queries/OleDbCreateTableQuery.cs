/*
 * Builds an OLE DB CREATE TABLE statement. It supplies the OLE DB identity, modifying and
 * primary-key fields that the base CreateTableQuery requests through these factory overrides.
 * BuildSql writes the CREATE TABLE prefix with the adjusted table name, then lets the base append
 * the field list.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    class OleDbCreateTableQuery : CreateTableQuery
    {
        public OleDbCreateTableQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }

        protected override IdentityField CreateIdentityField(
            string name, 
            string sequenceName,
            DataTypes type,
            long increment, 
            long minValue, 
            long maxValue)
        {
            // Identity fields get the Database, while modifying fields get this query.
            return new OleDbIdentityField(Database, name, sequenceName, type, increment, minValue, maxValue);
        }

        protected override ModifyingField CreateModifyingField(
            string name,
            DataTypes type,
            bool nullable,
            int size, 
            int precision,
            object defaultValue,
            string defaultConstraint)
        {
            return new OleDbModifyingField(this, name, type, nullable, size, precision, defaultValue, defaultConstraint);
        }

        protected override PrimaryKeyField CreateSetPrimaryKey(string keyName, string[] fields)
        {
            return new OleDbPrimaryKeyField(keyName, fields);
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            string tableName = TableName;

            switch (Database.Parameters.FileExtension)
            {
                case "xlsx":
                case "xls":
                {
                    // For xlsx and xls sources every $ is removed, so Sheet1$ is written as
                    // Sheet1. Other extensions, including upper-case ones, keep the name as given.
                    tableName = tableName.Replace("$", null);
                    break;
                }
            }

            // The header goes into the builder before the base call, so the field list that
            // BuildSqlWithoutLastComma adds comes after the table name.
            builder.Append("CREATE TABLE ").Append(tableName);

            BuildSqlWithoutLastComma(builder);
        }
    }
}

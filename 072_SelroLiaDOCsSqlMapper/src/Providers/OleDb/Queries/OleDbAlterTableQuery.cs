/*
 * Builds the OLE DB form of an ALTER TABLE statement. Changed fields are created as
 * OleDbModifyingField instances tied to this query. BuildSql removes the sheet marker from
 * spreadsheet table names, then hands the name to the shared base builder.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    class OleDbAlterTableQuery : AlterTableQuery
    {
        public OleDbAlterTableQuery(Database database, string tableName)
            : base(database, tableName)
        {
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

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            string tableName = TableName;

            switch (Database.Parameters.FileExtension)
            {
                case "xlsx":
                case "xls":
                {
                    // Replace with a null new value deletes every $, so Sheet1$ becomes Sheet1.
                    // The extension match is exact and case-sensitive, so XLSX keeps its $.
                    tableName = tableName.Replace("$", null);
                    break;
                }
            }

            BuildSqlWithoutLastComma(tableName, builder, null, null, null);
        }
    }
}

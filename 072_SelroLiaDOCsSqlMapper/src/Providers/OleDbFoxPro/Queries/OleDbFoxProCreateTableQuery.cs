/*
 * Creates tables for the FoxPro OLE DB provider by reusing the general OLE DB create-table query
 * and changing only the kind of field object it builds for each column.
 */
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Providers.OleDb;
using SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDbFoxPro.Queries
{
    internal sealed class OleDbFoxProCreateTableQuery : OleDbCreateTableQuery
    {
        public OleDbFoxProCreateTableQuery(Database database, string tableName)
            : base(database, tableName)
        {
        }

        protected override ModifyingField CreateModifyingField(string name, DataTypes type, bool nullable, int size, int precision, object defaultValue, string defaultConstraint)
        {
            // Passes this query and every column setting unchanged to the FoxPro-specific field
            // type.
            return new OleDbFoxProModifyingField(this, name, type, nullable, size, precision, defaultValue, defaultConstraint);
        }
    }
}

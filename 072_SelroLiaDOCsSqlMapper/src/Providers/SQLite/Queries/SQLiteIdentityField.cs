/*
 * Writes an identity column for SQLite CREATE TABLE text. It puts the name on a new indented line,
 * then the SQLite type name, the type options and NOT NULL.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
    internal sealed class SQLiteIdentityField : IdentityField
    {
        public SQLiteIdentityField(Database database, string name, string sequenceName, DataTypes type, long increment, long minValue, long maxValue) : base(database, name, sequenceName, type, increment, minValue, maxValue) { }

        internal override void BuildSql(StringBuilder builder)
        {
            var dbType = SQLiteDataTypesConverter.Instance.GetDbType(Type);

            // Long maps to a size of 8 and every other type maps to 4. This size and a precision
            // of -1 are what AppendTypeOptions receives.
            var size = Type == DataTypes.Long ? 8 : 4;

            builder
                .Append("\r\n    ")
                .Append(Name)
                .Append(' ')
                .Append(SQLiteDataTypesConverter.Instance.GetDbTypeName(dbType))
                ;

            SQLiteDataTypesConverter.Instance.AppendTypeOptions(builder, dbType, size, -1);

            // An identity column is always written as NOT NULL.
            builder.Append(" NOT NULL");
        }
    }
}

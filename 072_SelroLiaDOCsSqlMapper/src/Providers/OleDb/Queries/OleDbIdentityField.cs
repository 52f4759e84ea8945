/*
 * Writes an OleDb identity column into table DDL. It writes the column name and the OleDb type
 * name mapped from the logical type. It then writes the type options, with size 8 for Long, 4 for
 * any other type, and -1 for precision.
 */
using System.Data.OleDb;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    /// <summary>
    /// Represents an identity field in a OleDb database.
    /// </summary>
    internal sealed class OleDbIdentityField : IdentityField
    {
        public OleDbIdentityField(Database database, string name, string sequenceName, DataTypes type, long increment, long minValue, long maxValue)
            : base(database, name, sequenceName, type, increment, minValue, maxValue)
        {
        }

        internal override void BuildSql(StringBuilder builder)
        {
            OleDbType dbType = OleDbDataTypesConverter.Instance.GetDbType(Type);
            // Long gets an 8-byte size; every other logical type gets 4.
            int size = Type == DataTypes.Long ? 8 : 4;
            builder.Append("\r\n    ").Append(Name).Append(' ').Append(OleDbDataTypesConverter.Instance.GetDbTypeName(dbType));
            // Only the size varies with the type; precision is always passed as -1.
            OleDbDataTypesConverter.Instance.AppendTypeOptions(builder, dbType, size, -1);
            builder.Append(')');
        }
    }
}

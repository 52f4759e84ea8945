/*
 * Renders an identity column for Oracle table DDL as its name, the Oracle type name mapped from
 * its DataTypes value, and NOT NULL.
 */
using Oracle.ManagedDataAccess.Client;

using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
    internal sealed class OracleIdentityField : IdentityField
    {
        public OracleIdentityField(Database database, string name, string sequenceName, DataTypes type, long increment, long minValue, long maxValue)
            : base(database, name, sequenceName, type, increment, minValue, maxValue)
        {
        }

        internal override void BuildSql(StringBuilder builder)
        {
            var oracleType = OracleDataTypesConverter.Instance.GetDbType(Type);

            // Each column starts on a new line indented four spaces, so the fields line up in the
            // CREATE TABLE text. No size or precision options are appended here.
            builder.Append("\r\n    ").Append(Name).Append(' ')
                .Append(OracleDataTypesConverter.Instance.GetDbTypeName(oracleType))
                .Append(" NOT NULL");
        }
    }
}

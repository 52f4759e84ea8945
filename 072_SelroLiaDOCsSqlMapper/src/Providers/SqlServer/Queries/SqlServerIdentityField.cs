/*
 * Writes a SQL Server identity column definition on a new indented line. It writes the name, the
 * type name and the type options, then either an IDENTITY seed and increment or a default drawn
 * from a named sequence.
 */
using System;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerIdentityField : IdentityField
    {
        public SqlServerIdentityField(Database database, string name, string sequenceName, DataTypes type, long increment, long minValue, long maxValue)
            : base(database, name, sequenceName, type, increment, minValue, maxValue)
        {
        }

        internal override void BuildSql(StringBuilder builder)
        {
            var dbType = SqlServerDataTypesConverter.Instance.GetDbType(Type);
            // Long is sized at 8 bytes; every other type, Short included, is sized at 4.
            var size = Type == DataTypes.Long ? sizeof(long) : sizeof(int);
            
            builder.Append("\r\n    ").Append(Name).Append(' ');
            builder.Append(SqlServerDataTypesConverter.Instance.GetDbTypeName(dbType));
            SqlServerDataTypesConverter.Instance.AppendTypeOptions(builder, dbType, size, -1);
            
            // With no sequence, MinValue 1 and Increment 1 give " IDENTITY(1, 1)". With sequence
            // "Seq" and schema name "dbo", the result is " DEFAULT (NEXT VALUE FOR dbo.Seq)".
            if (String.IsNullOrEmpty(SequenceName))
                builder.Append(" IDENTITY(").Append(MinValue).Append(", ").Append(Increment).Append(')');
            else
                builder.Append(" DEFAULT (NEXT VALUE FOR ").Append(Database.Details.SchemaName).Append('.').Append(SequenceName).Append(')');
        }
    }
}

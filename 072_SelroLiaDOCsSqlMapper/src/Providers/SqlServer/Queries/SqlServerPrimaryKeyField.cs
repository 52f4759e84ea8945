/*
 * Writes a SQL Server primary key on a new indented line. The key is always clustered, and a
 * CONSTRAINT name is written only when KeyName is non-empty.
 */
using System;
using System.Linq;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer.Queries
{
    internal sealed class SqlServerPrimaryKeyField : PrimaryKeyField
    {
        public SqlServerPrimaryKeyField(string keyName, string[] fields)
            : base(keyName, fields)
        {
        }

        internal override void BuildSql(StringBuilder builder)
        {
            builder.Append("\r\n    ");
            if (!String.IsNullOrEmpty(KeyName))
                builder.Append("CONSTRAINT ").Append(KeyName).Append(' ');
            
            // For example, fields Id and Code give "PRIMARY KEY CLUSTERED (Id, Code)".
            builder.Append("PRIMARY KEY CLUSTERED (").Append(String.Join(", ", Fields)).Append(')');
        }
    }
}

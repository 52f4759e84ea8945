/*
 * Renders a table-level primary key on its own indented line: an optional CONSTRAINT name, then
 * PRIMARY KEY with the field names joined by commas.
 */
using System.Text;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle.Queries
{
    internal sealed class OraclePrimaryKeyField : PrimaryKeyField
    {
        public OraclePrimaryKeyField(string keyName, string[] fields)
            : base(keyName, fields)
        {
        }

        internal override void BuildSql(StringBuilder builder)
        {
            builder.Append("\r\n    ");
            // A null or empty KeyName omits the CONSTRAINT part. For example, fields Id and Code
            // give PRIMARY KEY (Id, Code).
            if (!string.IsNullOrEmpty(KeyName))
            {
                builder.Append("CONSTRAINT ").Append(KeyName).Append(' ');
            }

            builder.Append("PRIMARY KEY (").Append(string.Join(", ", Fields)).Append(')');
        }
    }
}

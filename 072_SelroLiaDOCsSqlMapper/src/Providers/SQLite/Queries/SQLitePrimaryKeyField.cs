/*
 * Writes a table's PRIMARY KEY constraint for SQLite on a new indented line.
 */
using System;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite.Queries
{
    internal sealed class SQLitePrimaryKeyField : PrimaryKeyField
    {
        public SQLitePrimaryKeyField(string keyName, string[] fields) : base(keyName, fields) { }

        internal override void BuildSql(StringBuilder builder)
        {
            // Field names are joined with ", ", so fields Id and Code give "PRIMARY KEY (Id,
            // Code)".
            builder
                .Append("\r\n    PRIMARY KEY (")
                .Append(String.Join(", ", Fields))
                .Append(')')
                ;
        }
    }
}

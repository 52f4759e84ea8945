/*
 * Builds an OleDb INSERT statement. After the optional query name it writes the table, then the
 * list of field names, then each field's escaped value. Both lists are written in the same field
 * order, so columns and values line up. Returning fields are refused.
 */
using System;
using System.Text;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Models;
using SelroLia.DOCs.SqlMapper.Parameters;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SqlMapper.Reading;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb.Queries
{
    /// <summary>
    /// Implements insert query to a OleDb database.
    /// </summary>
    internal sealed class OleDbInsertQuery<TResult> : InsertQuery<TResult>
    {
        public OleDbInsertQuery(Database database, string tableName) : base(database, tableName)
        {
        }

        internal override void BuildSql(StringBuilder builder, SqlContext context)
        {
            // Any requested RETURNING field makes the build throw NotSupportedException before any
            // text is written to the builder.
            if (_returningFields.Count > 0)
            {
                throw new NotSupportedException("RETURNING");
            }
            AppendQueryName(builder);
            builder.Append("INSERT INTO ").Append(TableName).Append(" (");
            // Names and values both walk _fields in the same order, so the n-th name pairs with
            // the n-th value.
            QueryConstructor.BuildFields(builder, _fields, f => f.Name);
            builder.Append(")\r\nVALUES (");
            QueryConstructor.BuildFields(builder, _fields, f => f.GetEscapedString(Database, context));
            builder.Append(')');
        }
    }
}

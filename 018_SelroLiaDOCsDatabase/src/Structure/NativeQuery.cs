/*
 * Carries SQL text written in advance for each database. SQL Server text is required. Oracle uses
 * its own text when given and otherwise falls back to the SQL Server text. PostgreSQL uses only
 * its own text, so nothing is appended when none was given.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Database.Structure.TableModel;

namespace SelroLia.DOCs.Database.Structure
{
    public sealed class NativeQuery :
        Query
    {
        private string _sqlText;
        private string _postgresqlText;
        private string _oracleText;

        public NativeQuery(
            DatabaseGateway database,
            string sqlText,
            string oracleText = null,
            string postgresqlText = null) :
            base(database)
        {
            // Whitespace-only text is rejected as well as null, and both raise
            // ArgumentNullException.
            if (String.IsNullOrWhiteSpace(sqlText))
            {
                throw new ArgumentNullException($"{nameof(sqlText)}");
            }

            _sqlText = sqlText;
            _oracleText = oracleText;
            _postgresqlText = postgresqlText;
        }
        public override void GetSqlText(StringBuilder builder)
        {
            builder.Append(_sqlText);
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            builder.Append(_postgresqlText);
        }

        public override void GetOracleText(StringBuilder builder)
        {
            builder.Append(_oracleText ?? _sqlText);
        }
    }
}

/*
 * Builds one ALTER TABLE statement that gives a column a default value, in the form each dialect
 * needs: SQL Server, Oracle or PostgreSQL. The constructor passes the names through the base class
 * helpers Table, Field and Constraint once. The default value is stored and later written
 * unchanged.
 */
using System.Text;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Structure
{
    public class AddDefaultConstraintQueryBuilder : StructureQuery
    {
        private readonly string _tableName;
        private readonly string _columnName;
        private readonly string _defaultConstraintName;
        private readonly string _defaultValue;

        public AddDefaultConstraintQueryBuilder(string tableName, string columnName, string defaultConstraintName, string defaultValue, DatabaseGateway database)
            : base(database)
        {
            _tableName = Table(tableName);
            _columnName = Field(columnName);
            _defaultConstraintName = Constraint(defaultConstraintName);
            // The default value is written into the SQL verbatim, so it must already be a valid
            // SQL literal or expression, for example 0 or a quoted string.
            _defaultValue = defaultValue;
        }

        public override void GetSqlText(StringBuilder builder)
        {
            // Only this dialect uses the constraint name; the Oracle and PostgreSQL forms ignore
            // _defaultConstraintName.
            builder.AppendLine($"ALTER TABLE {_tableName} ADD CONSTRAINT {_defaultConstraintName} DEFAULT {_defaultValue} FOR {_columnName}");
        }

        public override void GetOracleText(StringBuilder builder)
        {
            builder.AppendLine($"ALTER TABLE {_tableName} MODIFY {_columnName} DEFAULT {_defaultValue}");
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            builder.AppendLine($"ALTER TABLE {_tableName} ALTER COLUMN {_columnName} SET DEFAULT {_defaultValue}");
        }
    }
}

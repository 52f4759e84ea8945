/*
 * Removes the default value of one column. On SQL Server the default is a named constraint, so the
 * text finds its name, falls back to a computed name and applies the naming rules. It then guards
 * the DROP CONSTRAINT with an IF EXISTS query over the system catalog. Oracle resets the default
 * to NULL, and PostgreSQL drops it with ALTER COLUMN.
 */
using System.Text;

using SelroLia.DOCs.Database.Extensions;

namespace SelroLia.DOCs.Database.Structure
{
    public class DropDefaultConstraintQueryBuilder : StructureQuery
    {
        private readonly string _tableName;
        private readonly string _columnName;
        private readonly string _constraintName;

        /// <summary>
        /// The table, column and optional constraint names are reduced to their bare form by the
        /// naming rules once, here.
        /// </summary>
        public DropDefaultConstraintQueryBuilder(string tableName, string columnName, DatabaseGateway database)
            : base(database)
        {
            var naming = database.Naming;
            _tableName = naming.GetTableNameOnly(tableName);
            _columnName = naming.GetTableNameOnly(columnName);
        }

        public DropDefaultConstraintQueryBuilder(string tableName, string columnName, string constraintName, DatabaseGateway database)
            : this(tableName, columnName, database)
        {
            _constraintName = database.Naming.GetTableNameOnly(constraintName);
        }

        public override void GetSqlText(StringBuilder builder)
        {
            // Building the SQL Server text runs a query against the database to find the actual
            // constraint name. Only when that returns null is the conventional name from
            // MsSqlExtensions used.
            string defaultConstraintName = GetDefaultConstraintName()
                ?? MsSqlExtensions.GetDefaultConstraintName(Database.Schema, _tableName, _columnName, Database.ServerVersion);

            // Выполним фикс имени, если требуется
            defaultConstraintName = Database.Naming.GetConstraintName(defaultConstraintName);

            builder
                .AppendLine(GetSqlServerCheckExistsConstraint())
                .AppendLine($"ALTER TABLE {Table(_tableName)} DROP CONSTRAINT {defaultConstraintName}");
        }

        public override void GetOracleText(StringBuilder builder)
        {
            builder.AppendLine("ALTER TABLE " + Table(_tableName) + " MODIFY " + Field(_columnName) + " DEFAULT NULL");
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            builder.AppendLine("ALTER TABLE " + Table(_tableName) + " ALTER COLUMN " + Field(_columnName) + " DROP DEFAULT");
        }

        /// <summary>
        /// With a constraint name, the lookup searches by that name; otherwise it searches by table
        /// and column.
        /// </summary>
        private string GetDefaultConstraintName()
        {
            return (string.IsNullOrEmpty(_constraintName)
                ? new GetDefaultConstraintNameQueryBuilder(_tableName, _columnName, Database)
                : new GetDefaultConstraintNameQueryBuilder(_constraintName, Database)).ExecuteScalar<string>(false);
        }

        /// <summary>
        /// Doubles single quotes so a name can sit inside a quoted SQL literal; null stays null.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Matches a default constraint (XTYPE 'D') linked to its column through CDEFAULT. It
        /// matches either by table and column names or, when a constraint name was given, by that
        /// name alone. TOP 1 keeps the subquery to one row.
        /// </summary>
        private string GetSqlServerCheckExistsConstraint()
        {
            string condition = string.IsNullOrEmpty(_constraintName)
                ? $@"
SELECT TOP 1
    O.NAME
FROM
    SYSOBJECTS O
    INNER JOIN SYSCOLUMNS C ON O.ID = C.CDEFAULT
    INNER JOIN SYSOBJECTS T ON C.ID = T.ID
WHERE
    O.XTYPE = 'D' AND T.NAME = '{EscapeLiteral(_tableName)}' AND C.NAME = '{EscapeLiteral(_columnName)}'"
                : $@"
SELECT TOP 1
    O.NAME
FROM
    SYSOBJECTS O
    INNER JOIN SYSCOLUMNS C ON O.ID = C.CDEFAULT
    INNER JOIN SYSOBJECTS T ON C.ID = T.ID
WHERE
    O.XTYPE = 'D' AND O.NAME = '{EscapeLiteral(_constraintName)}'";

            return $"IF EXISTS ({condition})";
        }
    }
}

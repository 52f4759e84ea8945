/*
 * Drops each stored function whose name starts with autofn_ in the current database.
 * GetAutoFunctionNames picks a catalog query for the server type, fills in the schema,
 * preprocesses the SQL and reads back one name per row. Run then sends one DROP FUNCTION per name,
 * in order. A server type other than SQL Server, Oracle or PostgreSQL throws
 * PlatformNotSupportedException before anything is dropped.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    class DropAutoFunctionsAction : SetupAction
    {
        protected override void Run(DatabaseSession session)
        {
            var autoFunctionNames = GetAutoFunctionNames();

            for (int i = 0; i < autoFunctionNames.Count; i++)
            {
                var autoFunctionName = autoFunctionNames[i];
                // Each name is appended unquoted, exactly as the catalog query returns it; on
                // PostgreSQL that includes the schema prefix.
                Database.ExecuteNonQuery(string.Concat("DROP FUNCTION ", autoFunctionName));
            }
        }

        List<string> GetAutoFunctionNames()
        {
            string sql;
            switch (DatabaseServer)
            {
                case DatabaseServerType.SqlServer:
                    sql = _getSqlServerAutoFunctionsQueryText;
                    break;
                case DatabaseServerType.Oracle:
                    sql = _getOracleAutoFunctionsQueryText;
                    break;
                case DatabaseServerType.PostgreSql:
                    sql = _getPostgreSqlAutoFunctionsQueryText;
                    break;
                default:
                    throw new System.PlatformNotSupportedException(DatabaseServer.EnumToString());
            }

            // The schema, with parentheses stripped, fills {0}. In the Oracle and SQL Server texts
            // {0} follows --, so only the PostgreSQL query filters on it.
            sql = string.Format(sql, Database.Schema.RemoveParentheses());
            sql = Database.Preprocessor.PreprocessSql(sql);

            return new RawQuery(Database, sql).Get<List<string>>();
        }

        /// <summary>
        /// ESCAPE '!' makes the underscore literal: autofn_1 matches, autofnX1 does not. Names come
        /// with their schema, which the connection's search path need not hold.
        /// </summary>
        private static readonly string _getPostgreSqlAutoFunctionsQueryText = @"
SELECT ROUTINE_SCHEMA || '.' || ROUTINE_NAME
FROM INFORMATION_SCHEMA.ROUTINES
  WHERE ROUTINE_SCHEMA =          '{0}'
  AND ROUTINE_TYPE = 'FUNCTION'
  AND ROUTINE_NAME LIKE 'autofn!_%' ESCAPE '!'
";

        /// <summary>
        /// Oracle stores unquoted names in uppercase, hence AUTOFN. The %%USER_NAME%% token has no
        /// braces, so string.Format leaves it intact for PreprocessSql.
        /// </summary>
        private static readonly string _getOracleAutoFunctionsQueryText = @"
SELECT OBJECT_NAME
FROM ALL_OBJECTS
  WHERE OWNER = '%%USER_NAME%%' -- {0}
  AND OBJECT_TYPE = 'FUNCTION'
  AND OBJECT_NAME LIKE 'AUTOFN!_%' ESCAPE '!'
";

        /// <summary>
        /// FN, IF and TF are scalar, inline table-valued and multi-statement table-valued
        /// functions. Names come back without their schema.
        /// </summary>
        private static readonly string _getSqlServerAutoFunctionsQueryText = @"
SELECT NAME
FROM SYS.OBJECTS                -- {0}
  WHERE TYPE IN ('FN', 'IF', 'TF')
  AND NAME LIKE 'autofn!_%' ESCAPE '!'
";
    }
}

/*
 * Realigns a SQL Server identity column with the rows already in its table. It reads the column's
 * maximum plus one inside a session, and when that value is positive it reseeds the identity and
 * commits. Other server types are rejected before any query runs.
 */
namespace SelroLia.DOCs.Database.Identity
{
    using System;
    using System.Data;
    using Common;

    public static class IdentityManager
    {
        public static void ResetIdentity(DatabaseGateway database, string tableName, string columnName)
        {
            if (database == null)
            {
                throw new ArgumentNullException(nameof(database));
            }
            if (database.DatabaseServer != DatabaseServerType.SqlServer)
            {
                throw new PlatformNotSupportedException(string.Format("{0} not supported identity fields", database.DatabaseServer));
            }
            if (string.IsNullOrWhiteSpace(tableName))
            {
                throw new ArgumentNullException(nameof(tableName));
            }
            if (string.IsNullOrWhiteSpace(columnName))
            {
                throw new ArgumentNullException(nameof(columnName));
            }

            // Commit is reached only on the reseed path, so the empty-table return and a
            // non-positive value leave this block without committing.
            using (var session = database.CreateSession(null, true, IsolationLevel.Unspecified))
            {
                string sqlSelect = "SELECT MAX(tab." + MsSqlExtensions.GetTableNameOnly(database.Schema, columnName)
                    + ") + 1 FROM dbo." + MsSqlExtensions.GetTableNameOnly(database.Schema, tableName) + " tab";

                object res = database.ExecuteScalar(sqlSelect);
                // MAX over an empty table is NULL and NULL + 1 stays NULL, so an empty table keeps
                // its current identity.
                if (res == null || res == DBNull.Value)
                {
                    return;
                }

                // RESEED sets the current identity value so the next insert receives the computed
                // next value; the transaction commits only when the next value is positive.
                if (ValuesHelper.GetInt64Value(res, 0) > 0) 
                {
                    // Example: MAX = 41 gives res = 42 and RESEED, 41. Single quotes in the name
                    // are doubled so it stays inside the T-SQL string literal.
                    string sql = "DBCC CHECKIDENT ('" + MsSqlExtensions.GetTableNameOnly(database.Schema, tableName)?.Replace("'", "''") + "', RESEED, " + (ValuesHelper.GetInt64Value(res, 0) - 1) + ");";
                    database.ExecuteNonQuery(sql);
                    session.Commit();
                }
            }
        }
    }
}

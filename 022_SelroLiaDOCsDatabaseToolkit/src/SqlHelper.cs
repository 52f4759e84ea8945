/*
 * Runs a SQL script of several statements by splitting it on the '-- ###' marker. Each chunk is
 * preprocessed for the platform and executed in its own session, which is committed before the
 * next chunk starts.
 */
using System;

using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseToolkit
{
    public static class SqlHelper
    {
        private const string _sqlSeparator = "-- ###";

        /// <summary>
        /// Обычный запуск SQL скрипта на выполнение
        /// </summary>
        public static void ExecuteSqlScript(DatabaseGateway database, string script)
        {
            string sqlCommand = string.Empty;

            try
            {
                var sqlArray = script.Split(new string[] { _sqlSeparator }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var sql in sqlArray)
                {
                    sqlCommand = sql;

                    using (var session = database.CreateSession())
                    {
                        sqlCommand = database.Preprocessor.PreprocessSql(sqlCommand);
                        // Chunks that preprocess to blank text are skipped, but their session is
                        // still committed.
                        if (!string.IsNullOrWhiteSpace(sqlCommand))
                        {
                            session.Database.ExecuteNonQuery(sqlCommand);
                        }

                        session.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                // The log names the database and the failing chunk, already preprocessed if the
                // failure came after preprocessing. The plain throw keeps the original stack
                // trace.
                ToolkitLogger.NLog.Error(e, $"ExecuteSqlScript: '{database.DatabaseName}' > '{sqlCommand}'");
                throw;
            }
        }
    }
}

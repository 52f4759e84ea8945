/*
 * Builds a multi-line, localized text that describes a connected database: server details, host
 * and port, server version, database name and version, program version, and database details.
 */
using System.Data;
using System.Text;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DbObfuscatorUI.Properties;

namespace SelroLia.DOCs.DbObfuscatorUI.Extensions
{
    using Resources = SelroLia.DOCs.DbObfuscatorUI.Properties.Resources;

    public static class DatabaseInfoExtensions
    {
        #region Methods
        public static string GetDatabaseDescription(this DatabaseInfo databaseInfo)
        {
            // The description is built while a session opened on the database is held, and the
            // session is disposed as the string is returned.
            using (databaseInfo.Database.CreateSession(null, true, IsolationLevel.Unspecified))
            {
                var builder = new StringBuilder();
                // The server host is added without a line end so that the port can follow on the
                // same line.
                builder.AppendLine(Resources.ServerInfo + ": " + databaseInfo.ServerDetails).
                    Append(Resources.ServerBase + ": " + databaseInfo.Server);

                // A positive port is added as a suffix, so server db01 with port 5432 reads
                // db01:5432; with port 0 the line just ends after the host.
                if (databaseInfo.Port > 0)
                    builder.AppendLine(string.Format(":{0}", databaseInfo.Port));
                else
                    builder.AppendLine();

                builder.
                    AppendLine(Resources.ServerVersion + ": " + databaseInfo.Database.ServerVersionString).
                    AppendLine(Resources.Database + ": " + databaseInfo.DatabaseName).
                    AppendLine(string.Format("{0}: {1}", Resources.DatabaseVersion, databaseInfo.DatabaseVersion)).
                    AppendLine(string.Format("{0}: {1}", Resources.AppVersion, databaseInfo.ProgramVersion)).
                    AppendLine().
                    AppendLine(Resources.DatabaseDetails + ": " + databaseInfo.DatabaseDetails);

                return builder.ToString();
            }
        }
        #endregion
    }
}

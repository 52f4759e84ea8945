/*
 * Converts between a provider-neutral connection string and ConnectionParameters for SQL Server.
 * Parse takes the custom keys out of the caller's builder, parses the rest with
 * SqlConnectionStringBuilder, and lets the custom values override the standard ones. Build goes
 * the other way: it starts from what ConnectionStringParameters.Prepare writes, then sets the
 * server, pooling, fixed timeout and retry values, and credentials.
 */
namespace SelroLia.DOCs.SqlMapper.Providers.SqlServer
{
    using System.Data.Common;
    using System.Data.SqlClient;

    using SelroLia.DOCs.SqlMapper.Databases;
    using SelroLia.DOCs.SqlMapper.Internal;

    internal static class SqlServerConnectionString
    {
        /// <summary>
        /// Fallback pool size that Build uses when a configured bound is zero or negative.
        /// </summary>
        private const int _poolSize = 100;
        public static ConnectionParameters Parse(DbConnectionStringBuilder dbBuilder)
        {
            var serverName = DatabaseFactory.GetBuilderValue(dbBuilder, "ServerName");
            var userName   = DatabaseFactory.GetBuilderValue(dbBuilder, "UserName");
            var dbName     = DatabaseFactory.GetBuilderValue(dbBuilder, "DatabaseName");
            // SchemeName is read only when SchemaName yields null.
            var schemaName = DatabaseFactory.GetBuilderValue(dbBuilder, "SchemaName") ?? DatabaseFactory.GetBuilderValue(dbBuilder, "SchemeName");

            // The builder passed in is modified. These keys are removed so that
            // SqlConnectionStringBuilder, which rejects keywords it does not recognise, can parse
            // what is left.
            dbBuilder.Remove("Provider");
            dbBuilder.Remove("ServerName");
            dbBuilder.Remove("UserName");
            dbBuilder.Remove("DatabaseName");
            dbBuilder.Remove("SchemaName");
            dbBuilder.Remove("SchemeName");

            var sqlBuilder = new SqlConnectionStringBuilder(dbBuilder.ConnectionString);

            var applicationName = sqlBuilder.ApplicationName;
            // SqlConnectionStringBuilder reports this default when the string sets no name, so it
            // is mapped back to null to keep "not set" apart from an explicit name.
            if (applicationName == ".Net SqlClient Data Provider")
                applicationName = null;

            if (serverName != null) sqlBuilder.DataSource = serverName;
            if (dbName != null) sqlBuilder.InitialCatalog = dbName;
            // An explicit UserName switches to SQL login. Without one, integrated security is
            // turned on only when the standard User ID is also empty, so "User ID=x" on its own
            // keeps SQL login.
            if (userName != null)
            {
                sqlBuilder.IntegratedSecurity = false;
                sqlBuilder.UserID             = userName;
            }
            else if (string.IsNullOrWhiteSpace(sqlBuilder.UserID))
            {
                sqlBuilder.IntegratedSecurity = true;
            }

            var result = ConnectionStringParameters.Create(
                DatabaseProviders.SqlServer, sqlBuilder.InitialCatalog, sqlBuilder.DataSource, sqlBuilder.UserID,
                sqlBuilder.Password, sqlBuilder.ConnectionString, sqlBuilder.Pooling,
                sqlBuilder.MinPoolSize, sqlBuilder.MaxPoolSize, schemaName);

            result.ApplicationName = applicationName;

            return result;
        }
        /// <summary>
        /// Unset or non-positive pool sizes become 100, an unset minimum no higher than the maximum,
        /// so min and max can both end up at 100.
        /// </summary>
        public static string Build(ConnectionParameters parameters)
        {
            var sqlBuilder = new SqlConnectionStringBuilder();
            ConnectionStringParameters.Prepare(sqlBuilder, parameters);

            sqlBuilder.DataSource             = parameters.ServerName;
            sqlBuilder.Pooling                = parameters.UsePooling;
            sqlBuilder.MaxPoolSize            = parameters.MaxPoolSize <= 0 ? _poolSize : parameters.MaxPoolSize;
            // This runs after MaxPoolSize is set, so the fallback reads the resolved maximum: Max
            // 20 and Min 0 give Min(100, 20) = 20.
            sqlBuilder.MinPoolSize            = parameters.MinPoolSize <= 0 ? System.Math.Min(_poolSize, sqlBuilder.MaxPoolSize) : parameters.MinPoolSize;
            sqlBuilder.LoadBalanceTimeout     = 600;
            sqlBuilder.AsynchronousProcessing = true;
            sqlBuilder.ConnectRetryCount      = 3;
            sqlBuilder.ApplicationName        = parameters.ApplicationName;

            // An empty name leaves InitialCatalog as Prepare set it.
            if (!string.IsNullOrEmpty(parameters.DatabaseName))
            {
                sqlBuilder.InitialCatalog = parameters.DatabaseName;
            }

            if (string.IsNullOrEmpty(parameters.UserName))
            {
                sqlBuilder.IntegratedSecurity = true;
            }
            else
            {
                sqlBuilder.IntegratedSecurity = false;
                sqlBuilder.UserID             = parameters.UserName;
                // A null password is written as an empty string.
                sqlBuilder.Password           = parameters.Password ?? string.Empty;
            }

            return sqlBuilder.ToString();
        }
    }
}

/*
 * Converts between SQLite connection strings and the library's ConnectionParameters in both
 * directions. Parse reads a general connection string through SQLiteConnectionStringBuilder, and
 * Build writes one back from parameters that Parse or other code produced.
 */
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.Providers.SQLite
{
    internal static class SQLiteConnectionString
    {
        public static ConnectionParameters Parse(DbConnectionStringBuilder dbBuilder)
        {
            // This removes the generic Provider key before the text is re-parsed by the SQLite
            // builder. It changes the caller's dbBuilder in place.
            dbBuilder.Remove("Provider");

            var builder = new SQLiteConnectionStringBuilder(dbBuilder.ConnectionString);
            // The database name is the file name without its folder or extension, so a DataSource
            // of "C:\data\app.db" gives "app".
            var databaseName = Path.GetFileNameWithoutExtension(builder.DataSource);

            return ConnectionStringParameters.Create(
                DatabaseProviders.SQLite,
                databaseName,
                builder.DataSource,
                null,
                builder.Password,
                builder.ConnectionString,
                builder.Pooling
            );
        }

        public static String Build(ConnectionParameters parameters)
        {
            var builder = new SQLiteConnectionStringBuilder();
            // Prepare runs first, so the DataSource and Pooling assignments below take precedence
            // over any values it set for those keys.
            ConnectionStringParameters.Prepare(builder, parameters);
            
            builder.DataSource = parameters.ServerName;
            builder.Pooling = parameters.UsePooling;

            return builder.ToString();
        }
    }
}

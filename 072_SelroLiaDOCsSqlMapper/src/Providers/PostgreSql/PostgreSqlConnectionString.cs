/*
 * Converts connection settings between a generic connection-string builder and the Npgsql format,
 * in both directions. Parse reads the provider-neutral server, user, database and schema keys,
 * strips them and the Provider key, passes the rest to NpgsqlConnectionStringBuilder, then packs
 * the result into ConnectionParameters. Build goes the other way, filling an Npgsql builder from
 * ConnectionParameters. Both force UTF8 encoding and a zero connection lifetime, and the static
 * constructor runs once before either method is first used.
 */
using System;
using System.Data.Common;
using System.Net;

using Npgsql;

using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.Providers.PostgreSql
{
	#region Class PostgreSqlConnectionString

	internal static class PostgreSqlConnectionString
	{
		#region Fields

		/// <summary>
		/// Fallback pool size that Build uses when the parameters carry a non-positive size.
		/// </summary>
		private const int _poolSize = 100;

		private const string _encoding = "UTF8";
		#endregion

		#region Constructors

		static PostgreSqlConnectionString()
		{
			// This setting is process-wide and affects every ServicePointManager-based HTTP
			// request, not only PostgreSQL connections.
			ServicePointManager.Expect100Continue = false;
		}

		#endregion

		#region Methods

		public static ConnectionParameters Parse(DbConnectionStringBuilder dbBuilder)
		{
			string server = DatabaseFactory.GetBuilderValue(dbBuilder, "ServerName");
			string username = DatabaseFactory.GetBuilderValue(dbBuilder, "UserName");
			string database = DatabaseFactory.GetBuilderValue(dbBuilder, "DatabaseName");
			// SchemeName is consulted only when SchemaName yields null.
			string schema = DatabaseFactory.GetBuilderValue(dbBuilder, "SchemaName") ?? DatabaseFactory.GetBuilderValue(dbBuilder, "SchemeName");

			// The neutral keys are removed so that only keywords Npgsql recognises remain when the
			// string is handed to its builder.
			dbBuilder.Remove("Provider");
			dbBuilder.Remove("ServerName");
			dbBuilder.Remove("UserName");
			dbBuilder.Remove("DatabaseName");
			dbBuilder.Remove("SchemaName");
			dbBuilder.Remove("SchemeName");

			var builder = new NpgsqlConnectionStringBuilder(dbBuilder.ConnectionString)
			{
				Encoding = _encoding,
				ClientEncoding = _encoding,
				// Для полноценной работы запросов с пулом соединений ошибку ниже
				// (https://github.com/npgsql/npgsql/issues/364#issuecomment-314067062)
				// нельзя исправить на нашей стороне. Убиваем любую возможность переиспользования соединения.
				ConnectionLifetime = 0
			};

			if (server != null)
			{
				// Text after the first space is dropped, so "db1:5433 extra" becomes "db1:5433",
				// which then splits into host db1 and port 5433.
				int index = server.IndexOf(' ');

				if (index > 0)
					server = server.Substring(0, index);

				index = server.IndexOf(':');

				if (index < 0)
				{
					builder.Host = server;
				}
				else
				{
					builder.Host = server.Substring(0, index);
					// int.Parse throws if the text after the colon is not a number.
					builder.Port = int.Parse(server.Substring(index + 1));
				}
			}

			if (database != null)
				builder.Database = database;

			if (username != null)
				builder.Username = username;

			// Values are read back from the Npgsql builder, so settings present only in the
			// remaining string, such as password and pooling, are carried over too.
			var parameters = ConnectionStringParameters.Create(DatabaseProviders.PostgreSql, builder.Database, builder.Host,
				builder.Username, builder.Password, builder.ConnectionString, builder.Pooling, builder.MinPoolSize, builder.MaxPoolSize, schema);
			parameters.Port = builder.Port;

			return parameters;
		}

		public static string Build(ConnectionParameters parameters)
		{
			// The local machine name, compared ignoring case, is replaced by localhost.
			string server = string.Equals(parameters.ServerName, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
				? "localhost"
				: parameters.ServerName;

			var builder = new NpgsqlConnectionStringBuilder();

			// Prepare runs first, so the properties assigned below override anything it set.
			ConnectionStringParameters.Prepare(builder, parameters);

			builder.ApplicationName = parameters.ApplicationName;
			builder.Database = parameters.DatabaseName;
			builder.Host = server;
			builder.Port = parameters.Port;

			// The password is written only alongside a user name, and a null password becomes an
			// empty string.
			if (!string.IsNullOrEmpty(parameters.UserName))
			{
				builder.Username = parameters.UserName;
				builder.Password = parameters.Password ?? string.Empty;
			}

			builder.Pooling = parameters.UsePooling;
			// Zero or negative pool sizes fall back to 100, the minimum no higher than the maximum,
			// so a default-initialised value never yields an empty pool.
			builder.MaxPoolSize = parameters.MaxPoolSize <= 0 ? _poolSize : parameters.MaxPoolSize;
			builder.MinPoolSize = parameters.MinPoolSize <= 0 ? Math.Min(_poolSize, builder.MaxPoolSize) : parameters.MinPoolSize;
			builder.Encoding = _encoding;
			builder.ClientEncoding = _encoding;
			// Для полноценной работы запросов с пулом соединений ошибку ниже
			// (https://github.com/npgsql/npgsql/issues/364#issuecomment-314067062)
			// нельзя исправить на нашей стороне. Убиваем любую возможность переиспользования соединения.
			builder.ConnectionLifetime = 0;

			return builder.ToString();
		}

		#endregion
	}

	#endregion
}

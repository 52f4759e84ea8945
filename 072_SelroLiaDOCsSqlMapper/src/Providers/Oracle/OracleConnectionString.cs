/*
 * Converts between the library's generic connection-string keys and an Oracle managed-driver
 * connection string. Parse reads the custom keys, strips them, and lets the Oracle builder parse
 * what remains. It then overlays server, user and password and returns the parameters along with a
 * schema name. Build goes the other way: a "host:port/service" server name becomes an explicit TCP
 * descriptor string, and any other name goes through the Oracle builder.
 */
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle
{
	/// <summary>Разбор строки подключения к Oracle.</summary>
	internal static class OracleConnectionString
	{
		public static ConnectionParameters Parse(DbConnectionStringBuilder dbBuilder)
		{
			string serverName = dbBuilder.GetBuilderValue("ServerName");
			string userName = dbBuilder.GetBuilderValue("UserName");
			string databaseName = dbBuilder.GetBuilderValue("DatabaseName");
			string password = dbBuilder.GetBuilderValue("DatabasePassword");

			// The custom keys and Provider are removed so that only the remaining keywords reach
			// the Oracle builder.
			dbBuilder.Remove("Provider");
			dbBuilder.Remove("ServerName");
			dbBuilder.Remove("UserName");
			dbBuilder.Remove("DatabaseName");
			dbBuilder.Remove("DatabasePassword");

			var oraBuilder = new global::Oracle.ManagedDataAccess.Client.OracleConnectionStringBuilder(dbBuilder.ConnectionString);

			// The schema defaults to the User Id already present in the remaining string.
			string schemaName = oraBuilder.UserID;
			if (serverName != null)
			{
				oraBuilder.DataSource = serverName;
			}
			// Without a password, DatabaseName only selects the schema; with one, it becomes the
			// login user, and the schema stays the original User Id.
			if (databaseName != null)
			{
				if (password == null)
				{
					schemaName = databaseName;
				}
				else
				{
					oraBuilder.UserID = databaseName;
				}
			}
			// UserName is a fallback, used only when neither the string nor DatabaseName supplied
			// a User Id.
			if (string.IsNullOrEmpty(oraBuilder.UserID) && !string.IsNullOrEmpty(userName))
			{
				oraBuilder.UserID = userName;
			}
			if (password != null)
			{
				oraBuilder.Password = password;
			}

			return ConnectionStringParameters.Create(DatabaseProviders.Oracle, oraBuilder.UserID, oraBuilder.DataSource,
				oraBuilder.UserID, oraBuilder.Password, oraBuilder.ConnectionString,
				oraBuilder.Pooling, oraBuilder.MinPoolSize, oraBuilder.MaxPoolSize, schemaName);
		}

		public static string Build(ConnectionParameters parameters)
		{
			// Example: "db01:1521/ORCL" splits into db01, 1521 and ORCL and takes the descriptor
			// path; a name lacking either separator uses the builder below.
			if (parameters.ServerName.Contains(':') && parameters.ServerName.Contains('/'))
			{
				var parts = parameters.ServerName.Split(new[] { ':', '/' });

				if (parts.Length >= 3)
				{
					string host = parts[0];
					string port = parts[1];
					string serviceName = parts[2];

					string connectionString =
						$"Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST={host})(PORT={port})))(CONNECT_DATA=(SERVICE_NAME={serviceName})));" +
						$"User Id={parameters.UserName};Password={parameters.Password};";

					if (parameters.UsePooling)
					{
						connectionString +=
							$"Min Pool Size={parameters.MinPoolSize};Max Pool Size={parameters.MaxPoolSize};Incr Pool Size=5;Decr Pool Size=2;" +
							$"Connection Lifetime=0;Connection Timeout=600;";
					}
					else
					{
						connectionString += "Pooling=false;";
					}

					return connectionString;
				}
			}

			var builder = new global::Oracle.ManagedDataAccess.Client.OracleConnectionStringBuilder
			{
				DataSource = parameters.ServerName,
				UserID = parameters.UserName,
				Password = parameters.Password,
				ValidateConnection = true,
				Pooling = parameters.UsePooling
			};
			// Pool sizes are applied only when pooling is enabled.
			if (parameters.UsePooling)
			{
				builder.MinPoolSize = parameters.MinPoolSize;
				builder.MaxPoolSize = parameters.MaxPoolSize;
			}

			return builder.ConnectionString;
		}
	}
}

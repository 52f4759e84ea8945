/*
 * Static helpers that read connection strings through DbConnectionStringBuilder. They fetch the
 * Data Source and Provider values, tell whether the data source is a file and give its extension,
 * dump all keys, and build DatabaseInfo for file sources. Platform and parameter parsing is
 * forwarded to DatabaseFactory, and Prepare copies a user-supplied connection string into a
 * provider builder without the library's own keys.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.SqlMapper.Internal;
using SelroLia.DOCs.SqlMapper.Queries;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public static class ConnectionStringParameters
	{
		public static ConnectionParameters Create(DatabaseProviders databaseProvider, string databaseName, string serverName = null,
			string userName = null, string password = null, string connectionString = null, bool usePooling = false, int minPoolSize = 0, int maxPoolSize = 0, string schemaName = null)
		{
			// The arguments are reordered here: schemaName comes last in Create but third in the
			// constructor.
			return new ConnectionParameters(databaseProvider, databaseName, schemaName, serverName, userName, password, connectionString, usePooling, minPoolSize, maxPoolSize);
		}

		public static ProcessPlatforms ParsePlatform(string connectionString)
		{
			return DatabaseFactory.ParsePlatform(connectionString);
		}

		public static ConnectionParameters ParseConnectionParameters(string connectionString)
		{
			return DatabaseFactory.ParseConnectionParameters(connectionString);
		}

		public static string GetDataSource(string connectionString)
		{
			var builder = new DbConnectionStringBuilder
			{
				ConnectionString = connectionString
			};

			return DatabaseFactory.GetBuilderValue(builder, "Data Source");
		}

		public static string GetFileDataSource(string connectionString)
		{
			var dataSource = GetDataSource(connectionString);

			// && binds before ||, so a value is rejected when it is null, or when it has no
			// extension and does not end with a backslash. "C:\db\shop.sqlite" and the folder
			// "C:\csv\" pass, while "localhost" gives null.
			if (dataSource == null || string.IsNullOrEmpty(Path.GetExtension(dataSource)) && dataSource[dataSource.Length - 1] != '\\')
				return null;

			return dataSource;
		}

		public static string GetFileExtensionDataSource(string connectionString)
		{
			return GetFileExtension(GetDataSource(connectionString));
		}

		public static string GetFileExtension(string filePath)
		{
			if (filePath == null)
				return null;

			var extension = Path.GetExtension(filePath);
			// Path.GetExtension includes the dot, so "Report.XLSX" becomes "xlsx". No extension
			// gives null rather than an empty string.
			if (extension != null && extension.StartsWith('.'))
				extension = extension.Substring(1);

			return string.IsNullOrEmpty(extension) ? null : extension.ToLower();
		}

		public static string GetProvider(string connectionString)
		{
			var builder = new DbConnectionStringBuilder
			{
				ConnectionString = connectionString
			};

			return DatabaseFactory.GetBuilderValue(builder, "Provider");
		}

		public static Dictionary<string, string> GetParameters(string connectionString)
		{
			var builder = new DbConnectionStringBuilder
			{
				ConnectionString = connectionString
			};

			// Keys compare case-insensitively, and a key with a null value is kept with null.
			var dictionary = new Dictionary<string, string>(builder.Count, StringComparer.OrdinalIgnoreCase);
			foreach (var key in builder.Keys)
			{
				dictionary[key.ToString()] = builder[key.ToString()]?.ToString();
			}

			return dictionary;
		}

		public static DatabaseInfo CreateDatabaseInfo(string connectionString)
		{
			var dataSource = GetFileDataSource(connectionString);
			var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(dataSource);
			var fileExtension = GetFileExtensionDataSource(connectionString);
			return new DatabaseInfo(fileNameWithoutExtension, dataSource, fileExtension, true);
		}

		internal static void Prepare(DbConnectionStringBuilder builder, ConnectionParameters parameters)
		{
			// Классические параметры парсятся как обычно. Но некоторые требуют доп обработки
			if (string.IsNullOrEmpty(parameters.ConnectionString))
				return;

			// Parsing into a separate builder lets these keys be removed before anything reaches
			// the target, and Remove on an absent key does nothing. The final assignment replaces
			// whatever connection string the target builder held.
			var parametersBuilder = new DbConnectionStringBuilder
			{
				ConnectionString = parameters.ConnectionString
			};

			parametersBuilder.Remove("Provider");
			parametersBuilder.Remove("ServerName");
			parametersBuilder.Remove("UserName");
			parametersBuilder.Remove("DatabaseName");
			parametersBuilder.Remove("DatabasePassword");

			builder.ConnectionString = parametersBuilder.ConnectionString;
		}
	}
}

/*
 * Holds the settings for opening a database connection: provider, server, credentials and pooling,
 * plus options for file sources such as a header row, delimiter and text encoding. Setting
 * ServerName also derives FileExtension, which the extension class uses to pick a default
 * delimiter. Several getters return fallbacks in place of null.
 */
using System;
using System.IO;
using System.Text;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public sealed class ConnectionParameters
	{
		private string _serverName;
		private string _applicationName;
		private Encoding _encoding;

		public bool ColumnNamesInFirstRow { get; set; } = true;
		public bool CanUseBulk { get; set; } = true;
		public string ConnectionString { get; set; }
		public DatabaseProviders DatabaseProvider { get; }
		public string Provider { get; set; }
		public string DatabaseName { get; set; }
		public string SchemaName { get; set; }

		public string ServerName
		{
			get => _serverName;
			set
			{
				_serverName = value;
				// Only a dot at index 2 or later counts. "data.CSV" (dot at 4) sets FileExtension
				// to "csv", while null, a name with no dot, or ".csv" leave FileExtension
				// unchanged.
				if (value == null || value.IndexOf('.') <= 1)
					return;

				FileExtension = Path.GetExtension(value)
						  .TrimStart('.')
						  .ToLower();
			}
		}

		public int Port { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }

		public string ApplicationName
		{
			get => _applicationName ?? nameof(SqlMapper);
			// Empty strings are stored as null, so the getter falls back to "SqlMapper".
			set => _applicationName = string.IsNullOrEmpty(value) ? null : value;
		}

		public bool UsePooling { get; set; }
		public int MinPoolSize { get; set; }
		public int MaxPoolSize { get; set; }
		public bool CreateNewDatabase { get; set; }
		public string FileExtension { get; internal set; }
		public string Delimiter { get; set; }

		public Encoding Encoding
		{
			get => _encoding ?? Encoding.UTF8;
			set => _encoding = value;
		}

		internal ConnectionParameters(DatabaseProviders databaseProvider, string databaseName, string schemaName, string serverName, string userName, string password,
			string connectionString, bool usePooling, int minPoolSize, int maxPoolSize)
		{
			DatabaseProvider = databaseProvider;
			DatabaseName = databaseName;
			SchemaName = schemaName;
			ServerName = serverName;
			UserName = userName;
			Password = password;
			ConnectionString = connectionString;
			UsePooling = usePooling;
			MinPoolSize = minPoolSize;
			MaxPoolSize = maxPoolSize;
		}

		public override string ToString() => DatabaseName;
	}

	public static class ConnectionParametersExtensions
	{
		/// <summary>
		/// An explicit Delimiter always wins. Otherwise "txt" gets a tab, and any other extension,
		/// or none, gets a comma.
		/// </summary>
		public static string GetDelimeter(this ConnectionParameters parameters) => parameters.Delimiter ?? (parameters.FileExtension == "txt" ? "\t" : ",");
	}
}

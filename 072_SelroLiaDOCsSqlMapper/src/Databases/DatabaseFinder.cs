/*
 * Maps each supported database provider to a finder that lists server, database and schema names;
 * callers obtain one through Get and call its abstract methods, which each provider implements.
 * The shared helpers first open the given connection and wrap any open failure in an
 * InvalidOperationException. They then read names either from a schema collection, filtered and
 * sorted, or from a provider-supplied query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Providers.Oracle;
using SelroLia.DOCs.SqlMapper.Providers.PostgreSql;
using SelroLia.DOCs.SqlMapper.Providers.SqlServer;

namespace SelroLia.DOCs.SqlMapper.Databases
{
	public abstract class DatabaseFinder
	{
		/// <summary>
		/// One finder instance per provider, built once when the type initializes and shared by
		/// every caller.
		/// </summary>
		private static readonly Dictionary<DatabaseProviders, DatabaseFinder> _finders = new Dictionary<DatabaseProviders, DatabaseFinder>
		{
			{ DatabaseProviders.SqlServer, new SqlServerFinder() },
			{ DatabaseProviders.PostgreSql, new PostgreSqlFinder() },
			{ DatabaseProviders.Oracle, new OracleFinder() }
		};

		/// <summary>
		/// A provider with no entry yields null rather than an exception, so callers must check the
		/// result.
		/// </summary>
		public static DatabaseFinder Get(DatabaseProviders provider) =>
			_finders.TryGetValue(provider, out DatabaseFinder finder) ? finder : null;

		public abstract IReadOnlyCollection<string> GetServerNames(bool useMachineName = false);
		public abstract IReadOnlyCollection<string> GetDatabaseNames(string serverName, string userName, string password);
		public abstract IReadOnlyCollection<string> GetSchemaNames(string serverName, string userName, string password, string databaseName);
		protected abstract string GetSchemaNamesQuery();

		protected static IReadOnlyCollection<string> GetDatabaseNames(
			DbConnection connection, HashSet<string> systemDatabases, string collectionName = "Databases"
		)
		{
			// An open failure is rethrown with the data source in the message and the
			// original error as the inner exception.
			try { connection.Open(); }
			catch (Exception ex) { throw new InvalidOperationException("Could not open connection to data source: " + connection.DataSource, ex); }
			var table = connection.GetSchema(collectionName);

			var list = new List<string>();
			foreach (DataRow row in table.Rows)
			{
				// The database name is taken from the row's first column, which is cast to string.
				var databaseName = (string)row[0];
				// The set's own comparer decides which names count as system databases and are
				// skipped.
				if (!systemDatabases.Contains(databaseName)) list.Add(databaseName);
			}
			// Sorted with the default string comparer before returning.
			list.Sort();
			return list;
		}

		protected IReadOnlyCollection<string> GetSchemaNames(DbConnection connection)
		{
			var names = new List<string>();

			try { connection.Open(); }
			catch (Exception ex) { throw new InvalidOperationException("Could not open connection to data source: " + connection.DataSource, ex); }
			// The query comes from the derived class and must return a column named schema_name;
			// rows are added in the order the query returns them, unsorted.
			var query = GetSchemaNamesQuery();

			using (var command = connection.CreateCommand())
			{
				command.CommandText = query;
				using (var reader = command.ExecuteReader())
					while (reader.Read()) names.Add(reader["schema_name"].ToString());
			}

			return names;
		}
	}
}

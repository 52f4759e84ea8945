/*
 * Describes an Oracle server's capabilities and limits to the query layer. The builder opens a
 * session, reads the banner lines from v$version and parses a four-part version from them. It
 * passes that version and the resolved schema to the details object. Multi-row changes are enabled
 * only when the major version is 12 or above; the other capabilities are constants.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.Providers.Oracle
{
	/// <summary>Детализрованное описание базы данных Oracle.</summary>
	internal sealed class OracleDatabaseDetails : DatabaseDetails
	{
		readonly string _schemaName;
		readonly bool _supportMultiChanging;

		public OracleDatabaseDetails(Version version, string schemaName) : base(version)
		{
			_schemaName = schemaName;
			// A null version, meaning no banner could be parsed, turns multi-row changes off.
			_supportMultiChanging = version != null && version.Major >= 12;
			//12c or newer
		}

		public override string SchemaName { get { return _schemaName; } }
		/// <summary>
		/// Oracle accepts at most 1000 expressions in an IN list.
		/// </summary>
		public override int MaxInListItems { get { return 1000; } }
		public override bool SupportMultiChanging { get { return _supportMultiChanging; } }
		public override int MaxRowsPerChanging { get { return 1000; } } // Ограничение 1000 строк на INSERT/UPDATE/DELETE
		public override bool LikeEscaping { get { return true; } }
		public override bool TableEndsEmptyRows { get { return false; } }
		public override bool SupportComments { get { return true; } }
		public override bool SupportOffset { get { return true; } }
		public override bool SupportRowNumber { get { return true; } }
		public override bool SupportViews { get { return true; } }
		public override bool SupportIndexes { get { return true; } }
	}

	/// <summary>Класс, создающий экземпляр класса Oracle.OracleDatabaseDetails.</summary>
	internal static class OracleDatabaseDetailsBuilder
	{
		public static DatabaseDetails Create(ConnectionParameters parameters, QueryExecutor executor)
		{
			var version = ReadVersion(executor);

			string schemaName = string.IsNullOrEmpty(parameters.SchemaName) ? parameters.DatabaseName : parameters.SchemaName;
			return new OracleDatabaseDetails(version, schemaName);
		}

		private static Version ReadVersion(QueryExecutor executor)
		{
			const string versionQuery = "SELECT BANNER FROM v$version";

			DbDataReader reader = null;

			try
			{
				// The session is opened before the reader and closed in finally, so the connection
				// is released even on an early return or an exception.
				executor.BeginSession();
				reader = executor.ExecuteReader(versionQuery, (SqlContext)null, 0, (QueryLog)null, CommandBehavior.Default);

				while (reader.Read())
				{
					var parts = reader.GetString(0).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

					foreach (var part in parts)
					{
						if (part.All(c => char.IsDigit(c) || c == '.'))
						{
							var subParts = part.Split('.');
							// Tokens such as "11.2" with fewer than four parts are skipped, and
							// the search moves on through the later banner lines.
							if (subParts.Length >= 4)
							{
								return new Version
								(
									int.Parse(subParts[0]),
									int.Parse(subParts[1]),
									int.Parse(subParts[2]),
									int.Parse(subParts[3])
								);
							}
						}
					}
				}

				return null;
			}
			finally
			{
				// The reader is null if ExecuteReader threw, hence the null-conditional dispose.
				reader?.Dispose();
				executor.EndSession();
			}
		}
	}
}

/*
 * Loads trigger-fed Oracle sequences into SequencesCache. OracleReadAllSequencesInfoToCache
 * accepts only Oracle gateways and clears both caches. In one session it first fills
 * TablePrimaryKeysCache, then runs the all-sequences query from SequencesOracle.
 * OracleReadFullSequenceInfo turns each row into a Sequence and uses the primary-key cache to flag
 * key columns, so that cache must be filled before any rows are read.
 */
using System;
using System.Data;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.Sequences
{
	static class SequencesOracleReader
	{
		#region ReadAllSequencesInfoToCache

		[DatabasePlatform(DatabaseEngine.Oracle11g_Plus)]
		// читает информацию о сиквенсах в кэш
		internal static void OracleReadAllSequencesInfoToCache(DatabaseGateway database)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (!database.Features.IsSupported_Sequences)
				throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

			var databaseEngine = database.DatabaseServer;

			switch (databaseEngine)
			{
				case DatabaseServerType.Oracle:
					{
						break;
					}
				default:
					{
						throw new PlatformNotSupportedException(databaseEngine.EnumToString());
					}
			}

			// Both caches are cleared before loading, so if a later step throws they stay empty or
			// partly filled.
			TablePrimaryKeysCache.Instance.Clear();
			SequencesCache.Clear();

			using (database.CreateSession())
			{
				// This must run before the sequence query, because OracleReadFullSequenceInfo asks
				// TablePrimaryKeysCache whether each column is a primary key.
				new PrimaryKeysInfoReader().LoadAllTablesPrimaryKeys(database, TablePrimaryKeysCache.Instance);
				var command = SequencesOracle.GetReadAllSequenceInfoSql(database);

				var query = new RawQuery(database, command, true);
				using (DbDataReader rdr = query.ExecuteReader())
				{
					while (rdr.Read())
					{
						Sequence seq = OracleReadFullSequenceInfo(database, rdr);
						SequencesCache.AddSequenceToCache(database.Schema, databaseEngine, seq);
					}
				}
			}
		}

		[DatabasePlatform(DatabaseEngine.Oracle11g_Plus)]
		internal static Sequence OracleReadFullSequenceInfo(DatabaseGateway database, DbDataReader reader)
		{
			string schema = database.Schema;
			DatabaseServerType dataBaseEngine = database.DatabaseServer;
			// Indexes 0 to 6 follow the select list of _readAllSequencesInfo; the first seven
			// columns of the lagged query have the same layout.
			string sequenceName = reader.GetString(0);
			string tableName = reader.GetString(1);
			string columnName = reader.GetString(2);
			decimal minValue = reader.GetDecimal(3);
			decimal maxValue = reader.GetDecimal(4);
			decimal incrementValue = reader.GetDecimal(5);
			decimal lastNumber = reader.GetDecimal(6);

			var isPrimaryColumn = TablePrimaryKeysCache.Instance.IsPrimaryKeyColumn(database, tableName, columnName);

			var tableSequences = SequencesCache.GetOrAddTableSequences(schema, dataBaseEngine, tableName);

			// When TryAddTableSequence returns true, its out Sequence is returned and no new
			// object is built. Otherwise a Sequence is made from the row and added to the table's
			// set.
			if (SequencesCache.TryAddTableSequence(tableSequences, tableName, columnName, isPrimaryColumn, out Sequence sequence))
				return sequence;

			// Each decimal goes through ValuesHelper.GetInt64Value. The second argument is 1 for
			// minimum and step, and long.MaxValue for maximum and last number.
			var newSequence = new Sequence(sequenceName, ValuesHelper.GetInt64Value(minValue, 1L), ValuesHelper.GetInt64Value(maxValue, long.MaxValue), ValuesHelper.GetInt64Value(incrementValue, 1L), ValuesHelper.GetInt64Value(lastNumber, long.MaxValue), tableName, columnName, isPrimaryColumn);

			tableSequences.Add(newSequence, isPrimaryColumn);

			return newSequence;
		}


		#endregion
	}
}

/*
 * Resets sequences from the highest value already stored in their columns, and keeps Oracle
 * sequences and their insert triggers in step when a table is renamed. Resets need both sequence
 * and reset support in the gateway's Features, and they get sequence data from SequencesCache or
 * SequencesInfoReader. The Oracle rename path first checks that the column and the old sequence
 * exist. It then renames the sequence, drops triggers under both old and new names, and creates a
 * fresh before-insert trigger bound to the renamed sequence.
 */
namespace SelroLia.DOCs.Database.Sequences
{
	using System;

	using Caches;

	using ChangingData;

	using Common;
	using Common.Extensions;

	using Extensions;

	using NLog.Extensions;

	using Oracle;

	using Select;

	using Structure;

	using static Oracle.OracleExistQueries;

	public static class SequencesManager
	{
		/// <summary>
		/// Returns false when no sequence info is found for the table. Otherwise the result comes
		/// from TableSequences.ResetAllSequences.
		/// </summary>
		internal static bool ResetTableSequence(DatabaseGateway database, string tableName, bool forceCalculation = false)
		{
			if (database == null)
			{
				throw new ArgumentNullException(nameof(database));
			}

			if (string.IsNullOrEmpty(tableName))
			{
				throw new ArgumentNullException(nameof(tableName));
			}

			if (!database.Features.IsSupported_Sequences)
			{
				throw new NotSupportedException("Sequences not supported");
			}

			if (!database.Features.IsSupported_SequencesReset)
			{
				throw new NotSupportedException("Reset sequences not supported");
			}

			TableSequences tableSequences = SequencesInfoReader.GetTableSequences(database, tableName);
			if (tableSequences == null)
			{
				return false;
			}

			return tableSequences.ResetAllSequences(database, forceCalculation);
		}

		public static bool ResetSequence(DatabaseGateway database, string sequenceName)
		{
			if (database == null)
			{
				throw new ArgumentNullException(nameof(database));
			}

			// An empty name returns false before the feature checks, so it never raises
			// NotSupportedException.
			if (string.IsNullOrEmpty(sequenceName))
			{
				return false;
			}

			if (!database.Features.IsSupported_Sequences)
			{
				throw new NotSupportedException("Sequences are not supported");
			}

			if (!database.Features.IsSupported_SequencesReset)
			{
				throw new NotSupportedException("Reset sequences are not supported");
			}

			// The cache is tried first. On a miss the sequence is read from the database, and this
			// path does not add it to the cache.
			Sequence sequenceInfo = SequencesCache.TryGetSequence(sequenceName) ?? SequencesInfoReader.ReadSequenceInfo(database, sequenceName);

			if (sequenceInfo == null)
			{
				return false;
			}

			return ResetSequence(database, sequenceInfo);
		}

		internal static bool ResetSequence(DatabaseGateway database, SequenceInfo sequence, bool forceCalculation = false)
		{
			if (database == null)
			{
				throw new ArgumentNullException(nameof(database));
			}

			if (sequence == null)
			{
				throw new ArgumentNullException(nameof(sequence));
			}

			if (!database.Features.IsSupported_Sequences)
			{
				throw new NotSupportedException("Sequences not supported");
			}

			if (!database.Features.IsSupported_SequencesReset)
			{
				throw new NotSupportedException("Reset sequences not supported");
			}

			// A stored maximum of 1 or less is treated as not yet computed and is recalculated
			// with reset, so it becomes the column maximum plus one. A column holding values up to
			// 41 gives 42.
			if ((sequence.MaxColumnValue <= 1L) || forceCalculation)
			{
				SequencesInfoReader.CalcMaxColumnValues(database, new[] { sequence }, true);
			}

			// A value of 1 or less means no table value raised it, so no reset statement is run
			// and false is returned.
			if (sequence.MaxColumnValue <= 1L)
			{
				return false;
			}

			ResetSequenceQueryBuilder queryResetSequence = ResetSequenceQueryBuilder.Create(
				database,
				sequence.Name,
				sequence.MaxColumnValue,
				sequence.Increment,
				1,
				true);

			// Logs the name, LastValue and the built statement before running it; failures from
			// ExecuteNonQuery propagate to the caller.
			NLogHelper.Log.Debug($"{sequence.Name}: {sequence.LastValue} {queryResetSequence}");
			queryResetSequence.ExecuteNonQuery();

			return true;
		}

		/// <summary>
		/// Handles two sequences. The Id column's uses prefix SQ_ and a primary-key trigger; the
		/// Identity column's uses prefix SQI_ and a non-primary-key trigger. Other platforms return
		/// without doing anything.
		/// </summary>
		public static void RenameOracleSequences(DatabaseGateway database, string newTableName, string existentTableName)
		{
			if (database.DatabaseServer != DatabaseServerType.Oracle)
			{
				return;
			}

			DatabaseNaming naming = database.Naming;
			RenameOracleSequenceForField(
				database,
				newTableName,
				existentTableName,
				naming.GetFieldName(SystemFields.Id),
				true,
				"SQ_");

			RenameOracleSequenceForField(
				database,
				newTableName,
				existentTableName,
				naming.GetFieldName(SystemFields.Identity),
				false,
				"SQI_");
		}

		public static void RenameOracleSequenceForField(DatabaseGateway database, string newTableName, string existentTableName, string fieldName, bool isPrimaryKey, string prefix)
		{
			DatabaseServerType platform = database.DatabaseServer;
			if (platform != DatabaseServerType.Oracle)
			{
				return;
			}

			string schema = database.Schema;
			DatabaseNaming naming = database.Naming;
			Version serverVersion = database.ServerVersion;

			string nameWithoutSchema = naming.GetTableNameOnly(newTableName);
			// Each check that finds nothing to rename returns quietly: either the field is missing
			// on the new table, or the exists query does not return 1 for the old table's
			// generated sequence name.
			if (!TableColumnsExistCache.Instance.CheckColumnExists(database, nameWithoutSchema, fieldName))
			{
				return;
			}

			string previousNameWithoutSchema = naming.GetTableNameOnly(existentTableName);

			string prevSequenceName = DbSystemObjectsNameFactory.GenerateSequenceName(schema, platform, serverVersion, previousNameWithoutSchema, prefix);
			if (GetSequenceExistsSql(database, prevSequenceName).ExecuteScalar<int>() != 1)
			{
				return;
			}

			string sequenceName = DbSystemObjectsNameFactory.GenerateSequenceName(schema, platform, serverVersion, nameWithoutSchema, prefix);

			// Renaming comes first so the recreated trigger can bind to the new sequence name. The
			// old table name and the same field are passed along so triggers under the old table
			// name are dropped too.
			database.ExecuteNonQuery($"RENAME {prevSequenceName} TO {sequenceName}");

			RecreateOracleSequenceTrigger(database, newTableName, fieldName, isPrimaryKey, prefix, false, existentTableName, fieldName);
		}

		/// <summary>
		/// Throws for non-Oracle platforms, unlike the rename methods, which return silently. It
		/// drops triggers in both naming styles with TryExecuteNonQuery, first for the previous
		/// table and field when both are given, then for the current ones. Only then does it run
		/// the trigger SQL from OracleIdentityTriggerQueryBuilder with ExecuteNonQuery.
		/// </summary>
		public static void RecreateOracleSequenceTrigger(
			DatabaseGateway database,
			string tableName,
			string fieldName,
			bool isPrimaryKey,
			string prefix,
			bool checkSequenceExistence,
			string prevTableName = null,
			string prevFieldName = null)
		{
			DatabaseServerType platform = database.DatabaseServer;
			if (platform != DatabaseServerType.Oracle)
			{
				throw new PlatformNotSupportedException(platform.EnumToString());
			}

			DatabaseNaming naming = database.Naming;
			Version serverVersion = database.ServerVersion;
			string schema = database.Schema;

			string nameWithoutSchema = naming.GetTableNameOnly(tableName);
			string sequenceName = DbSystemObjectsNameFactory.GenerateSequenceName(schema, platform, serverVersion, nameWithoutSchema, prefix);
			// With checkSequenceExistence, a missing sequence ends the call before any trigger is
			// dropped, so existing triggers stay in place.
			if (checkSequenceExistence && (GetSequenceExistsSql(database, sequenceName).ExecuteScalar<int>() != 1))
			{
				return;
			}

			if ((prevTableName != null) && (prevFieldName != null))
			{
				CreateDropTriggerQuery(database, prevTableName, prevFieldName, isPrimaryKey, false)
					.SetQueryName("A98F493A-0E7F-459D-83A7-B293A60FD787")
					.TryExecuteNonQuery();

				CreateDropTriggerQuery(database, prevTableName, prevFieldName, isPrimaryKey, true)
					.SetQueryName("B28AA9A5-E6DA-4A84-A219-3C6B4D81CFBF")
					.TryExecuteNonQuery();
			}

			CreateDropTriggerQuery(database, tableName, fieldName, isPrimaryKey, false)
				.SetQueryName("CD5F9F8B-1BF7-4D92-94C0-09D7FC91691C")
				.TryExecuteNonQuery();

			CreateDropTriggerQuery(database, tableName, fieldName, isPrimaryKey, true)
				.SetQueryName("DFAEDC1A-1771-46B5-95D4-73B00DC57334")
				.TryExecuteNonQuery();

			string triggerSql = OracleIdentityTriggerQueryBuilder.Build(database, nameWithoutSchema, fieldName, sequenceName);

			new RawQuery(database, triggerSql, true)
				.SetQueryName("EC0825BB8-88AB-403F-84CB-A6854A786047")
				.ExecuteNonQuery();
		}

		/// <summary>
		/// Builds, but does not run, a DROP TRIGGER for one of two naming styles. With old, the
		/// base name is the bare table name, plus "!" and the bare field name for non-primary-key
		/// fields, passed to GenerateBiTriggerName with prefix BI_. Table ORDERS and field IDENTITY
		/// give ORDERS!IDENTITY as the base. Otherwise the name comes from
		/// CreateBeforeInsertTriggerName.
		/// </summary>
		private static RawQuery CreateDropTriggerQuery(DatabaseGateway database, string tableName, string fieldName, bool isPrimaryKey, bool old)
		{
			DatabaseServerType platform = database.DatabaseServer;
			if (platform != DatabaseServerType.Oracle)
			{
				throw new PlatformNotSupportedException(platform.EnumToString());
			}

			string triggerName;
			DatabaseNaming naming = database.Naming;
			if (old)
			{
				triggerName = naming.GetTableNameOnly(tableName);

				if (!isPrimaryKey)
				{
					triggerName += "!" + naming.GetTableNameOnly(fieldName);
				}

				triggerName = DbSystemObjectsNameFactory.GenerateBiTriggerName(database.Schema, platform, database.ServerVersion, triggerName, "BI_");
			}
			else
			{
				triggerName = OracleIdentityTriggerQueryBuilder.CreateBeforeInsertTriggerName(database, tableName, fieldName);
			}

			// The trigger name is qualified through naming.GetTableName before it is placed in the
			// statement.
			return new RawQuery(database, "DROP TRIGGER " + naming.GetTableName(triggerName), true);
		}
	}
}

/*
 * Builds server-specific read queries over sequences and runs the statements that create a table's
 * sequence and bind it to a column. Every read method goes through Build, which checks the gateway
 * and the sequence feature flag, picks one of three SQL-text delegates by server type and wraps
 * the text in a RawQuery. The creation methods run their statements at once through the gateway.
 * AttachSequenceToTableColumn then empties the table's SequencesCache entry and, for a recreated
 * table, calls SequencesManager.ResetSequence.
 */
namespace SelroLia.DOCs.Database.Sequences
{
	using System;

	using Caches;
	using Common;
	using Select;
	using Structure;

	/// <summary>
	/// Запросы к последовательностям сервера (текст запросов - в SequencesMsSql, SequencesPostgreSql,
	/// SequencesOracle) и создание последовательностей таблиц с привязкой к столбцам.
	/// Запросы чтения возвращают null, если сервер не поддерживает последовательности.
	/// </summary>
	public static class SequencesBuilder
	{
		#region Чтение

		public static Query BuildGetAllSequenceNamesQuery(DatabaseGateway database)
			=> Build(database, SequencesMsSql.GetFindAllSequenceSql, SequencesPostgreSql.GetFindAllSequenceSql, SequencesOracle.GetFindAllSequenceSql);

		public static Query BuildGetLaggedSequenceNamesQuery(DatabaseGateway database)
			=> Build(database, SequencesMsSql.GetFindLaggedSequencesSql, SequencesPostgreSql.GetFindLaggedSequencesSql, SequencesOracle.GetFindLaggedSequencesSql);

		public static Query BuildGetTableSequencesQuery(DatabaseGateway database, string tableName)
			=> Build(database,
				d => SequencesMsSql.GetFindTableSequencesSql(d, tableName),
				d => SequencesPostgreSql.GetFindTableSequencesSql(d, tableName),
				d => SequencesOracle.GetFindTableSequencesSql(d, tableName));

		public static Query BuildReadSequenceInfoQuery(DatabaseGateway database, string sequenceName)
			=> Build(database,
				d => SequencesMsSql.GetReadSequenceInfoSql(d, sequenceName),
				d => SequencesPostgreSql.GetReadSequenceInfoSql(d, sequenceName),
				d => SequencesOracle.GetReadSequenceInfoSql(d, sequenceName));

		public static Query BuildReadSequenceTablesQuery(DatabaseGateway database, string sequenceName)
			=> Build(database,
				d => SequencesMsSql.GetReadSequenceTablesSql(d, sequenceName),
				d => SequencesPostgreSql.GetReadSequenceTablesSql(d, sequenceName),
				d => SequencesOracle.GetReadSequenceTablesSql(d, sequenceName));

		/// <summary>
		/// Delegates come in the order SQL Server, PostgreSQL, Oracle. Sequences.GetPlatformSql
		/// uses a different order, so a new caller must keep the argument positions straight. Only
		/// the delegate for the gateway's own server is invoked.
		/// </summary>
		private static Query Build(DatabaseGateway database,
			Func<DatabaseGateway, string> msSql, Func<DatabaseGateway, string> postgreSql, Func<DatabaseGateway, string> oracle)
		{
			ArgumentsValidator.CheckArguments(database);

			if (!database.Features.IsSupported_Sequences)
				return null;

			string sql;
			switch (database.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					sql = msSql(database);
					break;
				case DatabaseServerType.PostgreSql:
					sql = postgreSql(database);
					break;
				case DatabaseServerType.Oracle:
					sql = oracle(database);
					break;
				// A server type outside the three handled here yields null even when the feature
				// flag reports sequence support, so callers get the same result as for an
				// unsupported server.
				default:
					return null;
			}

			return new RawQuery(database, sql);
		}

		#endregion

		#region Создание

		/// <summary>
		/// Создает последовательность таблицы (если имя не задано - по имени таблицы, см.
		/// <see cref="DatabaseNaming.GetSequenceName"/>) и возвращает ее имя; если сервер не
		/// поддерживает последовательности, возвращает null.
		/// </summary>
		public static string CreateTableSequence(DatabaseGateway database, string tableName, string sequenceName,
			long minValue, long maxValue, long startValue, long increment, int cacheSize, bool isCycled, bool isBigInt, bool checkExistence)
		{
			ArgumentsValidator.CheckArguments(database);
			// The table name is checked before the feature flag, so a blank name throws even on
			// servers that would otherwise get null.
			if (string.IsNullOrWhiteSpace(tableName))
				throw new ArgumentNullException(nameof(tableName));

			if (!database.Features.IsSupported_Sequences)
				return null;

			// The method returns this result of GetSequenceName, so a caller that passed no
			// sequence name learns the derived name from the return value.
			string name = database.Naming.GetSequenceName(tableName, sequenceName);

			CreateSequenceQueryBuilder
				.Create(database, name, minValue, maxValue, startValue, increment, cacheSize, isCycled, isBigInt, checkExistence)
				.ExecuteNonQuery();

			return name;
		}

		/// <summary>
		/// Целочисленная последовательность таблицы с параметрами по умолчанию.
		/// </summary>
		public static string CreateTableIntSequence(DatabaseGateway database, string tableName, string sequenceName)
		{
			// Passes isBigInt as false and checkExistence as true, and takes every limit, the
			// cache size and cycling from CreateSequenceQueryBuilder's defaults.
			return CreateTableSequence(database, tableName, sequenceName,
				CreateSequenceQueryBuilder.DefaultMinValue, CreateSequenceQueryBuilder.DefaultMaxValue, CreateSequenceQueryBuilder.DefaultStartValue,
				CreateSequenceQueryBuilder.DefaultIncrement, CreateSequenceQueryBuilder.DefaultCacheSize,
				CreateSequenceQueryBuilder.IsCycledDefaultValue, false, true);
		}

		/// <summary>
		/// Делает следующее значение последовательности значением столбца по умолчанию. Если таблица
		/// создана заново (<paramref name="recreateTable"/>), последовательность переводится за
		/// наибольшее значение столбцов, которые она заполняет.
		/// </summary>
		public static void AttachSequenceToTableColumn(DatabaseGateway database, string tableName, string columnName, string sequenceName, bool recreateTable)
		{
			ArgumentsValidator.CheckArguments(database);
			if (string.IsNullOrWhiteSpace(tableName))
				throw new ArgumentNullException(nameof(tableName));
			if (string.IsNullOrWhiteSpace(columnName))
				throw new ArgumentNullException(nameof(columnName));
			if (string.IsNullOrWhiteSpace(sequenceName))
				throw new ArgumentNullException(nameof(sequenceName));

			// The read queries and CreateTableSequence return null on such servers, but attaching
			// throws.
			if (!database.Features.IsSupported_Sequences)
				throw new NotSupportedException("Sequences not supported");

			string table = database.GetTableName(tableName);
			string column = database.GetFieldName(columnName);
			// The sequence name is qualified with GetTableName, as the table name is, and that
			// qualified form goes into the default expression.
			string sequence = database.GetTableName(sequenceName);

			switch (database.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					// The default constraint gets its own name: if GetTableNameOnly gives Docs and
					// GetFieldNameOnly gives Id, the text passed to GetConstraintName is
					// DF_Docs_Id.
					string constraint = database.GetConstraintName("DF_" + database.GetTableNameOnly(tableName) + "_" + database.GetFieldNameOnly(columnName));
					database.ExecuteNonQuery($"ALTER TABLE {table} ADD CONSTRAINT {constraint} DEFAULT ({SqlFieldDefinition.GetDefaultSequenceValue(sequence)}) FOR {column}");
					break;
				case DatabaseServerType.PostgreSql:
					database.ExecuteNonQuery($"ALTER TABLE {table} ALTER COLUMN {column} SET DEFAULT {PostgreSqlFieldDefinition.GetDefaultSequenceValue(sequence)}");
					// OWNED BY ties the sequence to the column, so PostgreSQL drops the sequence
					// together with the column or its table.
					database.ExecuteNonQuery($"ALTER SEQUENCE {sequence} OWNED BY {table}.{column}");
					break;
				case DatabaseServerType.Oracle:
					database.ExecuteNonQuery($"ALTER TABLE {table} MODIFY ({column} DEFAULT {OracleFieldDefinition.GetDefaultSequenceValue(sequence)})");
					break;
				default:
					// This case is reached only when the feature flag is set for a server other
					// than the three handled here.
					throw new PlatformNotSupportedException(database.DatabaseServer.ToString());
			}

			// привязка меняет состав таблиц последовательности: кэш перечитывается при следующем обращении
			SequencesCache.AddEmptySequenceInfo(database.Schema, database.DatabaseServer, database.GetTableNameOnly(tableName), false);

			// Runs after the cache entry is emptied and receives sequenceName as the caller gave
			// it, not the qualified form.
			if (recreateTable)
				SequencesManager.ResetSequence(database, sequenceName);
		}

		/// <summary>
		/// Разрешает (или запрещает) явную запись значений в столбец IDENTITY таблицы SQL Server;
		/// на других серверах ничего не делает.
		/// </summary>
		public static void SetSqlServerIdentityInsert(DatabaseGateway database, string tableName, bool isInsertOn)
		{
			ArgumentsValidator.CheckArguments(database);

			// The gateway is checked before the server type, so a null gateway throws on every
			// server. tableName is not checked here.
			if (database.DatabaseServer != DatabaseServerType.SqlServer)
				return;

			database.ExecuteNonQuery(SequencesMsSql.GetIdentityInsertSql(database, tableName, isInsertOn));
		}

		#endregion
	}
}

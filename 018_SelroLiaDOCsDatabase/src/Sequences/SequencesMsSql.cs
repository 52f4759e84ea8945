/*
 * Builds T-SQL text for SQL Server sequences: listing a schema's sequences, finding sequences a
 * table depends on, reading a sequence's bounds and current value, listing the columns whose
 * defaults draw from a sequence, fetching one next value or a reserved block of values, and
 * toggling IDENTITY_INSERT. Each builder first passes the gateway to ArgumentsValidator, and every
 * builder except the identity-insert one throws PlatformNotSupportedException when the gateway's
 * features report no sequence support. Names are reduced or bracketed through MsSqlExtensions and
 * substituted into constant templates with string.Format. The caller executes the returned text.
 */
using System;

namespace SelroLia.DOCs.Database.Sequences
{
	/// <summary>
	///   Предоставляет доступ к MS SQL сиквенсам.
	/// </summary>
	static class SequencesMsSql
	{
		/// <summary>
		/// {0} is compared as a string literal with SCHEMA_NAME, so it must be the bare schema name
		/// without brackets.
		/// </summary>
		private const string _findAllSequenceSql =
			"SELECT seq.name " +
			"FROM sys.sequences AS seq " +
			"WHERE SCHEMA_NAME(seq.schema_id) = '{0}'";

		/// <summary>
		/// Returns each sequence referenced by an object whose parent object's name equals {0}; the
		/// filter compares only that name, not its schema.
		/// </summary>
		private const string _findTableSequenceSql =
			// определения последовательности
			"SELECT s.name " +
			// список сиквенсов
			"FROM sys.sequences s " +
			// список сущностей, зависящих от сиквенсов
			"CROSS APPLY sys.dm_sql_referencing_entities(OBJECT_SCHEMA_NAME(s.object_id) + '.' + s.name, 'OBJECT') r " +
			// привязка сущностей к конкретным объектам (триггерам, таблицам и тд)
			"JOIN sys.objects o  ON o.object_id = r.referencing_id  " +
			// условие поиска
			"WHERE OBJECT_NAME(o.parent_object_id) = '{0}' ";

		/// <summary>
		/// All numeric columns are converted to bigint, so the reader gets one type whatever type
		/// the sequence was declared with.
		/// </summary>
		private const string _readSequenceInfoSql =
			"SELECT [name], " +
			"CONVERT(bigint, s.minimum_value) [Min], CONVERT(bigint, s.maximum_value) [Max], " +
			"CONVERT(bigint, s.increment) [Inc], CONVERT(bigint, s.current_value) [Val] " +
			"FROM sys.sequences s " +
			"WHERE s.name = '{0}'";

		/// <summary>
		/// The join through sys.default_constraints keeps only references made by column defaults,
		/// so objects that reference the sequence in other ways, such as triggers, are not
		/// returned.
		/// </summary>
		private const string _readSequenceTables =
			"SELECT OBJECT_NAME(o.parent_object_id) AS [Table], c.name [Column] " +
			"FROM sys.sequences s  " +
			"CROSS APPLY sys.dm_sql_referencing_entities(OBJECT_SCHEMA_NAME(s.object_id) + '.' + s.name, 'OBJECT') r  " +
			"JOIN sys.objects o ON o.object_id = r.referencing_id  " +
			"JOIN sys.default_constraints dc ON r.referencing_id = dc.object_id  " +
			"JOIN sys.columns c ON c.object_id = dc.parent_object_id AND c.column_id = dc.parent_column_id  " +
			"WHERE s.name = '{0}'";

		/// <summary>
		/// {0} is the schema and {1} the bracketed sequence name; every execution advances the
		/// sequence by one step.
		/// </summary>
		private const string _readNextSequenceValue =
			"SELECT CONVERT(bigint, NEXT VALUE FOR {0}.{1}) AS [value]";

		/// <summary>
		/// Reserves {0} values with sp_sequence_get_range, then a recursive CTE lists them from the
		/// first to the last value by the increment. Example: a count of 3, a first value of 10 and
		/// an increment of 5 give a last value of 20 and the rows 10, 15 and 20. The two stop
		/// conditions cover both positive and negative increments. Each recursion adds one row, so
		/// listing N values needs N−1 levels within the {2} limit.
		/// </summary>
		private static readonly string _readSequenceValuesRange =
			// резервирование диапазона значений последовательности
			"DECLARE @itemsInRange int = {0}; " +
			"DECLARE @firstSequenceValue SQL_VARIANT, @lastSequenceValue sql_variant, @sequenceIncrement sql_variant; " +
			"EXEC sys.sp_sequence_get_range @sequence_name = N'{1}', " +
			" @range_size = @itemsInRange, " +
			" @range_first_value = @firstSequenceValue OUTPUT, " +
			" @range_last_value = @lastSequenceValue OUTPUT, " +
			" @sequence_increment = @sequenceIncrement OUTPUT; " +
			// приведение границ диапазона и шага к типу bigint
			"DECLARE @startValue bigint = CONVERT(bigint, @firstSequenceValue); " +
			"DECLARE @lastValue bigint = CONVERT(bigint, @lastSequenceValue); " +
			"DECLARE @increment bigint = CONVERT(bigint, @sequenceIncrement); " +
			// перечисление всех значений диапазона
			"WITH SequenceValues AS( " +
			" SELECT @startValue [value] " +
			"  UNION ALL " +
			" SELECT[value] + @increment FROM [SequenceValues] " +
			"  WHERE (@increment > 0 AND [value] + @increment <= @lastValue) OR (@increment < 0 AND [value] + @increment >= @lastValue) " +
			") " +
			"SELECT [value] FROM[SequenceValues]  " +
			// ограничитель глубины рекурсии
			"OPTION(maxrecursion {2})";

		/// <summary>
		/// Schema and table are inserted as given, without added brackets.
		/// </summary>
		private static readonly string _setIdentityInsertOn = "SET IDENTITY_INSERT {0}.{1} ON";
		private static readonly string _setIdentityInsertOff = "SET IDENTITY_INSERT {0}.{1} OFF";

		internal static string GetFindAllSequenceSql(DatabaseGateway database)
		{
			Caches.ArgumentsValidator.CheckArguments(database);

			// Every builder except GetIdentityInsertSql repeats this gate before producing any
			// SQL.
			if (!database.Features.IsSupported_Sequences)
				throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

			// The brackets are stripped because the schema is compared as text, so "[dbo]" becomes
			// "dbo".
			string schema = database.Schema.Trim('[', ']');
			return string.Format(_findAllSequenceSql, schema);
		}

		internal static string GetFindTableSequencesSql(DatabaseGateway database, string tableName)
		{
			Caches.ArgumentsValidator.CheckArguments(database);

			if (!database.Features.IsSupported_Sequences)
				throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

			// The template compares against OBJECT_NAME, which carries no schema part, so only the
			// table name may be substituted.
			tableName = MsSqlExtensions.GetTableNameOnly(database.Schema, tableName);

			return string.Format(_findTableSequenceSql, tableName);
		}

		internal static string GetReadSequenceInfoSql(DatabaseGateway database, string sequenceName)
		{
			Caches.ArgumentsValidator.CheckArguments(database);

			if (!database.Features.IsSupported_Sequences)
				throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

			sequenceName = MsSqlExtensions.GetTableNameOnly(database.Schema, sequenceName);
			 
			return string.Format(_readSequenceInfoSql, sequenceName);
		}

		internal static string GetReadSequenceTablesSql(DatabaseGateway database, string sequenceName)
		{
			Caches.ArgumentsValidator.CheckArguments(database);

			if (!database.Features.IsSupported_Sequences)
				throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

			sequenceName = MsSqlExtensions.GetTableNameOnly(database.Schema, sequenceName);

			return string.Format(_readSequenceTables, sequenceName);
		}

		internal static string GetNextSequenceValueSql(DatabaseGateway database, string sequenceName)
		{
			Caches.ArgumentsValidator.CheckArguments(database);

			if (!database.Features.IsSupported_Sequences)
				throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

			// Forced brackets on the name, combined with the schema as stored on the gateway, form
			// the schema.[name] operand of NEXT VALUE FOR.
			sequenceName = MsSqlExtensions.GetTableNameOnly(database.Schema, sequenceName).AddBracketsForced();

			return string.Format(_readNextSequenceValue, database.Schema, sequenceName);
		}

		internal static string GetReadSequenceValuesRangeSql(DatabaseGateway database, string sequenceName, int itemsToGenerate)
		{
			Caches.ArgumentsValidator.CheckArguments(database);

			if (!database.Features.IsSupported_Sequences)
				throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

			// Of all the builders, only this one rejects a null or empty sequence name itself.
			if (string.IsNullOrEmpty(sequenceName))
				throw new ArgumentNullException(nameof(sequenceName));

			// The count is capped at MaxRecursion because the template uses that value as its
			// recursion limit; with a limit of 100, for example, 100 values need 99 levels, which
			// fits.
			if (itemsToGenerate < 1 || itemsToGenerate > database.Features.MaxRecursion)
				throw new ArgumentOutOfRangeException(
					$"{nameof(itemsToGenerate)} is out of range (1 .. {database.Features.MaxRecursion})");

			sequenceName = MsSqlExtensions.GetTableNameOnly(database.Schema, sequenceName).AddBracketsForced();
			
			// sp_sequence_get_range receives the name as an N'...' string, so the schema qualifier
			// is added here rather than in the template.
			sequenceName = MsSqlExtensions.AddSchema(database.Schema, sequenceName);

			return string.Format(_readSequenceValuesRange, itemsToGenerate, sequenceName, database.Features.MaxRecursion);
		}

		internal static string GetFindLaggedSequencesSql(DatabaseGateway database)
		{
			Caches.ArgumentsValidator.CheckArguments(database);

			if (!database.Features.IsSupported_Sequences)
				throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

			// The schema is substituted as a string literal that is compared with
			// OBJECT_SCHEMA_NAME of the sequence.
			return string.Format(_readSequenceDataSql, database.Schema.RemoveParentheses());
		}

		/// <summary>
		/// Unlike the other builders, this one does not check sequence support, and it takes the
		/// table name from database.Naming. IsInsertOn selects the ON or OFF template.
		/// </summary>
		internal static string GetIdentityInsertSql(DatabaseGateway database, string tableName, bool IsInsertOn)
		{
			Caches.ArgumentsValidator.CheckArguments(database);

			string schema = database.Schema.Trim('[', ']');

			string table = database.Naming.GetTableNameOnly(tableName);

			return string.Format(IsInsertOn ? _setIdentityInsertOn : _setIdentityInsertOff, schema, table);
		}

		/// <summary>
		/// Returns one row for each pair of a sequence and a column whose default constraint
		/// references it, filtered by the sequence's schema. A NULL current_value is reported as 0
		/// in last_value.
		/// </summary>
		private const string _readSequenceDataSql =
			"\r\n" +
			"            select \r\n" +
			"              S.name sequence_name, \r\n" +
			"              object_name(DC.parent_object_id) AS table_name, \r\n" +
			"              C.name column_name, \r\n" +
			"              CONVERT(bigint, s.minimum_value) [min_value], \r\n" +
			"              CONVERT(bigint, s.maximum_value) [max_value], \r\n" +
			"              CONVERT(bigint, s.increment) [increment_by],\r\n" +
			"              cast(\r\n" +
			"                isnull(S.current_value, 0) as bigint\r\n" +
			"              ) last_value \r\n" +
			"            from \r\n" +
			"              sys.sequences S cross apply sys.dm_sql_referencing_entities(\r\n" +
			"                OBJECT_SCHEMA_NAME(S.object_id) + '.' + S.name, \r\n" +
			"                'OBJECT'\r\n" +
			"              ) DSRE \r\n" +
			"              join sys.objects O on O.object_id = DSRE.referencing_id \r\n" +
			"              and OBJECT_SCHEMA_NAME(s.object_id) = '{0}' \r\n" +
			"              join sys.default_constraints DC on DSRE.referencing_id = DC.object_id \r\n" +
			"              join sys.columns C on C.object_id = DC.parent_object_id \r\n" +
			"              and C.column_id = DC.parent_column_id";
	}
}

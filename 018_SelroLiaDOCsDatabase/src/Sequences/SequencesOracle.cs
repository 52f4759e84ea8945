/*
 * Builds Oracle SQL text for sequences that triggers write into table columns. The queries list
 * these sequences, read their bounds, find the tables and columns they feed, and draw one or
 * several next values. One query finds sequences whose last number is not above the largest value
 * already stored in the column. Every internal method rejects a null gateway or one without
 * sequence support, upper-cases the names it inserts, and formats one private template. The owner
 * comes from database.Schema in the all-sequences and lagged queries, and from database.UserName
 * in the per-sequence and per-table ones.
 */
using System;
using System.Globalization;


namespace SelroLia.DOCs.Database.Sequences
{
	internal static class SequencesOracle
	{
		/// <summary>
		/// Shared WITH clause. SEQUENCES holds the sequences owned by {0}. SEQUENCE_TRIGGERS pairs
		/// each trigger of that owner with a sequence it hard-depends on; REFERENCED_LINK_NAME IS
		/// NULL excludes sequences reached over a database link. TRIGGERS_COLUMNS keeps the trigger
		/// columns whose usage includes NEW IN OUT, which are the columns the trigger assigns
		/// through :NEW. Both consuming templates append their SELECT directly after the closing
		/// parenthesis.
		/// </summary>
		private const string _withPartReadSequencesInfo =
			// получение информации о последовательностях
			"WITH SEQUENCES (SEQUENCE_NAME, MIN_VALUE, MAX_VALUE, INCREMENT_BY, LAST_NUMBER) AS (" +
			"SELECT " +
			"	SEQ.SEQUENCE_NAME " +
			"	,SEQ.MIN_VALUE " +
			"	,SEQ.MAX_VALUE" +
			"	,SEQ.INCREMENT_BY " +
			"	,SEQ.LAST_NUMBER " +
			"FROM ALL_SEQUENCES SEQ " +
			"WHERE SEQ.SEQUENCE_OWNER = '{0}'" +
			")" +
			// получение информации о системных триггерах
			",SEQUENCE_TRIGGERS (TRIGGER_NAME, SEQUENCE_NAME) AS (" +
			"SELECT " +
			"    ALLD.NAME TRIGGER_NAME," +
			"    ALLD.REFERENCED_NAME SEQUENCE_NAME " +
			"FROM ALL_DEPENDENCIES ALLD " +
			"WHERE " +
			"       ALLD.OWNER = '{0}' \n" +
			"   AND ALLD.TYPE = 'TRIGGER' \n" +
			"   AND ALLD.REFERENCED_TYPE = 'SEQUENCE' \n" +
			"   AND ALLD.REFERENCED_LINK_NAME IS NULL \n" +
			"   AND ALLD.DEPENDENCY_TYPE = 'HARD' \n" +
			")" +
			// получение информации о таблицах, с которыми они связаны
			",TRIGGERS_COLUMNS (TRIGGER_NAME, TABLE_NAME, COLUMN_NAME)" +
			"AS (" +
			"SELECT " +
			"    ATC.TRIGGER_NAME," +
			"    ATC.TABLE_NAME," +
			"    ATC.COLUMN_NAME" +
			" FROM ALL_TRIGGER_COLS ATC" +
			" WHERE  " +
			"       ATC.TABLE_OWNER = '{0}'" +
			"    AND ATC.COLUMN_USAGE IN ('NEW IN OUT', 'NEW IN OUT OLD IN') " +
			" ORDER BY " +
			"       ATC.TRIGGER_NAME," +
			"       ATC.TABLE_NAME," +
			"        ATC.COLUMN_NAME" +
			")";

		/// <summary>
		/// Joins the three CTEs so that each row is one sequence, table and column triple; a
		/// sequence used by triggers on several tables yields several rows. The column order
		/// matches the reads at indexes 0 to 6 in SequencesOracleReader.OracleReadFullSequenceInfo.
		/// </summary>
		private const string _readAllSequencesInfo =
			_withPartReadSequencesInfo +
			"SELECT " +
			"   SEQ.SEQUENCE_NAME " +
			"   ,TR_COLS.TABLE_NAME " +
			"   ,TR_COLS.COLUMN_NAME " +
			"   ,SEQ.MIN_VALUE " +
			"   ,SEQ.MAX_VALUE " +
			"   ,SEQ.INCREMENT_BY " +
			"   ,SEQ.LAST_NUMBER " +
			"FROM SEQUENCES SEQ " +
			"INNER JOIN SEQUENCE_TRIGGERS SEQ_TR " +
			"   ON SEQ_TR.SEQUENCE_NAME = SEQ.SEQUENCE_NAME " +
			"INNER JOIN TRIGGERS_COLUMNS TR_COLS " +
			"   ON TR_COLS.TRIGGER_NAME = SEQ_TR.TRIGGER_NAME " +
			"ORDER BY " +
			"    SEQ.SEQUENCE_NAME" +
			"   ,TR_COLS.TABLE_NAME";

		/// <summary>
		/// For each sequence-column pair, DBMS_XMLGEN.GETXMLTYPE runs a dynamic query built from
		/// the row's table and column. That query returns MAX of the column, or 0 for an empty
		/// table; the text is extracted, its double quotes removed and the result passed to
		/// TO_NUMBER. A row is kept when LAST_NUMBER is at most that maximum: LAST_NUMBER 50
		/// against a stored maximum of 120 is returned, while 121 is not. {0} also qualifies the
		/// table inside the dynamic query.
		/// </summary>
		private const string _readLaggedSequencesInfo =
			_withPartReadSequencesInfo +
			"SELECT " +
			"    T.SEQUENCE_NAME" +
			"    ,T.TABLE_NAME" +
			"    ,T.COLUMN_NAME" +
			"    ,T.MIN_VALUE" +
			"    ,T.MAX_VALUE" +
			"    ,T.INCREMENT_BY" +
			"    ,T.LAST_NUMBER" +
			"    ,T.MAX_COLUMN_VALUE " +
			"FROM ( " +
			"    SELECT " +
			"       SEQ.SEQUENCE_NAME" +
			"       ,TR_COLS.TABLE_NAME" +
			"       ,TR_COLS.COLUMN_NAME" +
			"       ,SEQ.MIN_VALUE" +
			"       ,SEQ.MAX_VALUE" +
			"       ,SEQ.INCREMENT_BY" +
			"       ,SEQ.LAST_NUMBER" +
			"       ,TO_NUMBER( " +
			"       REPLACE(EXTRACTVALUE(DBMS_XMLGEN.GETXMLTYPE( " +
			"\t       'SELECT CASE WHEN COUNT(1) > 0 THEN MAX(\"' || TR_COLS.COLUMN_NAME || '\") ELSE 0 END C FROM {0}.' || TR_COLS.TABLE_NAME || ''), '//text()'), '\"', '')" +
			"       ) MAX_COLUMN_VALUE " +
			"    FROM SEQUENCES SEQ " +
			"    INNER JOIN SEQUENCE_TRIGGERS SEQ_TR " +
			"        ON SEQ_TR.SEQUENCE_NAME = SEQ.SEQUENCE_NAME " +
			"    INNER JOIN TRIGGERS_COLUMNS TR_COLS " +
			"        ON TR_COLS.TRIGGER_NAME = SEQ_TR.TRIGGER_NAME " +
			") T WHERE T.LAST_NUMBER <= T.MAX_COLUMN_VALUE " +
			" ORDER BY " +
			"    SEQUENCE_NAME" +
			"   ,TABLE_NAME";

		/// <summary>
		/// Returns the names of all sequences owned by {0}, with no link to a trigger required.
		/// </summary>
		private const string _findAllSequencesSql =
			"SELECT SEQUENCE_NAME FROM all_sequences WHERE SEQUENCE_OWNER = '{0}'";

		/// <summary>
		/// Finds the sequences that triggers on table {1} of owner {0} hard-depend on, limited to
		/// triggers that assign a column through :NEW. The same owner filters both the trigger
		/// columns and the dependency rows.
		/// </summary>
		private const string _findTableSequenceSql =
			"WITH TABLE_TRIGGERS (TRIGGER_NAME) " +
			"AS (" +
			"  SELECT ATC.TRIGGER_NAME" +
			"  FROM all_trigger_cols ATC" +
			"  WHERE " +
			"       ATC.TABLE_OWNER = '{0}'" +
			"   AND ATC.TABLE_NAME = '{1}'" +
			"   AND ATC.COLUMN_USAGE IN ('NEW IN OUT', 'NEW IN OUT OLD IN') " +
			")" +
			"SELECT ALLD.REFERENCED_NAME SEQUENCE_NAME" +
			" FROM all_dependencies ALLD " +
			" INNER JOIN TABLE_TRIGGERS TAB_TRS " +
			"  ON TAB_TRS.TRIGGER_NAME = ALLD.NAME" +
			" WHERE " +
			"  ALLD.OWNER = '{0}'" +
			"    AND ALLD.TYPE = 'TRIGGER' \n" +
			"	 AND ALLD.REFERENCED_TYPE = 'SEQUENCE' \n" +
			"    AND ALLD.REFERENCED_LINK_NAME IS NULL \n" +
			"    AND ALLD.DEPENDENCY_TYPE = 'HARD' ";

		/// <summary>
		/// {0} is the sequence name and {1} the owner, and GetReadSequenceInfoSql passes its
		/// arguments in that order.
		/// </summary>
		private const string _readSequenceInfoSql =
			"SELECT seq.SEQUENCE_NAME, seq.MIN_VALUE, seq.MAX_VALUE, seq.INCREMENT_BY, seq.LAST_NUMBER " +
			"FROM all_sequences seq " +
			"WHERE seq.SEQUENCE_OWNER = '{1}' AND seq.SEQUENCE_NAME = '{0}'";

		/// <summary>
		/// Returns the table and column fed by triggers that hard-depend on sequence {0}. {1} is
		/// matched against the sequence owner, and the trigger owner must equal it. The {0}/{1}
		/// order is the same as in _readSequenceInfoSql.
		/// </summary>
		private const string _readSequenceTables =
			"\r\n" +
			"SELECT ATC.TABLE_NAME, ATC.COLUMN_NAME    \r\n" + 
			"FROM ALL_DEPENDENCIES ALLD \r\n" +
			"INNER JOIN ALL_TRIGGER_COLS ATC \r\n" +
			"    ON ATC.TRIGGER_NAME = ALLD.NAME\r\n" +
			"    AND ATC.TRIGGER_OWNER = ALLD.REFERENCED_OWNER\r\n" +
			"    AND ATC.COLUMN_USAGE IN ('NEW IN OUT', 'NEW IN OUT OLD IN')\r\n" +
			"WHERE ALLD.REFERENCED_OWNER = '{1}'\r\n" +
			"    AND ALLD.TYPE = 'TRIGGER'     \r\n" +
			"    AND ALLD.REFERENCED_TYPE = 'SEQUENCE'     \r\n" +
			"    AND ALLD.REFERENCED_NAME = '{0}'     \r\n" +
			"    AND ALLD.REFERENCED_LINK_NAME IS NULL    \r\n" +
			"    AND ALLD.DEPENDENCY_TYPE = 'HARD'\r\n";

		/// <summary>
		/// A bare NEXTVAL expression with no SELECT or FROM, returned by NextSequenceValueSql for
		/// use inside another statement. Owner and name are double-quoted, and Oracle treats quoted
		/// identifiers as case-sensitive, which is why callers upper-case both.
		/// </summary>
		private const string _nextSequenceValue = "\"{0}\".\"{1}\".NEXTVAL";

		/// <summary>
		/// The same expression selected from DUAL, so each execution returns one value under the
		/// alias VALUE.
		/// </summary>
		private const string _readNextSequenceValue = "SELECT \"{0}\".\"{1}\".NEXTVAL AS \"VALUE\" FROM DUAL";

		/// <summary>
		/// CONNECT BY level &lt;= {2} makes DUAL yield {2} rows, and nextval is evaluated once per
		/// row. For a sequence at 10 with step 1, {2} = 3 returns 11, 12 and 13.
		/// </summary>
		private const string _readSequenceValuesRange =
			// шаг выборки диапазона определяется глубиной предварительной выборки значений
			"SELECT \"{0}\".\"{1}\".nextval \"value\" FROM (SELECT level FROM dual CONNECT BY level <= {2})";

		internal static string GetReadAllSequenceInfoSql(DatabaseGateway database)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (!database.Features.IsSupported_Sequences)
				throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

			// Double quotes are trimmed before upper-casing, because the owner is compared as a
			// literal with SEQUENCE_OWNER, OWNER and TABLE_OWNER.
			string schema = database.Schema.Trim('"').ToUpper(CultureInfo.CurrentCulture);

			return string.Format(_readAllSequencesInfo, schema);
		}

		internal static string GetFindAllSequenceSql(DatabaseGateway database)
		{
			return PrepareSequencesSql(database, _findAllSequencesSql);
		}

		internal static string GetFindLaggedSequencesSql(DatabaseGateway database)
		{
			return PrepareSequencesSql(database, _readLaggedSequencesInfo);
		}

		/// <summary>
		/// Shared by the all-names and lagged queries, both of which take only the owner as {0}.
		/// The schema here goes through RemoveParentheses instead of the Trim('"') used in
		/// GetReadAllSequenceInfoSql.
		/// </summary>
		private static string PrepareSequencesSql(DatabaseGateway database, string rawSql)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (!database.Features.IsSupported_Sequences)
				throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

			var schema = database.Schema.RemoveParentheses().ToUpper(CultureInfo.CurrentCulture);

			return string.Format(rawSql, schema);
		}

		internal static string GetFindTableSequencesSql(DatabaseGateway database, string tableName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (!database.Features.IsSupported_Sequences)
				throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

			// The table name is stripped using database.Schema, but the owner placed in {0} is
			// database.UserName upper-cased.
			tableName = OracleExtensions.GetTableNameOnly(database.Schema, tableName).ToUpper(CultureInfo.CurrentCulture);

			return string.Format(_findTableSequenceSql, database.UserName.ToUpper(CultureInfo.CurrentCulture),
			  tableName);
		}

		internal static string GetReadSequenceInfoSql(DatabaseGateway database, string sequenceName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (!database.Features.IsSupported_Sequences)
				throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

			sequenceName = OracleExtensions.GetTableNameOnly(database.Schema, sequenceName).ToUpper(CultureInfo.CurrentCulture);

			// The arguments follow the template's order: sequence name first, owner second.
			return string.Format(_readSequenceInfoSql, sequenceName,
			  database.UserName.ToUpper(CultureInfo.CurrentCulture));
		}

		internal static string GetReadSequenceTablesSql(DatabaseGateway database, string sequenceName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (!database.Features.IsSupported_Sequences)
				throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

			sequenceName = OracleExtensions.GetTableNameOnly(database.Schema, sequenceName).ToUpper(CultureInfo.CurrentCulture);

			return string.Format(_readSequenceTables, sequenceName, database.UserName.ToUpper(CultureInfo.CurrentCulture));
		}

		internal static string GetNextSequenceValueSql(DatabaseGateway database, string sequenceName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (!database.Features.IsSupported_Sequences)
				throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

			sequenceName = OracleExtensions.GetTableNameOnly(database.Schema, sequenceName).ToUpper(CultureInfo.CurrentCulture);

			return string.Format(_readNextSequenceValue, database.UserName.ToUpper(CultureInfo.CurrentCulture), sequenceName);
		}

		internal static string NextSequenceValueSql(DatabaseGateway database, string sequenceName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (!database.Features.IsSupported_Sequences)
				throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

			sequenceName = OracleExtensions.GetTableNameOnly(database.Schema, sequenceName).ToUpper(CultureInfo.CurrentCulture);

			// Returns the bare expression from _nextSequenceValue rather than a query.
			return string.Format(_nextSequenceValue, database.UserName.ToUpper(CultureInfo.CurrentCulture), sequenceName);
		}

		internal static string GetReadSequenceValuesRangeSql(DatabaseGateway database, string sequenceName, int itemsToGenerate)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (!database.Features.IsSupported_Sequences)
				throw new PlatformNotSupportedException($"{database.DatabaseServer}: sequences not supported");

			if (string.IsNullOrEmpty(sequenceName))
				throw new ArgumentNullException(nameof(sequenceName));

			// The count is capped at MaxRecursion as in the SQL Server builder, although this
			// template has no recursion option; {2} receives the count itself.
			if (itemsToGenerate < 1 || itemsToGenerate > database.Features.MaxRecursion)
				throw new ArgumentOutOfRangeException(
					$"{nameof(itemsToGenerate)} is out of range (1 .. {database.Features.MaxRecursion})");

			sequenceName = OracleExtensions.GetTableNameOnly(database.Schema, sequenceName).ToUpper(CultureInfo.CurrentCulture);

			return string.Format(_readSequenceValuesRange, database.UserName.ToUpper(CultureInfo.CurrentCulture),
			  sequenceName, itemsToGenerate);
		}
	}
}

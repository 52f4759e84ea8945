/*
 * Builds PostgreSQL query text for sequence lookups and value generation; nothing here executes
 * SQL, callers run the returned strings. Each builder first validates the gateway, then rejects
 * servers whose Features lack sequence support, then normalizes names through PostgreSqlExtensions
 * and fills one of the constant templates with string.Format. Names compared as literals against
 * information_schema or pg_catalog use the schema stripped of quote characters. Names cast to
 * regclass go through GetFullSequenceName, which brackets the name and adds the schema.
 */
namespace SelroLia.DOCs.Database.Sequences
{
    using System;
    using Caches;

    internal static class SequencesPostgreSql
    {
        /// <summary>
        /// {0} is the database name and {1} the unquoted schema, both compared as string literals;
        /// rows are ordered by the sequence name.
        /// </summary>
        private const string _findAllSequenceSql = @"select seq.sequence_name FROM information_schema.sequences seq where seq.sequence_catalog = '{0}' and seq.sequence_schema = '{1}' order BY 1";
        // InformationSchema
        private const string _findTableSequenceSql = @"select substring(column_default from E'^nextval\\(''([^'']*)''(?:::text|::regclass)?\\)') SequenceName from information_schema.columns cols where column_default like 'nextval(%::regclass)' and cols.table_schema = '{0}' and table_name = '{1}'";
        /// <summary>
        /// Val is the constant 0, so callers get bounds and increment from this query but not the
        /// sequence's current value.
        /// </summary>
        private const string _readSequenceInfoSql = @"select
                seq.sequence_name as ""Name"",
                seq.minimum_value::BIGINT as ""Min"",
                seq.maximum_value::BIGINT as ""Max"",
                seq.increment::integer as ""Inc"",
                0::integer as ""Val""
            from information_schema.sequences seq
            where seq.sequence_schema = '{0}' AND seq.sequence_name = '{1}'";
        /// <summary>
        /// position(...) &gt; 0 matches the name anywhere in the default text, case-insensitively.
        /// For example, 'order_seq' also matches a default that references 'sub_order_seq'.
        /// </summary>
        private const string _readSequenceTables = @"select table_name, column_name from information_schema.columns where column_default like 'nextval(%::regclass)' and position(upper('{0}') in upper(column_default)) > 0";
        private const string _readNextSequenceValue = @"select nextval('{0}'::regclass)::bigint";
        /// <summary>
        /// nextval runs once per generate_series row, so {1} = 5 advances the sequence five times
        /// and returns five values.
        /// </summary>
        private const string _readSequenceValuesRange = @"select nextval('{0}'::regclass)::bigint ""value"" from generate_series(1,{1})";

        /// <summary>
        /// Follows pg_depend from each column default (pg_attrdef) to the sequence it references,
        /// then joins pg_sequences for bounds, increment and last_value. The result is limited to
        /// the one schema given as {0}.
        /// </summary>
        private const string _readSequenceDataSql = @"
            select 
              c.relname as name, 
              a.attrelid :: regclass :: text as tablename, 
              a.attname as columnname, 
              s.min_value, 
              s.max_value, 
              s.increment_by, 
              s.last_value, 
              n.nspname 
            from 
              pg_depend d 
              join pg_attrdef ad ON ad.oid = d.objid 
              join pg_attribute a ON a.attrelid = ad.adrelid 
              AND a.attnum = ad.adnum 
              join pg_class c on c.oid = d.refobjid 
              join pg_namespace n on n.oid = c.relnamespace 
              join pg_sequences s on s.sequencename = c.relname and s.schemaname = n.nspname 
            where 
              c.relkind = 'S' 
              and nspname = '{0}'";

        internal static string GetFindAllSequenceSql(DatabaseGateway database)
        {
            ArgumentsValidator.CheckArguments(database);

            if (!database.Features.IsSupported_Sequences)
            {
                throw new PlatformNotSupportedException(string.Format("{0}: sequences not supported", database.DatabaseServer));
            }

            // PostgreSQL подсовывает кавычки типа "public" и 'public' в Schema
            string schema = database.Schema.Trim('"', '\'');

            // The catalog placeholder is filled with database.DatabaseName, while the schema value
            // is the one trimmed above.
            return string.Format(_findAllSequenceSql,
                database.DatabaseName,
                schema);
        }

        internal static string GetFindTableSequencesSql(DatabaseGateway database, string tableName)
        {
            ArgumentsValidator.CheckArguments(database);

            if (!database.Features.IsSupported_Sequences)
            {
                throw new PlatformNotSupportedException(string.Format("{0}: sequences not supported", database.DatabaseServer));
            }

            // The name is only reduced through GetTableNameOnly, without bracketing, because it is
            // compared as a plain literal with table_name.
            tableName = PostgreSqlExtensions.GetTableNameOnly(database.Schema, tableName);

            return string.Format(_findTableSequenceSql,
                database.Schema.Trim('"', '\''),
                tableName);
        }

        internal static string GetReadSequenceInfoSql(DatabaseGateway database, string sequenceName)
        {
            ArgumentsValidator.CheckArguments(database);

            if (!database.Features.IsSupported_Sequences)
            {
                throw new PlatformNotSupportedException(string.Format("{0}: sequences not supported", database.DatabaseServer));
            }

            // As with table lookup, the sequence name stays unbracketed, since it is matched
            // against information_schema.sequences.sequence_name.
            sequenceName = PostgreSqlExtensions.GetTableNameOnly(database.Schema, sequenceName);

            return string.Format(_readSequenceInfoSql,
                database.Schema.Trim('"', '\''),
                sequenceName);
        }

        internal static string GetReadSequenceTablesSql(DatabaseGateway database, string sequenceName)
        {
            ArgumentsValidator.CheckArguments(database);

            if (!database.Features.IsSupported_Sequences)
            {
                throw new PlatformNotSupportedException(string.Format("{0}: sequences not supported", database.DatabaseServer));
            }

            sequenceName = PostgreSqlExtensions.GetTableNameOnly(database.Schema, sequenceName);
            // Unlike the literal lookups, this name also passes through AddBrackets with the
            // server version before being searched for inside column_default text.
            sequenceName = PostgreSqlExtensions.AddBrackets(database.Schema, sequenceName, database.ServerVersion);

            return string.Format(_readSequenceTables, sequenceName);
        }

        internal static string GetNextSequenceValueSql(DatabaseGateway database, string sequenceName)
        {
            ArgumentsValidator.CheckArguments(database);

            if (!database.Features.IsSupported_Sequences)
            {
                throw new PlatformNotSupportedException(string.Format("{0}: sequences not supported", database.DatabaseServer));
            }

            // The regclass cast needs the bracketed, schema-qualified form built by
            // GetFullSequenceName.
            string fullSequenceName = GetFullSequenceName(database.Schema, sequenceName, database.ServerVersion);

            return string.Format(_readNextSequenceValue, fullSequenceName);
        }

        internal static string GetReadSequenceValuesRangeSql(DatabaseGateway database, string sequenceName, int itemsToGenerate)
        {
            ArgumentsValidator.CheckArguments(database);

            if (!database.Features.IsSupported_Sequences)
            {
                throw new PlatformNotSupportedException(string.Format("{0}: sequences not supported", database.DatabaseServer));
            }

            if (string.IsNullOrEmpty(sequenceName))
            {
                throw new ArgumentNullException(nameof(sequenceName));
            }

            // The accepted range is 1 to Features.MaxRecursion inclusive. With MaxRecursion = 100,
            // itemsToGenerate = 5 yields generate_series(1,5), while 0 or 101 throws.
            if (itemsToGenerate < 1 || itemsToGenerate > database.Features.MaxRecursion)
            {
                throw new ArgumentOutOfRangeException(string.Format("{0} is out of range (1 .. {1})", nameof(itemsToGenerate), database.Features.MaxRecursion));
            }

            string fullSequenceName = GetFullSequenceName(database.Schema, sequenceName, database.ServerVersion);

            return string.Format(_readSequenceValuesRange, fullSequenceName, itemsToGenerate);
        }

        internal static string GetFindLaggedSequencesSql(DatabaseGateway database)
        {
            ArgumentsValidator.CheckArguments(database);

            if (!database.Features.IsSupported_Sequences)
            {
                throw new PlatformNotSupportedException(string.Format("{0}: sequences not supported", database.DatabaseServer));
            }

            // Only the schema placeholder is used, trimmed of quotes, so every sequence owned by a
            // column default in that schema is returned.
            return string.Format(_readSequenceDataSql, database.Schema.Trim('"', '\''));
        }

        /// <summary>
        /// The steps run in a fixed order: GetTableNameOnly, then AddBrackets on the bare name,
        /// then AddSchema on the bracketed result. Both nextval builders share this helper, so
        /// single and range reads produce the same regclass text.
        /// </summary>
        private static string GetFullSequenceName(string schema, string sequenceName, Version platformVersion) 
        {
            sequenceName = PostgreSqlExtensions.GetTableNameOnly(schema, sequenceName);
            string fullSequenceName = PostgreSqlExtensions.AddBrackets(schema, sequenceName, platformVersion);
            fullSequenceName = PostgreSqlExtensions.AddSchema(schema, fullSequenceName);

            return fullSequenceName;
        }
    }
}

/*
 * Builds and runs INSERT statements for one table, producing SQL Server, PostgreSQL or Oracle
 * text, or a SqlBulkCopy run. Values maps column names to either a single SQL value text or a
 * List<object> holding one entry per row. Generate keys, when added, come before those columns in
 * both the column list and the value list. An optional IdentityReader, switched on through
 * ReturnIdentity or FixedIdentityValue, fetches the inserted identity after or alongside the
 * statement, and AfterExecution logs when that identity looks missing. MultipleOptions selects
 * multi-row forms, including output capture into another table and not-exists guarded inserts, and
 * each engine has its own builder path for these.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Security;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.Database.ChangingData
{
	public class InsertQueryBuilder : FieldValuesCryptoQueryBuilder, Interfaces.IInsertQuery
    {
        /// <summary>
        /// Constructor is protected, so callers obtain instances through the static Create
        /// overloads.
        /// </summary>
        protected InsertQueryBuilder(string tableName, DatabaseGateway database) : 
			base(tableName, database)
		{
		}

		/// <summary>
		/// Tells the crypto base that this builder does not support encryption.
		/// </summary>
		public override bool EncryptionSupported => false;

        /// <summary>
        /// When non-null, the insert is followed by an identity read. ReturnIdentity and
        /// ReturnRecordset are both derived from whether it is set.
        /// </summary>
        public IdentityReader IdentityReader { get; set; }

        /// <summary>
        /// Read only by the PostgreSQL single-row VALUES path without a not-exists select, where it
        /// appends ON CONFLICT DO NOTHING.
        /// </summary>
        [DatabasePlatform( DatabaseEngine.PostgreSql )]
        public bool IgnoreConflicts { get; set; }

		/// <summary>
		/// Stays null until the first AddGenerateKey call, so readers test it for null or empty.
		/// Keys are rendered in the order they were added, ahead of the Values columns.
		/// </summary>
		List<GenerateKey> _generateKeys;

        object _fixedIdentityValue;
        public object FixedIdentityValue
        {
            get => _fixedIdentityValue;
            set
            {
                // Assigning a value swaps any current reader for one that yields this fixed value.
                // Assigning null clears the reader, which also turns ReturnIdentity off.
                _fixedIdentityValue = value;
                IdentityReader = value == null ? null : IdentityReadersFactory.CreateForFixedValue(value);
            }
        }

        /// <summary>
        /// Вернуть идентификатор вставленной строки
        /// </summary>
        public bool ReturnIdentity
		{
			get => IdentityReader != null;
			// False drops the reader. True keeps an existing reader, such as a fixed-value one,
			// and creates a server-specific reader only when none is set.
			set
			{
				if(!value)
				{
					IdentityReader = null;
					return;
				}

				if(IdentityReader == null)
				{
					IdentityReader = IdentityReadersFactory.Create(Database.DatabaseServer);
                }
			}
		}

		/// <summary>
		/// A recordset is expected exactly when an identity is to be returned.
		/// </summary>
		public override bool ReturnRecordset => ReturnIdentity;

		public override string ShortDescription => "INSERT INTO " + TableName;
		
		// запрос поддерживает секцию where
		protected override bool SupportsWhereBlock => true;

		public static InsertQueryBuilder Create(string tableName, DatabaseGateway database)
		{
			return new InsertQueryBuilder(tableName, database);
		}

        /// <summary>
        /// The enum member is turned into a table name through the database naming rules.
        /// </summary>
        public static InsertQueryBuilder Create<TEnum>(TEnum tableName, DatabaseGateway database) 
            where TEnum : Enum
        {
            return new InsertQueryBuilder(database.Naming.GetTableName(tableName), database);
        }

        /// <summary>
        /// Uses the parameter group's table name, passed through the same naming rules.
        /// </summary>
        public static InsertQueryBuilder Create(ParameterGroup table, DatabaseGateway database)
        {
            return new InsertQueryBuilder(database.Naming.GetTableName(table.TableName), database);
        }

        /// <summary>
        /// Shorthand for a key whose source field is itself and whose increment is 1.
        /// </summary>
        public GenerateKey AddGenerateKey(string fieldName)
		{
			return AddGenerateKey(fieldName, fieldName, 1);
		}

        public GenerateKey AddGenerateKey<TEnum>(TEnum fieldName) 
            where TEnum : Enum
        {
            string fieldNameAsString = Field(fieldName);
            return AddGenerateKey(fieldNameAsString, fieldNameAsString, 1);
        }

        /// <summary>
        /// The source field and increment go to GenerateKey, which renders its own per-engine SQL.
        /// The initial capacity of 2 only sizes the list.
        /// </summary>
        public GenerateKey AddGenerateKey(string fieldName, string fromfieldName, int increment)
		{
			var key = new GenerateKey(fieldName, fromfieldName, increment, this);

			if(_generateKeys == null)
				_generateKeys = new List<GenerateKey>(2);

			_generateKeys.Add(key);
			return key;
		}
		
		public override object ExecuteOracle(ExecuteType type)
		{
            // If the not-exists check select returns any value, the insert is skipped and 0 is
            // returned.
            if (CheckNotExistsSelect?.ExecuteScalar() != null)
                return 0;

			var builder = new StringBuilder();

			GetOracleText(builder);

			var sql = builder.ToString();
            var parameters = GetParametersSnapshot();

            // The Oracle text always runs as a non-query, so r starts out as the affected row
            // count.
            object r = Database.Execute(ExecuteType.NonQuery, sql, parameters);

            // An identity is fetched only for non-NonQuery calls that inserted at least one row.
            // Without a fixed identity exactly one row is required: 3 inserted rows throw, since
            // one identity cannot stand for them. With a fixed identity any positive count is
            // accepted.
            if (IdentityReader != null && (int)r > 0 && type != ExecuteType.NonQuery)
            {
                if(FixedIdentityValue == null && (int)r != 1)
                    throw new InvalidOperationException();

                r = IdentityReader.ExecuteOracle(type, TableName, Database);
            }
			return r;
		}

		public override object ExecutePostgreSql(ExecuteType type)
		{
			// Runs the base execution and then adjusts its result for the identity request.
			var r = base.ExecutePostgreSql(type);
			if (IdentityReader != null && r != null && type != ExecuteType.NonQuery)
			{
				// A data reader result is handed back unchanged.
				if(r is IDataReader)
					return r;

				// A scalar result must equal 1 before the reader is asked for the identity. Any
				// other count throws.
				if((int)r != 1)
					throw new InvalidOperationException();

				r = IdentityReader.ExecutePostgreSql(type, TableName, Database);
			}
			// A null result with an identity requested also falls back to asking the reader.
			if(IdentityReader != null && r == null && type != ExecuteType.NonQuery )
			{
				r = IdentityReader.ExecutePostgreSql(type, TableName, Database);
			}
			return r;
		}

        public override object ExecuteSql(ExecuteType type, bool inSeparateSession = false)
        {
            // Generated SQL is used unless every bulk copy condition holds. The bulk path runs
            // through Database.Execute with a descriptive name and the command timeout, and it
            // returns the copied row count.
            if (!CanBulkInsertExecute(type))
                return base.ExecuteSql(type, inSeparateSession);

            // количество записей в блоке  = database.Features.MaxRowsPerInsert
            return Database.Execute<int>(ExecuteSqlBulkInsert, GetBulkInsertName(), CommandTimeout);
        }

        /// <summary>
        /// The query must be enabled, use multi-row options and be called as NonQuery. Output
        /// fields, WHERE terms, a not-exists select and an existence join each need generated SQL,
        /// so any of them rules out bulk copy. The row count comes from the first column's list and
        /// must exceed Features.MinBulkOperationRows: with a limit of 100, 101 rows qualify and 100
        /// do not.
        /// </summary>
        public bool CanBulkInsertExecute(ExecuteType type = ExecuteType.NonQuery)
        {
            if (!Enabled)
                return false;

            if (MultipleOptions == null)
                return false;
            
            if (type != ExecuteType.NonQuery)
                return false;

            int rowsCountLimit = Database.Features.MinBulkOperationRows;

            if (MultipleOptions.GetFields().Count != 0)
                return false;
            if (ExistTermsInWhereBlock)
                return false;
            if (CheckNotExistsSelect != null)
                return false;

            if (MultipleOptions?.GetCheckExistenceJoin() != null)
                return false;

            // The first column must hold a per-row list; a scalar there means a single-row insert.
            if (!(Values.Values.FirstOrDefault() is List<object> values))
                return false;

            return values.Count > rowsCountLimit && CanBulkInsertExecuteByTypes();
        }

        private bool CanBulkInsertExecuteByTypes()
        {
            // An empty or missing ValueTypes map disables bulk copy outright.
            if (ValueTypes.IsNullOrEmpty())
                return false;

            foreach (KeyValuePair<string, ParameterTypeId> pair in ValueTypes)
            {
                // Only VarChar and Text columns are inspected. Other types, and columns without a
                // per-row list, pass.
                if (pair.Value != ParameterTypeId.VarChar && pair.Value != ParameterTypeId.Text)
                    continue;

                if (!Values.TryGetValue(pair.Key, out object value))
                    continue;

                if (!(value is List<object> valuesInOneColumn))
                    continue;

                for (int i = 0; i < valuesInOneColumn.Count; i++)
                {
                    object valueInRow = valuesInOneColumn[i];
                    
                    // Escaped values are judged by the value they wrap.
                    if (valueInRow is EscapedValue escapedValue)
                        valueInRow = escapedValue.SourceValue;

                    // A row blocks bulk copy when its value is null or is a string beginning with
                    // CONVERT(, which is SQL text that a bulk copy would not evaluate. For a
                    // column ["a", null], the null returns false.
                    if (valueInRow != null)
                    {
                        if (!(valueInRow is string valueAsString) || !valueAsString.StartsWith("CONVERT("))
                            continue;
                    }

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Produces a name such as "BULK INSERT, Count: 500". A missing Values map or first column
        /// gives 0.
        /// </summary>
        private string GetBulkInsertName() => 
            $"BULK INSERT, Count: {((List<object>)Values?.Values.FirstOrDefault())?.Count ?? 0}";

        private int ExecuteSqlBulkInsert()
        {
            // Reuses the gateway's connection and current transaction so the copy joins the open
            // transaction. Both casts require SQL Server types.
            var sourceConnection = (SqlConnection)Database.Connection;
            var sourceTransaction = (SqlTransaction)Database.CurrentTransaction.GetTransaction();

            using (var bulkCopy = new SqlBulkCopy(sourceConnection, SqlBulkCopyOptions.Default, sourceTransaction) {
                DestinationTableName = TableName,
                BatchSize = Database.Features.MaxRowsPerInsert,
                BulkCopyTimeout = CommandTimeout,
            })
            {
                // Source and destination columns are mapped by identical names taken from the
                // Values keys.
                foreach (string columnName in Values.Keys)
                {
                    bulkCopy.ColumnMappings.Add(columnName, columnName);
                }

                // Rows stream from a BulkDataReader over this builder and are sent in batches of
                // Features.MaxRowsPerInsert. The reader's RowCount is the result.
                using(var data = new BulkDataReader(this))
                {
                    bulkCopy.WriteToServer(data);
                    return data.RowCount;
                }
            }
        }


        #region Oracle 

        public override void GetOracleText(StringBuilder builder)
        {
            // A null column entry is rejected before any text is written.
            if (Values.Values.Any(value => value == null))
                throw new InvalidOperationException("Values contains null element");

            // Multi-row inserts take the separate Oracle multiple path.
            if (MultipleOptions != null)
            {
                BuildOracleMultiplePart(builder);                
                return;
            }

            builder.Append("INSERT INTO ").AppendLine(TableName);
            BuildFields(builder);

            builder.Append("VALUES (");
            // Generate key expressions come first, matching BuildFields, which lists key fields
            // before the Values columns.
            if (_generateKeys != null && _generateKeys.Count > 0)
            {
                for (int i = 0; i < _generateKeys.Count; ++i)
                {
                    if (i > 0)
                        builder.Append(", ");
                    _generateKeys[i].GetOracleText(builder);
                }
                // The separator after the keys is needed only when ordinary values follow.
                if (Values.Count > 0)
                    builder.Append(", ");
            }
            // Each value's ToString is written verbatim, so values must already be SQL literals or
            // parameter texts.
            builder.Append(string.Join(", ", Values.Values)).Append(")");
        }

        #endregion

        #region PostgreSql 

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            // With output fields the insert gets a RETURNING clause. When an output table and a
            // data alias are also set, the insert is wrapped in a CTE and its returned rows are
            // copied to the escaped output table. With alias d, table t and field id this gives:
            // WITH d AS ( INSERT ... RETURNING id ) INSERT INTO t(id) (SELECT id FROM d).
            var fields = MultipleOptions?.GetFields();
            if (!fields.IsNullOrEmpty())
            {                
                bool buildWith = MultipleOptions.OutputTableName != null && MultipleOptions.DataTableAlias != null;
                var fieldsText = string.Join(", ", fields);
                if (buildWith)
                    builder.AppendFormat("WITH {0} AS (", MultipleOptions.DataTableAlias).AppendLine();

                BuildPostgreSqlText(builder);

                builder.Append(" RETURNING ").Append(fieldsText).AppendLine();

                if (buildWith)
                {                    
                    var outputTableName = Database.Naming.EscapeVariableName(MultipleOptions.OutputTableName);
                    builder
                        .AppendLine(")")
                        .AppendFormat("INSERT INTO {0}({1})", outputTableName, fieldsText).AppendLine()
                        .AppendFormat("(SELECT {0} FROM {1})", fieldsText, MultipleOptions.DataTableAlias);
                }
                return;
            }

            BuildPostgreSqlText(builder);
        }

        #endregion


        #region SQL

        public override void GetSqlText(StringBuilder builder)
		{
			// The context is created on first use and initialization text is built before the null
			// check and the statement text.
			Context = Context ?? new QueryContext(this);
			BuildInitializeText(Database, Context);

			if (Values.Values.Any(value => value == null))
				throw new InvalidOperationException("Values contains null element");

            // The not-exists check select text is written before the values part, which comes from
            // the base's BuildValuesPartSql.
            AppendSqlCheckNotExistsSelect(builder);
			BuildValuesPartSql(builder, false);

            // With a reader, the insert is terminated so that the reader's batch text follows as
            // its own statement.
            if (IdentityReader != null)
			{
                builder.AppendLine(";"); // reader может добавить оператор OUTPUT и он должен идти после вставки данных
                IdentityReader.AppendSqlBatchText(builder, TableName, Database);
            }
				
        }

        #endregion

        /// <summary>
        /// Set once the Oracle output-fields block has been built. From then on, AfterExecution
        /// skips the identity check for this builder.
        /// </summary>
        bool _ignoreExecutionResult;
        internal override void AfterExecution(object executeResult)
        {
            // Only logs and never throws. When an identity was requested, a null result or an int,
            // long or decimal below 1 (for example 0) is logged with the debug text. Other types,
            // and values of 1 or more, pass.
            if (!ReturnIdentity || _ignoreExecutionResult)
                return;

            bool error = executeResult == null ||
                (executeResult is int executeResultAsInt && executeResultAsInt < 1) || 
                (executeResult is long executeResultAsLong && executeResultAsLong < 1) ||
                (executeResult is decimal executeResultAsDecimal && executeResultAsDecimal < 1);    

            if(error)
            {
                NLogHelper.Log.Error(string.Format(Strings.Texts.FailedToReturnIdentity, DebugText));
            }
        }

        /// <summary>
        /// Writes one SQL Server INSERT for the rows in the given slice. Without generate keys it
        /// can add OUTPUT INSERTED.&lt;field&gt;, optionally INTO the output table, then the values
        /// and optional SELECT wrapper and existence join. With generate keys it writes a SELECT of
        /// the key expressions followed by each value, and startIndex and partSize are not used in
        /// that branch.
        /// </summary>
        protected override void AppendValuesPartSql(StringBuilder builder, int startIndex, int partSize)
        {
            builder.Append("INSERT INTO ").AppendLine(TableName);
            BuildFields(builder);

            if (_generateKeys.IsNullOrEmpty())
            {
                List<string> output = MultipleOptions?.GetFields();
                if (!output.IsNullOrEmpty())
                {
                    builder.Append("OUTPUT ");
                    // Each output field is prefixed with INSERTED. so the returned values are
                    // those just inserted.
                    builder.AppendLine(string.Join(", ", output.Select(field => "INSERTED." + field)));

                    if (!string.IsNullOrEmpty(MultipleOptions.OutputTableName))
                        builder.AppendFormat("INTO {0}", MultipleOptions.OutputTableName).AppendLine();
                }

                // The wrapping SELECT is opened before the value rows and closed after them. The
                // existence join must come after the closing alias.
                bool beginSelectBlockExists = BuildBeginSelectValuesBlock(builder);
                BuildTableValuesPartSql(builder, startIndex, partSize);
                BuildEndSelectValuesBlock(builder, beginSelectBlockExists) ;

                BuildCheckExistenceJoin(builder);
            }
            else
            {
                builder.AppendLine("SELECT");

                for (int i = 0; i < _generateKeys.Count; ++i)
                {
                    if (i > 0)
                        builder.Append("," + Environment.NewLine);
                    builder.Append('\t');
                    _generateKeys[i].GetSqlText(builder);
                }

                // Values go out in Values order, matching the columns BuildFields lists after the
                // keys.
                foreach (object element in Values.Values)
                {
                    builder.Append("," + Environment.NewLine);
                    builder.Append("\t" + element);
                }
            }
		}

		#region вставка через SELECT

        /// <returns>строит ли блок</returns>
		bool BuildBeginSelectValuesBlock(StringBuilder builder)
		{
			// A wrapping SELECT is needed only with a data alias plus either an existence join or
			// WHERE terms, since both refer to the values as a named derived table. The return
			// value tells the caller whether to close the block.
			bool needBuildSelect =
				!string.IsNullOrEmpty(MultipleOptions?.DataTableAlias) &&
                (MultipleOptions.GetCheckExistenceJoin() != null || ExistTermsInWhereBlock);
			if (needBuildSelect)
			{
                // INSERT INTO ... SELECT <values> FROM (
				builder.AppendLine("SELECT");
				BuildFieldNamesWithAlias(builder, MultipleOptions.DataTableAlias);
                builder.Append(" FROM (").AppendLine(); // <values> )
            }
			return needBuildSelect;
        }

        void BuildCheckExistenceJoin(StringBuilder builder)
        {
            // INSERT INTO ... SELECT <values> FROM [ <values> ] dataTableAlias  WHERE NOT EXISTS (...) 
            // example :
            //  INSERT INTO TABLE1(id, a1)
            //  SELECT _XXXX, id, a1 
            //  FROM(9999, 'a1') d(id, a1)
            //  WHERE NOT EXISTS(SELECT 1 FROM TABLE1 t1 WHERE t1.id = d.id);

            Join checkExistenceJoin = MultipleOptions?.GetCheckExistenceJoin();
            // Without an existence join nothing is appended. An alias is required because the join
            // refers to the derived values table by that name.
            if (checkExistenceJoin == null)
                return;

            var dataTableAlias = MultipleOptions.DataTableAlias;
            if (string.IsNullOrEmpty(dataTableAlias))
                throw new InvalidOperationException("DataTableAlias");

            TermBlock notExistsBlock = MultipleOptions.GetCheckExistenceTerm();

            string additionalCondition = null;
            // WHERE terms are rendered separately and handed to the join as an extra condition
            // instead of forming a WHERE of the insert.
            if (ExistTermsInWhereBlock)
            {
                StringBuilder whereTextBuilder = new StringBuilder();
                Where.GetText(Database, whereTextBuilder);
                additionalCondition = whereTextBuilder.ToString();
            }

            builder.AppendLine();
            checkExistenceJoin.GetText(builder, additionalCondition);
            // The not-exists term block follows the join text after a WHERE keyword.
            notExistsBlock.AppendText(builder, "\r\nWHERE\r\n"); 
        }

        void BuildEndSelectValuesBlock(StringBuilder builder, bool needBuildSelect)
        {
            // INSERT INTO ... SELECT <values> FROM (<values> ) dataTableAlias (COLUMN1, COLUMN2, ...)
            if (!needBuildSelect)
                return;

            // Closes the derived table and names its columns, as in ") AS d (id, a1)", so the
            // outer SELECT can refer to d's columns.
            builder
                .AppendLine()
                .Append(") AS ").Append(MultipleOptions.DataTableAlias)
                .AppendLine()
                .Append('(')
                .AppendLine();

            BuildFieldNames(builder);
            builder.Append(')');
		}

        #endregion вставка через SELECT

        void BuildFields(StringBuilder builder)
		{
			// build ( _XXXX , COLUMN1, COLUMN2, ...)
			builder.AppendLine("(");

			// Key field names come first, one per line. A comma is added only when Values columns
			// follow, and then BuildFieldNames writes those. Every value builder must keep this
			// same order.
			if (_generateKeys != null)
			{
				string keyFields = string.Join(
					"," + Environment.NewLine,
					_generateKeys.Select(k => "\t" + k.FieldName));
				builder.Append(keyFields);

				if (Values.Count > 0)
					builder.AppendLine(",");
            }

			BuildFieldNames(builder);

			builder.AppendLine(")");
		}

        #region Oracle

        void BuildOracleMultipleCheckExistenceJoinCore(StringBuilder builder, Join checkExistenceJoin)
        {
            // Every Values column is selected from the derived table in key order.
            List<string> fields = Values.Keys.ToList();
            var dataTableAlias = MultipleOptions.DataTableAlias;
            if (string.IsNullOrEmpty(dataTableAlias))
                throw new InvalidOperationException("DataTableAlias");

            // INSERT INTO ... SELECT <values> FROM [ <values> ] dataTableAlias  WHERE NOT EXISTS (...) 
            // example :
            //  INSERT INTO TABLE1(id, a1)
            //  SELECT _XXXX, id, a1 
            //  FROM(9999, 'a1') d(id, a1)
            //  WHERE NOT EXISTS(SELECT 1 FROM TABLE1 t1 WHERE t1.id = d.id);


            builder.Append("INSERT INTO ").AppendLine(TableName);
            BuildFields(builder);
            // Writes the SELECT over the values as a derived table named by the alias, passing the
            // full column list for both column arguments.
            BuildOracleMultipleWithSelectBlock(builder, dataTableAlias, fields, fields, false, true);

            // WHERE terms are merged into the join's own On condition before the join text is
            // written.
            if (ExistTermsInWhereBlock)
                checkExistenceJoin.On.Add(Where);

            builder.AppendLine();
            checkExistenceJoin.GetText(builder);

            TermBlock notExistsBlock = MultipleOptions.GetCheckExistenceTerm();

            notExistsBlock.AppendText(builder, "\r\nWHERE\r\n");
        }

        /// <summary>
        /// Chooses the INSERT INTO ... SELECT ... UNION ALL form when AllowInsertInto permits.
        /// Otherwise it uses INSERT ALL with one INTO clause per row.
        /// </summary>
        void BuildOracleMultipleCore(StringBuilder builder, int lastValuesIndex)
        {        
            // могут быть подзапросы
            if (AllowInsertInto())
            {
                BuildOracleMultipleCoreInsertInto(builder);
                return;
            }

            // insert all 
            BuildOracleMultipleCoreInsertAll(builder, lastValuesIndex);
        }


        void BuildOracleMultipleCoreInsertInto(StringBuilder builder)
        {
            //https://docs.oracle.com/cd/E11882_01/server.112/e41084/statements_9014.htm#CJACJGGB
            //  INSERT INTO TABLENAME(id, a1, a2, a3)
            //  SELECT 1,1,1,101 FROM DUAL
            //  UNION ALL 
            //  SELECT 2,1,1,102 FROM DUAL
            //  UNION ALL 
            //  SELECT 3,1,1,103 FROM DUAL
            //;

            int lastValuesIndex = ((List<object>)Values.First().Value).Count - 1;

            // The rows are wrapped in a WITH "SRC" CTE and selected back out. Each row becomes a
            // SELECT ... FROM DUAL with column aliases. Two rows give, for example: SELECT 1 as
            // ID, 'a' as NAME FROM DUAL UNION ALL SELECT 2 as ID, 'b' as NAME FROM DUAL.
            builder.AppendLine("INSERT INTO " + TableName);
            BuildFields(builder);

            builder.AppendLine("SELECT * FROM (WITH \"SRC\" AS (");

            for (int valuesIndex = 0; valuesIndex <= lastValuesIndex; ++valuesIndex)
            {
                if (valuesIndex > 0)
                    builder.AppendLine("UNION ALL");
 
                builder.AppendLine(SelectRowAsSelectFromDual(valuesIndex));
            }
            builder.AppendLine(")SELECT * FROM \"SRC\") \"SRC\"");
        }


        string SelectRowAsSelectFromDual(int rowIndex)
        {
            List<string> asStrings = GetRowValuesAsString(rowIndex);

            // Pairs column names with the row's value texts in key order. Zip stops at whichever
            // sequence is shorter.
            var withColumns = Values.Keys.Zip(asStrings,
                (string columnName, string columnValue) => $"{columnValue} as {columnName}"); // 10551 as CODE
            return "SELECT " + string.Join(", ", withColumns) + " FROM DUAL";
        }

        void BuildOracleMultipleCoreInsertAll(StringBuilder builder, int lastValuesIndex)
        {
            // Each row repeats the full INTO table (columns) VALUES (...) clause.
            builder.AppendLine("INSERT ALL");

            for (int valuesIndex = 0; valuesIndex <= lastValuesIndex; ++valuesIndex)
            {
                builder.Append("INTO ").AppendLine(TableName);
                BuildFields(builder);
                builder.AppendLine("VALUES").AppendLine("(");

                var rowValues = GetRowValues(valuesIndex);

                builder.Append('\t').AppendLine(string.Join(", ", rowValues));

                builder.AppendLine(")").AppendLine();
            }

            // INSERT ALL must end with a subquery. SELECT n FROM DUAL, with n the row count
            // (SELECT 3 FROM DUAL for three rows), supplies a single-row one.
            builder.Append(string.Format("SELECT {0} FROM DUAL", lastValuesIndex + 1));
        }

        bool AllowInsertInto()
        {
            // Oracle 11 or lower always gets the INSERT ALL form.
            if (Database.Features.IsOracleVersion11OrLower)
                return false;

            var firstValuesCount = ((List<object>)Values.First().Value).Count;
            for (int valuesIndex = 0; valuesIndex < firstValuesCount; ++valuesIndex)
            {
                List<string> asStrings = GetRowValuesAsString(valuesIndex);
                // Any value text in any row that starts with :p forces INSERT ALL. Only row sets
                // without such texts use the UNION ALL form.
                if (asStrings.Any(rw => rw.StartsWith(":p")))
                    return false;
            }

            return true;
        }

        void BuildOracleMultipleHasOutputFieldsCore(StringBuilder builder, List<string> outputFields, int lastValuesIndex)
        {
            // Builds an anonymous PL/SQL block and rejects an empty output field list.
            if (outputFields.IsNullOrEmpty())
                throw new ArgumentNullException(nameof(outputFields));

            var outputTableName = Database.Naming.EscapeVariableName(MultipleOptions.OutputTableName);

            var itemListVarNames = new List<string>(outputFields.Count);
            builder.AppendLine("DECLARE");
            // Declares one nested table type and variable per output field, typed after that table
            // column. Fields ID and CODE give ItemListType1/itemList1 and ItemListType2/itemList2.
            for (int i = 0; i < outputFields.Count; ++i)
            {
                var fieldName = outputFields[i];
                var itemIndexText = (i + 1).ToString();
                var typeName = "ItemListType" + itemIndexText;
                var itemListName = "itemList" + itemIndexText;

                itemListVarNames.Add(itemListName);

                builder.AppendFormat(" TYPE {0} IS TABLE OF {1}%TYPE;", typeName, Field(TableName, fieldName)).AppendLine()
                .AppendFormat("    {0} {1};", itemListName, typeName).AppendLine();
            }

            builder.AppendLine("BEGIN");
            // Each row is inserted on its own with RETURNING ... BULK COLLECT INTO the lists. A
            // loop then copies the list entries into the output table.
            for (int valuesIndex = 0; valuesIndex <= lastValuesIndex; ++valuesIndex)
            {
                List<object> rowValues = GetRowValues(valuesIndex);
                string outputText = string.Join(", ", outputFields);

                builder.Append("INSERT INTO ").AppendLine(TableName);
                BuildFields(builder);
                builder
                    .Append("VALUES (").Append(string.Join(", ", rowValues)).AppendLine(")")
                    .Append("RETURNING ").Append(outputText)
                    .Append(" BULK COLLECT INTO ").Append(string.Join(", ", itemListVarNames))
                    .AppendLine(";");

                // The loop bounds come from the first list. The same RETURNING fills every list,
                // so all lists have the same length.
                builder.AppendLine().AppendFormat("FOR i IN {0}.FIRST..{0}.LAST", itemListVarNames[0]).AppendLine();
                builder.AppendLine("LOOP").AppendFormat("   INSERT INTO {0} ({1}) VALUES({2});", outputTableName, outputText,
                    string.Join(", ", itemListVarNames.Select(s => s + "(i)")))
                .AppendLine().AppendLine("END LOOP;").AppendLine();
            }

            builder.AppendLine("END;");
            _ignoreExecutionResult = true;
        }

        void BuildOracleMultiplePart(StringBuilder builder)
        {
            //  MULTIPLE_FIELDS
            CheckTableValues();

            // The per-row lists are checked first, and the row count comes from the first column.
            var lastValuesIndex = ((List<object>)Values.First().Value).Count - 1;
            // Values
            var outputFields = MultipleOptions?.GetFields();
            // Output capture needs output fields, an output table and a data alias together.
            // Combining it with an existence check throws NotImplementedException.
            bool buildInsertIntoSelectBlock =
                !outputFields.IsNullOrEmpty() &&
                MultipleOptions?.OutputTableName != null &&
                MultipleOptions?.DataTableAlias != null;
            var checkNotExists = MultipleOptions?.GetCheckExistenceJoin();

            if (buildInsertIntoSelectBlock && checkNotExists != null)
                throw new NotImplementedException();

            // Precedence is output capture first, then the existence check, then the plain
            // multi-row form.
            if(buildInsertIntoSelectBlock)
            {
                BuildOracleMultipleHasOutputFieldsCore(builder, outputFields, lastValuesIndex);
                return;
            }

            if(checkNotExists != null)
            {
                BuildOracleMultipleCheckExistenceJoinCore(builder, checkNotExists);
                return;
            }

            BuildOracleMultipleCore(builder, lastValuesIndex);
        }

        #endregion Oracle


        #region PostgreSql

        void BuildPostgreSqlMultiplePart(StringBuilder builder)
        {
            // The optional wrapping SELECT is opened before VALUES so that its closing alias and
            // the existence join can follow the rows.
            bool buildSelect = BuildBeginSelectValuesBlock(builder);

            // VALUES (<col1 val>, <col2 val>, ...), (<col1 val>, <col2 val>, ...), ...

            builder.Append("VALUES");

            CheckTableValues();

            int lastValuesIndex = ((List<object>)Values.First().Value).Count - 1;
            for (int valuesIndex = 0; valuesIndex <= lastValuesIndex; ++valuesIndex)
            {
                builder.AppendLine().AppendLine("(");
                List<string> asStrings = GetRowValuesAsString(valuesIndex);

                for (int i = 0; i < asStrings.Count; i++)
                {
                    string field = asStrings[i];
                    // Value texts starting with "@ lose their surrounding double quotes, so "@p1"
                    // becomes @p1 and is not a quoted identifier.
                    if(field.StartsWith("\"@"))
                        asStrings[i] = field.Trim('"');
                }

                builder.Append('\t').AppendLine(string.Join(", ", asStrings));
                builder.Append(')');
                // Rows are separated by commas, with none after the last row.
                if (valuesIndex != lastValuesIndex)
                    builder.Append(',');
            }

            BuildEndSelectValuesBlock(builder, buildSelect);
            BuildCheckExistenceJoin(builder);
        }

		void BuildPostgreSqlText(StringBuilder builder)
		{
            // A null column entry is rejected before any text is written.
            if (Values.Values.Any(value => value == null))
                throw new InvalidOperationException("Values contains null element");

            builder.Append("INSERT INTO ").AppendLine(TableName);
			builder.AppendLine("(");

			// Key field names pass through the naming rules here, unlike BuildFields, and are
			// followed by the Values columns with no alias.
			if (!_generateKeys.IsNullOrEmpty())
			{
				var keyFields = string.Join(
					"," + Environment.NewLine,
					_generateKeys.Select(k => "\t" + Database.Naming.GetFieldName(k.FieldName)));
				builder.Append(keyFields);

				if (Values.Count > 0)
					builder.Append("," + Environment.NewLine);
			}

            BuildFieldNamesWithAlias(builder, null);

			builder.AppendLine(")");

            // COLS[, COLN]) SELECT <Values> FROM ...
            if (_generateKeys.IsNullOrEmpty())
            {
                if (MultipleOptions != null)
                {
                    BuildPostgreSqlMultiplePart(builder);
                }
                else
                {
                    // When a not-exists select follows, the values become a SELECT list so that a
                    // WHERE clause can come after them; VALUES cannot take one.
                    if(CheckNotExistsSelect == null)
                    {
                        builder.AppendLine("VALUES");
					    builder.AppendLine("(");
                    }
                    else
                    {
                        builder.Append("SELECT ");
                    }

					// GetFieldValueSql returns value.ToString(), so each value's text is written
					// as it stands.
					var fieldsCode = Values.Select(value => "\t" + GetFieldValueSql(value.Key, value.Value)).ToList();
					for (int i = 0; i < fieldsCode.Count; i++)
					{
						string field = fieldsCode[i];
						if(field.StartsWith("\"@"))
							fieldsCode[i] = field.Trim('"');
					}

					builder.AppendLine(string.Join("," + Environment.NewLine, fieldsCode));

                    if (CheckNotExistsSelect == null)
                    {
                        builder.Append(')');

                        // ON CONFLICT DO NOTHING is added only after a closed VALUES list. The
                        // SELECT form never gets it.
                        if (IgnoreConflicts)
                        {
                            builder.Append(
                                " ON CONFLICT DO NOTHING "); // https://www.postgresql.org/docs/9.5/sql-insert.html
                        }
                    }
                }
            }
            else
			{
				// Key Generator
				builder.AppendLine("SELECT");

                // Key-generator form: the key expressions are followed by each value, in the same
                // order as the column list.
                for (int i = 0; i < _generateKeys.Count; ++i)
                {
                    if (i > 0)
                        builder.Append("," + Environment.NewLine);
                    builder.Append('\t');
                    _generateKeys[i].GetPostgreSqlText(builder);
                }

                foreach (object element in Values.Values)
				{
					builder.Append("," + Environment.NewLine);
					builder.Append("\t" + element);
				}

				builder.Append(Environment.NewLine);
			}

            // The not-exists select is appended last and introduced with WHERE.
            AppendPostgreSqlCheckNotExistsSelect(builder, "WHERE");
		}

		#endregion PostgreSql

		#region Use Select Identity
		/// <summary>
		/// With setOnlyIfGreater, an existing int fixed value that is equal or greater is kept. Otherwise the new value
		/// replaces it and resets the reader. With 10 set, passing 7 keeps 10 and passing 12 sets
		/// 12, and a non-int current value is always replaced.
		/// </summary>
		public void SetIntFixedIdentityValue(int identityValue, bool setOnlyIfGreater = true)

        {
            if (setOnlyIfGreater && _fixedIdentityValue is int intFixedIdentityValue)
            {
                if (intFixedIdentityValue >= identityValue)
                    return;
            }
            FixedIdentityValue = identityValue;
        }
        #endregion

        /// <summary>
        /// Inserts carry no authenticator: the getter is always empty and assignments are ignored.
        /// </summary>
        public override string Authenticator { get => string.Empty; set { } }

        /// <summary>
        /// value is non-null here because BuildPostgreSqlText rejects null entries before calling
        /// this.
        /// </summary>
        public string GetFieldValueSql(string fieldName, object value) => value.ToString();
    }
}

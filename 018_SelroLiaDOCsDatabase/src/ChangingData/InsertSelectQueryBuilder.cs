/*
 * Builds an INSERT INTO … SELECT statement for SQL Server, PostgreSQL and Oracle. The target table
 * and a SelectQueryBuilder are set by the factories, which also give the Select the insert query's
 * Parameters, so both parts share one parameter collection. Callers add insert columns together
 * with matching SELECT expressions, and the two lists must stay aligned by position. Where
 * conditions belong to the SELECT. On Oracle the statement is executed directly: a plain insert is
 * tried first and, if it fails, a cursor loop is used that skips failing rows. Rows affected are
 * worked out from COUNT(*) before and after the insert.
 */
using System;
using System.Data.Common;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Interfaces;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Select.Functions;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.Database.ChangingData
{
	public class InsertSelectQueryBuilder : ChangingDataQueryBuilder, IIdentityDependentQuery, IInsertQuery, ICryptoWriteQuery, ICryptoReadQuery, IEncryption
	{
		/// <summary>
		/// Insert column list, in order; position N must match the Nth field of Select, which the
		/// SetFieldValue overloads keep by adding to both at once.
		/// </summary>
		private readonly System.Collections.Generic.List<string> _fields = new System.Collections.Generic.List<string>();

		/// <summary>
		/// Several factories pass a null table name and assign TableName afterwards through
		/// Table(...).
		/// </summary>
		protected InsertSelectQueryBuilder(string tableName, DatabaseGateway database)
			: base(tableName, database)
		{
		}

		public static InsertSelectQueryBuilder Create(string destinationTable, string sourceTable, DatabaseGateway database)
		{
			var instance = new InsertSelectQueryBuilder(destinationTable, database)
			{
				Select = SelectQueryBuilder.Create(sourceTable, database),
			};

			// Sharing the collection lets parameters bound while building the SELECT or its Where
			// be sent with the insert statement.
			instance.Select.Parameters = instance.Parameters;

			return instance;
		}

		public static InsertSelectQueryBuilder Create(string destinationTable, SelectQueryBuilder sourceTableSelect, DatabaseGateway database)
		{
			if (sourceTableSelect == null)
				throw new ArgumentNullException(nameof(sourceTableSelect));

			// A ready-made select must carry an alias, or an InvalidOperationException is raised.
			if (string.IsNullOrEmpty(sourceTableSelect.SelectAlias))
				throw new InvalidOperationException(nameof(sourceTableSelect) + ".SelectAlias is null or empty");

			var instance = new InsertSelectQueryBuilder(destinationTable, database)
			{
				Select = sourceTableSelect,
			};

			instance.Select.Parameters = instance.Parameters;

			return instance;
		}

		public static InsertSelectQueryBuilder Create(ParameterGroup parameterGroup, SelectQueryBuilder sourceTableSelect, DatabaseGateway database)
		{
			return Create(database.Naming.GetTableName(parameterGroup.TableName), sourceTableSelect, database);
		}

		public static InsertSelectQueryBuilder Create<TEnum>(TEnum destinationTable, string sourceTable, DatabaseGateway database)
			where TEnum : Enum
		{
			var instance = new InsertSelectQueryBuilder(null, database);
			instance.TableName = instance.Table(destinationTable);
			// The source name is escaped with EscapeVariableName before it reaches the select.
			instance.Select = SelectQueryBuilder.Create(database.Naming.EscapeVariableName(sourceTable), database);

			instance.Select.Parameters = instance.Parameters;

			return instance;
		}

		/// <summary>
		/// The single enum serves as both the insert target and the SELECT source.
		/// </summary>
		public static InsertSelectQueryBuilder Create<TEnum>(TEnum sourceTable, DatabaseGateway database)
			where TEnum : Enum
		{
			var instance = new InsertSelectQueryBuilder(null, database);
			instance.TableName = instance.Table(sourceTable);
			instance.Select = SelectQueryBuilder.Create(sourceTable, database);

			instance.Select.Parameters = instance.Parameters;

			return instance;
		}

		/// <summary>
		/// As the code is written, the enum argument becomes the INSERT target and the
		/// ParameterGroup, under the given alias, becomes the SELECT source.
		/// </summary>
		public static InsertSelectQueryBuilder Create<TEnum>(TEnum sourceTable, ParameterGroup destinationTable, string destonationTableAlias, DatabaseGateway database)
			where TEnum : Enum
		{
			var instance = new InsertSelectQueryBuilder(null, database);
			instance.TableName = instance.Table(sourceTable);
			instance.Select = SelectQueryBuilder.Create(destinationTable, destonationTableAlias, database);

			instance.Select.Parameters = instance.Parameters;

			return instance;
		}

		public static InsertSelectQueryBuilder Create(ParameterGroup sourceTable, DatabaseGateway database)
		{
			return CreateQueryFromParameterGroup(sourceTable, database);
		}

		public static InsertSelectQueryBuilder Create(ParameterGroup sourceTable, string destonationTableAlias, DatabaseGateway database)
		{
			return CreateQueryFromParameterGroup(sourceTable, database, destonationTableAlias);
		}

		/// <summary>
		/// The same group is both insert target and select source; the alias, when given, is used
		/// for the select's table.
		/// </summary>
		private static InsertSelectQueryBuilder CreateQueryFromParameterGroup(ParameterGroup sourceTable, DatabaseGateway database, string destinationTableAlias = null)
		{
			var instance = new InsertSelectQueryBuilder(null, database);
			instance.TableName = instance.Table(sourceTable);
			instance.Select = destinationTableAlias is null ? SelectQueryBuilder.Create(sourceTable, database) : SelectQueryBuilder.Create(sourceTable, destinationTableAlias, database);

			instance.Select.Parameters = instance.Parameters;

			return instance;
		}

		/// <summary>
		/// sourceTable feeds the SELECT and destinationTable becomes the INSERT target.
		/// </summary>
		public static InsertSelectQueryBuilder Create(ParameterGroup sourceTable, ParameterGroup destinationTable, DatabaseGateway database)
		{
			var instance = new InsertSelectQueryBuilder(null, database);
			instance.TableName = instance.Table(destinationTable);
			instance.Select = SelectQueryBuilder.Create(sourceTable, database);

			instance.Select.Parameters = instance.Parameters;

			return instance;
		}

		public SelectQueryBuilder Select { get; private set; }

		public override string ShortDescription => "INSERT INTO " + TableName + " FROM TABLE (" + Select.TableName + ")";

		public bool ReturnIdentity
        {
            get => IdentityReader != null;
			// Setting true creates a reader matching the current database server; false drops it,
			// which also turns off ReturnRecordset.
			set => IdentityReader = value ? IdentityReadersFactory.Create(Database.DatabaseServer) : null;
		}

		public IdentityReader IdentityReader { get; set; }

		public override bool ReturnRecordset => ReturnIdentity;

		/// <summary>
		/// The name is stored as given, while AddInsertFields formats each name through Field.
		/// </summary>
		public InsertSelectQueryBuilder AddInsertField(string fieldName)
		{
			_fields.Add(fieldName);

			return this;
		}

		public InsertSelectQueryBuilder AddInsertFields(System.Collections.Generic.IEnumerable<string> fieldNames)
		{
			foreach (var fieldName in fieldNames)
				_fields.Add(Field(fieldName));

			return this;
		}

		public InsertSelectQueryBuilder AddInsertFields<TEnum>(System.Collections.Generic.IEnumerable<TEnum> fieldNameItems)
			where TEnum : Enum
		{
			foreach (var fieldNameItem in fieldNameItems)
				_fields.Add(Field(fieldNameItem));

			return this;
		}

		public InsertSelectQueryBuilder AddSelectField(string fieldName)
		{
			Select.AddField(fieldName);

			return this;
		}

		/// <summary>
		/// The same name is used both as the insert column and as the selected column.
		/// </summary>
		public InsertSelectQueryBuilder SetFieldValue(string fieldName)
		{
			AddInsertField(fieldName);
			AddSelectField(fieldName);

			return this;
		}

		public InsertSelectQueryBuilder SetFieldValue<TEnum>(TEnum fieldName)
			where TEnum : Enum
		{
			return SetFieldValue(Field(fieldName));
		}

		public InsertSelectQueryBuilder SetFieldValue(ParameterInfo field)
		{
			return SetFieldValue(Field(field));
		}

		public InsertSelectQueryBuilder SetFieldValue(string fieldName, EscapedValue value)
		{
			return SetFieldValue(fieldName, value.Value);
		}

		/// <summary>
		/// The string is added to the SELECT as the expression text for this column, for example a
		/// literal or an expression.
		/// </summary>
		public InsertSelectQueryBuilder SetFieldValue(string fieldName, string value)
		{
			AddInsertField(fieldName);
			Select.AddField(value);

			return this;
		}

		public InsertSelectQueryBuilder SetFieldValue<TEnum>(TEnum fieldName, string value)
			where TEnum : Enum
		{
			return SetFieldValue(Field(fieldName), value);
		}

		public InsertSelectQueryBuilder SetFieldValue<TEnum>(TEnum fieldName, EscapedValue value)
			where TEnum : Enum
		{
			return SetFieldValue(Field(fieldName), value);
		}

		public InsertSelectQueryBuilder SetFieldValue<TEnum1, TEnum2>(TEnum1 insertField, TEnum2 selectField)
			where TEnum1 : Enum
			where TEnum2 : Enum
		{
			return SetFieldValue(Field(insertField), Field(selectField));
		}

		public InsertSelectQueryBuilder SetFieldValue(ParameterInfo field, string value)
		{
			return SetFieldValue(Field(field), value);
		}

		public InsertSelectQueryBuilder SetFieldValue(ParameterInfo insertField, ParameterInfo selectField)
		{
			return SetFieldValue(Field(insertField), Field(selectField));
		}

		public InsertSelectQueryBuilder SetFieldValue(string fieldName, CaseFieldBase caseField)
		{
			AddInsertField(fieldName);
			Select.AddCaseField(caseField);

			return this;
		}

		public InsertSelectQueryBuilder SetFieldValue<TEnum>(TEnum fieldName, CaseFieldBase caseField) where TEnum : Enum
		{
			return SetFieldValue(Field(fieldName), caseField);
		}

		/// <summary>
		/// Filters are not rendered by the insert itself; Where hands out the SELECT's block, so
		/// conditions land in the SELECT part.
		/// </summary>
		protected override bool SupportsWhereBlock => false;

		public override TermBlock Where => Select.Where;

		public override void GetSqlText(StringBuilder builder)
		{
			// The context is created lazily and reused on later calls; the select's initialization
			// text is written before anything else.
			Context = Context ?? new QueryContext(this);

			Select.BuildInitializeText(Database, Context);

			AppendSqlCheckNotExistsSelect(builder);
			
			var recursive = Select.RecursiveQuery != null;

			// A recursive CTE has to come before INSERT INTO, so it is written here and the select
			// is told not to emit it again.
			if (recursive)
				Select.RecursiveQueries.GetSqlText(builder);

			builder.Append("INSERT INTO ");
			builder.Append(TableName);

			AddFields(builder);

			Select.GetSqlText(builder, addRecursiveQuery: !recursive);

			// With identity requested, a separate batch statement after the semicolon reads the
			// new identity.
			if (IdentityReader != null)
			{
				builder.AppendLine(";");
				IdentityReader.AppendSqlBatchText(builder, TableName, Database);
			}
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			builder.Append("INSERT INTO " + TableName);
			AddFields(builder);

			// Inside this block the select renders with Top and Offset at zero, so it writes no
			// paging of its own. LIMIT and OFFSET are then appended after the not-exists
			// condition, which is joined with AND.
			using (new FixValue<int>(Select, nameof(Select.Top), 0))
			using (new FixValue<long>(Select, nameof(Select.Offset), 0L))
			{
				Select.GetPostgreSqlText(builder);
			}

			AppendPostgreSqlCheckNotExistsSelect(builder, " AND");

			if (Select.Top > 0 && Select.SelectMode != SelectMode.CountOnly)
				builder.AppendFormat(" LIMIT {0} ", Select.Top);

			if (Select.Offset > 0 && Select.SelectMode != SelectMode.CountOnly)
				builder.AppendFormat(" OFFSET {0} ", Select.Offset);

			// PostgreSQL gives the inserted rows back through RETURNING instead of a separate
			// identity query.
			if (IdentityReader != null)
				builder.AppendLine(" returning *;");
		}

		public override object ExecuteOracle(ExecuteType type)
		{
			// A non-null result from the existence check means the insert is skipped and 0 rows
			// are reported.
			if (CheckNotExistsSelect?.ExecuteScalar() != null)
				return 0;

			var checkCountQuery = SelectQueryBuilder.Create(TableName, Database).AddField(SysFunc.Count(SelectQueryBuilder.SelectAll));

			// Row counts are taken around the insert because the statement runs as NonQuery text.
			// For example, 10 rows before and 13 after gives 3.
			var recordCountBefore = checkCountQuery.ExecuteInt();

			var queryTextBuilder = new StringBuilder();
			var dbParametersBefore = GetParametersSnapshot(); // MSSQL ADO.Net при БД Оракл изменяет порядок некоторых параметров в гриде уже в процессе выполнения запроса, поэтому
															  // мы заранее сохраняем исходный порядок в коллекции

			try
			{
				// The plain INSERT … SELECT is tried first; any exception falls back to the cursor
				// form, which inserts row by row and skips rows that fail. Both attempts use the
				// same parameter snapshot.
				BuildOracleTextCore(queryTextBuilder, false);
				Database.Execute(ExecuteType.NonQuery, queryTextBuilder.ToString(), dbParametersBefore);
			}
			catch
			{
				queryTextBuilder.Clear();

				BuildOracleTextCore(queryTextBuilder);
				Database.Execute(ExecuteType.NonQuery, queryTextBuilder.ToString(), dbParametersBefore);
			}

			var recordCountAfter = checkCountQuery.ExecuteInt();
			var rowsAffected = recordCountAfter - recordCountBefore;

			if (type == ExecuteType.NonQuery)
				return rowsAffected;

			// For non-NonQuery calls, the identity reader's result wins when one is set; otherwise
			// the row difference is returned.
			return IdentityReader?.ExecuteOracle(type, TableName, Database) ?? rowsAffected;
		}

		private void AddFields(StringBuilder builder)
		{
			// With no columns listed, the SELECT must produce values in the table's own column
			// order.
			if (_fields.Count > 0)
			{
				builder.Append(" (");
				builder.Append(string.Join(", ", _fields));
				builder.AppendLine(")");
			}
			else
			{
				builder.AppendLine(" ");
			}
		}

		public override void GetOracleText(StringBuilder builder)
		{
			// Rendering for display uses the plain insert without the query name.
			BuildOracleTextCore(builder, addQueryName: false);
		}

		private void BuildOracleTextCore(StringBuilder queryTextBuilder, bool useCursor = true, bool addQueryName = true)
		{
			// When the existence check finds a row, nothing is written to the builder.
			if (CheckNotExistsSelect?.ExecuteScalar() != null)
				return;

			if (addQueryName && !CustomAppendQueryName)
			{
				AppendQueryName(queryTextBuilder);
				AppendQueryRemarks(queryTextBuilder);
			}

			var recursive = Select.RecursiveQuery != null;

			if (!useCursor)
			{
				queryTextBuilder.Append("INSERT INTO " + TableName);
				AddFields(queryTextBuilder);
				Select.GetOracleText(queryTextBuilder, out _, true, false);
				return;
			}

			queryTextBuilder.AppendLine("DECLARE")
				.AppendLine("I NUMBER;")
				.AppendLine("CURSOR IC IS")
				;

			// A recursive CTE list already exists, so the result CTE is added after a comma;
			// otherwise it opens a new WITH.
			if (recursive)
			{
				Select.RecursiveQueries.GetOracleText(queryTextBuilder);
				queryTextBuilder.AppendLine(",");
			}
			else
			{
				queryTextBuilder.Append("WITH ");
			}

			var resultTableAlias = Field(UniqueNaming.GenerateGlobalUniqueAlias());

			var queryBuilder = new StringBuilder();
			// complexFieldIndices lists select positions that are not read back through the cursor
			// record.
			Select.GetOracleText(queryBuilder, out var complexFieldIndices, addRecursiveQuery: !recursive, excludeSequenceFields: true);

			var aliasesWithInsertInto = new System.Collections.Generic.List<string>();
			var aliasesWithRecord = new System.Collections.Generic.List<string>();
			var fields = Select.Fields;

			for (int j = 0; j < fields.Count; j++)
			{
				var alias = $"C{j}";
				var field = fields[j];

				// For 3 fields with index 1 complex, the CTE columns are C0, C1, C2 and the VALUES
				// are R's C0, field 1's own Name, and R's C2.
				if (complexFieldIndices.Contains(j))
					aliasesWithRecord.Add(field.Name);
				else
					aliasesWithRecord.Add(Field("R", alias));
				
				aliasesWithInsertInto.Add(Field(alias));
			}

			queryTextBuilder.AppendLine(resultTableAlias + " (" + string.Join(", ", aliasesWithInsertInto) + ") AS")
				.AppendLine("(")
				.AppendLine(queryBuilder.ToString())
				.AppendLine(")")
				.AppendLine("SELECT * FROM " + resultTableAlias + ";")
				.AppendLine("BEGIN")
				.AppendLine("FOR R IN IC")
				.AppendLine("LOOP")
				.AppendLine("BEGIN")
				.AppendLine("INSERT INTO ").Append(TableName);

			AddFields(queryTextBuilder);

			queryTextBuilder
				.Append("VALUES (")
				.Append(string.Join(", ", aliasesWithRecord))
				.AppendLine(");")
				.AppendLine("EXCEPTION")
				.AppendLine("WHEN OTHERS THEN")
				.AppendLine("I := 0;")
				.AppendLine("END;")
				.AppendLine("END LOOP;")
				.AppendLine("END;");
		}

		void IIdentityDependentQuery.SetFieldValue(string fieldName, object id)
		{
			// A null id is written as the database's null literal, otherwise as its text form.
			string value = id == null ? Database.ValuesManager.NullValueString : $"{id}";
			int index = _fields.IndexOf(fieldName);
			// When the column is already listed, the select expression at the same index is
			// replaced; this relies on _fields and Select staying aligned.
			if (index < 0)
				SetFieldValue(fieldName, value);
			else
				Select.ResetField(index, value);
		}

		public virtual string Authenticator { get; set;}

		/// <summary>
		/// Always reports true; assignments are ignored.
		/// </summary>
		public virtual bool EncryptionSupported
		{
			get => true;
			set { }
		}

		public string GetFieldValueSql(string fieldName, object value)
		{
			// The field name is not used; a null value throws NullReferenceException.
			return value.ToString();
		}
	}
}

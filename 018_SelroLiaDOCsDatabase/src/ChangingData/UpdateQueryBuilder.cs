/*
 * Builds the text of SQL UPDATE statements for Oracle, PostgreSQL and SQL Server from a map of
 * field names to SQL value text (Values), a WHERE term block, optional joins, an optional
 * recursive CTE and optional multi-row value options, and runs the Oracle form. The Create
 * factories build the instance first and then resolve the table name through it. Each dialect's
 * text method picks one statement shape, checking the CTE model, MultipleOptions and FromTable
 * with the joins list in a fixed order, and private helpers fill in the SET list, the source rows
 * and the filter. The PostgreSQL and SQL Server text methods make sure a context exists and run
 * BuildInitializeText before any text is written, so nested terms, the CTE and the joins are
 * initialized first.
 */
namespace SelroLia.DOCs.Database.ChangingData
{
    using Caches;
    using Common;
    using Common.Extensions;
    using Data;
    using Extensions;
    using NLog.Extensions;
    using Select;
    using Terms;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;
    using System.Text;

	/// <summary>
	/// UPDATE query builder that keeps the target table, the SET values, the joins and the
	/// existence checks, and turns them into dialect-specific UPDATE, UPDATE ... SET (...) =
	/// (SELECT ...) or MERGE text.
	/// </summary>
	public class UpdateQueryBuilder : FieldValuesCryptoQueryBuilder, ICryptoWriteQuery, ICryptoReadQuery, IEncryption
	{
		/// <summary>
		/// Only UpdateFromCte is tested: in Oracle it takes the CTE tuple path, and in PostgreSQL
		/// and SQL Server it adds "FROM" with the CTE table when RecursiveQuery is set.
		/// </summary>
		public UpdateQueryBuilderModels UpdateModel { get; set; }

		/// <summary>
		/// Always empty, and assignments are discarded.
		/// </summary>
		public override string Authenticator { get { return String.Empty; } set { } }

		/// <summary>
		/// Column name to test. When it is non-empty, ExecuteOracle returns 0 if the cached check
		/// reports the column missing, PostgreSQL adds an EXISTS condition, and SQL Server prefixes
		/// the statement with an IF EXISTS guard.
		/// </summary>
		public string CheckFieldExistence { get; set; }

		/// <summary>
		/// When true, ExecuteOracle returns 0 for a missing table, PostgreSQL adds an
		/// information_schema EXISTS condition, and SQL Server prefixes the statement with IF
		/// OBJECT_ID guard.
		/// </summary>
		public bool CheckTableExistence { get; set; }

		/// <summary>
		/// A non-empty value switches Oracle and PostgreSQL to their FROM-based shapes and makes
		/// SQL Server append a FROM clause. It is also the substring used to split WHERE terms in
		/// GetOracleUpdateFromText.
		/// </summary>
		public string FromTable { get; set; }

		/// <summary>
		/// Read only by the PostgreSQL join-less FROM shape and the SQL Server FROM clause.
		/// </summary>
		public string FromTableAlias { get; set; }

		/// <summary>
		/// Raw hint text placed next to the UPDATE target through GetHintsQueryText, before the
		/// table name in Oracle and PostgreSQL and after the target in SQL Server.
		/// </summary>
		public string Hints { get; set; }

		/// <summary>
		/// CTE written ahead of the UPDATE in PostgreSQL and SQL Server. In plain Oracle updates it
		/// becomes a ROWID IN subquery instead, and it is required by BuildOracleUpdateFromCte,
		/// which dereferences it.
		/// </summary>
		public CTEQueryBuilder RecursiveQuery { get; set; }

		/// <summary>
		/// Text for logs and diagnostics only, e.g. TableName "T" and FromTable "S" give "UPDATE T
		/// FROM S".
		/// </summary>
		public override string ShortDescription
		{
			get
			{
				if (String.IsNullOrEmpty(FromTable))
					return $"UPDATE {TableName}";
				else return $"UPDATE {TableName} FROM {FromTable}";
			}
		}

		protected override bool SupportsWhereBlock => true;

		/// <summary>
		/// Recursion is allowed only when the base allows it and a CTE has been supplied.
		/// </summary>
		protected sealed override bool CanApplyRecursion => base.CanApplyRecursion && RecursiveQuery != null;

		/// <summary>
		/// Backing field for UseExecuteCommand, whose setter rejects servers other than SQL Server.
		/// </summary>
		private bool _useExecuteCommand;

		/// <summary>
		/// Joins in the order they were added. The Oracle FROM shape and the aliased PostgreSQL
		/// FROM shape require exactly one join, while the other FROM shapes render every join.
		/// </summary>
		private readonly List<Join> _joins = new List<Join>(2);

		/// <summary>
		/// Конструктор класса UpdateQueryBuilder.
		/// </summary>
		/// <param name="tableName">Обновляемая таблица.</param>
		/// <param name="database">Подключение к БД.</param>
		protected UpdateQueryBuilder(string tableName, DatabaseGateway database) : base(tableName, database)
		{
			// The context is created up front, and the PostgreSQL and SQL Server text methods fall
			// back to a new one only if Context is null at that point.
			CreateContext();
		}

		/// <summary>
		/// Создает построитель запросов для обновления записей в указанной таблице.
		/// </summary>
		/// <param name="tableName">Обновляемая таблица.</param>
		/// <param name="database">Подключение к БД.</param>
		/// <returns>Созданный построитель запросов.</returns>
		public static UpdateQueryBuilder Create(string tableName, DatabaseGateway database)
		{
			// The base receives null because Table() is an instance method, so the name can only
			// be resolved through the builder once the builder exists.
			var target = new UpdateQueryBuilder(null, database);
			target.TableName = target.Table(tableName);
			return target;
		}

		/// <summary>
		/// Same two-step construction as the string overload, with the name taken from an enum
		/// value.
		/// </summary>
		public static UpdateQueryBuilder Create<TEnum>(TEnum tableName, DatabaseGateway database) where TEnum : Enum
		{
			var target = new UpdateQueryBuilder(null, database);
			target.TableName = target.Table(tableName);
			return target;
		}

		/// <summary>
		/// Создает построитель запросов для обновления записей указанного справочника.
		/// </summary>
		/// <param name="table">Справочник.</param>
		/// <param name="database">Подключение к БД.</param>
		/// <returns>Созданный построитель запросов.</returns>
		public static UpdateQueryBuilder Create(ParameterGroup table, DatabaseGateway database)
		{
			// Same two-step construction, with the target table resolved from a ParameterGroup.
			var target = new UpdateQueryBuilder(null, database);
			target.TableName = target.Table(table);
			return target;
		}

		/// <summary>
		/// Shorthand for an inner join.
		/// </summary>
		public Join AddJoin(string tableName, string alias = "")
		{
			return AddJoin(tableName, JoinType.Inner, alias);
		}

		public Join AddJoin(string tableName, JoinType type, string alias = "")
		{
			// The alias goes through the template and is then mapped to the form for this
			// database's platform before the Join is built with this builder as its owner. The
			// returned Join is still open for the caller to add ON terms.
			var templateAlias = GetAliasByTemplate(alias);
			var platformAlias = DbSystemObjectsNameFactory.GetPlatformAlias(Database, templateAlias);
			var join = new Join(tableName, this, type, platformAlias);
			_joins.Add(join);
			return join;
		}

		public Join AddJoinQuery(Query subQuery, string alias, JoinType type = JoinType.Inner)
		{
			if(subQuery == null)
				throw new ArgumentNullException(nameof(subQuery));
			// A builder cannot join itself as its own subquery.
			if (object.Equals(this, subQuery))
				throw new InvalidOperationException("subQuery == this"); 
			var templateAlias = GetAliasByTemplate(alias);
			var platformAlias = DbSystemObjectsNameFactory.GetPlatformAlias(Database, templateAlias);
			// The subquery's parameters are copied and it is attached as a child before the join
			// is recorded. The Join gets an empty table name because its rows come from the
			// subquery.
			CopyJoinedQueryParameters(subQuery);
			AttachChildQuery(subQuery);
			var join = new Join(String.Empty, this, type, platformAlias, subQuery);
			_joins.Add(join);
			return join;
		}

		public override void BuildInitializeText(DatabaseGateway database, QueryContext context)
		{
			// The base runs first. If it sets SuppressInitializeTextBuilding, the WHERE block, the
			// CTE and the joins are skipped as well.
			base.BuildInitializeText(database, context);
			if (SuppressInitializeTextBuilding)
				return;
			Where.BuildInitializeText(database, context);
			RecursiveQuery?.BuildInitializeText(database, context);
			_joins.ForEach(join => join.BuildInitializeText(database, context));
		}

		/// <summary>
		/// The three guards return 0 without sending any command: when the table is missing, when
		/// the column is missing (both read from caches), or when CheckNotExistsSelect returns a
		/// non-null scalar. A null CheckNotExistsSelect gives null != null, which is false, so
		/// execution proceeds.
		/// </summary>
		public override object ExecuteOracle(ExecuteType type)
		{
			if (CheckTableExistence && !TableExistCache.Instance.CheckTableExists(Database, TableName))
				return 0;
			if (!String.IsNullOrEmpty(CheckFieldExistence) && !TableColumnsExistCache.Instance.CheckColumnExists(Database, TableName, CheckFieldExistence, true))
				return 0;
			if (CheckNotExistsSelect?.ExecuteScalar(false) != null)
				return 0;
			var text = new StringBuilder();
			GetOracleText(text);
			var commandText = text.ToString();
			// The parameters are captured only after the text has been built, so any parameters
			// added during text generation are included.
			var parameters = GetParametersSnapshot();
			return Database.Execute(type, commandText, parameters, CommandType.Text, CommandTimeout, "", 1);
		}

		/// <summary>
		/// Генерирует текст запроса обновления записей для Oracle.
		/// </summary>
		/// <param name="builder">Построитель запросов.</param>
		public override void GetOracleText(StringBuilder builder)
		{
			// The checks run in priority order: the CTE tuple model wins even if MultipleOptions
			// or FromTable are set, then multi-row values, then FromTable (exactly one join gives
			// the MERGE or constant form, no joins gives the correlated subselect form), and
			// otherwise a plain UPDATE.
			if(UpdateModel == UpdateQueryBuilderModels.UpdateFromCte)
				BuildOracleUpdateFromCte(builder);
			else if (MultipleOptions != null)
			{
				BuildOracleMultiplePart(builder);
			}
			else if (!String.IsNullOrEmpty(FromTable))
			{
				if (_joins.Count > 0)
					BuildOracleFromPart(builder);
				else
					GetOracleUpdateFromText(builder);
			}
			else
			{
				BuildOraclePart(builder);
			}
		}

		public override void GetPostgreSqlText(StringBuilder builder)
		{
			//!! особенности PostgreSQL как для Select
			Context = Context ?? new QueryContext(this);
			// This must run before any text is appended, because the term, CTE and join text
			// relies on the initialized context.
			BuildInitializeText(Database, Context);

			// The CTE text comes first so its WITH part precedes the UPDATE keyword.
			RecursiveQuery?.GetPostgreSqlText(builder);
			// The multi-row and FROM builders return their join conditions here instead of writing
			// an ON clause. They are then merged into the single WHERE below.
			string additionalTerms = null;
			if (MultipleOptions != null)
			{
				BuildPostgreSqlMultiplePart(builder, ref additionalTerms);
			}
			else if (!String.IsNullOrEmpty(FromTable))
			{
				BuildPostgreSqlFromPart(builder, ref additionalTerms);
			}
			else
			{
				BuildPostgreSqlPart(builder);
			}

			// In the CTE model the CTE table is joined through FROM, and the join condition is
			// expected among the Where terms.
			if (RecursiveQuery != null && UpdateModel == UpdateQueryBuilderModels.UpdateFromCte)
			{
				builder.AppendLine("FROM " + RecursiveQuery.Table);
			}

            // Without a not-exists check the Where terms and the join conditions open the WHERE.
            // With one, the check opens the WHERE and the remaining terms follow after AND.
            if (CheckNotExistsSelect == null)
            {
	            Where.AppendText(builder, "WHERE\r\n", additionalTerms);
            }
            else
            {
				AppendPostgreSqlCheckNotExistsSelect(builder, "WHERE");
				Where.AppendText(builder, "AND", additionalTerms);
            }

			//!!postgres проверка на существование таблицы
			if (CheckTableExistence)
			{
                builder.AppendLine();
                // WHERE is written only when neither the term block nor the join conditions
                // produced a condition, and otherwise the check is chained with AND.
                builder.AppendLine(Where.IsEmpty && String.IsNullOrEmpty(additionalTerms) ? "WHERE " : "AND ");
                // The table name is formatted straight into the literal, and the schema is the
                // database's schema.
                builder.AppendFormat("EXISTS (select 1  from information_schema.tables tables " +
				                     "where table_schema = '{1}' and tables.table_type like '%TABLE%' " +
				                     " and tables.table_name = '{0}' limit 1)", TableName, Database.Schema);
            }

			//!!postgres проверка на существование колонки
			if (!String.IsNullOrEmpty(CheckFieldExistence))
			{
                // Same WHERE or AND choice as the table check, here matching the table, column and
                // schema names in information_schema.columns.
                builder.AppendLine();
                builder.AppendLine(Where.IsEmpty && String.IsNullOrEmpty(additionalTerms) ? "WHERE " : "AND ");
                builder.AppendFormat("EXISTS (select 1 from information_schema.columns where " +
				                     "table_schema = '{2}' and table_name = '{0}' and column_name = '{1}' limit 1)", TableName, CheckFieldExistence, Database.Schema);
            }
		}

		/// <summary>
		/// Oracle form for FromTable with joins. It needs a target alias and exactly one join. If
		/// the join supplies constant rows, the statement is an UPDATE with EXISTS. If it wraps a
		/// SelectQueryBuilder, it becomes MERGE INTO ... USING. Any other join source throws.
		/// </summary>
		private void BuildOracleFromPart(StringBuilder builder)
		{
			Join outerJoin = null;
			ConstantSelectQueryBuilder constantValuesQuery = null;
			SelectQueryBuilder selectQuery = null;
			string selectAlias = null;
			if (String.IsNullOrEmpty(TableAlias))
				throw new ArgumentNullException(nameof(TableAlias));
			if (_joins.Count != 1)
				throw new InvalidOperationException($"Joins count: {_joins.Count}");
			outerJoin = _joins[0];
			var outerRelation = outerJoin.JoinByQuery;
			// Explicit SelectValues on the join take precedence over a constant builder used as
			// the join's query.
			constantValuesQuery = outerJoin.SelectValues ?? outerRelation as ConstantSelectQueryBuilder;
			selectQuery = outerRelation as SelectQueryBuilder;
			if (constantValuesQuery == null && selectQuery == null)
				throw new InvalidOperationException("constantValuesQuery and selectQuery are NULL's");
			if (selectQuery != null)
			{
				selectAlias = outerJoin.Alias;
			}
			var onTermsText = new StringBuilder();
			// The join's ON text is rendered once and reused as the correlation filter in both
			// subqueries.
			outerJoin.On.GetText(Database, onTermsText);
			var additionalTerms = onTermsText.ToString();
			// Each SET item uses the target alias, e.g. Values {Name: ":p1"} gives the
			// alias-qualified Name, then " = :p1".
			var setTermsText = Values.Select(v => GetFieldValueSql(Field(TableAlias, v.Key), v.Value)).Join(",\r\n");
			if (constantValuesQuery != null)
			{
				string constantValuesQueryAlias = constantValuesQuery.TableName;
				var constantValues = constantValuesQuery.ToString();
				// The rendered constant text is checked for " UNION ". If it is found, the EXISTS
				// source is wrapped as SELECT 1 FROM (...) alias so that the WHERE appended later
				// applies to the combined rows, not to the last UNION branch only.
				var unionAllExistence = constantValues.Contains(" UNION ");
				var firstConstField = constantValuesQuery.Field(constantValuesQueryAlias, Values.First().Key);
				var sqlField = Values.First().Value as string;
				// Only the first value is compared. If its SQL text equals the constant-query
				// field that Field() builds from the constant alias and that key, every value is
				// taken to be a constant column, and the tuple form SET (a.f1, a.f2) = (SELECT
				// c.f1, c.f2 FROM (...) c WHERE on) is used.
				if (firstConstField.Equals(sqlField, StringComparison.InvariantCultureIgnoreCase))
				{
					var fieldNames = Values.Keys.ToList();
					BuildOracleSetBlock(builder, fieldNames);
					builder.Append(" SELECT ");
					var constantFieldNames = fieldNames.Select(f => Field(constantValuesQueryAlias, f)).ToList();
					var constantFieldCount = constantFieldNames.Count;
					// Commas go between the names only. With three fields, indexes 0 and 1 get ",
					// " and index 2 gets none.
					for (var fieldIndex = 0; fieldIndex <= constantFieldCount - 1; fieldIndex++)
					{
						builder.Append(constantFieldNames[fieldIndex]);
						if (fieldIndex < constantFieldCount - 1)
							builder.Append(", ");
					}
					builder.AppendLine()
								 .AppendLine(" FROM (")
								 .Append(constantValues)
								 .AppendLine()
								 .Append(") ")
								 .AppendLine(constantValuesQueryAlias)
								 .Append("WHERE ")
								 .AppendLine(additionalTerms)
								 .AppendLine(")");
					builder.AppendLine("WHERE EXISTS (");
					if (unionAllExistence)
						builder.Append("SELECT 1 FROM (");
					builder.AppendLine(constantValues);
					if (unionAllExistence)
						builder.Append(") ").AppendLine(constantValuesQueryAlias);
				}
				else
				{
					// Otherwise the values are written as an ordinary SET list, and the constant
					// rows only decide through EXISTS which target rows are updated.
					builder.AppendLine("UPDATE " + TableName + " " + TableAlias)
								 .AppendLine("SET")
								 .AppendLine(setTermsText)
								 .AppendLine("WHERE EXISTS (")
								 .Append(constantValues);
				}
				// The EXISTS subquery is closed after the Where terms and the ON correlation are
				// appended together.
				Where.AppendText(builder, "WHERE\r\n", additionalTerms);
				builder.AppendLine().Append(')');
			}
			else
			{
				// For a select source, the join's ON text becomes MERGE's ON condition, so only
				// the builder's own Where terms go into the WHEN MATCHED update's WHERE.
				builder.AppendLine("MERGE INTO " + TableName + " " + TableAlias)
								 .AppendLine("USING")
								 .AppendLine(Table("(" + selectQuery.GetOracleText() + ")", selectAlias, true))
								 .AppendLine("ON " + additionalTerms)
								 .AppendLine("WHEN MATCHED THEN UPDATE")
								 .AppendLine("SET")
								 .AppendLine(setTermsText);
				Where.AppendText(builder, "WHERE\r\n", null);
			}
		}

		/// <summary>
		/// Oracle multi-row update. The rows come from the multiple-options data, each target row
		/// is matched on the On fields, and the remaining fields are written through a tuple SET
		/// subquery. Both aliases and at least one On field are required.
		/// </summary>
		private void BuildOracleMultiplePart(StringBuilder builder)
		{
			if (String.IsNullOrEmpty(TableAlias))
				throw new ArgumentNullException(nameof(TableAlias));
			var fields = Values.Keys.ToList();
			var selectAlias = MultipleOptions.DataTableAlias;
			if (String.IsNullOrEmpty(selectAlias))
				throw new ArgumentNullException(nameof(MultipleOptions.DataTableAlias));
			var joinFields = MultipleOptions.GetUpdateOnFields();
			if (joinFields.Count == 0)
				throw new InvalidOperationException("Empty On field");
			// For servers at or below the V12CR2 version constant, the Where terms are also folded
			// into the SET subquery's filter, and the outer WHERE is built from the join-only
			// block.
			var forSimpleScript = Database.ServerVersion <= DatabaseVersions.Oracle.V12CR2;
			var existsTermBlock = new TermBlock(this, LogicalOperatorType.And, "", "", null);
			var subExistsTermBlock = forSimpleScript ? new TermBlock(this, LogicalOperatorType.And, "", "", null) : null;
			// Keys are value field names and values are target column names. Each starts as an
			// identity pair, and On fields are then removed because they are matched and not
			// updated.
			var setTermFields = fields.ToDictionary(f => f, f => f);
			List<Terms.Term> leftJoinTerms = null;
			var sortField = Database.Naming.GetFieldName(TableAlias, SystemFields.Sort);
			var sortDataField = Database.Naming.GetFieldName(TableAlias, SystemFields.SortTable);
			foreach (var item in this.Where)
			{
				if (forSimpleScript)
					existsTermBlock.Add(item);
				var term = item as Terms.Term;
				if (term != null)
				{
					// Where terms on the target's Sort or SortTable system fields are kept aside
					// so the single-On-field branch can repeat them in the outer WHERE.
					if (String.Equals(term.FirstOperand, sortField, StringComparison.OrdinalIgnoreCase) ||
							String.Equals(term.FirstOperand, sortDataField, StringComparison.OrdinalIgnoreCase))
					{
						if (leftJoinTerms == null)
							leftJoinTerms = new List<Terms.Term>(2);
						leftJoinTerms.Add(term);
					}
				}
			}
			foreach (var f in joinFields)
			{
				// Each On field becomes the condition alias.f = dataAlias.f, joined with AND.
				existsTermBlock.AddTerm(TableAlias, f, "=", selectAlias, f);
				if (forSimpleScript)
					subExistsTermBlock.AddTerm(TableAlias, f, "=", selectAlias, f);
				setTermFields.Remove(f);
			}
			var dataFields = MultipleOptions.GetUpdateDataFields();
			if (dataFields.Count > 0)
			{
				foreach (var fields2 in dataFields)
				{
					if(!setTermFields.ContainsKey(fields2.DataField))
						throw new InvalidOperationException($"Field '{fields2.DataField}' not found");
					// A data-field mapping redirects a value field to another target column. For
					// example, Values {Id, Name} with On field Id and mapping Name→Title leave
					// {Name: Title}, so SET (a.Title) is filled from the Name column of the rows.
					setTermFields[fields2.DataField] = fields2.Field;
				}
			}
			// Throws when every value field is an On field, because nothing would be left to set.
			if (setTermFields.Count == 0)
				throw new InvalidOperationException("Empty update fields");
			var text = new StringBuilder();
			existsTermBlock.GetText(Database, text);
			var additionalTerms = text.ToString();
			CheckTableValues();
			// The target column names go into the SET tuple, while the source names are selected
			// in the same order from the rows.
			BuildOracleSetBlock(builder, setTermFields.Values);
			BuildOracleMultipleWithSelectBlock(builder,selectAlias,fields,setTermFields.Keys.ToList(),false);
			// The subquery's WHERE correlates each target row with its data row.
			builder.Append("WHERE ").AppendLine(additionalTerms)
						 .AppendLine(")");
			if (forSimpleScript)
			{
				// On older servers the outer filter is rebuilt from the On-field equalities alone.
				text.Clear();
				subExistsTermBlock.GetText(Database, text);
				additionalTerms = text.ToString();
			}
			if (joinFields.Count == 1)
			{
				const bool safeType = false;
				var joinField = joinFields[0];
				// For a single On field, the value stored under it must be a List<object> holding
				// that field's value for every row. The cast throws otherwise.
				var joinFieldValues = (List<object>)Values[joinField];
				var joinFieldValueType = Database.ValuesManager.GetValueParameterTypeID(joinFieldValues);
				var isForAlwaysFilter = true;
				var updateWhere = new TermBlock(this, LogicalOperatorType.And, "", "", null);
				if (leftJoinTerms != null)
				{
					foreach (var t in leftJoinTerms)//добавляем LEFT JOIN терм для данных без изменений
					{
						updateWhere.Add(t);
					}
				}
				// Target rows are limited to the listed key values through a one-of term instead
				// of a second EXISTS over the rows.
				updateWhere.AddOneOfTerm(Field(TableAlias, joinField), joinFieldValues, joinFieldValueType, false, safeType, isForAlwaysFilter, false);
				text.Clear();
				updateWhere.GetText(Database, text);
				additionalTerms = text.ToString();
				// On older servers the Where terms already sit inside the SET subquery, so the
				// outer WHERE holds only the sort terms and the key list. Newer servers append the
				// Where terms here.
				if (forSimpleScript)
				{
					builder.AppendLine("WHERE").AppendLine(additionalTerms);
				}
				else
				{
					Where.AppendText(builder, "WHERE\r\n", additionalTerms);
				}
			}
			else
			{
				// With several On fields, the rows are selected again inside EXISTS and correlated
				// on all On fields.
				builder.AppendLine("WHERE EXISTS (");
				BuildOracleMultipleWithSelectBlock(builder, selectAlias, fields);
				if (forSimpleScript)
				{
					builder.AppendLine("WHERE").AppendLine(additionalTerms);
				}
				else
				{
					Where.AppendText(builder, "WHERE\r\n", additionalTerms);
				}
				builder.AppendLine().Append(')');
			}
		}

		/// <summary>
		/// Plain Oracle UPDATE with unqualified field names. Hints come right after UPDATE, e.g.
		/// Hints "H" gives "UPDATE H T".
		/// </summary>
		private void BuildOraclePart(StringBuilder builder)
		{
			builder.AppendFormat("UPDATE {0}{1}\r\nSET\r\n", GetHintsQueryText(), TableName);
			var items = Values.Select(v => GetFieldValueSql(v.Key, v.Value));
			builder.AppendLine(items.Join(",\r\n"));
			if (RecursiveQuery == null)
			{
				Where.AppendText(builder, "WHERE\r\n", null);
			}
			else
			{
				// With a CTE, the affected rows are chosen by ROWID from a query that starts with
				// the CTE text, so the CTE can be used in Oracle's UPDATE.
				builder.AppendLine("WHERE ROWID IN (");
				RecursiveQuery.GetOracleText(builder);
				builder.Append("SELECT ROWID FROM ");
				builder.Append(TableName);
				Where.AppendText(builder, "WHERE\r\n", null);
				builder.AppendLine();
				builder.Append(')');
			}
		}

		/// <summary>
		/// Writes "UPDATE table alias SET ( alias-qualified fields ) = (" and leaves the tuple's
		/// subquery and its closing parenthesis to the caller.
		/// </summary>
		private void BuildOracleSetBlock(StringBuilder builder, ICollection<string> fields)
		{
			builder.AppendFormat("UPDATE {0} {1}\r\nSET\r\n(\r\n", TableName, TableAlias);
			builder.Append(' ');
			// This holds the last index, e.g. 2 fields give 1, so only the first field is followed
			// by a comma.
			var fieldCount = fields.Count - 1;
			var fieldIndex = 0;
			foreach (var f in fields)
			{
				builder.Append(Field(TableAlias, f));
				if (fieldIndex < fieldCount)
					builder.Append(", ");
				fieldIndex += 1;
			}
			builder.AppendLine().AppendLine(") = (");
		}

        #region UPDATE_FROM_CTE

        public TermBlock LinkToCteTerm { get; set; } // условие объединения с CTE таблицей, которое нельзя добавить в RecursiveQuery.Where

        /// <summary>
        /// Oracle CTE tuple update: SET (cols) = (CTE text, then SELECT values FROM the CTE table
        /// WHERE link terms), followed by the builder's own WHERE. RecursiveQuery must be set, and
        /// every value must be non-null because ToString is called on each.
        /// </summary>
        public void BuildOracleUpdateFromCte(StringBuilder builder)
        {
            StringBuilder tempBuilder = new StringBuilder();

            string columnsToUpdate = string.Join(",", Values.Keys);
			string valuesToUpdate = string.Join(",", Values.Select(x => x.Value.ToString()));
			// The Where terms and the link terms are rendered without a keyword prefix, so that
			// this method can place them itself.
			Where.AppendText(tempBuilder, String.Empty, null);
			string whereConditions = tempBuilder.ToString();

			tempBuilder.Clear();
			LinkToCteTerm?.AppendText(tempBuilder, String.Empty, null);
			string linkToCteTerms = tempBuilder.ToString();

            tempBuilder.Clear();
			RecursiveQuery.GetOracleText(tempBuilder);
			tempBuilder.AppendFormat(" SELECT {0} FROM {1} WHERE {2}", valuesToUpdate, RecursiveQuery.Table, linkToCteTerms);
			string cteQueryText = tempBuilder.ToString();

            tempBuilder.Clear();
			builder.AppendFormat(@"
                UPDATE {0} {1}
                   SET ({2}) = ({3})", TableName, TableAlias, columnsToUpdate, cteQueryText);

			if (!whereConditions.IsNullOrEmpty())
				builder.Append("WHERE " + whereConditions);
        }

		#endregion UPDATE_FROM_CTE

        /// <summary>
        /// PostgreSQL UPDATE ... SET ... FROM. With a target alias it needs exactly one join, uses
        /// the join's constant rows, subquery or table as the FROM source, and returns the ON text
        /// through additionalTerms for the caller's WHERE. Without an alias it writes FromTable and
        /// renders every join after it.
        /// </summary>
        private void BuildPostgreSqlFromPart(StringBuilder builder, ref string additionalTerms)
	    {
	        Join outerJoin = null;
	        ConstantSelectQueryBuilder constantValuesQuery = null;
	        SelectQueryBuilder selectQuery = null;
	        string tableName = null;
            string selectAlias = null;

	        builder.Append("UPDATE " + TableName);
	        var hasAlias = !String.IsNullOrEmpty(TableAlias);
	        if (hasAlias)
	        {
	            if (_joins.Count != 1)
	                throw new InvalidOperationException($"Joins count: {_joins.Count}");
	            outerJoin = _joins[0];
	            var outerRelation = outerJoin.JoinByQuery;
	            constantValuesQuery = outerJoin.SelectValues ?? outerRelation as ConstantSelectQueryBuilder;
	            selectQuery = outerRelation as SelectQueryBuilder;
	            tableName = outerJoin.Table;
                if (selectQuery != null)
                {
                    selectAlias = outerJoin.Alias;
                }

                builder.AppendLine(" " + TableAlias);
            }
	        else
	        {
	            builder.AppendLine();
	        }
	        // SET targets are left unqualified here, because PostgreSQL does not accept a
	        // table-qualified target column in SET.
	        builder.AppendLine(" SET")
	            .AppendLine(" " + Values.Select(v => GetFieldValueSql(v.Key, v.Value)).Join("," + Environment.NewLine + " "))
	            .Append(" FROM ");
	        if (hasAlias)
	        {
	            if (constantValuesQuery != null)
	            {
	                // Only the opening parenthesis and the constant text are written here, and the
	                // rest of the derived table's text comes from BuildTableFields.
	                builder.Append($"({constantValuesQuery}");
	                constantValuesQuery.BuildTableFields(builder);
	            }
	            else if (selectQuery != null)
	            {
	                builder.AppendLine(Table("(" + selectQuery.GetPostgreSqlText() + ")", selectAlias, true));
	            }
	            else if (!String.IsNullOrEmpty(tableName))
				{
					builder.AppendLine(Table(tableName, selectAlias, true));
				}
				else
	            {
					throw new InvalidOperationException("Table");
	            }

	            var onTermsText = new StringBuilder();
	            outerJoin.On.GetText(Database, onTermsText);
	            additionalTerms = onTermsText.ToString();
            }
	        else
	        {
	            // Join-less alias form: FromTable with its optional alias, then each join's own
	            // text on its own line.
	            builder.Append(FromTable);
	            if (!String.IsNullOrEmpty(FromTableAlias))
	                builder.AppendLine(" " + FromTableAlias);
	            else
	                builder.AppendLine();
	            foreach (var j in _joins)
	            {
	                j.GetText(builder);
	                builder.AppendLine();
	            }
            }
		}

		/// <summary>
		/// PostgreSQL multi-row update: SET target = dataAlias.source for each non-On field, FROM
		/// (rows) AS dataAlias (field names). The On-field equalities are returned through
		/// additionalTerms for the caller to put into WHERE.
		/// </summary>
		private void BuildPostgreSqlMultiplePart(StringBuilder builder, ref string additionalTerms)
		{
            //!!postgresql without "AS" keyword
            if (String.IsNullOrEmpty(TableAlias))
                throw new ArgumentNullException(nameof(TableAlias));
            builder.AppendFormat("UPDATE {0} {1}\r\nSET\r\n", TableName, TableAlias);
            // Keys are value field names and values are target column names. On fields are
            // removed, and data-field mappings redirect a value field to another column.
            var setTermFields = Values.Keys.ToDictionary(f => f, f => f);
		    var selectAlias = MultipleOptions.DataTableAlias;
		    if (String.IsNullOrEmpty(selectAlias))
                throw new ArgumentNullException(nameof(MultipleOptions.DataTableAlias));
		        
            var joinFields = MultipleOptions.GetUpdateOnFields();
            if (joinFields.Count == 0)
                throw new InvalidOperationException("Empty On field");
		    var onTermBlock =
		        new TermBlock(this, LogicalOperatorType.And, "", "", null);
		    foreach (var f in joinFields)
		    {
		        onTermBlock.AddTerm(TableAlias, f, "=", selectAlias, f);
		        setTermFields.Remove(f);
            }

            var dataFields = MultipleOptions.GetUpdateDataFields();
            if (dataFields.Count > 0)
		    {
		        foreach (var fields in dataFields)
		        {
		            if(!setTermFields.ContainsKey(fields.DataField))
		                throw new InvalidOperationException($"Field '{fields.DataField}' not found");
		            setTermFields[fields.DataField] = fields.Field;
		        }
		    }
		    if (setTermFields.Count == 0)
		        throw new InvalidOperationException("Empty update fields");
		    builder.Append(' ');
		    var fieldCount = setTermFields.Count - 1;
		    var fieldIndex = 0;
		    foreach (var fieldTerm in setTermFields)
		    {
		        builder.Append(fieldTerm.Value).Append(" = ")
		            .Append(Field(selectAlias, fieldTerm.Key));
		        // When ValueTypes has a type for the target column, the source value is cast with
		        // ::type, e.g. Title = sel.Name followed by the mapped type name.
		        if (ValueTypes != null && ValueTypes.TryGetValue(fieldTerm.Value, out ParameterTypeId typeId))
		        {
		            var dbType = PostgreSqlExtensions.GetDbType(typeId);
                    builder.Append("::").Append(dbType);
                }
		        if (fieldIndex < fieldCount)
		            builder.Append(", ");
		        fieldIndex++;
            }
		    builder.AppendLine()
		        .AppendLine("FROM (");
		    // The row values are written without the "SELECT * FROM (" wrapper that
		    // AppendValuesPartSql adds, because the FROM ( ... ) AS alias wrapper is written here.
		    BuildTableValuesPartSql(builder, 0, -1);
            builder.AppendLine().Append(") AS ").Append(selectAlias).AppendLine()
		        .Append('(').AppendLine();
		    BuildFieldNames(builder);
            builder.AppendLine(")");
            var text = new StringBuilder();
            onTermBlock.GetText(Database, text);
            additionalTerms = text.ToString();
        }

		/// <summary>
		/// A non-null TableAlias is written in place of TableName, and an empty string counts as
		/// non-null.
		/// </summary>
		private void BuildPostgreSqlPart(StringBuilder builder)
        {
            builder.AppendFormat("UPDATE {0}{1}\r\nSET\r\n", GetHintsQueryText(), TableAlias ?? TableName);
			var items = Values.Select(v => GetFieldValueSql(v.Key, v.Value));
			builder.AppendLine(items.Join(",\r\n"));
        }

		/// <summary>
		/// SQL Server multi-row update. The caller has already written "UPDATE alias SET". This
		/// adds target = dataAlias.source pairs, then FROM table alias INNER JOIN (rows) dataAlias
		/// ON the On-field equalities. Both aliases and at least one On field are required.
		/// </summary>
		private void BuildSqlMultiplePart(StringBuilder builder)
		{
			var setTermFields = Values.Keys.ToDictionary(f => f, f => f);
			string list = "," + Environment.NewLine;

            var selectAlias = MultipleOptions.DataTableAlias;
            if (String.IsNullOrEmpty(selectAlias))
                throw new ArgumentNullException(nameof(MultipleOptions.DataTableAlias));
			if (String.IsNullOrEmpty(TableAlias))
				throw new ArgumentNullException(nameof(TableAlias));
			var joinFields = MultipleOptions.GetUpdateOnFields();
			if (joinFields.Count == 0)
				throw new InvalidOperationException("Empty On field");
			var onTermBlock =
				new TermBlock(this, LogicalOperatorType.And, "", "", null);
			foreach (var f in joinFields)
			{
				onTermBlock.AddTerm(TableAlias, f, "=", selectAlias, f);
				setTermFields.Remove(f);
			}

			var dataFields = MultipleOptions.GetUpdateDataFields();
			if (dataFields.Count > 0)
			{
				foreach (var fields in dataFields)
				{
					if(!setTermFields.ContainsKey(fields.DataField))
						throw new InvalidOperationException($"Field '{fields.DataField}' not found");
					setTermFields[fields.DataField] = fields.Field;
				}
			}
			if (setTermFields.Count == 0)
				throw new InvalidOperationException("Empty update fields");
			// The pairs are joined with a comma and a line break, e.g. {Name: Title} gives " Title
			// = " plus the data alias's Name field.
			builder.AppendLine(setTermFields.Select(x => $" {x.Value} = {Field(selectAlias, x.Key)}").Join(list))
						 .AppendLine("FROM " + TableName + " " + TableAlias)
						 .AppendLine(" INNER JOIN (");
			BuildValuesPartSql(builder,false);
			builder.AppendLine(") " + selectAlias);
			onTermBlock.AppendText(builder, "ON");
			builder.AppendLine();
		}

        /// <summary>
        /// Writes the SET list and, when FromTable is set, T-SQL's FROM with its optional alias
        /// followed by every join.
        /// </summary>
        private void BuildSqlPart(StringBuilder builder)
        {
			var items = Values.Select(v => GetFieldValueSql(v.Key, v.Value));
			builder.AppendLine(items.Join(",\r\n"));
			if (!String.IsNullOrEmpty(FromTable))
			{
				builder.AppendLine(" FROM " + FromTable);
				if (!String.IsNullOrEmpty(FromTableAlias)) 
					builder.AppendLine(" " + FromTableAlias);
				foreach (var join in _joins)
				{
					join.GetText(builder);
					builder.AppendLine();
				}
			}
		}

        /// <summary>
        /// SQL Server text, built in this order: CTE, optional EXEC(' opening, IF guards for the
        /// table and the column, the not-exists check, then UPDATE with its SET, FROM and WHERE,
        /// options, and the closing of EXEC.
        /// </summary>
        public override void GetSqlText(StringBuilder builder)
        {
            Context = Context ?? new QueryContext(this);
            BuildInitializeText(Database, Context);

            RecursiveQuery?.GetSqlText(builder);

            if (UseExecuteCommand)
	            builder.Append("EXEC ('");

            // The IF guards apply to the single statement that follows, so a missing table or
            // column skips the UPDATE.
            if (CheckTableExistence)
            {
	            builder.AppendFormat("IF OBJECT_ID('{0}','U') IS NOT NULL", TableName);
	            builder.AppendLine();
            }

			if (!String.IsNullOrEmpty(CheckFieldExistence))
			{ 
				builder.AppendFormat("IF EXISTS (SELECT name FROM syscolumns WHERE id = OBJECT_ID('{0}','U') AND name = '{1}')" , TableName , CheckFieldExistence);
				builder.AppendLine();
			}

            AppendSqlCheckNotExistsSelect(builder);

			// The target is the alias when one is set. Hints follow it with a leading space.
			builder.AppendFormat("UPDATE {0}{1}\r\nSET\r\n", TableAlias ?? TableName,GetHintsQueryText(true));
            if (MultipleOptions != null)
            {
                BuildSqlMultiplePart(builder);
            }
            else
            {
                BuildSqlPart(builder);
            }

            // Joins the CTE table in the CTE model, and the join condition is expected among the
            // Where terms.
            if (RecursiveQuery != null && UpdateModel == UpdateQueryBuilderModels.UpdateFromCte)
			{
                builder.AppendLine("FROM " + RecursiveQuery.Table);
			}

			Where.AppendText(builder, "WHERE\r\n", null);
            AppendOptions(builder);
            if (UseExecuteCommand)
	            builder.Append("')");
		}

        public bool UseExecuteCommand
        {
            get => _useExecuteCommand;
            // Only SQL Server accepts the setting, and other servers throw even when false is
            // assigned.
            set
            {
                if (Database.DatabaseServer != DatabaseServerType.SqlServer)
                    throw new PlatformNotSupportedException();
                _useExecuteCommand = value;
            }
        }

		/// <summary>
		/// Wraps one part of the row values as SELECT * FROM (rows) AS dataAlias (field names).
		/// MultipleOptions is checked only after the rows are written, so a failure leaves the rows
		/// already in the builder.
		/// </summary>
		protected override void AppendValuesPartSql(StringBuilder builder, int startIndex, int partSize)
		{
			builder.Append("SELECT * FROM (").AppendLine();
			BuildTableValuesPartSql(builder, startIndex, partSize);
			if(MultipleOptions == null)
				throw new InvalidOperationException("MultipleOptions");
			builder.AppendLine().Append(") AS ").Append(MultipleOptions.DataTableAlias).AppendLine()
				.Append('(').AppendLine();
			BuildFieldNames(builder);
			builder.Append(')');
		}

		/// <summary>
		/// Separates consecutive value parts so that they form one UNION ALL row set.
		/// </summary>
		protected override void BuildUnionValuesPartSql(StringBuilder builder)
		{
			builder.AppendLine().Append("UNION ALL").AppendLine();
		}

		/// <summary>
		/// The value is taken as ready SQL text. Null and DBNull become the database's null
		/// literal, e.g. ("Name", null) gives "Name = " followed by NullValueString.
		/// </summary>
		public string GetFieldValueSql(string fieldName, object value)
        {
			if (value == null || value == DBNull.Value)
				value = Database.ValuesManager.NullValueString;
			return fieldName + " = " + value;
        }

		/// <summary>
		/// For Hints "H": "H " by default, " H" with leftSpace, and an empty string when no hints
		/// are set.
		/// </summary>
		private string GetHintsQueryText(bool leftSpace = false)
		{
			if (String.IsNullOrEmpty(Hints))
				return String.Empty;
			if (!leftSpace)
				return Hints + " ";
			return " " + Hints;
		}

		/// <summary>
		/// Oracle UPDATE T SET (c1, c2) = (SELECT v1, v2 FROM FromTable WHERE terms naming
		/// FromTable) WHERE the remaining terms. The value texts become the subselect's fields in
		/// the same order as the column names, and every value must be non-null because ToString is
		/// called on each.
		/// </summary>
		private void GetOracleUpdateFromText(StringBuilder builder)
		{
			builder.AppendFormat("UPDATE {0}\r\nSET\r\n", TableName);

			string columnsNames = "";
			List<string> columnsSqlValues = new List<string>(Values.Count);
			foreach (var item in Values)
			{
				if (!String.IsNullOrEmpty(columnsNames))
					columnsNames += ", ";
				columnsNames += item.Key;
				columnsSqlValues.Add(item.Value.ToString());
			}

			builder.AppendLine("(" + columnsNames + ") = ");

			var subSelect = SelectQueryBuilder.Create(FromTable, Database);
			foreach (var v in columnsSqlValues)
				subSelect.AddField(v);

			TermBlock mainSelectWhere = new TermBlock(this, "", "", null);
			TermBlock subSelectWhere = new TermBlock(subSelect, "", "", null);
			// The Where terms are split so that conditions on the source table correlate the
			// subselect and the rest filter the target rows.
			SeparateWhereItems(Where, mainSelectWhere, subSelectWhere);
			subSelect.Where = subSelectWhere;

			builder.AppendLine(String.Format("({0})", subSelect));

			mainSelectWhere.AppendText(builder, "\r\nWHERE\r\n");
		}

		/// <summary>
		/// Walks the block recursively and adds each leaf term to one of the two flat blocks, so
		/// nested grouping is not carried over. A term goes to the subselect when either operand's
		/// text contains FromTable, compared case-insensitively, e.g. FromTable "SRC" sends "SRC.ID
		/// = T.ID" there. Any item that is neither a block nor a term throws ArgumentException.
		/// </summary>
		private void SeparateWhereItems(TermBlock sourceBlock, TermBlock mainSelectWhere, TermBlock subSelectWhere)
		{
			foreach (TermBlockItem item in sourceBlock)
			{
				var block = item as TermBlock;
				if (block != null)
				{
					SeparateWhereItems(block, mainSelectWhere, subSelectWhere);
					continue;
				}
				var term = item as Terms.Term;
				if (term == null)
					throw new ArgumentException($"Item type = {item.GetType()}");
				var firstOperand = term.FirstOperand;
				var secondOperand = term.SecondOperand.ToString();
				if (firstOperand.IndexOf(FromTable, StringComparison.InvariantCultureIgnoreCase) >= 0
						|| secondOperand.IndexOf(FromTable, StringComparison.InvariantCultureIgnoreCase) >= 0)
				{
					subSelectWhere.Add(term);
				}
				else
				{
					mainSelectWhere.Add(term);
				}
			}
		}
	}
}

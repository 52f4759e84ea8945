/*
 * Serves the sync contract's schema, read, count, write and delete operations on the external
 * database through one mapper gateway, created on first use. Reads share CreateSelectQuery: it
 * resolves the table in the schema from GetSchemaAsync, then applies the column list, Top, Offset,
 * filter, sort order and an optional relation term. ReadTableAsync follows relations recursively
 * and gathers every table it reads into one data set. Writes go row by row: a modify updates by
 * the key columns and inserts when no row matched, and a delete removes by the key columns.
 * Service filter groups become nested mapper term blocks through the two CreateBlock overloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SyncData.Model.Service;
using TermGroup = SelroLia.DOCs.SyncData.Model.Service.TermGroup;

namespace SelroLia.DOCs.SyncData.Model
{
	/// <summary>
	/// The adapter that works on the external database in this process, through the mapper's
	/// database of its connection string (PostgreSQL, SQL Server, Oracle, SQLite, OLE DB sources).
	/// </summary>
	internal sealed class SyncDatabaseAdapter : DatabaseAdapter
	{
		/// <summary>
		/// Set by Database on first use and cleared in Dispose, so any use after Dispose creates a
		/// new gateway.
		/// </summary>
		private Database _database;

		public SyncDatabaseAdapter(String connectionString, Boolean createNewDatabase, Boolean advancedLogging, Boolean isOnClientSide) :
			base(connectionString, createNewDatabase, advancedLogging, isOnClientSide)
		{
		}

		private Database Database => _database ?? (_database = DatabaseFactory.CreateGateway(DatabaseParameters));

		/// <summary>
		/// The schema is read synchronously and returned as an already completed ValueTask, so the
		/// token is never checked.
		/// </summary>
		protected override ValueTask<DatabaseInfo> ReadSchemaAsync(CancellationToken token)
		{
			return new ValueTask<DatabaseInfo>(Database.Schema.InfoQuery().Get());
		}

		/// <summary>
		/// Adds the table's columns to the table, or creates the table when the database has none of
		/// that name.
		/// </summary>
		public override async ValueTask ModifyTableAsync(Table table, Int32 timeout, CancellationToken token)
		{
			var schema = await GetSchemaAsync(token).ConfigureAwait(false);
			TableDDLQuery query;
			// A null schema takes the create branch, the same as a table name the schema does not
			// contain.
			if (schema?.FindTable(table.Name) == null)
			{
				var create = Database.Schema.CreateTableQuery(table.Name);
				// A Size or Precision of 0 or less is passed as -1, so Size 0 becomes -1 and Size
				// 50 stays 50. A null column list adds no fields.
				foreach (var column in table.Columns ?? Enumerable.Empty<Column>())
					create.AddField(column.Name, column.Type.Convert(), column.Nullable, column.Size > 0 ? column.Size : -1, column.Precision > 0 ? column.Precision : -1);
				query = create;
			}
			else
			{
				var alter = Database.Schema.AlterTableQuery(table.Name);
				foreach (var column in table.Columns ?? Enumerable.Empty<Column>())
					alter.AddField(column.Name, column.Type.Convert(), column.Nullable, column.Size > 0 ? column.Size : -1, column.Precision > 0 ? column.Precision : -1);
				query = alter;
			}

			await query.RunAsync(timeout, token).ConfigureAwait(false);
		}

		public override async ValueTask<DynamicDataSet> ExecuteSelectQueryAsync(TableReadSettings settings, Int32 timeout, CancellationToken token)
		{
			var schema = await GetSchemaAsync(token).ConfigureAwait(false) ?? throw new InvalidOperationException("Schema not loaded");
			var dataSet = new DynamicDataSet();
			// A null relation term leaves the root table filtered only by its own options;
			// relation tables are added to the same set after it.
			await ReadTableAsync(schema, settings, timeout, dataSet, null, token).ConfigureAwait(false);
			return dataSet;
		}

		/// <summary>
		/// Each chunk of packetSize rows is handed on as a set of one table, named as a whole read
		/// names it.
		/// </summary>
		public override async ValueTask ExecuteChunkSelectQueryAsync(TableReadSettings settings, Func<DynamicDataSet, ValueTask> onPartLoaded, Int32 packetSize, Int32 timeout, CancellationToken token)
		{
			var schema = await GetSchemaAsync(token).ConfigureAwait(false) ?? throw new InvalidOperationException("Schema not loaded");
			// The query and the table are resolved once, and that table names every chunk.
			var (query, table) = CreateSelectQuery(schema, settings, null);
			await query.ReadAsync<DynamicDataTable>(async part =>
			{
				// Each part is named before it is handed on, so it carries the rule guid name and
				// the "Table" tag just as a whole read does.
				Name(part, settings, table);
				await onPartLoaded(new DynamicDataSet(new List<DynamicDataTable> { part })).ConfigureAwait(false);
			}, packetSize, timeout, token).ConfigureAwait(false);
		}

		/// <summary>
		/// The number of rows the options' filter selects.
		/// </summary>
		public override async ValueTask<Int32> ExecuteSelectScalarQueryAsync(SelectQueryOptions option, String idColumnName, Int32 timeout, CancellationToken token)
		{
			var schema = await GetSchemaAsync(token).ConfigureAwait(false) ?? throw new InvalidOperationException("Schema not loaded");
			return await ExecuteSelectScalarQueryAsync(GetTable(schema, option), option, idColumnName, timeout, token).ConfigureAwait(false);
		}

		public override async ValueTask<Int32> ExecuteSelectScalarQueryAsync(TableInfo tableInfo, SelectQueryOptions option, String idColumnName, Int32 timeout, CancellationToken token)
		{
			// Only the options' Where filter affects the count; Top, Offset and sort order are not
			// applied. Convert.ToInt32 throws OverflowException when the count is above
			// Int32.MaxValue.
			var query = Database.SelectQuery(tableInfo.Name).SetCountOnlyMode();
			AddWhere(query, option?.Where);
			return Convert.ToInt32(await query.GetAsync<Int64>(timeout, token).ConfigureAwait(false));
		}

		/// <summary>
		/// Each row updates the row of its key columns' values (the table's "Keys" tag), or is inserted
		/// when there is none; the "Columns" tag, when given, names the columns to update.
		/// </summary>
		public override async ValueTask ExecuteModifyQueryAsync(DynamicDataSet data, Int32 timeout, CancellationToken token)
		{
			foreach (var dataTable in data.Tables)
			{
				var keys = GetTag(dataTable, "Keys");
				var columns = GetTag(dataTable, "Columns");
				// For columns Id, Name and Code, with Keys {Id} and Columns {Name}, setColumns is
				// [Name]. With Keys {Id} and no Columns tag, it is [Name, Code].
				var setColumns = dataTable.Columns
					.Where(c => (keys == null || !keys.Contains(c.Name)) && (columns == null || columns.Contains(c.Name)))
					.ToList();

				for (var row = 0; row < dataTable.RowCount; row++)
				{
					// Without a Keys tag, nothing is looked up and every row is inserted.
					var exists = false;
					if (keys != null)
					{
						if (setColumns.Count > 0)
						{
							var update = Database.UpdateQuery(dataTable.Name);
							foreach (var column in setColumns)
								update.AddField(column, row);
							AddKeyTerms(update.Where, dataTable, keys, row);
							// The row counts as existing when the update reports more than zero
							// affected rows.
							exists = await update.RunAsync(timeout, token).ConfigureAwait(false) > 0;
						}
						else
						{
							// When every column is a key there is nothing to update, so a count
							// query checks whether a row with those key values exists.
							var count = Database.SelectQuery(dataTable.Name).SetCountOnlyMode();
							AddKeyTerms(count.Where, dataTable, keys, row);
							exists = await count.GetAsync<Int64>(timeout, token).ConfigureAwait(false) > 0;
						}
					}

					// The insert writes the whole row, all of its columns, not only setColumns.
					if (!exists)
						await Database.InsertQuery(dataTable, row).RunAsync(timeout, token).ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// Deletes the row of each row's key columns' values (all its columns without a "Keys" tag).
		/// </summary>
		public override async ValueTask ExecuteDeleteQueryAsync(DynamicDataSet data, Int32 timeout, CancellationToken token)
		{
			foreach (var dataTable in data.Tables)
			{
				// Without a Keys tag every column is a key, so a row is deleted only when all of
				// its values match. One delete query runs for each row.
				var keys = GetTag(dataTable, "Keys") ?? new HashSet<String>(dataTable.Columns.Select(c => c.Name));
				for (var row = 0; row < dataTable.RowCount; row++)
				{
					var delete = Database.DeleteQuery(dataTable.Name);
					AddKeyTerms(delete.Where, dataTable, keys, row);
					await delete.RunAsync(timeout, token).ConfigureAwait(false);
				}
			}
		}

		public override void Dispose()
		{
			// The gateway is released before the base adapter's own disposal.
			_database?.Dispose();
			_database = null;
			base.Dispose();
		}

		/// <summary>
		/// Related tables are read as the CSV adapter reads them: the relation table by the parent's
		/// ids, then the table it refers to by the relation's slave ids.
		/// </summary>
		private async ValueTask ReadTableAsync(DatabaseInfo schema, TableReadSettings settings, Int32 timeout, DynamicDataSet dataSet, RelationTerm term, CancellationToken token)
		{
			// The parent is read first because its id values filter the relation tables.
			var dataTable = await ReadTableCoreAsync(schema, settings, timeout, dataSet, term, token).ConfigureAwait(false);
			if (settings.Relations.IsNullOrEmpty())
				return;

			// The id column is looked up ignoring case. When the parent result has no such column,
			// no relation is read and no error is raised.
			var idColumn = dataTable.FindIgnoreCase(settings.IdColumnName);
			if (idColumn == null)
				return;

			foreach (var relation in settings.Relations)
			{
				var idColumnName = relation.Relation.IdColumnName;
				if (idColumnName == null)
					continue;

				// The relation table is read with a relation term on idColumnName, holding the
				// parent's id values from all of its rows.
				var relationTable = await ReadTableCoreAsync(schema, relation.Relation, timeout, dataSet, new RelationTerm(idColumnName, idColumn, dataTable.RowCount), token).ConfigureAwait(false);
				var slaveIdColumn = relationTable.FindIgnoreCase(relation.Relation.SlaveIdColumnName) ?? throw new InvalidOperationException("Slave Id column: " + relation.Relation.SlaveIdColumnName);
				// The referenced table is read with the relation rows' slave id values, and the
				// recursion follows its own relations in turn. The set then holds the parent, then
				// each relation table followed by the tables read for it.
				await ReadTableAsync(schema, relation.Reference, timeout, dataSet, new RelationTerm(idColumnName, slaveIdColumn, relationTable.RowCount), token).ConfigureAwait(false);
			}
		}

		private async ValueTask<DynamicDataTable> ReadTableCoreAsync(DatabaseInfo schema, TableReadSettings settings, Int32 timeout, DynamicDataSet dataSet, RelationTerm term, CancellationToken token)
		{
			var (query, table) = CreateSelectQuery(schema, settings, term);
			// Each table is fetched in one query; chunked reads use ExecuteChunkSelectQueryAsync
			// instead.
			var dataTable = await query.GetAsync<DynamicDataTable>(timeout, token).ConfigureAwait(false);
			Name(dataTable, settings, table);
			dataSet.Tables.Add(dataTable);
			return dataTable;
		}

		private (SelectQuery Query, TableInfo Table) CreateSelectQuery(DatabaseInfo schema, TableReadSettings settings, RelationTerm term)
		{
			// The table found in the schema supplies the name the query uses, and a missing table
			// throws before any query runs.
			var table = schema.FindTable(settings.TableName) ?? throw new InvalidOperationException(String.Format(Texts.TableNotFoundFormat, settings.TableName));
			var query = Database.SelectQuery(table.Name);
			if (!settings.ColumnNames.IsNullOrEmpty())
				query.AddFields(settings.ColumnNames);

			var option = settings.Option;
			if (option != null)
			{
				// A Top or Offset of 0 or less is not applied, so Top 0 reads every row.
				if (option.Top > 0)
					query.Take(option.Top);
				if (option.Offset > 0)
					query.Skip(option.Offset);
				AddWhere(query, option.Where);
				foreach (var field in option.SortOrders ?? Enumerable.Empty<SortOrderField>())
					query.OrderBy(field.FieldName, field.Order == Service.SortOrder.Descending ? SqlMapper.Databases.SortOrder.Descending : SqlMapper.Databases.SortOrder.Ascending);
			}

			if (term != null)
				query.Where.WithValuesFieldTerm(term.FieldName, term.Values, term.RowCount);

			return (query, table);
		}

		private static void Name(DynamicDataTable dataTable, TableReadSettings settings, TableInfo table)
		{
			// Results are keyed by rule guid, so two rules reading the same table produce separate
			// tables; the real table name is kept in the "Table" tag.
			dataTable.Name = settings.RuleGuid.ToString();
			dataTable.Tags["Table"] = table.Name;
		}

		private static HashSet<String> GetTag(DynamicDataTable dataTable, String name)
		{
			// An empty set counts as no tag, so an empty Keys set makes a modify insert every row.
			return dataTable.Tags.TryGetValue(name, out var value) && value is HashSet<String> names && names.Count > 0 ? names : null;
		}

		private static void AddKeyTerms(TermBlock where, DynamicDataTable dataTable, HashSet<String> keys, Int32 row)
		{
			foreach (var key in keys)
				where.WithValueFieldTerm(key, dataTable.FindIgnoreCase(key) ?? throw new InvalidOperationException("Key column: " + key), row);
		}

		private static void AddWhere(WhereResultQuery query, TermGroup where)
		{
			// A null group, or a group with null or no terms, adds no filter.
			if (where?.Terms.IsNullOrEmpty() ?? true)
				return;

			query.Where.AddTerm(CreateBlock(query, where));
		}

		/// <summary>
		/// A group's terms are joined in their order, each to what comes before it by its own
		/// operator: "a AND b OR c" reads as "(a AND b) OR c".
		/// </summary>
		private static TermBlock CreateBlock(Query owner, TermGroup group)
		{
			// The first term starts the result and its own TermOperator is never read. An empty
			// group returns an empty block.
			TermBlock result = null;
			foreach (var term in group.Terms ?? Enumerable.Empty<Term>())
			{
				var block = CreateBlock(owner, term);
				if (result == null)
				{
					result = block;
					continue;
				}

				result = new TermBlock(owner) { LogicalOperator = term.TermOperator == TermOperator.Or ? LogicalOperator.Or : LogicalOperator.And }
					.AddTerm(result)
					.AddTerm(block);
			}

			return result ?? new TermBlock(owner);
		}

		private static TermBlock CreateBlock(Query owner, Term term)
		{
			switch (term)
			{
				case TermGroup group:
					return CreateBlock(owner, group);
				case FieldTerm fieldTerm:
					return new TermBlock(owner).WithValueFieldTerm(fieldTerm.Name, fieldTerm.Operator, fieldTerm.Value);
				case FieldInTerm inTerm:
				{
					// "in (a, b)" as "= a OR = b"; "not in" as "<> a AND <> b". No values: nothing is
					// in the list.
					var block = new TermBlock(owner) { LogicalOperator = inTerm.Not ? LogicalOperator.And : LogicalOperator.Or };
					// A value that does not unwrap to an IEnumerable is treated as an empty list.
					var values = inTerm.Values?.GetWrappedValue() as IEnumerable;
					foreach (var value in values ?? Array.Empty<Object>())
						block.WithValueFieldTerm(inTerm.Name, inTerm.Not ? Oper.NotEqual : Oper.Equal, DynamicData.Create(value));
					if (block.Count == 0 && !inTerm.Not)
						block.WithRawTerm("1 = 0");
					return block;
				}
				default:
					// Any other Term subtype throws, and so does a null term; the null term's
					// message is null.
					throw new NotSupportedException(term?.GetType().Name);
			}
		}
	}
}

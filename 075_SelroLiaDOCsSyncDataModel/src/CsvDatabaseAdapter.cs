/*
 * Exposes a delimited text file, or a folder of such files, as a read-only database schema, and
 * answers simple reads directly from those files. The schema comes from scanning ServerName. A
 * single file becomes one table, and a folder yields one table per text-database file. Field names
 * come from the header row, and types come from the getFields callback or are inferred from the
 * first data row. Unfiltered, unsorted selects without relations and unfiltered counts are read
 * from the files. Other selects, filtered counts, table changes, modifications, deletions and
 * chunked reads go to the wrapped adapter, which this class also disposes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.SqlMapper;
using SelroLia.DOCs.SqlMapper.CSV;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SyncData.Model.Service;
using ConnectionParameters = SelroLia.DOCs.SqlMapper.Databases.ConnectionParameters;

namespace SelroLia.DOCs.SyncData.Model
{
	internal sealed class CsvDatabaseAdapter : DatabaseAdapter
	{
		/// <summary>
		/// Wrapped adapter that receives every operation the files cannot answer. It must be
		/// non-null and is disposed together with this adapter.
		/// </summary>
		private readonly DatabaseAdapter _databaseConnection;
		/// <summary>
		/// Optional lookup from a table name to declared field types and nullability. When it is
		/// null, or a field is missing from it, types are inferred from data.
		/// </summary>
		private readonly Func<string, Dictionary<string, (DataTypes Type, bool IsNullable)>> _getFields;

		public CsvDatabaseAdapter (string connectionString, bool createNewDatabase, bool advancedLogging, bool isOnClientSide, DatabaseAdapter databaseConnection, Func<string, Dictionary<string, (DataTypes, bool)>> getFields) : base(connectionString, createNewDatabase, advancedLogging, isOnClientSide)
		{
			_databaseConnection = databaseConnection ?? throw new ArgumentNullException(nameof(databaseConnection));
			_getFields = getFields;
		}

		protected override ValueTask<DatabaseInfo> ReadSchemaAsync (CancellationToken token)
		{
			ConnectionParameters database = DatabaseParameters;
			DatabaseInfo schema = new DatabaseInfo(database.DatabaseName, database.ServerName, database.FileExtension, false);
			// An existing file gives exactly one table, named after DatabaseName. A path that is
			// neither a file nor a folder gives an empty schema.
			if (File.Exists(database.ServerName))
			{
				AddTable(schema, database.ServerName, database.DatabaseName, database.FileExtension);
			}
			else if (Directory.Exists(database.ServerName))
			{
				// Only the top level of the folder is scanned, and files whose extension is not a
				// text database are skipped.
				foreach (String filePath in Directory.GetFiles(database.ServerName))
				{
					String extension = ConnectionStringParameters.GetFileExtension(filePath);
					if (DatabaseAdapterHelper.IsTextDatabase(extension))
					{
						String tableName = Path.GetFileNameWithoutExtension(filePath);
						AddTable(schema, filePath, tableName, extension);
					}
				}
			}
			schema.IsReadOnly = true;
			return new ValueTask<DatabaseInfo>(schema);
		}

		private void AddTable (DatabaseInfo schema, String filePath, String tableName, String extension)
		{
			// The file name and extension are joined with "#", so files with the same name but
			// different extensions stay distinct tables. GetTableFilePath rebuilds names the same
			// way to find the file again.
			TableInfo table = schema.AddTable(tableName + "#" + extension);
			(String[] columnNames, String[] columnValues) = ReadFileColumns(filePath);
			// A file with no lines yields two null arrays, and its table is left without fields.
			if (columnNames != null || columnValues != null)
			{
				FillTable(table, columnNames, columnValues);
			}
		}

		/// <summary>
		/// Reads at most the header and one data row. Names are null when ColumnNamesInFirstRow is
		/// off, and values are null when the file ends before a data row.
		/// </summary>
		private (String[], String[]) ReadFileColumns (String filePath)
		{
			var parameters = DatabaseParameters;
			var delimeter = parameters.GetDelimeter();
			var columnNames = parameters.ColumnNamesInFirstRow;
			using (StreamReader reader = new StreamReader(filePath, parameters.Encoding))
			{
				String line;
				Boolean isHeaderRow = columnNames;
				String[] names = null;
				String[] values = null;
				while ((line = reader.ReadLine()) != null)
				{
					if (isHeaderRow)
					{
						// StringSplitOptions.None keeps empty entries, so header positions line up
						// with data positions.
						names = line.Split(delimeter, StringSplitOptions.None);
						for (Int32 i = 0; i < names.Length; i++)
						{
							String name = names[i];
							if (String.IsNullOrWhiteSpace(name))
							{
								// Blank header cells get positional names, so the header " Name
								// ,,Age" becomes Name, F2, Age.
								names[i] = $"F{i + 1}";
							}
							else if (name[0] == ' ' || name[name.Length - 1] == ' ')
							{
								names[i] = name.Trim();
							}
						}
						isHeaderRow = false;
					}
					else
					{
						values = line.Split(delimeter, StringSplitOptions.None);
						break;
					}
				}
				return (names, values);
			}
		}

		private void FillTable (TableInfo tableInfo, String[] columnNames, String[] columnValues)
		{
			var tableStructure = _getFields?.Invoke(tableInfo.Name);
			// Without a header, the first data row decides the column count. The check in AddTable
			// guarantees that at least one array is non-null.
			Int32 length = (columnNames != null ? columnNames.Length : columnValues.Length);
			for (Int32 index = 0; index < length; index++)
			{
				String name = GetFieldName(columnNames, index);
				// Columns whose type cannot be determined are left out of the table.
				if (TryGetFieldType(name, index, columnValues, tableStructure, out DataTypes type, out Boolean nullable))
				{
					tableInfo.AddField(name, type, nullable);
				}
			}
		}

		private static String GetFieldName (String[] columnNames, Int32 index)
		{
			String name = columnNames != null ? columnNames[index] : null;
			if (String.IsNullOrWhiteSpace(name))
			{
				name = "F" + (index + 1);
			}
			return name;
		}

		private static Boolean TryGetFieldType (String name, Int32 index, String[] columnValues, Dictionary<String, (DataTypes Type, Boolean IsNullable)> tableStructure, out DataTypes type, out Boolean nullable)
		{
			type = DataTypes.String;
			nullable = true;
			// A declared structure wins over inference, and a field absent from it falls back to
			// the sample row.
			if (tableStructure != null && tableStructure.TryGetValue(name, out var v))
			{
				type = v.Type;
				nullable = v.IsNullable;
			}
			else if (columnValues != null)
			{
				// When the header is longer than the first data row, extra columns without a
				// declared type are dropped.
				if (index >= columnValues.Length)
				{
					return false;
				}
				String value = columnValues[index];
				// Inference tries Int, then Double, using the current culture. "42" becomes Int,
				// "3.5" becomes Double, and "abc" or an empty cell stays String. Every inferred
				// field is nullable.
				if (Int32.TryParse(value, out var _))
				{
					type = DataTypes.Int;
				}
				else if (Double.TryParse(value, out var _))
				{
					type = DataTypes.Double;
				}
			}
			return true;
		}

		public override ValueTask ModifyTableAsync (Table table, Int32 timeout, CancellationToken token)
		{
			return _databaseConnection.ModifyTableAsync(table, timeout, token);
		}

		public override async ValueTask<DynamicDataSet> ExecuteSelectQueryAsync (TableReadSettings settings, Int32 timeout, CancellationToken token)
		{
			// A null Option or a null Where counts as no filter.
			if (CanSimpleRead(settings))
			{
				DatabaseInfo schema = await GetSchemaAsync(token).ConfigureAwait(false) ?? throw new InvalidOperationException("Schema not loaded");
				var capacity = GetCapacity(settings);
				DynamicDataSet dataSet = new DynamicDataSet();
				ReadTable(schema, settings, capacity, dataSet);
				return dataSet;
			}
			else
			{
				return await _databaseConnection.ExecuteSelectQueryAsync(settings, timeout, token).ConfigureAwait(false);
			}
		}

		public override ValueTask ExecuteChunkSelectQueryAsync (TableReadSettings settings, Func<DynamicDataSet, ValueTask> onPartLoaded, Int32 packetSize, Int32 timeout, CancellationToken token)
		{
			return _databaseConnection.ExecuteChunkSelectQueryAsync(settings, onPartLoaded, packetSize, timeout, token);
		}

		private static Boolean CanSimpleRead (TableReadSettings settings)
		{
			return (settings.Option?.Where?.Terms.IsNullOrEmpty() ?? true) && settings.Relations.IsNullOrEmpty() && settings.Option?.SortOrders == null;
		}

		private static Int32 GetCapacity (TableReadSettings settings)
		{
			// A missing Option, or a Top of zero or less, means no limit, so 12000 is passed to
			// CsvReader as the capacity. A Top of 50 gives 50.
			Int32 capacity = settings?.Option?.Top ?? 0;
			if (capacity <= 0)
			{
				capacity = 12000;
			}
			return capacity;
		}

		private void ReadTable (DatabaseInfo schema, TableReadSettings settings, Int32 capacity, DynamicDataSet dataSet, RelationTerm term = null)
		{
			DynamicDataTable dynamicTableData = ReadTableCore(schema, settings, capacity, dataSet, term);
			// Simple reads never carry relations, so with the current caller this returns after
			// the first table.
			if (settings.Relations.IsNullOrEmpty())
			{
				return;
			}
			DynamicDataColumn idColumn = dynamicTableData.FindIgnoreCase(settings.IdColumnName);
			if (idColumn == null)
			{
				return;
			}
			foreach (RelationReadSettings relation in settings.Relations)
			{
				String idColumnName = relation.Relation.IdColumnName;
				if (idColumnName == null)
				{
					continue;
				}
				// Each relation reads the linked table keyed by this table's id column, then
				// recurses into the referenced table keyed by the linked table's slave id column.
				RelationTerm thisTerm = new RelationTerm(idColumnName, idColumn, dynamicTableData.RowCount);
				DynamicDataTable tableData = ReadTableCore(schema, relation.Relation, capacity, dataSet, thisTerm);
				DynamicDataColumn slaveIdColumn = tableData.FindIgnoreCase(relation.Relation.SlaveIdColumnName) ?? throw new InvalidOperationException("Slave Id column: " + relation.Relation.SlaveIdColumnName);
				RelationTerm thatTerm = new RelationTerm(idColumnName, slaveIdColumn, tableData.RowCount);
				ReadTable(schema, relation.Reference, capacity, dataSet, thatTerm);
			}
		}

		private DynamicDataTable ReadTableCore (DatabaseInfo schema, TableReadSettings settings, Int32 capacity, DynamicDataSet dataSet, RelationTerm relationTerm = null)
		{
			TableInfo table = schema.FindTable(settings.TableName) ?? throw new InvalidOperationException(String.Format(Texts.TableNotFoundFormat, settings.TableName));
			// Relation terms are not handled when reading from the file and raise
			// NotImplementedException.
			if (relationTerm != null)
			{
				throw new NotImplementedException(nameof(relationTerm));
			}
			DynamicDataTable dynamicTableData = CsvReader.Read(DatabaseParameters, table, capacity, settings.Option?.Offset ?? 0, settings.Option?.Top ?? 0, settings.Option?.IncludeRowNumber ?? false, settings.Option?.RowNumberFieldAlias, settings.Option?.RowErrorProcessing ?? false);
			// The result table is keyed by the rule Guid, while the source table name is kept in
			// the Table tag.
			dynamicTableData.Name = settings.RuleGuid.ToString();
			dynamicTableData.Tags["Table"] = table.Name;
			dataSet.Tables.Add(dynamicTableData);
			return dynamicTableData;
		}

		public override async ValueTask<Int32> ExecuteSelectScalarQueryAsync (SelectQueryOptions option, String idColumnName, Int32 timeout, CancellationToken token)
		{
			DatabaseInfo schema = await GetSchemaAsync(token).ConfigureAwait(false) ?? throw new InvalidOperationException("Schema not loaded");
			TableInfo table = GetTable(schema, option);
			// Unfiltered counts come from counting file lines. Filtered counts are delegated
			// together with the resolved table.
			if (option?.Where?.Terms.IsNullOrEmpty() ?? true)
			{
				ConnectionParameters server = DatabaseParameters;
				// Counts lines in the requested table's file, which is ServerName itself or a file
				// inside the ServerName folder.
				var linesCount = FileHelper.GetLineCount(GetTableFilePath(server.ServerName, table));
				// The header line is not a record, so a 101-line file with a header row counts
				// 100. The guard keeps an empty file at 0.
				if (server.ColumnNamesInFirstRow && linesCount > 0)
				{
					linesCount--;
				}
				return linesCount;
			}
			else
			{
				return await _databaseConnection.ExecuteSelectScalarQueryAsync(table, option, idColumnName, timeout, token).ConfigureAwait(false);
			}
		}

		private static String GetTableFilePath (String serverName, TableInfo table)
		{
			// Falls back to serverName itself when it is a file or when no file in the folder
			// matches.
			if (Directory.Exists(serverName))
			{
				foreach (String filePath in Directory.GetFiles(serverName))
				{
					String extension = ConnectionStringParameters.GetFileExtension(filePath);
					if (DatabaseAdapterHelper.IsTextDatabase(extension) && String.Equals(Path.GetFileNameWithoutExtension(filePath) + "#" + extension, table.Name, StringComparison.Ordinal))
					{
						return filePath;
					}
				}
			}
			return serverName;
		}

		public override ValueTask<Int32> ExecuteSelectScalarQueryAsync (TableInfo tableInfo, SelectQueryOptions option, String idColumnName, Int32 timeout, CancellationToken token)
		{
			// This overload is not served here. The options-based overload resolves the TableInfo
			// and calls this overload on the wrapped adapter instead.
			throw new NotSupportedException();
		}

		public override ValueTask ExecuteModifyQueryAsync (DynamicDataSet data, Int32 timeout, CancellationToken token)
		{
			return _databaseConnection.ExecuteModifyQueryAsync(data, timeout, token);
		}

		public override ValueTask ExecuteDeleteQueryAsync (DynamicDataSet data, Int32 timeout, CancellationToken token)
		{
			return _databaseConnection.ExecuteDeleteQueryAsync(data, timeout, token);
		}

		public override void Dispose ()
		{
			// The wrapped adapter is owned by this one, so it is disposed first, followed by the
			// base resources.
			_databaseConnection.Dispose();
			base.Dispose();
		}
	}
}

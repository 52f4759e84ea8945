/*
 * Prepares in-memory tables for writing sync data into a database, and converts values to column
 * types. GetTableAsync returns a table already present in the data set by name. Otherwise it
 * collects the fields the sync configuration targets, adds any missing columns to the real table,
 * reloads the schema, and builds a DynamicDataTable holding only the needed columns. The
 * reference-group path gathers fields from data parameters, from same-table relations and from a
 * same-table hierarchy. The relation path uses only the master and slave key columns and describes
 * them as string fields when they are absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types.Helpers;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SyncData.Model;
using SelroLia.DOCs.SyncData.Model.Service;
using SelroLia.DOCs.Synchronization.SyncData;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	internal static class DatabaseWriteHelper
	{
		/// <summary>
		/// Null stays null, and a value already of the target type is returned as it is; any other
		/// value is converted, for example an int becomes a long for a long column.
		/// </summary>
		public static object GetPropertyValue(Type languageType, object value)
		{
			if (value == null)
				return null;

			if (languageType == value.GetType())
				return value;

			return TypeHelper.Convert(value, languageType);
		}

		public static ValueTask<(DynamicDataTable Table, TableInfo Info)> GetTableAsync(DatabaseAdapter database, DynamicDataSet dataSet,
			SyncDataReferenceGroup dataReferenceGroup, DatabaseInfo schema, bool onlyKeys = false)
		{
			// ReceiverKey is used as the table name; a non-string key gives a null name to
			// FindTable.
			var tableName = dataReferenceGroup.ReceiverKey as string;
			var table = schema.FindTable(tableName);

			return GetTableAsync(database, dataSet, dataReferenceGroup, table, onlyKeys);
		}

		public static async ValueTask<(DynamicDataTable Table, TableInfo Info)> GetTableAsync(DatabaseAdapter database, DynamicDataSet dataSet,
			SyncDataReferenceGroup dataReferenceGroup, TableInfo table, bool onlyKeys = false)
		{
			// The name lookup comes first, so a later call for a table already in the set reuses
			// the existing columns whatever its onlyKeys or group, and the first caller decides
			// the column set.
			var dynamicDataTable = dataSet.Find(table.Name);
			if (dynamicDataTable != null)
				return (dynamicDataTable, table);

			var (tableInfo, keyColumnNames, columnNames) = await CheckFieldsAsync(database, dataReferenceGroup, table.Schema, table, table.Name).ConfigureAwait(false);
			table = tableInfo;

			// With onlyKeys the column set is passed as null, so CreateDataTable keeps only key
			// columns; otherwise it keeps every column the group refers to.
			var notKeyColumnNames = onlyKeys ? null : columnNames;
			dynamicDataTable = CreateDataTable(dataSet, table, keyColumnNames, onlyKeys, notKeyColumnNames);

			return (dynamicDataTable, table);
		}

		public static async ValueTask<(DynamicDataTable Table, TableInfo Info)> GetTableAsync(DatabaseAdapter database, DynamicDataSet dataSet,
			SyncDataRelationInfo dataRelationInfo)
		{
			var table = dataRelationInfo.ReceiverObject as TableInfo ?? throw new InvalidOperationException("Relation table");
			var dynamicDataTable = dataSet.Find(table.Name);
			if (dynamicDataTable != null)
				return (dynamicDataTable, table);

			var (tableInfo, keyColumnNames) = await CheckFieldsAsync(database, dataRelationInfo, table.Schema, table, table.Name).ConfigureAwait(false);
			table = tableInfo;
			// Relation tables are always built with key columns only.
			dynamicDataTable = CreateDataTable(dataSet, table, keyColumnNames, true);

			// The "LinkedTable" tag records the master and slave key names, and is added only when
			// links may be removed.
			if (!dataRelationInfo.DontRemoveLinks)
				dynamicDataTable.Tags.Add("LinkedTable", new[] { dataRelationInfo.MasterKey, dataRelationInfo.SlaveKey });

			return (dynamicDataTable, table);
		}

		private static async ValueTask<(TableInfo Table, HashSet<string> KeyColumnNames, HashSet<string> ColumnNames)> CheckFieldsAsync(DatabaseAdapter database,
			SyncDataReferenceGroup dataReferenceGroup, DatabaseInfo schema, TableInfo table, string tableName)
		{
			// notExistsFields starts as every referenced field and is later pruned of fields the
			// table already has; its comparer treats "Name" and "NAME" as the same field, while
			// both HashSets compare case-sensitively.
			var keyColumnNames = new HashSet<string>();
			var columnNames = new HashSet<string>();
			var notExistsFields = new Dictionary<string, FieldInfo>(StringComparer.InvariantCultureIgnoreCase);

			CheckFields(dataReferenceGroup, notExistsFields, columnNames, keyColumnNames);

			table = await UpdateFieldsAsync(database, dataReferenceGroup.DataProvider, schema, table, tableName, notExistsFields).ConfigureAwait(false);

			return (table, keyColumnNames, columnNames);
		}

		private static void CheckFields(SyncDataReferenceGroup dataReferenceGroup,
			Dictionary<string, FieldInfo> notExistsFields, HashSet<string> columnNames, HashSet<string> keyColumnNames = null)
		{
			foreach (var dataParameter in dataReferenceGroup.GetAvailableDataParameters())
			{
				if (dataParameter.ReceiverObject is FieldInfo fieldInfo)
				{
					columnNames.Add(fieldInfo.Name);
					// When several parameters name the same field, the last FieldInfo replaces the
					// earlier ones.
					notExistsFields[fieldInfo.Name] = fieldInfo;

					if (keyColumnNames != null && dataParameter.ParameterType is
						SyncDataParameterType.PrimaryKey or SyncDataParameterType.ForeignKey or SyncDataParameterType.ParentPrimaryKey)
					{
						keyColumnNames.Add(fieldInfo.Name);
					}
				}
			}

			foreach (var dataRelationInfo in dataReferenceGroup.GetAvailableDataRelations())
			{
				// Only relations that target this same table add their slave fields, and the
				// recursive call passes no key set, so those fields become columns but never keys.
				if (Equals(dataReferenceGroup.ReceiverKey, dataRelationInfo.ReceiverKey))
				{
					var slaveDataReferenceInfo = dataRelationInfo.GetSlaveDataReferenceInfo();
					if (slaveDataReferenceInfo != null)
						CheckFields(slaveDataReferenceInfo, notExistsFields, columnNames);
				}
			}

			if (dataReferenceGroup is SyncDataReferenceInfo dataReferenceInfo)
			{
				var dataHierarchyInfo = dataReferenceInfo.DataHierarchyInfo;
				// Hierarchy fields are merged only when the hierarchy writes to the same table,
				// and they receive the key set, so hierarchy key parameters count as keys.
				if (dataHierarchyInfo != null
					&& Equals(dataReferenceInfo.ReceiverKey, dataHierarchyInfo.ReceiverKey))
				{
					CheckFields(dataHierarchyInfo, notExistsFields, columnNames, keyColumnNames);
				}
			}
		}

		private static async ValueTask<(TableInfo Table, HashSet<string> KeyColumnNames)> CheckFieldsAsync(DatabaseAdapter database,
			SyncDataRelationInfo dataRelationInfo, DatabaseInfo schema, TableInfo table, string tableName)
		{
			var keyColumnNames = new HashSet<string>();
			var notExistsFields = new Dictionary<string, FieldInfo>(StringComparer.InvariantCultureIgnoreCase);

			var masterField = table.FindField(dataRelationInfo.MasterKey);
			var slaveField = table.FindField(dataRelationInfo.SlaveKey);

			// An existing column is used under its stored name; a missing one is described as a
			// string field so that it can be created, and a null or empty key name is skipped
			// entirely.
			if (masterField != null)
			{
				keyColumnNames.Add(masterField.Name);
			}
			else
			{
				var masterKey = dataRelationInfo.MasterKey;
				if (!string.IsNullOrEmpty(masterKey))
				{
					notExistsFields[masterKey] = new FieldInfo(masterKey, DataTypes.String, false, 0, 0, null, null);
					keyColumnNames.Add(masterKey);
				}
			}

			if (slaveField != null)
			{
				keyColumnNames.Add(slaveField.Name);
			}
			else
			{
				var slaveKey = dataRelationInfo.SlaveKey;
				if (!string.IsNullOrEmpty(slaveKey))
				{
					notExistsFields[slaveKey] = new FieldInfo(slaveKey, DataTypes.String, false, 0, 0, null, null);
					keyColumnNames.Add(slaveKey);
				}
			}

			table = await UpdateFieldsAsync(database, dataRelationInfo.DataProvider, schema, table, tableName, notExistsFields).ConfigureAwait(false);

			return (table, keyColumnNames);
		}

		private static async ValueTask<TableInfo> UpdateFieldsAsync(DatabaseAdapter database, SyncDataProvider dataProvider,
			DatabaseInfo schema, TableInfo table, string tableName, Dictionary<string, FieldInfo> notExistsFields)
		{
			// Exists is nullable, so both false and null return the table unchanged and no columns
			// are added.
			if (table.Exists != true)
			{
				return table;
			}

			// Dropping every field the table already has leaves only the columns that must be
			// created.
			foreach (var fieldInfo in table.Fields)
			{
				if (fieldInfo.Exists == true)
					notExistsFields.Remove(fieldInfo.Name);
			}

			// When nothing is missing, the schema is not reloaded.
			if (notExistsFields.Count == 0)
				return table;

			// For text databases the columns are written through DatabaseFileWriter, and the
			// adapter is then cleared before the schema is reloaded.
			if (DatabaseAdapterHelper.IsTextDatabase(schema))
			{
				DatabaseFileWriter.AddColumns(database, notExistsFields.Values);
				database.Clear();
			}
			else
			{
				// Other databases need a DatabaseRequest in ExternalData, or an ArgumentException
				// is thrown; the timeout is truncated to whole seconds, so 90.7 s becomes 90.
				var request = dataProvider.Settings.ExternalData as Synchronization.Database.DatabaseRequest ?? throw new ArgumentException(nameof(Synchronization.Database.DatabaseRequest));

				var timeout = (int) request.Timeout.TotalSeconds;
				// The table description lists only the missing columns.
				var table2 = new Table
				{
					Name = tableName,
					Columns = notExistsFields.Values.Select(f => f.ToServiceData()).ToList(),
				};
				await database.UpdateTableAsync(table2, timeout, dataProvider.Token).ConfigureAwait(false);
			}
			// The schema is reloaded so that the returned TableInfo includes the columns just
			// added.
			schema = await database.GetSchemaAsync(dataProvider.Token).ConfigureAwait(false);
			return schema.FindTable(tableName);
		}

		private static DynamicDataTable CreateDataTable(DynamicDataSet dataSet, TableInfo table, HashSet<string> keyColumnNames, bool onlyKeys = false,
			HashSet<string> existingColumnNames = null)
		{
			var fieldCount = table.Fields.Count;

			var dynamicDataTable = dataSet.AddTable(table.Name, fieldCount);
			var columnNames = new List<string>(fieldCount);
			foreach (var fieldInfo in table.Fields)
			{
				// Example: fields Id, Name and Note, with keys {Id} and columns {Id, Name};
				// onlyKeys keeps Id, otherwise Id and Name are kept, and with no column set all
				// three are kept; matching is case-sensitive.
				if (onlyKeys)
				{
					if (!keyColumnNames.Contains(fieldInfo.Name))
						continue;
				}
				else if (existingColumnNames != null && !existingColumnNames.Contains(fieldInfo.Name))
					continue;

				dynamicDataTable.AddColumn(fieldInfo.Name, fieldInfo.Type.GetLanguageType(), fieldInfo.Nullable);
				columnNames.Add(fieldInfo.Name);
			}

			// The mapping gets the kept column names in the table's field order.
			var typeMapping = new TableMapping(dynamicDataTable, table.Name, columnNames);

			// "TypeInfo" is what the creator resolvers read, "Keys" holds the key column names,
			// and "Columns" starts empty.
			dynamicDataTable.Tags["TypeInfo"] = new Synchronization.Database.DatabaseTypeInfo(table, typeMapping);
			dynamicDataTable.Tags["Keys"] = keyColumnNames;
			dynamicDataTable.Tags["Columns"] = new HashSet<string>(fieldCount);

			return dynamicDataTable;
		}
	}
}

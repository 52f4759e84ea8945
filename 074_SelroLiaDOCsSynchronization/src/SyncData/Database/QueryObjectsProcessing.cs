/*
 * Turns the tables of a DynamicDataSet into packets of DatabaseObjects for one TableData
 * structure, then links related rows to those objects along the structure's relation tree. Create
 * groups tables by name, builds the main objects from the tables named by the structure's
 * RuleGuid, and then FillRelations walks each relation. Along the way it builds row-index maps
 * keyed by id values to find referenced rows, and attaches the resulting objects under the
 * relation's RuleGuid. Referenced objects whose structure has further relations are gathered per
 * structure and handled one level later. Type infos and per-row objects are cached in each data
 * table's Tags, so a row reached several times yields one shared DatabaseObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.SyncData.Engine;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SyncData.Model;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	internal static class QueryObjectsProcessing
	{
		/// <summary>
		/// FillRelations must run after CreateCore, because it reads the objects CreateCore made
		/// and reuses the same name-to-tables map to find related tables. That map is also what is
		/// returned as MetaData.
		/// </summary>
		public static (List<List<DatabaseObject>> DatabaseObjects, object MetaData) Create(DynamicDataSet dataSet, TableData structure, DatabaseInfo schema, SyncDataProvider dataProvider, bool checkEmptyRow, bool split)
		{
			Dictionary<string, List<DynamicDataTable>> tablesMap = CreateTablesMap(dataSet);
			List<List<DatabaseObject>> databaseObjects = CreateCore(tablesMap, structure, schema, dataProvider, checkEmptyRow, split);
			FillRelations(databaseObjects, tablesMap, structure, schema, dataProvider, checkEmptyRow);
			return (databaseObjects, tablesMap);
		}

		/// <summary>
		/// Groups tables by Name and keeps data-set order within each group. A first pass counts
		/// the tables per name so that each group list is created at its final capacity. Every list
		/// in the result holds at least one table, which CreateRowsMap relies on when it reads the
		/// first entry.
		/// </summary>
		private static Dictionary<string, List<DynamicDataTable>> CreateTablesMap(DynamicDataSet dataSet)
		{
			Dictionary<string, int> tableCountMap = new Dictionary<string, int>();
			foreach (DynamicDataTable dataTable in dataSet.Tables)
			{
				string tableName = dataTable.Name;
				if (tableCountMap.TryGetValue(tableName, out int count))
					tableCountMap[tableName] = count + 1;
				else
					tableCountMap.Add(tableName, 1);
			}

			Dictionary<string, List<DynamicDataTable>> tablesMap = new Dictionary<string, List<DynamicDataTable>>();
			foreach (DynamicDataTable dataTable in dataSet.Tables)
			{
				string tableName = dataTable.Name;
				if (!tablesMap.TryGetValue(tableName, out List<DynamicDataTable> tables))
				{
					tableCountMap.TryGetValue(tableName, out int count);
					tablesMap.Add(tableName, tables = new List<DynamicDataTable>(count));
				}

				tables.Add(dataTable);
			}

			return tablesMap;
		}

		/// <summary>
		/// The main tables are those named by the structure's RuleGuid. The result always starts
		/// with one packet list, possibly empty, even when no table matches. Without split, every
		/// object goes into that first list.
		/// </summary>
		private static List<List<DatabaseObject>> CreateCore(Dictionary<string, List<DynamicDataTable>> tablesMap, TableData structure, DatabaseInfo schema, SyncDataProvider dataProvider, bool checkEmptyRow, bool split)
		{
			string tableName = structure.RuleGuid.ToString();
			int packetSize = dataProvider.Settings.WritePacketSize;
			List<DatabaseObject> partDatabaseObjects = new List<DatabaseObject>(packetSize);
			List<List<DatabaseObject>> databaseObjects = new List<List<DatabaseObject>>() { partDatabaseObjects };
			if (!tablesMap.TryGetValue(tableName, out List<DynamicDataTable> dataTables))
				return databaseObjects;

			if (structure.RowErrorProcessing)
				CreateObjectsWithRowErrorProcessing(dataTables, checkEmptyRow, split, structure, schema, partDatabaseObjects, databaseObjects, packetSize, dataProvider);
			else
				CreateObjects(dataTables, checkEmptyRow, split, structure, schema, partDatabaseObjects, databaseObjects, packetSize);

			return databaseObjects;
		}

		private static void CreateObjects(List<DynamicDataTable> dataTables, bool checkEmptyRow, bool split, TableData structure, DatabaseInfo schema, List<DatabaseObject> partDatabaseObjects, List<List<DatabaseObject>> databaseObjects, int packetSize)
		{
			foreach (DynamicDataTable dataTable in dataTables)
			{
				DatabaseTypeInfo typeInfo = GetTypeInfo(dataTable, structure, schema);
				// partDatabaseObjects is passed by ref so that a packet started while reading one
				// table keeps filling from the next table, instead of falling back to the first
				// packet.
				CreateObjects(dataTable, checkEmptyRow, split, typeInfo, ref partDatabaseObjects, databaseObjects, packetSize);
			}
		}

		private static void CreateObjects(DynamicDataTable dataTable, bool checkEmptyRow, bool split, DatabaseTypeInfo typeInfo, ref List<DatabaseObject> partDatabaseObjects, List<List<DatabaseObject>> databaseObjects, int packetSize)
		{
			for (int row = 0; row < dataTable.RowCount; row++)
			{
				// A new packet is started only when a row arrives and the current one is full.
				// With a packet size of 3 and 7 rows this gives lists of 3, 3 and 1. A row later
				// skipped as empty still triggers the new packet but adds nothing to it.
				if (split && partDatabaseObjects.Count == packetSize)
				{
					partDatabaseObjects = new List<DatabaseObject>(packetSize);
					databaseObjects.Add(partDatabaseObjects);
				}

				AppendDatabaseObject(partDatabaseObjects, checkEmptyRow, row, typeInfo);
			}
		}

		private static void CreateObjectsWithRowErrorProcessing(List<DynamicDataTable> dataTables, bool checkEmptyRow, bool split, TableData structure, DatabaseInfo schema, List<DatabaseObject> partDatabaseObjects, List<List<DatabaseObject>> databaseObjects, int packetSize, SyncDataProvider dataProvider)
		{
			foreach (DynamicDataTable dataTable in dataTables)
			{
				DatabaseTypeInfo typeInfo = GetTypeInfo(dataTable, structure, schema);
				CreateObjectsWithRowErrorProcessing(dataTable, checkEmptyRow, split, typeInfo, ref partDatabaseObjects, databaseObjects, packetSize, dataProvider);
			}
		}

		private static void CreateObjectsWithRowErrorProcessing(DynamicDataTable dataTable, bool checkEmptyRow, bool split, DatabaseTypeInfo typeInfo, ref List<DatabaseObject> partDatabaseObjects, List<List<DatabaseObject>> databaseObjects, int packetSize, SyncDataProvider dataProvider)
		{
			// Row error processing needs the table's last column to be a string column holding a
			// per-row error message; otherwise the whole build fails with
			// InvalidOperationException.
			if (!(dataTable.Columns.Last() is DynamicDataColumn<string> errorColumn))
				throw new InvalidOperationException("RowErrorProcessing");

			for (int row = 0; row < dataTable.RowCount; row++)
			{
				string errorMessage = errorColumn.GetValue(ref row);
				// A row with a message is logged through the provider and left out, so it does not
				// count towards the packet size.
				if (errorMessage != null)
				{
					Log.Write(dataProvider, errorMessage);
					continue;
				}

				if (split && partDatabaseObjects.Count == packetSize)
				{
					partDatabaseObjects = new List<DatabaseObject>(packetSize);
					databaseObjects.Add(partDatabaseObjects);
				}

				AppendDatabaseObject(partDatabaseObjects, checkEmptyRow, row, typeInfo);
			}
		}

		/// <summary>
		/// Caches one DatabaseTypeInfo per structure in the table's Tags under TypeInfoMap, so
		/// repeated calls for the same table and structure reuse one mapping. A missing or
		/// differently typed tag is replaced with a new dictionary.
		/// </summary>
		private static DatabaseTypeInfo GetTypeInfo(DynamicDataTable dataTable, TableData structure, DatabaseInfo schema)
		{
			if (!dataTable.Tags.TryGetValue("TypeInfoMap", out object value) || !(value is Dictionary<TableData, DatabaseTypeInfo> typeInfoMap))
				dataTable.Tags["TypeInfoMap"] = typeInfoMap = new Dictionary<TableData, DatabaseTypeInfo>();

			if (!typeInfoMap.TryGetValue(structure, out DatabaseTypeInfo typeInfo))
				typeInfoMap.Add(structure, typeInfo = CreateTypeInfo(dataTable, structure, schema));

			return typeInfo;
		}

		/// <summary>
		/// Maps the data table's columns to the structure's column names and pairs that mapping
		/// with the schema table found by the structure's TableName.
		/// </summary>
		private static DatabaseTypeInfo CreateTypeInfo(DynamicDataTable dataTable, TableData structure, DatabaseInfo schema)
		{
			TableMapping tableMapping = new TableMapping(dataTable, structure.TableName, structure.ColumnNames);
			return new DatabaseTypeInfo(schema.FindTable(structure.TableName), tableMapping);
		}

		/// <summary>
		/// Adds the objects for the given row indices to an existing list. It applies the same row
		/// error and empty-row rules as the main build, but does not split into packets.
		/// </summary>
		private static void Append(List<DatabaseObject> databaseObjects, DynamicDataTable dataTable, TableData structure, DatabaseInfo schema, SyncDataProvider dataProvider, bool checkEmptyRow, IReadOnlyCollection<int> rows)
		{
			DatabaseTypeInfo typeInfo = GetTypeInfo(dataTable, structure, schema);
			if (structure.RowErrorProcessing)
				AppendDatabaseObjectsWithErrorProcessing(dataTable, structure, dataProvider, databaseObjects, checkEmptyRow, rows, typeInfo);
			else
				AppendDatabaseObjects(databaseObjects, checkEmptyRow, rows, typeInfo);
		}

		private static void AppendDatabaseObjects(List<DatabaseObject> databaseObjects, bool checkEmptyRow, IReadOnlyCollection<int> rows, DatabaseTypeInfo typeInfo)
		{
			foreach (int row in rows)
				AppendDatabaseObject(databaseObjects, checkEmptyRow, row, typeInfo);
		}

		private static void AppendDatabaseObjectsWithErrorProcessing(DynamicDataTable dataTable, TableData structure, SyncDataProvider dataProvider, List<DatabaseObject> databaseObjects, bool checkEmptyRow, IReadOnlyCollection<int> rows, DatabaseTypeInfo typeInfo)
		{
			if (!(dataTable.Columns.Last() is DynamicDataColumn<string> errorColumn))
				throw new InvalidOperationException("RowErrorProcessing");

			foreach (int rowIndex in rows)
			{
				// Each index is copied into a local because GetValue takes the row by ref; that
				// local, as it stands after the call, is the row passed on to
				// AppendDatabaseObject.
				int row = rowIndex;
				string errorMessage = errorColumn.GetValue(ref row);
				if (errorMessage == null)
					AppendDatabaseObject(databaseObjects, checkEmptyRow, row, typeInfo);
				else
					Log.Write(dataProvider, errorMessage);
			}
		}

		/// <summary>
		/// Skips a row the table reports as empty when checkEmptyRow is set. Otherwise it returns
		/// the object cached for this row index in the table's ObjectsMap tag, creating it on first
		/// use. As a result, a row added by the main build and by one or more relations is the same
		/// DatabaseObject instance. The cache is keyed by row index only, not by structure.
		/// </summary>
		private static void AppendDatabaseObject(List<DatabaseObject> databaseObjects, bool checkEmptyRow, int row, DatabaseTypeInfo typeInfo)
		{
			if (checkEmptyRow && typeInfo.Table.IsEmpty(row))
				return;

			Dictionary<string, object> tags = typeInfo.Table.DataTable.Tags;
			if (!tags.TryGetValue("ObjectsMap", out object value) || !(value is Dictionary<int, DatabaseObject> objectsMap))
				tags["ObjectsMap"] = objectsMap = new Dictionary<int, DatabaseObject>();

			if (!objectsMap.TryGetValue(row, out DatabaseObject databaseObject))
				objectsMap.Add(row, databaseObject = typeInfo.CreateObject(row));

			databaseObjects.Add(databaseObject);
		}

		/// <summary>
		/// Handles each relation according to its shape. An IdColumnName on the relation means
		/// id-based linking. A relation table other than the structure's own means a slave link by
		/// the structure's id. The same table with a reference that has relations of its own
		/// recurses into that reference over the same objects, with this structure as
		/// mainStructure. Anything else is a self relation among the objects themselves.
		/// </summary>
		private static void FillRelations(List<List<DatabaseObject>> databaseObjects, Dictionary<string, List<DynamicDataTable>> tablesMap, TableData structure, DatabaseInfo schema, SyncDataProvider dataProvider, bool checkEmptyRow, TableData mainStructure = null, TableData previousRelation = null)
		{
			Dictionary<TableData, NextRelationData> nextRelations = new Dictionary<TableData, NextRelationData>();
			foreach (RelationData relation in structure.Relations)
			{
				if (relation.Relation.IdColumnName is string idColumnName)
					FillRelations(databaseObjects, tablesMap, structure, relation, schema, idColumnName, dataProvider, checkEmptyRow, nextRelations);
				else if (relation.Relation.TableName != structure.TableName)
					FillSlaveRelation(databaseObjects, tablesMap, structure, relation, schema, dataProvider, checkEmptyRow, mainStructure, nextRelations);
				else if (!relation.Reference.Relations.IsNullOrEmpty())
					FillRelations(databaseObjects, tablesMap, relation.Reference, schema, dataProvider, checkEmptyRow, structure);
				else
					FillSelfRelation(databaseObjects, structure, relation, dataProvider, previousRelation, nextRelations);

			}

			// Deeper levels run only after every relation at this level is done. Objects reached
			// through several relations into the same referenced structure are therefore handled
			// together in one recursive call, with the reaching relation's TableData as
			// previousRelation.
			if (nextRelations.Count > 0)
			{
				foreach (NextRelationData nextRelation in nextRelations.Values)
					FillRelations(nextRelation.DatabaseObjects, tablesMap, nextRelation.Relation.Reference, schema, dataProvider, checkEmptyRow, nextRelation.MainStructure, nextRelation.Relation.Relation);
			}
		}

		/// <summary>
		/// Picks the linking form. Without a SlaveIdColumnName, the reference rows carry the id
		/// directly. A relation table with the reference's table name goes through
		/// BuildSelfTableRelations. Otherwise the relation table is an intermediate table whose
		/// rows pair an id with a slave id.
		/// </summary>
		private static void FillRelations(List<List<DatabaseObject>> databaseObjects, Dictionary<string, List<DynamicDataTable>> tablesMap, TableData structure, RelationData relation, DatabaseInfo schema, string idColumnName, SyncDataProvider dataProvider, bool checkEmptyRow, Dictionary<TableData, NextRelationData> nextRelations)
		{
			string relationTableName = relation.Relation.RuleGuid.ToString();
			string referenceTableName = relation.Reference.RuleGuid.ToString();
			if (relation.Relation.SlaveIdColumnName == null)
				BuildSelfRelations(databaseObjects, idColumnName, relationTableName, referenceTableName, tablesMap, schema, relation, dataProvider, checkEmptyRow, nextRelations);
			else if (relation.Relation.TableName == relation.Reference.TableName)
				BuildSelfTableRelations(databaseObjects, idColumnName, relationTableName, tablesMap, structure, schema, relation, dataProvider, checkEmptyRow, nextRelations);
			else
				BuildRelations(databaseObjects, idColumnName, relationTableName, referenceTableName, tablesMap, structure, schema, relation, dataProvider, checkEmptyRow, nextRelations);
		}

		/// <summary>
		/// Needs both the structure's id column and the relation's slave id column, and skips the
		/// relation if either is null. Referenced rows whose slave id equals an object's id are
		/// attached to that object.
		/// </summary>
		private static void FillSlaveRelation(List<List<DatabaseObject>> databaseObjects, Dictionary<string, List<DynamicDataTable>> tablesMap, TableData structure, RelationData relation, DatabaseInfo schema, SyncDataProvider dataProvider, bool checkEmptyRow, TableData mainStructure, Dictionary<TableData, NextRelationData> nextRelations)
		{
			string idColumnName = structure.IdColumnName;
			string slaveIdColumnName = relation.Relation.SlaveIdColumnName;
			if (idColumnName == null || slaveIdColumnName == null)
				return;

			string referenceTableName = relation.Reference.RuleGuid.ToString();
			string relationTableName = relation.Relation.RuleGuid.ToString();
			AddRelation(databaseObjects, idColumnName, relationTableName, slaveIdColumnName, referenceTableName, tablesMap, schema, relation, dataProvider, checkEmptyRow, nextRelations);
		}

		/// <summary>
		/// Links objects of one structure to each other. An empty set returns early, since the maps
		/// below read their key types from the first object. When the previous relation had a slave
		/// id column, matching uses the pair of this id and that column's value.
		/// </summary>
		private static void FillSelfRelation(List<List<DatabaseObject>> databaseObjects, TableData structure, RelationData relation, SyncDataProvider dataProvider, TableData previousRelation, Dictionary<TableData, NextRelationData> nextRelations)
		{
			string idColumnName = structure.IdColumnName;
			if (idColumnName == null)
				return;

			int count = databaseObjects.Sum(p => p.Count);
			if (count == 0)
				return;

			string slaveIdColumnName = relation.Reference.IdColumnName;
			string relationTableName = relation.Relation.RuleGuid.ToString();
			if (previousRelation?.SlaveIdColumnName != null)
				FillSelfRelationCore(databaseObjects, count, idColumnName, slaveIdColumnName, relationTableName, previousRelation);
			else
				FillSelfRelationCore(databaseObjects, count, idColumnName, slaveIdColumnName, relationTableName);

			AddToNextRelation(databaseObjects, dataProvider, relation, nextRelations);
		}

		/// <summary>
		/// Builds a map from (id, previous slave id) pairs to the objects holding them. Each object
		/// whose slaveIdColumnName value is not default then gets every object that shares its
		/// pair, itself included. An object whose own pair is absent from the map, for instance
		/// because one part is default, gets nothing.
		/// </summary>
		private static void FillSelfRelationCore(List<List<DatabaseObject>> databaseObjects, int count, string idColumnName, string slaveIdColumnName, string relationTableName, TableData previousRelation)
		{
			IDataObjectsMap<List<DatabaseObject>> objectsMap = CreateSelfRelationMap(databaseObjects, count, idColumnName, previousRelation.SlaveIdColumnName);
			foreach (List<DatabaseObject> objects in databaseObjects)
			{
				foreach (DatabaseObject databaseObject in objects)
				{
					if (databaseObject.GetValue(slaveIdColumnName).IsDefaultValue())
						continue;

					object idValue = databaseObject.GetValue(idColumnName);
					object additionalValue = databaseObject.GetValue(previousRelation.SlaveIdColumnName);
					if (!objectsMap.TryGetValue(new object[] { idValue, additionalValue }, out List<DatabaseObject> referenceObjects))
						continue;

					databaseObject.AddRelationObjects(relationTableName, referenceObjects);
				}
			}
		}

		/// <summary>
		/// Example: objects A (id 1, slave column default) and B (id 1, slave column 7) map to {1:
		/// [A, B]}. A is skipped because its slave value is default, and B gets [A, B] under
		/// relationTableName.
		/// </summary>
		private static void FillSelfRelationCore(List<List<DatabaseObject>> databaseObjects, int count, string idColumnName, string slaveIdColumnName, string relationTableName)
		{
			IDataObjectsMap<List<DatabaseObject>> objectsMap = CreateSelfRelationMap(databaseObjects, count, idColumnName);
			foreach (List<DatabaseObject> objects in databaseObjects)
			{
				foreach (DatabaseObject databaseObject in objects)
				{
					if (databaseObject.GetValue(slaveIdColumnName).IsDefaultValue())
						continue;

					object idValue = databaseObject.GetValue(idColumnName);
					if (!objectsMap.TryGetValue(idValue, out List<DatabaseObject> referenceObjects))
						continue;

					databaseObject.AddRelationObjects(relationTableName, referenceObjects);
				}
			}
		}

		/// <summary>
		/// The key type comes from the schema field's type, falling back to object when the field
		/// is not found. Objects with a default id are left out. The rest are grouped by id: the
		/// first object creates a one-item list and later ones are appended to it.
		/// </summary>
		private static IDataObjectsMap<List<DatabaseObject>> CreateSelfRelationMap(List<List<DatabaseObject>> databaseObjects, int count, string idColumnName)
		{
			TableInfo tableInfo = GetTableInfo(databaseObjects);
			Type idType = tableInfo.FindField(idColumnName)?.Type.GetLanguageType() ?? typeof(object);
			IDataObjectsMap<List<DatabaseObject>> objectsMap = DataObjectsMapFactory.Create<List<DatabaseObject>>(idType, count);
			foreach (List<DatabaseObject> objects in databaseObjects)
			{
				foreach (DatabaseObject databaseObject in objects)
				{
					object idValue = databaseObject.GetValue(idColumnName);
					if (idValue.IsDefaultValue())
						continue;

					objectsMap.Append(idValue,
						() => new List<DatabaseObject>(1) { databaseObject },
						(List<DatabaseObject> objects) => objects.Add(databaseObject));
				}
			}

			return objectsMap;
		}

		/// <summary>
		/// Same grouping, but with a two-part key; an object is left out when either part is
		/// default.
		/// </summary>
		private static IDataObjectsMap<List<DatabaseObject>> CreateSelfRelationMap(List<List<DatabaseObject>> databaseObjects, int count, string idColumnName, string additionalIdColumnName)
		{
			TableInfo tableInfo = GetTableInfo(databaseObjects);
			Type idType = tableInfo.FindField(idColumnName)?.Type.GetLanguageType() ?? typeof(object);
			Type addionalIdType = tableInfo.FindField(additionalIdColumnName)?.Type.GetLanguageType() ?? typeof(object);
			IDataObjectsMap<List<DatabaseObject>> objectsMap = DataObjectsMapFactory.Create<List<DatabaseObject>>(new[] { idType, addionalIdType }, count);
			foreach (List<DatabaseObject> objects in databaseObjects)
			{
				foreach (DatabaseObject databaseObject in objects)
				{
					object idValue = databaseObject.GetValue(idColumnName);
					if (idValue.IsDefaultValue())
						continue;

					object additionalValue = databaseObject.GetValue(additionalIdColumnName);
					if (additionalValue.IsDefaultValue())
						continue;

					objectsMap.Append(new[] { idValue, additionalValue },
						() => new List<DatabaseObject>(1) { databaseObject },
						(List<DatabaseObject> objects) => objects.Add(databaseObject));
				}
			}

			return objectsMap;
		}

		/// <summary>
		/// Reads the schema table from the container of the first object in the first list. That
		/// list must be non-empty, and the container must be a RowDatabaseContainerObject, or the
		/// cast throws.
		/// </summary>
		private static TableInfo GetTableInfo(List<List<DatabaseObject>> databaseObjects) => ((RowDatabaseContainerObject)databaseObjects[0][0].GetContainer()).DatabaseTable;

		/// <summary>
		/// Here the reference rows themselves carry the id: rows whose reference id column equals
		/// the object's idColumnName value are attached.
		/// </summary>
		private static void BuildSelfRelations(List<List<DatabaseObject>> databaseObjects, string idColumnName, string relationTableName, string referenceTableName, Dictionary<string, List<DynamicDataTable>> tablesMap, DatabaseInfo schema, RelationData relation, SyncDataProvider dataProvider, bool checkEmptyRow, Dictionary<TableData, NextRelationData> nextRelations)
		{
			string slaveColumnName = relation.Reference.IdColumnName;
			AddRelation(databaseObjects, idColumnName, relationTableName, slaveColumnName, referenceTableName, tablesMap, schema, relation, dataProvider, checkEmptyRow, nextRelations);
		}

		/// <summary>
		/// Both row maps are built from the tables named by the reference's RuleGuid. The
		/// relation-side map stores no slave column, so GetRelationObjects looks it up in each
		/// table by name. Objects are matched by the structure's own id column, while relation rows
		/// are keyed by the relation's id column.
		/// </summary>
		private static void BuildSelfTableRelations(List<List<DatabaseObject>> databaseObjects, string idColumnName, string relationTableName, Dictionary<string, List<DynamicDataTable>> tablesMap, TableData structure, DatabaseInfo schema, RelationData relation, SyncDataProvider dataProvider, bool checkEmptyRow, Dictionary<TableData, NextRelationData> nextRelations)
		{
			string referenceTableName = relation.Reference.RuleGuid.ToString();
			string mainIdColumnName = structure.IdColumnName;
			if (!tablesMap.TryGetValue(referenceTableName, out List<DynamicDataTable> relationTables)
				|| !tablesMap.TryGetValue(referenceTableName, out List<DynamicDataTable> referenceTables))
				return;

			IDataObjectsMap<Dictionary<DynamicDataTable, (DynamicDataColumn SlaveIdDataColumn, List<int> Rows)>> relationRowsMap = CreateRowsMap(relationTables, idColumnName, null);
			IDataObjectsMap<Dictionary<DynamicDataTable, List<int>>> referenceRowsMap = CreateRowsMap(referenceTables, relation.Reference.IdColumnName);
			AddRelation(databaseObjects, mainIdColumnName, relationTableName, relationRowsMap, referenceRowsMap, schema, relation, dataProvider, checkEmptyRow, nextRelations);
		}

		/// <summary>
		/// Links through an intermediate table. For example, an object with id 5, relation rows (5,
		/// 10) and (5, 11), and reference rows with ids 10 and 11 gets the reference objects for
		/// both rows. Returns without linking when either group of tables is missing.
		/// </summary>
		private static void BuildRelations(List<List<DatabaseObject>> databaseObjects, string idColumnName, string relationTableName, string referenceTableName, Dictionary<string, List<DynamicDataTable>> tablesMap, TableData structure, DatabaseInfo schema, RelationData relation, SyncDataProvider dataProvider, bool checkEmptyRow, Dictionary<TableData, NextRelationData> nextRelations)
		{
			if (!tablesMap.TryGetValue(relationTableName, out List<DynamicDataTable> relationTables)
				|| !tablesMap.TryGetValue(referenceTableName, out List<DynamicDataTable> referenceTables))
				return;

			IDataObjectsMap<Dictionary<DynamicDataTable, (DynamicDataColumn SlaveIdDataColumn, List<int> Rows)>> relationRowsMap = CreateRowsMap(relationTables, idColumnName, relation.Relation.SlaveIdColumnName);
			IDataObjectsMap<Dictionary<DynamicDataTable, List<int>>> referenceRowsMap = CreateRowsMap(referenceTables, relation.Reference.IdColumnName);
			AddRelation(databaseObjects, structure.IdColumnName, relationTableName, relationRowsMap, referenceRowsMap, schema, relation, dataProvider, checkEmptyRow, nextRelations);
		}

		/// <summary>
		/// Keys the reference rows by slaveIdColumnName, then collects for each object, across all
		/// reference tables, the rows whose key equals the object's idColumnName value. Nothing is
		/// attached when no row matches, or when every matching row is dropped by the error or
		/// empty-row checks.
		/// </summary>
		private static void AddRelation(List<List<DatabaseObject>> databaseObjects, string idColumnName, string relationTableName, string slaveIdColumnName, string referenceTableName, Dictionary<string, List<DynamicDataTable>> tablesMap, DatabaseInfo schema, RelationData relation, SyncDataProvider dataProvider, bool checkEmptyRow, Dictionary<TableData, NextRelationData> nextRelations)
		{
			if (!tablesMap.TryGetValue(referenceTableName, out List<DynamicDataTable> referenceTables))
				return;

			IDataObjectsMap<Dictionary<DynamicDataTable, List<int>>> referenceRowsMap = CreateRowsMap(referenceTables, slaveIdColumnName);
			TableData structure = relation.Reference;
			foreach (List<DatabaseObject> objects in databaseObjects)
			{
				foreach (DatabaseObject databaseObject in objects)
				{
					object idValue = databaseObject.GetValue(idColumnName);
					if (!referenceRowsMap.TryGetValue(idValue, out Dictionary<DynamicDataTable, List<int>> tableRowsMap))
						continue;

					List<DatabaseObject> referenceObjects = null;
					foreach (KeyValuePair<DynamicDataTable, List<int>> tableRows in tableRowsMap)
					{
						DynamicDataTable dataTable = tableRows.Key;
						List<int> rows = tableRows.Value;
						if (referenceObjects == null)
							referenceObjects = new List<DatabaseObject>(rows.Count);

						Append(referenceObjects, dataTable, structure, schema, dataProvider, checkEmptyRow, rows);
					}

					if (!referenceObjects.IsNullOrEmpty())
					{
						databaseObject.AddRelationObjects(relationTableName, referenceObjects);
						AddToNextRelation(referenceObjects, dataProvider, relation, nextRelations);
					}
				}
			}
		}

		private static void AddRelation(List<List<DatabaseObject>> databaseObjects, string idColumnName, string relationTableName, IDataObjectsMap<Dictionary<DynamicDataTable, (DynamicDataColumn SlaveIdDataColumn, List<int> Rows)>> relationRowsMap, IDataObjectsMap<Dictionary<DynamicDataTable, List<int>>> referenceRowsMap, DatabaseInfo schema, RelationData relation, SyncDataProvider dataProvider, bool checkEmptyRow, Dictionary<TableData, NextRelationData> nextRelations)
		{
			TableData structure = relation.Reference;
			string slaveIdColumnName = relation.Relation.SlaveIdColumnName;

			// Capacity is the first packet's size, or 8 when there are no packets.
			int capacity = databaseObjects.FirstOrDefault()?.Count ?? 8;
			// Results are memoized per id value, using the relation map's key type. Objects that
			// share an id therefore compute their reference list once and share the same list
			// instance. A null result from GetRelationObjects is stored too.
			IDataObjectsMap<List<DatabaseObject>> objectsMap = DataObjectsMapFactory.CreateNonNullable<List<DatabaseObject>>(relationRowsMap.GetKeyTypes()[0], capacity);
			foreach (List<DatabaseObject> objects in databaseObjects)
			{
				foreach (DatabaseObject databaseObject in objects)
				{
					object idValue = databaseObject.GetValue(idColumnName);
					if (!objectsMap.TryGetValue(idValue, out List<DatabaseObject> referenceObjects))
					{
						referenceObjects = GetRelationObjects(idValue, slaveIdColumnName, relationRowsMap, referenceRowsMap, schema, structure, dataProvider, checkEmptyRow);
						objectsMap.Add(idValue, referenceObjects);
					}

					if (referenceObjects.IsNullOrEmpty())
						continue;

					databaseObject.AddRelationObjects(relationTableName, referenceObjects);
					AddToNextRelation(referenceObjects, dataProvider, relation, nextRelations);
				}
			}
		}

		/// <summary>
		/// Returns null when no relation row has this id. Returns an empty list when relation rows
		/// exist but none of their slave ids matches a reference row. A slave id that appears in
		/// several relation rows adds the referenced objects once per row.
		/// </summary>
		private static List<DatabaseObject> GetRelationObjects(object idValue, string slaveIdColumnName, IDataObjectsMap<Dictionary<DynamicDataTable, (DynamicDataColumn SlaveIdDataColumn, List<int> Rows)>> relationRowsMap, IDataObjectsMap<Dictionary<DynamicDataTable, List<int>>> referenceRowsMap, DatabaseInfo schema, TableData structure, SyncDataProvider dataProvider, bool checkEmptyRow)
		{
			if (!relationRowsMap.TryGetValue(idValue, out Dictionary<DynamicDataTable, (DynamicDataColumn SlaveIdDataColumn, List<int> Rows)> tableRowsMap))
				return null;

			List<DatabaseObject> referenceObjects = null;
			foreach (KeyValuePair<DynamicDataTable, (DynamicDataColumn SlaveIdDataColumn, List<int> Rows)> tableRows in tableRowsMap)
			{
				DynamicDataTable dataTable = tableRows.Key;
				(DynamicDataColumn slaveIdDataColumn, List<int> rows) = tableRows.Value;
				// A slave column that was not stored in the map is found by name in this table.
				slaveIdDataColumn ??= dataTable.FindIgnoreCase(slaveIdColumnName);
				if (referenceObjects == null)
					referenceObjects = new List<DatabaseObject>(rows.Count);

				foreach (int rowIndex in rows)
				{
					int row = rowIndex;
					object slaveIdValue = slaveIdDataColumn.GetWrappedValue(ref row);

					if (!referenceRowsMap.TryGetValue(slaveIdValue, out Dictionary<DynamicDataTable, List<int>> referenceTableRowsMap))
						continue;

					foreach (KeyValuePair<DynamicDataTable, List<int>> referenceTableRows in referenceTableRowsMap)
						Append(referenceObjects, referenceTableRows.Key, structure, schema, dataProvider, checkEmptyRow, referenceTableRows.Value);
				}
			}

			return referenceObjects;
		}

		/// <summary>
		/// Queues referenced objects for the next level only when there are some and the referenced
		/// structure has relations of its own. Objects for the same referenced structure share one
		/// NextRelationData, created with the first relation that reached it.
		/// </summary>
		private static void AddToNextRelation(List<DatabaseObject> relationObjects, SyncDataProvider dataProvider, RelationData relation, Dictionary<TableData, NextRelationData> nextRelations, TableData mainStructure = null)
		{
			if (relationObjects.Count == 0 || relation.Reference.Relations.Count == 0)
				return;

			if (!nextRelations.TryGetValue(relation.Reference, out NextRelationData databaseObjectContainer))
				nextRelations.Add(relation.Reference, databaseObjectContainer = new NextRelationData(dataProvider, relation, mainStructure));

			databaseObjectContainer.AddRange(relationObjects);
		}

		/// <summary>
		/// Same as above for a set of packets; this check counts packets, not objects.
		/// </summary>
		private static void AddToNextRelation(List<List<DatabaseObject>> relationObjects, SyncDataProvider dataProvider, RelationData relation, Dictionary<TableData, NextRelationData> nextRelations, TableData mainStructure = null)
		{
			if (relationObjects.Count == 0 || relation.Reference.Relations.Count == 0)
				return;

			if (!nextRelations.TryGetValue(relation.Reference, out NextRelationData databaseObjectContainer))
				nextRelations.Add(relation.Reference, databaseObjectContainer = new NextRelationData(dataProvider, relation, mainStructure));

			databaseObjectContainer.AddRange(relationObjects);
		}

		/// <summary>
		/// Builds a map of key to table to ascending row indices, finding the column
		/// case-insensitively in each table. The key type is taken from the first table's column.
		/// For example, keys 10, 11 and 10 in table T give {10: {T: [0, 2]}, 11: {T: [1]}}.
		/// </summary>
		private static IDataObjectsMap<Dictionary<DynamicDataTable, List<int>>> CreateRowsMap(List<DynamicDataTable> dataTables, string columnName)
		{
			DynamicDataColumn idDataColumn = dataTables[0].FindIgnoreCase(columnName);
			int capacity = dataTables.Sum(t => t.RowCount);
			IDataObjectsMap<Dictionary<DynamicDataTable, List<int>>> objectsMap = DataObjectsMapFactory.CreateNonNullable<Dictionary<DynamicDataTable, List<int>>>(idDataColumn.DataType, capacity);
			foreach (DynamicDataTable dataTable in dataTables)
			{
				DynamicDataColumn dataColumn = dataTable.FindIgnoreCase(columnName);
				int rowCount = dataTable.RowCount;
				for (int row = 0; row < rowCount; row++)
				{
					object key = dataColumn.GetWrappedValue(ref row);
					objectsMap.Append(key,
						() => new Dictionary<DynamicDataTable, List<int>>() { { dataTable, new List<int>(1) { row } } },
						map => UpdateRowsMap(map, dataTable, row));
				}
			}

			return objectsMap;
		}

		/// <summary>
		/// Adds the row to this table's list under an existing key, or starts a new list when this
		/// table has not yet appeared for that key.
		/// </summary>
		private static void UpdateRowsMap(Dictionary<DynamicDataTable, List<int>> map, DynamicDataTable dataTable, int row)
		{
			if (map.TryGetValue(dataTable, out List<int> rows))
			{
				rows.Add(row);
				return;
			}

			map.Add(dataTable, new List<int>(1) { row });
		}

		/// <summary>
		/// Same layout as the other CreateRowsMap, but each table entry also stores its slave id
		/// column, resolved once when the table first appears under a key.
		/// </summary>
		private static IDataObjectsMap<Dictionary<DynamicDataTable, (DynamicDataColumn SlaveIdDataColumn, List<int> Rows)>> CreateRowsMap(List<DynamicDataTable> dataTables, string columnName, string slaveColumnName)
		{
			DynamicDataColumn idDataColumn = dataTables[0].FindIgnoreCase(columnName);
			int capacity = dataTables.Sum(t => t.RowCount);
			IDataObjectsMap<Dictionary<DynamicDataTable, (DynamicDataColumn SlaveIdDataColumn, List<int> Rows)>> objectsMap = DataObjectsMapFactory.CreateNonNullable<Dictionary<DynamicDataTable, (DynamicDataColumn SlaveIdDataColumn, List<int> Rows)>>(idDataColumn.DataType, capacity);
			foreach (DynamicDataTable dataTable in dataTables)
			{
				DynamicDataColumn dataColumn = dataTable.FindIgnoreCase(columnName);
				int rowCount = dataTable.RowCount;
				for (int row = 0; row < rowCount; row++)
				{
					object key = dataColumn.GetWrappedValue(ref row);
					objectsMap.Append(key,
						() => new Dictionary<DynamicDataTable, (DynamicDataColumn SlaveIdDataColumn, List<int> Rows)>() { { dataTable, (FindSlaveDataColumn(dataTable, slaveColumnName), new List<int>(1) { row }) } },
						map => UpdateRowsMap(map, dataTable, slaveColumnName, row));
				}
			}

			return objectsMap;
		}

		/// <summary>
		/// A null slave column name yields a null column, which GetRelationObjects later resolves
		/// by name.
		/// </summary>
		private static DynamicDataColumn FindSlaveDataColumn(DynamicDataTable dataTable, string slaveColumnName) => slaveColumnName == null ? null : dataTable.FindIgnoreCase(slaveColumnName);

		private static void UpdateRowsMap(Dictionary<DynamicDataTable, (DynamicDataColumn SlaveIdDataColumn, List<int> Rows)> map, DynamicDataTable dataTable, string slaveColumnName, int row)
		{
			// The tuple is copied out of the dictionary, but Rows is a list reference, so adding
			// to it updates the stored entry without writing the tuple back.
			if (map.TryGetValue(dataTable, out (DynamicDataColumn SlaveIdDataColumn, List<int> Rows) tableRows))
			{
				tableRows.Rows.Add(row);
				return;
			}

			map.Add(dataTable, (FindSlaveDataColumn(dataTable, slaveColumnName), new List<int>(1) { row }));
		}
	}
}

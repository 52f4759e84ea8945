/*
 * Gathers the settings needed to read one external database table during synchronization, and
 * holds the objects that describe loaded tables, the relations between them and the batches of
 * related rows. LoadSettingsData can be built from a reference, a complex hierarchy or a relation.
 * Each path takes the provider's database adapter and request, resolves the table name, key
 * columns and column set, then converts the request's query options. References go through
 * CreateAsync, which reads the schema before it fills the column sets and options. TableData
 * collects RelationData pairs, NextRelationData splits a relation's rows into write packets
 * without repeating a row, and ResultData pairs a table description with its loaded data set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.SyncData.Model;
using SelroLia.DOCs.SyncData.Model.Service;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.Database.Queries;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
	#region Класс LoadSettingsData

	/// <summary>
	/// Read settings for one table, together with the sync object they came from; exactly one of
	/// DataReferenceInfo's owners, DataHierarchyInfo or DataRelationInfo, is set by the hierarchy
	/// or relation constructors, while the reference constructor sets only DataReferenceInfo.
	/// </summary>
	internal sealed class LoadSettingsData
	{
		/// <summary>
		/// Leaves AllColumnNames, QueryColumnNames and Options null; only CreateAsync calls it and
		/// fills them afterwards. IdColumnName comes from the TemporaryId parameter and is null
		/// when that parameter or its string key is absent.
		/// </summary>
		private LoadSettingsData(SyncDataReferenceInfo dataReferenceInfo)
		{
			DataReferenceInfo = dataReferenceInfo ?? throw new ArgumentNullException(nameof(dataReferenceInfo));
			RuleGuid = dataReferenceInfo.RuleGuid;

			SyncDataProvider dataProvider = dataReferenceInfo.DataProvider;
			DataExchangeSettings settings = dataProvider.Settings;
			// The `as` cast turns an adapter of another type into null, so any non-database
			// connection is rejected here with the property name as the message.
			DatabaseConnection = dataProvider.ExternalConnection as DatabaseAdapter ??
				throw new ArgumentException(nameof(DatabaseConnection));
			Request = settings.ExternalData as DatabaseRequest ?? throw new ArgumentException(nameof(Request));
			TableName = GetTableName(dataReferenceInfo);
			IdColumnName = GetColumnName(dataReferenceInfo, SyncDataParameterType.TemporaryId);
		}

		/// <summary>
		/// Both key columns are mandatory here: a missing Id or TemporaryId parameter throws
		/// InvalidOperationException naming the parameter type. AllColumnNames and QueryColumnNames
		/// end up as the same set instance.
		/// </summary>
		public LoadSettingsData(SyncDataComplexHierarchyInfo dataHierarchyInfo)
		{
			DataHierarchyInfo = dataHierarchyInfo ?? throw new ArgumentNullException(nameof(dataHierarchyInfo));
			RuleGuid = dataHierarchyInfo.RuleGuid;

			DataReferenceInfo = dataHierarchyInfo.DataReferenceInfo;
			SyncDataProvider dataProvider = DataReferenceInfo.DataProvider;
			DataExchangeSettings settings = dataProvider.Settings;
			DatabaseConnection = dataProvider.ExternalConnection as DatabaseAdapter ??
				throw new ArgumentException(nameof(DatabaseConnection));
			Request = settings.ExternalData as DatabaseRequest ?? throw new ArgumentException(nameof(Request));
			TableName = GetTableName(dataHierarchyInfo);
			IdColumnName = GetColumnNameWithCheck(dataHierarchyInfo, SyncDataParameterType.Id);
			SlaveIdColumnName = GetColumnNameWithCheck(dataHierarchyInfo, SyncDataParameterType.TemporaryId);
			AllColumnNames = QueryColumnNames = GetColumnNames(dataHierarchyInfo);
			// The default query option for the table must exist before the next line snapshots
			// request.Options; called the other way round, that option would be missing from
			// Options.
			Request.GetOrAddDefaultQueryOption(TableName);
			Options = GetOptionsServiceData(Request);
		}

		/// <summary>
		/// buildedRelations holds the hash codes of relations already folded into a load, so that
		/// several relations on the same table can share one read.
		/// </summary>
		public LoadSettingsData(SyncDataRelationInfo dataRelationInfo, IReadOnlyCollection<SyncDataRelationInfo> dataRelationInfos = null, HashSet<int> buildedRelations = null)
		{
			DataRelationInfo = dataRelationInfo ?? throw new ArgumentNullException(nameof(dataRelationInfo));
			RuleGuid = dataRelationInfo.RuleGuid;

			DataReferenceInfo = dataRelationInfo.DataReferenceInfo;
			SyncDataProvider dataProvider = DataReferenceInfo.DataProvider;
			DataExchangeSettings settings = dataProvider.Settings;
			DatabaseConnection = dataProvider.ExternalConnection as DatabaseAdapter ??
				throw new ArgumentException(nameof(DatabaseConnection));
			Request = settings.ExternalData as DatabaseRequest ?? throw new ArgumentException(nameof(Request));
			TableName = GetTableName(dataRelationInfo);
			HashSet<string> columnNames = new HashSet<string>();
			if (!string.IsNullOrWhiteSpace(dataRelationInfo.MasterKey))
			{
				IdColumnName = dataRelationInfo.MasterKey;
				columnNames.Add(IdColumnName);
			}
			if (!string.IsNullOrWhiteSpace(dataRelationInfo.SlaveKey))
			{
				SlaveIdColumnName = dataRelationInfo.SlaveKey;
				columnNames.Add(SlaveIdColumnName);
			}
			SyncDataReferenceInfo slaveDataReferenceInfo = dataRelationInfo.GetCachedSlaveDataReferenceInfo();
			// The slave reference's columns are added only when it reads the very same table; a
			// slave on another table is loaded separately.
			if (slaveDataReferenceInfo != null && TableName == GetTableName(slaveDataReferenceInfo))
				columnNames.AddRange(GetColumnNames(slaveDataReferenceInfo));
			if (buildedRelations != null)
			{
				buildedRelations.Add(dataRelationInfo.GetHashCode());
				if (dataRelationInfos != null && dataRelationInfos.Count > 0)
				{
					// A sibling relation is merged only when it is not yet recorded, has no slave
					// key, points at this table and its cached slave reference also lives on this
					// table. For relations A and B both on table T, with B lacking a slave key,
					// building A adds B's slave columns and records B, so a later pass over the
					// same set skips B.
					foreach (SyncDataRelationInfo subRelationInfo in dataRelationInfos)
					{
						if (buildedRelations.Contains(subRelationInfo.GetHashCode()))
							continue;
						if (subRelationInfo.SlaveKey != null)
							continue;
						if (TableName != GetTableName(subRelationInfo))
							continue;
						SyncDataReferenceInfo subSlaveDataReferenceInfo = subRelationInfo.GetCachedSlaveDataReferenceInfo();
						if (subSlaveDataReferenceInfo == null || TableName != GetTableName(subSlaveDataReferenceInfo))
							continue;
						columnNames.AddRange(GetColumnNames(subSlaveDataReferenceInfo));
						buildedRelations.Add(subRelationInfo.GetHashCode());
					}
				}
			}
			// Both column collections share this one set.
			AllColumnNames = QueryColumnNames = columnNames;
			Options = GetOptionsServiceData(Request);
		}

		#region Поля и свойства

		public Guid RuleGuid { get; }
		public SyncDataReferenceInfo DataReferenceInfo { get; }
		public SyncDataComplexHierarchyInfo DataHierarchyInfo { get; }
		public SyncDataRelationInfo DataRelationInfo { get; }

		public SyncDataProvider DataProvider => DataReferenceInfo.DataProvider;

		public DatabaseAdapter DatabaseConnection { get; }

		public DatabaseRequest Request { get; }
		public string TableName { get; }
		public string IdColumnName { get; }
		public string SlaveIdColumnName { get; }

		public IReadOnlyCollection<string> AllColumnNames { get; private set; }
		public IReadOnlyCollection<string> QueryColumnNames { get; private set; }

		public SelectQueryOptions[] Options { get; private set; }

		#endregion

		#region Кэширование

		/// <summary>
		/// Данные ранее загруженной таблицы.
		/// </summary>
		internal Tuple<TableReadSettings, TableData> Cache { get; set; }

		#endregion

		#region Методы

		#region Вспомогательные методы

		#region GetTableName(..)

		/// <summary>
		/// The external key is passed through VirtualKey.Escape; a result that is not a string
		/// gives null.
		/// </summary>
		private static string GetTableName(SyncDataReferenceInfo dataReferenceInfo)
		{
			return VirtualKey.Escape(dataReferenceInfo.GetExternalKey()) as string;
		}

		private static string GetTableName(SyncDataComplexHierarchyInfo dataHierarchyInfo)
		{
			return dataHierarchyInfo.GetExternalKey() as string;
		}

		/// <summary>
		/// A virtual object falls back to the unescaped key of the owning reference, a table gives
		/// its own name, a field gives its table's name, and anything else gives null.
		/// </summary>
		private static string GetTableName(SyncDataRelationInfo dataRelationInfo)
		{
			object externalObject = dataRelationInfo.GetExternalObject();
			if (externalObject is VirtualObject)
				return dataRelationInfo.DataReferenceInfo.GetExternalKey() as string;
			return (externalObject as TableInfo ?? (externalObject as FieldInfo)?.Table)?.Name;
		}

		#endregion

		#region GetOptionsServiceData(request)

		/// <summary>
		/// Produces one service-side option per request option, in the same order.
		/// </summary>
		private static SelectQueryOptions[] GetOptionsServiceData(DatabaseRequest request)
		{
			SelectQueryOptions[] options = new SelectQueryOptions[request.Options.Count];
			for (int i = 0; i < request.Options.Count; i++)
				options[i] = DatabaseContractHelper.ToServiceData(request.Options[i]);
			return options;
		}

		#endregion

		#region GetColumnNames(..)

		/// <summary>
		/// ProcessReferences fills the set with this reference and the references linked to it, and
		/// the comparer drops duplicates. The hierarchy's columns are re-added for every entry,
		/// which the string set absorbs.
		/// </summary>
		private static HashSet<string> GetColumnNames(SyncDataReferenceInfo dataReferenceInfo)
		{
			object mainKey = dataReferenceInfo.SourceKey;
			HashSet<string> collection = new HashSet<string>();
			HashSet<SyncDataReferenceInfo> dataReferenceInfos =
				new HashSet<SyncDataReferenceInfo>(SourceReceiverSyncDataComparer.Instance);
			DatabaseDataHelper.ProcessReferences(dataReferenceInfos, dataReferenceInfo);
			foreach (SyncDataReferenceInfo subDataReferenceInfo in dataReferenceInfos)
			{
				AddColumnNames(mainKey, collection, subDataReferenceInfo);
				if (dataReferenceInfo.DataHierarchyInfo != null)
					AddColumnNames(mainKey, collection, dataReferenceInfo.DataHierarchyInfo);
			}
			return collection;
		}

		private static HashSet<string> GetColumnNames(SyncDataComplexHierarchyInfo dataHierarchyInfo)
		{
			object mainKey = dataHierarchyInfo.SourceKey;
			HashSet<string> collection = new HashSet<string>();
			AddColumnNames(mainKey, collection, dataHierarchyInfo);
			return collection;
		}

		/// <summary>
		/// Groups from another source are ignored entirely. A relation sourced from a field
		/// contributes that field's name, and otherwise the master key counts only for a
		/// same-source relation that has a master key and no slave key.
		/// </summary>
		private static void AddColumnNames(object mainKey, HashSet<string> collection, SyncDataReferenceGroup dataReferenceGroup)
		{
			if (!Equals(mainKey, dataReferenceGroup.SourceKey))
				return;
			foreach (SyncDataParameterInfo dataParameterInfo in dataReferenceGroup.GetAvailableDataParameters())
				AddColumnName(collection, dataParameterInfo);
			foreach (SyncDataRelationInfo dataRelationInfo in dataReferenceGroup.GetAvailableDataRelations())
			{
				if (dataRelationInfo.SourceObject is FieldInfo fieldInfo)
					collection.Add(fieldInfo.Name);
				else if (Equals(mainKey, dataRelationInfo.SourceKey) && !string.IsNullOrEmpty(dataRelationInfo.MasterKey) && string.IsNullOrEmpty(dataRelationInfo.SlaveKey))
					collection.Add(dataRelationInfo.MasterKey);
			}
		}

		/// <summary>
		/// Keys that are not strings, or are blank, add nothing.
		/// </summary>
		private static void AddColumnName(HashSet<string> collection, SyncDataParameterInfo dataParameterInfo)
		{
			if (dataParameterInfo.GetExternalKey() is string columnName && !string.IsNullOrWhiteSpace(columnName))
				collection.Add(columnName);
		}

		#endregion

		#region GetColumnName(..)

		/// <summary>
		/// Returns null when the group has no such special parameter or its key is not a string.
		/// </summary>
		private static string GetColumnName(SyncDataReferenceGroup dataReferenceGroup, SyncDataParameterType parameterType)
		{
			SyncDataParameterInfo parameter = dataReferenceGroup.GetSpecialParameter(parameterType);
			return parameter?.GetExternalKey() as string;
		}

		private static string GetColumnNameWithCheck(SyncDataReferenceGroup dataReferenceGroup, SyncDataParameterType parameterType)
		{
			return GetColumnName(dataReferenceGroup, parameterType) ?? throw new InvalidOperationException(parameterType.EnumToString());
		}

		#endregion

		#endregion

		#region CreateAsync(dataReferenceInfo)

		/// <summary>
		/// Reads the schema with the provider's token first, because the DBF check below depends on
		/// it. In a DBF database, a column named ROW_NUMBER in any case is not queried but
		/// requested as a generated row number. For example, columns {ID, Name, row_number} leave
		/// AllColumnNames with all three and QueryColumnNames with {ID, Name}, and the option gets
		/// IncludeRowNumber true and alias "row_number".
		/// </summary>
		public static async System.Threading.Tasks.ValueTask<LoadSettingsData> CreateAsync(SyncDataReferenceInfo dataReferenceInfo)
		{
			LoadSettingsData settingsData = new LoadSettingsData(dataReferenceInfo);
			DatabaseInfo databaseInfo = await settingsData.DatabaseConnection.GetSchemaAsync(dataReferenceInfo.DataProvider.Token).ConfigureAwait(false);
			// AllColumnNames keeps its own copy of the set, so removing the row-number column
			// below affects only QueryColumnNames.
			HashSet<string> allColumnNames = GetColumnNames(dataReferenceInfo);
			settingsData.AllColumnNames = new HashSet<string>(allColumnNames);
			// Taken before Options is rebuilt at the end, so the row-number changes made to this
			// option are part of the converted options.
			QueryOptions queryOption = settingsData.Request.GetOrAddDefaultQueryOption(settingsData.TableName);
			if (DatabaseAdapterHelper.IsDbfDatabase(databaseInfo))
			{
				string rowNumberFieldAlias = settingsData.AllColumnNames
					.FirstOrDefault(n => string.Equals(n, "ROW_NUMBER", StringComparison.OrdinalIgnoreCase));
				if (rowNumberFieldAlias != null)
				{
					allColumnNames.Remove(rowNumberFieldAlias);
					queryOption.IncludeRowNumber = true;
					queryOption.RowNumberFieldAlias = rowNumberFieldAlias;
				}
			}
			settingsData.QueryColumnNames = allColumnNames;
			settingsData.Options = GetOptionsServiceData(settingsData.Request);
			return settingsData;
		}

		#endregion

		#endregion
	}

	#endregion

	#region Класс NextRelationData

	/// <summary>
	/// Collects the rows reached through one relation in packets for writing, keeping each table
	/// row at most once across all calls.
	/// </summary>
	internal sealed class NextRelationData
	{
		private readonly int _packetSize;
		/// <summary>
		/// Row indices already added, per table; this spans every packet, so a row skipped as a
		/// duplicate never reappears later.
		/// </summary>
		private readonly Dictionary<DynamicDataTable, HashSet<int>> _map = new Dictionary<DynamicDataTable, HashSet<int>>();

		#region Конструкторы

		public NextRelationData(SyncDataProvider dataProvider, RelationData relation, TableData mainStructure = null)
		{
			if (dataProvider is null)
				throw new ArgumentNullException(nameof(dataProvider));

			_packetSize = dataProvider.Settings.WritePacketSize;

			Relation = relation ?? throw new ArgumentNullException(nameof(relation));
			MainStructure = mainStructure;
		}

		#endregion

		#region Поля и свойства

		public RelationData Relation { get; }

		public TableData MainStructure { get; }

		public List<List<DatabaseObject>> DatabaseObjects { get; } = new List<List<DatabaseObject>>();

		#endregion

		#region Методы

		/// <summary>
		/// The packet decision is made once from the full incoming count, before duplicates are
		/// dropped, and one call never splits its rows. With packet size 100 and a last packet of
		/// 80, 30 incoming rows start a new packet; 150 rows into an empty list land in a single
		/// packet of 150, since the size is only the initial capacity.
		/// </summary>
		public void AddRange(List<DatabaseObject> relationObjects)
		{
			List<DatabaseObject> currentObjects = DatabaseObjects.LastOrDefault();
			if (currentObjects is null || currentObjects.Count + relationObjects.Count > _packetSize)
			{
				currentObjects = new List<DatabaseObject>(_packetSize);
				DatabaseObjects.Add(currentObjects);
			}
			foreach (DatabaseObject relationObject in relationObjects)
			{
				if (!_map.TryGetValue(relationObject.DataTable, out HashSet<int> ids))
					_map.Add(relationObject.DataTable, ids = new HashSet<int>());
				if (!ids.Add(relationObject.Row))
					continue;
				currentObjects.Add(relationObject);
			}
		}

		/// <summary>
		/// Same packing rule for nested lists, using the sum of all inner counts for the one
		/// decision.
		/// </summary>
		public void AddRange(List<List<DatabaseObject>> relationObjects)
		{
			List<DatabaseObject> currentObjects = DatabaseObjects.LastOrDefault();
			if (currentObjects is null || currentObjects.Count + relationObjects.Sum(innerList => innerList.Count) > _packetSize)
			{
				currentObjects = new List<DatabaseObject>(_packetSize);
				DatabaseObjects.Add(currentObjects);
			}
			foreach (List<DatabaseObject> innerList in relationObjects)
			{
				foreach (DatabaseObject relationObject in innerList)
				{
					if (!_map.TryGetValue(relationObject.DataTable, out HashSet<int> ids))
						_map.Add(relationObject.DataTable, ids = new HashSet<int>());
					if (!ids.Add(relationObject.Row))
						continue;
					currentObjects.Add(relationObject);
				}
			}
		}

		public override string ToString()
		{
			return Relation.ToString();
		}

		#endregion
	}

	#endregion

	#region Класс RelationData

	/// <summary>
	/// Pairs a related table with the referencing table; neither value is checked for null.
	/// </summary>
	internal sealed class RelationData
	{
		#region Конструкторы

		public RelationData(TableData relation, TableData reference)
		{
			Relation = relation;
			Reference = reference;
		}

		#endregion

		#region Поля и свойства

		public TableData Relation { get; }
		public TableData Reference { get; }

		#endregion

		#region Методы

		public override string ToString()
		{
			return $"{Relation} [{Reference}]";
		}

		#endregion
	}

	#endregion

	#region Класс ResultData

	/// <summary>
	/// Pairs a table description with the data set loaded for it; both are required.
	/// </summary>
	internal sealed class ResultData
	{
		#region Конструкторы

		public ResultData(TableData structure, DynamicDataSet dataSet)
		{
			Structure = structure ?? throw new ArgumentNullException(nameof(structure));
			DataSet = dataSet ?? throw new ArgumentNullException(nameof(dataSet));
		}

		#endregion

		#region Поля и свойства

		public TableData Structure { get; }

		public DynamicDataSet DataSet { get; }

		#endregion

		#region Методы

		public override string ToString()
		{
			return Structure.TableName;
		}

		#endregion
	}

	#endregion

	#region Класс TableData

	/// <summary>
	/// Describes a loaded table; the column collection is stored as given, so it is shared with
	/// whoever passed it in.
	/// </summary>
	internal sealed class TableData
	{
		#region Конструкторы

		public TableData(Guid ruleGuid, string tableName, string idColumnName, string slaveIdColumnName, IReadOnlyCollection<string> columnNames, bool rowErrorProcessing)
		{
			RuleGuid = ruleGuid;
			TableName = tableName;
			IdColumnName = idColumnName;
			SlaveIdColumnName = slaveIdColumnName;
			ColumnNames = columnNames;
			RowErrorProcessing = rowErrorProcessing;
		}

		#endregion

		#region Методы

		/// <summary>
		/// Appends a new pair to Relations and returns it; the same pair can be added more than
		/// once.
		/// </summary>
		public RelationData AddRelation(TableData relation, TableData reference)
		{
			RelationData relationData = new RelationData(relation, reference);
			Relations.Add(relationData);
			return relationData;
		}

		public override string ToString()
		{
			return TableName;
		}

		#endregion

		#region Поля и свойства

		public Guid RuleGuid { get; }

		public string TableName { get; }
		public string IdColumnName { get; }
		public string SlaveIdColumnName { get; }

		public IReadOnlyCollection<string> ColumnNames { get; }

		/// <summary>
		/// Filled only through AddRelation or direct edits of this mutable list.
		/// </summary>
		public List<RelationData> Relations { get; } = new List<RelationData>();

		public bool RowErrorProcessing { get; }

		#endregion
	}

	#endregion
}

/*
 * Collects sync objects into in-memory database tables over one write cycle, then hands them to a
 * DatabaseWriter. SaveAsync finds or creates an object's row and adds its hierarchy rows. It then
 * walks the object's relations, creating related rows and link rows recursively. Table data per
 * reference is cached in _dataMap, and _relationsWritten stops an object's relations from being
 * written twice. ApplyAsync flushes the rows in packets and clears both. ApplyStructureAsync loads
 * every reference and relation table and then writes without a packet size.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.SyncData;
using SelroLia.DOCs.SyncData.Model;

namespace SelroLia.DOCs.Synchronization.SyncData.Database;

internal sealed class DatabaseWriteDataContainer : DatabaseDataContainer
{
	/// <summary>
	/// Table data per reference, keyed by the reference info's hash code. CreateObjectAsync fills
	/// it lazily, and ApplyAsync and ApplyStructureAsync empty it.
	/// </summary>
	private readonly Dictionary<int, DatabaseReferenceData> _dataMap = [];
	/// <summary>
	/// Objects whose relations were already written this cycle. This stops WriteRelationsAsync from
	/// recursing forever on cyclic relations and from adding duplicate link rows.
	/// </summary>
	private readonly HashSet<SyncDataBaseObject> _relationsWritten = [];
	private readonly DatabaseWriter _writer;

	public DatabaseWriteDataContainer(SyncDataProvider dataProvider, DatabaseAdapter database)
		: base(dataProvider, database) =>
		_writer = DatabaseWriter.Create(Database, DataProvider);

	/// <summary>
	/// True only when the reference's table has been cached since the last apply, so null or an
	/// unseen reference gives false.
	/// </summary>
	public bool CanClear(SyncDataReferenceInfo? dataReferenceInfo) =>
		dataReferenceInfo != null && _dataMap.ContainsKey(dataReferenceInfo.GetHashCode());

	public async ValueTask SaveAsync(SyncDataObject dataObject)
	{
		var databaseObject = await CreateObjectAsync(dataObject).ConfigureAwait(false);

		// A wrapper has no row of its own, so there is no id to link its relations from.
		if (dataObject.IsWrapper)
			return;

		await WriteRelationsAsync(dataObject, databaseObject).ConfigureAwait(false);
	}

	private async ValueTask<DatabaseObject?> CreateObjectAsync(SyncDataObject dataObject)
	{
		var key = dataObject.DataReferenceInfo.GetHashCode();

		// The first object of a reference loads its table, and later objects of the same reference
		// reuse the cached entry.
		if (!_dataMap.TryGetValue(key, out var data))
		{
			data = await GetReferenceTableAsync(dataObject.DataReferenceInfo, false).ConfigureAwait(false);
			_dataMap.Add(key, data);
		}

		// An object already in the table is not written again; only its hierarchy rows are
		// appended to the existing row object.
		var databaseObject = data.ObjectsData.Find(dataObject);

		if (databaseObject == null)
		{
			databaseObject = await CreateObjectCoreAsync(dataObject, data).ConfigureAwait(false);
		}
		else if (CanWriteHierarchy(dataObject, data))
		{
			await AppendHierarchyAsync(dataObject, data.HierarchyData, databaseObject, data.HierarchyRelationId).ConfigureAwait(false);
		}

		// Called with null when no main row was written, for example for a wrapper.
		SyncDataObjectProcessing.OnWrite(dataObject, databaseObject);

		return databaseObject;
	}

	private async ValueTask<DatabaseObject?> CreateObjectCoreAsync(SyncDataObject dataObject, DatabaseReferenceData data)
	{
		DatabaseObject? mainDatabaseObject;

		// The hierarchy lives in the object's own table, so each hierarchy link gets its own row,
		// carrying the object's columns plus that link's. For example, two links give two rows,
		// and the first row is returned as the object.
		if (data.IsSelfTable)
		{
			if (dataObject.IsWrapper)
				return null;

			var dataHierarchyLinks = dataObject.GetAvailableHierarchyLinks();

			// A tuple holding null is passed instead of null, so WriteObjectAsync does not fall
			// back to the first available link.
			if (dataHierarchyLinks.IsNullOrEmpty())
				return await WriteObjectAsync(dataObject, data.ObjectsData, false, new Tuple<SyncDataHierarchyLink?>(null)).ConfigureAwait(false);

			mainDatabaseObject = null;

			foreach (var hierarchyLink in dataHierarchyLinks)
			{
				var tmpDataBaseObject = await WriteObjectAsync(dataObject, data.ObjectsData, false, new Tuple<SyncDataHierarchyLink?>(hierarchyLink)).ConfigureAwait(false);
				mainDatabaseObject ??= tmpDataBaseObject;
			}

			return mainDatabaseObject;
		}

		// A wrapper gets no main row, but its hierarchy rows may still be written below;
		// SetHierarchyAsync then has no row object to attach them to.
		mainDatabaseObject = dataObject.IsWrapper ? null : await WriteObjectAsync(dataObject, data.ObjectsData, data.HasHierarchyTable).ConfigureAwait(false);

		if (CanWriteHierarchy(dataObject, data))
			await SetHierarchyAsync(dataObject, data.HierarchyData, mainDatabaseObject, data.HierarchyRelationId).ConfigureAwait(false);

		return mainDatabaseObject;
	}

	private static bool CanWriteHierarchy(SyncDataObject dataObject, DatabaseReferenceData data)
	{
		if (data.HierarchyData == null)
			return false;

		// A wrapper writes hierarchy only when the reference has a children hierarchy.
		if (dataObject.IsWrapper && !data.HasChildrenHierarchy)
			return false;

		return true;
	}

	/// <summary>
	/// Adds one row and fills each column from the object's own parameters or relations first. A
	/// column left unmatched is filled from a hierarchy link when no separate hierarchy table
	/// exists.
	/// </summary>
	private static async ValueTask<DatabaseObject> WriteObjectAsync(SyncDataObject dataObject, DatabaseTableData data, bool hasHierarchyTable = false, Tuple<SyncDataHierarchyLink?>? selfHierarchyLink = null)
	{
		object? owner = dataObject.SourceObject;
		var row = data.DataTable.AddRow();

		foreach (var columnWriter in data.ColumnWriters)
		{
			var columnName = columnWriter.DataColumn.Name;

			if (await WriteParameterAsync(dataObject, owner, row, columnName, columnWriter).ConfigureAwait(false))
				continue;

			if (!hasHierarchyTable)
			{
				// The link is picked once, at the first unmatched column, and reused for the
				// remaining columns. A tuple passed in by the caller skips this, even when it
				// holds null.
				selfHierarchyLink ??= new Tuple<SyncDataHierarchyLink?>(dataObject.GetAvailableHierarchyLinks().FirstOrDefault());
				var hierarchyLink = selfHierarchyLink.Item1;

				if (hierarchyLink != null)
					await WriteParameterAsync(hierarchyLink, hierarchyLink.SourceObject, row, columnName, columnWriter).ConfigureAwait(false);
			}
		}

		// File info held by a stream parameter is registered with the provider's results.
		var fileInfo = dataObject.StreamParameter?.Value as SyncDataFileInfo;

		if (fileInfo != null)
			dataObject.DataProvider.Results!.AddFile(fileInfo);

		var databaseObject = CreateDatabaseObject(data, row);
		data.Add(databaseObject);

		return databaseObject;
	}

	/// <summary>
	/// Replaces the row object's relation set for the hierarchy relation id. A null row object
	/// still gets its hierarchy rows written, but nothing holds them.
	/// </summary>
	private async ValueTask SetHierarchyAsync(SyncDataObject dataObject, DatabaseTableData data, DatabaseObject? databaseObject, string hierarchyRelationId)
	{
		var relationObjects = new List<DatabaseObject>();

		foreach (var dataHierarchyLink in dataObject.GetAvailableHierarchyLinks())
		{
			var relationObject = await WriteHierarchyAsync(dataHierarchyLink, data).ConfigureAwait(false);
			relationObjects.Add(relationObject);
		}

		databaseObject?.SetRelationObjects(hierarchyRelationId, relationObjects);
	}

	/// <summary>
	/// Used for an object already in the table, so the new hierarchy rows are added to the ones it
	/// has.
	/// </summary>
	private async ValueTask AppendHierarchyAsync(SyncDataObject dataObject, DatabaseTableData data, DatabaseObject databaseObject, string hierarchyRelationId)
	{
		var relationObjects = new List<DatabaseObject>();

		foreach (var dataHierarchyLink in dataObject.GetAvailableHierarchyLinks())
		{
			var relationObject = await WriteHierarchyAsync(dataHierarchyLink, data).ConfigureAwait(false);
			relationObjects.Add(relationObject);
		}

		databaseObject.AddRelationObjects(hierarchyRelationId, relationObjects);
	}

	/// <summary>
	/// Builds one hierarchy row from the link's own values, then writes the link's relations from
	/// the new row object.
	/// </summary>
	private async ValueTask<DatabaseObject> WriteHierarchyAsync(SyncDataHierarchyLink dataHierarchyLink, DatabaseTableData data)
	{
		var owner = dataHierarchyLink.SourceObject;
		var row = data.DataTable.AddRow();

		foreach (var columnWriter in data.ColumnWriters)
		{
			var columnName = columnWriter.DataColumn.Name;
			await WriteParameterAsync(dataHierarchyLink, owner, row, columnName, columnWriter).ConfigureAwait(false);
		}

		var relationObject = CreateDatabaseObject(data, row);
		await WriteRelationsAsync(dataHierarchyLink, relationObject).ConfigureAwait(false);

		return relationObject;
	}

	/// <summary>
	/// Returns whether the column was filled. It tries a data parameter keyed by the column name,
	/// then a relation whose receiver key is the column name. For a relation pointing back to the
	/// object's own reference, it then tries the first value object, recursively. With no match the
	/// cell is left unwritten.
	/// </summary>
	private static async ValueTask<bool> WriteParameterAsync(SyncDataBaseObject dataObject, object? owner, int row, string name, DataColumnWriter columnWriter)
	{
		var dataParameter = dataObject.GetAvailableDataParameterByKey(name, owner);

		if (dataParameter != null)
		{
			await WriteCellAsync(dataParameter, owner, columnWriter, row).ConfigureAwait(false);

			return true;
		}

		var dataRelations = dataObject.GetAvailableDataRelations();

		foreach (var dataRelation in dataRelations)
		{
			var dataRelationKeyFunc = EqualKeysFuncs.GetReceiverKey<SyncDataRelation>(name);

			if (dataRelationKeyFunc(dataRelation))
			{
				await WriteCellAsync(dataRelation, owner, columnWriter, row).ConfigureAwait(false);

				return true;
			}

			if (Equals(dataObject.DataReferenceInfo.ReceiverKey, dataRelation.DataRelationInfo.ReceiverKey) &&
				dataRelation.ValueObjects.Count > 0 &&
				await WriteParameterAsync(dataRelation.ValueObjects[0], owner, row, name, columnWriter).ConfigureAwait(false))
			{
				return true;
			}
		}

		return false;
	}

	private async ValueTask WriteRelationsAsync(SyncDataBaseObject dataObject, DatabaseObject? databaseObject)
	{
		// HashSet.Add returns false for an object already handled this cycle.
		if (!_relationsWritten.Add(dataObject))
			return;
		var tableRelations = dataObject.DataReferenceGroup.GetInternalDataRelations();

		// Without internal relations or an Id parameter there is no key to link from.
		if (tableRelations.Count == 0 ||
		    !dataObject.DataReferenceGroup.TryGetSpecialParameter(SyncDataParameterType.Id, out var idDataParameter))
		{
			return;
		}

		var idColumnName = idDataParameter.ReceiverKey as string;
		var idValue = databaseObject!.GetValue(idColumnName!);

		foreach (var dataRelation in dataObject.GetAvailableDataRelations())
		{
			// Relations back to the same reference are resolved as columns by WriteParameterAsync,
			// so they get no link rows here.
			if (Equals(dataObject.DataReferenceGroup.ReceiverKey, dataRelation.DataRelationInfo.ReceiverKey) ||
			    dataRelation.ValueObjects.Count == 0)
			{
				continue;
			}

			var slaveReferenceInfo = dataRelation.DataRelationInfo.GetCachedSlaveDataReferenceInfo();

			if (slaveReferenceInfo == null || !slaveReferenceInfo.TryGetSpecialParameter(SyncDataParameterType.Id, out var slaveIdDataParameter))
				continue;

			var slaveIdColumnName = slaveIdDataParameter.ReceiverKey as string;
			var relationId = dataRelation.DataRelationInfo.RuleGuid.ToString();
			var (relationDataTable, relationTableInfo) = await GetRelationTableAsync(dataRelation.DataRelationInfo).ConfigureAwait(false);

			var hasRelationTable = relationTableInfo != null;
			// The mapping comes from the relation table's TypeInfo tag and is needed only when a
			// relation table exists.
			var relationTableMapping = hasRelationTable ? ((DatabaseTypeInfo)relationDataTable!.Tags["TypeInfo"]).Table : null;

			foreach (var dataRelationObject in dataRelation.ValueObjects)
			{
				if (!dataRelationObject.IsAvailable)
					continue;

				// Wrappers are marked as set without getting a row or a link.
				if (dataRelationObject.IsWrapper)
				{
					dataRelationObject.IsSet = true;
					continue;
				}

				var relationDatabaseObject = await CreateObjectAsync(dataRelationObject).ConfigureAwait(false);
				var relationIdValue = relationDatabaseObject!.GetValue(slaveIdColumnName!);

				if (hasRelationTable)
				{
					// If the related row already lives in the relation table, the keys go into
					// that row; otherwise a separate link row is added. For example, master id 5
					// and slave id 9 give MasterKey 5 and SlaveKey 9.
					var relationRow = relationDatabaseObject.DataTable.Name == relationDataTable!.Name
						? relationDatabaseObject.Row
						: relationDataTable.AddRow();

					relationTableMapping!.SetValue(relationRow, dataRelation.DataRelationInfo.MasterKey, idValue);
					relationTableMapping.SetValue(relationRow, dataRelation.DataRelationInfo.SlaveKey, relationIdValue);
				}

				databaseObject.AddRelationObject(relationId, relationDatabaseObject);

				// Recurses through nested relations; each object's relations are written only once
				// per cycle.
				await WriteRelationsAsync(dataRelationObject, relationDatabaseObject).ConfigureAwait(false);
			}
		}
	}

	/// <summary>
	/// Row objects are built by the DatabaseTypeInfo stored under the table's TypeInfo tag.
	/// </summary>
	private static DatabaseObject CreateDatabaseObject(DatabaseTableData data, int row) => ((DatabaseTypeInfo)data.DataTable.Tags["TypeInfo"]).CreateObject(row);

	public override async ValueTask ApplyAsync()
	{
		// Pushes the collected rows in packets of the configured size. It then clears both caches,
		// so the next cycle reloads tables and can write relations again.
		await _writer.SetResultAsync(DataSet, DataProvider.Settings.WritePacketSize, true).ConfigureAwait(false);
		_dataMap.Clear();
		_relationsWritten.Clear();
	}

	public override async ValueTask ApplyStructureAsync()
	{
		// Every reference table is loaded before any relation table is requested.
		foreach (var dataReferenceInfo in DataProvider.DataReferenceCatalog.GetAvailableDataReferenceInfos())
			await GetReferenceTableAsync(dataReferenceInfo, false).ConfigureAwait(false);

		foreach (var dataReferenceInfo in DataProvider.DataReferenceCatalog.GetAvailableDataReferenceInfos())
		{
			// A complex hierarchy's relation tables are loaded along with the reference's own
			// relation tables.
			if (dataReferenceInfo.DataHierarchyInfo is SyncDataComplexHierarchyInfo complexHierarchyInfo)
			{
				foreach (var dataRelationInfo in complexHierarchyInfo.GetAvailableDataRelations())
					await GetRelationTableAsync(dataRelationInfo).ConfigureAwait(false);
			}

			foreach (var dataRelationInfo in dataReferenceInfo.GetAvailableDataRelations())
				await GetRelationTableAsync(dataRelationInfo).ConfigureAwait(false);
		}

		// Written with no packet size. Only the table cache is cleared; the set of written
		// relations is left unchanged.
		await _writer.SetResultAsync(DataSet, null, false).ConfigureAwait(false);
		_dataMap.Clear();
	}
}

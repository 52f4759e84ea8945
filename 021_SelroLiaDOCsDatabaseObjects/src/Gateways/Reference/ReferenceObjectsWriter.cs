/*
 * Writes reference-table records in bulk, creating, updating and deleting ReferenceDataObject
 * items through one ReferenceGateway per reference (group) id. CreateObjects and ChangeObjects
 * route records through BatchObjects, which groups them by GroupId, and DeleteObjects groups keys
 * by ReferenceId in the same way. ChangeObjects runs all its steps inside one DatabaseSession that
 * it commits at the end, handling ordinary parameter records before characteristic-group records.
 * After writing, the saved objects have their parameters cleared before they are returned.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.DatabaseObjects.Cache.References;
	using SelroLia.DOCs.DatabaseObjects.Gateways.Classes;
	using SelroLia.DOCs.ServerResources;

	#region Class ReferenceObjectsWriter

	/// <summary>
	///   Представляет класс, предоставляющий методы для заполнения справочников данными
	/// </summary>
	public static class ReferenceObjectsWriter
	{
		/// <summary>
		/// Inserts new records in batches and returns the same collection with each object's
		/// parameters cleared; a null or empty collection is returned as is. With
		/// checkInstancesReference set, each distinct group id is checked beforehand with adding:
		/// true. No DatabaseSession is opened here.
		/// </summary>
		public static ReferenceDataObjectCollection CreateObjects(DatabaseGateway database, ClientSessionData session, ReferenceDataObjectCollection dataObjects, bool checkInstancesReference = false)
		{
			if (database == null)
			{
				throw new ArgumentNullException("database");
			}

			if (session == null)
			{
				throw new ArgumentNullException("session");
			}

			if (dataObjects.IsNullOrEmpty())
			{
				return dataObjects;
			}

			if (checkInstancesReference)
			{
				ReferenceGateway.CheckObjectsInstanceReferences(database, session, dataObjects.Select(x => x.GroupId).Distinct(), adding: true);
			}

			// Oracle batches are capped at MaxRowsPerInsert; on other servers the whole collection
			// forms a single batch.
			var batchSize = database.DatabaseServer == DatabaseServerType.Oracle ? database.Features.MaxRowsPerInsert : dataObjects.Count;

			foreach (IReadOnlyList<ReferenceDataObject> batch in dataObjects.SplitBySegments(batchSize))
			{
				// Each batch starts with a fresh cache, so nothing cached while writing one batch
				// carries into the next.
				var dataCache = new ReferenceDataCache();

				CreateObjectsCore(database, session, batch, dataCache);
			}

			ClearParameters(dataObjects);

			return dataObjects;
		}

		/// <summary>
		/// Applies a mixed save and delete request in one transaction. Saved objects with Key.Id
		/// above zero are updated and those with zero or below are added, for example Id 0 or -1
		/// means add; each set is split further into the characteristic group and all other groups.
		/// </summary>
		public static ChangeObjectsResult ChangeObjects(DatabaseGateway database, ClientSessionData session, ChangeObjectsData data)
		{
			if (database == null)
			{
				throw new ArgumentNullException("database");
			}

			if (session == null)
			{
				throw new ArgumentNullException("session");
			}

			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			var toSave = data.ToSave;
			var toDelete = data.ToDelete;

			// Both results stay null when their input is empty, and ChangeObjectsResult carries
			// them that way to the caller.
			var saveResult = toSave.IsNullOrEmpty() ? null : toSave;
			Dictionary<int, DeleteOperationResult> deleteList = toDelete.IsNullOrEmpty() ? null : new Dictionary<int, DeleteOperationResult>(toDelete.Count);

			var dataCache = new ReferenceDataCache();

			var parameterGroupsGateway = new ParameterGroupsGateway(database, session);
			var characteristicParameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.CharacteristicObjects);
			int characteristicGroupId = characteristicParameterGroup.Key.Id;
			// These filters are lazy queries over toSave and toDelete; each is re-evaluated on
			// every IsNullOrEmpty check and again in the write call.
			IEnumerable<ReferenceDataObject> characteristicsToSave = toSave?.Where(o => o.GroupId == characteristicGroupId);
			IEnumerable<ReferenceDataObject> parametersToSave = toSave?.Where(o => o.GroupId != characteristicGroupId);

			var updateCharacteristics = characteristicsToSave?.Where(o => o.Key.Id > 0);
			var addCharacteristics = characteristicsToSave?.Where(o => o.Key.Id <= 0);
			var updateParameters = parametersToSave?.Where(o => o.Key.Id > 0);
			var addParameters = parametersToSave?.Where(o => o.Key.Id <= 0);
			var deleteCharacteristics = toDelete?.Where(o => o.ReferenceId == characteristicGroupId);
			var deleteParameters = toDelete?.Where(o => o.ReferenceId != characteristicGroupId);
			// Order: delete ordinary parameters, add and then update them, add and update
			// characteristics, and delete characteristics last.
			using (var transactionScope = new DatabaseSession(database, "ChangeObjects"))
			{
				if (!deleteParameters.IsNullOrEmpty())
				{
					// deleteList is non-null here because this branch needs a non-empty toDelete;
					// its keys cannot clash with the characteristic delete step, which only yields
					// the characteristic group id.
					DeleteObjects(database, session, deleteParameters, checkInstancesReference: false)
						.ForEach(r => deleteList.Add(r));
				}

				if (!addParameters.IsNullOrEmpty())
				{
					CreateObjectsCore(database, session, addParameters, dataCache);
				}

				if (!updateParameters.IsNullOrEmpty())
				{
					UpdateObjectsCore(database, session, updateParameters, dataCache);
				}

				if (!addCharacteristics.IsNullOrEmpty())
				{
					CreateObjectsCore(database, session, addCharacteristics, dataCache);
				}

				if (!updateCharacteristics.IsNullOrEmpty())
				{
					UpdateObjectsCore(database, session, updateCharacteristics, dataCache);
				}

				if (!deleteCharacteristics.IsNullOrEmpty())
				{
					DeleteObjects(database, session, deleteCharacteristics, checkInstancesReference: false)
						.ForEach(r => deleteList.Add(r));
				}

				// Runs after all writes and before Commit.
				DesignContextsGateway.UpdateConflictForLinkedSubstitutesIfNeed(parameterGroupsGateway, data);

				transactionScope.Commit();
			}

			// Parameters are cleared only after the commit, so every write above still sees them.
			if (saveResult != null)
			{
				ClearParameters(saveResult);
			}

			return new ChangeObjectsResult { SaveResult = saveResult, DeleteResult = deleteList };
		}

		/// <summary>
		/// Deletes keys grouped by ReferenceId, one ReferenceGateway each, and stores that
		/// gateway's result under its reference id; an empty sequence gives an empty dictionary.
		/// With checkInstancesReference set, distinct reference ids are checked first with adding:
		/// false.
		/// </summary>
		public static Dictionary<int, DeleteOperationResult> DeleteObjects(DatabaseGateway database, ClientSessionData session, IEnumerable<ObjectKey> objects, bool checkInstancesReference = false)
		{
			if (database == null)
			{
				throw new ArgumentNullException("database");
			}

			if (session == null)
			{
				throw new ArgumentNullException("session");
			}

			if (objects == null)
			{
				throw new ArgumentNullException("objects");
			}

			if (checkInstancesReference)
			{
				ReferenceGateway.CheckObjectsInstanceReferences(database, session, objects.Select(x => x.ReferenceId).Distinct(), adding: false);
			}

			var deleteResults = new Dictionary<int, DeleteOperationResult>();

			foreach (var group in objects.GroupBy(key => key.ReferenceId, key => key.ObjectId))
			{
				var referenceId = group.Key;
				var idsGroup = group.TakeReadOnlyCollection();

				var gateway = new ReferenceGateway(database, session, referenceId);

				deleteResults[referenceId] = gateway.DeleteRecords(idsGroup, false);
			}

			return deleteResults;
		}

		/// <summary>
		/// Groups objects by GroupId, builds a gateway and a collection per group, and hands both
		/// to processBatchAction. ParameterGroups in the shared cache is emptied before every
		/// group, while the rest of dataCache persists across groups.
		/// </summary>
		private static void BatchObjects(DatabaseGateway database, ClientSessionData session, IEnumerable<ReferenceDataObject> dataObjects, ReferenceDataCache dataCache, Action<ReferenceGateway, ReferenceDataObjectCollection> processBatchAction)
		{
			foreach (var group in dataObjects.GroupBy(d => d.GroupId))
			{
				var referenceId = group.Key;
				var gateway = new ReferenceGateway(database, session, referenceId);
				var groupDataObjects = new ReferenceDataObjectCollection(group);

				dataCache.ParameterGroups.Clear();

				processBatchAction(gateway, groupDataObjects);
			}
		}

		private static void CreateObjectsCore(DatabaseGateway database, ClientSessionData session, IEnumerable<ReferenceDataObject> dataObjects, ReferenceDataCache dataCache)
		{
			BatchObjects(
				database,
				session,
				dataObjects,
				dataCache,
				(gateway, groupDataObjects) => gateway.AddRecords(groupDataObjects, null, dataCache, false));
		}

		private static void UpdateObjectsCore(DatabaseGateway database, ClientSessionData session, IEnumerable<ReferenceDataObject> dataObjects, ReferenceDataCache dataCache)
		{
			BatchObjects(
				database,
				session,
				dataObjects,
				dataCache,
				(gateway, groupDataObjects) => gateway.UpdateRecords(groupDataObjects, true, null, dataCache));
		}

		/// <summary>
		/// Calls ClearParameters on every object; this is the state in which the writer's save
		/// results are returned.
		/// </summary>
		private static void ClearParameters(IEnumerable<ReferenceDataObject> dataObjects)
		{
			foreach (var dataObject in dataObjects)
			{
				dataObject.ClearParameters();
			}
		}
	}

	#endregion
}

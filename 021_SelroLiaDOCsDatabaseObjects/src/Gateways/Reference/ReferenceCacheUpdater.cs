/*
 * Keeps caches in step with changes to reference objects: for each added or updated object it
 * removes the object and, when it has one, its parent from the child-objects cache, tells the
 * cached-object actions manager about the same ids, and then clears all cached access rights.
 * Adding or updating one object and adding or updating a collection do the same work per object,
 * while deletion only clears access rights.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	/// <summary>
	/// Методы обновления кэшей справочника при обновлении объектов этого справочника.
	/// </summary>
	internal static class ReferenceCacheUpdater
	{
		public static void OnAddOrUpdateObject(DatabaseGateway database, ParameterGroup referenceGroup, ReferenceDataObject dataObject)
		{
			int id = referenceGroup.Key.Id;
			InvalidateChildObjectsCacheForAddRecord(database, id, dataObject);
			AccessCache.Instance.ClearAccessRights();
		}

		public static void OnAddOrUpdateObjects(DatabaseGateway database, ParameterGroup referenceGroup, ICollection<ReferenceDataObject> dataObjects)
		{
			int id = referenceGroup.Key.Id;
			InvalidateChildObjectsCacheForAddRecord(database, id, dataObjects);
			AccessCache.Instance.ClearAccessRights();
		}

		public static void OnDeleteObjects(ParameterGroup referenceGroup, DatabaseGateway database, IReadOnlyCollection<int> records)
		{
			AccessCache.Instance.ClearAccessRights();
		}

		private static void RefreshUserForAddRecord(DatabaseGateway database, ReferenceDataObject newObjectData)
		{
			AccessRightsCacheGateway.RefreshUserOrGroup(database, AccessCommandId.Any, newObjectData.Key.Id, false, true, true, true);
		}

		private static void RefreshCacheForAllRecords(DatabaseGateway database, int referenceID)
		{
			AccessRightsCacheGateway.RefreshObjects(database, AccessCommandId.Any, referenceID, Array.Empty<int>(), Array.Empty<int>(), false, true);
		}

		private static void InvalidateChildObjectsCacheForAddRecord(DatabaseGateway database, int groupId, ReferenceDataObject newObjectData)
		{
			// A ParentId of 0 means no parent, so only the object's own id is invalidated;
			// otherwise the parent is invalidated too, because its set of children has changed.
			ChildObjectsCache.RemoveObjectsFromCache(groupId, newObjectData.ParentId != 0 ? new[] {newObjectData.Key.Id, newObjectData.ParentId} : new[] { newObjectData.Key.Id }, false);
			CachedObjectActionsManager.Instance.ReferenceObjectAddedOrUpdated(database, groupId, newObjectData.Key.Id);
			if (newObjectData.ParentId != 0)
			{
				CachedObjectActionsManager.Instance.ReferenceObjectAddedOrUpdated(database, groupId, newObjectData.ParentId);
			}
		}

		private static void InvalidateChildObjectsCacheForAddRecord(DatabaseGateway database, int groupId, ICollection<ReferenceDataObject> dataObjects)
		{
			// These buffers are created once and overwritten on each pass, so each call receives
			// only the current object's ids.
			var addedObjectsIds = new int[1];
			var referencedObjectIds = new int[2];
			foreach (var newObjectData in dataObjects)
			{
				addedObjectsIds[0] = newObjectData.Key.Id;
				referencedObjectIds[0] = newObjectData.Key.Id;
				referencedObjectIds[1] = newObjectData.ParentId;

				// Example: object 7 with parent 3 passes {7, 3}; object 7 with ParentId 0 passes
				// {7}, so a zero id is never sent.
				ChildObjectsCache.RemoveObjectsFromCache(groupId, newObjectData.ParentId != 0 ? referencedObjectIds : addedObjectsIds, false);
				if (newObjectData.ParentId != 0)
				{
					CachedObjectActionsManager.Instance.ReferenceObjectsAddedOrUpdated(database, groupId, referencedObjectIds);
				}
				else
				{
					CachedObjectActionsManager.Instance.ReferenceObjectsAddedOrUpdated(database, groupId, addedObjectsIds);
				}
			}
		}
	}
}

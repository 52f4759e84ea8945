/*
 * Rewrites the stored Order values of records in a reference group to move one record next to its
 * neighbour, to swap two records' positions, or to insert a set of records at a position among
 * their siblings. MoveObject and MoveObjects get the sibling rows from GetMovedObjectSelectQuery,
 * already sorted by Order and then SystemId. They reorder those rows in memory, renumber them
 * 1..n, and keep only the rows whose Order changed. SwapObjectOrders reads its two rows directly.
 * Every path sends its changes through AddUpdateOrdersToBatch, which packs them into CASE-based
 * UPDATE queries on a Batch, and then runs the batch once. The NewObjectOrder lists returned pair
 * each SystemId with its new Order.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;

	using SelroLia.DOCs.Common;
	using AccessRightsMode = SelroLia.DOCs.DatabaseObjects.AccessRightsMode;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.ChangingData;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Database.Terms;
	using SelroLia.DOCs.DatabaseObjects.Cache;

	internal static class RecordsMove
	{
		/// <summary>
		/// Moves objectId one place up (up == true) or down (up == false) among its siblings, or
		/// only compacts the numbering when up is null. Returns null when the group has no ordering
		/// or no sibling query applies.
		/// </summary>
		internal static List<NewObjectOrder> MoveObject(
			ReferenceGateway referenceGateway,
			int objectId,
			bool? up,
			int oldParentId = 0)
		{
			DatabaseGateway database = referenceGateway.Database;
			ParameterGroup group = referenceGateway.Group;
			bool encryptionSupported = referenceGateway.EncryptionSupported;

			if (!group.SupportsOrder)
			{
				return null;
			}
			using (new DatabaseSession(database))
			{
				// Null here means objectId is 0 or the group's type or hierarchy kind has no
				// sibling ordering (see GetMovedObjectSelectQuery).
				SelectQueryBuilder selectQuery = GetMovedObjectSelectQuery(referenceGateway, objectId);

				if (selectQuery == null)
				{
					return null;
				}
				List<int> ids = new List<int>();
				List<NewObjectOrder> orders = new List<NewObjectOrder>();
				// Despite its name, this holds the list position of the row whose SystemId equals
				// objectId, or -1 when that row is not among the siblings.
				int parentIdIndex = -1;

				// ids and orders are filled in parallel, so index i in both lists always refers to
				// the same row in its current sorted position.
				using (System.Data.Common.DbDataReader reader = selectQuery.ExecuteReader())
				{
					int idOrdinal = reader.GetOrdinal(SystemFields.Id.EnumToString());
					int systemIdOrdinal = reader.GetOrdinal(SystemFields.SystemId.EnumToString());
					int orderOrdinal = reader.GetOrdinal(SystemFields.Order.EnumToString());
					while (reader.Read())
					{
						int id = reader.GetInt32(idOrdinal);
						int systemId = reader.GetInt32(systemIdOrdinal);
						int order = reader.GetInt32(orderOrdinal);
						ids.Add(id);
						orders.Add(new NewObjectOrder(systemId, order));
						if (systemId == objectId)
						{
							parentIdIndex = ids.Count - 1;
						}
					}
				}

				// With up null, or with the object not found, no swap happens, but the renumbering
				// below still closes gaps and duplicates in Order.
				if (up != null && parentIdIndex >= 0)
				{
					int secondObjectIndex = (bool)up
						? parentIdIndex - 1
						: parentIdIndex + 1;

					// Moving the first row up or the last row down falls outside the list, so
					// nothing is swapped.
					if (secondObjectIndex >= 0 && secondObjectIndex < ids.Count)
					{
						int id = ids[parentIdIndex];
						NewObjectOrder currentOrder = orders[parentIdIndex];

						ids[parentIdIndex] = ids[secondObjectIndex];
						ids[secondObjectIndex] = id;
						orders[parentIdIndex] = orders[secondObjectIndex];
						orders[secondObjectIndex] = currentOrder;
					}
				}

				Batch batch = new Batch(database);
				Dictionary<int, int> recordsToMove = new Dictionary<int, int>(ids.Count);

				// Positions become the new orders, counted from 1. Example: the stored orders are
				// [1,2,5] and the middle row moves up. After the swap the rows hold [2,1,5], so
				// all three change, to 1, 2 and 3. Only changed rows reach the batch, but every
				// row's entry in orders is refreshed.
				for (int i = 0; i < ids.Count; i++)
				{
					int order = i + 1;

					if (orders[i].Order != order)
					{
						// The key is the record Id (the primary key used by the UPDATE), while
						// orders carries SystemId for callers.
						recordsToMove.Add(ids[i], order);
						orders[i] = new NewObjectOrder(orders[i].ObjectId, order);
					}
				}

				AddUpdateOrdersToBatch(referenceGateway, recordsToMove, batch);

				// In groups with a ParentId field, the folders left under oldParentId are
				// renumbered too. The caches for that parent and the access rights cache are
				// dropped first so that later reads see the new layout.
				if (group.SystemParameters.Contains(SystemFields.ParentId))
				{
					ChildObjectsCache.RemoveObjectsFromCache(
						group.Key.Id,
						new[] { oldParentId });

					CachedObjectActionsManager.Instance.ReferenceObjectDeleted(
						database,
						@group.Key.Id,
						oldParentId);

					AccessCache.Instance.ClearAccessRights();

					// The reader below reads by position, so the columns 0, 1 and 2 must stay in
					// this AddFields order: Id, SystemId, Order.
					SelectQueryBuilder selectAll = SelectQueryBuilder.Create(group, database);
					selectAll.EncryptionSupported = encryptionSupported;
					selectAll
						.AddFields(SystemFields.Id, SystemFields.SystemId, SystemFields.Order)
						.WithTerm(SystemFields.IsDeleted, "=", false)
						.WithTerm(SystemFields.IsFolder, "=", true)
						.AddOrder(SystemFields.Order, SortOrder.Ascending)
						.WithTerm(SystemFields.ParentId, "=", oldParentId);

					List<ReferenceObjectPositionInfo> objectsInOldParent = new List<ReferenceObjectPositionInfo>();
					using (System.Data.Common.DbDataReader reader = selectAll.ExecuteReader())
					{
						while (reader.Read())
						{
							ReferenceObjectPositionInfo positionInfo = new ReferenceObjectPositionInfo();
							positionInfo.ObjectPk = reader.GetInt32(0);
							positionInfo.ObjectId = reader.GetInt32(1);
							positionInfo.Order = reader.GetInt32(2);

							objectsInOldParent.Add(positionInfo);
						}
					}

					// The first set of updates is already in the batch as built queries, so the
					// dictionary can be emptied and reused. Reusing it without clearing would
					// throw on any Id added twice.
					recordsToMove.Clear();

					for (int i = 0; i < objectsInOldParent.Count; i++)
					{
						ReferenceObjectPositionInfo positionInfo = objectsInOldParent[i];
						int order = i + 1;

						if (positionInfo.Order != order)
						{
							recordsToMove.Add(positionInfo.ObjectPk, order);
							orders.Add(new NewObjectOrder(positionInfo.ObjectId, positionInfo.Order));
						}
					}

					AddUpdateOrdersToBatch(referenceGateway, recordsToMove, batch);
				}

				// Both renumberings run as one batch inside the open session.
				batch.Execute(nameof(MoveObject));

				// The result has one entry per sibling in its new position, followed by an entry
				// for each renumbered folder of the old parent.
				return orders;
			}
		}

		/// <summary>
		/// Exchanges the Order values of two objects, given by SystemId, after checking the
		/// ObjectMoving right for both. Throws AccessDenied or ObjectNotFound instead of returning
		/// null.
		/// </summary>
		internal static List<NewObjectOrder> SwapObjectOrders(ReferenceGateway referenceGateway, int firstObjectId, int secondObjectId)
		{
			ReferenceObjectPositionInfo GetPositionInfo(System.Data.Common.DbDataReader reader)
				=> new ReferenceObjectPositionInfo()
				{
					ObjectPk = reader.GetInt32(0),
					ObjectId = reader.GetInt32(1),
					Order = reader.GetInt32(2)
				};

			var objectPosition = new List<ReferenceObjectPositionInfo>();
			List<NewObjectOrder> orders = new List<NewObjectOrder>();

			DatabaseGateway database = referenceGateway.Database;
			ParameterGroup group = referenceGateway.Group;
			bool encryptionSupported = referenceGateway.EncryptionSupported;

			if (!new AccessGateway(referenceGateway).IsCommandAllowed(
				AccessCommandId.ObjectMoving, referenceGateway.Group.Key.Id, new[] { firstObjectId, secondObjectId }, out _))
			{
				throw Fault.Build(FaultType.AccessDenied);
			}

			SelectQueryBuilder selectPositionInfoQuery = SelectQueryBuilder.Create(@group, database);
			selectPositionInfoQuery.EncryptionSupported = encryptionSupported;
			selectPositionInfoQuery
				.AddFields(SystemFields.Id, SystemFields.SystemId, SystemFields.Order)
				.Where.AddOneOfTerm(SystemFields.SystemId, new[] { firstObjectId, secondObjectId });

			// The additional terms add the group's standard filters with access rights off, and
			// deleted rows are passed DeletedLoadSettings.Load.
			referenceGateway.AddAdditionalTerms(
				@group,
				null,
				selectPositionInfoQuery,
				selectPositionInfoQuery.Where,
				referenceGateway.SupportsDesktop, AccessRightsMode.None, DeletedLoadSettings.Load);

			// Читаем позиции объектов
			using (new DatabaseSession(database))
			using (System.Data.Common.DbDataReader reader = selectPositionInfoQuery.ExecuteReader())
			{
				// Exactly two rows are expected. If either object is missing, or both ids are the
				// same so that only one row comes back, ObjectNotFound is thrown.
				if (!reader.Read())
				{
					throw Fault.Build(FaultType.ObjectNotFound);
				}
				objectPosition.Add(GetPositionInfo(reader));

				if (!reader.Read())
				{
					throw Fault.Build(FaultType.ObjectNotFound);
				}
				objectPosition.Add(GetPositionInfo(reader));
			}

			// меняем номера местами
			ReferenceObjectPositionInfo firstPosition = objectPosition[0];
			// The row order from the query is not fixed, but swapping the Order values does not
			// depend on it. Example: A has order 3 and B has order 7. After these steps B holds 3
			// and A holds 7.
			objectPosition[0] = objectPosition[1];
			objectPosition[1] = firstPosition;
			int order = objectPosition[0].Order;
			objectPosition[0].Order = objectPosition[1].Order;
			objectPosition[1].Order = order;

			// размещаем объекты в новом порядке
			Batch batch = new Batch(database);
			Dictionary<int, int> recordsToMove = new Dictionary<int, int>(2);

			for (int i = 0; i < 2; i++)
			{
				// Both rows are written even when their orders were equal.
				recordsToMove.Add(objectPosition[i].ObjectPk, objectPosition[i].Order);
				orders.Add(new NewObjectOrder(objectPosition[i].ObjectId, objectPosition[i].Order));
			}

			AddUpdateOrdersToBatch(referenceGateway, recordsToMove, batch);

			batch.Execute(nameof(MoveObject));

			return orders;
		}

		/// <summary>
		/// Places objectIds, in the given sequence, at the zero-based position order among the
		/// non-moved siblings of the first id, then renumbers the siblings. Returns only the
		/// objects whose Order changed, or null on empty input, no sibling query, or a denied
		/// access check.
		/// </summary>
		internal static List<NewObjectOrder> MoveObjects(ReferenceGateway referenceGateway, IList<int> objectIds, int order)
		{
			if (objectIds.Count == 0)
			{
				return null;
			}
			// Siblings come from the first id's parent only. Ids that are not under that parent
			// are dropped later, at RemoveAll.
			SelectQueryBuilder selectOrders = GetMovedObjectSelectQuery(referenceGateway, objectIds[0]);
			if (selectOrders == null)
			{
				return null;
			}
			DatabaseGateway database = referenceGateway.Database;
			using (new DatabaseSession(database))
			{
				List<ReferenceObjectPositionInfo> existingRecords = new List<ReferenceObjectPositionInfo>();
				List<ReferenceObjectPositionInfo> recordsToMove = new List<ReferenceObjectPositionInfo>(objectIds.Count);
				var indexByObjectId = new Dictionary<int, int>(objectIds.Count);

				// Null placeholders keep the caller's sequence. A duplicate id makes
				// Dictionary.Add throw.
				foreach (int objectId in objectIds)
				{
					indexByObjectId.Add(objectId, recordsToMove.Count);
					recordsToMove.Add(null);
				}

				using (var reader = selectOrders.ExecuteReader())
				{
					while (reader.Read())
					{
						var positionInfo = new ReferenceObjectPositionInfo
						{
							ObjectPk = reader.GetInt32(0),
							ObjectId = reader.GetInt32(1),
							Order = reader.GetInt32(2)
						};
						if (indexByObjectId.TryGetValue(positionInfo.ObjectId, out var index))
						{
							recordsToMove[index] = positionInfo;
						}
						else
						{
							existingRecords.Add(positionInfo);
						}
					}
				}

				// Removes the slots of ids that the sibling query did not return.
				recordsToMove.RemoveAll(posInfo => posInfo == null);

				// Example: the others are [X1,X2,X3] and order is 1, which gives [X1,M,X2,X3]. Any
				// order ≥ 3 appends. A negative order makes InsertRange throw.
				if (existingRecords.Count > order)
				{
					existingRecords.InsertRange(order, recordsToMove);
				}
				else
				{
					existingRecords.AddRange(recordsToMove);
				}

				List<NewObjectOrder> orders = new List<NewObjectOrder>(existingRecords.Count);
				var recordsToUpdate = new Dictionary<int, int>(existingRecords.Count);
				var batch = new Batch(database);

				for (int i = 0; i < existingRecords.Count; i++)
				{
					int newOrder = i + 1;
					if (existingRecords[i].Order != newOrder)
					{
						existingRecords[i].Order = newOrder;
						recordsToUpdate.Add(existingRecords[i].ObjectPk, existingRecords[i].Order);
						orders.Add(new NewObjectOrder(existingRecords[i].ObjectId, existingRecords[i].Order));
					}
				}

				// The ids are checked in segments no larger than the database's IN-list limit.
				// Because the batch has not run yet, a denial returns null with nothing written.
				if (!referenceGateway.Session.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins)
				{
					foreach (var records in orders.SplitBySegments(database.Features.MaxInListItemsCount))
					{
						var objectIdsToMove = records.Select(x => x.ObjectId);
						if (!new AccessGateway(referenceGateway).IsCommandAllowed(
							AccessCommandId.ObjectChangeOrderIndex,
							referenceGateway.Group,
							objectIdsToMove,
							out _)) return null;
					}
				}

				AddUpdateOrdersToBatch(referenceGateway, recordsToUpdate, batch);
				batch.Execute(nameof(MoveObjects));

				return orders;
			}
		}

		/// <summary>
		/// Turns a map of record Id to new Order into UPDATE queries on the batch, 100 records per
		/// query. An empty map adds nothing.
		/// </summary>
		private static void AddUpdateOrdersToBatch(ReferenceGateway referenceGateway, IReadOnlyDictionary<int, int> recordsToUpdate, Batch batch)
		{
			if (recordsToUpdate.Count == 0)
			{
				return;
			}
			DatabaseGateway database = referenceGateway.Database;
			ParameterGroup refGroup = referenceGateway.Group;

			var recordsInfoToMove = recordsToUpdate
				.Select(x => new ReferenceObjectPositionInfo() { ObjectPk = x.Key, Order = x.Value })
				.ToList();

			foreach (IReadOnlyList<ReferenceObjectPositionInfo> movedPart in recordsInfoToMove
				.SplitBySegments(100))
			{
				AddUpdateOrdersToBatchCore(batch, database, refGroup, movedPart);
			}
		}

		/// <summary>
		/// Example: the pairs {10→1, 12→2} give "CASE &lt;Id column&gt; WHEN 10 THEN 1 WHEN 12 THEN
		/// 2 END" as the Order value. The query is limited to Id in (10,12), so each row gets its
		/// own number in one statement.
		/// </summary>
		private static void AddUpdateOrdersToBatchCore(
			Batch batch,
			DatabaseGateway database,
			ParameterGroup refGroup,
			IReadOnlyCollection<ReferenceObjectPositionInfo> movedPart)
		{
			IEnumerable<int> ids = movedPart.Select(obj => obj.ObjectPk);
			var caseSqlBlocks = movedPart.Select(record => $"WHEN {record.ObjectPk} THEN {record.Order}").ToList();
			string caseSqlBlocksStr = string.Join(Environment.NewLine, caseSqlBlocks);
			string idParam = database.Naming.GetFieldName(SystemFields.Id);
			string orderCaseBlock = $"CASE {idParam}\r\n{caseSqlBlocksStr}\r\nEND";
			var updateQuery = UpdateQueryBuilder.Create(refGroup, database);
			updateQuery.SetFieldValue(SystemFields.Order, orderCaseBlock);
			updateQuery.Where.AddOneOfTerm(SystemFields.Id, ids);

			batch.AddQuery(updateQuery);
		}

		/// <summary>
		/// Builds the query for the moved object's siblings, which returns the columns Id, SystemId
		/// and Order of the non-deleted rows, sorted by Order and then SystemId so that equal
		/// orders still come out in a stable sequence. Returns null for id 0, for desktop groups
		/// and for Simple hierarchies.
		/// </summary>
		private static SelectQueryBuilder GetMovedObjectSelectQuery(ReferenceGateway referenceGateway, int objectId)
		{
			if (objectId == 0)
			{
				return null;
			}
			DatabaseGateway database = referenceGateway.Database;
			ParameterGroup group = referenceGateway.Group;
			bool encryptionSupported = referenceGateway.EncryptionSupported;
			SelectQueryBuilder selectAll;

			// Hierarchy tables group siblings by ParentRecordId, which a subquery reads from the
			// moved object's row.
			if (group.GroupType == ParameterGroupType.HierarchyTable)
			{
				SelectQueryBuilder selectMovedObject = SelectQueryBuilder.Create(group, database);
				selectMovedObject.EncryptionSupported = encryptionSupported;
				selectMovedObject
					.AddField(SystemFields.ParentRecordId)
					.Where.AddTerm(SystemFields.SystemId, "=", objectId);
				QueryTermsManager.AddUpdateTerms(referenceGateway, selectMovedObject, objectId, null);

				selectAll = SelectQueryBuilder.Create(group, database);
				selectAll.EncryptionSupported = encryptionSupported;
				selectAll
					.AddField(SystemFields.Id)
					.AddField(SystemFields.SystemId)
					.AddField(SystemFields.Order)
					.Where.AddOneOfTerm(SystemFields.ParentRecordId, selectMovedObject);
				QueryTermsManager.AddUpdateTerms(referenceGateway, selectAll, null);
				selectAll
					.Where.AddTerm(SystemFields.IsDeleted, "=", false);
				selectAll
					.AddOrder(SystemFields.Order)
					.AddOrder(SystemFields.SystemId);
			}
			else
			{
				// The desktop and Simple hierarchy checks are made only outside hierarchy tables.
				if (group.SupportsDesktop || group.HierarchyType == ParameterGroupHierarchyType.Simple)
				{
					return null;
				}
				SelectQueryBuilder selectMovedObject = null;
				// With no hierarchy (None), no parent filter is added, and every non-deleted row
				// allowed by the update terms counts as a sibling.
				if (group.HierarchyType != ParameterGroupHierarchyType.None)
				{
					selectMovedObject = SelectQueryBuilder.Create(group, database);
					selectMovedObject.EncryptionSupported = encryptionSupported;
					selectMovedObject.AddField(SystemFields.ParentId);
					QueryTermsManager.AddUpdateTerms(referenceGateway, selectMovedObject, objectId, null);

					// The cache entries for the moved object are evicted here, when the query is
					// built, before any row is read or written.
					ChildObjectsCache.RemoveObjectsFromCache(
						group.Key.Id,
						new[] { objectId }
					);

					CachedObjectActionsManager.Instance.ReferenceObjectDeleted(
						database,
						group.Key.Id,
						objectId);
				}

				selectAll = SelectQueryBuilder.Create(group, database);
				selectAll.EncryptionSupported = encryptionSupported;
				selectAll
					.AddField(SystemFields.Id)
					.AddField(SystemFields.SystemId)
					.AddField(SystemFields.Order);
				if (selectMovedObject != null)
				{
					selectAll.Where.AddOneOfTerm(SystemFields.ParentId, selectMovedObject);
				}
				QueryTermsManager.AddUpdateTerms(referenceGateway, selectAll, null);
				selectAll
					.Where.AddTerm(SystemFields.IsDeleted, "=", false);
				selectAll
					.AddOrder(SystemFields.Order)
					.AddOrder(SystemFields.SystemId);
			}
			return selectAll;
		}
	}
}

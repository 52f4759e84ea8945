/*
 * Recycle-bin handling for the desktop gateway: finding duplicates before a restore, restoring
 * deleted objects of groups that are not desktop groups, and permanently emptying the bin. A
 * restore first gives the objects new order values through UpdateOrders, then clears the Deleted
 * flag on their master records, and only then reads their references into the shared masterKeys
 * collection. EmptyRecycleBin removes objects group by group inside one database session and folds
 * its own outcome into the result that the per-group removals also receive.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using Data;
	using Common;
	using Data.Search;
	using Database;
	using Database.ChangingData;
	using Database.Select;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using NLog;

	public partial class DesktopGateway : DesktopBaseGateway
	{
		/// <summary>
		/// The duplicate search is handed to a RestoreDuplicatesFromRecycleService built on this
		/// gateway.
		/// </summary>
		public List<DuplicateInfo> GetDuplicateObjectsForRecycleRestore(PacketOperationInfo info)
		{
			RestoreDuplicatesFromRecycleService service = new RestoreDuplicatesFromRecycleService(this);
			return service.GetDuplicateObjectsForRecycleRestore(info);
		}

		#region private methods

        private List<ReferenceDataObject> ReadObjectsDescriptions(int masterGroupId, IReadOnlyCollection<int> allGroupObjects)
        {
            ParameterGroupsGateway groupGateway = new ParameterGroupsGateway(this);
            // A null return means the master group does not log data, which callers can tell apart
            // from an empty list, meaning no object could be read.
            ParameterGroup masterGroup = groupGateway.GetParameterGroup(masterGroupId, true, false, true);

            //master group does not support logging
            if (!masterGroup.LogData)
            {
                return null;
            }

            DataLoadSettings loadSettings = new DataLoadSettings()
            {
                LoadMode = DataLoadSettings.LoadingMode.Select,
                Deleted = DeletedLoadSettings.NotLoad,
            };

            // Only the group's default parameter is loaded. Records for which GetRecord returns
            // null are left out of the list.
            loadSettings.LoadParameters.Parameters.Add(masterGroup.DefaultParameterId);

            List<ReferenceDataObject> setRows = new List<ReferenceDataObject>();
            ReferenceGateway referenceGateway = new ReferenceGateway(this, masterGroup);

            foreach (int objectId in allGroupObjects)
            {
                SelroLia.DOCs.Data.GuidKey objectKey = new GuidKey(objectId, Guid.Empty);
                ReferenceDataObject setRow = referenceGateway.GetRecord(objectKey, loadSettings, false, SelroLia.DOCs.DatabaseObjects.AccessRightsMode.CheckRights);
                if (setRow != null)
                {
                    setRows.Add(setRow);
                }
            }
            return setRows;
        }

		private void UpdateOrders(ParameterGroup group, List<int> objectKeys)
		{
			// Order values are assigned only for hierarchical groups that support ordering and are
			// not desktop groups. Otherwise the method does nothing.
			if (!group.SupportsOrder || group.SupportsDesktop || group.HierarchyType == ParameterGroupHierarchyType.None)
			{
				return;
			}

			var batch = new Batch(Database);
			if (group.HierarchyType == ParameterGroupHierarchyType.Complex)
			{
				var selectBuilder = SelectQueryBuilder.Create(group, Database)
				                                      .AddField(SystemFields.Id)
				                                      .AddField(SystemFields.ParentId)
				                                      .WithOneOfTerm(SystemFields.Id, objectKeys);

				// Objects are grouped by parent so that each parent's sequence continues from that
				// parent's own maximum.
				var objectsByParent = selectBuilder.ReadAll(r => new {ObjectId = r.GetInt32(0), ParentId = r.GetInt32(1)}).GroupBy(item => item.ParentId).ToArray();

				selectBuilder = SelectQueryBuilder.Create(group, Database).AddField(SystemFields.ParentId);
				// Wrapping the maximum in IsNull makes a parent with no matching rows yield 0
				// instead of null.
				var orderSubquery = SysFunc.IsNull(SysFunc.Max(Field(SystemFields.Order)), "0");

				// The maximum counts only live, non-offline master records. The objects being
				// restored are still marked deleted, so they don't raise the starting point.
				selectBuilder.AddField(orderSubquery).WithOneOfTerm(SystemFields.ParentId, objectsByParent.Select(item => item.Key).ToArray()).WithTerm(SystemFields.Deleted, OperationType.Equal, 0).WithTerm(SystemFields.OfflineUser, OperationType.Equal, 0).WithTerm(SystemFields.MasterRecord, OperationType.Equal, 1);
				selectBuilder.AddGroup(SystemFields.ParentId);

				//so we have order max values for undeleted objects for each parent
				var maxOrders = selectBuilder.ReadAll(r => new {ParentId = r.GetInt32(0), MaxOrder = r.GetInt32(1)}).ToArray();

				foreach (var byParent in objectsByParent)
				{
					var orderForFirst = maxOrders.FirstOrDefault(item => item.ParentId == byParent.Key);
					// For example, if parent 5 has a maximum order of 7 and two objects are
					// restored under it, they get 8 and 9. A parent with no row in maxOrders
					// starts at 0, so its objects get 1, 2 and so on.
					int orderToSet = orderForFirst == null ? 0 : orderForFirst.MaxOrder;

					foreach (var obj in byParent)
					{
						orderToSet++;
						UpdateQueryBuilder updateBuilder = CreateUpdateOrderQuery(group, obj.ObjectId, orderToSet);
						batch.AddQuery(updateBuilder);
					}
				}
			}
			else
			{
				// For a non-complex hierarchy there is one maximum over the whole group, and the
				// objects are numbered after it in list order.
				SelectQueryBuilder selectBuilder = SelectQueryBuilder.Create(group, Database);
				var orderSubquery = SysFunc.IsNull(SysFunc.Max(Field(SystemFields.Order)), "0");
				selectBuilder.AddField(orderSubquery).WithTerm(SystemFields.Deleted, OperationType.Equal, 0).WithTerm(SystemFields.OfflineUser, OperationType.Equal, 0);
				int maxOrder = selectBuilder.ExecuteInt();

				foreach (int objKey in objectKeys)
				{
					maxOrder++;
					UpdateQueryBuilder updateBuilder = CreateUpdateOrderQuery(group, objKey, maxOrder);
					batch.AddQuery(updateBuilder);
				}
			}

			// The batch runs only when at least one update was queued.
			if(batch.Count > 0)
			{
				batch.Execute("UpdateOrders", IsolationLevel.Unspecified);
			}
		}

		private UpdateQueryBuilder CreateUpdateOrderQuery(ParameterGroup group, int objectId, int order)
		{
			UpdateQueryBuilder updateBuilder = UpdateQueryBuilder.Create(group, Database);
			updateBuilder.SetFieldValue(SystemFields.Order, order);
			updateBuilder.WithTerm(SystemFields.Id, OperationType.Equal, objectId);
			return updateBuilder;
		}

		private bool IsDeletedObjectsWithoutVersions(ParameterGroup group, List<int> objectKeys)
		{
			// Each row holds the Id, MasterRecord and Deleted values for one of the keys.
			var objectsWithVersions = SelectQueryBuilder.Create(Table(group), Database).AddField(SystemFields.Id).AddField(SystemFields.MasterRecord).AddField(SystemFields.Deleted).WithOneOfTerm(SystemFields.Id, objectKeys).ExecuteListTuple<int, int, int>(0, 1, 2, 0, 0, 0);

			foreach (var objKey in objectKeys)
			{
				var positionsInObjsWithVersion = objectsWithVersions.Where(o => o.Item1 == objKey);
				// если versions нет или версий несколько - выходим и возвращаем false
				if (positionsInObjsWithVersion.Count() != 1)
				{
					return false;
				}
				else
				{
					var objInfo = positionsInObjsWithVersion.First();
					// версия одна, но не является удаленным объектом - выходим и возвращаем false
					if (objInfo.Item2 == 1 && objInfo.Item3 == 1)
					{
						continue;
					}
					else
					{
						return false;
					}
				}
			}

			return true;
		}

		private int RestoreNotDesktopObjects(ParameterGroupsWithIdentifiers<int> masterKeys, ParameterGroup group, List<int> objectKeys)
		{
			// An empty key list returns 0 without running any query.
			if (objectKeys.Count == 0)
			{
				return 0;
			}

			// restore orders
			UpdateOrders(group, objectKeys);

			// restore objects
			UpdateQueryBuilder updateBuilder = UpdateQueryBuilder.Create(group, Database);
			// UpdateOrders runs before this update, while the objects are still flagged as
			// deleted, so they stay out of the maximum order values it computes.
			updateBuilder.SetFieldValue(SystemFields.Deleted, 0);
			updateBuilder.WithOneOfTerm(SystemFields.Id, objectKeys);
			updateBuilder.WithTerm(SystemFields.MasterRecord, OperationType.Equal, 1);
			// Only rows that are actually deleted master records match, so the returned count is
			// the number of objects really restored.
			updateBuilder.WithTerm(SystemFields.Deleted, OperationType.Equal, 1);
			int changedObjectsCount = updateBuilder.ExecuteNonQuery();

			// This must come after the update, because ReadMasterKeys filters on Deleted = 0 and
			// would find nothing before it.
			ReadMasterKeys(masterKeys, group, objectKeys);

			return changedObjectsCount;
		}

		private void ReadMasterKeys(ParameterGroupsWithIdentifiers<int> masterKeys, ParameterGroup group, List<int> objectKeys)
		{
			SelectQueryBuilder selectBuilder = SelectQueryBuilder.Create(group, Database);
			selectBuilder.QueryName = "ReadMasterKeys";
			// Reads the Reference values of the live master records among the keys and adds them
			// to masterKeys under this group's id.
			selectBuilder.AddField(SystemFields.Reference).WithTerm(SystemFields.Deleted, OperationType.Equal, 0).WithTerm(SystemFields.MasterRecord, OperationType.NotEqual, 0).WithOneOfTerm(SystemFields.Id, objectKeys);
			var referencesForSetGroup = selectBuilder.Get<List<int>>();
			masterKeys.AddObjects(group.Key.Id, referencesForSetGroup);
		}

		#endregion

		#region IDataGateway Members

		/// <summary>
		/// Безвозвратно удаляет все объекты из корзины для переданных групп.
		/// </summary>
		/// <returns>Результат операции с кодом операции и ошибками при наличии.</returns>
		/// <param name="info">Контекст выполнения метода об изменяемых группах и объектах</param>
		public EmptyRecycleBinResult EmptyRecycleBin(PacketOperationInfo info)
		{
			bool success = true;
			int changedObjectsCount = 0;
			EmptyRecycleBinResult result = new EmptyRecycleBinResult() { Success = true };
			using (DatabaseSession databaseSession = new DatabaseSession(Database))
			{
				try
				{
					foreach (int groupId in info.GetParameterGroups())
					{
						changedObjectsCount += RemoveAllReferenceObjectsFromRecycleBin(info, groupId, result);
					}
				}
				catch (Exception e)
				{
					// The exception is logged and not rethrown. Groups after the failing one are
					// not processed.
					Fault.LogError(e);
					success = false;
				}
			}
			if (success)
			{
				// A run that removed nothing is also reported as a failure.
				success = changedObjectsCount > 0;
			}
			// Using &= keeps any failure that the per-group removals already wrote into the
			// result.
			result.Success &= success;
			return result;
		}

		#endregion
	}
}

/*
 * Empties the recycle bin for one master reference group. It walks the group's tree of table and
 * link groups and, segment by segment over the objects marked for removal, collects delete and
 * update queries into one batch that runs once at the end. Master-group objects must pass an
 * access check and be flagged both deleted and locked. The keys that survive are stored per group
 * so that child tables and links later in the same segment can find and purge rows that depend on
 * them. Cache removals are deferred as actions until after the batch runs, and extended-parameter
 * deletes for the collected groups run last.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public partial class DesktopGateway : DesktopBaseGateway
	{
		/// <summary>
		/// Returns what the single batch execution reports. Other work is invoked during the loop,
		/// before that batch runs: remarks, instance data and applicability deletion, access cache
		/// removal and change logging.
		/// </summary>
		private int RemoveAllReferenceObjectsFromRecycleBin(PacketOperationInfo info, int masterGroupID, EmptyRecycleBinResult emptyRecycleBinResult)
		{
			// Used as the size of the outer segments of object keys and of the inner sub-segments
			// passed to the access-inheritance query builders.
			int maxRowsPerInsert = Database.Features.MaxRowsPerInsert;

			// Reused across groups: cleared at the top of each group's iteration, filled only for
			// logged master-table groups, then written to the change log at the bottom of that
			// same iteration.
			List<ReferenceDataObject> deletedObjects = new List<ReferenceDataObject>();

			ParameterGroupsGateway groupsGateway = new ParameterGroupsGateway(this);
			AccessGateway accessGateway = new AccessGateway(this);
			GuidKey masterGroupKey = new GuidKey(masterGroupID, Guid.Empty);
			ParameterGroupCollection parameterGroupCollection = groupsGateway.GetParameterGroupTree(masterGroupKey, LoadChildParameterGroupsMode.All, false, true);
			// The first Reference-type group in the tree; its instance and stage support decide
			// whether instance data and stage history are removed.
			ParameterGroup instanceGroup = parameterGroupCollection.FirstOrDefault(x => x.GroupType == ParameterGroupType.Reference);
			Batch batch = new Batch(Database);
			// A set, so each key appears once; with an empty set the segment loop does not iterate
			// and batch.Execute is still called.
			HashSet<int> objectsToDelete = info.GetGroupObjects(masterGroupID, true);

			// Ids of groups whose extended-parameter delete builders were filled; each is executed
			// once after the main batch.
			HashSet<int> groupPkSet = new HashSet<int> ();

			// Extended-parameter delete builders are kept here per group and run through
			// TryExecuteBuilder at the end, not through batch.
			BatchBuildersContext buildersContext = new BatchBuildersContext(Database, new ReferenceDataCache(), new Batch(Database), null, groupsGateway, null, null, null, null);
			// Cache-removal closures run only after batch.Execute, so caches are cleared once the
			// queued deletes have run; the capacity is only an initial size.
			var actions = new List<Action>(4);

			// Each segment is carried through every group in the tree before the next segment
			// starts.
			foreach (IReadOnlyList<int> deletedObjectsPk in objectsToDelete.SplitBySegments(maxRowsPerInsert))
			{
				// Maps a group id to the keys removed from it in this segment. Lookups below only
				// see entries added by groups processed earlier in the collection, so a child
				// group finds its master's keys only if the master comes before it.
				Dictionary<int, List<int>> deletedChildGroupObjectPks = new Dictionary<int, List<int>>();

				foreach (ParameterGroup processedParameterGroup in parameterGroupCollection)
				{
					// Only table and link groups with Normal activity status are processed.
					if ((!processedParameterGroup.IsTable && !processedParameterGroup.IsLink) || processedParameterGroup.ActivityStatus != GroupActivityStatus.Normal)
					{
						continue;
					}

					deletedObjects.Clear();

					// Created fresh for each group, so the closures that capture it keep their own
					// keys.
					List<int> objectsToRemoveFromBin = new List<int>();

					// Only the master table itself goes through the access filter, and its results
					// seed deletedChildGroupObjectPks for the other groups.
					if (processedParameterGroup.IsTable && processedParameterGroup.Key.Id == masterGroupID)
					{
						// Фильтрация доступных для удаления объектов
						var allowedObjects = accessGateway.GetAllowedObjects(AccessCommandId.ObjectDelete, processedParameterGroup, deletedObjectsPk,
							0, AccessTypeID.Object);
						objectsToRemoveFromBin.AddRange(allowedObjects.Select(allowedObject => allowedObject.ObjectId));

						// Протоколируем случаи отказа в доступе
						if (objectsToRemoveFromBin.Count < deletedObjectsPk.Count)
						{
							// Example: a segment of 10 keys with 7 allowed logs 3 of 10, records
							// the other 3 as skipped for this group and marks the whole result
							// unsuccessful; the 7 allowed keys continue.
							NLogHelper.Log.Warn(Texts.RemoveObjectsFromRecycleError, deletedObjectsPk.Count - objectsToRemoveFromBin.Count, deletedObjectsPk.Count);
							var removedObjects = deletedObjectsPk.Except(objectsToRemoveFromBin);
							emptyRecycleBinResult.AddSkippedObjects(processedParameterGroup.Key.Id, removedObjects);
							emptyRecycleBinResult.Success = false;
						}

						if (objectsToRemoveFromBin.Count > 0)
						{
							// При очистке папки "Корзина" решено было также удалять все комментарии объектов
							if (processedParameterGroup.GroupType == ParameterGroupType.Reference)
								global::SelroLia.DOCs.DatabaseObjects.Gateways.Reference.DeleteRemarksOfObjectsFromRecycleBin.Delete(this, groupsGateway, processedParameterGroup, objectsToRemoveFromBin);

							// Для данных из GroupReferenceDataGateway.DeleteObjectData
							SelectQueryBuilder selectQueryBuilder =
								SelectQueryBuilder.
									Create(processedParameterGroup, Database).
									Distinct(true).
									AddField(SystemFields.ReferenceId).
									WithOneOfTerm(SystemFields.ReferenceId, objectsToRemoveFromBin).
									WithTerm(SystemFields.Deleted, OperationType.NotEqual, 0).
									WithTerm(SystemFields.Locked, OperationType.NotEqual, 0);

							// Of the allowed keys, only distinct objects whose Deleted and Locked
							// flags are both nonzero continue; an allowed key failing either test
							// is neither removed nor reported as skipped.
							var delObjectKeys = selectQueryBuilder.Get<List<int>>(false);

							if (delObjectKeys.Count > 0)
							{
								// instanceGroup is the Reference group found in the tree, which
								// need not be the group being processed.
								if (instanceGroup.SupportsObjectsInstances)
								{
									// Удаление всех типизированных параметров, относящихся к объекту
									new InstancesGateway(instanceGroup, this).RemoveInstanceData(delObjectKeys);
								}

								// Applicability records are removed only for groups that support
								// applicability and whose hierarchy is not Simple.
								if (processedParameterGroup.SupportsApplicability && processedParameterGroup.HierarchyType != ParameterGroupHierarchyType.Simple)
								{
									// Удаляем записи о применяемости
									DeleteApplicabilityIntervalsWriter.Delete(this, processedParameterGroup, delObjectKeys);
								}
								
								// The closure holds the group and the key list until the actions
								// run after the batch; this branch passes true, while the
								// child-table branch passes false.
								actions.Add(() =>
								{
									// Очищаем кеш плана или данного объекта, ибо это фактически новый объект с новыми полями - Код(Id), НомерТрекера(Guid), т.е. такого объекта никогда не будет.
									ChildObjectsCache.RemoveObjectsFromCache(processedParameterGroup.Key.Id, delObjectKeys, true);
								});

								actions.Add(() =>
								{
									ChildObjectsCache.RemoveObjectsFromCache(masterGroupID, delObjectKeys, true);
								});

								// Unlike the ChildObjectsCache removals, these notifications are
								// made at once, before the batch executes.
								CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(Database, processedParameterGroup.Key.Id, delObjectKeys);
								CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(Database, masterGroupID, delObjectKeys);

								// Только для текущей версии
								// Таблица "Протокол изменений объектов" не чистится от истории записи
								// Перед удалением объектов запоминаем для них историю изменений
								if (processedParameterGroup.LogData && processedParameterGroup.MasterGroupId == 0)
								{
									// History is read now, while the rows still exist, because the
									// batch that deletes them runs only after the loop.
									var referenceGateway = new ReferenceGateway(this, processedParameterGroup);
									List<int> parameterKeys = processedParameterGroup.Parameters.Select(parameter => parameter.Key.Id).ToList();
									// Loads only deleted records, with every parameter of the
									// group.
									DataLoadSettings dataLoadSettings = new DataLoadSettings
									{
										Deleted = DeletedLoadSettings.DeletedOnly,
										LoadMode = DataLoadSettings.LoadingMode.Select,

										States = new List<ReferenceDataObject.States>
										{
											ReferenceDataObject.States.Normal,

											ReferenceDataObject.States.Normal,
											ReferenceDataObject.States.Normal,

											ReferenceDataObject.States.Normal,

											ReferenceDataObject.States.Normal,

											ReferenceDataObject.States.Normal
										}
									};
									dataLoadSettings.LoadParameters.Parameters.AddRange(parameterKeys);

									// One GetRecord call per key with AccessRightsMode.None; each
									// record goes into deletedObjects for LogDeleteFromRecycleBin.
									foreach (int objectId in delObjectKeys)
									{
										var key = new GuidKey(objectId, Guid.Empty);
										var record = referenceGateway.GetRecord(key, dataLoadSettings, false, SelroLia.DOCs.DatabaseObjects.AccessRightsMode.None, null);

										deletedObjects.Add(record);
									}
								}

								// TryAdd leaves an existing entry in place, so if the master key
								// is already present these keys are not merged into it.
								deletedChildGroupObjectPks.TryAdd(masterGroupID, delObjectKeys);

								// Reported as removed here although the deleting queries run only
								// when the batch executes.
								emptyRecycleBinResult.AddRemovedObjects(processedParameterGroup.Key.Id, delObjectKeys);

								//НормализацияДоступа, см. chm.pdf
								var transferableObjectQuery =
									DeleteQueryBuilder.Create(SystemTables.xAccessRights, Database).
										DeleteWithRowLock().
										WithTerm(Fields.xAccessRights.ReferenceID, OperationType.Equal, processedParameterGroup.Key.Id).
										WithOneOfTerm(Fields.xAccessRights.ObjectID, delObjectKeys);
								// Drops this group's direct access-rights rows for these objects.
								batch.AddQuery(transferableObjectQuery);


								// A null query means nothing is queued; otherwise the purge is
								// queued, followed by replace-access queries over sub-segments
								// sized by maxRowsPerInsert.
								Query preparePurgeObjectsQuery =
									LinkInheritedAccessHelper.xPreparePurgeObjectsQuery(Database, masterGroupID, delObjectKeys, false);
								if (preparePurgeObjectsQuery != null)
								{
									batch.AddQuery(preparePurgeObjectsQuery);
									foreach (var objectPks in delObjectKeys.SplitBySegments(maxRowsPerInsert))
									{
										Query replaceAccessObjectsQuery =
											LinkInheritedAccessHelper.xPrepareReplaceAccessObjectsQuery(Database, masterGroupID, objectPks, 0);
										batch.AddQuery(replaceAccessObjectsQuery);
									}
								}
								// Built by the same purge builder with the same arguments; a
								// non-null result is queued, then update-access queries per
								// sub-segment, added through TryAddQuery rather than AddQuery.
								Query updateObjectAccessTypesQuery =
									LinkInheritedAccessHelper.xPreparePurgeObjectsQuery(Database, masterGroupID, delObjectKeys, false);
								if (updateObjectAccessTypesQuery != null)
								{
									batch.AddQuery(updateObjectAccessTypesQuery);
									foreach (var deletedObjectKeyList in delObjectKeys.SplitBySegments(maxRowsPerInsert))
									{
										Query prepareUpdateAccessObjectQuery =
											LinkInheritedAccessHelper.xPrepareUpdateAccessObjectQuery(Database, masterGroupID, deletedObjectKeyList, 0);
										batch.TryAddQuery(prepareUpdateAccessObjectQuery);
									}
								}

								// For access-enabled groups the access-rights cache entries are
								// deleted immediately, and in groups with a hierarchy the objects'
								// lifecycle stage is reset to 0 within the batch.
								if (processedParameterGroup != null && processedParameterGroup.IsAccessEnabled())
								{
									AccessRightsCacheGateway.DeleteObjects(Database, masterGroupID, delObjectKeys, Array.Empty<int>());
									if (processedParameterGroup.HierarchyType != ParameterGroupHierarchyType.None)
									{
										FieldValuesQueryBuilder lifeCycleUpdate =
											UpdateQueryBuilder.Create(processedParameterGroup, Database).WithOneOfTerm(SystemFields.ReferenceId, delObjectKeys).
												SetFieldValue(SystemFields.LifeCycleStage, 0);
										batch.AddQuery(lifeCycleUpdate);
									};
								}
								// In the Users group the removed keys are user ids, so signatures
								// made by those users are deleted too.
								if (processedParameterGroup.Key.Guid == SystemParameterGroups.Users)
								{
									transferableObjectQuery = DeleteQueryBuilder.Create(SystemTables.Signatures, Database).WithOneOfTerm(Fields.Signatures.UserID, delObjectKeys);
									batch.AddQuery(transferableObjectQuery);
								}

								// Subquery of the row Ids of the removed objects, evaluated when
								// the batch runs.
								SelectQueryBuilder signaturesSelectQuery = SelectQueryBuilder.Create(processedParameterGroup, Database).AddField(SystemFields.Id).
									WithOneOfTerm(SystemFields.ReferenceId, delObjectKeys);

								// Deletes signatures attached to those rows. It is queued before
								// the delete of the group's own rows below, whose Ids the subquery
								// reads.
								transferableObjectQuery = DeleteQueryBuilder.Create(SystemTables.Signatures, Database).SetQueryName("11776BBE-E993-4568-A373-F484743180C6")
									.WithTerm(Fields.Signatures.ReferenceID, OperationType.Equal, processedParameterGroup.Key.Id)
									.WithOneOfTerm(Fields.Signatures.ObjectPK, signaturesSelectQuery);
								batch.AddQuery(transferableObjectQuery);

								transferableObjectQuery =
									DeleteQueryBuilder.Create(SystemTables.ChangelistObjects, Database).
										WithTerm(Fields.ChangelistObjects.GroupID, OperationType.Equal, processedParameterGroup.Key.Id).
										WithOneOfTerm(Fields.ChangelistObjects.ObjectID, delObjectKeys);
								// Removes the objects from this group's changelists.
								batch.AddQuery(transferableObjectQuery);


								transferableObjectQuery =
									DeleteQueryBuilder.Create(processedParameterGroup, Database).
										WithOneOfTerm(SystemFields.ReferenceId, delObjectKeys);
								// The group's own rows for these objects are deleted after its
								// access, signature and changelist rows.
								batch.AddQuery(transferableObjectQuery);

								if (processedParameterGroup.SupportsExtendedParameters)
								{
									groupPkSet.Add(processedParameterGroup.Key.Id);

									// Records the keys in this group's builder; groupPkSet marks
									// that builder for execution after the main batch.
									buildersContext.GetOrAddQueriesBuilder<ExtParamObjectDeleteQueriesBuilder>(processedParameterGroup).DeleteObjects(delObjectKeys);
								}

								if (processedParameterGroup.Key.Guid == SystemParameterGroups.Files)
								{
									DeleteQueryBuilder file_historyQueryBuilder = DeleteQueryBuilder.Create(SystemTables.FilesHistory, Database).
										WithOneOfTerm(Fields.FilesHistory.FileID, delObjectKeys);
									// Files also lose their history rows.
									batch.AddQuery(file_historyQueryBuilder);
								}
							}
						}
					}
					else if (processedParameterGroup.GroupType == ParameterGroupType.Link)
					{
						// Rows are deleted when either the owning object or the linked object is
						// one of the master group's removed keys; setting the Or operator joins
						// the two IN terms.
						if (deletedChildGroupObjectPks.TryGetValue(processedParameterGroup.MasterGroupId, out var keys) && keys.Count > 0)
						{
							var deleteQueryBuilder = DeleteQueryBuilder.Create(processedParameterGroup, Database)
								.WithOneOfTerm(SystemFields.ReferenceId, keys)
								.WithOneOfTerm(SystemFields.LinkID, keys);
							deleteQueryBuilder.Where.LogicalOperator = LogicalOperatorType.Or;
							batch.AddQuery(deleteQueryBuilder);

							if (processedParameterGroup.SupportsExtendedParameters)
							{
								groupPkSet.Add(processedParameterGroup.Key.Id);
								buildersContext.GetOrAddQueriesBuilder<ExtParamObjectDeleteQueriesBuilder>(processedParameterGroup).DeleteObjects(keys);
							}

							// Before the batch deletes them, the union reads RecycleBinLinkId and
							// CheckOutUserId from the rows matched on either side.
							Union unionQuery = new Union(Database);
							// select
							unionQuery.AddSelect(processedParameterGroup).
								AddField(SystemFields.RecycleBinLinkId).AddField(SystemFields.CheckOutUserId).
							//where
								WithOneOfTerm(SystemFields.ReferenceId, keys);
							// select
							unionQuery.AddSelect(processedParameterGroup).
								AddField(SystemFields.RecycleBinLinkId).AddField(SystemFields.CheckOutUserId).
							//where
								WithOneOfTerm(SystemFields.LinkID, keys);
							// Column 0 becomes the key and column 1 the value; the map is passed
							// with the batch to BuildQueryUndoCheckOutHierarchyGroup.
							Dictionary<int, Guid> checkOutLinkIdUserIdMap = unionQuery.ExecuteDictionary<int, Guid>(0, 1, true, false);
							BuildQueryUndoCheckOutHierarchyGroup(batch, processedParameterGroup, checkOutLinkIdUserIdMap, groupsGateway, processedParameterGroup.MasterGroupId);

							actions.Add(() =>
							{
								ChildObjectsCache.RemoveObjectsFromCache(processedParameterGroup.Key.Id, keys, true);
							});

							actions.Add(() =>
							{
								ChildObjectsCache.RemoveObjectsFromCache(processedParameterGroup.MasterGroupId, keys, true);
							});

							CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(Database, processedParameterGroup.Key.Id, keys);
							CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(Database, processedParameterGroup.MasterGroupId, keys);
						}
					}
					else
					{
						// Child tables other than the master: rows are found by joining to their
						// master group on the key field, record begin date and object state.
						if (processedParameterGroup.IsTable && deletedChildGroupObjectPks.TryGetValue(processedParameterGroup.MasterGroupId, out var masterKeys))
						{
							List<int> childDependsObjects = masterKeys;
							ParameterGroup masterGroup = groupsGateway.GetParameterGroup(processedParameterGroup.MasterGroupId, false, false, true);

							if (masterGroup != null && childDependsObjects.Count > 0)
							{
								SelectQueryBuilder selectQueryBuilder = SelectQueryBuilder.Create(masterGroup, Alias(masterGroup), Database);
								selectQueryBuilder.Distinct = true;
								Join join = selectQueryBuilder.AddJoin(processedParameterGroup, Alias(processedParameterGroup), JoinType.Inner);
								// A child of Table type joins on ObjectId; any other type joins on
								// ReferenceId.
								SystemFields joinField = processedParameterGroup.GroupType == ParameterGroupType.Table ? SystemFields.ObjectId : SystemFields.ReferenceId;
								join.On.AddTerm(masterGroup, SystemFields.ReferenceId, OperationType.Equal, processedParameterGroup, joinField);
								join.On.AddTerm(masterGroup, SystemFields.RecordBeginDate, OperationType.Equal, processedParameterGroup, SystemFields.RecordBeginDate);
								join.On.AddTerm(masterGroup, SystemFields.ObjectState, OperationType.Equal, processedParameterGroup, SystemFields.ObjectState);
								//select
								selectQueryBuilder.AddField(processedParameterGroup, SystemFields.ReferenceId);
								//where
								selectQueryBuilder.WithOneOfTerm(masterGroup, SystemFields.ReferenceId, childDependsObjects);
								// Only master rows still flagged deleted count.
								selectQueryBuilder.WithTerm(masterGroup, SystemFields.Deleted, OperationType.NotEqual, 0);

								using (DbDataReader reader = selectQueryBuilder.ExecuteReader())
								{
									while (reader.Read())
									{
										// Null child keys are skipped.
										if (!reader.IsDBNull(0))
											objectsToRemoveFromBin.Add(reader.GetInt32(0));
									}
								}

								// Registering the keys lets deeper children and links of this
								// group find them. If the group already has an entry, it is kept
								// and no cache actions are added.
								if (objectsToRemoveFromBin.Count > 0 && !deletedChildGroupObjectPks.ContainsKey(processedParameterGroup.Key.Id))
								{
									deletedChildGroupObjectPks.Add(processedParameterGroup.Key.Id, objectsToRemoveFromBin);

									actions.Add(() =>
									{
										ChildObjectsCache.RemoveObjectsFromCache(processedParameterGroup.Key.Id, objectsToRemoveFromBin, false);
									});

									actions.Add(() =>
									{
										ChildObjectsCache.RemoveObjectsFromCache(processedParameterGroup.MasterGroupId, objectsToRemoveFromBin, false);
									});

									CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(Database, processedParameterGroup.Key.Id, objectsToRemoveFromBin);
									CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(Database, processedParameterGroup.MasterGroupId, objectsToRemoveFromBin);
								}
							}
						}

						else if (processedParameterGroup.IsLink)
						{
							// Index 0 is the master side and 1 the slave side; for the default
							// link types the index selects the MasterID or SlaveID column.
							int[] objectTypes = { processedParameterGroup.MasterGroupId, processedParameterGroup.SlaveGroupId };
							for (int i = 0; i < objectTypes.Length; i++)
							{
								if (deletedChildGroupObjectPks.ContainsKey(objectTypes[i]))
								{
									List<int> masterObjectIds = deletedChildGroupObjectPks[objectTypes[i]];
									// An empty key list queues nothing for that side.
									if (masterObjectIds.Count == 0)
										continue;

									DeleteQueryBuilder deleteQueryBuilder = null;

									switch (processedParameterGroup.LinkType)
									{
										// AnyReference links are stored in the CrossLinks table
										// and are filtered by link id, master group and master
										// ids.
										case LinkType.AnyReference:
											deleteQueryBuilder = DeleteQueryBuilder.Create(SystemTables.CrossLinks, Database);
											deleteQueryBuilder.
												WithTerm(Fields.CrossLinks.LinkID, OperationType.Equal, processedParameterGroup.Key.Id).
												WithTerm(Fields.CrossLinks.MasterGroupID, OperationType.Equal, processedParameterGroup.MasterGroupId).
												WithOneOfTerm(Fields.CrossLinks.MasterID, masterObjectIds);
											break;
										default:
											deleteQueryBuilder = DeleteQueryBuilder.Create(processedParameterGroup, Database);
											LinkSystemFields masterIdColumn = (i == 0)
												? LinkSystemFields.MasterID
												: LinkSystemFields.SlaveID;
											deleteQueryBuilder.WithOneOfTerm(masterIdColumn, masterObjectIds);

											if (processedParameterGroup.SupportsExtendedParameters)
											{
												groupPkSet.Add(processedParameterGroup.Key.Id);
												buildersContext.GetOrAddQueriesBuilder<ExtParamObjectDeleteQueriesBuilder>(processedParameterGroup).DeleteObjects(masterObjectIds);
											}
											break;
										// SearchQuery links leave deleteQueryBuilder null, so
										// nothing is queued for them.
										case LinkType.SearchQuery:
											break;
									}

									if (deleteQueryBuilder != null)
										batch.AddQuery(deleteQueryBuilder);
								}
							}
						}
					}

					// Runs once per group, so only the records loaded in this iteration are
					// logged.
					if (deletedObjects.Count > 0)
					{
						DataLogWriteObjectsGateway dataLogWriteObjectsGateway = new DataLogWriteObjectsGateway(this);
						dataLogWriteObjectsGateway.LogDeleteFromRecycleBin(processedParameterGroup, parameterGroupCollection, deletedObjects);
					}
				}

				// Stage history is removed only for the keys of the segment that were actually
				// removed from the master group.
				if (instanceGroup?.SupportsStages == true && deletedChildGroupObjectPks.TryGetValue(masterGroupID, out var removedObjectPks))
				{
					DeleteQueryBuilder query = new ObjectStagesGateway(groupsGateway).BuildDeleteStagesHistoryQuery(instanceGroup.Key.Id, removedObjectPks);
					batch.AddQuery(query);
				}
			}

			// Every query queued across all segments runs in this one call, and its return value
			// becomes the method's result.
			int result = batch.Execute("EmptyRecycleBin");

			// The cache actions run in the order they were added.
			actions.ForEach(action => action());

			if (buildersContext != null)
			{
				// Each group's extended-parameter builder runs once, even if several segments
				// added keys to it.
				foreach (int id in groupPkSet)
				{
					buildersContext.TryExecuteBuilder<ExtParamObjectDeleteQueriesBuilder>(id);
				}
			}
			
			return result;
		}
	}
}

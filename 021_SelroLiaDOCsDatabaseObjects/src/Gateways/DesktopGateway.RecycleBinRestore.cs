/*
 * Restores objects of a packet from the recycle bin and returns the restored objects grouped by
 * parameter group. For each requested group it collects the object ids, drops duplicates or adds
 * deleted children if asked, and then walks every group of that group's tree once per segment of
 * ids. In that walk it reactivates table rows, dependent one-to-one and one-to-many tables, and
 * link records, passing object ids and their latest changelist ids from earlier groups to later
 * ones through per-segment dictionaries. Per-group queries run at once, flag resets pile up in one
 * shared batch that runs after the loop, and cache removals are queued and invoked in the finally
 * block. Only when that final batch succeeds are the result list built and the data log written,
 * after which object instances are restored.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.IO;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Security.Principal;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.ChangingData;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Database.Terms;
	using SelroLia.DOCs.DatabaseObjects.Cache;
	using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
	using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
	using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Restore;
	using SelroLia.DOCs.NLog.Extensions;

	public partial class DesktopGateway : DesktopBaseGateway
	{
		#region restore

		/// <summary>
		/// Returns the list built by MakeObjectsList from groupWithIdentifiers, and throws a
		/// VersionError fault when a non-empty final batch affects no rows. A non-null comment
		/// creates one changelist for the whole call, and skipLinks makes link groups be skipped. A
		/// caller-supplied restoreBatch receives the deferred queries and is executed here, not by
		/// the caller.
		/// </summary>
		public List<GroupObjects<ReferenceDataObject>> RestoreRecycleBin(PacketOperationInfo info, bool skipLinks, string comment,
			RestoreDuplicatesMode restoreDuplicatesMode, SelroLia.DOCs.Database.Batch restoreBatch = null, bool restoreRemarksOfObjects = true)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(this);
			var accessGateway = new AccessGateway(this);
			var restoredObjects = new List<GroupObjects<ReferenceDataObject>>();
			// Collects the keys of restored objects through ReadMasterKeys and
			// RestoreNotDesktopObjects, and is later turned into the returned list.
			var groupWithIdentifiers = new ParameterGroupsWithIdentifiers<int>();
			// Zero means no changelist has been created yet. It is created lazily and later tells
			// the code whether changelist rows must be written and whether an unused changelist
			// must be deleted.
			var changeListId = 0;
			// Sum of rows affected by the restore queries. In the finally block a zero here with a
			// created changelist deletes that changelist.
			var restored = 0;
			// Object descriptions per requested group, read before any change so the data log can
			// describe what was restored.
			var masterKeysByGroup = new Dictionary<int, List<ReferenceDataObject>>();
			// Deferred cache removals, invoked in the finally block after the database work, so
			// they also run when an exception leaves the loop.
			var actionList = new List<Action>(16);
			var restoreDuplicatesFromRecycleService = new RestoreDuplicatesFromRecycleService(this);
			// Duplicates are looked up only for Rename and DoNotRestore. In any other mode the
			// list is empty, so duplicateInfo below is always null.
			var duplicateInfos = restoreDuplicatesMode is RestoreDuplicatesMode.Rename or RestoreDuplicatesMode.DoNotRestore
				? restoreDuplicatesFromRecycleService.GetDuplicateObjectsForRecycleRestore(info)
				: [];

			// The session is disposed at method exit, so it spans the final batch and the instance
			// restore as well as the loop.
			using var dbSession = new DatabaseSession(this.Database);

			restoreBatch ??= new SelroLia.DOCs.Database.Batch(this.Database);
			try
			{
				foreach (var restoreGroupId in info.GetParameterGroups())
				{
					// A hash set removes repeated ids and makes the removals below cheap.
					var restoreObjectIds = info.GetGroupObjects(restoreGroupId, true).ToHashSet();
					// Null when the requested group has no duplicate entry.
					var duplicateInfo = duplicateInfos.Find(d => d.GroupObjects.GroupId == restoreGroupId);

					// The whole tree of the requested group is loaded once. It serves both to find
					// the group itself and as the list of groups walked for every segment.
					var allGroups = parameterGroupsGateway.GetParameterGroupTree(restoreGroupId, LoadChildParameterGroupsMode.All, false);
					// A requested group missing from its own tree throws an
					// InvalidOperationException whose message is the parameter name.
					var parameterGroup = allGroups.Find(restoreGroupId)
						?? throw new InvalidOperationException(nameof(restoreGroupId));

					// In DoNotRestore mode the duplicated objects are removed from the set, so
					// they stay in the recycle bin.
					if (restoreDuplicatesMode == RestoreDuplicatesMode.DoNotRestore && duplicateInfo != null)
					{
						foreach (var duplicatedObjectId in duplicateInfo.GroupObjects.Objects.Select(x => x.Key.Id))
						{
							restoreObjectIds.Remove(duplicatedObjectId);
						}
					}

					// Deleted child objects are added after the duplicate removal, so they are not
					// filtered by it.
					if (info.NeedRestoreChildren(restoreGroupId))
					{
						restoreObjectIds.AddRange(this.GetRecursionChildObjectIds(parameterGroup, info.GetGroupObjects(restoreGroupId, false),
							DeletedLoadSettings.DeletedOnly));
					}

					// Descriptions are read before the restore. A null result leaves the group out
					// of the data log.
					var objectsDescriptions = this.ReadObjectsDescriptions(restoreGroupId, restoreObjectIds);
					if (objectsDescriptions != null)
					{
						// Dictionary.Add throws if GetParameterGroups yields the same group id
						// twice.
						masterKeysByGroup.Add(restoreGroupId, objectsDescriptions);
					}

					if (changeListId == 0 && comment is not null)
					{
						// Only the first requested group creates the changelist, since
						// changeListId is then non-zero.
						changeListId = this.BuildAddChangelistQuery(comment, parameterGroupsGateway).ExecuteInt();
					}

					// Ids are processed in segments of at most MaxRowsPerInsert, and the full walk
					// over allGroups below is repeated for each segment.
					foreach (var objectIdsSegment in restoreObjectIds.SplitBySegments(
						this.Database.Features.MaxRowsPerInsert))
					{
						// Объекты, которые удаленны вместе с справочником попадают в таблицу связей, т.к. становятся зависимыми
						// от удалённого объекта. При этом dlid таких записей проставляется так же как у объекта, который зависит
						// от этих записей. При восстановлении объекта таблица связей никак не восстанавливается, т.к. привязанные
						// записи всё равно уже находятся в таблице связей. Однако если ссылающийся на справочник объект восстанавливается
						// первым, а привязанный более связанный объект остался удалённым, то происходит фиксирование связей в дате на момент
						// последнего изменения (т.к. объект удалённый не попадал в CatalogObject). Ниже сделанно так, чтобы при восстановлении
						// связанных таблиц и при восстановлении их ссылок в CatalogObject объекты фиксировались.
						var masterKeysByGroupInternal = new Dictionary<int, List<int>>();
						// All four maps are rebuilt for every segment. This one maps a one-to-many
						// table group id to its child object ids, each with the changelist id
						// inherited from its parent object.
						var tablesOneToManyObjectChangelistIds = new Dictionary<int, Dictionary<int, int>>();
						// A flat map from object id to the latest changelist id of that object in
						// the requested group; one-to-many tables look up their parent object
						// here.
						var tablesOneToOneLinkedObjectsIds = new Dictionary<int, int>();
						// Maps a group id to its objects' latest changelist ids. Link groups use
						// it to pick links that were deleted after the object's last change.
						var tablesOneToOneObjectChangelistIds = new Dictionary<int, Dictionary<int, int>>();
						// Order matters: a dependent table or link finds keys only if its master
						// group was handled earlier in this same walk.
						foreach (var group in allGroups)
						{
							if (group.ActivityStatus != GroupActivityStatus.Normal)
							{
								continue;
							}

							if (group.GroupType == ParameterGroupType.HierarchyTable)
							{
								continue;
							}

							if (group.LinkType == LinkType.SearchQuery)
							{
								continue;
							}

							// Нельзя выполнять пропуск, если таблица, на которую есть ссылка из объектов, не восстанавливается
							if (!group.IsTable && (!group.IsLink || skipLinks))
							{
								// Groups that are neither tables nor links are skipped, and link
								// groups are skipped too when skipLinks is set.
								continue;
							}

							var groupId = group.Key.Id;

							// In Rename mode the duplicates of the requested group are renamed at
							// once, before their rows are reactivated below.
							if (restoreDuplicatesMode == RestoreDuplicatesMode.Rename && groupId == restoreGroupId
								&& duplicateInfo != null && duplicateInfo.CanRestoreWithRename)
							{
								restoreDuplicatesFromRecycleService.CreateUpdateParamQueries(parameterGroupsGateway, group, duplicateInfo)
									.Execute();
							}

							// Перенести удаленные примечания, объект которых не был перенесен из корзины.
							if (restoreRemarksOfObjects && group is { IsTable: true, GroupType: ParameterGroupType.Table })
							{
								// Runs for every plain Table group in each segment, and each time
								// passes the whole id set rather than the current segment.
								RestoreRemarksFromRecycleBin.Restore(
									this,
									parameterGroupsGateway,
									group,
									restoreObjectIds,
									comment,
									restoreBatch);
							}

							// Filled by at most one of the three branches below. If both stay
							// empty, the group is skipped further down.
							List<int> objectKeys = [];
							List<int> changelistIds = [];
							// The requested group itself: only objects the user may restore are
							// taken from the current segment.
							if (group.IsTable && groupId == restoreGroupId)
							{
								var allowedObjects = accessGateway.GetAllowedObjects(
									AccessCommandId.Restore,
									group,
									objectIdsSegment,
									0,
									AccessTypeID.Object);
								// With no allowed object, the group is skipped for this segment.
								if (allowedObjects.IsNullOrEmpty())
								{
									continue;
								}

								objectKeys.AddRange(allowedObjects.Select(allowedObject => allowedObject.ObjectId));
								var masterGroup = group;
								// For a one-to-many requested group, desktop and recycle-bin
								// support are judged on its master group.
								if (group.GroupType == ParameterGroupType.TableOneToMany)
								{
									masterGroup = parameterGroupsGateway.GetMasterGroup(group);
								}

								#region inv
								// For hierarchical groups the parents of the objects and the
								// objects themselves are dropped from the child cache. The manager
								// is told at once, while the cache removal waits in actionList.
								if (ChildObjectsCache.Enabled && group.HierarchyType != ParameterGroupHierarchyType.None)
								{
									var objectIds =
										ObjectsCacheReader.GetParentIdsForRestore(new ReferenceGateway(parameterGroupsGateway, group), objectKeys, null);

									// Кроме того нужно учитывать и сами объекты.
									objectIds.AddRange(objectKeys);

									actionList.Add(() =>
									{
										ChildObjectsCache.RemoveObjectsFromCache(groupId, objectIds);
									});
									CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(this.Database, groupId, objectIds);
								}
								#endregion

								// With desktop support, objects that have no versions take this
								// path; without it, the master's recycle-bin support decides.
								// Those objects are restored by RestoreNotDesktopObjects, and the
								// rest of the work for this group is skipped.
								if (masterGroup.SupportsDesktop ? this.IsDeletedObjectsWithoutVersions(group, objectKeys) : masterGroup.SupportsRecycleBin)
								{
									restored += this.RestoreNotDesktopObjects(groupWithIdentifiers, group, objectKeys);
									continue;
								}

								if (group.GroupType != ParameterGroupType.Table)
								{
									// A requested group that is not a plain Table ends the whole
									// walk over allGroups for this segment, so no later group is
									// handled for these ids.
									break;
								}

								if (!group.SupportsDesktop)
								{
									continue;
								}

								// Records the keys so that dependent tables and link groups later
								// in the walk can find them.
								masterKeysByGroupInternal.TryAdd(restoreGroupId, objectKeys);
								if (!tablesOneToOneObjectChangelistIds.ContainsKey(restoreGroupId))
								{
									// For each object it selects the highest changelist id
									// recorded for this group in ChangelistObjects. Example: an
									// object with changelists 12, 30 and 40 gets 40.
									var selectQuery = SelectQueryBuilder
										.Create(SystemTables.ChangelistObjects, this.Database)
										.AddField(Fields.ChangelistObjects.ObjectID)
										.AddField(this.SysFunc.Max(this.Field(Fields.ChangelistObjects.ChangelistID)))
										.WithTerm(Fields.ChangelistObjects.GroupID, OperationType.Equal, restoreGroupId)
										.WithOneOfTerm(Fields.ChangelistObjects.ObjectID, objectKeys)
										.AddGroup(Fields.ChangelistObjects.ObjectID);
									var objectsChangelists = new Dictionary<int, int>();
									using (var dbReader = selectQuery.ExecuteReader())
									{
										while (dbReader.Read())
										{
											var objectId = dbReader.GetInt32(0);
											var changelistId = dbReader.GetInt32(1);
											// GROUP BY yields one row per object; TryAdd keeps the
											// first value for any repeated id in both maps.
											if (objectsChangelists.TryAdd(objectId, changelistId))
											{
												tablesOneToOneLinkedObjectsIds.Add(objectId, changelistId);
											}
										}
									}

									tablesOneToOneObjectChangelistIds.Add(restoreGroupId, objectsChangelists);
								}

								// For a complex hierarchy, deleted tree-table rows are undeleted
								// in four queued updates. They cover an active row whose object
								// and parent are both restored; a restored parent with a live,
								// active child; a restored child with a live, active parent; and
								// an inactive row whose parent has rows that are not deleted but
								// none active.
								if (group.HierarchyType == ParameterGroupHierarchyType.Complex)
								{
									// Only the first hierarchy table in the tree is used; with
									// none, no tree rows are touched.
									var treeGroup = allGroups.FirstOrDefault(g => g.GroupType == ParameterGroupType.HierarchyTable);
									if (treeGroup != null)
									{
										restoreBatch.AddQuery(
											UpdateQueryBuilder
												.Create(treeGroup, this.Database)
												.SetFieldValue(SystemFields.Deleted, 0)
												.WithTerm(SystemFields.Deleted, OperationType.Equal, 1)
												.WithTerm(SystemFields.ActivityState, OperationType.Equal, 1)
												.WithOneOfTerm(SystemFields.ObjectID, objectKeys)
												.WithOneOfTerm(SystemFields.ParentObjectID, objectKeys));
										var selectSubQuery = SelectQueryBuilder
											.Create(group, this.Database)
											.AddField(SystemFields.ObjectID)
											.WithTerm(SystemFields.ActivityState, OperationType.Equal, 1)
											.WithTerm(SystemFields.Deleted, OperationType.Equal, 0);
										restoreBatch.AddQuery(
											UpdateQueryBuilder
												.Create(treeGroup, this.Database)
												.SetFieldValue(SystemFields.Deleted, 0)
												.WithTerm(SystemFields.Deleted, OperationType.Equal, 1)
												.WithTerm(SystemFields.ActivityState, OperationType.Equal, 1)
												.WithOneOfTerm(SystemFields.ParentObjectID, objectKeys)
												.WithOneOfTerm(SystemFields.ObjectID, selectSubQuery));
										restoreBatch.AddQuery(
											UpdateQueryBuilder
												.Create(treeGroup, this.Database)
												.SetFieldValue(SystemFields.Deleted, 0)
												.WithTerm(SystemFields.Deleted, OperationType.Equal, 1)
												.WithTerm(SystemFields.ActivityState, OperationType.Equal, 1)
												.WithOneOfTerm(SystemFields.ObjectID, objectKeys)
												.WithOneOfTerm(SystemFields.ParentObjectID, selectSubQuery));
										// Selects objects that have non-deleted rows but no active
										// one, because the maximum ActivityState over their rows
										// is 0.
										var notActualObjectsQuery = SelectQueryBuilder.Create(group, this.Database);
										notActualObjectsQuery
											.AddField(SystemFields.ObjectID)
											.WithTerm(SystemFields.Deleted, OperationType.Equal, 0)
											.AddGroup(SystemFields.ObjectID)
											.Having.AddTerm(this.SysFunc.Max(this.Field(SystemFields.ActivityState)), OperationType.Equal, 0);
										restoreBatch.AddQuery(
											UpdateQueryBuilder
												.Create(treeGroup, this.Database)
												.SetFieldValue(SystemFields.Deleted, 0)
												.WithTerm(SystemFields.Deleted, OperationType.Equal, 1)
												.WithTerm(SystemFields.ActivityState, OperationType.Equal, 0)
												.WithOneOfTerm(SystemFields.ObjectID, objectKeys)
												.WithOneOfTerm(SystemFields.ParentObjectID, notActualObjectsQuery));
									}
								}
							}
							else if (group.IsTable && masterKeysByGroupInternal.TryGetValue(group.MasterGroupId, out var keyList))
							{
								// A table whose master group recorded keys earlier in this
								// segment, such as a one-to-one or one-to-many table of the
								// restored objects.
								var masterGroup = parameterGroupsGateway.GetParameterGroup(group.MasterGroupId, true);
								// A missing master or an empty key list leaves objectKeys empty,
								// so the group is skipped below.
								if (masterGroup != null && keyList.Count > 0)
								{
									var masterGroupId = masterGroup.Key.Id;
									tablesOneToOneObjectChangelistIds.TryGetValue(masterGroup.Key.Id, out var tablesOneToOneLinkedObjectsChangelistIds);
									// The master table is joined to this table on object id, with
									// GroupObjectID used for one-to-many tables, and on TreeID and
									// ObjectVersion. Only dependent rows of the same master
									// version are found.
									var selectQuery = SelectQueryBuilder.Create(this.Table(masterGroup, true), this.Database);
									selectQuery.Distinct = true;
									var groupJoin = selectQuery
										.AddJoin(this.Table(group, true), JoinType.Inner)
										.JoinWithNoLock();
									groupJoin.On.AddTerm(masterGroup, SystemFields.ObjectID, OperationType.Equal, group, group.GroupType == ParameterGroupType.TableOneToMany ? SystemFields.GroupObjectID : SystemFields.ObjectID);
									groupJoin.On.AddTerm(masterGroup, SystemFields.TreeID, OperationType.Equal, group, SystemFields.TreeID);
									groupJoin.On.AddTerm(masterGroup, SystemFields.ObjectVersion, OperationType.Equal, group, SystemFields.ObjectVersion);
									// The column order fixes the reader ordinals used below: 0 is
									// the changelist id, 1 the object id, and 2, for one-to-many
									// tables only, the master object id.
									selectQuery
										.AddField(group, SystemFields.ChangeListID)
										.AddField(group, SystemFields.ObjectID);
									if (group.GroupType == ParameterGroupType.TableOneToMany)
									{
										selectQuery.AddField(masterGroup, SystemFields.ObjectID);
									}
									selectQuery
										.WithOneOfTerm(masterGroup, SystemFields.ObjectID, keyList)
										.WithTerm(masterGroup, SystemFields.ActivityState, OperationType.NotEqual, 0);
									using (var dbReader = selectQuery.ExecuteReader())
									{
										while (dbReader.Read())
										{
											// These changelist ids select the rows reactivated by
											// the update for non-requested groups further down.
											changelistIds.Add(dbReader.GetInt32(0));
											var objectId = dbReader.GetInt32(1);
											objectKeys.Add(objectId);
											if (group.GroupType == ParameterGroupType.TableOneToMany)
											{
												var parentObjectId = dbReader.GetInt32(2);
												// The child inherits its parent's changelist in the
												// master's one-to-one map, so links keyed on the
												// child can also be restored by changelist.
												if (tablesOneToOneLinkedObjectsChangelistIds?.TryGetValue(parentObjectId, out var chid) == true
													&& !tablesOneToOneLinkedObjectsChangelistIds.ContainsKey(objectId))
												{
													tablesOneToOneLinkedObjectsChangelistIds.Add(objectId, chid);
												}

												// The per-group child map is created lazily on the
												// first row.
												if (!tablesOneToManyObjectChangelistIds.TryGetValue(groupId, out var objectChilds))
												{
													objectChilds = [];
													tablesOneToManyObjectChangelistIds.Add(groupId, objectChilds);
												}

												// The parent's changelist comes from the flat map
												// or, for a nested one-to-many table, from the
												// master's own child map. Example: parent 10 with
												// changelist 55 gives child 101 the value 55. If
												// neither map holds the parent, an exception aborts
												// the restore.
												if (tablesOneToOneLinkedObjectsIds.TryGetValue(parentObjectId, out var chig))
												{
													objectChilds.Add(objectId, chig);
												}
												else
												{
													if (tablesOneToManyObjectChangelistIds.TryGetValue(masterGroupId, out var chigls) && chigls.TryGetValue(parentObjectId, out chig))
													{
														objectChilds.Add(objectId, chig);
													}
													else
													{
														throw new InvalidOperationException(nameof(tablesOneToManyObjectChangelistIds));
													}
												}
											}
										}
									}

									// Registers the found rows as keys of this group, so deeper
									// tables and link groups can use them.
									if (!objectKeys.IsNullOrEmpty() && !masterKeysByGroupInternal.ContainsKey(groupId))
									{
										masterKeysByGroupInternal.Add(groupId, objectKeys);
									}
								}
							}
							else if (group.IsLink)
							{
								// Link restore queries are collected per link group and run
								// together at the end of this branch.
								var mapLinks = new SelroLia.DOCs.Database.Batch(this.Database);
								// OneToMany links are kept in the CrossLinks system table; other
								// link types keep rows in the link group's own table.
								var linkFolder = group.LinkType == LinkType.OneToMany;
								// Index 0 handles the master side of the link and index 1 the
								// slave side; a side is skipped when its group restored no keys in
								// this segment.
								var groupIds = new [] { group.MasterGroupId, group.SlaveGroupId };
								for (var index = 0; index < 2; index++)
								{
									var groupKey = groupIds[index];
									if (masterKeysByGroupInternal.TryGetValue(groupKey, out keyList) && keyList.Count > 0)
									{
										// Keys from the requested group come with their latest
										// changelists here; keys from one-to-many tables are
										// handled in the else branch below.
										if (tablesOneToOneObjectChangelistIds.TryGetValue(groupKey, out var objectChangelistIds))
										{
											if (linkFolder)
											{
												// A local copy is captured by the deferred cache
												// removal.
												var folderKeys = keyList;
												actionList.Add(() => { ChildObjectsCache.RemoveObjectsFromCache(group.MasterGroupId, folderKeys); });
												
												CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(this.Database, group.MasterGroupId, keyList);
												
												// Finds each distinct slave group that has deleted
												// cross links from this master group under this
												// link.
												var selectQuery = SelectQueryBuilder
													.Create(SystemTables.CrossLinks, this.Database)
													.AddField(Fields.CrossLinks.SlaveGroupID)
													.WithTerm(Fields.CrossLinks.LinkID, OperationType.Equal, groupId)
													.WithTerm(Fields.CrossLinks.MasterGroupID, OperationType.Equal, group.MasterGroupId)
													.WithTerm(Fields.CrossLinks.DeleteChangeListID, OperationType.NotEqual, 0);
												selectQuery.Distinct = true;
												var selectQueries = new List<SelectQueryBuilder>();
												using (var dbReader = selectQuery.ExecuteReader())
												{
													while (dbReader.Read())
													{
														if (!dbReader.IsDBNull(0))
														{
															var slaveGroupId = dbReader.GetInt32(0);
															var masterGroup = parameterGroupsGateway.GetParameterGroup(slaveGroupId, true);
															if (masterGroup != null)
															{
																// Only links to slave objects that are active and
																// not deleted are restored.
																var selectSubQuery = SelectQueryBuilder
																	.Create(masterGroup, this.Database)
																	.AddField(SystemFields.ObjectID)
																	.WithTerm(SystemFields.ActivityState, OperationType.NotEqual, 0)
																	.WithTerm(SystemFields.Deleted, OperationType.Equal, 0);
																selectSubQuery.Distinct = true;
																var selectLinkQuery = SelectQueryBuilder
																	.Create(SystemTables.CrossLinks, this.Database)
																	.WithTerm(Fields.CrossLinks.LinkID, OperationType.Equal, groupId)
																	.WithTerm(Fields.CrossLinks.MasterGroupID, OperationType.Equal, group.MasterGroupId)
																	.WithTerm(Fields.CrossLinks.SlaveGroupID, OperationType.Equal, slaveGroupId)
																	.WithTerm(Fields.CrossLinks.DeleteChangeListID, OperationType.NotEqual, 0)
																	.WithOneOfTerm(Fields.CrossLinks.SlaveID, selectSubQuery);
																// Adds, OR-ed together, one block per restored key:
																// MasterID equals the key and the link's delete
																// changelist is later than the key's latest
																// changelist. Example: object 7 with changelist 40
																// matches a link deleted in 45 but not one deleted
																// in 30. Keys without a changelist add no block.
																var mapLinksBlock = selectLinkQuery.Where.AddBlock(LogicalOperatorType.Or);
																foreach (var id in keyList)
																{
																	if (objectChangelistIds.TryGetValue(id, out var changelistId))
																	{
																		var termBlock = mapLinksBlock.AddBlock(LogicalOperatorType.And);
																		termBlock.AddTerm(Fields.CrossLinks.MasterID, OperationType.Equal, id);
																		termBlock.AddTerm(Fields.CrossLinks.DeleteChangeListID, OperationType.GreaterThan, changelistId);
																	}
																}

																selectQueries.Add(selectLinkQuery);
																// Clears the delete changelist and both client view
																// ids under the same filter as the select above.
																var updateQuery = UpdateQueryBuilder
																	.Create(SystemTables.CrossLinks, this.Database)
																	.SetFieldValue(Fields.CrossLinks.AddedClientViewID, 0)
																	.SetFieldValue(Fields.CrossLinks.DeletedClientViewID, 0)
																	.SetFieldValue(Fields.CrossLinks.DeleteChangeListID, 0)
																	.WithTerm(Fields.CrossLinks.LinkID, OperationType.Equal, groupId)
																	.WithTerm(Fields.CrossLinks.MasterGroupID, OperationType.Equal, group.MasterGroupId)
																	.WithTerm(Fields.CrossLinks.SlaveGroupID, OperationType.Equal, slaveGroupId)
																	.WithTerm(Fields.CrossLinks.DeleteChangeListID, OperationType.NotEqual, 0)
																	.WithOneOfTerm(Fields.CrossLinks.SlaveID, selectSubQuery);
																var mapFieldsBlock = updateQuery.Where.AddBlock(LogicalOperatorType.Or);
																foreach (var id in keyList)
																{
																	if (objectChangelistIds.TryGetValue(id, out var changelistId))
																	{
																		var termBlock = mapFieldsBlock.AddBlock(LogicalOperatorType.And);
																		termBlock.AddTerm(Fields.CrossLinks.MasterID, OperationType.Equal, id);
																		termBlock.AddTerm(Fields.CrossLinks.DeleteChangeListID, OperationType.GreaterThan, changelistId);
																	}
																}

																mapLinks.AddQuery(updateQuery);
															}
														}
													}
												}

												// The selects run after the reader is closed and
												// before mapLinks is executed, so they load the
												// links while they are still marked deleted.
												selectQueries.ForEach(sql =>
												{
													var links = ReferenceSimpleObjectsLoader.LoadSimpleAnyLinks(sql);
													LinkInheritedAccessHelper.BatchAddInsertLinksQuery(mapLinks, this.Database, links, !group.DoubleDirectionLink || group.MasterGroupId != group.SlaveGroupId);
												});
											}
											else
											{
												// The opposite side's group gives the live, active
												// objects. At index 0 it is matched on MasterID and
												// at index 1 on ParentObjectId.
												var masterParameterGroup = parameterGroupsGateway.GetParameterGroup(index == 0 ? group.SlaveGroupId : group.MasterGroupId, true);
												if (masterParameterGroup != null)
												{
													var selectQuery = SelectQueryBuilder
														.Create(masterParameterGroup, this.Database)
														.AddField(SystemFields.ObjectID)
														.WithTerm(SystemFields.ActivityState, OperationType.NotEqual, 0)
														.WithTerm(SystemFields.Deleted, OperationType.Equal, 0);
													selectQuery.Distinct = true;
													var selectLinkQuery = SelectQueryBuilder
														.Create(group, this.Database)
														.WithTerm(LinkSystemFields.DeletedChangelistID, OperationType.NotEqual, 0)
														.WithOneOfTerm(index == 0 ? LinkSystemFields.MasterID : LinkSystemFields.ParentObjectId, selectQuery);
													// The same key and changelist restriction is applied
													// to the select and to the update, so the loaded
													// links and the cleared links match.
													this.AddRestoreRecycledLinkTerms(selectLinkQuery, group, index, keyList, objectChangelistIds);
													var recordset = ReferenceSimpleObjectsLoader.LoadSimpleLinks(this.Database, groupId, selectLinkQuery);
													// The insert queries go into mapLinks ahead of the
													// update, while in the cross-link branch the updates
													// come first.
													LinkInheritedAccessHelper.BatchAddInsertLinksQuery(mapLinks, this.Database, recordset, false);
													var updateQuery = UpdateQueryBuilder
														.Create(group, this.Database)
														.SetFieldValue(LinkSystemFields.AddedClientViewID, 0)
														.SetFieldValue(LinkSystemFields.DeletedClientViewID, 0)
														.SetFieldValue(LinkSystemFields.DeletedChangelistID, 0)
														.WithTerm(LinkSystemFields.DeletedChangelistID, OperationType.NotEqual, 0)
														.WithOneOfTerm(index == 0 ? LinkSystemFields.MasterID : LinkSystemFields.ParentObjectId, selectQuery);
													this.AddRestoreRecycledLinkTerms(updateQuery, group, index, keyList, objectChangelistIds);
													mapLinks.AddQuery(updateQuery);
												}
											}
										}
										else if (tablesOneToManyObjectChangelistIds.TryGetValue(groupKey, out var keyList2))
										{
											// For one-to-many keys, links are restored whose
											// parent is one of the child objects and whose delete
											// changelist is one of the inherited changelists.
											// Example: children 101 and 102 mapped to 55 restore
											// their links deleted in changelist 55.
											var keysObjectList = keyList2.Keys;
											var keysChangeListIdsList = keyList2.Values.Distinct();
											SelroLia.DOCs.Database.Query query;
											if (linkFolder)
											{
												query = UpdateQueryBuilder.Create(SystemTables.CrossLinks, this.Database)
													.SetFieldValue(Fields.CrossLinks.DeleteChangeListID, 0)
													.WithTerm(Fields.CrossLinks.LinkID, OperationType.Equal, groupId)
													.WithTerm(Fields.CrossLinks.MasterGroupID, OperationType.Equal, groupKey)
													.WithOneOfTerm(Fields.CrossLinks.MasterID, keysObjectList)
													.WithOneOfTerm(Fields.CrossLinks.DeleteChangeListID, keysChangeListIdsList);
											}
											else
											{
												query = UpdateQueryBuilder.Create(group, this.Database)
													.SetFieldValue(LinkSystemFields.DeletedChangelistID, 0)
													.WithOneOfTerm(LinkSystemFields.ParentObjectId, keysObjectList)
													.WithOneOfTerm(LinkSystemFields.DeletedChangelistID, keysChangeListIdsList);
											}

											mapLinks.AddQuery(query);
										}
									}
								}

								// The batch runs only if at least one query was added for either
								// side.
								if (!mapLinks.IsEmpty)
								{
									mapLinks.Execute("RESTORE_LINK");
								}
							}

							#region inv
							// With no keys found by any branch, nothing more is done for this
							// group.
							if (objectKeys.Count == 0)
							{
								continue;
							}

							// Unlike restoreBatch, this batch runs before the next group is
							// handled.
							var restoreBatchInternal = new SelroLia.DOCs.Database.Batch(this.Database);

							if (groupId == restoreGroupId)
							{
								// A copy of the keys is captured by the deferred cache removal.
								var forAllCacheObjectIds = new List<int>(objectKeys);
								actionList.Add(() => { ChildObjectsCache.RemoveObjectsFromCache(groupId, forAllCacheObjectIds); });
								
								CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(
									this.Database,
									group.MasterGroupId,
									objectKeys);

								// Self-join under the alias suffix "_prev": for each object it
								// takes the SourceVersion of a deleted, active row. The update
								// then activates the non-deleted row with that version and sets
								// flag 1 in SlaveLinkCount, which the reset further down removes.
								var suffix = this.Alias(group) + "_prev";
								var selectQuery = SelectQueryBuilder
									.Create(this.Table(group, suffix), this.Database)
									.AddField(suffix, SystemFields.SourceVersion)
									.WithTerm(suffix, SystemFields.Deleted, OperationType.NotEqual, 0)
									.WithTerm(suffix, SystemFields.ActivityState, OperationType.NotEqual, 0)
									.WithTerm(suffix, SystemFields.ObjectID, OperationType.Equal, this.Table(group), SystemFields.ObjectID);
								selectQuery.Top = 1;
								var updateQuery = UpdateQueryBuilder
									.Create(group, this.Database)
									.SetFieldValue(SystemFields.ActivityState, 1)
									.AddFieldFlag(SystemFields.SlaveLinkCount, 1)
									.WithOneOfTerm(SystemFields.ObjectID, objectKeys)
									.WithTerm(SystemFields.Deleted, OperationType.Equal, 0)
									.WithOneOfTerm(SystemFields.ObjectVersion, selectQuery);
								restoreBatchInternal.AddQuery(updateQuery);
								// Changelist rows are written only when a changelist exists.
								// Deleted is -1, and SourceVersion is the version of the deleted
								// row, found through the same self-join. This must run before the
								// delete below, because it needs the deleted rows.
								if (changeListId != 0)
								{
									selectQuery = SelectQueryBuilder
										.Create(group, suffix, this.Database)
										.AddField(suffix, SystemFields.ObjectVersion)
										.WithTerm(suffix, SystemFields.Deleted, OperationType.NotEqual, 0)
										.WithTerm(suffix, SystemFields.ActivityState, OperationType.NotEqual, 0)
										.WithTerm(suffix, SystemFields.ObjectID, OperationType.Equal, this.Table(group), SystemFields.ObjectID);
									selectQuery.Top = 1;
									var insertQuery = InsertSelectQueryBuilder
										.Create(this.Table<SystemTables>(SystemTables.ChangelistObjects), this.Table(group), this.Database)
										.SetFieldValue(Fields.ChangelistObjects.ChangelistID, changeListId.ToString())
										.SetFieldValue(Fields.ChangelistObjects.GroupID, restoreGroupId.ToString())
										.SetFieldValue(Fields.ChangelistObjects.ObjectID, SystemFields.ObjectID)
										.SetFieldValue(Fields.ChangelistObjects.ObjectVersion, SystemFields.ObjectVersion)
										.SetFieldValue(Fields.ChangelistObjects.Deleted, "-1")
										.AddInsertField(this.Field(Fields.ChangelistObjects.SourceVersion));
									insertQuery.Select.AddFieldQuery(selectQuery);
									insertQuery.Select.WithOneOfTerm(SystemFields.ObjectID, objectKeys);
									insertQuery.Select.WithTerm(SystemFields.ActivityState, OperationType.NotEqual, 0);
									insertQuery.Select.WithTerm(SystemFields.Deleted, OperationType.Equal, 0);
									insertQuery.Select.Where.AddOneOfExistsTerm(selectQuery);
									restoreBatchInternal.AddQuery(insertQuery);
								}

								// The deleted rows of the restored objects are removed last, after
								// the two queries above have read them.
								var deleteQuery = DeleteQueryBuilder
									.Create(group, this.Database)
									.WithTerm(SystemFields.Deleted, OperationType.NotEqual, 0)
									.WithOneOfTerm(SystemFields.ObjectID, objectKeys);
								restoreBatchInternal.AddQuery(deleteQuery);
							}
							else if (changelistIds.Count > 0)
							{
								// Dependent tables reactivate their rows by the collected
								// changelist ids and clear flag 1 in SlaveLinkCount.
								var updateQuery = UpdateQueryBuilder
									.Create(group, this.Database)
									.SetFieldValue(SystemFields.ActivityState, 1)
									.RemoveFieldFlag(SystemFields.SlaveLinkCount, 1)
									.WithOneOfTerm(SystemFields.ChangeListID, changelistIds)
									.WithTerm(SystemFields.Deleted, OperationType.Equal, 0);
								restoreBatchInternal.AddQuery(updateQuery);
							}

							// When no rows are affected, only a warning is logged and the restore
							// goes on.
							var rowsAffected = restoreBatchInternal.Execute("RO");
							if (rowsAffected == 0)
							{
								NLogHelper.Log.Warn(ServerResources.Strings.Texts.NotModifiedDbDataDuringRestoringFromRecycleBin);
							}
							else
							{
								restored += rowsAffected;
							}

							if (groupId == restoreGroupId)
							{
								// The reset of flag 1 is deferred to restoreBatch, so it runs only
								// after every group has been handled.
								var resetQuery = UpdateQueryBuilder
									.Create(group, this.Database)
									.RemoveFieldFlag(SystemFields.SlaveLinkCount, 1)
									.WithTerm(SystemFields.Deleted, OperationType.Equal, 0)
									.WithTerm(SystemFields.ActivityState, OperationType.NotEqual, 0)
									.WithOneOfTerm(SystemFields.ObjectID, objectKeys);
								restoreBatch.AddQuery(resetQuery);
								// The restored keys of the requested group are added to the
								// result.
								this.ReadMasterKeys(groupWithIdentifiers, group, objectKeys);
							}

							#endregion
						}
					}
				}
			}
			finally
			{
				// A changelist that restored nothing is deleted, also when an exception is
				// propagating.
				if (changeListId != 0 && restored == 0)
				{
					DeleteQueryBuilder.Create(SystemTables.Changelists, this.Database)
						.WithTerm(Fields.Changelists.PK, OperationType.Equal, changeListId)
						.ExecuteNonQuery();
				}

				// The cache removals run whether or not the loop succeeded.
				actionList.ForEach(action => action.Invoke());
				
			}

			// An empty batch counts as success; a non-empty one must affect at least one row. This
			// runs only when the loop ended without an exception.
			if (restoreBatch.IsEmpty || restoreBatch.Execute("RestoreRecycleBin") > 0)
			{
				restoredObjects = this.MakeObjectsList(groupWithIdentifiers, info.LoadParametersMap);

				var dataLogWriteObjectsGateway = new DataLogWriteObjectsGateway(this);
				// The log is written from the descriptions read before the restore.
				dataLogWriteObjectsGateway.LogRestoreFromRecycleBin(masterKeysByGroup);
			}
			else
			{
				throw Fault.Build(FaultType.VersionError);
			}

			// восстановление экземпляров
			foreach (var restoreGroupId in info.GetParameterGroups())
			{
				// Instances are restored after the main restore for groups that support them. They
				// get the requested ids as returned by GetGroupObjects, without the duplicate
				// removal or access filtering used above.
				var parameterGroup = parameterGroupsGateway.GetParameterGroup(restoreGroupId, true);
				if (parameterGroup.SupportsObjectsInstances)
				{
					var ins = new InstancesGateway(parameterGroup, this);
					ins.RestoreObjectsFromRecycleBin(info.GetGroupObjects(restoreGroupId, true));
				}
			}

			// The list stays empty unless the final batch succeeded, since failure throws above.
			return restoredObjects;
		}
		#endregion
	}
}

/*
 * Checks objects of a packet out into the caller's client view. For each requested group it loads
 * the group tree, narrows the root objects by access rights, and copies the rows of the root table
 * and of its table subgroups into new rows. Each copy has IsActualVersion 0 and the caller's
 * ClientViewId, and the root copies are also recorded in Desktop. In the same pass, when marking
 * as deleted or restoring, it marks links deleted or restores them from the changelist of an older
 * version, and it copies signatures. It also registers extended-parameter query builders, which
 * run once after all groups. A subgroup is handled only if its master already has ids in
 * parentChildMap, so the order of groups from GetParameterGroupsForObjects matters. After the loop
 * it clears error-state flags, checks instances, runs the builders, logs the operation and
 * publishes events, and the collected root keys become the result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Import;
using Fields = SelroLia.DOCs.Data.ExtendedParameters.Fields;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Every copied row, Desktop row, credential update and link change is stamped with the
	/// gateway's ClientViewId, and ObjectLastEditor is set from UserId, so one instance acts for
	/// exactly one client view.
	/// </summary>
	public sealed class DesktopCheckOutGateway : DesktopBaseGateway
	{
		/// <summary>
		/// Кэш существования колонок таблиц.
		/// </summary>
		private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;
		/// <summary>
		/// Column alias for the computed next Version in the grouped subquery built by
		/// AddReferenceNewVersionField, read back through the join alias below.
		/// </summary>
		private const string _newVersionColumnName = "NewVersion";
		private const string _newVersionJoinName = "NewVersionsJoin";
		/// <summary>
		/// Table aliases in CopySignatures: the signature rows being copied, the object row they
		/// belong to, and this client view's copy that receives them.
		/// </summary>
		private const string _aliasSign = "sign";
		private const string _aliasDest = "dest";
		private const string _aliasSource = "source";

		/// <summary>
		/// Literal values written as text into the copy insert, used for IsActualVersion and
		/// IsDeleted.
		/// </summary>
		private const string _zero = "0";
		private const string _one = "1";

		public DesktopCheckOutGateway(DatabaseGateway database, ClientSessionData session)
			: base(database, session)
		{
		}

		public DesktopCheckOutGateway(Gateway parentGateway)
			: base(parentGateway)
		{
		}

		/// <summary>
		/// Returns the result of MakeObjectsList built from the Keys of the root copies found after
		/// each root group is copied. A Version of 0 checks out current rows, and any other Version
		/// copies the rows stored at that version. MarkAsDeleted gives the copies IsDeleted 1 and
		/// checks delete rights instead of edit rights. UseLockVersion takes root source rows
		/// already tagged with this client view instead of untagged ones. Work is committed group
		/// by group, so a failure in a later group leaves earlier groups checked out.
		/// </summary>
		public List<GroupObjects<ReferenceDataObject>> CheckOut(PacketOperationInfo info, CheckOutParameters checkOutParameters)
		{
			// Collects one update per root group that clears ErrorState bit 1 on the rows recorded
			// in Desktop, and runs once after every group has been copied.
			Batch clearErrorStateBatch;
			// Chunk size for object id lists in the copy inserts, the Desktop inserts, the result
			// queries and the link updates.
			var maxRowsPerInsert = Database.Features.MaxRowsPerInsert;
			// Written into every Desktop row of this call, so the later error-state clear picks
			// only keys recorded now and not those left by earlier check-outs.
			var packetGuid = Guid.NewGuid();
			var notCheckoutDeleted = !checkOutParameters.CheckoutDeleted;
			var parameterGroupsGateway = new ParameterGroupsGateway(this);
			var parameterGroupsWithIdentifiersForInstances = new ParameterGroupsWithIdentifiers<int>();
			var accessGateway = new AccessGateway(this);

			ClearErrorDesktopObjects(info);
			clearErrorStateBatch = new Batch(Database);
			var extParamsUpdateGroups = new HashSet<int>();
			// Holds the extended-parameter builders per group, with their own batch and reference
			// cache. They are executed only at the end, through TryExecuteBuilders, for the groups
			// collected in extParamsUpdateGroups.
			var buildersContext =
				new BatchBuildersContext(
					Database,
					new ReferenceDataCache(),
					new Batch(Database),
					null,
					parameterGroupsGateway,
					null,
					null,
					null,
					null);

			var version = checkOutParameters.Version;
			// Version 0 means the current version. Any other value restores that Version.
			var isRestoringVersion = version != 0;
			var isMarkAsDeleted = checkOutParameters.MarkAsDeleted;
			var isUseLockVersion = checkOutParameters.UseLockVersion;

			// When marking as deleted, the tree is loaded in ReferencesOnly mode instead of All.
			var childLoadMode = isMarkAsDeleted
				? LoadChildParameterGroupsMode.ReferencesOnly
				: LoadChildParameterGroupsMode.All;

			// Groups that support object instances, paired with their checked-out object ids; each
			// pair is handed to InstancesGateway after all copies are committed.
			var restoreLinksData = new List<(ParameterGroup ParameterGroup, List<int> LinkedObjectsIds)>();
			foreach (var groupId in info.GetParameterGroups())
			{
				// Извлекаем полное дерево группы
				var groupTree = parameterGroupsGateway.GetParameterGroupTree(groupId, childLoadMode);
				// Получаем все группы, по которым нужно транзакцировать
				var parameterGroups = GetParameterGroupsForObjects(groupId, info, parameterGroupsGateway, groupTree);
				// Карта связей и подчиненных объектов отбираемых объектов (primaryGroupId, linkedObjectsIds)
				var parentChildMap = new Dictionary<int, List<int>>();
				// Cached per root group. AddRestoreLinksQuery looks up the changelist of the
				// restored version while this is 0 and stores the result here, so later link
				// groups of the same root reuse it.
				var restoreVersionChangelistId = 0;
				foreach (var parameterGroup in parameterGroups)
				{
					// Only table and link groups take part; any other group type is skipped before
					// builders or queries are created for it.
					if (!parameterGroup.IsTable && !parameterGroup.IsLink)
					{
						continue;
					}

					if (parameterGroup.ActivityStatus != GroupActivityStatus.Normal)
					{
						continue;
					}

					// Builders are registered before any copy so that TryGetQueriesBuilder calls
					// below and TryExecuteBuilders at the end find them. Only the check-out
					// builder learns the restored version.
					if (parameterGroup.SupportsExtendedParameters)
					{
						buildersContext.GetOrAddQueriesBuilder<ExtParamValuesInsertQueriesBuilder>(parameterGroup);
						buildersContext.GetOrAddQueriesBuilder<ExtParamValuesUpdateQueriesBuilder>(parameterGroup);
						buildersContext.GetOrAddQueriesBuilder<ExtParamValuesUpdateVersionQueriesBuilder>(parameterGroup);
						buildersContext.GetOrAddQueriesBuilder<LockObjectVersionExtParametersQueryBuilder>(parameterGroup, ClientViewId);
						var extParamValuesCheckOutQueriesBuilder = buildersContext.GetOrAddQueriesBuilder<ExtParamValuesCheckOutQueriesBuilder>(parameterGroup, ClientViewId);

						if (isRestoringVersion)
						{
							extParamValuesCheckOutQueriesBuilder.SetCheckOutVersion(version);
						}
					}

					// Stays empty for every group except the root table, so the credential updates
					// further down happen only for root objects.
					var allowedObjectsInfo = new List<AllowedObjectInfo>();
					var objectConstraintIds = new List<int>();
					var isRootGroup = parameterGroup.Key.Id == groupId;

					// For the root table the object list is the requested objects that pass the
					// edit right, or the delete right when marking as deleted, and it seeds
					// parentChildMap under the root group id.
					if (parameterGroup.IsTable && isRootGroup)
					{
						allowedObjectsInfo = accessGateway
							.GetAllowedObjects(
								isMarkAsDeleted ? AccessCommandId.ObjectDelete : AccessCommandId.ObjectEdit,
								parameterGroup,
								info.GetGroupObjects(groupId, true),
								0,
								AccessTypeID.Object);

						objectConstraintIds.AddRange(allowedObjectsInfo.Select(allowedObject => allowedObject.ObjectId));
						// When no object passes, the root gets no map entry, so none of its
						// subgroups or links find ids and all of them are skipped.
						if (objectConstraintIds.Count > 0 && !parentChildMap.ContainsKey(groupId))
						{
							parentChildMap.Add(groupId, objectConstraintIds);
						}
					}
					else if (parameterGroup.IsTable)
					{
						// A table subgroup takes its ids from the rows that match its master's
						// ids; without a master entry in parentChildMap it ends with no ids and is
						// skipped.
						var masterGroup = parameterGroupsGateway.GetParameterGroup(parameterGroup.MasterGroupId);

						if (masterGroup != null)
						{
							if (parentChildMap.TryGetValue(masterGroup.Key.Id, out var parentRestrictions))
							{
								// Master ids are queried in segments of MaxInListItemsCount, which
								// keeps each IN list within the database limit; the results of all
								// segments pile up in objectConstraintIds.
								foreach (var parentRestrictionsPart in parentRestrictions.SplitBySegments(Database.Features.MaxInListItemsCount))
								{
									// Selects the subgroup's ObjectID from master rows joined to
									// subgroup rows with the same object key, client view and
									// Version.
									var objectQuery = SelectQueryBuilder.Create(Table(masterGroup), Database);
									objectQuery.AddField(parameterGroup, SystemFields.ObjectID);
									var subgroupArchiveObjectJoin = objectQuery.AddJoin(Table(parameterGroup), JoinType.LeftOuter);
									// Table subgroups share the master's object key, while
									// ObjectList rows point to it through MasterId. The 1136
									// subquery follows the same rule.
									subgroupArchiveObjectJoin.On
										.AddTerm(
											masterGroup, 
											SystemFields.ObjectID, 
											OperationType.Equal, 
											parameterGroup, 
											parameterGroup.GroupType == ParameterGroupType.TableOneToMany ? SystemFields.MasterId : SystemFields.ObjectID);
									subgroupArchiveObjectJoin.On
										.AddTerm(
											masterGroup,
											SystemFields.ClientViewId,
											OperationType.Equal,
											parameterGroup,
											SystemFields.ClientViewId);
									subgroupArchiveObjectJoin.On
										.AddTerm(
											masterGroup,
											SystemFields.Version,
											OperationType.Equal,
											parameterGroup,
											SystemFields.Version);

									// When not restoring, the subgroup's ClientViewId must equal
									// this view. A WHERE term on the right side of a left join
									// drops unmatched master rows, so in this mode only master
									// rows with a matching subgroup row count.
									if (!isRestoringVersion)
									{
										objectQuery.Where.AddTerm(parameterGroup, SystemFields.ClientViewId, OperationType.Equal, ClientViewId);
									}

									objectQuery.WithOneOfTerm(
										masterGroup,
										SystemFields.ObjectID,
										parentRestrictionsPart);

									// Restoring reads master rows stored at the requested Version;
									// otherwise only master rows whose IsActualVersion is non-zero
									// are used.
									if (isRestoringVersion)
									{
										objectQuery.WithTerm(
											masterGroup,
											SystemFields.Version,
											OperationType.Equal,
											version);
									}
									else
									{
										objectQuery.WithTerm(
											masterGroup,
											SystemFields.IsActualVersion,
											OperationType.NotEqual,
											0);
									}

									// One-to-many subgroups skip rows of deleted master objects
									// unless CheckoutDeleted was requested.
									if (parameterGroup.GroupType == ParameterGroupType.TableOneToMany && notCheckoutDeleted)
									{
										objectQuery.WithTerm(
											masterGroup,
											SystemFields.IsDeleted,
											OperationType.Equal,
											0);
									}

									objectConstraintIds.AddRange(objectQuery.Get<HashSet<int>>(true));
								}

								// When the group already has an entry, the new ids are appended to
								// it; otherwise an entry is added only if ids were found, so an
								// empty result leaves this group's own subgroups without ids.
								if (parentChildMap.TryGetValue(parameterGroup.Key.Id, out var parameterGroupRestrictions))
								{
									parameterGroupRestrictions.AddRange(objectConstraintIds);
								}
								else if (objectConstraintIds.Count > 0)
								{
									parentChildMap.Add(parameterGroup.Key.Id, objectConstraintIds);
								}
							}
						}
					}
					else if (parameterGroup.IsLink && parameterGroup.LinkType != LinkType.SearchQuery && (isMarkAsDeleted || isRestoringVersion))
					{
						// Пометка об удалении и востановление линков

						var linkCheckOutBatch = new Batch(Database);
						// A link whose master and slave are the same group is processed once, on
						// the master side; otherwise both sides are processed.
						var masterGroupId = parameterGroup.MasterGroupId;
						var slaveGroupId = parameterGroup.SlaveGroupId;

						var isLoopLink = masterGroupId == slaveGroupId;
						var groupsIds = new List<int> { masterGroupId };
						List<int>[] linkedObjectsIds;
						if (isLoopLink is false)
						{
							groupsIds.Add(slaveGroupId);
							linkedObjectsIds = new List<int>[2];
							// TryGetValue leaves null when a side has no ids in parentChildMap,
							// and the IsNullOrEmpty check below skips that side.
							parentChildMap.TryGetValue(slaveGroupId, out linkedObjectsIds[1]);
						}
						else
						{
							linkedObjectsIds = new List<int>[1];
						}
						parentChildMap.TryGetValue(masterGroupId, out linkedObjectsIds[0]);

						for (var fieldNumber = 0; fieldNumber < groupsIds.Count; fieldNumber++)
						{
							var targetGroupId = groupsIds[fieldNumber];
							var linkObjectsIds = linkedObjectsIds[fieldNumber];
							// A group id of 0 means the link has no group on that side.
							if (targetGroupId == 0 || linkObjectsIds.IsNullOrEmpty())
							{
								continue;
							}

							// Ids of the master side are matched against MasterID and ids of the
							// slave side against SlaveID.
							var targetLinkedObjectField = targetGroupId == parameterGroup.MasterGroupId
								? LinkSystemFields.MasterID
								: LinkSystemFields.SlaveID;
							foreach (var targetLinkedObjectIds in linkObjectsIds.SplitBySegments(
								         Database.Features.MaxRowsPerInsert))
							{
								if (isMarkAsDeleted)
								{
									AddMarkLinksAsDeletedQuery(parameterGroup, linkCheckOutBatch, targetLinkedObjectIds,
										targetLinkedObjectField);
								}
								else if (isRestoringVersion)
								{
									// The restore point is taken from the first id in the root's
									// list: the changelist that stored that object at the
									// requested version.
									AddRestoreLinksQuery(
										parameterGroup, linkCheckOutBatch, groupId,
										parentChildMap[groupId][0], version, targetLinkedObjectIds,
										targetLinkedObjectField, ref restoreVersionChangelistId);
								}
							}
						}

						// Link changes are committed in their own transaction right away, before
						// the group copy batch is built, and an empty batch is not executed.
						if (linkCheckOutBatch.IsEmpty is false)
						{
							linkCheckOutBatch.Execute("CHECKOUT_LINK");
						}
					}

					// Groups left without ids, including every link group, go no further: no copy,
					// no Desktop row and no error-state clear.
					if (objectConstraintIds.IsNullOrEmpty())
					{
						continue;
					}

					// Сохраняем группы и объекты для транзакции экземпляров
					if (parameterGroup.SupportsObjectsInstances)
					{
						restoreLinksData.Add((parameterGroup, objectConstraintIds));
					}

					// One batch per group holds the copy inserts, credential updates, cross-link
					// marks, signature copies and source-row tagging for every id segment.
					var checkOutGroupBatch = new Batch(Database);

					// Desktop inserts are kept apart from the batch and run one by one after it is
					// committed, because they select the copies the batch creates.
					var queries = new List<Query>();
					// The lock-timeout query is placed first, so the setting covers every later
					// statement in the batch.
					checkOutGroupBatch.TryAddQuery(ServerRequestHelper.CreateSetLockTimeoutQuery(Database, 2000));
					foreach (var objectIdsPart in objectConstraintIds.SplitBySegments(maxRowsPerInsert))
					{
						// Мета
						if (parameterGroup.SupportsExtendedParameters)
						{
							buildersContext.GetOrAddQueriesBuilder<ExtParamValuesInsertQueriesBuilder>(parameterGroup);
							// Recording the group here makes TryExecuteBuilders run its
							// extended-parameter builders at the end of the call.
							extParamsUpdateGroups.Add(parameterGroup.Key.Id);
						}

						// The copy is an INSERT ... SELECT from the same table under an alias,
						// read with NOLOCK; later terms on the alias refer to the source rows.
						var checkOutGroupAlias = Database.Naming.GetAlias(parameterGroup.TableName);
						var checkOutCopyInsert = InsertSelectQueryBuilder.Create(parameterGroup, Database);
						var copySelectQuery = checkOutCopyInsert.Select.WithNoLock();
						_ = copySelectQuery.Where;
						copySelectQuery.SelectAlias = checkOutGroupAlias;

						// A new Key is taken from the table sequence only when the builder
						// cannot leave it to the database.
						if (QueryFieldValuesManager.CanCreatePrimaryKeyValue(parameterGroup, checkOutCopyInsert))
						{
							checkOutCopyInsert.SetFieldValue(
								SystemFields.Key,
								Database.GetNextTableSequenceValueString(parameterGroup, SystemFields.Key.EnumToString()));
						}

						// The copy keeps the source row's ObjectID, so every version of an object
						// shares one object id.
						var objectPrimaryKeyFieldReference = Field(checkOutGroupAlias, SystemFields.ObjectID);
						checkOutCopyInsert.SetFieldValue(
							SystemFields.ObjectID,
							objectPrimaryKeyFieldReference);

						if (parameterGroup.GroupType != ParameterGroupType.Table)
						{
							checkOutCopyInsert.SetFieldValue(SystemFields.ObjectGuid);
						}

						// A reference copy gets the object's highest Version plus one, and the
						// check-out builder is told that these objects get a new version.
						if (parameterGroup.GroupType == ParameterGroupType.Reference)
						{
							// Номер новой версии объекта
							AddReferenceNewVersionField(parameterGroup, checkOutCopyInsert, objectIdsPart);
							buildersContext.TryGetQueriesBuilder<ExtParamValuesCheckOutQueriesBuilder>(parameterGroup.Key.Id)
								?.AddNewObjectsVersion(objectIdsPart);
						}
						else if (parameterGroup.GroupType is ParameterGroupType.Table or ParameterGroupType.TableOneToMany)
						{
							// Номер новой версии строки таблицы
							AddTableOneOrManyNewVersionField(groupTree, parameterGroup, checkOutCopyInsert);
						}

						// Copies are never actual, belong to this client view, and carry IsDeleted
						// 1 only when marking as deleted.
						checkOutCopyInsert
							.SetFieldValue(SystemFields.IsActualVersion, _zero)
							.SetFieldValue(SystemFields.ClientViewId, ClientViewId.ToString())
							.SetFieldValue(SystemFields.IsDeleted, isMarkAsDeleted ? _one : _zero);

						var fieldRef_SystemFlags = Field(SystemFields.ErrorState);
						// Root copies get ErrorState bit 1 set and subordinate copies get it
						// cleared. The bit is removed again at 731 for the objects recorded in
						// Desktop.
						var setFlag = $"{1}";
						checkOutCopyInsert.SetFieldValue(
							SystemFields.ErrorState,
							isRootGroup
								? SysFunc.AddFlag(fieldRef_SystemFlags, setFlag)
								: SysFunc.RemoveFlag(fieldRef_SystemFlags, setFlag));

						// The column check goes through the shared cache, so tables without
						// MinChangeListID skip both changelist columns instead of failing the
						// insert.
						if (_columnsCache.CheckColumnExists(Database, parameterGroup.TableName, SystemFields.MinChangeListID, true))
						{
							checkOutCopyInsert.SetFieldValue(SystemFields.MinChangeListID);
							checkOutCopyInsert.SetFieldValue(SystemFields.MaxChangeListID);
						}

						// Object-like groups record the current user as last editor and the
						// server's current time as creation time on the copy.
						if (parameterGroup.GroupType is ParameterGroupType.Reference or ParameterGroupType.TableOneToMany)
						{
							checkOutCopyInsert
								.SetFieldValue(SystemFields.State)
								.SetFieldValue(SystemFields.ObjectType)
								.SetFieldValue(SystemFields.ObjectLastEditor, UserId.ToString());

							// Для ядра и клиенских запросов выставляем дату создания на сервере
							if (Database.DatabaseServer == DatabaseServerType.SqlServer)
							{
								checkOutCopyInsert.SetFieldValue(SystemFields.ObjectCreationTime, $"({SysFunc.Now()})");
							}
							else
							{
								checkOutCopyInsert.SetFieldValue(SystemFields.ObjectCreationTime, SysFunc.Now());
							}

							if (parameterGroup.SupportsClasses)
							{
								checkOutCopyInsert.SetFieldValue(SystemFields.ClassID);
							}

							if (parameterGroup.SupportsOrder)
							{
								checkOutCopyInsert.SetFieldValue(SystemFields.Order);
							}
						}

						// One-to-many rows keep their MasterId, and simple hierarchies keep their
						// ParentId.
						if (parameterGroup.GroupType == ParameterGroupType.TableOneToMany)
						{
							checkOutCopyInsert.SetFieldValue(SystemFields.MasterId);
						}

						if (parameterGroup.HierarchyType == ParameterGroupHierarchyType.Simple)
						{
							checkOutCopyInsert.SetFieldValue(SystemFields.ParentId);
						}

						if (parameterGroup.GroupType == ParameterGroupType.Reference)
						{
							// SourceVersion receives the Version of the row being copied, so the
							// copy records which version it came from while its own Version holds
							// the new number.
							checkOutCopyInsert.SetFieldValue(SystemFields.SourceVersion, SystemFields.Version);
							// A reference's rows also carry the object's id, author, owner and dates.
							checkOutCopyInsert.SetFieldValue(SystemFields.Id).SetFieldValue(SystemFields.AuthorId).SetFieldValue(SystemFields.OwnerId)
								.SetFieldValue(SystemFields.CreationDate).SetFieldValue(SystemFields.EditDate);

							if (_columnsCache.CheckColumnExists(Database, parameterGroup.TableName, SystemFields.SupportFiles, true))
							{
								checkOutCopyInsert.SetFieldValue(SystemFields.SupportFiles);
							}

							if (parameterGroup.SupportsStages)
							{
								checkOutCopyInsert
									.SetFieldValue(SystemFields.StageID)
									.SetFieldValue(SystemFields.StageChangeDate);
							}

							if (parameterGroup.IsAccessEnabled())
							{
								checkOutCopyInsert.SetFieldValue(SystemFields.AccessId);
							}

							if (parameterGroup.SupportsRevisions)
							{
								checkOutCopyInsert
									.SetFieldValue(SystemFields.RevisionID)
									.SetFieldValue(SystemFields.Revision)
									.SetFieldValue(SystemFields.Author)
									.SetFieldValue(SystemFields.Modificator)
									.SetFieldValue(SystemFields.ReleaseDate);
							}

							if (parameterGroup.SupportsMandatoryAccess)
							{
								checkOutCopyInsert.SetFieldValue(SystemFields.MandatoryAccessClass);
							}

							if (parameterGroup.SupportsOwner)
							{
								checkOutCopyInsert.SetFieldValue(SystemFields.Owner);
							}

							// Groups with a Complex hierarchy take none of the design-context,
							// activity-date or structure-type columns; when they support instances
							// they get SubstitutedObjectVersion instead.
							if (parameterGroup.HierarchyType != ParameterGroupHierarchyType.Complex)
							{
								if (parameterGroup.SupportsDesignContexts)
								{
									checkOutCopyInsert
										.SetFieldValue(SystemFields.MasterObjectDesignContext)
										.SetFieldValue(SystemFields.DesignContextChangelistId)
										.SetFieldValue(SystemFields.DesignContextObjectId)
										.SetFieldValue(SystemFields.DesignContextObjectVersion);
								}

								if (parameterGroup.SupportsActivityDates)
								{
									checkOutCopyInsert
										.SetFieldValue(SystemFields.ValidFrom)
										.SetFieldValue(SystemFields.ValidTo);
								}

								if (parameterGroup.SupportsStructureTypes)
								{
									checkOutCopyInsert.SetFieldValue(SystemFields.StructureType);
								}
							}
							else if (parameterGroup.SupportsObjectsInstances)
							{
								checkOutCopyInsert.SetFieldValue(SystemFields.SubstitutedObjectVersion);
							}
						}

						// Only plain parameters become columns of the copy; extended parameters
						// are handled by the builders registered above.
						foreach (var parameter in parameterGroup.Parameters.Where(parameter => !parameter.IsExtended))
						{
							checkOutCopyInsert.SetFieldValue(parameter);
						}

						HashSet<int>? signaturesTerm = null;

						// For the root in normal mode (not restoring, no lock version) the source
						// Keys are read first with a separate query. That key set then limits both
						// the copy insert and the later tagging update, so both act on the same
						// rows. In the other modes the filter terms go straight onto the copy's
						// SELECT.
						bool needTableNewVersionIds;
						SelectQueryBuilder tableNewVersionIdsQuery;
						if (isRootGroup && !isRestoringVersion && !isUseLockVersion)
						{
							needTableNewVersionIds = true;
							tableNewVersionIdsQuery = SelectQueryBuilder
								.Create(parameterGroup, Database)
								.AddField(SystemFields.Key);
						}
						else
						{
							needTableNewVersionIds = false;
							tableNewVersionIdsQuery = copySelectQuery;
						}

						// Restoring copies rows at the requested Version. Otherwise only actual
						// rows are copied: untagged ones for the root, or ones already tagged with
						// this view when UseLockVersion is set, and for subgroups the rows tagged
						// with this view.
						if (isRestoringVersion)
						{
							tableNewVersionIdsQuery.WithTerm(SystemFields.Version, OperationType.Equal, version);
						}
						else
						{
							tableNewVersionIdsQuery.WithTerm(SystemFields.IsActualVersion, OperationType.NotEqual, 0);

							if (isRootGroup)
							{
								tableNewVersionIdsQuery.WithTerm(SystemFields.ClientViewId, OperationType.Equal, isUseLockVersion ? ClientViewId : 0);
							}
							else
							{
								tableNewVersionIdsQuery.WithTerm(SystemFields.ClientViewId, OperationType.Equal, ClientViewId);
							}
						}

						// CheckoutDeleted controls whether deleted rows may be copied, and the
						// segment's ids bound the set.
						tableNewVersionIdsQuery
							.WithTermIf(notCheckoutDeleted, SystemFields.IsDeleted, OperationType.Equal, 0)
							.WithOneOfTerm(checkOutGroupAlias, SystemFields.ObjectID, objectIdsPart);

						if (needTableNewVersionIds)
						{
							signaturesTerm = tableNewVersionIdsQuery.Get<HashSet<int>>(true);
							checkOutCopyInsert.WithOneOfTerm(checkOutGroupAlias, SystemFields.Key, signaturesTerm);
						}

						// If the pre-read key set is empty, the check for existing copies is
						// skipped.
						if (needTableNewVersionIds is false || !signaturesTerm.IsNullOrEmpty())
						{
							var actualVersionColumn = SysFunc.Count(Field(SystemFields.Key));
							// Finds objects that already have two or more rows with a non-zero
							// ClientViewId and keeps them out of the copy. Example: object 7 has a
							// source row tagged with view 12 and a copy in view 12, so its count
							// is 2 and it is not copied a second time.
							var correctObjectsInfoQuery = SelectQueryBuilder.Create(
									parameterGroup,
									Alias(parameterGroup),
									Database)
								.WithNoLock()
								.AddField(SystemFields.ObjectID)
								.WithOneOfTerm(SystemFields.ObjectID, objectIdsPart)
								.WithTerm(parameterGroup, SystemFields.ClientViewId, OperationType.NotEqual, 0)
								.AddGroup(SystemFields.ObjectID);
							correctObjectsInfoQuery.Having.AddTerm(actualVersionColumn, OperationType.GreaterThanOrEqual, 2);
							var incorrectObjectIds = correctObjectsInfoQuery
								.Get<HashSet<int>>(true);
							if (!incorrectObjectIds.IsNullOrEmpty())
							{
								checkOutCopyInsert
									.WithNotOneOfTerm(checkOutGroupAlias, SystemFields.ObjectID, incorrectObjectIds);
							}
						}

						checkOutGroupBatch.AddQuery(checkOutCopyInsert);
						// добавим запись в права доступа для вериии, котра будет сохраняться на клиенте
						var prevVersions = allowedObjectsInfo.Where(allowedObject => objectIdsPart.Contains(allowedObject.ObjectId));
						var primaryGroupId = parameterGroup.Key.Id;
						foreach (var allowedObject in prevVersions)
						{
							// Entries without both an on-behalf-of user and a credential have no
							// credential info to update.
							if (allowedObject.OnBehalfOf == 0 ||
								allowedObject.CredentialId == 0)
							{
								continue;
							}

							// Added after the copy insert in the same batch, so MAX(Version)
							// is taken when the batch runs and also counts the new copy.
							var objectInitialVersionQuery = SelectQueryBuilder.Create(parameterGroup, Database)
							                                                  .AddField(SysFunc.Max(Field(SystemFields.Version)))
							                                                  .WithTerm(SystemFields.ObjectID, OperationType.Equal, allowedObject.ObjectId);
							// Updates the credential info of the object for this user and root
							// group, restricted to the version the subquery returns.
							var updateAllowedObjectInfoQuery = CredentialAccessManagerQueryBuilders.BuildUpdateObjectCredentialsInfo(
																	Database,
																	UserId,
																	primaryGroupId,
																	allowedObject.ObjectId,
																	allowedObject.OnBehalfOf,
																	allowedObject.CredentialId)
							                                                        .WithOneOfTerm(SystemFields.Version, objectInitialVersionQuery);
							checkOutGroupBatch.TryAddQuery(updateAllowedObjectInfoQuery);
						}

						// Marks cross-links that have these table objects on the slave side as
						// deleted in this view, unless they are already deleted or already marked
						// by a view.
						if (parameterGroup.IsTable && isMarkAsDeleted && objectIdsPart.Count > 0)
						{
							var updateRules = ((FieldValuesQueryBuilder)UpdateQueryBuilder.Create(SystemTables.CrossLinks, Database))
								.SetFieldValue(Fields.CrossLinks.DeletedClientViewID, ClientViewId)
								.WithTerm(Fields.CrossLinks.SlaveGroupID, OperationType.Equal, parameterGroup.Key.Id)
								.WithOneOfTerm(Fields.CrossLinks.SlaveID, objectIdsPart)
								.WithTerm(Fields.CrossLinks.DeleteChangeListID, OperationType.Equal, 0)
								.WithTerm(Fields.CrossLinks.DeletedClientViewID, OperationType.Equal, 0);
							checkOutGroupBatch.AddQuery(updateRules);
						}

						// Signatures are copied only when not marking as deleted. Objects the user
						// may read on the master group are copied with saveSignatures true, and
						// the rest with false, which resets the Actual flag of their
						// non-zero-state signatures to 0.
						if (parameterGroup.SupportsSignature && !isMarkAsDeleted)
						{
							var masterParameterGroup = parameterGroupsGateway.GetMasterGroup(parameterGroup);
							var canCopySignatures = accessGateway.IsCommandAllowed(AccessCommandId.ObjectRead, masterParameterGroup.Key.Id, 0, out var _);
							var isReferenceAccessEnabled = masterParameterGroup.IsAccessEnabled();
							var canSetSignaturesNotActual = !isReferenceAccessEnabled || canCopySignatures;
							var signedObjects = accessGateway.GetAllowedObjects(AccessCommandId.ObjectRead, masterParameterGroup, objectIdsPart, 0, AccessTypeID.Object)
								.Select(allowedObject => allowedObject.ObjectId);
							CopySignatures(
								checkOutParameters,
								accessGateway,
								groupTree,
								canSetSignaturesNotActual,
								canCopySignatures,
								isReferenceAccessEnabled,
								parameterGroup,
								checkOutGroupBatch,
								signedObjects,
								true);
							CopySignatures(
								checkOutParameters,
								accessGateway,
								groupTree,
								canSetSignaturesNotActual,
								canCopySignatures,
								isReferenceAccessEnabled,
								parameterGroup,
								checkOutGroupBatch,
								objectIdsPart.Except(signedObjects),
								false);
						}

						if (isRootGroup)
						{
							// Tags the copied source rows with this client view; their
							// IsActualVersion is left as is. The new copies carry IsActualVersion 0,
							// so the IsActualVersion != 0 term below keeps this update off them. It
							// must follow the copy insert, because the non-id path copies only
							// rows whose ClientViewId is still 0.
							var unsetActual = ((FieldValuesQueryBuilder)UpdateQueryBuilder.Create(parameterGroup, Database))
								.SetFieldValue(SystemFields.ClientViewId, ClientViewId);
							if (needTableNewVersionIds)
							{
								unsetActual.WithOneOfTerm(SystemFields.Key, signaturesTerm);
							}
							else
							{
								unsetActual
									.WithTerm(SystemFields.IsActualVersion, OperationType.NotEqual, 0)
									.WithTerm(SystemFields.ClientViewId, OperationType.Equal, 0)
									.WithTermIf(notCheckoutDeleted, SystemFields.IsDeleted, OperationType.Equal, 0)
									.WithOneOfTerm(SystemFields.ObjectID, objectIdsPart);
							}

							checkOutGroupBatch.AddQuery(unsetActual);

							// Read runs now, before the group batch executes, so the source rows
							// still have ClientViewId 0; the join in SetExtendedParametersMetaData
							// depends on that.
							if (parameterGroup.SupportsExtendedParameters)
							{
								extParamsUpdateGroups.Add(parameterGroup.Key.Id);

								// Запомнить список мета параметров объекта для вставки справочных мета значений
								var extParameterObjectValuesToCopy = ObjectValuedExtendedParametersReader.Read(
									Database,
									parameterGroup,
									objectIdsPart,
									null,
									SetExtendedParametersMetaData);

								// Object versions are locked only when at least one object-valued
								// extended parameter was read.
								if (extParameterObjectValuesToCopy.Keys.Select(key => key.ObjectId).Any())
								{
									buildersContext.TryGetQueriesBuilder<LockObjectVersionExtParametersQueryBuilder>(parameterGroup.Key.Id)
										?.LockObjectVersions(extParameterObjectValuesToCopy, ClientViewId);
								}
							}

							// Строка в Desktop по транзакции
							var desktopInsertQuery =
								InsertSelectQueryBuilder.Create(
										Table(SystemTables.Desktop),
										Table(parameterGroup),
										Database)
									.SetFieldValue(Fields.Desktop.ClientViewID, ClientViewId.ToString())
									.SetFieldValue(Fields.Desktop.GroupID, groupId.ToString())
									.SetFieldValue(Fields.Desktop.ObjectPK, SystemFields.Key);
							desktopInsertQuery
								.SetFieldValue(Fields.Desktop.PacketGUID, desktopInsertQuery.Escape(packetGuid))
								.Select
								.WithNoLock()
								.WithTerm(SystemFields.ClientViewId, OperationType.Equal, ClientViewId)
								.WithOneOfTerm(SystemFields.ErrorState, ReferenceDataObject.ErrorStates)
								.WithOneOfTerm(SystemFields.ObjectID, objectIdsPart);
							queries.Add(desktopInsertQuery);
						}

						// Only deletions of groups with design contexts and no Complex hierarchy
						// update conflicts, and this happens for each segment before the group
						// batch runs.
						if (isMarkAsDeleted && parameterGroup.SupportsDesignContexts && parameterGroup.HierarchyType != ParameterGroupHierarchyType.Complex)
						{
							var designContextsGateway = new DesignContextsGateway(this, parameterGroup.Key.Id);
							designContextsGateway.UpdateConflictsForSubstitutedObjects(objectIdsPart, ConflictWithOriginal.ConflictWithArchive);
						}

						// Left-joins each value row to the actual, untagged row of its object on
						// object key, Version and ClientViewId, limited to non-deleted objects
						// unless CheckoutDeleted is set.
						void SetExtendedParametersMetaData(SelectQueryBuilder query)
						{
							var caseQueryBuilder = SelectQueryBuilder.Create(parameterGroup, Database)
							                                     .WithNoLock()
							                                     .AddFields(SystemFields.ObjectID, SystemFields.Version, SystemFields.ClientViewId)
							                                     .WithTerm(Field(SystemFields.IsActualVersion), OperationType.NotEqual, 0)
							                                     .WithTerm(Field(SystemFields.ClientViewId), OperationType.Equal, 0)
							                                     .WithTermIf(notCheckoutDeleted, SystemFields.IsDeleted, OperationType.Equal, 0)
							                                     .WithOneOfTerm(Field(SystemFields.ObjectID), objectIdsPart);
							var join = query.AddJoinQuery(caseQueryBuilder, "%%AutoAlias%%", JoinType.LeftOuter);
							join.On.AddTerm(Field(Fields.Values.ObjectPrimaryKey), OperationType.Equal, Field(SystemFields.ObjectID));
							join.On.AddTerm(Field(Fields.Values.ObjectVersion), OperationType.Equal, Field(SystemFields.Version));
							join.On.AddTerm(Field(Fields.Values.ClientViewId), OperationType.Equal, Field(SystemFields.ClientViewId));
						}
					}

					// Выполняем транзакцию основных объектов группы
					var affectedRowsCount = 0;
					// The whole group batch runs as one named transaction and is retried through
					// RequestHandler.Retry; the row count it reports is used below.
					var transactionName = $"CHECKOUT_GROUP_{groupId}";
					ServerRequest.Execute(
						() => affectedRowsCount = checkOutGroupBatch.Execute(transactionName, IsolationLevel.Unspecified),
						RequestHandler.Retry(Database, 50, 2000));

					// Each Desktop insert runs on its own with its own retry, and its inserted
					// rows are added to the group's count.
					for (var queriesCount = 0; queriesCount < queries.Count; queriesCount++)
					{
						var desktopInsertQuery = queries[queriesCount];
						var insertedRowsCount = 0;
						ServerRequest.Execute(
							() => insertedRowsCount = desktopInsertQuery.ExecuteNonQuery(true, IsolationLevel.Unspecified),
							RequestHandler.Retry(Database, 4, 4000));
						affectedRowsCount += insertedRowsCount;
					}

					if (isRootGroup)
					{
						// The count covers both the batch and the Desktop rows. When it is 0 for
						// the root, the loop over this root's groups ends, so its subgroups and
						// links are not processed and no error-state clear is queued.
						if (affectedRowsCount == 0)
						{
							break;
						}
						foreach (var desktopObjectIdsPart in objectConstraintIds.SplitBySegments(maxRowsPerInsert))
						{
							// Collects this view's copies for the result: IsActualVersion 0, with
							// IsDeleted matching the mode. When restoring, rows still at the
							// requested Version are left out. Example: restoring version 3
							// of an object whose highest version is 5 gives a copy at 6, and only
							// the copy is reported.
							var correctQuery = SelectQueryBuilder.Create(parameterGroup, Database).AddField(SystemFields.Key)
								.WithTerm(SystemFields.ClientViewId, OperationType.Equal, ClientViewId)
								.WithTerm(SystemFields.IsDeleted, OperationType.Equal, isMarkAsDeleted ? 1 : 0)
								.WithOneOfTerm(SystemFields.ObjectID, desktopObjectIdsPart)
								.WithTerm(SystemFields.IsActualVersion, OperationType.Equal, 0)
								.WithTermIf(isRestoringVersion, SystemFields.Version, OperationType.NotEqual, version);
							// Keys are stored under the root group id, which MakeObjectsList turns
							// into the returned groups.
							parameterGroupsWithIdentifiersForInstances.AddObjects(groupId, correctQuery.Get<HashSet<int>>(true));
						}

						// Clears bit 1 of ErrorState on rows of this view whose Key this packet
						// wrote into Desktop for the root. The key list is read now, after the
						// Desktop inserts, but the update runs only with the final batch.
						var clearErrorStateQuery = UpdateQueryBuilder.Create(parameterGroup, Database);
						clearErrorStateQuery
							.RemoveFieldFlag(SystemFields.ErrorState, 1);
						clearErrorStateQuery.Where.AddTerm(SystemFields.ClientViewId, OperationType.Equal, ClientViewId);
						var processedObjectIds = SelectQueryBuilder.Create(SystemTables.Desktop, Database)
						                                           .AddField(Fields.Desktop.ObjectPK)
						                                           .WithTerm(Fields.Desktop.ClientViewID, OperationType.Equal, ClientViewId)
						                                           .WithTerm(Fields.Desktop.GroupID, OperationType.Equal, groupId)
						                                           .WithTerm(Fields.Desktop.PacketGUID, OperationType.Equal, Database.Escape(packetGuid));
						clearErrorStateQuery.WithOneOfTerm(SystemFields.Key, processedObjectIds.Get<HashSet<int>>(true));
						clearErrorStateBatch.AddQuery(clearErrorStateQuery);
					}
				}
			}

			// All error-state clears run together in one transaction, after every group has been
			// copied and recorded.
			ServerRequest.Execute(() => clearErrorStateBatch.Execute("CHECKOUT", IsolationLevel.Unspecified), RequestHandler.Retry(Database, 4, 4000));

			// Instance checks run only after all copies are committed, so they see the new rows.
			foreach (var linkData in restoreLinksData)
			{
				var instancesGateway = new InstancesGateway(linkData.ParameterGroup, this);
				var objectIdsSet = new HashSet<int>();
				foreach (var objectId in linkData.LinkedObjectsIds)
				{
					objectIdsSet.Add(objectId);
				}

				instancesGateway.CheckStandaloneObjectsInCheckOut(objectIdsSet);
			}

			// Extended-parameter builders run last and only for the groups recorded during
			// copying; groups that were skipped are left out.
			buildersContext.TryExecuteBuilders(extParamsUpdateGroups);

			var metaDataLoggingGateway = new DataLogWriteCheckOutGateway(this);
			metaDataLoggingGateway.LogPacketOperationInfo(info, checkOutParameters);

			// Events are published only when the bus allows it, with one event per group in the
			// packet.
			if (GatewayEventBus.CanPublish())
			{
				PublishCheckedOutEvents(info);
			}

			return MakeObjectsList(parameterGroupsWithIdentifiersForInstances, info.LoadParametersMap);
		}

		/// <summary>
		/// Adds a query that marks links of the given objects as deleted in this view; it only
		/// touches links that are neither deleted nor already marked by a view. AnyReference links
		/// live in CrossLinks and are matched by link id, master group and MasterID, whatever
		/// target field is passed. Other links are matched in the link's own table on the target
		/// field. Nothing runs here; the caller executes the batch.
		/// </summary>
		private void AddMarkLinksAsDeletedQuery(ParameterGroup linkGroup, Batch batch,
			IReadOnlyCollection<int> targetLinkedObjectIds, LinkSystemFields targetLinkField)
		{
			Query queryForBatch;
			if (linkGroup.LinkType == LinkType.AnyReference)
			{
				queryForBatch = ((FieldValuesQueryBuilder)UpdateQueryBuilder.Create(SystemTables.CrossLinks, Database))
					.SetFieldValue(Fields.CrossLinks.DeletedClientViewID, ClientViewId)
					.WithTerm(Fields.CrossLinks.LinkID, OperationType.Equal, linkGroup.Key.Id)
					.WithTerm(Fields.CrossLinks.MasterGroupID, OperationType.Equal, linkGroup.MasterGroupId)
					.WithOneOfTerm(Fields.CrossLinks.MasterID, targetLinkedObjectIds)
					.WithTerm(Fields.CrossLinks.DeleteChangeListID, OperationType.Equal, 0)
					.WithTerm(Fields.CrossLinks.DeletedClientViewID, OperationType.Equal, 0);
			}
			else
			{
				queryForBatch = ((FieldValuesQueryBuilder)UpdateQueryBuilder.Create(linkGroup, Database))
					.SetFieldValue(LinkSystemFields.DeletedClientViewID, ClientViewId)
					.WithTerm(LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0)
					.WithTerm(LinkSystemFields.DeletedClientViewID, OperationType.Equal, 0)
					.WithOneOfTerm(targetLinkField, targetLinkedObjectIds);
			}

			batch.AddQuery(queryForBatch);
		}

		/// <summary>
		/// Restores a link set to its state at a stored version. It first marks the current links
		/// deleted, then inserts copies of the links that were alive at that version's changelist.
		/// The mark comes first in the batch and only touches rows whose DeletedClientViewID is 0,
		/// so it runs before the insert and never hits the freshly inserted rows.
		/// </summary>
		private void AddRestoreLinksQuery(ParameterGroup linkGroup, Batch batch, int mainGroupId,
			int restoreObjectId, int restoreVersion, IReadOnlyCollection<int> targetLinkedObjectIds,
			LinkSystemFields targetLinkField, ref int restoreVersionChangelistId)
		{
			// A lookup result of 0 leaves the cache at 0, so the next call repeats the lookup.
			if (restoreVersionChangelistId == 0)
			{
				restoreVersionChangelistId = SelectQueryBuilder.Create(SystemTables.ChangelistObjects, Database)
				                                               .AddField(Fields.ChangelistObjects.ChangelistID)
				                                               .WithTerm(Fields.ChangelistObjects.GroupID, OperationType.Equal, mainGroupId)
				                                               .WithTerm(Fields.ChangelistObjects.ObjectID, OperationType.Equal, restoreObjectId)
				                                               .WithTerm(Fields.ChangelistObjects.ObjectVersion, OperationType.Equal, restoreVersion)
				                                               .ExecuteInt();
			}

			AddMarkLinksAsDeletedQuery(linkGroup, batch, targetLinkedObjectIds, targetLinkField);

			Query insertQueryForBatch;
			if (linkGroup.LinkType != LinkType.AnyReference)
			{
				insertQueryForBatch = CreateCopyRegularLinksQuery(
					linkGroup,
					batch,
					mainGroupId,
					restoreObjectId,
					restoreVersion,
					targetLinkedObjectIds,
					targetLinkField,
					restoreVersionChangelistId);
			}
			else
			{
				insertQueryForBatch = CreateCopyAnyReferenceLinksQuery(
					linkGroup,
					batch,
					mainGroupId,
					restoreObjectId,
					restoreVersion,
					targetLinkedObjectIds,
					targetLinkField,
					restoreVersionChangelistId);
			}

			batch.AddQuery(insertQueryForBatch);
		}

		/// <summary>
		/// Builds an INSERT ... SELECT into the link table for distinct links on the target side
		/// that were created at or before the changelist and not deleted by then. Example with
		/// changelist 40: a link created at 35 and deleted at 50 is copied; links created at 35 and
		/// deleted at 38, or created at 45, are not. The new rows belong to this view and get 0 for
		/// the deleted view and both changelists.
		/// </summary>
		private InsertSelectQueryBuilder CreateCopyRegularLinksQuery(ParameterGroup linkGroup, Batch batch,
			int mainGroupId, int restoreObjectId, int restoreVersion, IReadOnlyCollection<int> targetLinkedObjectIds,
			LinkSystemFields targetLinkField, int restoreVersionChangelistId)
		{
			var isMsSqlDb = Database.DatabaseServer == DatabaseServerType.SqlServer;
			var fieldRef_AddedCVID = Field(LinkSystemFields.AddedClientViewID);
			var fieldRef_DeletedCVID = Field(LinkSystemFields.DeletedClientViewID);
			var fieldRef_CrtChgID = Field(LinkSystemFields.CreatedChangelistID);
			var fieldRef_DelChgID = Field(LinkSystemFields.DeletedChangelistID);

			// NOLOCK is requested only when the server is not SQL Server.
			var selectDoneInfoForValues = SelectQueryBuilder.Create(linkGroup, Alias(linkGroup), Database)
			                                                .SetQueryName("65721797-C840-481F-9E55-1C115463D25E")
			                                                .WithNoLock(!isMsSqlDb)
			                                                .Distinct()
			                                                .AddField(LinkSystemFields.MasterID)
			                                                .AddField(LinkSystemFields.SlaveID)
			                                                .AddValueField(ClientViewId, fieldRef_AddedCVID, true)
			                                                .AddValueField(0, fieldRef_DeletedCVID, true)
			                                                .AddValueField(0, fieldRef_CrtChgID, true)
			                                                .AddValueField(0, fieldRef_DelChgID, true)
			                                                .AddField(LinkSystemFields.Context)
			                                                .WithOneOfTerm(targetLinkField, targetLinkedObjectIds)
			                                                .WithTerm(LinkSystemFields.CreatedChangelistID, OperationType.LessThanOrEqual, restoreVersionChangelistId);
			// The two deletion terms form an Or block, so a link passes if it was deleted after
			// the changelist or never deleted.
			var selectWhereBlockTerms = selectDoneInfoForValues
			                            .Where
			                            .AddBlock(LogicalOperatorType.Or);
			selectWhereBlockTerms
				.AddTerm(LinkSystemFields.DeletedChangelistID, OperationType.GreaterThan, restoreVersionChangelistId);
			selectWhereBlockTerms
				.AddTerm(LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0);

			// Вставляемые поля линков
			var insertQueryForBatch = InsertSelectQueryBuilder.Create(
					linkGroup,
					selectDoneInfoForValues, Database)
			                                   .AddInsertField(Field(LinkSystemFields.MasterID))
			                                   .AddInsertField(Field(LinkSystemFields.SlaveID))
			                                   .AddInsertField(fieldRef_AddedCVID)
			                                   .AddInsertField(fieldRef_DeletedCVID)
			                                   .AddInsertField(fieldRef_CrtChgID)
			                                   .AddInsertField(fieldRef_DelChgID)
			                                   .AddInsertField(Field(LinkSystemFields.Context));

			if (linkGroup.SupportsDesktop)
			{
				selectDoneInfoForValues
					.AddField(LinkSystemFields.MasterVersion)
					.AddField(LinkSystemFields.SlaveVersion);

				insertQueryForBatch.AddInsertField(Field(LinkSystemFields.MasterVersion))
				                   .AddInsertField(Field(LinkSystemFields.SlaveVersion));
			}

			if (linkGroup.IsAsymmetricLink)
			{
				selectDoneInfoForValues.AddField(LinkSystemFields.Direction);
				insertQueryForBatch.AddInsertField(Field(LinkSystemFields.Direction));
			}

			return insertQueryForBatch;
		}

		/// <summary>
		/// Same restore copy as for regular links, but over CrossLinks, selecting by link id,
		/// master group and MasterID, and carrying the group and id columns of both sides.
		/// </summary>
		private InsertSelectQueryBuilder CreateCopyAnyReferenceLinksQuery(ParameterGroup linkGroup, Batch batch,
			int mainGroupId, int restoreObjectId, int restoreVersion, IReadOnlyCollection<int> targetLinkedObjectIds,
			LinkSystemFields targetLinkField, int restoreVersionChangelistId)
		{
			var isMsSqlDb = Database.DatabaseServer == DatabaseServerType.SqlServer;
			var fieldRef_AddedCVID = Field(Fields.CrossLinks.AddedClientViewID);
			var fieldRef_DeletedCVID = Field(Fields.CrossLinks.DeletedClientViewID);
			var fieldRef_CrtChgID = Field(Fields.CrossLinks.CreateChangeListID);
			var fieldRef_DelChgID = Field(Fields.CrossLinks.DeleteChangeListID);
			var crossLinksEnumAlias = Readers.AliasBuilder.BuildForEnumTable(SystemTables.CrossLinks);
			var selectDoneInfoForValues = SelectQueryBuilder.Create(SystemTables.CrossLinks, crossLinksEnumAlias, Database)
				.SetQueryName("7C32F3C6-1F37-4EA9-A33A-D59B82415A2D")
				.WithNoLock(!isMsSqlDb)
				.Distinct()
				.AddField(Fields.CrossLinks.LinkID)
				.AddField(Fields.CrossLinks.MasterGroupID)
				.AddField(Fields.CrossLinks.MasterID)
				.AddField(Fields.CrossLinks.SlaveGroupID)
				.AddField(Fields.CrossLinks.SlaveID)
				.AddValueField(ClientViewId, fieldRef_AddedCVID, true)
				.AddValueField(0, fieldRef_DeletedCVID, true)
				.AddValueField(0, fieldRef_CrtChgID, true)
				.AddValueField(0, fieldRef_DelChgID, true)
				.AddField(LinkSystemFields.Context)
				.WithTerm(Fields.CrossLinks.LinkID,OperationType.Equal, linkGroup.Key.Id)
				.WithTerm(Fields.CrossLinks.MasterGroupID, OperationType.Equal, linkGroup.MasterGroupId)
				.WithOneOfTerm(Fields.CrossLinks.MasterID, targetLinkedObjectIds)
				.WithTerm(Fields.CrossLinks.CreateChangeListID, OperationType.LessThanOrEqual, restoreVersionChangelistId);
			var selectWhereBlockTerms = selectDoneInfoForValues
				.Where
				.AddBlock(LogicalOperatorType.Or);
			selectWhereBlockTerms
				.AddTerm(Fields.CrossLinks.DeleteChangeListID, OperationType.GreaterThan, restoreVersionChangelistId);
			selectWhereBlockTerms
				.AddTerm(Fields.CrossLinks.DeleteChangeListID, OperationType.Equal, 0);

			// Вставляемые поля линков
			return InsertSelectQueryBuilder.Create(
					Table(SystemTables.CrossLinks),
					selectDoneInfoForValues, Database)
				.AddInsertField(Field(Fields.CrossLinks.LinkID))
				.AddInsertField(Field(Fields.CrossLinks.MasterGroupID))
				.AddInsertField(Field(Fields.CrossLinks.MasterID))
				.AddInsertField(Field(Fields.CrossLinks.SlaveGroupID))
				.AddInsertField(Field(Fields.CrossLinks.SlaveID))
				.AddInsertField(fieldRef_AddedCVID)
				.AddInsertField(fieldRef_DeletedCVID)
				.AddInsertField(fieldRef_CrtChgID)
				.AddInsertField(fieldRef_DelChgID)
				.AddInsertField(Field(Fields.CrossLinks.Context));
		}

		/// <summary>
		/// Copies signature rows from the source version of each object to this client view's copy
		/// (IsActualVersion 0), pointing ObjectPK at the copy's Key. Arguments are positional:
		/// the caller's canSetSignaturesNotActual arrives as canCopySignatures, and its
		/// canCopySignatures arrives as isCommandAllowed.
		/// </summary>
		private void CopySignatures(CheckOutParameters checkOutParameters,
			AccessGateway accessGateway,
			ParameterGroupCollection groupTree,
			bool canCopySignatures,
			bool isCommandAllowed,
			bool isReferenceAccessEnabled,
			ParameterGroup parameterGroup,
			Batch checkOutGroupBatch,
			IEnumerable<int> objectIds,
			bool saveSignatures)
		{
			// With no ids nothing is added to the batch. The sequence may be lazy, such as the
			// caller's Except, and is enumerated here and again inside the IN term.
			if(!objectIds.Any())
			{
				return;
			}

			// Signatures are copied from the Signatures table into itself. Each signature is
			// joined to the object row it points at through ObjectPK, and that row is joined to
			// the copies of the same object.
			var signatureInsert = InsertSelectQueryBuilder.Create(Table(SystemTables.Signatures), Table(SystemTables.Signatures, _aliasSign), Database);
			signatureInsert.Where.AddTerm(_aliasSign, Fields.Signatures.ReferenceID, OperationType.Equal, parameterGroup.Key.Id);
			signatureInsert.Select.AddJoin(parameterGroup, _aliasSource, JoinType.LeftOuter).On
				.AddTerm(_aliasSource, SystemFields.Key, OperationType.Equal, _aliasSign, Fields.Signatures.ObjectPK);
			signatureInsert.Where.AddOneOfTerm(_aliasSource, SystemFields.ObjectID, objectIds);
			// Version 0 takes signatures of the actual row; otherwise those of the row stored at
			// that Version. For references the source row must also be untagged.
			if (checkOutParameters.Version == 0)
			{
				signatureInsert.Where.AddTerm(_aliasSource, SystemFields.IsActualVersion, OperationType.Equal, 1);
			}
			else
			{
				signatureInsert.Where.AddTerm(_aliasSource, SystemFields.Version, OperationType.Equal, checkOutParameters.Version);
			}

			if (parameterGroup.GroupType == ParameterGroupType.Reference)
			{
				signatureInsert.Where.AddTerm(_aliasSource, SystemFields.ClientViewId, OperationType.Equal, 0);
			}

			// The target is every copy of the object in this view with IsActualVersion 0; each
			// matching signature gives one new row per such copy.
			signatureInsert.Select.AddJoin(parameterGroup, _aliasDest, JoinType.LeftOuter).On
				.AddTerm(_aliasDest, SystemFields.ObjectID, OperationType.Equal, _aliasSource, SystemFields.ObjectID);
			signatureInsert.Where.AddTerm(_aliasDest, SystemFields.ClientViewId, OperationType.Equal, ClientViewId.ToString());
			signatureInsert.Where.AddTerm(_aliasDest, SystemFields.IsActualVersion, OperationType.Equal, 0);

			// If any permit flag is set, an Or block holds the rights terms, and the State 0 term
			// added below lands in the same block: a signature passes if rights hold or its State
			// is 0. Without any flag, only State 0 signatures are copied.
			var whereBlock = signatureInsert.Where;
			if (canCopySignatures || saveSignatures || checkOutParameters.CanSetSignaturesNotActual)
			{
				whereBlock = whereBlock.AddBlock(LogicalOperatorType.Or);
				var rightsExistenceTerms = whereBlock.AddBlock(LogicalOperatorType.And);
				if (parameterGroup.GroupType == ParameterGroupType.Reference)
				{
					// For references, an administrator whose rights are not checked, or
					// CanSetSignaturesNotActual, or AddAccessTerms adding nothing yields an
					// always-true term. AddAccessTerms is called only when the first two
					// conditions fail.
					if (Session.Access.IsAdministrator && !AccessGateway.AccessRightsChecksAdmins ||
					    checkOutParameters.CanSetSignaturesNotActual ||
					    !accessGateway.AddAccessTerms(parameterGroup, _aliasDest, null, rightsExistenceTerms, AccessCommandId.ObjectRead))
					{
						rightsExistenceTerms.AddTerm("1", OperationType.Equal, "1");
					}
				}
				else
				{
					// For table groups it walks MasterGroupId up the tree until it reaches a
					// Reference, joining each level on ObjectID to MasterId and on Version. The
					// reference's version filter and read access terms go into a subquery that the
					// target object id must match.
					var groupActualityTerm = SelectQueryBuilder.Create(parameterGroup, Alias(parameterGroup), Database);
					groupActualityTerm.AddField(parameterGroup, SystemFields.ObjectID);
					var currentParentGroup = parameterGroup;
					while (true)
					{
						// A master missing from the loaded tree throws InvalidOperationException
						// instead of building a partial query.
						var mainGroup = groupTree.Find(currentParentGroup.MasterGroupId)
						                ?? throw new InvalidOperationException("MasterGroupId");
						var mainGroupAlias = Alias(mainGroup);
						var join = groupActualityTerm.AddJoin(mainGroup, mainGroupAlias, JoinType.LeftOuter);
						join.On.AddTerm(mainGroup, SystemFields.ObjectID, OperationType.Equal, currentParentGroup, SystemFields.MasterId);
						join.On.AddTerm(mainGroup, SystemFields.Version, OperationType.Equal, currentParentGroup, SystemFields.Version);
						if (mainGroup.GroupType == ParameterGroupType.Reference)
						{
							if (checkOutParameters.Version == 0)
							{
								groupActualityTerm.WithTerm(mainGroup, SystemFields.IsActualVersion, OperationType.Equal, 1);
							}
							else
							{
								groupActualityTerm.WithTerm(mainGroup, SystemFields.Version, OperationType.Equal, checkOutParameters.Version);
							}
							accessGateway.AddAccessTerms(mainGroup, mainGroupAlias, null, groupActualityTerm.Where, AccessCommandId.ObjectRead);
							break;
						}
						currentParentGroup = mainGroup;
					}
					rightsExistenceTerms.AddOneOfTerm(_aliasDest, SystemFields.ObjectID, groupActualityTerm);
				}
			}
			
			whereBlock.AddTerm(_aliasSign, Fields.Signatures.State, OperationType.Equal, 0);
			// New signatures point at the copy's Key and take every other column from the source
			// signature.
			signatureInsert
				.SetFieldValue(Fields.Signatures.ObjectPK, Field(_aliasDest, SystemFields.Key))
				.SetFieldValue(Fields.Signatures.ReferenceID, parameterGroup.Key.Id.ToString())
				.SetFieldValue(Fields.Signatures.SignatureID, Field(_aliasSign, Fields.Signatures.SignatureID))
				.SetFieldValue(Fields.Signatures.SignatureDate, Field(_aliasSign, Fields.Signatures.SignatureDate))
				.SetFieldValue(Fields.Signatures.UserID, Field(_aliasSign, Fields.Signatures.UserID))
				.SetFieldValue(Fields.Signatures.State, Field(_aliasSign, Fields.Signatures.State))
				.SetFieldValue(Fields.Signatures.WorkflowID, Field(_aliasSign, Fields.Signatures.WorkflowID))
				.SetFieldValue(Fields.Signatures.Resolution, Field(_aliasSign, Fields.Signatures.Resolution));

			CaseField setActualValue;
			// State 0 always gives Actual 1. Other states get Actual 0 when saveSignatures is
			// false, or when a non-exempt user has neither the command right nor access enabled on
			// the reference; otherwise they keep the source's Actual. Example: a State 2 signature
			// with Actual 1 is copied with Actual 0 in the first case and Actual 1 in the second.
			if ((!Session.Access.IsAdministrator || AccessGateway.AccessRightsChecksAdmins) && !isCommandAllowed && !isReferenceAccessEnabled || !saveSignatures)
			{
				setActualValue = CaseFieldBuilder
					.BuildTemplateForField(signatureInsert, Field(_aliasSign, Fields.Signatures.State), string.Empty)
					.When(0)
					.Then(1)
					.Else(0);
			}
			else
			{
				setActualValue = CaseFieldBuilder
					.BuildTemplateForField(signatureInsert, Field(_aliasSign, Fields.Signatures.State), string.Empty)
					.When(0)
					.Then(1)
					.ElseField(Field(_aliasSign, Fields.Signatures.Actual));
			}
			signatureInsert.SetFieldValue(Fields.Signatures.Actual, setActualValue);
			signatureInsert
				.SetFieldValue(
					Fields.Signatures.DigitalSignature,
					Field(_aliasSign, Fields.Signatures.DigitalSignature))
				.SetFieldValue(
					Fields.Signatures.SignedParameters,
					Field(_aliasSign, Fields.Signatures.SignedParameters));
			checkOutGroupBatch.AddQuery(signatureInsert);
		}

		/// <summary>
		/// Publishes one check-out event for each group in the packet's Objects, carrying that
		/// group's object ids and one shared context.
		/// </summary>
		private void PublishCheckedOutEvents(PacketOperationInfo checkedInGroups)
		{
			var gatewayEventContext = new GatewayEventContext(this);
			foreach (var parameterGroupInfo in checkedInGroups.Objects)
			{
				PublishCheckedOutEvent(parameterGroupInfo.Key, parameterGroupInfo.Value, gatewayEventContext);
			}
		}

		private static void PublishCheckedOutEvent(int groupId, HashSet<int> objects, GatewayEventContext context)
		{
			GatewayEventBus.Publish(new ObjectCheckedOutEventArgs(groupId, objects), context);
		}

		/// <summary>
		/// Добавляет колонку с номером новой версии объекта.
		/// В колонку записывается максимальный номер версии объекта плюс 1.
		/// </summary>
		/// <param name="parameterGroup"></param>
		/// <param name="checkOutCopyInsert"></param>
		/// <param name="objectIdsPart"></param>
		private void AddReferenceNewVersionField(
			ParameterGroup parameterGroup,
			InsertSelectQueryBuilder checkOutCopyInsert,
			IReadOnlyCollection<int> objectIdsPart)
		{
			// Taken over all rows of each object, whatever their client view, and joined per
			// object key. Example: an object with versions 1, 2 and 3 gets Version 4.
			var maxForTable = SelectQueryBuilder.Create(parameterGroup, Database)
				.WithNoLock()
				.AddField(SystemFields.ObjectID)
				.AddField(string.Empty, SysFunc.IncrementedMax(SystemFields.Version), _newVersionColumnName)
				.WithOneOfTerm(SystemFields.ObjectID, objectIdsPart)
				.AddGroup(SystemFields.ObjectID);
			// The join uses the copy's SelectAlias, which must be set before this call, as the
			// caller does. Because the join is a left join, an object missing from the subquery
			// would get a null Version.
			checkOutCopyInsert.Select
				.AddJoinQuery(maxForTable, _newVersionJoinName, JoinType.LeftOuter).On
				.AddTermEquals(checkOutCopyInsert.Select.SelectAlias, SystemFields.ObjectID, _newVersionJoinName, SystemFields.ObjectID);
			checkOutCopyInsert.SetFieldValue(SystemFields.Version, Field(_newVersionJoinName, _newVersionColumnName));
		}

		/// <summary>
		/// Добавляет вычисляемую колонку с номером версии строки таблицы.
		/// В колонку записывается максимальный номер версии главного объекта, сохраняемой на клиенте.
		/// </summary>
		/// <param name="groupTree"></param>
		/// <param name="parameterGroup"></param>
		/// <param name="checkOutCopyInsert"></param>
		private void AddTableOneOrManyNewVersionField(
			ParameterGroupCollection groupTree,
			ParameterGroup parameterGroup,
			InsertSelectQueryBuilder checkOutCopyInsert)
		{
			// A correlated subquery: it takes the highest Version of the master's copy in
			// this client view (IsActualVersion 0).
			var maxBlockQueryText = SelectQueryBuilder.Create(groupTree.Find(parameterGroup.MasterGroupId), Database)
				.AddField(SysFunc.Max(Field(SystemFields.Version)))
				.WithTerm(string.Empty, SystemFields.ObjectID, OperationType.Equal, Table(parameterGroup),
					parameterGroup.GroupType == ParameterGroupType.Table ? SystemFields.ObjectID : SystemFields.MasterId)
				.WithTerm(SystemFields.IsActualVersion, OperationType.Equal, 0)
				.WithTerm(SystemFields.ClientViewId, OperationType.Equal, ClientViewId.ToString())
				.GetQueryText();
			// The subquery text goes into the insert as a parenthesised expression. It depends on
			// the master's copy in this view, which the master group's batch committed before this
			// group is handled.
			checkOutCopyInsert.SetFieldValue(SystemFields.Version, $"({maxBlockQueryText})");
			// Clears the select alias, so the outer table is referred to by its own name, which
			// the subquery's correlated Table(parameterGroup) reference uses.
			checkOutCopyInsert.Select.SelectAlias = string.Empty;
		}
	}
}

/*
 * Builds the queries that save changes to existing reference objects, adding them to a shared
 * batch. The single-object overload resolves the row id and current class, removes data of groups
 * lost by a class change, checks edit rights, writes main-group fields, inserts or updates each
 * one-to-one table row, then updates, inserts or deletes one-to-many child rows, and finally
 * handles links and characteristics usage. A dictionary-based overload does the same for many
 * objects at once, through class checking, class changing, access checks and grouped writers.
 * BuildUpdateListObjectsBatch picks one of the two overloads for each set of groups. Child tables
 * whose order must be rebuilt are recorded in the top builders context under a single key.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using AccessesLog = SelroLia.DOCs.Data.Logging.AccessesLog;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Characteristics;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
	internal static class UpdateRecordsQueryBuilders
	{
		/// <summary>
		/// Adds every query needed to save one existing object to context.Batch, and calls itself
		/// for existing one-to-many child objects. It throws on an empty key, a row that cannot be
		/// found, a missing class id outside convert mode, and missing rights. Some steps run
		/// SELECTs right away to choose between insert, update and delete.
		/// </summary>
		internal static void BuildUpdateObjectBatch(this BatchBuildersContext context, TempDataObject data)
		{
			ReferenceDataObject dataObject = data.DataObject;
			GuidKey key = dataObject.Key;
			if (key.IsEmpty)
				throw new InvalidOperationException("Update object query build error: can't update data with empty key");
			List<Parameter> parameters = dataObject.Parameters;
			BuildersContext topContext = context.GetTopContext();
			Batch batch = context.Batch;
			// The id may still be 0 or negative here; the lookup below fills it in from the
			// database.
			int id = ((PrimaryKey)key).Id;
			// The key's GUID is lowercased and wrapped in single quotes once, and the same text is
			// set as Authenticator on every insert and update builder below.
			string deviceAuthenticator = "'" + key.Guid.ToString().ToLowerInvariant() + "'";
			ParameterGroupsGateway groupsGateway = context.ParameterGroupsGateway;
			ParameterGroupCollection parameterGroups = context.ParameterGroups;
			ReferenceGateway referenceGateway = context.ReferenceGateway;
			DatabaseGateway database = referenceGateway.Database;
			AccessGateway accessGateway = referenceGateway.AccessGateway;
			ClientSessionData session = referenceGateway.Session;
			int userId = session.UserId;
			int hostId = session.HostId;
			ImportContext importContext = context.ImportContext;
			ParameterGroup parameterGroup = context.ParameterGroup;
			int groupId = ((PrimaryKey)parameterGroup.Key).Id;
			bool supportsClasses = parameterGroup.SupportsClasses;
			int oldClassId = dataObject.ClassId;
			// The version and client view are read before any query is built, so the version
			// bookkeeping further down works with the values the client sent.
			int sourceVersion = dataObject.Version;
			int clientViewId = dataObject.ClientViewId;
			bool encryptionSupported = referenceGateway.EncryptionSupported;

			// Everything runs inside one DatabaseSession, so the immediate SELECTs and the queued
			// queries share the database session.
			using (new DatabaseSession(database))
			{
				// A lookup is needed when the id is unknown (below 1), or when the group supports
				// classes and the stored class must be compared with the class being saved.
				if (id < 1 || supportsClasses)
				{
					SelectQueryBuilder builder = SelectQueryBuilder.Create(parameterGroup, database);
					builder.EncryptionSupported = encryptionSupported;
					builder.AddField(SystemFields.Id);
					if (supportsClasses)
						builder.AddField(SystemFields.ClassId);
					// The key is matched on either the Id or the VersionGUID system field, so a
					// key without a numeric id can still find its row.
					builder
						.AddKeyTerm(key, SystemFields.Id, SystemFields.VersionGUID);

					QueryTermsManager.AddUpdateTerms(referenceGateway, importContext, builder);

					using (DbDataReader reader = builder.ExecuteReader())
					{
						if (reader.Read())
						{
							// The resolved id is written back into the key object, so later code
							// and callers that hold the same key see it.
							if (id < 1)
							{
								id = reader.GetInt32(0);
								key.Id = id;
							}
							if (supportsClasses)
								oldClassId = reader.GetInt32(1);
						}
						else
						{
							// No row means the object does not exist or the update terms filter it
							// out; the message shows the group caption and the id.
							throw new InvalidOperationException(string.Format(Resources.Strings.Messages.ObjectNotFoundDetailsException, string.Format("({0})/({1})", parameterGroup.Caption, id)));
						}
					}
				}

				// Изменяем класс объекта
				if (supportsClasses)
				{
					// An unknown old class is allowed only in convert mode. There it is set to the
					// new class id, so the class-change branch below is skipped.
					if (oldClassId <= 0)
					{
						if (importContext?.IsConvertMode == true)
							oldClassId = dataObject.ClassId;
						else
							throw new InvalidOperationException("Update object query build error: oldClassId <= 0");
					}

					if (oldClassId != dataObject.ClassId)
					{
						// The change-class right is checked only for Reference-type groups; other
						// group types can change class without it.
						if (parameterGroup.GroupType == ParameterGroupType.Reference && !accessGateway.IsCommandAllowed(AccessCommandId.ObjectChangeClass, groupId, id, out _))
						{
							string message = string.Format(Resources.Strings.Messages.NoRightsToChangeClass, referenceGateway.Group.Caption);
							throw Fault.Build(FaultType.ChangeReferenceObjectClassDeniedError, message, message);
						}

						// Удаляем данные групп старого класса, которых нет у нового класса
						var classesGateway = new ClassesGateway(referenceGateway);
						ICollection<Guid> oldClassGroupIds = classesGateway.GetClassGroups(oldClassId, false);
						if (oldClassGroupIds.Count > 0)
						{
							ICollection<Guid> newClassGroupIds = classesGateway.GetClassGroups(dataObject.ClassId, false);
							// Only groups that the old class has and the new one lacks lose their
							// data. For example, old groups {A, B, C} and new groups {B, D} give
							// {A, C}, and only A and C have rows deleted.
							List<Guid> groupsDifference = oldClassGroupIds.Except(newClassGroupIds).ToList();
							if (groupsDifference.Count > 0)
							{
								ParameterGroupCollection groupCollection = groupsGateway.GetParameterGroups(groupsDifference, false, false, true, true, false);
								// One-to-one rows are deleted by the object's own id, because such
								// rows share the object's id.
								foreach (ParameterGroup group in groupCollection.GetOneToOneTables(groupId))
								{
									DeleteQueryBuilder query = DeleteQueryBuilder.Create(group, database);
									QueryTermsManager.AddUpdateTerms(referenceGateway, query, id);
									batch.AddQuery(query);
								}

								LinkQueriesBuilder linkQueriesBuilder = new LinkQueriesBuilder(referenceGateway);
								// Links held by the dropped groups are removed before their
								// one-to-many rows, and all of it is queued in the same batch.
								linkQueriesBuilder.BuildDeleteLinksQueries(batch, groupId, id, groupCollection, true, false);

								foreach (ParameterGroup oneToManyGroup in groupCollection.GetOneToManyTables(groupId))
								{
									DeleteQueryBuilder query = DeleteQueryBuilder.Create(oneToManyGroup, database);
									// One-to-many rows point to their owner through MasterId, so
									// they are deleted by MasterId rather than by Id.
									query.Where.AddTerm(SystemFields.MasterId, OperationType.Equal, id);
									QueryTermsManager.AddUpdateTerms(referenceGateway, query);
									batch.AddQuery(query);
								}
							}
						}
					}
				}
				// end Изменяем класс объекта

				if (referenceGateway.UpdateSystemFieldsMode != UpdateSystemFieldsMode.None)
				{
					// For an object-list group, rights are checked against its master group and
					// root object. For a plain group with CheckAccess 0, they are checked against
					// the group itself and this object.
					bool isObjectListGroup = parameterGroup.IsObjectsList;
					ParameterGroup masterGroup = isObjectListGroup ? groupsGateway.GetMasterGroup(parameterGroup) : parameterGroup;
					if (isObjectListGroup || masterGroup.CheckAccess == 0)
					{
						int rootId = isObjectListGroup ? dataObject.RootId : id;
						// With CheckAccess 0, no design context and no object-instances
						// implementation, rights are checked at group level by passing root 0.
						// Example: id 42 in such a group is checked as root 0, not 42.
						if (masterGroup.CheckAccess == 0 && data.DataObject.DesignContextId == 0 && !parameterGroup.IsObjectsInstancesImpl)
							rootId = 0;

						// Objects in the New state do not need the edit right here; any other
						// state without ObjectEdit is logged as denied and raises a fault.
						if (data.ObjectState != ReferenceDataObject.States.New & !accessGateway.IsCommandAllowed(AccessCommandId.ObjectEdit, masterGroup, rootId, out _))
						{
							LogChangeReferenceObjectDenied(userId, hostId, masterGroup.Key.Guid, rootId);
							string message = string.Format(ServerResources.Strings.Texts.NoRightsToEditObject, id, referenceGateway.Group.Caption);
							throw Fault.Build(FaultType.ChangeReferenceObjectDeniedError, message, message);
						}
					}

					// Maps the object key to the version read before the update, which
					// TryAddUpdateVersionForSupportingDesktopLinks uses as the old version to
					// match in link tables.
					Dictionary<GuidKey, int> objectsVersions = new Dictionary<GuidKey, int>(1) { { key, sourceVersion } };
					ObjectsUpdateQueryBuilder builder = ObjectsUpdateQueryBuilder.Create(parameterGroup, database).SetQueryName("FFFFFFFF-EEEE-DDDD-CCCC-BA9876543210");
					builder.Authenticator = deviceAuthenticator;
					// The main-group UPDATE gets its values from the object through the batch
					// context and its filter from the update terms for this id.
					QueryFieldValuesManager.SetFieldValues(context, builder, data);
					QueryTermsManager.AddUpdateTerms(referenceGateway, importContext, builder, id);
					batch.AddQuery(builder);

					// Its result is ignored: when no plain desktop-supporting link groups exist,
					// nothing is added.
					TryAddUpdateVersionForSupportingDesktopLinks(batch, groupsGateway, parameterGroup, new[] { data }, objectsVersions);

					// Extended or aliased parameters are written by a separate updater, and only
					// when at least one parameter of the object is of that kind.
					if (parameters.Exists(parameter => ParameterInfoCache.IsExtendedOrAliasedParameter(parameter.ParameterId)))
					{
						ExtendedParametersUpdater.UpdateParameters(context, data, sourceVersion, clientViewId, false);
					}

					// Groups that support extended parameters also get their value version
					// updated, even when no extended parameter changed.
					if (parameterGroup.SupportsExtendedParameters)
					{
						ExtendedParametersUpdater.UpdateParameterValuesVersion(context, data, sourceVersion, false);
					}
				}

				// Each one-to-one table of the group gets its own insert or update, and tables for
				// which the object carries no values are skipped.
				foreach (ParameterGroup group in parameterGroups.GetOneToOneTables(groupId))
				{
					if (!dataObject.ContainsGroupValues(group))
						continue;

					// Link groups are filtered by both the object id and the owning group id,
					// while other groups are filtered by the object id alone.
					bool isLinkGroup = group.GroupType == ParameterGroupType.Link;
					SelectQueryBuilder builder = SelectQueryBuilder.Create(group, database).AddField(SystemFields.Id);
					builder.EncryptionSupported = encryptionSupported;

					if (isLinkGroup)
						QueryTermsManager.AddCommonTableTerms(referenceGateway, importContext, builder, id, groupId);
					else
						QueryTermsManager.AddUpdateTerms(referenceGateway, importContext, builder, id);

					FieldValuesQueryBuilder objectBuilder;
					// No existing row (a result below 1) means this one-to-one table has no row
					// for the object yet, so it is inserted with Id set to the object's id instead
					// of being updated.
					if (builder.ExecuteInt() < 1)
					{
						ObjectsInsertQueryBuilder insertBuilder = ObjectsInsertQueryBuilder.Create(group, database).SetQueryName("3F45A276-D5CC-487D-B215-3D9D31E5A677");
						insertBuilder.Authenticator = deviceAuthenticator;
						insertBuilder.SetFieldValue(SystemFields.Id, id);
						objectBuilder = insertBuilder;
					}
					else
					{
						ObjectsUpdateQueryBuilder updateBuilder = ObjectsUpdateQueryBuilder.Create(group, database).SetQueryName("B09F5080-88CA-4A1E-9BE0-43A6635B17F8");
						updateBuilder.Authenticator = deviceAuthenticator;
						objectBuilder = updateBuilder;
						if (isLinkGroup)
							QueryTermsManager.AddCommonTableTerms(referenceGateway, importContext, objectBuilder, id, groupId);
						else
							QueryTermsManager.AddUpdateTerms(referenceGateway, importContext, objectBuilder, id);

						// For the user parameters table, the mail settings, password and master
						// password fields are found by GUID, and their values may be dropped from
						// the object's parameter list before field values are set.
						if (group.Key.Guid == SystemObjects.UserParameters)
						{
							int userMailSettingFieldId = 0;
							int userPasswordFieldId = 0;
							int userMasterPasswordFieldId = 0;

							// Maps each special field GUID to its numeric field id within this
							// group. A field that is absent keeps id 0.
							foreach (ParameterInfo parameter in group.Parameters)
							{
								int fieldId = ((PrimaryKey)parameter.Key).Id;
								Guid guid = parameter.Key.Guid;

								if (guid == SystemObjects.UserMailSettingsField)
								{
									userMailSettingFieldId = fieldId;
								}
								else if (guid == SystemObjects.PasswordField)
								{
									userPasswordFieldId = fieldId;
								}
								else if (guid == SystemObjects.MasterPasswordField)
								{
									userMasterPasswordFieldId = fieldId;
								}
							}

							Parameter userMailSettingParameterValue = null;
							Parameter userPasswordParameterValue = null;
							Parameter userMasterPasswordParameterValue = null;

							// Finds the object's submitted values for those field ids by matching
							// ParameterId.
							foreach (Parameter parameter in parameters)
							{
								int parameterId = parameter.ParameterId;
								if (parameterId == userMailSettingFieldId)
								{
									userMailSettingParameterValue = parameter;
								}
								else if (parameterId == userPasswordFieldId)
								{
									userPasswordParameterValue = parameter;
								}
								else if (parameterId == userMasterPasswordFieldId)
								{
									userMasterPasswordParameterValue = parameter;
								}
							}

							// При инициализации не считываем настройки почты для сервера (ввод произойдет в мастере инициализации)
							if (importContext?.IsSetupMode == true && userMailSettingParameterValue != null)
							{
								// In setup mode the mail settings value is removed from the
								// parameter list taken from the object, so it is not written on
								// this update.
								parameters.Remove(userMailSettingParameterValue);
							}

							// Не записываем пустые пароли
							if (userPasswordParameterValue != null)
							{
								// Only a string value that is null or empty is dropped; a
								// non-empty password, or a value of another data type, stays.
								if (userPasswordParameterValue.DataValue is StringDynamicData passwordValue
									&& string.IsNullOrEmpty(passwordValue.Value))
								{
									parameters.Remove(userPasswordParameterValue);
								}
							}

							if (userMasterPasswordParameterValue != null)
							{
								if (userMasterPasswordParameterValue.DataValue is StringDynamicData masterPasswordValue
									&& string.IsNullOrEmpty(masterPasswordValue.Value))
								{
									parameters.Remove(userMasterPasswordParameterValue);
								}
							}
						}
					}


					// A new context bound to this one-to-one group lets the field values come from
					// that table's parameters.
					QueryFieldValuesManager.SetFieldValues(new BatchBuildersContext(context, group, importContext), objectBuilder, data);
					batch.AddQuery(objectBuilder);
				}

				bool allowedUpdate;

				// Each one-to-many table is processed in turn: its linked objects are matched
				// against stored rows, then updated, inserted or deleted.
				foreach (ParameterGroup group in parameterGroups.GetOneToManyTables(groupId))
				{
					bool isObjectListGroup = group.IsObjectsList;
					ParameterGroup masterGroup = isObjectListGroup ? groupsGateway.GetMasterGroup(group) : parameterGroup;
					// A root id of 0 means this object is itself the root, so its own id is used
					// for the rights check.
					int rootId = dataObject.RootId == 0 ? id : dataObject.RootId;

					// таблицу создания должны заполнять в принудительном порядке
					if (data.ObjectState == ReferenceDataObject.States.New)
					{
						// New objects always get allowedUpdate true.
						allowedUpdate = true;
					}
					else
					{
						// For an existing object each object-list group queries the access
						// gateway for its own master group.
						allowedUpdate = (!isObjectListGroup || accessGateway.IsCommandAllowed(AccessCommandId.ObjectEdit, masterGroup, rootId, out _));
					}

					// Holds the child objects sent for this table; it can be null or empty, and
					// then only deletions are handled.
					List<ReferenceDataObject> linkedObjects = dataObject.GetLinkedObjects(group.Key.Id);

					if (!linkedObjects.IsNullOrEmpty())
					{
						List<TempDataObject> newObjects = new List<TempDataObject>(linkedObjects.Count);

						IEnumerable<Guid> objectIds = linkedObjects.Select(x => x.Key.Guid);
						// One SELECT maps each sent child GUID to its stored Id, limited to rows
						// owned by this object through MasterId.
						SelectQueryBuilder builder = SelectQueryBuilder.Create(group, database)
							.AddFields(SystemFields.ObjectGuid, SystemFields.Id)
							.WithTerm(SystemFields.MasterId, OperationType.Equal, id, LogicalOperatorType.And)
							.WithOneOfTerm(SystemFields.ObjectGuid, objectIds, LogicalOperatorType.And);
						builder.EncryptionSupported = encryptionSupported;
						QueryTermsManager.AddUpdateTerms(referenceGateway, importContext, builder);
						// Example: children g1 and g2 are sent, and only g1 is stored, with Id 17.
						// The map is {g1: 17}, so g1 is updated and g2 gets Id 0 and is inserted.
						Dictionary<Guid, int> objectIdVersionIdMap = builder.ExecuteDictionary<Guid, int>();

						foreach (ReferenceDataObject proxy in linkedObjects)
						{
							int proxyId;
							if (!objectIdVersionIdMap.TryGetValue(proxy.Key.Guid, out proxyId))
								proxyId = 0;

							// Every child is pointed at this object as master. Its root becomes
							// this object when this object has no master itself, and otherwise it
							// inherits this object's root.
							proxy.Key.Id = proxyId;
							proxy.MasterId = id;
							proxy.RootId = dataObject.MasterId == 0 ? id : dataObject.RootId;
							TempDataObject proxyData = TempDataObject.Create(proxy, data.Version, data.ClientViewId);

							// A child with no stored row is new. In an object-list group without
							// the edit right this raises a fault before anything is queued for it.
							if (proxy.Key.Id < 1)
							{
								// Если связанные объекты нельзя изменять, а в таблице появился новый объект, то вызывается исключение
								if (isObjectListGroup && !allowedUpdate)
								{
									LogChangeReferenceObjectDenied(userId, hostId, group.Key.Guid, id);
									string message = string.Format(ServerResources.Strings.Texts.NoRightsToEditObject, id, group.Caption);
									throw Fault.Build(FaultType.ChangeReferenceObjectDeniedError, message, message);
								}

								// обнуляем identity
								proxy.Key.Id = 0;
								// New children are collected and inserted together after the loop,
								// so their order values can be assigned as a set.
								newObjects.Add(proxyData);
							}
							else
							{
								if (isObjectListGroup && !allowedUpdate)
								{
									LogChangeReferenceObjectDenied(userId, hostId, group.Key.Guid, id);
									string message = string.Format(ServerResources.Strings.Texts.NoRightsToEditObject, id, group.Caption);
									throw Fault.Build(FaultType.ChangeReferenceObjectDeniedError, message, message);
								}

								// An existing child is updated through this same method in the
								// child table's context, so its own one-to-one and one-to-many
								// tables are handled too.
								BuildUpdateObjectBatch(new BatchBuildersContext(context, group, importContext), proxyData);
								// Cache entries for this object, the child and both of their
								// parent ids are dropped, because cached child lists can now be
								// stale.
								int[] cachedObjectIds = { id, proxy.Key.Id, dataObject.ParentId, proxy.ParentId };
								ChildObjectsCache.RemoveObjectsFromCache(group.Key.Id, cachedObjectIds, false);
								CachedObjectActionsManager.Instance.ReferenceObjectsDeleted(referenceGateway.Database, group.Key.Id, cachedObjectIds);
							}
						}

						// Assigns order values to the new children and reports whether
						// parent-based reordering is needed, together with the master ids it
						// affects.
						bool isParentIdReorder = UpdateRecordsWriter.TrySetObjectNewOrders(group, newObjects, importContext, out HashSet<int> masterIds);

						AddRecordsQueryBuilders.BuildNewObjectsBatch(new BatchBuildersContext(context, group, importContext), newObjects, encryptionSupported, group, true);

						// Если добовлять новые подчинённые записи
						if (isParentIdReorder)
						{
							// Records the affected master ids so the table's order can be rebuilt
							// after the batch is assembled.
							PrepareReorderTableOneToManyObjects(topContext, group, masterIds);
						}
					}

					// Deleted links are child row ids for this table; null means none were sent.
					var deletedLinks = dataObject.GetDeletedLinks(group.Key.Id);
					if (deletedLinks != null)
					{
						// Deleting rows in an object-list group needs the same edit right as
						// adding or changing them.
						if (isObjectListGroup && !allowedUpdate)
						{
							LogChangeReferenceObjectDenied(userId, hostId, group.Key.Guid, id);
							string message = string.Format(ServerResources.Strings.Texts.NoRightsToEditObject, id, group.Caption);
							throw Fault.Build(FaultType.ChangeReferenceObjectDeniedError, message, message);
						}

						// Deletions are processed in chunks limited by the database's
						// MaxRowsPerDelete, so each IN list stays within that limit.
						foreach (ICollection<int> currentDeletedLinks in deletedLinks.SplitBy(database.Features.MaxRowsPerDelete))
						{
							// With a recycle bin and no desktop support, rows that are current
							// (ActualVersion 1) and not yet recycled are soft-deleted by setting
							// IsRecycled to 1.
							if (referenceGateway.Group.SupportsRecycleBin && !referenceGateway.SupportsDesktop)
							{
								SelectQueryBuilder notRecycledQuery = SelectQueryBuilder.Create(group, database);
								notRecycledQuery.EncryptionSupported = encryptionSupported;
								notRecycledQuery.AddField(SystemFields.Id)
									.WithOneOfTerm(SystemFields.Id, currentDeletedLinks, LogicalOperatorType.And)
									.WithTerm(SystemFields.ActualVersion, OperationType.Equal, 1, LogicalOperatorType.And)
									.WithTerm(SystemFields.IsRecycled, OperationType.Equal, 0, LogicalOperatorType.And);
								List<int> recycledIds = new List<int>(currentDeletedLinks.Count);
								using (DbDataReader reader = notRecycledQuery.ExecuteReader())
								{
									while (reader.Read())
									{
										recycledIds.Add(reader.GetInt32(0));
										// Each row found is removed from the chunk, so only the
										// remaining ids reach the hard DELETE below.
										currentDeletedLinks.Remove(reader.GetInt32(0));
									}
								}
								if (recycledIds.Count > 0)
								{
									FieldValuesQueryBuilder setIsRecycled = UpdateQueryBuilder.Create(group, database)
										.SetFieldValue(SystemFields.IsRecycled, 1)
										.WithOneOfTerm(SystemFields.Id, recycledIds, LogicalOperatorType.And)
										.WithTerm(SystemFields.ActualVersion, OperationType.Equal, 1, LogicalOperatorType.And)
										.WithTerm(SystemFields.IsRecycled, OperationType.Equal, 0, LogicalOperatorType.And);
									batch.AddQuery(setIsRecycled);
								}
							}
							// Ids left in the chunk are deleted outright. For each one its links
							// are removed and its master id is recorded for reordering.
							if (currentDeletedLinks.Count > 0)
							{
								DeleteQueryBuilder builder = DeleteQueryBuilder.Create(group, database)
									.WithOneOfTerm(SystemFields.Id, currentDeletedLinks);
								QueryTermsManager.AddUpdateTerms(referenceGateway, builder);
								batch.AddQuery(builder);
								foreach (int linkId in currentDeletedLinks)
								{
									LinkQueriesBuilder linkQueriesBuilder = new LinkQueriesBuilder(
										database,
										session,
										referenceGateway.Group,
										referenceGateway.ClientViewId,
										encryptionSupported
									);
									linkQueriesBuilder.BuildDeleteLinksQueries(batch, group.Key.Id, linkId, null, false, false);
								}
								// The distinct master ids of the deleted rows are read straight
								// from the table and passed on for reordering.
								HashSet<int> masterIds = SelectQueryBuilder.Create(group, database)
									.Distinct(true)
									.AddField(SystemFields.MasterId)
									.WithOneOfTerm(SystemFields.Id, currentDeletedLinks)
									.Get<HashSet<int>>(true);
								PrepareReorderTableOneToManyObjects(topContext, group, masterIds);
							}
						}
					}
				}

				// Links and characteristics usage are rebuilt last, from the object's final state,
				// unless the gateway is set to ignore links.
				if (!referenceGateway.IgnoreLinks)
				{
					UpdateLinksQueryBuilder.Build(context, false, dataObject, groupId);
					UpdateCharacteristicsUsageQueryBuilder.Build(context, dataObject, groupId);
				}
			}
		}

		/// <summary>
		/// A shared cache of known table columns, used by CheckAccess to test whether a master
		/// table has a CredentialId column.
		/// </summary>
		private static readonly TableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;

		/// <summary>
		/// For plain link groups that support desktop, moves the master or slave version stored in
		/// link rows from the old object version to the new one. It returns false without adding
		/// queries when the master group itself supports desktop or no such link groups exist.
		/// </summary>
		private static bool TryAddUpdateVersionForSupportingDesktopLinks(Batch batch, ParameterGroupsGateway groupsGateway, ParameterGroup masterGroup, IEnumerable<TempDataObject> tempDataObjects, Dictionary<GuidKey, int> objectsOldVersions)
		{
			if (masterGroup.SupportsDesktop)
				return false;

			int masterGroupId = masterGroup.Key.Id;
			IEnumerable<ParameterGroup> plainLinkGroups = groupsGateway
				.GetParameterGroups(ParameterGroupType.Link, masterGroupId, false, true)
				.Where(x => x.IsPlainLink && x.SupportsDesktop);

			if (plainLinkGroups.IsNullOrEmpty())
				return false;

			DatabaseGateway database = batch.Database;
			// A unique alias names the constant values table, which serves both as the CTE name
			// and as the source of the new versions.
			string valuesName = groupsGateway.Field(UniqueNaming.GenerateGlobalUniqueAlias(string.Empty));
			string idColumnName = groupsGateway.Field(SystemFields.Id);
			string versionColumnName = groupsGateway.Field(SystemFields.VersionId);
			string oldVersionColumnName = groupsGateway.Field("OldVersion");

			// One row per object holds its id, its current version and the version before the
			// update. objectsOldVersions must contain every object key, or the indexer throws.
			DynamicDataTable table = new DynamicDataTable(valuesName, tempDataObjects.Count());
			Int32DynamicDataColumn idColumn = table.AddInt32Column(idColumnName);
			Int32DynamicDataColumn versionColumn = table.AddInt32Column(versionColumnName);
			Int32DynamicDataColumn oldVersionColumn = table.AddInt32Column(oldVersionColumnName);

			int rowIndex = 0;
			foreach (TempDataObject tempDataObject in tempDataObjects)
			{
				ReferenceDataObject rdo = tempDataObject.DataObject;
				GuidKey key = rdo.Key;
				// SetValue takes the row index by reference, and the loop advances it once after
				// all three columns of a row are set.
				idColumn.SetValue(ref rowIndex, key.Id);
				versionColumn.SetValue(ref rowIndex, rdo.Version);
				oldVersionColumn.SetValue(ref rowIndex, objectsOldVersions[key]);
				++rowIndex;
			}

			ConstantSelectQueryBuilder objectsSelect = ConstantSelectQueryBuilder.Create(database, table).SetQueryName("CBC2DEC4-DB50-4BD7-A813-2EFE0C2A2888");

			foreach (ParameterGroup plainLinkGroup in plainLinkGroups)
			{
				string tableAlias = groupsGateway.Field(groupsGateway.Alias(plainLinkGroup));
				LinkSystemFields idParameter;
				LinkSystemFields versionParameter;
				// A link group owned by another group is the slave side, so the SlaveID and
				// SlaveVersion columns are matched. Otherwise this group is the master side and
				// MasterID and MasterVersion are matched.
				if (plainLinkGroup.MasterGroupId != masterGroupId)
				{
					// это групповая таблица
					idParameter = LinkSystemFields.SlaveID;
					versionParameter = LinkSystemFields.SlaveVersion;
				}
				else
				{
					// это главная таблица
					idParameter = LinkSystemFields.MasterID;
					versionParameter = LinkSystemFields.MasterVersion;
				}

				// Example: object 42 goes from version 7 to 8. Link rows with ID 42 and version 7
				// get version 8 from the values table, and rows holding any other version stay
				// unchanged.
				UpdateQueryBuilder update = UpdateQueryBuilder.Create(plainLinkGroup, database);
				update.SetFieldValue(versionParameter, groupsGateway.Field(valuesName, SystemFields.VersionId));
				update.SetQueryName("1073BDAE-7E60-4068-9D81-80D1CFD96EA6");
				update.FromTable = update.Table(plainLinkGroup);
				update.TableAlias = tableAlias;
				update.FromTableAlias = tableAlias;
				CTEQueryBuilder cte = new CTEQueryBuilder(valuesName, update)
					.AddField(idColumnName)
					.AddField(versionColumnName)
					.AddField(oldVersionColumnName);
				cte.RecursiveUnion.AddSelectQuery(objectsSelect, true);
				update.RecursiveQuery = cte;
				TermBlock updateWhere;
				// Servers other than SQL Server join the CTE in the UPDATE and put the match terms
				// on the join.
				if (database.DatabaseServer != DatabaseServerType.SqlServer)
				{
					updateWhere = update.AddJoin(valuesName).On;
				}
				else
				{
					// в этой базе CTE не может указываться в FROM
					update.UpdateModel = UpdateQueryBuilderModels.UpdateFromCte;
					updateWhere = new TermBlock(update, "LinkToCTE", string.Empty);
					update.LinkToCteTerm = updateWhere;
					ConstantSelectQueryBuilder valuesRows = ConstantSelectQueryBuilder.Create(database, table)
						.WithTerm(tableAlias, idParameter, OperationType.Equal, valuesName, SystemFields.Id)
						.WithTerm(tableAlias, versionParameter, OperationType.Equal, valuesName, oldVersionColumnName);
					update.Where.AddOneOfExistsTerm(valuesRows);
				}
				// These equality terms go either to the join condition or to the CTE link block,
				// depending on the branch above.
				updateWhere.AddTermEquals(tableAlias, idParameter, valuesName, SystemFields.Id);
				updateWhere.AddTermEquals(tableAlias, versionParameter, valuesName, oldVersionColumnName);
				batch.AddQuery(update);
			}

			return true;
		}

		/// <summary>
		/// Merges masterIds into a per-group list kept in the top context under
		/// "UpdateObjectOrders", creating the list on first use.
		/// </summary>
		private static void PrepareReorderTableOneToManyObjects(BuildersContext topContext, ParameterGroup tableOneToManyGroup, HashSet<int> masterIds)
		{
			// Подготовка записей к пересортировке
			List<(HashSet<int> MasterIds, ParameterGroup Group)> reorderList = null;
			string topContextListName = "UpdateObjectOrders";
			if (topContext.TryGetValue(topContextListName, out object reorderListContext))
			{
				reorderList = (List<(HashSet<int> MasterIds, ParameterGroup Group)>)reorderListContext;
			}
			else
			{
				reorderList = new List<(HashSet<int> MasterIds, ParameterGroup Group)>();
				topContext[topContextListName] = reorderList;
			}

			(HashSet<int> MasterIds, ParameterGroup Group)? actualGroupMasterIds = null;
			// Entries are matched by group id, so repeated calls for the same table add to one
			// entry instead of creating another.
			for (int i = 0; i < reorderList.Count; i++)
			{
				(HashSet<int> MasterIds, ParameterGroup Group) t = reorderList[i];
				if (t.Group.Key.Id == tableOneToManyGroup.Key.Id)
				{
					actualGroupMasterIds = t;
					break;
				}
			}

			if (actualGroupMasterIds != null)
			{
				actualGroupMasterIds.Value.MasterIds.AddRange(masterIds);
			}
			else
			{
				// A new entry stores a copy of the set, so later merges into it do not change the
				// caller's set.
				reorderList.Add((masterIds.ToHashSet(), tableOneToManyGroup));
			}
		}

		/// <summary>
		/// Bulk overload: checks every key for emptiness first, so one empty key stops the whole
		/// set before any query is built. It then refreshes each object's old class id and runs the
		/// steps in a fixed order inside one session.
		/// </summary>
		internal static void BuildUpdateObjectBatch(this BatchBuildersContext context, Dictionary<int, TempDataObject> tempData)
		{
			foreach (TempDataObject data in tempData.Values)
			{
				if (data.DataObject.Key.IsEmpty)
					throw new InvalidOperationException($"Update object query build error: can't update data with empty key");

				data.RefreshOldClassId();
			}

			using (new DatabaseSession(context.ReferenceGateway.Database))
			{
				// Classes are checked and class changes applied before access checks and writes,
				// so the queries that follow see the objects' new classes.
				ObjectClassesChecker.CheckClasses(
					context.ReferenceGateway,
					context.ParameterGroup,
					tempData);
				ClassChanger.Update(context, tempData);
				if (context.ReferenceGateway.UpdateSystemFieldsMode != UpdateSystemFieldsMode.None)
				{
					CheckAccess(context, tempData);
					// As in the single-object path, the access check and main-group update run
					// only when system fields are being updated.
					MainGroupWriter.AppendUpdateQueries(context, tempData.Values);
				}
				ObjectsBatchByGroup
					.Create(context, tempData.Values)
					.BuildReferenceQueries(context, false);
				ExtendedParametersUpdater.UpdateParameters(context, tempData.Values);
			}
		}

		/// <summary>
		/// Checks the edit right for each object, using the same root id rules as the single-object
		/// path, and stops at the first object denied.
		/// </summary>
		private static void CheckAccess(BatchBuildersContext context, Dictionary<int, TempDataObject> tempData)
		{
			bool isObjectListGroup = context.ParameterGroup.IsObjectsList;
			ParameterGroup masterGroup = isObjectListGroup ? context.ParameterGroupsGateway.GetMasterGroup(context.ParameterGroup) : context.ParameterGroup;
			DatabaseGateway database = context.Database;
			if (isObjectListGroup || masterGroup.CheckAccess == 0)
			{
				foreach (TempDataObject tempObjectData in tempData.Values)
				{
					int rootId = isObjectListGroup ? tempObjectData.DataObject.RootId : tempObjectData.DataObject.Key.Id;
					if (masterGroup.CheckAccess == 0 && tempObjectData.DataObject.DesignContextId == 0 && !context.ParameterGroup.IsObjectsInstancesImpl)
						rootId = 0;

					if (context.ReferenceGateway.AccessGateway.IsCommandAllowed(AccessCommandId.ObjectEdit, masterGroup, rootId, out AllowedObjectInfo accessInfo) == false)
					{
						LogChangeReferenceObjectDenied(context.ReferenceGateway.Session.UserId, context.ReferenceGateway.Session.HostId, context.ParameterGroup.Key.Guid, tempObjectData.DataObject.Key.Id);
						string message = string.Format(ServerResources.Strings.Texts.NoRightsToEditObject, tempObjectData.DataObject.Key.Id, context.ParameterGroup.Caption);
						throw Fault.Build(FaultType.ChangeReferenceObjectDeniedError, message, message);
					}
					// When the master table has a CredentialId column, the on-behalf-of user and
					// credential id returned by the access check are stored on the object.
					if (_columnsCache.CheckColumnExists(database, masterGroup.TableName, SystemFields.CredentialId))
					{
						tempObjectData.DataObject.OnBehalfOf = accessInfo.OnBehalfOf;
						tempObjectData.DataObject.CredentialId = accessInfo.CredentialId;
					}
				}
			}
		}

		/// <summary>
		/// Groups the objects by their set of parameter groups. A group set with one object, or one
		/// that contains encrypted parameters, is saved object by object; any other set goes
		/// through the bulk overload.
		/// </summary>
		internal static void BuildUpdateListObjectsBatch(BatchBuildersContext context, ICollection<TempDataObject> dataList)
		{
			// An empty list adds nothing to the batch.
			if (dataList.Count == 0) return;

			ObjectsBatchByGroup.Batch(context.ParameterGroupsGateway, dataList, context.DataCache, (groups, groupsDataList) =>
				{
					if (groupsDataList.Count == 1 || EncryptionManager.ContainsEncryptionParameters(context.ReferenceGateway.DatabaseServer, groups))
					{
						foreach (TempDataObject tempData in groupsDataList)
						{
							BuildUpdateObjectBatch(new BatchBuildersContext(context, groups, context.ImportContext), tempData);
						}
					}
					else
					{
						// The bulk path needs objects keyed by id, so the group's objects are
						// turned into a map first.
						Dictionary<int, TempDataObject> tempData = TempDataObject.CreateMap(groupsDataList);
						BuildUpdateObjectBatch(new BatchBuildersContext(context), tempData);
					}
				});
		}

		/// <summary>
		/// Writes an accesses-log record of a denied change for the user, host, group GUID and
		/// object id.
		/// </summary>
		private static void LogChangeReferenceObjectDenied(int userId, int hostId, Guid groupId, int objectId)
		{
			WriteToLog(new AccessesLogRecord(
				AccessesLog.AccessesLogEventType.ChangeReferenceObjectDenied,
				userId,
				hostId,
				groupId,
				objectId));
		}

		/// <summary>
		/// Each record is written through a new writer instance.
		/// </summary>
		private static void WriteToLog(AccessesLogRecord logRecord)
		{
			WriterAccessesLogRecord writer = new WriterAccessesLogRecord();
			writer.WriteLogRecord(logRecord);
		}
	}
}

/*
 * Maintains the xAccessRights table, whose Link rows tie a master object (xReferenceID, xObjectID)
 * to a slave object (ReferenceID, ObjectID) through a link group (LinkTypeID), with the master's
 * author, access group and stage copied in. Each operation reads direction from the
 * LinkedBidirectional, LinkedSlave and LinkedMaster bits of the link group's CheckAccess, and the
 * rights checks gate which rows may be written or removed. The query builders assemble SELECT,
 * INSERT, UPDATE and DELETE statements, which callers either run or collect into a Batch. A full
 * rebuild runs in one session: purge orphaned rows, delete a reference's link rows, then
 * INSERT...SELECT per link group and commit. Group lookups go through a per-call dictionary cache.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Data;
	using System.Data.Common;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Database.ChangingData;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Database.Terms;
	using SelroLia.DOCs.DatabaseObjects.Queries;

	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Objects;

	// Helper class for xAccessRightsGateway and xRefsGateway
	public static class xRefs_Helper
	{
		#region Common
		internal static bool experimentalFunctional = true;
		internal static bool experimentalShowRealRights = true;

		/// <summary>
		/// Lowest bit of a group's CheckAccess, read here as "objects of this group carry their own
		/// access group". Every test masks CheckAccess with it and compares to it, so CheckAccess 5
		/// passes and 4 does not.
		/// </summary>
		private const int CheckObjectsAccessRights = 1;

		// Создание таблицы для значений множества перечисления
		public static DataTable Create_xRefsIntArrayTable(IEnumerable<int> values)
		{
			// The table and its single int column take their names from the SqlServer
			// xRefsIntArrayTable type and its value member, so the shape follows that type.
			DataTable result = new DataTable(typeof(SystemTypes.SqlServer.xRefsIntArrayTable).Name);
			result.Columns.Add(SystemTypes.SqlServer.xRefsIntArrayTable.value.ToString(), typeof(int));

			// A null sequence still yields the table with its column and zero rows, never null.
			if (values != null)
			{
				foreach (int value in values)
				{
					result.Rows.Add(new object[] { value });
				}
			}

			return result;
		}

		// Является ли поддерживаемым временного "расхранилища" развязок
		public static bool IsXRefsSupported(DatabaseGateway database)
		{
			// Short-circuit order means the table-existence lookup is reached only for a non-null
			// gateway on SqlServer or PostgreSql; every other server type returns false at once.
			return
				(database != null) &&
				(database.DatabaseServer == DatabaseServerType.SqlServer || database.DatabaseServer == DatabaseServerType.PostgreSql) &&
				TableExistsQuery.TableExists(SystemTables.xAccessRights.ToString(), database, RDBMSItemType.IsUserTable);
		}

		// Является ли поддерживаемой разеркальная группа и возможно ли создавать экземпляры разеркаленной группы
		public static bool IsLinkSupported(ParameterGroup group, bool checkAccess = true)
		{
			// Null or non-link groups are rejected first. With checkAccess false the
			// CheckAnyLinkedAccess test is skipped, which xRemoveReferenceLinks relies on to
			// collect link groups regardless of their linked-access bits.
			if (group != null && group.IsLink)
			{
				return
					checkAccess ? AccessRightsHelper.CheckAnyLinkedAccess(group.CheckAccess) : true;
			}

			return false;
		}
		#endregion

		#region GetMasterGroup && GetSlaveGroup
		// Получить мастерскую группу для ссылочной группы (по CheckAccess)
		public static ParameterGroup GetMasterGroup(ParameterGroup linkGroup, ParameterGroup masterGroup, ParameterGroup slaveGroup)
		{
			// Maps the caller's (master, slave) pair onto the link's own roles.
			// LinkedBidirectional is tested before LinkedSlave, so a value holding all bits of
			// both keeps the given order; only LinkedSlave without full LinkedBidirectional swaps,
			// returning slaveGroup as the master. Each test needs every bit of the flag, not just
			// one.
			if (linkGroup == null)
			{
				return null;
			}

			// Двунаправленная развязка
			if ((linkGroup.CheckAccess & (int)AccessRightsToGroups.LinkedBidirectional) == (int)AccessRightsToGroups.LinkedBidirectional)
			{
				return masterGroup;
			}

			// Разворотная развязка (основная группа)
			if ((linkGroup.CheckAccess & (int)AccessRightsToGroups.LinkedSlave) == (int)AccessRightsToGroups.LinkedSlave)
			{
				return slaveGroup;
			}

			{
				return masterGroup;
			}
		}

		// Получить разворотную (подчиненную) группу для ссылочной группы (по CheckAccess)
		public static ParameterGroup GetSlaveGroup(ParameterGroup linkGroup, ParameterGroup masterGroup, ParameterGroup slaveGroup)
		{
			// Mirror of GetMasterGroup with the same order of flag tests: bidirectional or no
			// direction bits keep slaveGroup, LinkedSlave alone returns masterGroup. The two must
			// stay in step or CanCreateLink would pair the wrong groups.
			if (linkGroup == null)
			{
				return null;
			}

			// Двунаправленная развязка
			if ((linkGroup.CheckAccess & (int)AccessRightsToGroups.LinkedBidirectional) == (int)AccessRightsToGroups.LinkedBidirectional)
			{
				return slaveGroup;
			}

			// Разворотная развязка (основная группа)
			if ((linkGroup.CheckAccess & (int)AccessRightsToGroups.LinkedSlave) == (int)AccessRightsToGroups.LinkedSlave)
			{
				return masterGroup;
			}

			{
				return slaveGroup;
			}
		}

		// Получить идентфикатор мастерской группы для ссылочной группы (по CheckAccess)
		public static int GetMasterGroupID(ParameterGroup linkGroup)
		{
			// Same role mapping as GetMasterGroup but on the link's stored IDs; a null link gives
			// 0, which callers treat as "not known". Example: LinkedSlave link with master 10 and
			// slave 20 returns 20.
			if (linkGroup == null)
			{
				return 0;
			}

			// Двунаправленная развязка
			if ((linkGroup.CheckAccess & (int)AccessRightsToGroups.LinkedBidirectional) == (int)AccessRightsToGroups.LinkedBidirectional)
			{
				return linkGroup.GetMasterGroupId();
			}

			// Разворотная развязка (основная группа)
			if ((linkGroup.CheckAccess & (int)AccessRightsToGroups.LinkedSlave) == (int)AccessRightsToGroups.LinkedSlave)
			{
				return linkGroup.GetSlaveGroupId();
			}

			{
				return linkGroup.GetMasterGroupId();
			}
		}

		// Получить идентфикатор разворотной (подчиненной) группы для ссылочной группы (по CheckAccess)
		public static int GetSlaveGroupID(ParameterGroup linkGroup)
		{
			// Counterpart of GetMasterGroupID; for the LinkedSlave example with master 10 and
			// slave 20 it returns 10.
			if (linkGroup == null)
			{
				return 0;
			}

			// Двунаправленная развязка
			if ((linkGroup.CheckAccess & (int)AccessRightsToGroups.LinkedBidirectional) == (int)AccessRightsToGroups.LinkedBidirectional)
			{
				return linkGroup.GetSlaveGroupId();
			}

			// Разворотная развязка (основная группа)
			if ((linkGroup.CheckAccess & (int)AccessRightsToGroups.LinkedSlave) == (int)AccessRightsToGroups.LinkedSlave)
			{
				return linkGroup.GetMasterGroupId();
			}

			{
				return linkGroup.GetSlaveGroupId();
			}
		}
		#endregion

		#region SupportsLinkedAccesses && CanCreateLink && CanRemoveLink
		// Возможно ли создавать сложные экземпляры развязки групп
		public static bool SupportsLinkedAccesses(ParameterGroup linkGroup, ParameterGroup masterGroup)
		{
			// Both groups must exist and have ActivityStatus Normal. A link whose master and slave
			// IDs are equal only needs some CheckAccess other than None. Otherwise the flags are
			// tested in order: bidirectional always passes; LinkedMaster passes only when
			// masterGroup is the link's master; LinkedSlave only when it is not. Example: link
			// master 10, slave 20, LinkedSlave set: masterGroup 20 gives true, 10 gives false.
			// Without direction bits, any CheckAccess other than None passes.
			if (linkGroup == null || masterGroup == null)
			{
				return false;
			}

			// Группы обязаны быть активны
			if (linkGroup.ActivityStatus != GroupActivityStatus.Normal || masterGroup.ActivityStatus != GroupActivityStatus.Normal)
			{
				return false;
			}

			// Специальный случай - развязка Ref -> Ref
			if (linkGroup.MasterGroupId == linkGroup.SlaveGroupId)
			{
				return linkGroup.CheckAccess != (int)AccessRightsToGroups.None;
			}

			// Двунаправленная развязка
			if ((linkGroup.CheckAccess & (int)AccessRightsToGroups.LinkedBidirectional) == (int)AccessRightsToGroups.LinkedBidirectional)
			{
				return true;
			}

			// Однонаправленная развязка
			if ((linkGroup.CheckAccess & (int)AccessRightsToGroups.LinkedMaster) == (int)AccessRightsToGroups.LinkedMaster)
			{
				return linkGroup.MasterGroupId == masterGroup.Key.Id;
			}

			// Разворотная развязка
			if ((linkGroup.CheckAccess & (int)AccessRightsToGroups.LinkedSlave) == (int)AccessRightsToGroups.LinkedSlave)
			{
				return linkGroup.MasterGroupId != masterGroup.Key.Id;
			}

			// Никакой развязки
			return linkGroup.CheckAccess != (int)AccessRightsToGroups.None;
		}

		// Возможно ли создать экземпляр развязки групп
		public static bool CanCreateLink(ParameterGroup linkGroup, ParameterGroup masterGroup, ParameterGroup slaveGroup)
		{
			// slaveGroup may be null here; it is rejected for inactivity only when present.
			// Cross-reference (AnyReference) links need only the master's object-rights bit plus
			// SupportsLinkedAccesses.
			if (linkGroup == null || masterGroup == null)
			{
				return false;
			}

			// Группы обязаны быть активны
			if (linkGroup.ActivityStatus != GroupActivityStatus.Normal || masterGroup.ActivityStatus != GroupActivityStatus.Normal)
			{
				return false;
			}
			// An existing slave must also be Normal; the link and master were already checked
			// above.
			if (slaveGroup != null && slaveGroup.ActivityStatus != GroupActivityStatus.Normal)
			{
				return false;
			}

			// Вынесенный случай развязки
			if (linkGroup.LinkType == LinkType.AnyReference)
			{
				// Требуется право на доступ к выборке данных (а также одновременный доступ)
				return (masterGroup.CheckAccess & CheckObjectsAccessRights) == CheckObjectsAccessRights && SupportsLinkedAccesses(linkGroup, masterGroup);
			}
			// Обычный случай развязки
			else
			{
				// For regular links the pair is first mapped to the link's roles. If the given
				// masterGroup is the link's master (compared with ==), it needs the object-rights
				// bit, SupportsLinkedAccesses, and a slave whose CheckAccess is not None.
				// Otherwise the same three rules run on the mapped pair, so with LinkedSlave set
				// the slave group is judged as the master.
				ParameterGroup linkMasterGroup = GetMasterGroup(linkGroup, masterGroup, slaveGroup);
				ParameterGroup linkSlaveGroup = GetSlaveGroup(linkGroup, masterGroup, slaveGroup);

				// Установлена основная группа
				if (masterGroup == linkMasterGroup)
				{
					// Требуется право на доступ к выборке данных (а также одновременный доступ, а так же права на чтение подчиненной группы)
					return
						(masterGroup.CheckAccess & CheckObjectsAccessRights) == CheckObjectsAccessRights &&
						SupportsLinkedAccesses(linkGroup, masterGroup) && slaveGroup != null && slaveGroup.CheckAccess != (int)AccessRightsToGroups.None;
				}

				// Установлена подчиненная группа
				// Требуется право на доступ к выборке данных (а также одновременный доступ, и право на чтение основной группы)
				return
					linkMasterGroup != null &&
					(linkMasterGroup.CheckAccess & CheckObjectsAccessRights) == CheckObjectsAccessRights &&
					SupportsLinkedAccesses(linkGroup, linkMasterGroup) && linkSlaveGroup != null && linkSlaveGroup.CheckAccess != (int)AccessRightsToGroups.None;
			}
		}

		// Возможно ли удаление записей у развязки групп (всех пар)
		public static bool CanRemoveLink(int referenceID, ParameterGroup linkGroup, ParameterGroup masterGroup, ParameterGroup slaveGroup)
		{
			// A true result is what xRemoveReferenceLinks uses to pick the link groups whose rows
			// it deletes. It is true as soon as any condition holds: the master lacks the
			// object-rights bit, the link (or, for regular links, the slave) has CheckAccess None,
			// or referenceID is either end of the link. A regular link with a null slave is always
			// true. Activity status is not checked here, unlike CanCreateLink.
			if (linkGroup == null || masterGroup == null)
			{
				return false;
			}

			// Вынесенный случай развязки
			if (linkGroup.LinkType == LinkType.AnyReference)
			{
				// Требуется право на доступ к изменению данных
				return
					(linkGroup == null) ||
					((masterGroup.CheckAccess & CheckObjectsAccessRights) != CheckObjectsAccessRights) ||
					(linkGroup.CheckAccess == (int)AccessRightsToGroups.None) ||
					(linkGroup.SlaveGroupId == referenceID) ||
					(linkGroup.MasterGroupId == referenceID);
			}
			// Обычный случай развязки
			else
			{
				// Требуется право на доступ к изменению данных и на уничтожение экземпляров
				return
					(slaveGroup == null) ||
					((masterGroup.CheckAccess & CheckObjectsAccessRights) != CheckObjectsAccessRights) ||
					(linkGroup.CheckAccess == (int)AccessRightsToGroups.None) ||
					(slaveGroup.CheckAccess == (int)AccessRightsToGroups.None) ||
					(linkGroup.SlaveGroupId == referenceID) ||
					(linkGroup.MasterGroupId == referenceID);
			}
		}
		#endregion

		#region SELECT запросы
		// Имеет ли ссылочная группа группы развязок (для самоконтроля)
		public static bool HasReferenceAccessRightsLinks(DatabaseGateway database, ParameterGroup group)
		{
			// Only table groups can qualify; anything else returns false without touching the
			// shared set.
			if (group == null || !group.IsTable)
			{
				return false;
			}
				// The shared ParameterGroupsGateway.ReferencesWithLinkAccesses set is loaded on
				// first use and reused afterwards while it stays non-null.
				if (ParameterGroupsGateway.ReferencesWithLinkAccesses == null)
				{
					ParameterGroupsGateway.ReloadReferencesWithLinks(database);
				}

			return ParameterGroupsGateway.ReferencesWithLinkAccesses.Contains(group.Key.Id);
		}

		// Получить все ссылочные группы, развязки которых затрагивают права доступа базовых групп
		public static List<int> GetReferencesWithAccessRightsLinks(DatabaseGateway database)
		{
			// Runs on a cloned gateway so its session does not disturb the caller's; the finally
			// block ends the session even when the query throws, and the using disposes the clone.
			using (DatabaseGateway session = database.Clone())
			{
				try
				{
					// Запросы выполняются в рамках сессии
					session.BeginSession();

					// Формирование запроса
					SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.ParameterGroups, session);
					// DISTINCT collapses link groups that resolve to the same reference into one
					// ID.
					query.Distinct = true;
					// Placeholders for both templates: {0} CheckAccess, {1} SlaveGroupID, {2}
					// MasterGroupID, {3} LinkedMaster, {4} LinkedSlave. The Oracle form uses the
					// BitAnd function, the other form the & operator.
					string sqlIfThenElse = "(CASE WHEN BitAnd({0}, {3}) = {3} THEN {1} WHEN BitAnd({0}, {4}) = {4} THEN {2} ELSE NULL END)";
					string sqlCaseWhenThenElse = "(CASE WHEN {0} & {3} = {3} THEN {1} WHEN {0} & {4} = {4} THEN {2} ELSE NULL END)";
					string sqlCheckAccessValues =
						String.Format("BitAnd({0}, {1})",
							query.Field<Fields.ParameterGroups>(Fields.ParameterGroups.CheckAccess), (int)AccessRightsToGroups.LinkedBidirectional);
					// The computed column yields the slave group ID when all LinkedMaster bits are
					// set, else the master group ID when all LinkedSlave bits are set, else NULL.
					// LinkedMaster is tested first, so a value holding both bits yields the slave
					// ID.
					string sqlField =
						String.Format(session.DatabaseServer == DatabaseServerType.Oracle ? sqlIfThenElse : sqlCaseWhenThenElse,
							query.Field<Fields.ParameterGroups>(Fields.ParameterGroups.CheckAccess),
							query.Field<Fields.ParameterGroups>(Fields.ParameterGroups.SlaveGroupID),
							query.Field<Fields.ParameterGroups>(Fields.ParameterGroups.MasterGroupID),
							(int)AccessRightsToGroups.LinkedMaster,
							(int)AccessRightsToGroups.LinkedSlave);
					query.AddField(session.GetFieldName(String.Empty, sqlField, String.Empty));
					// Only link-type groups with a defined LinkType are considered.
					query.Where.AddTerm(Fields.ParameterGroups.Type, "=", query.Escape((int)ParameterGroupType.Link));
					query.Where.AddTerm(Fields.ParameterGroups.LinkType, "<>", query.Escape((int)LinkType.Undefined));
					// Keeps groups whose CheckAccess shares any LinkedBidirectional bit, compared
					// against None. Outside Oracle the mask is written into the operator text, so
					// the builder renders "CheckAccess & n <> value".
					if (session.DatabaseServer == DatabaseServerType.Oracle)
					{ query.Where.AddTerm(sqlCheckAccessValues, "<>", query.Escape((int)AccessRightsToGroups.None)); }
					else
					{ query.Where.AddTerm(Fields.ParameterGroups.CheckAccess, String.Format(" & {0} <> ", (int)AccessRightsToGroups.LinkedBidirectional), query.Escape((int)AccessRightsToGroups.None)); }

					// The result list is built from column 0, the computed reference ID.
					return query.ExecuteList<int>(0);
				}
				finally
				{
					// Закрытие сессии
					session.EndSession();
				}
			}
		}

		// Какие объекты или метаданные имеют одну версию (только во временном хранилище)
		public static List<int> FindSingleVersionedObjects(DatabaseGateway database, int referenceID, List<int> objectIDs)
		{
			List<int> results = new List<int>();
			// Every invalid input, and a reference that cannot be loaded, gives an empty list
			// rather than null, which xPreparePurgeObjectsQuery then treats as nothing to purge.
			if (database == null || referenceID == 0 || objectIDs == null || objectIDs.Count == 0)
			{
				return results;
			}

			ParameterGroupsGateway gateway = new ParameterGroupsGateway(database, null);

			// Загрузка базового справочника
			ParameterGroup group = gateway.GetParameterGroup(referenceID, false, true);

			if (group == null)
			{
				return results;
			}

			// Формирование запроса
			SelectQueryBuilder query = SelectQueryBuilder.Create(group, database);
			// Reads the reference's own object table, one output row per object ID.
			query.AddField(SystemFields.ObjectID);
			// Определенные объекты
			if (objectIDs.Count == 1)
			{
				// A single ID uses equality; two or more use a one-of term over the list.
				query.Where.AddTerm(SystemFields.ObjectID, "=", objectIDs[0]);
			}
			else
			{
				query.Where.AddOneOfTerm(SystemFields.ObjectID, objectIDs);
			}
			query.AddGroup(SystemFields.ObjectID);
			// HAVING MAX(VersionsCount) = 1 keeps an object only when none of its rows has a
			// higher count. Example: object 5 with rows counting 1 and 2 has maximum 2 and is left
			// out.
			query.Having.AddTerm(database.SystemFunctions.Max(database.GetFieldName(SystemFields.VersionsCount)), "=", 1);

			// Формирование списка объектов
			using (DbDataReader reader = query.ExecuteReader())
			{
				// Формирование списка объектов
				while (reader.Read())
				{
					int objectID = reader.GetInt32(0);
					results.Add(objectID);
				}
			}

			return results;
		}
		#endregion

		#region INSERT запросы
		// Запрос массового добавления развязок в список
		public static int BatchAddInsertLinksQuery(Batch batch, DatabaseGateway database, IList<SimpleLink> links, bool needReverse = false)
		{
			// Null or empty input adds nothing and returns 0.
			if (batch == null || database == null || links == null || links.Count == 0)
			{
				return 0;
			}

			// Количество запросов в batch, созданных для вставки записей
			int queriesCount = 0;

			// Оптимизация получения данных групп
			Dictionary<int, ParameterGroup> cache = new Dictionary<int, ParameterGroup>();
			// One cache serves the whole loop, so repeated LinkIDs load their group once. A link
			// whose group cannot be resolved gets a null group, and BatchAddInsertLinkQuery then
			// contributes 0 for it.
			foreach (SimpleLink link in links)
			{
				// refsOnly false lets the lookup match a Link-type group as well as a Reference
				// group.
				ParameterGroup linkGroup = xRefs_Helper.GetParameterGroup(database, link.LinkID, cache, refsOnly: false);
				// The sum counts queries added to the batch, not rows that will be inserted.
				queriesCount += xRefs_Helper.BatchAddInsertLinkQuery(batch, database, linkGroup, link.MasterID, link.SlaveID, link.MasterGroupID, link.SlaveGroupID, needReverse);
			}

			// Получение количества запросов
			return queriesCount;
		}

		// Запрос массового добавления развязки в список
		public static int BatchAddInsertLinkQuery(Batch batch, DatabaseGateway database, ParameterGroup linkGroup, int masterId, int slaveId, int masterGroupID = 0, int slaveGroupID = 0, bool needReverse = false)
		{
			// LinkedSlave makes the stored orientation swap ends, and a reverse row is kept only
			// when the caller asked for one and the link is fully bidirectional.
			if (batch == null || database == null || linkGroup == null)
			{
				return 0;
			}

			// Определение порядка запросов (нужно ли менять местами ИД главной и подчиненной группы)
			bool swapGroups = (linkGroup.CheckAccess & (int)AccessRightsToGroups.LinkedSlave) == (int)AccessRightsToGroups.LinkedSlave;
			// Определение необходимости двунаправленных развязок
			needReverse = needReverse && (linkGroup.CheckAccess & (int)AccessRightsToGroups.LinkedBidirectional) == (int)AccessRightsToGroups.LinkedBidirectional;

			// Missing group IDs are filled from the link group before any swap, so the swap moves
			// them too. Example: LinkedSlave, master 100 in group 10, slave 200 in group 20 is
			// written as master 200 in group 20, slave 100 in group 10.
			if (masterGroupID == 0) masterGroupID = linkGroup.GetMasterGroupId();
			if (slaveGroupID == 0) slaveGroupID = linkGroup.GetSlaveGroupId();

			// xPrepareInsertLinkQuery returns null when nothing may be inserted; such a sub-batch
			// is skipped and counts 0.
			Batch insertLinkBatch = xPrepareInsertLinkQuery(database, linkGroup,
				swapGroups ? slaveId : masterId, swapGroups ? masterId : slaveId,
				swapGroups ? slaveGroupID : masterGroupID, swapGroups ? masterGroupID : slaveGroupID,
				needReverse);
			if (insertLinkBatch != null) batch.AddBatch(insertLinkBatch);

			return (insertLinkBatch != null) ? insertLinkBatch.Count : 0;
		}

		// SelectQueryBuilder выбора неверных Проверяет корректность данных в xAccessRights
		private static SelectQueryBuilder xSelectInvalidLinks<TEnum>(DatabaseGateway database, TEnum fieldName) where TEnum: struct, Enum
		{
			// Finds values of the given xAccessRights column that point at no ParameterGroups row:
			// a left outer join on the group key with the key IS NULL. Zero values are excluded,
			// so rows with an unset column are never reported.
			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.xAccessRights, database);
			query.Distinct = true;
			query.AddField(fieldName);
			query.AddJoin(SystemTables.ParameterGroups, "PG", Database.Select.JoinType.LeftOuter, false).On.AddTerm(fieldName, "=", query.Field<Fields.ParameterGroups>(Fields.ParameterGroups.PK));
			query.Where.AddTerm(fieldName, "<>", query.Escape(0));
			query.Where.AddTerm(Fields.ParameterGroups.PK, " IS ", "NULL");
			return query;
		}

		public static Query xPreparePurgeInvalidLinksQuery(DatabaseGateway database)
		{
			// Only a null gateway yields null; otherwise the query is always built, whether or not
			// any orphan rows exist.
			if (database == null)
			{
				return null;
			}
			DeleteQueryBuilder query = DeleteQueryBuilder.Create(SystemTables.xAccessRights, database);
			// The OR block deletes a row when either its LinkTypeID or its LinkID names a missing
			// group; the orphan lists come from two nested selects.
			TermBlock orBlock = query.Where.AddBlock(LogicalOperatorType.Or);
			orBlock.AddOneOfTerm(Fields.xAccessRights.LinkTypeID, xSelectInvalidLinks(database, Fields.xAccessRights.LinkTypeID));
			orBlock.AddOneOfTerm(Fields.xAccessRights.LinkID, xSelectInvalidLinks(database, Fields.xAccessRights.LinkID));
			return query;
		}

		// Запрос обновления кодов доступа справочника для группы объектов
		public static Query xPrepareUpdateAccessObjectQuery(DatabaseGateway database, int referenceID, int xObjectID, int accessObjectID)
		{
			UpdateQueryBuilder query = null;
			// Zero reference or object IDs give null and no query; accessObjectID may be 0.
			if (database == null || referenceID == 0 || xObjectID == 0)
			{
				return query;
			}

			// Создание запроса
			query = UpdateQueryBuilder.Create(database.GetTableName(SystemTables.xAccessRights), database);
			query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, "=", (int)AccessTypeID.Link);
			query.Where.AddTerm(Fields.xAccessRights.xReferenceID, "=", referenceID);
			query.Where.AddTerm(Fields.xAccessRights.xObjectID, "=", xObjectID);
			query.SetFieldValue(Fields.xAccessRights.xAccessObjectID, accessObjectID);
			return query;
		}

		// Запрос обновления кодов доступа справочника для группы объектов (на самом справочнике)
		public static Query xPrepareReplaceAccessObjectQuery(DatabaseGateway database, int referenceID, int oldAccessObjectID, int newAccessObjectID)
		{
			UpdateQueryBuilder query = null;
			// Equal old and new IDs would change nothing, so null is returned just as for a null
			// gateway or zero reference.
			if (database == null || referenceID == 0 || oldAccessObjectID == newAccessObjectID)
			{
				return query;
			}

			// Создание запроса
			query = UpdateQueryBuilder.Create(database.GetTableName(SystemTables.xAccessRights), database);
			// Covers every master object of the reference that currently carries
			// oldAccessObjectID.
			query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, "=", (int)AccessTypeID.Link);
			query.Where.AddTerm(Fields.xAccessRights.xReferenceID, "=", referenceID);
			query.Where.AddTerm(Fields.xAccessRights.xAccessObjectID, "=", oldAccessObjectID);
			query.SetFieldValue(Fields.xAccessRights.xAccessObjectID, newAccessObjectID);
			return query;
		}

		// Запрос очистки записей для объекта
		public static Query xPreparePurgeObjectQuery(DatabaseGateway database, int referenceID, int objectToPurge, bool check4SingleVersions = false)
		{
			// Wraps the single ID in a list so both paths share one query shape.
			return xPreparePurgeObjectsQuery(database, referenceID, new List<int>() { objectToPurge }, check4SingleVersions);
		}

		// Запрос очистки записей для определенных объектов
		public static Query xPreparePurgeObjectsQuery(DatabaseGateway database, int referenceID, List<int> objectsToPurge, bool check4SingleVersions = false)
		{
			// Удаление только для объектов 1 версии
			if (check4SingleVersions)
			{
				// The narrowing runs a query at once, before the guard below; if no object has a
				// single version the list comes back empty and null is returned.
				objectsToPurge = FindSingleVersionedObjects(database, referenceID, objectsToPurge);
			}
			// A null result means nothing to delete; callers must handle null rather than an empty
			// query.
			if (database == null || referenceID == 0 || objectsToPurge == null || objectsToPurge.Count == 0)
			{
				return null;
			}

			string xAccessRightsTableName = database.GetTableName(SystemTables.xAccessRights);
			// ReSharper disable once ConvertToConstant.Local
			DeleteQueryBuilder query = DeleteQueryBuilder.Create(xAccessRightsTableName, database);
			// Only Link rows are removed; the block below matches them when the objects appear on
			// either side.
			query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, "=", (int)AccessTypeID.Link);
			// The OR block joins two AND sub-blocks: slave side (ReferenceID, ObjectID) and master
			// side (xReferenceID, xObjectID). Example: reference 7, objects [3, 4] matches
			// ReferenceID = 7 with ObjectID in (3, 4), or xReferenceID = 7 with xObjectID in (3,
			// 4).
			TermBlock mainBlock = query.Where.AddBlock(LogicalOperatorType.Or);
			{
				// ReSharper disable once ConvertToConstant.Local
				TermBlock refreferBlock = mainBlock.AddBlock(LogicalOperatorType.And);
				refreferBlock.AddTerm(xAccessRightsTableName, Fields.xAccessRights.ReferenceID, "=", referenceID);
				if (objectsToPurge.Count == 1)
				{
					refreferBlock.AddTerm(xAccessRightsTableName, Fields.xAccessRights.ObjectID, "=", objectsToPurge[0]);
				}
				else
				{
					refreferBlock.AddOneOfTerm(xAccessRightsTableName, Fields.xAccessRights.ObjectID, objectsToPurge);
				}
			}
			{
				// ReSharper disable once ConvertToConstant.Local
				TermBlock xreflinkBlock = mainBlock.AddBlock(LogicalOperatorType.And);
				xreflinkBlock.AddTerm(xAccessRightsTableName, Fields.xAccessRights.xReferenceID, "=", referenceID);
				if (objectsToPurge.Count == 1)
				{
					xreflinkBlock.AddTerm(xAccessRightsTableName, Fields.xAccessRights.xObjectID, "=", objectsToPurge[0]);
				}
				else
				{
					xreflinkBlock.AddOneOfTerm(xAccessRightsTableName, Fields.xAccessRights.xObjectID, objectsToPurge);
				}
			}
			return query;
		}

		// Запрос очистки записей для определенной развязки (или развязок)
		public static Query xPreparePurgeLinkQuery(DatabaseGateway database, IEnumerable<int> referencesID, IEnumerable<int> linksID)
		{
			// Only null arguments are rejected; the ID sequences are passed to the one-of terms as
			// given.
			if (database == null || referencesID == null || linksID == null)
			{
				return null;
			}

			string xAccessRightsTableName = database.GetTableName(SystemTables.xAccessRights);
			// ReSharper disable once ConvertToConstant.Local
			DeleteQueryBuilder query = DeleteQueryBuilder.Create(xAccessRightsTableName, database);
			// The outer OR block holds two AND blocks. Object rows (AccessTypeID Object) match the
			// links on LinkID; Link rows (AccessTypeID Link) match them on LinkTypeID. In each,
			// the reference may sit on either the slave side (ReferenceID) or the master side
			// (xReferenceID).
			TermBlock linkAccessTypeNotLinksBlock = query.Where.AddBlock(LogicalOperatorType.Or);
			TermBlock linkAccessTypeLinksBlock = linkAccessTypeNotLinksBlock.AddBlock(LogicalOperatorType.And);
			TermBlock linkAccessTypeBlock = linkAccessTypeNotLinksBlock.AddBlock(LogicalOperatorType.And);
			linkAccessTypeLinksBlock.AddTerm(Fields.xAccessRights.AccessTypeID, "=", (int)AccessTypeID.Object);
			{
				// Object rows: the reference is on the slave side or the master side, and LinkID
				// is in the given set.
				TermBlock linkIDsLinksBlock = linkAccessTypeLinksBlock.AddBlock(LogicalOperatorType.Or);
				{
					// ReSharper disable once ConvertToConstant.Local
					TermBlock referenceIDBlock = linkIDsLinksBlock.AddBlock(LogicalOperatorType.And);
					referenceIDBlock.AddOneOfTerm(xAccessRightsTableName, Fields.xAccessRights.ReferenceID, referencesID);
					referenceIDBlock.AddOneOfTerm(xAccessRightsTableName, Fields.xAccessRights.LinkID, linksID);
				}
				{
					// ReSharper disable once ConvertToConstant.Local
					TermBlock xreferenceIDBlock = linkIDsLinksBlock.AddBlock(LogicalOperatorType.And);
					xreferenceIDBlock.AddOneOfTerm(xAccessRightsTableName, Fields.xAccessRights.xReferenceID, referencesID);
					xreferenceIDBlock.AddOneOfTerm(xAccessRightsTableName, Fields.xAccessRights.LinkID, linksID);
				}
			}
			linkAccessTypeBlock.AddTerm(Fields.xAccessRights.AccessTypeID, "=", (int)AccessTypeID.Link);
			{
				// Same pair of sides for Link rows, with LinkTypeID in place of LinkID.
				TermBlock linkIDsBlock = linkAccessTypeBlock.AddBlock(LogicalOperatorType.Or);
				{
					// ReSharper disable once ConvertToConstant.Local
					TermBlock referenceIDBlock = linkIDsBlock.AddBlock(LogicalOperatorType.And);
					referenceIDBlock.AddOneOfTerm(xAccessRightsTableName, Fields.xAccessRights.ReferenceID, referencesID);
					referenceIDBlock.AddOneOfTerm(xAccessRightsTableName, Fields.xAccessRights.LinkTypeID, linksID);
				}
				{
					// ReSharper disable once ConvertToConstant.Local
					TermBlock xreferenceIDBlock = linkIDsBlock.AddBlock(LogicalOperatorType.And);
					xreferenceIDBlock.AddOneOfTerm(xAccessRightsTableName, Fields.xAccessRights.xReferenceID, referencesID);
					xreferenceIDBlock.AddOneOfTerm(xAccessRightsTableName, Fields.xAccessRights.LinkTypeID, linksID);
				}
			}
			return query;
		}

		// Запрос создания развязки в кэше
		public static Batch xPrepareInsertLinkQuery(DatabaseGateway database, ParameterGroup linkGroup, int masterId, int slaveId, int masterGroupID = 0, int slaveGroupID = 0, bool addReverse = false)
		{
			// Returns null rather than an empty batch whenever nothing is to be inserted.
			Batch batch = null;
			if (database == null || linkGroup == null)
			{
				return batch;
			}

			InsertQueryBuilder insertQuery = null;

			string xAccessRightsTableName = database.GetTableName(SystemTables.xAccessRights);

			// Zero group IDs fall back to the link's own master and slave groups.
			if (masterGroupID == 0) masterGroupID = linkGroup.GetMasterGroupId();
			if (slaveGroupID == 0) slaveGroupID = linkGroup.GetSlaveGroupId();

			int intTmpAuthorID = 0;
			int intTmpStageID = 0;
			int intTmpAccessRightGroupID = 0;
			int intTmpReferenceAuthorGroupID = 0;
			bool tmpCanEditData = true;

			// The forward row needs the link to pass IsLinkSupported with its access check, and
			// both group IDs to be known; otherwise only the reverse path below can add anything.
			if (IsLinkSupported(linkGroup) && masterGroupID != 0 && slaveGroupID != 0)
			{
				insertQuery = InsertQueryBuilder.Create(xAccessRightsTableName, database);
				// Проверка экземпляра на существование
				insertQuery.CheckNotExistsSelect = SelectQueryBuilder.Create(xAccessRightsTableName, database);
				insertQuery.CheckNotExistsSelect.AddField(Fields.xAccessRights.ReferenceID);
				insertQuery.CheckNotExistsSelect.Where.AddTerm(xAccessRightsTableName, database.GetFieldName(Fields.xAccessRights.AccessTypeID), "=", (int)AccessTypeID.Link);
				insertQuery.CheckNotExistsSelect.Where.AddTerm(xAccessRightsTableName, database.GetFieldName(Fields.xAccessRights.LinkTypeID), "=", linkGroup.Key.Id);
				insertQuery.CheckNotExistsSelect.Where.AddTerm(xAccessRightsTableName, database.GetFieldName(Fields.xAccessRights.xReferenceID), "=", masterGroupID);
				insertQuery.CheckNotExistsSelect.Where.AddTerm(xAccessRightsTableName, database.GetFieldName(Fields.xAccessRights.xObjectID), "=", masterId);
				insertQuery.CheckNotExistsSelect.Where.AddTerm(xAccessRightsTableName, database.GetFieldName(Fields.xAccessRights.ReferenceID), "=", slaveGroupID);
				insertQuery.CheckNotExistsSelect.Where.AddTerm(xAccessRightsTableName, database.GetFieldName(Fields.xAccessRights.ObjectID), "=", slaveId);

				// The lookups below run inside one session that closes when the block exits,
				// including on the early null returns.
				using (new DatabaseSession(database))
				{
					// Попытка использования мастерской группы как основы
					ParameterGroup rightsGroup = (linkGroup.MasterGroupId == linkGroup.SlaveGroupId && !linkGroup.IsLink) ? linkGroup : null;
					// The rights group is normally loaded as the master group.
					if (rightsGroup == null)
					{
						ParameterGroupsGateway gateway = new ParameterGroupsGateway(database, null);
						rightsGroup = gateway.GetParameterGroup(masterGroupID, true, true);
					}
					// Основа для расчета прав
					if (rightsGroup == null)
					{
						// Without a group to copy rights from, no batch is returned, not even a
						// reverse one.
						return null;
					}
					// A master without the object-rights bit still gets an insert built, but it is
					// never added to the batch.
					if ((rightsGroup.CheckAccess & CheckObjectsAccessRights) != CheckObjectsAccessRights)
					{
						tmpCanEditData = false;
					}
					// Проверка значения экземпляра установить разворотной
					if (rightsGroup.Key.Id == slaveGroupID && rightsGroup.CheckAccess == (int)AccessRightsToGroups.None)
					{
						// When the rights group is the slave group itself and has CheckAccess
						// None, the whole call returns null and discards the reverse step.
						return null;
					}

					// Reads the master object's row from the rights group's table. Columns are
					// AuthorID, then AccessRightsGroupID if the object-rights bit is set, then
					// StageID if stages are supported.
					SelectQueryBuilder objectsQuery = SelectQueryBuilder.Create(rightsGroup, database);
					objectsQuery.Top = 1; // Нужен только первый объект, это даст скорость
					{
						objectsQuery.AddField(SystemFields.AuthorID);
						if ((rightsGroup.CheckAccess & CheckObjectsAccessRights) == CheckObjectsAccessRights)
						{
							objectsQuery.AddField(SystemFields.AccessRightsGroupID);
						}
						if (rightsGroup.SupportsStages)
						{
							objectsQuery.AddField(SystemFields.StageID);
						}
					}
					// If masterId has no row, the reader yields nothing and author, access group
					// and stage stay 0; the insert still goes ahead with those zeros.
					objectsQuery.Where.AddTerm(SystemFields.ObjectID, "=", masterId);
					using (DbDataReader dataReader = objectsQuery.ExecuteReader())
					{
						if (dataReader.Read())
						{
							intTmpAuthorID = dataReader.GetInt32(0);
							intTmpAccessRightGroupID = ((rightsGroup.CheckAccess & CheckObjectsAccessRights) == CheckObjectsAccessRights) ? dataReader.GetInt32(1) : 0;
							if (dataReader.FieldCount > 2) intTmpStageID = dataReader.GetInt32(2);
						}
					}
					// The reference-level author access group comes from the group itself, not
					// from the object row.
					intTmpReferenceAuthorGroupID = rightsGroup.AuthorAccessGroupId;
				}

				// Установка значений экземпляру
				insertQuery.SetFieldValue(Fields.xAccessRights.AccessTypeID, (int)AccessTypeID.Link);
				// The slave end goes to ReferenceID/ObjectID and the master end to the x-prefixed
				// columns; the not-exists select above uses the same mapping.
				insertQuery.SetFieldValue(Fields.xAccessRights.ReferenceID, slaveGroupID);
				insertQuery.SetFieldValue(Fields.xAccessRights.ObjectID, slaveId);
				insertQuery.SetFieldValue(Fields.xAccessRights.LinkTypeID, linkGroup.Key.Id);
				insertQuery.SetFieldValue(Fields.xAccessRights.xReferenceID, masterGroupID);
				insertQuery.SetFieldValue(Fields.xAccessRights.xObjectID, masterId);
				insertQuery.SetFieldValue(Fields.xAccessRights.xAccessObjectID, intTmpAccessRightGroupID);
				insertQuery.SetFieldValue(Fields.xAccessRights.xAuthorID, intTmpAuthorID);
				insertQuery.SetFieldValue(Fields.xAccessRights.StageID, intTmpStageID);
				insertQuery.SetFieldValue(Fields.xAccessRights.xReferenceAuthorGroupID, intTmpReferenceAuthorGroupID);

				// The batch is created lazily, so a refused forward insert leaves it null.
				if (tmpCanEditData)
				{
					batch = batch ?? new Batch(database);
					batch.AddQuery(insertQuery);
				}
			}

			// Попытка добавить разворотную развязку
			if (addReverse)
			{
				// The reverse row is a recursive call with the ends swapped and addReverse left
				// false, so it recurses only once. Its rights come from the group passed as master
				// there, the original slave group. If neither row was added, the empty batch
				// becomes null again.
				batch = batch ?? new Batch(database);
				batch.AddBatch(xPrepareInsertLinkQuery(database, linkGroup, slaveId, masterId, slaveGroupID, masterGroupID));
				if (batch.IsEmpty)
				{
					batch = null;
				}
			}

			return batch;
		}

		// Запрос обновления кодов авторизации и групп контроля искодов для группы объектов
		public static Query xPrepareUpdateAuthorGroupIDQuery(DatabaseGateway database, int referenceID, int xReferenceAuthorGroupID)
		{
			UpdateQueryBuilder query = null;
			// A zero reference ID gives null.
			if (database == null || referenceID == 0)
			{
				return query;
			}

			// Создание запроса
			query = UpdateQueryBuilder.Create(SystemTables.xAccessRights, database);
			// Updates every Link row whose master group is referenceID, so one call covers all
			// objects of the reference.
			query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, "=", (int)AccessTypeID.Link);
			query.Where.AddTerm(Fields.xAccessRights.xReferenceID, "=", referenceID);
			query.SetFieldValue(Fields.xAccessRights.xReferenceAuthorGroupID, xReferenceAuthorGroupID);
			return query;
		}

		// Запрос обновления кодов стадии жизненного цикла
		public static Query xPrepareUpdateStageQuery(DatabaseGateway database, int referenceID, int xObjectID, int stageID)
		{
			UpdateQueryBuilder query = null;
			// Zero reference or object IDs give null.
			if (database == null || referenceID == 0 || xObjectID == 0)
			{
				return query;
			}

			// Создание запроса
			query = UpdateQueryBuilder.Create(SystemTables.xAccessRights, database);
			// Only the Link rows of one master object get the new stage.
			query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, "=", (int)AccessTypeID.Link);
			query.Where.AddTerm(Fields.xAccessRights.xReferenceID, "=", referenceID);
			query.Where.AddTerm(Fields.xAccessRights.xObjectID, "=", xObjectID);
			query.SetFieldValue(Fields.xAccessRights.StageID, stageID);
			return query;
		}

		// Массовый запрос обновления кодов стадии жизненного цикла
		public static Query xPrepareUpdateStageQuery(DatabaseGateway database, int referenceID, List<int> xObjectIDs, int stageID)
		{
			UpdateQueryBuilder query = null;
			// Null or empty lists give null.
			if (database == null || referenceID == 0 || xObjectIDs == null || xObjectIDs.Count == 0)
			{
				return query;
			}

			// Случай перенаправления на 1 объект
			if (xObjectIDs.Count == 1)
			{
				// A single ID goes to the single-object overload, giving an equality term instead
				// of a one-of term.
				return xPrepareUpdateStageQuery(database, referenceID, xObjectIDs[0], stageID);
			}

			// Создание запроса
			query = UpdateQueryBuilder.Create(database.GetTableName(SystemTables.xAccessRights), database);
			query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, "=", (int)AccessTypeID.Link);
			query.Where.AddTerm(Fields.xAccessRights.xReferenceID, "=", referenceID);
			query.Where.AddOneOfTerm(Fields.xAccessRights.xObjectID, xObjectIDs);
			query.SetFieldValue(Fields.xAccessRights.StageID, stageID);
			return query;
		}

		// Запрос обнуления кодов стадии жизненного цикла в случае удаления
		public static Query xPrepareDeleteStageQuery(DatabaseGateway database, int deletedStageID)
		{
			UpdateQueryBuilder query = null;
			// Stage 0 is the "no stage" value written here, so deleting stage 0 is refused with
			// null.
			if (database == null || deletedStageID == 0)
			{
				return query;
			}

			// Создание запроса
			query = UpdateQueryBuilder.Create(database.GetTableName(SystemTables.xAccessRights), database);
			// Every Link row that pointed at the deleted stage is reset to 0, whatever its
			// reference.
			query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, "=", (int)AccessTypeID.Link);
			query.Where.AddTerm(Fields.xAccessRights.StageID, "=", deletedStageID);
			query.SetFieldValue(Fields.xAccessRights.StageID, 0);
			return query;
		}
		#endregion

		#region DELETE запросы
		// Запрос массового удаления развязок в кэше по списку
		public static int BatchAddDeleteLinksQuery(Batch batch, DatabaseGateway database, IList<SimpleLink> links)
		{
			// Null or empty input adds nothing and returns 0.
			if (batch == null || database == null || links == null || links.Count == 0)
			{
				return 0;
			}

			// Количество запросов в batch, созданных для удаления записей
			int queriesCount = 0;

			// Оптимизация получения данных групп
			Dictionary<int, ParameterGroup> cache = new Dictionary<int, ParameterGroup>();
			foreach (SimpleLink link in links)
			{
				// The shared cache means each distinct LinkID loads its group once per call.
				ParameterGroup linkGroup = xRefs_Helper.GetParameterGroup(database, link.LinkID, cache, refsOnly: false);
				// checkValues false lets zero object or group IDs act as wildcards, widening the
				// delete instead of being rejected.
				Query deleteQuery = xPrepareDeleteLinkQuery(database, linkGroup, link.MasterID, link.SlaveID, false, link.MasterGroupID, link.SlaveGroupID);
				// Links whose group did not resolve, or that are not supported, produce null and
				// are not counted.
				if (deleteQuery != null)
				{
					queriesCount++;
					batch.AddQuery(deleteQuery);
				}
			}

			// Получение количества запросов
			return queriesCount;
		}

		// Запрос удаления развязок в кэше
		public static Query xPrepareDeleteLinkQuery(DatabaseGateway database, ParameterGroup linkGroup, int masterId, int slaveId, bool checkValues = true, int masterGroupID = 0, int slaveGroupID = 0)
		{
			// The link group must carry a nonzero key, since every delete filters on it.
			if (database == null || linkGroup == null || linkGroup.Key == null || linkGroup.Key.Id == 0)
			{
				return null;
			}

			// With checkValues true, zero object IDs are refused. With false, a zero ID simply
			// drops its term, so one call can clear every pair of a link type or of one object.
			if (checkValues)
			{
				// Разрешение на нулевые идентификаторы в запросах 
				// - позволит убирать все вхождения ТипРазвязки или (Ссылка-Разрешения-Ссылка)
				if (masterId == 0 || slaveId == 0)
				{
					return null;
				}
			}

			// Может быть получено заранее
			if (masterGroupID == 0) masterGroupID = linkGroup.GetMasterGroupId();
			// Group IDs supplied by the caller take precedence; only zeros are filled from the
			// link.
			if (slaveGroupID == 0) slaveGroupID = linkGroup.GetSlaveGroupId();

			// IsLinkSupported runs with its access check, so a link failing CheckAnyLinkedAccess
			// yields null and nothing is deleted.
			if (IsLinkSupported(linkGroup))
			{
				if (checkValues)
				{
					if (masterGroupID == 0 || slaveGroupID == 0)
					{
						return null;
					}
				}

				AccessRightsToGroups accessRights = (AccessRightsToGroups)linkGroup.CheckAccess;
				// Same swap rule as BatchAddInsertLinkQuery, so the delete looks for rows in the
				// orientation they were written.
				bool swapGroups = (accessRights & AccessRightsToGroups.LinkedSlave) == AccessRightsToGroups.LinkedSlave;

				// Создание запроса
				DeleteQueryBuilder query = DeleteQueryBuilder.Create(SystemTables.xAccessRights, database);
				// Only Link rows of this link type are ever matched.
				query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, "=", (int)AccessTypeID.Link);
				query.Where.AddTerm(Fields.xAccessRights.LinkTypeID, "=", linkGroup.Key.Id);
				// Bidirectional links are matched in both orientations: plusBlock master-to-slave,
				// minusBlock slave-to-master, combined with OR. The xReferenceID term in each
				// block is added even when its group ID is 0; the other terms are dropped for
				// zeros.
				if ((accessRights & AccessRightsToGroups.LinkedBidirectional) == AccessRightsToGroups.LinkedBidirectional)
				{
					TermBlock mainBlock = query.Where.AddBlock(LogicalOperatorType.Or);
					{
						// ReSharper disable once ConvertToConstant.Local
						TermBlock plusBlock = mainBlock.AddBlock(LogicalOperatorType.And);
						plusBlock.AddTerm(Fields.xAccessRights.xReferenceID, "=", masterGroupID);
						if (slaveGroupID != 0) plusBlock.AddTerm(Fields.xAccessRights.ReferenceID, "=", slaveGroupID);
						if (masterId != 0) plusBlock.AddTerm(Fields.xAccessRights.xObjectID, "=", masterId);
						if (slaveId != 0) plusBlock.AddTerm(Fields.xAccessRights.ObjectID, "=", slaveId);
					}
					{
						// ReSharper disable once ConvertToConstant.Local
						TermBlock minusBlock = mainBlock.AddBlock(LogicalOperatorType.And);
						minusBlock.AddTerm(Fields.xAccessRights.xReferenceID, "=", slaveGroupID);
						if (masterGroupID != 0) minusBlock.AddTerm(Fields.xAccessRights.ReferenceID, "=", masterGroupID);
						if (slaveId != 0) minusBlock.AddTerm(Fields.xAccessRights.xObjectID, "=", slaveId);
						if (masterId != 0) minusBlock.AddTerm(Fields.xAccessRights.ObjectID, "=", masterId);
					}
				}
				else
				{
					// One-directional case. Example: LinkedSlave with master 10/object 1 and slave
					// 20/object 2 deletes where xReferenceID = 20, ReferenceID = 10, xObjectID = 2
					// and ObjectID = 1. The xReferenceID term is always added; the other three
					// only when nonzero.
					int testValue = !swapGroups ? masterGroupID : slaveGroupID;
					query.Where.AddTerm(Fields.xAccessRights.xReferenceID, "=", testValue);
					testValue = !swapGroups ? slaveGroupID : masterGroupID;
					if (testValue != 0) query.Where.AddTerm(Fields.xAccessRights.ReferenceID, "=", testValue);
					testValue = !swapGroups ? masterId : slaveId;
					if (testValue != 0) query.Where.AddTerm(Fields.xAccessRights.xObjectID, "=", testValue);
					testValue = !swapGroups ? slaveId : masterId;
					if (testValue != 0) query.Where.AddTerm(Fields.xAccessRights.ObjectID, "=", testValue);
				}
				return query;
			}

			// Unsupported links get null, which batch callers skip.
			return null;
		}

		// Запрос частичного удаления развязок в кэше
		public static Query xPrepareDeletePartialLinkQuery(DatabaseGateway database, ParameterGroup linkGroup, int masterId, int slaveId, int masterGroupID = 0, int slaveGroupID = 0)
		{
			// Always passes checkValues false, so zero IDs widen the match instead of cancelling
			// it.
			return xPrepareDeleteLinkQuery(database, linkGroup, masterId, slaveId, false, masterGroupID, slaveGroupID);
		}
		#endregion

		#region Prepare 'сложных' INSERT-запросов
		// Кэш параметрической группы
		private static ParameterGroup GetParameterGroup(DatabaseGateway database, int referenceID, Dictionary<int, ParameterGroup> cache = null, bool refsOnly = true)
		{
			// ID 0 never reaches the cache or the database.
			if (referenceID == 0)
			{
				return null;
			}

			// The cache is consulted before the gateway check, so a cached group is returned even
			// with a null gateway. A cached null entry also comes back as null without a query.
			if (cache != null && cache.ContainsKey(referenceID))
			{
				return cache[referenceID];
			}

			if (database == null)
			{
				return null;
			}

			ParameterGroupsGateway gateway = new ParameterGroupsGateway(database, null);
			// refsOnly picks the child-loading mode and the match: only Reference groups, or
			// Reference and Link groups. The first group in the collection that matches wins.
			ParameterGroupCollection groups = gateway.GetParameterGroupTree(new GuidKey(referenceID, Guid.Empty), refsOnly ? LoadChildParameterGroupsMode.ReferencesOnly : LoadChildParameterGroupsMode.None, true);
			ParameterGroup group = refsOnly ? groups.Find(delegate(ParameterGroup item) { return item.GroupType == ParameterGroupType.Reference; }) : groups.Find(delegate(ParameterGroup item) { return item.GroupType == ParameterGroupType.Reference || item.GroupType == ParameterGroupType.Link; });
			// The entry is stored under the found group's own Id; a lookup that finds nothing is
			// not cached and is queried again next time.
			if (group != null && cache != null)
			{
				cache[group.Key.Id] = group;
			}

			return group;
		}

		/// <summary>
		/// Builds one INSERT...SELECT DISTINCT into xAccessRights from a link table left-joined to
		/// the master group's object table. isReverse swaps roles so the slave group is treated as
		/// master, and its objects supply author, access group and stage.
		/// </summary>
		private static Query xPrepare_Create_xAccessRights(DatabaseGateway database, string linksTable, string linksTableAlias, string masterTableAlias,
			ParameterGroup linkGroup, ParameterGroup masterGroup, ParameterGroup slaveGroup, bool isReverse)
		{
			if (database == null || linkGroup == null || (!isReverse && masterGroup == null) || (isReverse && slaveGroup == null))
			{
				return null;
			}

			// linksMasterGroup is the side whose objects supply the copied values; a null value
			// here stops the build.
			ParameterGroup linksMasterGroup = isReverse ? slaveGroup : masterGroup;
			ParameterGroup linksSlaveGroup = isReverse ? masterGroup : slaveGroup;

			// бывает при создании экземпляра подчиненной группы с наследованием кодов авторизации от master-группы
			if (linksMasterGroup == null)
			{
				return null;
			}

			// Whether a StageID column is read from the joined table or 0 is written instead.
			bool supportsStages = linksMasterGroup.SupportsStages;

			InsertSelectQueryBuilder insertQuery = InsertSelectQueryBuilder.Create(database.GetTableName(SystemTables.xAccessRights), database.GetTableName(linksTable, linksTableAlias), database);
			insertQuery.Select.Distinct = true;
			// Regular link tables drop rows with a nonzero DeletedChangelistID. Cross-reference
			// links use the CrossLinks table, where the row's MasterGroupID must also equal the
			// acting master group.
			if (linkGroup.LinkType != LinkType.AnyReference)
			{
				insertQuery.Select.Where.AddTerm(database.GetFieldName(linksTableAlias), LinkSystemFields.DeletedChangelistID, "=", 0);
			}
			else
			{
				insertQuery.Select.Where.AddTerm(database.GetFieldName(linksTableAlias), Fields.CrossLinks.MasterGroupID, "=", linksMasterGroup.Key.Id);
				insertQuery.Select.Where.AddTerm(database.GetFieldName(linksTableAlias), Fields.CrossLinks.DeleteChangeListID, "=", 0);
			}

			{
				// The ten insert columns are listed in the same order as the select fields below;
				// the two lists must stay aligned column for column.
				insertQuery.AddInsertField(database.GetFieldName(Fields.xAccessRights.AccessTypeID));
				insertQuery.AddInsertField(database.GetFieldName(Fields.xAccessRights.ReferenceID));
				insertQuery.AddInsertField(database.GetFieldName(Fields.xAccessRights.ObjectID));
				insertQuery.AddInsertField(database.GetFieldName(Fields.xAccessRights.xReferenceID));
				insertQuery.AddInsertField(database.GetFieldName(Fields.xAccessRights.xObjectID));
				insertQuery.AddInsertField(database.GetFieldName(Fields.xAccessRights.xAccessObjectID));
				insertQuery.AddInsertField(database.GetFieldName(Fields.xAccessRights.LinkTypeID));
				insertQuery.AddInsertField(database.GetFieldName(Fields.xAccessRights.xAuthorID));
				insertQuery.AddInsertField(database.GetFieldName(Fields.xAccessRights.xReferenceAuthorGroupID));
				insertQuery.AddInsertField(database.GetFieldName(Fields.xAccessRights.StageID));

				// Access type, group IDs for regular links, link type and reference author group
				// are embedded as literal values, while object IDs, author, access group and stage
				// come from the joined rows.
				insertQuery.Select.AddField(database.GetFieldName(String.Empty, ((int)AccessTypeID.Link).ToString(), Fields.xAccessRights.AccessTypeID.EnumToString()));
				if (linkGroup.LinkType != LinkType.AnyReference)
				{
					insertQuery.Select.AddField(database.GetFieldName(String.Empty, linksSlaveGroup.Key.Id.ToString(), Fields.xAccessRights.ReferenceID.EnumToString()));
				}
				else
				{
					// Cross-reference links carry their group IDs per row, so ReferenceID and
					// xReferenceID are taken from the CrossLinks group columns, swapped when
					// isReverse is set.
					insertQuery.Select.AddField(database.GetFieldName(linksTableAlias, isReverse ? database.GetFieldName(Fields.CrossLinks.MasterGroupID) : database.GetFieldName(Fields.CrossLinks.SlaveGroupID), Fields.xAccessRights.ReferenceID.ToString()));
				}

				insertQuery.Select.AddField(database.GetFieldName(linksTableAlias, isReverse ? database.GetFieldName(Fields.CrossLinks.MasterID) : database.GetFieldName(Fields.CrossLinks.SlaveID), Fields.xAccessRights.ObjectID.ToString()));

				if (linkGroup.LinkType != LinkType.AnyReference)
				{
					insertQuery.Select.AddField(database.GetFieldName(String.Empty, linksMasterGroup.Key.Id.ToString(), Fields.xAccessRights.xReferenceID.EnumToString()));
				}
				else
				{
					insertQuery.Select.AddField(database.GetFieldName(linksTableAlias, isReverse ? database.GetFieldName(Fields.CrossLinks.SlaveGroupID) : database.GetFieldName(Fields.CrossLinks.MasterGroupID), Fields.xAccessRights.xReferenceID.ToString()));
				}

				insertQuery.Select.AddField(database.GetFieldName(linksTableAlias, isReverse ? database.GetFieldName(Fields.CrossLinks.SlaveID) : database.GetFieldName(Fields.CrossLinks.MasterID), Fields.xAccessRights.xObjectID.ToString()));
				// The master's AccessRightsGroupID is copied, with NULL written as 0, only when
				// the acting master has the object-rights bit; otherwise 0 is written for every
				// row.
				if ((linksMasterGroup.CheckAccess & CheckObjectsAccessRights) == CheckObjectsAccessRights)
				{
					insertQuery.Select.AddField(database.GetFieldName(String.Empty, database.SystemFunctions.IsNull(database.GetFieldName(SystemFields.AccessRightsGroupID), "0"), Fields.xAccessRights.xAccessObjectID.ToString()));
				}
				else
				{
					insertQuery.Select.AddField(database.GetFieldName(String.Empty, 0.ToString(), Fields.xAccessRights.xAccessObjectID.EnumToString()));
				}

				insertQuery.Select.AddField(database.GetFieldName(String.Empty, linkGroup.Key.Id.ToString(), Fields.xAccessRights.LinkTypeID.EnumToString()));
				insertQuery.Select.AddField(database.GetFieldName(String.Empty, database.SystemFunctions.IsNull(database.GetFieldName(SystemFields.AuthorID), "0"), Fields.xAccessRights.xAuthorID.ToString()));
				insertQuery.Select.AddField(database.GetFieldName(String.Empty, linksMasterGroup.AuthorAccessGroupId.ToString(), Fields.xAccessRights.xReferenceAuthorGroupID.EnumToString()));
				if (supportsStages)
				{
					insertQuery.Select.AddField(database.GetFieldName(String.Empty, database.SystemFunctions.IsNull(database.GetFieldName(SystemFields.StageID), "0"), Fields.xAccessRights.StageID.ToString()));
				}
				else
				{
					insertQuery.Select.AddField(database.GetFieldName(String.Empty, 0.ToString(), Fields.xAccessRights.StageID.EnumToString()));
				}
			}

			// The join alias is the literal text masterTable while the On term uses
			// masterTableAlias, so callers must pass that same text, as xCreate_xAccessRights
			// does. The left outer join keeps link rows whose master object is missing, and IsNull
			// then writes 0 for their author, access group and stage.
			insertQuery.Select.AddJoin(linksMasterGroup, "masterTable", Database.Select.JoinType.LeftOuter).On.AddTerm(linksTableAlias, (!isReverse) ? database.GetFieldName(Fields.CrossLinks.MasterID) : database.GetFieldName(Fields.CrossLinks.SlaveID), "=", masterTableAlias, database.GetFieldName(SystemFields.ObjectID));
			return insertQuery;
		}

		public static void xCreate_xAccessRights(DatabaseGateway database, int referenceID)
		{
			// Rebuilds every Link row of one reference from its link tables.
			if (database == null || referenceID == 0)
			{
				return;
			}

			// The session is named with the UTC time and thread ID. An early return or an
			// exception leaves the block without reaching Commit at the end.
			using (DatabaseSession session = new DatabaseSession(database, "xCreate_xAccessRights (" + DateTime.UtcNow + ", " + Thread.CurrentThread.ManagedThreadId, false))
			{
				// Support is checked inside the session, so the table lookup runs within it.
				if (!IsXRefsSupported(database))
				{
					return;
				}

				// Оптимизация получения данных групп
				Dictionary<int, ParameterGroup> cache = new Dictionary<int, ParameterGroup>();
				ParameterGroupsGateway gateway = new ParameterGroupsGateway(database, null);
				// The full group tree of the reference is loaded once, and both the master lookup
				// and the link list come from it.
				List<ParameterGroup> groups = gateway.GetParameterGroupTree(new GuidKey(referenceID, Guid.Empty), LoadChildParameterGroupsMode.All, true);

				// Кэш основной группы
				ParameterGroup masterGroup = groups.Find(delegate(ParameterGroup group) { return group.GroupType == ParameterGroupType.Reference; });
				// If the tree has no Reference group, null is cached under referenceID, and later
				// lookups of that ID return null without a query.
				cache[referenceID] = masterGroup;

				// Очистка записей от невалидных развязок (предварительно)
				Query cleanQuery = xPreparePurgeInvalidLinksQuery(database);
				// The orphan purge is not limited to this reference; it clears invalid rows
				// table-wide before the rebuild.
				if (cleanQuery != null) cleanQuery.ExecuteNonQuery(false);

				// Шаблон по группе (только развязки с разрешениями)
				List<ParameterGroup> group2LinksGroups = groups.FindAll(
					delegate(ParameterGroup group)
					{
						// Only link groups passing IsLinkSupported with its access check are
						// rebuilt; the removal below selects its groups without that check.
						return IsLinkSupported(group);
					});

				// Применение кэширования
				group2LinksGroups.ForEach(delegate(ParameterGroup item)
				{
					// Pre-filling the cache lets GetParameterGroup below return these groups
					// without queries when a link's end is itself one of them.
					cache[item.Key.Id] = item;
				});

				// Удаление развязок
				xRemoveReferenceLinks(database, referenceID);
				// xRemoveReferenceLinks runs first because the INSERT...SELECT has no not-exists
				// guard; leftover rows would be duplicated by the rebuild.
				for (int iLinkedGroup = 0; iLinkedGroup < group2LinksGroups.Count; iLinkedGroup++)
				{
					// Cross-reference links read CrossLinks; all others read the link group's own
					// table.
					ParameterGroup linkGroup = group2LinksGroups[iLinkedGroup];
					// Имя проверяемой таблицы
					string tableName = (linkGroup.LinkType != LinkType.AnyReference) ? linkGroup.TableName : SystemTables.CrossLinks.ToString();
					// Загрузка групп
					ParameterGroup masterLinkGroup = GetParameterGroup(database, linkGroup.MasterGroupId, cache);
					// Each end is looked up through the cache as a Reference group only.
					ParameterGroup slaveLinkGroup = GetParameterGroup(database, linkGroup.SlaveGroupId, cache);

					// Вставка записей
					bool bidirectional =
						(linkGroup.CheckAccess & (int)AccessRightsToGroups.LinkedBidirectional) == (int)AccessRightsToGroups.LinkedBidirectional;
					// Direction table: bidirectional writes both orientations; LinkedSlave without
					// bidirectional writes only the reversed one; every other value writes only
					// the forward one.
					bool singleDirection = !bidirectional &&
						(linkGroup.CheckAccess & (int)AccessRightsToGroups.LinkedSlave) == (int)AccessRightsToGroups.LinkedSlave;
					// Nothing is inserted for a link unless CanCreateLink passes for its stored
					// master and slave.
					if (CanCreateLink(linkGroup, masterLinkGroup, slaveLinkGroup))
					{
						string linksTableAlias = "linksTable";
						string masterTableAlias = "masterTable";
						if (!singleDirection || bidirectional)
						{
							// Forward pass: master objects supply author, access group and stage.
							InsertSelectQueryBuilder query = (InsertSelectQueryBuilder)xPrepare_Create_xAccessRights(database, tableName, linksTableAlias, masterTableAlias, linkGroup, masterLinkGroup, slaveLinkGroup, false);
							if (query != null)
							{
								// Each INSERT...SELECT runs with CommandTimeout set to 21600
								// seconds (6 hours) through FixValue.
								using (new FixValue<int>(query.Database, "CommandTimeout", (int)TimeSpan.FromHours(6).TotalSeconds, true))
								{
									query.ExecuteNonQuery(false);
								}
							}
						}
						if (singleDirection || bidirectional)
						{
							// Reverse pass: slave objects act as masters and supply the copied
							// values.
							InsertSelectQueryBuilder query = (InsertSelectQueryBuilder)xPrepare_Create_xAccessRights(database, tableName, linksTableAlias, masterTableAlias, linkGroup, masterLinkGroup, slaveLinkGroup, true);
							if (query != null)
							{
								using (new FixValue<int>(query.Database, "CommandTimeout", (int)TimeSpan.FromHours(6).TotalSeconds, true))
								{
									query.ExecuteNonQuery(false);
								}
							}
						}
					}
				}

				// Фиксация транзакции
				session.Commit();
			}
		}

		public static void xRemoveReferenceLinks(DatabaseGateway database, int referenceID)
		{
			// Unsupported servers, a null gateway or reference 0 make this a no-op.
			if (database == null || referenceID == 0 || !IsXRefsSupported(database))
			{
				return;
			}

			// Оптимизация получения данных групп
			Dictionary<int, ParameterGroup> cache = new Dictionary<int, ParameterGroup>();

			ParameterGroupsGateway gateway = new ParameterGroupsGateway(database, null);
			// The whole tree is loaded so every link group under the reference is examined.
			ParameterGroupCollection groups = gateway.GetParameterGroupTree(new GuidKey(referenceID, Guid.Empty), LoadChildParameterGroupsMode.All, true);

			// Только линки
			List<ParameterGroup> group2LinksGroups = new List<ParameterGroup>(groups.Count);
			// All CanRemoveLink decisions are made first and the deletes run afterwards, so no
			// decision is taken after rows have been deleted.
			for (int iLinksGroup = 0; iLinksGroup < groups.Count; iLinksGroup++)
			{
				ParameterGroup linksGroup = groups[iLinksGroup];
				// false skips the linked-access check, so link groups whose rights bits are
				// cleared are still considered for removal.
				if (IsLinkSupported(linksGroup, false))
				{
					ParameterGroup masterLinkGroup = GetParameterGroup(database, linksGroup.MasterGroupId, cache);
					ParameterGroup slaveLinkGroup = GetParameterGroup(database, linksGroup.SlaveGroupId, cache);
					// The end groups come from a local cache; a missing end reaches CanRemoveLink
					// as null.
					if (CanRemoveLink(referenceID, linksGroup, masterLinkGroup, slaveLinkGroup))
					{
						group2LinksGroups.Add(linksGroup);
					}
				}
			}

			// Each delete executes immediately. Called from xCreate_xAccessRights it runs inside
			// that session; called directly it uses whatever session the gateway already has.
			group2LinksGroups.ForEach(delegate(ParameterGroup linksGroup)
			{
				xRemove_LinksGroup(database, linksGroup);
			});
		}

		// Удаление записей, затрагивающий справочник
		public static int xRemoveReference(DatabaseGateway database, int referenceID)
		{
			// ReSharper disable once InconsistentNaming
			if (database == null || referenceID == 0 || !IsXRefsSupported(database))
			{
				// Returns 0 without touching the table when xRefs are unsupported.
				return 0;
			}

			// ReSharper disable once ConvertToConstant.Local
			DeleteQueryBuilder query = DeleteQueryBuilder.Create(database.GetTableName(SystemTables.xAccessRights), database);
			// текущий надо было удалить на этапе предварительной детекции удаляемых объектов, удаление развязок кросс-класса теперь выполняются синхронизированно с деревом объектов (не очищают связку)
			{
				// Rows are matched by referenceID on the master-side column and on the slave-side
				// column, with no AccessTypeID filter, so Object and Link rows alike are
				// candidates.
				TermBlock xreferenceIDBlock = query.Where.AddBlock(LogicalOperatorType.Or);
				xreferenceIDBlock.AddTerm(Fields.xAccessRights.xReferenceID, "=", referenceID);
			}
			{
				TermBlock referenceIDBlock = query.Where.AddBlock(name: String.Empty);
				referenceIDBlock.AddTerm(Fields.xAccessRights.ReferenceID, "=", referenceID);
			}
			// Returns the affected row count reported by ExecuteNonQuery, under a 6-hour command
			// timeout.
			using (new FixValue<int>(query.Database, "CommandTimeout", (int)TimeSpan.FromHours(6).TotalSeconds, true))
			{
				return query.ExecuteNonQuery(false);
			}
		}

		// Удаление записей, затрагивающий группу развязки
		private static int xRemove_LinksGroup(DatabaseGateway database, ParameterGroup linksGroup)
		{
			// Non-link groups return 0; a link group is reduced to its master, slave and own IDs.
			if (database == null || linksGroup == null || !linksGroup.IsLink)
			{
				return 0;
			}

			return xRemove_LinksGroup(database, linksGroup.MasterGroupId, linksGroup.SlaveGroupId, linksGroup.Key.Id);
		}

		private static int xRemove_LinksGroup(DatabaseGateway database, int masterGroupID, int slaveGroupID, int linkTypeID)
		{
			// A zero master group or link type deletes nothing; a zero slave group is allowed and
			// drops the slave-group terms.
			if (database == null || masterGroupID == 0 || linkTypeID == 0)
			{
				return 0;
			}

			// ReSharper disable ConvertToConstant.Local
			DeleteQueryBuilder query = DeleteQueryBuilder.Create(database.GetTableName(SystemTables.xAccessRights), database);
			// Only Link rows of this link type are touched, in both orientations.
			query.Where.AddTerm(Fields.xAccessRights.AccessTypeID, "=", (int)AccessTypeID.Link);
			query.Where.AddTerm(Fields.xAccessRights.LinkTypeID, "=", linkTypeID);
			TermBlock mainBlock = query.Where.AddBlock(LogicalOperatorType.Or);
			{
				// plusBlock matches rows stored master-to-slave (xReferenceID master, ReferenceID
				// slave); minusBlock holds the terms for the opposite orientation. Objects are not
				// filtered, so every pair of the link type between these groups is matched.
				TermBlock plusBlock = mainBlock.AddBlock(LogicalOperatorType.And);
				TermBlock minusBlock = mainBlock.AddBlock(name: String.Empty);
				plusBlock.AddTerm(Fields.xAccessRights.xReferenceID, "=", masterGroupID);
				if (slaveGroupID != 0) plusBlock.AddTerm(Fields.xAccessRights.ReferenceID, "=", slaveGroupID);
				if (slaveGroupID != 0) minusBlock.AddTerm(Fields.xAccessRights.xReferenceID, "=", slaveGroupID);
				minusBlock.AddTerm(Fields.xAccessRights.ReferenceID, "=", masterGroupID);
			}
			// ReSharper restore ConvertToConstant.Local
			using (new FixValue<int>(query.Database, "CommandTimeout", (int)TimeSpan.FromHours(6).TotalSeconds, true))
			{
				// The returned count is the affected rows from ExecuteNonQuery, run under a 6-hour
				// command timeout.
				return query.ExecuteNonQuery(false);
			}
		}
		#endregion
	}
}

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Links
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Enums;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.ChangingData;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Database.Terms;
	using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

	/// <summary>
	/// Помощник построения запросов <see cref="ReferenceGateway"/>, <see cref="ReferenceGateway"/> для перезаписи ссылок.
	/// </summary>
	public class MultipleLinkQueriesBuilder : BaseLinkQueriesBuilder
	{
		/// <summary>
		/// Псевдоним для перекрестных ссылок.
		/// </summary>
		private const string _crossLinksAlias = "cl";

		/// <summary>
		/// Псевдоним для данных перекрестных ссылок.
		/// </summary>
		private const string _crossLinksDataAlias = "d";

		/// <summary>
		/// Конструктор класса <see cref="MultipleLinkQueriesBuilder"/> для <see cref="ReferenceGateway"/>.
		/// </summary>
		/// <param name="gateway"><see cref="ReferenceGateway"/>, для которого строятся запросы.</param>
		public MultipleLinkQueriesBuilder(ReferenceGateway gateway)
			: base(gateway)
		{
		}

		/// <summary>
		/// Конструктор класса <see cref="MultipleLinkQueriesBuilder"/> для <see cref="ComplexHierarchyReferenceGateway"/>.
		/// </summary>
		/// <param name="gateway"><see cref="ComplexHierarchyReferenceGateway"/>, для которого строятся запросы.</param>
		/// <param name="clientViewId">Идентификатор дерева в котором работает пользователь.</param>
		public MultipleLinkQueriesBuilder(ComplexHierarchyReferenceGateway gateway, int clientViewId = -1)
			: base(gateway, clientViewId)
		{
		}

		/// <summary>
		/// Строит запросы <see cref="ReferenceGateway"/>, <see cref="ReferenceGateway"/> для перезаписи объекта.
		/// </summary>
		/// <param name="linkGroup">Группа ссылок, в контексте которой создаются, удаляются ссылки.</param>
		/// <param name="batch">Пакет, в который добавляется запрос.</param>
		/// <param name="adding">Есть ли удаляемые из БД в данной транзакции ссылки.</param>
		/// <param name="addLinksMap">Словарь ссылок для добавления, где ключ - неразвернутость (false) или развернутость (true) ссылки (swapped).</param>
		/// <param name="removeLinksMap">Словарь ссылок для удаления, где ключ - неразвернутость (false) или развернутость (true) ссылки (swapped).</param>
		/// <param name="recursion">Каскадная рекурсия - если true, то строятся запросы создания/удаления ссылочных прав перекрестных ссылок.</param>
		/// <param name="mergeMode">Режим слияния</param>
		public void BuildLinkQueries(
			ParameterGroup linkGroup,
			Batch batch,
			bool adding,
			Dictionary<bool, Dictionary<int, List<int>>> addLinksMap,
			Dictionary<bool, Dictionary<int, List<int>>> removeLinksMap,
			bool recursion = false,
			bool mergeMode = false)
		{
			// The order matters: old links that a limited rule replaces are removed first, then
			// the new links are inserted, and only then are the requested links removed.
			BuildDeleteOldLinksQueries(linkGroup, batch, addLinksMap, mergeMode);
			// True only for symmetric OneToOne links. In that case the step above has already
			// queued the removal of the old links, so the add step must not queue it a second
			// time.
			bool avoidInvalidatingLimitedLink = linkGroup.LinkType == LinkType.OneToOne && !linkGroup.IsAsymmetricLink;

			BuildAddLinkQueries(linkGroup, batch, adding, addLinksMap, recursion, avoidInvalidatingLimitedLink, mergeMode);
			BuildDeleteLinkQueries(linkGroup, batch, removeLinksMap, recursion);
		}

		private void BuildDeleteOldLinksQueries(
			ParameterGroup linkGroup,
			Batch batch,
			Dictionary<bool, Dictionary<int, List<int>>> addLinksMap,
			bool mergeMode)
		{
			bool isAsymmetricLink = linkGroup.IsAsymmetricLink;

			if (!linkGroup.IsLinkLimited || isAsymmetricLink)
			{
				return;
			}

			List<LinkSaveData> linkData = new List<LinkSaveData>();
			foreach (var addLinks in addLinksMap)
			{
				bool swapped = addLinks.Key;
				bool isMasterNotSwappedOneToMany = linkGroup.LinkType == LinkType.OneToMany && !swapped;
				bool isSlaveSwappedManyToOne = linkGroup.LinkType == LinkType.ManyToOne && swapped;

				if (isMasterNotSwappedOneToMany || isSlaveSwappedManyToOne || linkGroup.LinkType == LinkType.OneToOne)
				{
					foreach (var masterIdsList in addLinks.Value)
					{
						// The master id is set to 0, so only the value built from slaveId can pass
						// the "> 0" checks in the limited-delete builders. Which Real side that
						// value lands on depends on swapped.
						linkData.AddRange(masterIdsList.Value.Select(slaveId => new LinkSaveData(0, slaveId, swapped)));
					}
				}
			}

			// Always passes adding: false, so the delete-by-id queries are queued here even when
			// the caller is adding objects.
			BuildDeleteExistingLimitedLinkQuery(linkGroup, batch, adding: false, linkData, mergeMode);
		}

		/// <summary>
		/// Строит запрос  <see cref="ReferenceGateway"/>, <see cref="ReferenceGateway"/> для добавления ссылки.
		/// </summary>
		/// <param name="linkGroup">Группа ссылок, в контексте которой создаются, удаляются ссылки.</param>
		/// <param name="batch">Пакет, в который добавляется запрос.</param>
		/// <param name="adding">Есть ли добавляемые или удаляемые из БД в данной транзакции ссылки.</param>
		/// <param name="linkMap">Словарь ссылок, где ключ - неразвернутость (false) или развернутость (true) ссылки (swapped), значение - Id объектов приведенного справочника, свойство Id которых создаваемой ссылки.</param>
		/// <param name="recursion">Каскадная рекурсия - если true, то строятся запросы создания/удаления ссылочных прав перекрестных ссылок.</param>
		/// <param name="avoidInvalidatingLimitedLink">Не удалять другие ограниченные (подчиненные) связи?</param>
		/// <param name="mergeMode">Режим слияния</param>
		public void BuildAddLinkQueries(
			ParameterGroup linkGroup,
			Batch batch,
			bool adding,
			Dictionary<bool, Dictionary<int, List<int>>> linkMap,
			bool recursion = false,
			bool avoidInvalidatingLimitedLink = false,
			bool mergeMode = false)
		{
			if (linkGroup == null)
			{
				throw new ArgumentNullException(nameof(linkGroup));
			}

			if (batch == null)
			{
				throw new ArgumentNullException(nameof(batch));
			}

			if (linkMap.IsNullOrEmpty())
			{
				return;
			}

			foreach (var linkData in linkMap)
			{
				BuildAddLinkQueries(linkGroup, batch, adding, linkData.Key, linkData.Value, recursion, avoidInvalidatingLimitedLink, mergeMode);
			}
		}

		private void BuildAddLinkQueries(
			ParameterGroup linkGroup,
			Batch batch,
			bool adding,
			bool swapped,
			Dictionary<int, List<int>> masterToSlaveIds,
			bool recursion = false,
			bool avoidInvalidatingLimitedLink = false,
			bool mergeMode = false)
		{
			if (masterToSlaveIds.IsNullOrEmpty())
			{
				return;
			}

			List<LinkSaveData> masterToSlaveTable = BuildMasterToSlaveTable(masterToSlaveIds, swapped);

			BuildAddLinkQueries(linkGroup, batch, adding, swapped, masterToSlaveTable, recursion, avoidInvalidatingLimitedLink, mergeMode);
		}

		internal void BuildAddLinkQueries(
			ParameterGroup linkGroup,
			Batch batch,
			bool adding,
			bool swapped,
			List<LinkSaveData> masterToSlaveTable,
			bool recursion = false,
			bool avoidInvalidatingLimitedLink = false,
			bool mergeMode = false)
		{
			// Direction-0 rows of each pair are split into Forward and Backward before any delete
			// or insert looks at the Direction column.
			if (linkGroup.IsAsymmetricLink)
			{
				foreach (LinkSaveData record in masterToSlaveTable)
				{
					AddDuplicateRecordsQuery(batch, linkGroup, record.RealMasterId, record.RealSlaveId);
				}
			}

			// Asymmetric links clear old limited links for each direction separately. Symmetric
			// ones use the table-wide delete unless the caller has already done it.
			if (linkGroup.IsLinkLimited)
			{
				if (linkGroup.IsAsymmetricLink)
				{
					BuildDeleteExistingLimitedAsymmetricLinkQuery(linkGroup, batch, adding, swapped, masterToSlaveTable);
				}
				else if (!avoidInvalidatingLimitedLink)
				{
					BuildDeleteExistingLimitedLinkQuery(linkGroup, batch, adding, masterToSlaveTable, mergeMode);
				}
			}

			// Mirrored links are built only for a double-direction link inside one group, and only
			// on the first pass. The mirrored call passes recursion = true, so the reversal
			// happens once.
			bool biDirectional = !recursion && linkGroup.DoubleDirectionLink && linkGroup.MasterGroupId == linkGroup.SlaveGroupId;

			// The access rows are added before the link rows, once for each record. The last
			// argument is the inverse of biDirectional.
			BuildAddAccessQuery(linkGroup, batch, biDirectional, masterToSlaveTable);

			if (adding)
			{
				BuildInsertLinkQueryForAddingObjects(linkGroup, batch, swapped, masterToSlaveTable);
			}
			else
			{
				BuildInsertLinkQueryForExistingObjects(linkGroup, batch, swapped, masterToSlaveTable);
			}

			if (biDirectional)
			{
				// Swaps SlaveId and MasterId in every record and keeps the same swapped flag.
				var reverseMasterToSlaveTable = ReverseMasterToSlaveTable(masterToSlaveTable, swapped);

				// The mirrored pass uses the default avoidInvalidatingLimitedLink and mergeMode
				// values (both false), not the ones given to this call.
				BuildAddLinkQueries(linkGroup, batch, adding, swapped, reverseMasterToSlaveTable, true);
			}
		}

		private void BuildAddAccessQuery(ParameterGroup linkGroup, Batch batch, bool biDirectional, IEnumerable<LinkSaveData> dataList)
		{
			foreach (LinkSaveData data in dataList)
			{
				LinkInheritedAccessHelper.BatchAddInsertLinkQuery(batch, Database, linkGroup, data.RealMasterId, data.RealSlaveId, 0, 0, !biDirectional);
			}
		}

		private void BuildInsertLinkQueryForAddingObjects(
			ParameterGroup linkGroup,
			Batch batch,
			bool swapped,
			List<LinkSaveData> masterToSlaveTable)
		{
			DatabaseNaming naming = Database.Naming;

			SystemFunctions systemFunctions = Database.SystemFunctions;

			int linkCount = masterToSlaveTable.Count;
			// Every server other than PostgreSql gets the Oracle-style constant select.
			bool oracleDialect = Database.DatabaseServer != DatabaseServerType.PostgreSql;

			// Конструируем запрос вставки в таблицу <LinkGroup> записей, подтверждающих создаваемую ссылку между объектами <MasterGroup> и <SlaveGroup>.
			string dataTableAlias = naming.GetFieldName(UniqueNaming.GenerateGlobalUniqueAlias("LinkData"));

			ConstantSelectQueryBuilder selectValuesQuery = ConstantSelectQueryBuilder.Create(dataTableAlias, Database, linkCount, oracleDialect);
			selectValuesQuery.UseMultipleOptions(linkCount);

			List<LinkSystemFields> queryFields = new List<LinkSystemFields>(6);
			AddLinkSystemFieldsToQuery(selectValuesQuery,
				linkGroup,
				masterToSlaveTable.Select(x => (x.RealMasterId, x.RealSlaveId)),
				swapped ? LinkDirection.FromSlave : LinkDirection.FromMaster,
				queryFields);

			InsertSelectQueryBuilder insertQuery = InsertSelectQueryBuilder
				.Create(naming.GetTableName(linkGroup.TableName), dataTableAlias, Database)
				.AddInsertFields(queryFields);

			// Distinct keeps a pair that occurs twice in the table from being inserted twice.
			insertQuery.Select
				.Distinct(true)
				.AddFields(queryFields.ToArray())
				.CreateRecursiveQuery(dataTableAlias).AddFields(queryFields.ToArray()) // Запрос для выбора из временной таблицы
				.RecursiveUnion.AddSelectQuery(selectValuesQuery, true);

			batch.AddQuery(insertQuery);

			// When the main group supports desktop, AddedClientViewId is already in queryFields
			// with ClientViewId. The join-based value below is added only when it does not.
			if (Group.SupportsDesktop)
			{
				return;
			}

			// Returns when the linked group does not support desktop. Otherwise the added-view id
			// is taken from the linked target record.
			if (!GetIsLinkedReferencesSupportDesktop(linkGroup, out var linkTargetGroup, checkMainGroup: false))
			{
				return;
			}

			string dataTableReference = selectValuesQuery.Alias(linkTargetGroup);

			insertQuery.AddInsertFields(new[] { LinkSystemFields.AddedClientViewID });
			// The left join may find no target row added in this view. In that case IsNull turns
			// the missing value into 0.
			insertQuery.Select.AddValueField(systemFunctions.IsNull(insertQuery.Select.Field(dataTableReference, SystemFields.AddedClientViewId), 0));

			// Joins on MasterId when the target is the master group of the link, and on SlaveId
			// otherwise.
			var masterGroupFieldName = linkTargetGroup.Key.Id == linkGroup.MasterGroupId ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID;

			Join join = insertQuery.Select.AddJoin(linkTargetGroup, dataTableReference, JoinType.LeftOuter);
			join.On.AddTermEquals(dataTableReference, SystemFields.Id, dataTableAlias, masterGroupFieldName);
			join.On.AddTermEquals(dataTableReference, SystemFields.Deleted, 0);
			// Only a target record that is not deleted and was added in the current client view
			// gives its AddedClientViewId.
			join.On.AddTermEquals(dataTableReference, SystemFields.AddedClientViewId, ClientViewId);
		}

		private void BuildInsertLinkQueryForExistingObjects(
			ParameterGroup linkGroup,
			Batch batch,
			bool swapped,
			List<LinkSaveData> masterToSlaveTable)
		{
			// Capacity and rows both come from the deduplicated set, not from the raw table.
			HashSet<(int masterId, int slaveId)> existingLinks = PrepareInsertLinks(linkGroup, masterToSlaveTable);

			string dataTableAlias = AliasBuilder.BuildForGroup(linkGroup);
			string checkExistsJoinAlias = dataTableAlias + "j";

			InsertQueryBuilder insertQuery = InsertQueryBuilder
				.Create(linkGroup, Database)
				.SetQueryName("DA351C20-F6EA-4FDA-A046-9FD63B51D512");

			insertQuery.UseMultipleOptions(existingLinks.Count); // нужно для того, чтобы на основании существующих значений строился запрос вставки - с 13R1 запросы вставки по умолчанию заменяют множество значений одним (с 3-ей реализацией RecursiveCte)

			MultipleQueryOptions multipleOptions = insertQuery.MultipleOptions;

			multipleOptions.DataTableAlias = dataTableAlias;

			LinkDirection masterDirection;
			LinkDirection slaveDirection;

			// Inserted rows get slaveDirection. The existence check below ignores rows whose
			// Direction equals masterDirection. Example: when not swapped, rows are inserted as
			// Forward, and an existing Backward row for the same pair does not block them.
			if (!swapped)
			{
				masterDirection = LinkDirection.FromSlave;
				slaveDirection = LinkDirection.FromMaster;
			}
			else
			{
				masterDirection = LinkDirection.FromMaster;
				slaveDirection = LinkDirection.FromSlave;
			}

			AddLinkSystemFieldsToQuery(insertQuery,
				linkGroup,
				existingLinks,
				slaveDirection);

			// Временный путь - т.к., использование контекстного поля не работает
			TermBlock termBlock = multipleOptions.AddCheckExistenceJoin(checkExistsJoinAlias, LinkSystemFields.MasterID).On;
			termBlock.AddTermEquals(checkExistsJoinAlias, LinkSystemFields.MasterID, dataTableAlias, LinkSystemFields.MasterID);
			termBlock.AddTermEquals(checkExistsJoinAlias, LinkSystemFields.SlaveID, dataTableAlias, LinkSystemFields.SlaveID);

			// Only rows with State 0 and Deleted 0 count as existing, so a soft-deleted row does
			// not block a re-insert.
			if (linkGroup.SupportsDesktop)
			{
				insertQuery
					.WithTerm(checkExistsJoinAlias, LinkSystemFields.MasterVersion, OperationType.Equal, 0)
					.WithTerm(checkExistsJoinAlias, LinkSystemFields.SlaveVersion, OperationType.Equal, 0);
			}

			if (linkGroup.IsAsymmetricLink)
			{
				insertQuery.WithTerm(checkExistsJoinAlias, LinkSystemFields.Direction, OperationType.NotEqual, (int)masterDirection);
			}

			// Narrows the existence check to the desktop terms of the current view. Entity and
			// deleted terms are left out.
			AddLinkDesktopTerms(linkGroup, insertQuery, masterIds: null, slaveIds: null, editableLinkGroupAlias: checkExistsJoinAlias, addChangingSameValue: false, isDeleting: false, mergeMode: false);

			batch.AddQuery(insertQuery);
		}

		/// <summary>
		/// Sets one row of values for each pair. The column set is the same for every row and
		/// depends on the desktop support of the main group and the link group, and on whether the
		/// link is asymmetric.
		/// </summary>
		private void AddLinkSystemFieldsToQuery(
			FieldValuesQueryBuilder query,
			ParameterGroup linkGroup,
			IEnumerable<(int masterId, int slaveId)> masterToSlaveTable,
			LinkDirection direction,
			List<LinkSystemFields> fields = null)
		{
			bool isMainGroupSupportDesktop = Group.SupportsDesktop;
			bool isLinkGroupSupportDesktop = linkGroup.SupportsDesktop;
			bool isAsymmetricLinkTable = linkGroup.IsAsymmetricLink;

			// fields is null for the plain insert, which takes its columns from the values that
			// are set. The insert-select fills it so that its column list matches the values.
			fields?.AddRange(new[] { LinkSystemFields.MasterID, LinkSystemFields.SlaveID });

			if (isMainGroupSupportDesktop)
			{
				fields?.Add(LinkSystemFields.AddedClientViewID);
			}

			if (isLinkGroupSupportDesktop)
			{
				fields?.AddRange(new[] { LinkSystemFields.MasterVersion, LinkSystemFields.SlaveVersion });
			}

			if (isAsymmetricLinkTable)
			{
				fields?.Add(LinkSystemFields.Direction);
			}

			foreach (var (masterId, slaveId) in masterToSlaveTable)
			{
				query.SetFieldValue(LinkSystemFields.MasterID, masterId);
				query.SetFieldValue(LinkSystemFields.SlaveID, slaveId);

				if (isMainGroupSupportDesktop)
				{
					query.SetFieldValue(LinkSystemFields.AddedClientViewID, ClientViewId);
				}

				if (isLinkGroupSupportDesktop)
				{
					query.SetFieldValue(LinkSystemFields.MasterVersion, 0);
					query.SetFieldValue(LinkSystemFields.SlaveVersion, 0);
				}

				if (isAsymmetricLinkTable)
				{
					query.SetFieldValue(LinkSystemFields.Direction, (int)direction);
				}
			}
		}

		/// <summary>
		/// Returns the distinct (RealMasterId, RealSlaveId) pairs to insert. For OneToOne the
		/// records are first keyed by SlaveId while walking backwards, so the earliest record for
		/// each slave wins. Example: [(1,5), (2,5)] sets 5→(2,5) and then 5→(1,5), so only (1,5) is
		/// kept.
		/// </summary>
		private static HashSet<(int masterId, int slaveId)> PrepareInsertLinks(ParameterGroup linkGroup, List<LinkSaveData> masterToSlaveTable)
		{
			IReadOnlyCollection<LinkSaveData> linksToInsert;

			if (linkGroup.LinkType == LinkType.OneToOne)
			{
				var masterToSlaveTableData = new Dictionary<int, LinkSaveData>(masterToSlaveTable.Count);

				for (int i = masterToSlaveTable.Count - 1; i >= 0; i--)
				{
					LinkSaveData record = masterToSlaveTable[i];
					masterToSlaveTableData[record.SlaveId] = record;
				}

				linksToInsert = masterToSlaveTableData.Values;
			}
			else
			{
				linksToInsert = masterToSlaveTable;
			}

			var existingLinks = new HashSet<(int masterId, int slaveId)>();

			foreach (var (masterId, slaveId) in linksToInsert.Select(x => (x.RealMasterId, x.RealSlaveId)))
			{
				existingLinks.Add((masterId, slaveId));
			}

			return existingLinks;
		}

		/// <summary>
		/// Строит запрос <see cref="ReferenceGateway"/>, <see cref="ReferenceGateway"/> для удаления ссылки.
		/// </summary>
		/// <param name="linkGroup">Группа ссылок, в контексте которой создаются, удаляются ссылки.</param>
		/// <param name="batch">Пакет, в который добавляется запрос.</param>
		/// <param name="linkMap">Словарь ссылок для удаления, где ключ - неразвернутость (false) или развернутость (true) ссылки (swapped), значение - Id объектов приведенного справочника, свойство Id которых удаляемой ссылки.</param>
		/// <param name="recursion">Каскадная рекурсия - если true, то строятся запросы создания/удаления ссылочных прав перекрестных ссылок.</param>
		public void BuildDeleteLinkQueries(
			ParameterGroup linkGroup,
			Batch batch,
			Dictionary<bool, Dictionary<int, List<int>>> linkMap,
			bool recursion = false)
		{
			// An empty or null map returns before the argument checks, so null linkGroup or batch
			// is accepted in that case. The add path checks its arguments first.
			if (linkMap.IsNullOrEmpty())
			{
				return;
			}

			ArgumentsValidator.ThrowIfParameterGroupIsNull(linkGroup);
			ArgumentsValidator.ThrowIfQueryIsNull(batch);

			foreach (var linkData in linkMap)
			{
				BuildDeleteLinkQueries(linkGroup, batch, linkData.Key, linkData.Value, recursion);
			}
		}

		private void BuildDeleteLinkQueries(
			ParameterGroup linkGroup,
			Batch batch,
			bool swapped,
			Dictionary<int, List<int>> masterToSlaveIds,
			bool recursion)
		{
			if (masterToSlaveIds.IsNullOrEmpty())
			{
				return;
			}

			List<LinkSaveData> masterToSlaveTable = BuildMasterToSlaveTable(masterToSlaveIds, swapped);

			BuildDeleteLinkQueries(linkGroup, batch, swapped, masterToSlaveTable, recursion);
		}

		/// <summary>
		/// Removes access before removing links. The physical delete touches only rows added in
		/// this client view when the main group supports desktop. Rows shared by all views are
		/// marked as deleted for this view instead.
		/// </summary>
		internal void BuildDeleteLinkQueries(
			ParameterGroup linkGroup,
			Batch batch,
			bool swapped,
			List<LinkSaveData> masterToSlaveTable,
			bool recursion = false)
		{
			int direction = swapped ? (int)LinkDirection.FromSlave : (int)LinkDirection.FromMaster;

			if (linkGroup.IsAsymmetricLink)
			{
				foreach (LinkSaveData record in masterToSlaveTable)
				{
					// The asymmetric split here uses RealMasterId and RealSlaveId, as do the
					// queries below.
					AddDuplicateRecordsQuery(batch, linkGroup, record.RealMasterId, record.RealSlaveId);
				}
			}

			BuildRemoveAccessQuery(linkGroup, batch, masterToSlaveTable);

			AppendDeleteLinksQuery(linkGroup, batch, direction, masterToSlaveTable);

			if (Group.SupportsDesktop)
			{
				AppendDesktopUpdateLinksQuery(linkGroup, batch, direction, masterToSlaveTable);
			}

			// Removes the mirrored link through LinkQueriesBuilder, with slave and master
			// exchanged for every record.
			if (!recursion && linkGroup.DoubleDirectionLink && linkGroup.MasterGroupId == linkGroup.SlaveGroupId)
			{
				LinkQueriesBuilder helper = new LinkQueriesBuilder(Database, Session, Group, ClientViewId, EncryptionSupported);

				foreach (LinkSaveData data in masterToSlaveTable)
				{
					helper.BuildDeleteLinkQueries(batch, linkGroup, swapped, data.SlaveId, data.MasterId, 0, 0, true);
				}
			}
		}

		/// <summary>
		/// Deletes by (MasterId, SlaveId) pairs. It is narrowed to non-deleted rows, to the
		/// requested direction for asymmetric links, and to rows added in this view when the main
		/// group supports desktop.
		/// </summary>
		private void AppendDeleteLinksQuery(ParameterGroup linkGroup, Batch batch, int direction, List<LinkSaveData> dataList)
		{
			string tableAlias = AliasBuilder.BuildForGroup(linkGroup);
			string dataTableAlias = tableAlias + "d";

			DeleteQueryBuilder query = DeleteQueryBuilder.Create(linkGroup, Database).SetQueryName("D7737A62-6CE1-4C57-83DE-CF6A10C9568C");
			query.UseMultipleOptions(dataList.Count);
			query.TableAlias = Database.Naming.GetAlias(tableAlias);
			query.MultipleOptions.DataTableAlias = dataTableAlias;

			if (linkGroup.SupportsDesktop)
			{
				query.WithTerm(tableAlias, LinkSystemFields.SlaveVersion, OperationType.Equal, 0);
			}

			if (linkGroup.IsAsymmetricLink)
			{
				query.WithTerm(tableAlias, LinkSystemFields.Direction, OperationType.Equal, direction);
			}

			if (Group.SupportsDesktop)
			{
				query.WithTerm(tableAlias, LinkSystemFields.AddedClientViewID, OperationType.Equal, ClientViewId);
			}

			foreach (LinkSaveData data in dataList)
			{
				query.SetFieldValue(LinkSystemFields.MasterID, data.RealMasterId);
				query.SetFieldValue(LinkSystemFields.SlaveID, data.RealSlaveId);
			}

			batch.AddQuery(query);
		}

		/// <summary>
		/// Marks rows visible in all views (AddedClientViewId, DeletedClientViewId and
		/// DeleteChangeListId all 0) as deleted in the current view. Rows are matched on MasterId
		/// and SlaveId.
		/// </summary>
		private void AppendDesktopUpdateLinksQuery(ParameterGroup linkGroup, Batch batch, int direction, List<LinkSaveData> dataList)
		{
			UpdateQueryBuilder query = UpdateQueryBuilder.Create(linkGroup, Database).SetQueryName("67627DEE-560D-4885-8C9C-FDDD620E4580");

			string tableAlias = query.Alias(linkGroup);
			string dataTableAlias = tableAlias + "d";

			query.TableAlias = Database.Naming.GetAlias(tableAlias);
			query.UseMultipleOptions(dataList.Count);
			query.MultipleOptions.DataTableAlias = dataTableAlias;

			query.WithTerm(tableAlias, LinkSystemFields.AddedClientViewID, OperationType.Equal, 0);
			query.WithTerm(tableAlias, LinkSystemFields.DeletedClientViewID, OperationType.Equal, 0);
			query.WithTerm(tableAlias, LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0);

			if (linkGroup.SupportsDesktop)
			{
				query.WithTerm(tableAlias, LinkSystemFields.MasterVersion, OperationType.Equal, 0);
				query.WithTerm(tableAlias, LinkSystemFields.SlaveVersion, OperationType.Equal, 0);
			}

			if (linkGroup.IsAsymmetricLink)
			{
				query.WithTerm(tableAlias, LinkSystemFields.Direction, OperationType.Equal, direction);
			}

			query.MultipleOptions.AddUpdateOnField(LinkSystemFields.MasterID);
			query.MultipleOptions.AddUpdateOnField(LinkSystemFields.SlaveID);

			foreach (LinkSaveData data in dataList)
			{
				query.SetFieldValue(LinkSystemFields.MasterID, data.RealMasterId);
				query.SetFieldValue(LinkSystemFields.SlaveID, data.RealSlaveId);
				query.SetFieldValue(LinkSystemFields.DeletedClientViewID, ClientViewId);
			}

			batch.AddQuery(query);
		}

		private void BuildRemoveAccessQuery(ParameterGroup linkGroup, Batch batch, IEnumerable<LinkSaveData> dataList)
		{
			// When CheckAccess equals 6, master and slave are exchanged before the call. The call
			// takes masterId first, as the insert does.
			bool swapped = linkGroup.CheckAccess == 6;

			foreach (LinkSaveData data in dataList)
			{
				int masterId = swapped ? data.RealSlaveId : data.RealMasterId;
				int slaveId = swapped ? data.RealMasterId : data.RealSlaveId;

				batch.TryAddQuery(LinkInheritedAccessHelper.xPrepareDeleteLinkQuery(Database, linkGroup, masterId, slaveId, true, 0, 0));
			}
		}

		/// <summary>
		/// Flattens the map into one record for each (master, slave) pair. The capacity is the
		/// total number of slave ids.
		/// </summary>
		private static List<LinkSaveData> BuildMasterToSlaveTable(Dictionary<int, List<int>> masterToSlaveIds, bool swapped)
		{
			List<LinkSaveData> masterToSlaveTable = new List<LinkSaveData>(masterToSlaveIds.Sum(p => p.Value.Count));

			foreach (var masterToSlave in masterToSlaveIds)
			{
				int masterId = masterToSlave.Key;

				foreach (int slaveId in masterToSlave.Value)
				{
					masterToSlaveTable.Add(new LinkSaveData(masterId, slaveId, swapped));
				}
			}

			return masterToSlaveTable;
		}

		private static List<LinkSaveData> ReverseMasterToSlaveTable(List<LinkSaveData> sourceTable, bool swapped)
		{
			var destinationTable = new List<LinkSaveData>(sourceTable.Count);

			foreach (var record in sourceTable)
			{
				destinationTable.Add(new LinkSaveData(record.SlaveId, record.MasterId, swapped));
			}

			return destinationTable;
		}

		/// <summary>
		/// Splits every row of the pair whose Direction is 0 into two rows: the insert first copies
		/// it with Direction set to Backward, then the update turns the original into Forward. The
		/// order matters, because after the update no row would still have Direction 0 and the copy
		/// would select nothing. Throws when the link group is not asymmetric.
		/// </summary>
		private void AddDuplicateRecordsQuery(Batch batch, ParameterGroup linkGroup, int masterId, int slaveId)
		{
			if (!linkGroup.IsAsymmetricLink)
			{
				throw new InvalidOperationException(nameof(linkGroup.IsAsymmetricLink));
			}

			var query = InsertSelectQueryBuilder.Create(linkGroup, Database)
				.SetQueryName("5D447925-B42A-4086-8E8A-3C72D779317D")
				.SetFieldValue(LinkSystemFields.MasterID)
				.SetFieldValue(LinkSystemFields.SlaveID);

			if (Group.SupportsDesktop)
			{
				query
					.SetFieldValue(LinkSystemFields.AddedClientViewID)
					.SetFieldValue(LinkSystemFields.DeletedClientViewID)
					.SetFieldValue(LinkSystemFields.CreatedChangelistID)
					.SetFieldValue(LinkSystemFields.DeletedChangelistID);
			}

			query.SetFieldValue(LinkSystemFields.Context);

			if (linkGroup.SupportsDesktop)
			{
				query
					.SetFieldValue(LinkSystemFields.MasterVersion)
					.SetFieldValue(LinkSystemFields.SlaveVersion);
			}

			query
				.SetFieldValue(LinkSystemFields.Direction, ((int)LinkDirection.FromSlave).ToString())
				.WithTerm(LinkSystemFields.Direction, OperationType.Equal, 0);

			TermBlock insertTermBlock = query.Where.AddBlock();
			insertTermBlock.AddTerm(LinkSystemFields.MasterID, OperationType.Equal, masterId);
			insertTermBlock.AddTerm(LinkSystemFields.SlaveID, OperationType.Equal, slaveId);

			batch.AddQuery(query);

			FieldValuesQueryBuilder updateQuery = UpdateQueryBuilder.Create(linkGroup, Database)
				.SetQueryName("D96C1CDF-DC6F-490E-9B6E-43F84AC93A96")
				.SetFieldValue(LinkSystemFields.Direction, (int)LinkDirection.FromMaster)
				.WithTerm(LinkSystemFields.Direction, OperationType.Equal, 0);

			TermBlock updateTermBlock = updateQuery.Where.AddBlock();
			updateTermBlock.AddTerm(LinkSystemFields.MasterID, OperationType.Equal, masterId);
			updateTermBlock.AddTerm(LinkSystemFields.SlaveID, OperationType.Equal, slaveId);

			batch.AddQuery(updateQuery);
		}

		/// <summary>
		/// Picks the delete rule by link type. The desktop list is null unless the linked
		/// references support desktop, and the delete builders fill it under that same check.
		/// </summary>
		private void BuildDeleteExistingLimitedLinkQuery(
			ParameterGroup linkGroup,
			Batch batch,
			bool adding,
			List<LinkSaveData> masterToSlaveTable,
			bool mergeMode = false)
		{
			List<LinkSaveData> desktopMasterToSlaveTable =
				GetIsLinkedReferencesSupportDesktop(linkGroup, out ParameterGroup desktopLinkGroup, checkMainGroup: false) ?
					new List<LinkSaveData>(masterToSlaveTable.Count) :
					null;

			switch (linkGroup.LinkType)
			{
				case LinkType.OneToOne:
					BuildDeleteExistingLimitedOneToOneLinkQuery(linkGroup, batch, adding, masterToSlaveTable, desktopMasterToSlaveTable, mergeMode);
					break;

				case LinkType.ManyToOne:
					BuildDeleteExistingLimitedManyToOneLinkQuery(linkGroup, batch, adding, masterToSlaveTable, desktopMasterToSlaveTable, mergeMode);
					break;

				case LinkType.OneToMany:
					BuildDeleteExistingLimitedOneToManyLinkQuery(linkGroup, batch, adding, masterToSlaveTable, desktopMasterToSlaveTable, mergeMode);
					break;
			}

			if (Group.SupportsDesktop && desktopMasterToSlaveTable != null)
			{
				// Marks rows shared by all views as deleted in this view for the collected
				// records.
				BuildLinkDeletedUpdateQuery(linkGroup, batch, desktopMasterToSlaveTable);
			}
		}

		private DeleteQueryBuilder CreateDeleteByFieldValuesQuery(
			ParameterGroup linkGroup,
			LinkSystemFields idField,
			IEnumerable<int> ids,
			bool mergeMode)
		{
			// The ids go to the master or the slave side of the desktop terms, matching the field
			// the delete filters on.
			IEnumerable<int> masterIdsParam = idField == LinkSystemFields.MasterID ? ids : Array.Empty<int>();
			IEnumerable<int> slaveIdsParam = idField == LinkSystemFields.MasterID ? Enumerable.Empty<int>() : ids;

			return CreateDeleteQuery(linkGroup, masterIdsParam, slaveIdsParam, mergeMode)
				.SetQueryName("49ABEE00-DE57-44E9-832D-AD3FAF2C34F8")
				.WithOneOfTerm(idField, ids);
		}

		#region ByFieldValuesQueries

		private void BuildDeleteExistingLimitedOneToOneLinkQuery(
			ParameterGroup linkGroup,
			Batch batch,
			bool adding,
			List<LinkSaveData> masterToSlaveTable,
			List<LinkSaveData> desktopMasterToSlaveTable,
			bool mergeMode)
		{
			// A record counts when either real id is above 0. Each changing side removes all
			// existing links on that side. Example: RealMasterId 7 with RealSlaveId 0 removes
			// every link whose MasterId is 7.
			var count = masterToSlaveTable.Count;

			var onlyRemovingTableData = new List<LinkSaveData>(count);
			var removingMasterIdsList = new List<LinkSaveData>(count);
			var removingSlavesIdsList = new List<LinkSaveData>(count);

			foreach (var record in masterToSlaveTable)
			{
				var masterIsChanging = record.RealMasterId > 0;
				var slaveIsChanging = record.RealSlaveId > 0;

				var isPartialUpdate = masterIsChanging | slaveIsChanging;
				if (isPartialUpdate)
				{
					onlyRemovingTableData.Add(record);
				}

				if (masterIsChanging)
				{
					removingMasterIdsList.Add(record);
				}

				if (slaveIsChanging)
				{
					removingSlavesIdsList.Add(record);
				}
			}

			if (onlyRemovingTableData.IsNullOrEmpty())
			{
				return;
			}

			// Создаем запрос удаления прав приведенных справочников прав на существующую ссылку.
			BuildLimitedLinksRemoveAccessQuery(linkGroup, batch, adding, onlyRemovingTableData);
			{
				// Удаляем записи, описывающие новые объекты, являющиеся отношениями приведенного справочника (если они есть).
				if (GetIsLinkedReferencesSupportDesktop(linkGroup, out var _, checkMainGroup: false))
				{
					desktopMasterToSlaveTable.AddRange(onlyRemovingTableData);
				}

				// When objects are being added, only access removal and desktop collection happen,
				// and no delete-by-id query is queued.
				if (adding)
				{
					return;
				}

				if (removingMasterIdsList.Count > 0)
				{
					// The HashSet keeps a master id from being listed twice in the IN term.
					HashSet<int> masterIds = new HashSet<int>(removingMasterIdsList.Select(d => d.RealMasterId));

					var emptyLinkDeleteQuery = CreateDeleteByFieldValuesQuery(linkGroup, LinkSystemFields.MasterID, masterIds, mergeMode);

					batch.AddQuery(emptyLinkDeleteQuery);
				}

				if (removingSlavesIdsList.Count > 0)
				{
					HashSet<int> slaveIds = new HashSet<int>(removingSlavesIdsList.Select(d => d.RealSlaveId));

					var emptyLinkDeleteQuery = CreateDeleteByFieldValuesQuery(linkGroup, LinkSystemFields.SlaveID, slaveIds, mergeMode);

					batch.AddQuery(emptyLinkDeleteQuery);
				}
			}
		}

		private void BuildDeleteExistingLimitedManyToOneLinkQuery(
			ParameterGroup linkGroup,
			Batch batch,
			bool adding,
			List<LinkSaveData> masterToSlaveTable,
			List<LinkSaveData> desktopMasterToSlaveTable,
			bool mergeMode)
		{
			// ManyToOne limits the master side, so only records with a real master id above 0 are
			// involved.
			var allRemovingMasterIds = masterToSlaveTable.Where(d => d.RealMasterId > 0).ToArray(); // Выборка всех записей таблицы, в которых есть идентификаторы существующих значений Id и при этом эти же дескрипторы фигурируют в других записях as SlaveId.

			if (allRemovingMasterIds.IsNullOrEmpty())
			{
				return;
			}

			// Создаем запрос удаления записей, описывающих связь таблицы LinkGroup с Id приводящего к НС объекта MasterGroup, т.к. после выполнения запросов из LinkQuery этого не происходит.
			// Запросы из LinkQuery удаляют только записи, описывающие связь реальных сущностей.
			// Помимо указанных типов запросов существует также запрос, который создает записи в таблице LinkGroup, которые не описывают реальных объектов (Master = 0, Slave  = 0). Это устанавливается в зависимости от типа таблицы связи.

			// Удаляем записи, описывающие новые объекты, являющиеся отношениями приведенного справочника (если они есть).
			if (GetIsLinkedReferencesSupportDesktop(linkGroup, out var desktopLinkGroup, checkMainGroup: false))
			{
				desktopMasterToSlaveTable.AddRange(allRemovingMasterIds);
			}

			if (adding)
			{
				return;
			}

			var emptyLinkDeleteQuery = CreateDeleteByFieldValuesQuery(linkGroup, LinkSystemFields.MasterID, allRemovingMasterIds.Select(d => d.RealMasterId), mergeMode);

			batch.AddQuery(emptyLinkDeleteQuery);
		}

		private void BuildDeleteExistingLimitedOneToManyLinkQuery(
			ParameterGroup linkGroup,
			Batch batch,
			bool adding,
			List<LinkSaveData> masterToSlaveTable,
			List<LinkSaveData> desktopMasterToSlaveTable,
			bool mergeMode)
		{
			// OneToMany limits the slave side, so only records with a real slave id above 0 are
			// involved.
			var allRemovingSlaveIds = masterToSlaveTable.Where(d => d.RealSlaveId > 0).ToArray(); // Выборка всех записей таблицы, в которых есть идентификаторы существующих значений Id и при этом эти же дескрипторы фигурируют в других записях as MasterId.

			if (allRemovingSlaveIds.IsNullOrEmpty())
			{
				return;
			}

			// Создаем запрос удаления прав приведенных справочников прав на существующую ссылку.
			BuildLimitedLinksRemoveAccessQuery(linkGroup, batch, adding, allRemovingSlaveIds);

			// Создаем запрос удаления записей, описывающих связь таблицы LinkGroup с Id приводящего к НС объекта MasterGroup, т.к. после выполнения запросов из LinkQuery этого не происходит.
			// Запросы из LinkQuery удаляют только записи, описывающие связь реальных сущностей.
			// Помимо указанных типов запросов существует также запрос, который создает записи в таблице LinkGroup, которые не описывают реальных объектов (Master = 0, Slave  = 0). Это устанавливается в зависимости от типа таблицы связи.
			// Удаляем записи, описывающие новые объекты, являющиеся отношениями приведенного справочника (если они есть).
			if (GetIsLinkedReferencesSupportDesktop(linkGroup, out var desktopLinkGroup, checkMainGroup: false))
			{
				desktopMasterToSlaveTable.AddRange(allRemovingSlaveIds);
			}

			if (adding)
			{
				return;
			}

			var emptyLinkDeleteQuery = CreateDeleteByFieldValuesQuery(linkGroup, LinkSystemFields.SlaveID, allRemovingSlaveIds.Select(d => d.RealSlaveId), mergeMode);

			batch.AddQuery(emptyLinkDeleteQuery);
		}
		#endregion

		/// <summary>
		/// Queues a partial access delete for each record. The master id is passed only when
		/// adding, and 0 otherwise.
		/// </summary>
		private void BuildLimitedLinksRemoveAccessQuery(
			ParameterGroup linkGroup,
			Batch batch,
			bool adding,
			IEnumerable<LinkSaveData> dataList)
		{
			foreach (LinkSaveData data in dataList)
			{
				batch.TryAddQuery(LinkInheritedAccessHelper.xPrepareDeletePartialLinkQuery(
					Database,
					linkGroup,
					adding ? data.RealMasterId : 0,
					data.RealSlaveId,
					0,
					0));
			}
		}

		/// <summary>
		/// Builds one delete for each asymmetric record, narrowed to the current direction. When
		/// the main group supports desktop it then marks the shared rows of the same records as
		/// deleted in this view.
		/// </summary>
		private void BuildDeleteExistingLimitedAsymmetricLinkQuery(
			ParameterGroup linkGroup,
			Batch batch,
			bool adding,
			bool swapped,
			List<LinkSaveData> masterToSlaveTable)
		{
			bool isMainGroupSupportDesktop = Group.SupportsDesktop;

			LinkDirection direction = swapped ? LinkDirection.FromSlave : LinkDirection.FromMaster;

			List<LinkSaveData> desktopMasterToSlaveTable =
				isMainGroupSupportDesktop ?
					new List<LinkSaveData>(masterToSlaveTable.Count) :
					null;

			foreach (var masterIdSlaveId in masterToSlaveTable)
			{
				// For asymmetric links the master side counts as changing only in the Forward
				// direction, and the slave side only in the Backward direction.
				bool masterIsChanging = (masterIdSlaveId.RealMasterId > 0) && (direction == LinkDirection.FromMaster);
				bool slaveIsChanging = (masterIdSlaveId.RealSlaveId > 0) && (direction == LinkDirection.FromSlave);

				switch (linkGroup.LinkType)
				{
					// ManyToOne and OneToMany records whose limited side is not changing in this
					// direction are skipped. OneToOne records are never skipped here.
					case LinkType.ManyToOne when !masterIsChanging:
					case LinkType.OneToMany when !slaveIsChanging:
						continue;
				}

				// Создаем запрос удаления записей, описывающих удаляемую ссылку таблицы LinkGroup
				var query = CreateDeleteQuery(linkGroup, new[] { masterIdSlaveId.RealMasterId }, new[] { masterIdSlaveId.RealSlaveId })
					.SetQueryName("37F8A918-8B42-4156-88F3-BD9C746B29DE")
					.WithTerm(LinkSystemFields.Direction, OperationType.Equal, (int)direction);

				switch (linkGroup.LinkType)
				{
					case LinkType.OneToOne:
						// For OneToOne each side is added only when it is changing. When neither
						// side is changing, the block stays empty.
						var block = query.Where.AddBlock();
						if (masterIsChanging)
						{
							block.AddTerm(LinkSystemFields.MasterID, OperationType.Equal, masterIdSlaveId.RealMasterId);
						}
						if (slaveIsChanging)
						{
							block.AddTerm(LinkSystemFields.SlaveID, OperationType.Equal, masterIdSlaveId.RealSlaveId);
						}

						// Создаем запрос удаления записей, описывающих связь таблицы LinkGroup с Id приводящего к НС объекта MasterGroup, т.к. после выполнения запросов из LinkQuery этого не происходит.
						// Запросы из LinkQuery удаляют только записи, описывающие связь реальных сущностей.
						// Помимо указанных типов запросов существует также запрос, который создает записи в таблице LinkGroup, которые не описывают реальных объектов (Master = 0, Slave  = 0). Это устанавливается в зависимости от типа таблицы связи.
						batch.TryAddQuery(LinkInheritedAccessHelper.xPrepareDeletePartialLinkQuery(
							Database,
							linkGroup,
							adding ? masterIdSlaveId.RealMasterId : 0,
							masterIdSlaveId.RealSlaveId,
							0,
							0));
						break;

					case LinkType.ManyToOne:
						query.WithTerm(LinkSystemFields.MasterID, OperationType.Equal, masterIdSlaveId.RealMasterId);
						break;

					case LinkType.OneToMany:
						query.WithTerm(LinkSystemFields.SlaveID, OperationType.Equal, masterIdSlaveId.RealSlaveId);

						// Создаем запрос удаления записей, описывающих связь таблицы LinkGroup с Id приводящего к НС объекта MasterGroup, т.к. после выполнения запросов из LinkQuery этого не происходит.
						// Запросы из LinkQuery удаляют только записи, описывающие связь реальных сущностей.
						// Помимо указанных типов запросов существует также запрос, который создает записи в таблице LinkGroup, которые не описывают реальных объектов (Master = 0, Slave  = 0). Это устанавливается в зависимости от типа таблицы связи.
						batch.TryAddQuery(LinkInheritedAccessHelper.xPrepareDeletePartialLinkQuery(
							Database,
							linkGroup,
							adding ? masterIdSlaveId.RealMasterId : 0,
							masterIdSlaveId.RealSlaveId,
							0,
							0));
						break;
				}

				if (query == null)
				{
					continue;
				}

				batch.AddQuery(query);

				if (!isMainGroupSupportDesktop)
				{
					continue;
				}

				// Only records that got a delete query are collected for the later desktop
				// "deleted" update.
				desktopMasterToSlaveTable.Add(masterIdSlaveId);
			}

			if (isMainGroupSupportDesktop)
			{
				AddSetAsymmetricLinkDeletedUpdateQuery(linkGroup, batch, direction, desktopMasterToSlaveTable);
			}
		}

		/// <summary>
		/// The delete always includes the deleted term among the desktop terms.
		/// </summary>
		private DeleteQueryBuilder CreateDeleteQuery(
			ParameterGroup linkGroup,
			IEnumerable<int> masterIds,
			IEnumerable<int> slaveIds,
			bool mergeMode = false)
		{
			var query = DeleteQueryBuilder.Create(linkGroup, Database);

			AddLinkDesktopTerms(linkGroup, query, masterIds, slaveIds, editableLinkGroupAlias: null, addChangingSameValue: false, isDeleting: true, mergeMode);

			return query;
		}

		private void BuildLinkDeletedUpdateQuery(
			ParameterGroup linkGroup,
			Batch batch,
			List<LinkSaveData> masterToSlaveTable)
		{
			switch (linkGroup.LinkType)
			{
				case LinkType.OneToOne:
					BuildOneToOneLinkDeletedUpdateQuery(linkGroup, batch, masterToSlaveTable);
					break;

				case LinkType.ManyToOne:
					BuildManyToOneLinkDeletedUpdateQuery(linkGroup, batch, masterToSlaveTable);
					break;

				case LinkType.OneToMany:
					BuildOneToManyLinkDeletedUpdateQuery(linkGroup, batch, masterToSlaveTable);
					break;
			}
		}

		/// <summary>
		/// Sets DeletedClientViewId to the current view on rows not yet added in, or deleted from,
		/// any view, and whose idField value is in ids.
		/// </summary>
		private void AppendUpdateQuery<TEnum>(
			ParameterGroup linkGroup,
			Batch batch,
			TEnum idField,
			IEnumerable<int> ids) where TEnum : Enum
		{
			UpdateQueryBuilder query = UpdateQueryBuilder.Create(linkGroup, Database)
			   .SetQueryName("C15135A3-FEB1-469C-955D-C2F401DE57F2")
			   .WithTerm(LinkSystemFields.AddedClientViewID, OperationType.Equal, 0)
			   .WithTerm(LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0)
			   .WithTerm(LinkSystemFields.DeletedClientViewID, OperationType.Equal, 0)
			   .WithOneOfTerm(idField, ids);

			query.SetFieldValue(LinkSystemFields.DeletedClientViewID, ClientViewId);

			batch.AddQuery(query);
		}

		/// <summary>
		/// Each side with a real id above 0 gets its own update. When one side is empty, its query
		/// is not built.
		/// </summary>
		private void BuildOneToOneLinkDeletedUpdateQuery(
			ParameterGroup linkGroup,
			Batch batch,
			List<LinkSaveData> masterToSlaveTable)
		{
			var count = masterToSlaveTable.Count;
			var masterIDsList = new List<int>(count);
			var slaveIDsList = new List<int>(count);

			foreach (var data in masterToSlaveTable)
			{
				if (data.RealMasterId > 0)
				{
					masterIDsList.Add(data.RealMasterId);
				}
				if (data.RealSlaveId > 0)
				{
					slaveIDsList.Add(data.RealSlaveId);
				}
			}

			if (masterIDsList.Count > 0)
			{
				AppendUpdateQuery(linkGroup, batch, LinkSystemFields.MasterID, masterIDsList);
			}

			if (slaveIDsList.Count > 0)
			{
				AppendUpdateQuery(linkGroup, batch, LinkSystemFields.SlaveID, slaveIDsList);
			}
		}

		private void BuildManyToOneLinkDeletedUpdateQuery(
			ParameterGroup linkGroup,
			Batch batch,
			List<LinkSaveData> masterToSlaveTable)
		{
			var allRemovingMasterIds = masterToSlaveTable
				.Where(d => d.RealMasterId > 0)
				.Select(d => d.RealMasterId);

			// The id sequence is lazy and is evaluated both by this check and by the query.
			if (!allRemovingMasterIds.IsNullOrEmpty())
			{
				AppendUpdateQuery(linkGroup, batch, LinkSystemFields.MasterID, allRemovingMasterIds);
			}
		}

		private void BuildOneToManyLinkDeletedUpdateQuery(
			ParameterGroup linkGroup,
			Batch batch,
			List<LinkSaveData> masterToSlaveTable)
		{
			var allRemovingSlaveIds = masterToSlaveTable
				.Where(d => d.RealSlaveId > 0)
				.Select(d => d.RealSlaveId);

			if (!allRemovingSlaveIds.IsNullOrEmpty())
			{
				AppendUpdateQuery(linkGroup, batch, LinkSystemFields.SlaveID, allRemovingSlaveIds);
			}
		}

		/// <summary>
		/// Builds one update for each record. When the id on the changing side is not above 0, no
		/// id term is added, and the update is limited only by the shared-row and direction terms.
		/// </summary>
		private void AddSetAsymmetricLinkDeletedUpdateQuery(
			ParameterGroup linkGroup,
			Batch batch,
			LinkDirection direction,
			List<LinkSaveData> masterToSlaveTable)
		{
			foreach (var removedObject in masterToSlaveTable)
			{
				var query = UpdateQueryBuilder
					.Create(linkGroup, Database)
					.SetQueryName("AB87FE6E-2574-4644-86D8-413CB778E168")
					.WithTerm(LinkSystemFields.AddedClientViewID, OperationType.Equal, 0)
					.WithTerm(LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0)
					.WithTerm(LinkSystemFields.DeletedClientViewID, OperationType.Equal, 0)
					.WithTerm(LinkSystemFields.Direction, OperationType.Equal, (int)direction);

				query.SetFieldValue(LinkSystemFields.DeletedClientViewID, ClientViewId);

				switch (linkGroup.LinkType)
				{
					case LinkType.OneToOne:
						var block = query.Where.AddBlock();
						if (removedObject.RealMasterId > 0 && direction == LinkDirection.FromMaster)
						{
							block.AddTerm(LinkSystemFields.MasterID, OperationType.Equal, removedObject.RealMasterId);
						}

						if (removedObject.RealSlaveId > 0 && direction == LinkDirection.FromSlave)
						{
							block.AddTerm(LinkSystemFields.SlaveID, OperationType.Equal, removedObject.RealSlaveId);
						}

						break;
					case LinkType.ManyToOne:
						if (removedObject.RealMasterId > 0 && direction == LinkDirection.FromMaster)
						{
							query.WithTerm(LinkSystemFields.MasterID, OperationType.Equal, removedObject.RealMasterId);
						}

						break;
					case LinkType.OneToMany:
						if (removedObject.RealSlaveId > 0 && direction == LinkDirection.FromSlave)
						{
							query.WithTerm(LinkSystemFields.SlaveID, OperationType.Equal, removedObject.RealSlaveId);
						}

						break;
				}

				batch.AddQuery(query);
			}
		}

		/// <summary>
		/// Строит запрос <see cref="ReferenceGateway"/>, <see cref="ReferenceGateway"/> и <see cref="ComplexHierarchyReferenceGateway"/> для создания перекрестной ссылки.
		/// </summary>
		/// <param name="linkGroup">Группа ссылок, в контексте которой создаются, удаляются ссылки.</param>
		/// <param name="batch">Пакет, в который добавляется запрос.</param>
		/// <param name="adding">Определяет, осуществляется ли авторизация.</param>
		/// <param name="mainGroupId">Идентификатор основного справочника ссылки.</param>
		/// <param name="addLinksMap">Словарь соответствия Id объекта к создаваемым ссылкам на справочники других групп.</param>
		/// <param name="removeLinksMap">Словарь соответствия Id объекта к ссылкам на другие справочники, которые нужно удалить.</param>
		public void BuildCrossLinkQueries(
			ParameterGroup linkGroup,
			Batch batch,
			bool adding,
			int mainGroupId,
			Dictionary<int, List<AnyReferenceLink>> addLinksMap,
			Dictionary<int, List<AnyReferenceLink>> removeLinksMap)
		{
			// Cross-links are added first and then removed.
			BuildAddCrossLinkQueries(linkGroup, batch, adding, mainGroupId, addLinksMap);
			BuildDeleteCrossLinkQueries(linkGroup, batch, mainGroupId, removeLinksMap);
		}

		/// <summary>
		/// Строит запрос <see cref="ReferenceGateway"/>, <see cref="ReferenceGateway"/> и <see cref="ComplexHierarchyReferenceGateway"/> для создания перекрестной ссылки.
		/// </summary>
		/// <param name="linkGroup">Группа ссылок, в контексте которой создаются, удаляются ссылки.</param>
		/// <param name="batch">Пакет, в который добавляется запрос.</param>
		/// <param name="adding">Определяет, осуществляется ли авторизация.</param>
		/// <param name="mainGroupId">Идентификатор основного справочника ссылки.</param>
		/// <param name="linkMap">Словарь соответствия Id объекта к создаваемым ссылкам на справочники других групп.</param>
		public void BuildAddCrossLinkQueries(
			ParameterGroup linkGroup,
			Batch batch,
			bool adding,
			int mainGroupId,
			Dictionary<int, List<AnyReferenceLink>> linkMap)
		{
			AppendAddCrossLinksQuery(linkGroup, batch, adding, mainGroupId, linkMap);
			BuildAddAccessQuery(linkGroup, batch, mainGroupId, linkMap);
		}
		/// <summary>
		/// Inserts one CrossLinks row for each (master, link) pair. An empty map queues nothing.
		/// </summary>
		private void AppendAddCrossLinksQuery(
			ParameterGroup linkGroup,
			Batch batch,
			bool adding,
			int mainGroupId,
			Dictionary<int, List<AnyReferenceLink>> linkMap)
		{
			int linkCount = linkMap.Values.Sum(p => p.Count);

			if (linkCount == 0)
			{
				return;
			}

			// Конструируем запрос вставки перекрестных ссылок в таблицу "CrossLinkData".
			InsertQueryBuilder insertQuery = InsertQueryBuilder.Create(SystemTables.CrossLinks, Database).SetQueryName("3D6A2D44-891A-4FD0-8FA3-52319EB55E52");
			insertQuery.UseMultipleOptions(linkCount);

			insertQuery.MultipleOptions.DataTableAlias = _crossLinksAlias;

			foreach (var masterIds in linkMap) // по кодам объекта "завязки" объекта-ссылки
			{
				int masterId = masterIds.Key;

				foreach (var link in masterIds.Value)
				{
					insertQuery.SetFieldValue(Fields.CrossLinks.LinkID, linkGroup.Key.Id)
						.SetFieldValue(Fields.CrossLinks.MasterGroupID, mainGroupId)
						.SetFieldValue(Fields.CrossLinks.SlaveGroupID, link.GroupId)
						.SetFieldValue(Fields.CrossLinks.MasterID, masterId)
						.SetFieldValue(Fields.CrossLinks.SlaveID, link.ObjectId);

					if (Group.SupportsDesktop)
					{
						insertQuery.SetFieldValue(Fields.CrossLinks.AddedClientViewID, ClientViewId);
					}
				}
			}

			// When not adding, a row is skipped if the same link, main group, master, slave group
			// and slave already exist. With desktop support only rows not deleted count as
			// existing.
			if (!adding)
			{
				Join crossLinksAliasJoin = insertQuery.MultipleOptions.AddCheckExistenceJoin(
					_crossLinksDataAlias,
					Fields.CrossLinks.MasterID);

				crossLinksAliasJoin.On.AddTermEquals(
					_crossLinksDataAlias,
					Fields.CrossLinks.MasterID,
					_crossLinksAlias,
					Fields.CrossLinks.MasterID);

				crossLinksAliasJoin.On.AddTermEquals(
					_crossLinksDataAlias,
					Fields.CrossLinks.SlaveGroupID,
					_crossLinksAlias,
					Fields.CrossLinks.SlaveGroupID);

				crossLinksAliasJoin.On.AddTermEquals(
					_crossLinksDataAlias,
					Fields.CrossLinks.SlaveID,
					_crossLinksAlias,
					Fields.CrossLinks.SlaveID);

				insertQuery.WithTerm(_crossLinksDataAlias, Fields.CrossLinks.LinkID, OperationType.Equal, linkGroup.Key.Id);
				insertQuery.WithTerm(_crossLinksDataAlias, Fields.CrossLinks.MasterGroupID, OperationType.Equal, mainGroupId);

				if (GetIsLinkedReferencesSupportDesktop(linkGroup, out ParameterGroup _, checkMainGroup: false))
				{
					insertQuery.WithTerm(_crossLinksDataAlias, Fields.CrossLinks.DeleteChangeListID, OperationType.Equal, 0);
					insertQuery.WithTerm(_crossLinksDataAlias, Fields.CrossLinks.DeletedClientViewID, OperationType.Equal, 0);
				}
			}

			batch.AddQuery(insertQuery);
		}

		private void BuildAddAccessQuery(
			ParameterGroup linkGroup,
			Batch batch,
			int mainGroupId,
			Dictionary<int, List<AnyReferenceLink>> linkMap)
		{
			// The same rule as biDirectional for ordinary links, but without the recursion flag.
			bool unidirectional = !linkGroup.DoubleDirectionLink || (linkGroup.MasterGroupId != linkGroup.SlaveGroupId);

			foreach (var masterIds in linkMap) // по коду объекта-ссылки
			{
				int masterId = masterIds.Key;

				foreach (var link in masterIds.Value)
				{
					LinkInheritedAccessHelper.BatchAddInsertLinkQuery(batch, Database, linkGroup, masterId, link.ObjectId, mainGroupId, link.GroupId, unidirectional);
				}
			}
		}

		/// <summary>
		/// Строит запрос удаления перекрестной ссылки.
		/// </summary>
		/// <param name="linkGroup">Группа ссылок, в контексте которой создаются, удаляются ссылки.</param>
		/// <param name="batch">Пакет, в который добавляется запрос.</param>
		/// <param name="mainGroupId">Идентификатор основного справочника ссылки.</param>
		/// <param name="linkMap">Словарь соответствия Id объекта к ссылкам на другие справочники, которые нужно удалить.</param>
		public void BuildDeleteCrossLinkQueries(
			ParameterGroup linkGroup,
			Batch batch,
			int mainGroupId,
			Dictionary<int, List<AnyReferenceLink>> linkMap)
		{
			// Rows added in this view are deleted, rows shared by all views are marked deleted for
			// this view, and then access is removed.
			AppendDeleteCrossLinksQuery(linkGroup, batch, mainGroupId, linkMap);

			if (Group.SupportsDesktop)
			{
				AppendDesktopUpdateCrossLinksQuery(linkGroup, batch, mainGroupId, linkMap);
			}

			BuildRemoveAccessQuery(linkGroup, batch, mainGroupId, linkMap);
		}

		private void AppendDeleteCrossLinksQuery(
			ParameterGroup linkGroup,
			Batch batch,
			int mainGroupId,
			Dictionary<int, List<AnyReferenceLink>> linkMap)
		{
			int linkCount = linkMap.Values.Sum(p => p.Count);

			if (linkCount == 0)
			{
				return;
			}

			DeleteQueryBuilder query = DeleteQueryBuilder.Create(SystemTables.CrossLinks, Database).SetQueryName("4FB8C1EC-D154-4BD0-BEE3-D6889559B509");

			query.TableAlias = Database.Naming.GetAlias(_crossLinksAlias);

			query.UseMultipleOptions(linkCount);

			query.MultipleOptions.DataTableAlias = _crossLinksDataAlias;

			query.WithTerm(_crossLinksAlias, Fields.CrossLinks.LinkID, OperationType.Equal, linkGroup.Key.Id)
				.WithTerm(_crossLinksAlias, Fields.CrossLinks.MasterGroupID, OperationType.Equal, mainGroupId);

			// With desktop support only rows added in the current view are physically deleted.
			if (GetIsLinkedReferencesSupportDesktop(linkGroup, out ParameterGroup _, checkMainGroup: false))
			{
				query.WithTerm(_crossLinksAlias, Fields.CrossLinks.AddedClientViewID, OperationType.Equal, ClientViewId);
			}

			foreach (var masterIds in linkMap) // по коду объекта "завязки" объекта-ссылки
			{
				int masterId = masterIds.Key;

				foreach (AnyReferenceLink link in masterIds.Value)
				{
					query.SetFieldValue(Fields.CrossLinks.MasterID, masterId)
						.SetFieldValue(Fields.CrossLinks.SlaveGroupID, link.GroupId)
						.SetFieldValue(Fields.CrossLinks.SlaveID, link.ObjectId);
				}
			}

			batch.AddQuery(query);
		}

		/// <summary>
		/// Marks rows shared by all views as deleted in this view. Rows are matched on MasterID,
		/// SlaveGroupID and SlaveID.
		/// </summary>
		private void AppendDesktopUpdateCrossLinksQuery(
			ParameterGroup linkGroup,
			Batch batch,
			int mainGroupId,
			Dictionary<int, List<AnyReferenceLink>> linkMap)
		{
			int linkCount = linkMap.Values.Sum(p => p.Count);

			if (linkCount == 0)
			{
				return;
			}

			UpdateQueryBuilder query = UpdateQueryBuilder.Create(SystemTables.CrossLinks, Database).SetQueryName("DE84CA6E-720B-4D92-9F61-D601D42C7ED1");

			query.TableAlias = Database.Naming.GetAlias(_crossLinksAlias);

			query.UseMultipleOptions(linkCount);

			query.MultipleOptions.DataTableAlias = _crossLinksDataAlias;

			query.WithTerm(_crossLinksAlias, Fields.CrossLinks.LinkID, OperationType.Equal, linkGroup.Key.Id)
				.WithTerm(_crossLinksAlias, Fields.CrossLinks.MasterGroupID, OperationType.Equal, mainGroupId)
				.WithTerm(_crossLinksAlias, Fields.CrossLinks.DeleteChangeListID, OperationType.Equal, 0)
				.WithTerm(_crossLinksAlias, Fields.CrossLinks.AddedClientViewID, OperationType.Equal, 0)
				.WithTerm(_crossLinksAlias, Fields.CrossLinks.DeletedClientViewID, OperationType.Equal, 0);

			query.MultipleOptions.AddUpdateOnField(Fields.CrossLinks.MasterID);
			query.MultipleOptions.AddUpdateOnField(Fields.CrossLinks.SlaveGroupID);
			query.MultipleOptions.AddUpdateOnField(Fields.CrossLinks.SlaveID);

			foreach (var masterIds in linkMap) // по коду объекта "завязки" объекта-ссылки
			{
				int masterId = masterIds.Key;

				foreach (AnyReferenceLink link in masterIds.Value)
				{
					query.SetFieldValue(Fields.CrossLinks.MasterID, masterId)
						.SetFieldValue(Fields.CrossLinks.SlaveGroupID, link.GroupId)
						.SetFieldValue(Fields.CrossLinks.SlaveID, link.ObjectId)
						.SetFieldValue(Fields.CrossLinks.DeletedClientViewID, ClientViewId);
				}
			}

			batch.AddQuery(query);
		}

		/// <summary>
		/// Removes the access row for each cross-link, passing the main group and the slave group
		/// of the link.
		/// </summary>
		private void BuildRemoveAccessQuery(
			ParameterGroup linkGroup,
			Batch batch,
			int mainGroupId,
			Dictionary<int, List<AnyReferenceLink>> linkMap)
		{
			foreach (var masterIds in linkMap) // по коду объекта-ссылки
			{
				int masterId = masterIds.Key;

				foreach (AnyReferenceLink link in masterIds.Value)
				{
					batch.TryAddQuery(LinkInheritedAccessHelper.xPrepareDeleteLinkQuery(Database, linkGroup, masterId, link.ObjectId, true, mainGroupId, link.GroupId));
				}
			}
		}
	}
}

/*
 * Builds query objects for credential access rights without running them. It produces selects for
 * the reference IDs a user or group may reach, for enabled credential targets whose owner is
 * missing from the granted user group, for credential owner details, and for existing access
 * rights that match a copy. It also produces an update that switches IsEnabled, and insert-selects
 * that clone a credential target row or link an object to one. Every method takes a
 * DatabaseGateway and returns a fresh builder for the caller to run or extend. No state is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using static SelroLia.DOCs.Database.Select.FluentApiWithTerm;
using static SelroLia.DOCs.Database.Select.SelectQueryBuilderAddFieldExtension;
using static SelroLia.DOCs.Database.Select.FluentApiWithOneOfTermIf;
using SelroLia.DOCs.Database.Terms;
using static SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions;
using SelroLia.DOCs.Database.Select.Fields;
using static SelroLia.DOCs.Database.Select.FluentApiWhenIsNull;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// The class has no fields, so each call is independent and the caller owns the returned
	/// builder.
	/// </summary>
	static class CredentialAccessReferencesQueryBuilders
	{
		/// <summary>
		/// Selects the distinct ReferenceID values from the active credentials view for rows whose
		/// target type is ReferenceStructure, whose CommandID equals accessCommandId, and whose
		/// CommandEnabled flag equals 1 when isVisible is true and 0 when it is false.
		/// WithUserJoins then limits the rows to userOrGroupId, with rootQuery passed through to
		/// it.
		/// </summary>
		public static SelectQueryBuilder GetFilteredReferencesQuery
			(DatabaseGateway database, Int32 userOrGroupId, AccessCommandId accessCommandId, Boolean isVisible, SelectQueryBuilder rootQuery = null)
		{
			// Both argument checks throw before any schema lookup, so a zero id fails even on a
			// database without credential tables.
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId);

			// When the credential tables or views are absent, the method returns null instead of a
			// query, so every caller must handle a null result.
			if (!CredentialAccessRightsManager.CheckCredentialTablesExists(database) || !CredentialAccessRightsManager.CheckCredentialViewsExists(database))
			{
				return null;
			}

			var naming = database.Naming;

			// The alias ACTIVE_CREDENTIALS is repeated in each WithTerm field name and in
			// WithUserJoins, so renaming it means changing all of them together.
			return SelectQueryBuilder
				.Create(naming.GetTableName("av_ActiveCredentials"), "ACTIVE_CREDENTIALS", database)
					.SetQueryName("FilteredReferencesQuery")
					.Distinct()
					.AddField(CredentialAccessRightsViews.ActiveCredentials.ReferenceID)
				.WithTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.TargetType), "=", (Int32)CredentialTargetTypes.ReferenceStructure)
				.WithTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CommandEnabled), "=", isVisible ? 1 : 0)
				.WithTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CommandID), "=", (Int32)accessCommandId)
				.WithUserJoins(userOrGroupId, JoinType.Inner, "ACTIVE_CREDENTIALS", false, "value", rootQuery);
		}

		/// <summary>
		/// Returns the primary keys of enabled credential targets whose access right is active now
		/// and not of type All, but whose owner user (cou.SlaveID) has no pair with the right's
		/// group (xar.UserID) in the recursive UserGroups CTE. The left outer join to ug combined
		/// with WhenIsNull on ug.UserId keeps only the targets without such a pair.
		/// </summary>
		public static SelectQueryBuilder GetBrokenCredentialsQuery(DatabaseGateway database, String referenceTableName, String referenceHierarchTableName)
		{
			DatabaseNaming naming = database.Naming;
			String credentialTargetsTableName = naming.GetTableName("CredentialTargets");
			String credentialOwnerUsersTableName = naming.GetTableName("CredentialOwnerUsers");
			String classIdsCteTable = naming.GetTableNameOnly("ClassIds");
			String userGroupsPartialTableName = naming.GetTableNameOnly("UserGroupsPartial");
			String userGroupsTableName = naming.GetTableNameOnly("UserGroups");
			// This fixed GUID selects the single Classes row that anchors the ClassIds CTE.
			Guid classesNomenklGuid = new Guid("41CA5DDE-4B17-4144-B12F-447EACEFD7E8");
			String referenceTable = naming.GetTableName(referenceTableName);
			String hierarchTable = naming.GetTableName(referenceHierarchTableName);

			// The null test on ug.UserId refers to the alias ug, which is joined further down, so
			// that join must stay in the query for this filter to work.
			SelectQueryBuilder result = SelectQueryBuilder.Create(credentialTargetsTableName, "ct", database)
				.AddField(naming.GetFieldName("ct", SystemFields.PrimaryKey))
				.WithTerm(naming.GetFieldName("ct", "IsEnabled"), "=", database.ValuesManager.Escape(true))
				.WhenIsNull(naming.GetFieldName("ug", "UserId"));

			// The cou join links each credential target to its owner users through the target's
			// CredentialTargetWiki value.
			result.AddJoin(credentialOwnerUsersTableName, "cou")
				.On.AddTerm(naming.GetFieldName("cou", "MasterID"), "=", naming.GetFieldName("ct", SystemFields.CredentialTargetWiki));

			var creadentialsTermBlock = result.AddJoin(SystemTables.xAccessRights, "xar", JoinType.Inner)
				.On;

			creadentialsTermBlock.AddTerm(naming.GetFieldName("xar", Fields.xAccessRights.PrimaryKey), "=", naming.GetFieldName("ct", CredentialAccessRightsViews.ActiveCredentials.AccessRightPK));
			// Rights of type All (no account state) carry no group membership to check, so they are
			// excluded and never reported as broken.
			creadentialsTermBlock.AddTerm(naming.GetFieldName("xar", Fields.xAccessRights.AccessTypeID), "<>", result.Escape((Int32)AccessTypeID.All));
			// Together with the next term, this keeps only rights whose StartDate to EndDate
			// window contains the database's current time.
			creadentialsTermBlock.AddTerm(naming.GetFieldName("xar", Fields.xAccessRights.StartDate), OperationType.LessThanOrEqual, database.SystemFunctions.Now());
			creadentialsTermBlock.AddTerm(naming.GetFieldName("xar", Fields.xAccessRights.EndDate), OperationType.GreaterThanOrEqual, database.SystemFunctions.Now());

			// CTE names are resolved with GetTableNameOnly and joined with the trailing true flag,
			// as with ids and ug below, while real tables use GetTableName.
			var userGroupsTermBlock = result.AddJoin(userGroupsTableName, "ug", JoinType.LeftOuter, true)
				.On;
			// A match needs both the owner user and the right's group on the same UserGroups row,
			// so membership in any other group does not count.
			userGroupsTermBlock.AddTerm(naming.GetFieldName("ug", "UserId"), "=", naming.GetFieldName("cou", "SlaveID"));
			userGroupsTermBlock.AddTerm(naming.GetFieldName("ug", "UserGroupId"), "=", naming.GetFieldName("xar", Fields.xAccessRights.UserID));

			// ClassIds exposes one column, Employer, which is filled from the Classes primary key
			// of the anchor select.
			var classesIdsUnionTable = new CTEQueryBuilder(classIdsCteTable, result)
				.AddField(naming.GetFieldName("Employer"));

			var classIdsAnchorQuery = SelectQueryBuilder.Create(SystemTables.Classes, database)
				.AddField(naming.GetFieldName(Fields.Classes.PK))
				.WithTerm(naming.GetFieldName(Fields.Classes.Guid), "=", result.Escape(classesNomenklGuid));

			// The anchor select is the one query added to this CTE, so ClassIds holds the Classes
			// rows that match the GUID.
			classesIdsUnionTable.RecursiveUnion.AddSelectQuery(classIdsAnchorQuery, true);

			// UserGroupsPartial collects (UserId, UserGroupId) pairs for reference rows whose
			// ClassId is in ClassIds. For a user 7 whose hierarchy parent is 3, it yields (7,7)
			// from the first member and (7,3) from the second.
			var userGroupsPartialUnionTable = new CTEQueryBuilder(userGroupsPartialTableName, result)
				.AddField("UserId")
				.AddField("UserGroupId");

			SelectQueryBuilder userGroupPartialUnionQuery = SelectQueryBuilder.Create(referenceTable, "u", database)
				.AddField(naming.GetFieldName("u", SystemFields.ObjectId.EnumToString(), "UserId"))
				.AddField(naming.GetFieldName("u", SystemFields.ObjectId.EnumToString(), "UserGroupId"));

			// Joining ids on ClassId limits the pairs to reference rows of the classes listed in
			// ClassIds.
			userGroupPartialUnionQuery.AddJoin(naming.GetTableNameOnly(classIdsCteTable), "ids", JoinType.Inner, true)
				.On.AddTerm(naming.GetFieldName("ids", "Employer"), "=", naming.GetFieldName("u", SystemFields.ClassId));

			userGroupsPartialUnionTable.RecursiveUnion.AddSelectQuery(userGroupPartialUnionQuery, true);

			SelectQueryBuilder userGroupPartialUnionRecursiveQuery = SelectQueryBuilder.Create(referenceTable, "u", database)
				.AddField(naming.GetFieldName("u", SystemFields.ObjectId.EnumToString(), "UserId"))
				.AddField(naming.GetFieldName("uh", SystemFields.ParentObjectId.EnumToString(), "UserGroupId"));

			// The hierarchy join on ObjectId supplies the row's ParentObjectId as its group.
			userGroupPartialUnionRecursiveQuery.AddJoin(hierarchTable, "uh")
				.On.AddTerm(naming.GetFieldName("uh", SystemFields.ObjectId), "=", naming.GetFieldName("u", SystemFields.ObjectId));
			userGroupPartialUnionRecursiveQuery.AddJoin(naming.GetTableNameOnly(classIdsCteTable), "ids", JoinType.Inner, true)
				.On.AddTerm(naming.GetFieldName("ids", "Employer"), "=", naming.GetFieldName("u", SystemFields.ClassId));

			userGroupsPartialUnionTable.RecursiveUnion.AddSelectQuery(userGroupPartialUnionRecursiveQuery, true);

			// UserGroups starts from every UserGroupsPartial pair and climbs the hierarchy. From
			// (7,3), where 3 has parent 1, it adds (7,1), so user 7 counts as a member of every
			// ancestor group.
			var userGroupsUnionTable = new CTEQueryBuilder(userGroupsTableName, result)
				.AddField("UserId")
				.AddField("UserGroupId");

			SelectQueryBuilder userGroupsAnchorQuery = SelectQueryBuilder.Create(naming.GetTableNameOnly(userGroupsPartialTableName), "ugp", database, false, true)
				.AddField(naming.GetFieldName("ugp", "UserId", "UserId"))
				.AddField(naming.GetFieldName("ugp", "UserGroupId", "UserGroupId"));

			SelectQueryBuilder userGroupsUnionRecursiveQuery = SelectQueryBuilder.Create(hierarchTable, "uh", database)
				.AddField(naming.GetFieldName("ug", "UserId", "UserId"))
				.AddField(naming.GetFieldName("uh", SystemFields.ParentObjectId.EnumToString(), "UserGroupId"));

			var userGroupsUnionTableTermBlock = userGroupsUnionRecursiveQuery.AddJoin(naming.GetTableNameOnly(userGroupsTableName), "ug", JoinType.Inner, true)
				.On;
			// The self pair (7,7) is kept out of the recursion. Otherwise it would re-derive the
			// direct parents already supplied by UserGroupsPartial.
			userGroupsUnionTableTermBlock.AddTerm(naming.GetFieldName("ug", "UserId"), "<>", naming.GetFieldName("ug", "UserGroupId"));
			// Each recursive step looks up the current group's hierarchy row and emits that row's
			// parent as the next group for the same user.
			userGroupsUnionTableTermBlock.AddTerm(naming.GetFieldName("ug", "UserGroupId"), "=", naming.GetFieldName("uh", SystemFields.ObjectId));

			userGroupsUnionTable.RecursiveUnion.AddSelectQuery(userGroupsAnchorQuery, true);
			userGroupsUnionTable.RecursiveUnion.AddSelectQuery(userGroupsUnionRecursiveQuery, true);

			// The calls follow dependency order: UserGroupsPartial reads ClassIds, and UserGroups
			// reads UserGroupsPartial. In a WITH clause a CTE can only refer to CTEs defined
			// before it.
			result.AddRecursiveQuery(classesIdsUnionTable);
			result.AddRecursiveQuery(userGroupsPartialUnionTable);
			result.AddRecursiveQuery(userGroupsUnionTable);

			return result;
		}

		/// <summary>
		/// Строит базовый запрос для получения аттрибутов учетки с проверкой доступа
		/// </summary>
		/// <param name="database">База данных</param>
		/// <param name="credentialTargetsReferenceId">Уникальный Id справочника учетных записей</param>
		/// <param name="userIds">Id пользователей или групп пользователей, для которых производится проверка доступа</param>
		/// <returns>Базовый запрос для получения аттрибутов учетки с проверкой доступа</returns>
		internal static SelectQueryBuilder GetBaseCredentialInfoQuery(DatabaseGateway database, Int32 credentialTargetsReferenceId, IReadOnlyCollection<Int32> userIds)
		{
			// The query always requires ct.IsEnabled. When userIds is empty, WithOneOfTermIf adds
			// no owner filter, so the query covers all owners. The ObjectId column comes from a
			// left outer join to cl, and IsNull turns a missing cross link into 0.
			var naming = database.Naming;

			var query = SelectQueryBuilder.Create("CredentialOwnerUsers", "cou", database)
				// Строка, на которую ведет ссылка
				.AddField(naming.GetFieldName("ct", SystemFields.PrimaryKey.EnumToString(), "CredentialTargetId"))
				// Id владельца учетной записи в другом справочнике
				.AddField(naming.GetFieldName("cou", LinkSystemFields.SlaveID.EnumToString(), "CredentialOwnerId"))
				// Id пользователя, от которого создается учетная запись (если авторизован от AD, то это тот, который привязан к таблице SecurityPropertiesView)
				.AddField(naming.GetFieldName("ctu", LinkSystemFields.SlaveID.EnumToString(), "UserId"))
				// Id справочника, в котором находится строка, на которую ведет учетная запись
				.AddField(naming.GetFieldName("pg", Fields.ParameterGroups.PK.EnumToString(), "ReferenceId"))
				// Имя таблицы справочника, в котором находится строка, на которую ведет учетная запись
				.AddField(naming.GetFieldName("pg", Fields.ParameterGroups.TableName.EnumToString(), "ReferenceTableName"))
				// Id сущности, в справочнике, в котором находится строка, на которую ведет учетная запись (NULL в случае папки или справочника)
				.AddField("", database.SystemFunctions.IsNull(naming.GetFieldName("cl", LinkSystemFields.SlaveID.EnumToString()), "0"), "ObjectId")
				// Id Группы прав объекта справочника
				.AddField(naming.GetFieldName("ag", Fields.AccessGroups.PK.EnumToString(), "AccessGroupId"))
				// Id группы прав учетной записи наделенных правами
				.AddField(naming.GetFieldName("ct", CredentialAccessRightsViews.ActiveCredentials.AccessRightPK))
				.WithOneOfTermIf(userIds.Count != 0, naming.GetFieldName("cou", LinkSystemFields.SlaveID.EnumToString()), userIds)
					.WithTerm(naming.GetFieldName("ct", "IsEnabled"), "=", database.Escape(true));

			// Инфо о владельце учетной записи
			query.AddJoin("Users", "us")
				.On.AddTerm(naming.GetFieldName("us", SystemFields.ObjectId), "=", naming.GetFieldName("cou", LinkSystemFields.SlaveID.EnumToString()));

			// Besides the wiki link, the owner user's Type must equal ct.CredentialOwner for the
			// target to be joined.
			var credentialJoinTermBlock = query.AddJoin("CredentialTargets", "ct")
				.On;
			credentialJoinTermBlock.AddTerm(naming.GetFieldName("ct", SystemFields.CredentialTargetWiki), "=", naming.GetFieldName("cou", LinkSystemFields.MasterID));
			// If cou is linked to several users rows, this term keeps the target only for a user
			// of the matching type.
			credentialJoinTermBlock.AddTerm(naming.GetFieldName("ct", "CredentialOwner"), "=", naming.GetFieldName("us", SystemFields.Type));

			// Получение GUID'ов группы прав объекта справочника, на который ссылается учетная запись
			query.AddJoin(SystemTables.AccessGroups, "ag")
				.On.AddTerm(naming.GetFieldName("ag", Fields.AccessGroups.Guid), "=", naming.GetFieldName("ct", "AccessGroupGuid"));

			// Получение информации о типе учетной записи и её идентификаторах
			var crossLinksTermBlock = query.AddJoin(SystemTables.CrossLinks, "cl", JoinType.LeftOuter)
				.On;
			// Cross links are limited to those whose master group is credentialTargetsReferenceId
			// and whose master is the target's ObjectId. That join is the source of the ObjectId
			// column.
			crossLinksTermBlock.AddTerm(naming.GetFieldName("cl", Fields.CrossLinks.MasterGroupID), "=", credentialTargetsReferenceId);
			crossLinksTermBlock.AddTerm(naming.GetFieldName("cl", Fields.CrossLinks.MasterID), "=", naming.GetFieldName("ct", SystemFields.ObjectId));

			// Получение основной информации об учетной записи
			query.AddJoin("Credentials", "cr")
				.On.AddTerm(naming.GetFieldName("cr", SystemFields.ObjectId), "=", naming.GetFieldName("ct", SystemFields.CredentialTargetWiki));

			// Tenants hang off the credential row, and TenantUsers then supplies the UserId column
			// through ctu.
			query.AddJoin("CredentialTenants", "ctn")
				.On.AddTerm(naming.GetFieldName("ctn", SystemFields.CredentialTargetWiki), "=", naming.GetFieldName("cr", SystemFields.ObjectId));

			// Получение Id пользователя, от которого создается учетная запись
			query.AddJoin("TenantUsers", "ctu")
				.On.AddTerm(naming.GetFieldName("ctu", LinkSystemFields.MasterID), "=", naming.GetFieldName("ctn", SystemFields.ObjectId));

			// Получение Id и имя таблицы справочника, в котором находится строка, на которую ведет учетная запись
			query.AddJoin(SystemTables.ParameterGroups, "pg")
				.On.AddTerm(naming.GetFieldName("pg", Fields.ParameterGroups.Guid), "=", naming.GetFieldName("ct", "ItemGuid"));

			return query;
		}

		/// <summary>
		/// Создает запрос для установки параметра IsEnabled для учетки, которая соответствует указанному Id
		/// </summary>
		/// <param name="database">База данных</param>
		/// <param name="credentialTargetIds">Список идентфикаторов учетных записей</param>
		/// <param name="isEnabled">Включить учетная запись или выключить</param>
		/// <returns></returns>
		public static UpdateQueryBuilder BuildSetCredentialTargetsEnabledByTargetIdQuery
			(DatabaseGateway database, IEnumerable<Int32> credentialTargetIds, Boolean isEnabled = true)
		{
			var naming = database.Naming;
			// The filter is added here because the helper's update has no WHERE clause of its own.
			return GetSetCredentialTargetsEnabledQuery(database, isEnabled)
				.WithOneOfTerm(naming.GetFieldName(SystemFields.PrimaryKey), credentialTargetIds);
		}

		/// <summary>
		/// Builds the CredentialTargets update that sets IsEnabled and has no filter. Any caller
		/// must add its own condition before running it, or the update reaches every row.
		/// </summary>
		private static UpdateQueryBuilder GetSetCredentialTargetsEnabledQuery(DatabaseGateway database, Boolean isEnabled)
		{
			var naming = database.Naming;
			var query = UpdateQueryBuilder.Create(naming.GetTableName("CredentialTargets"), database);
			query.SetFieldValue(naming.GetFieldName("IsEnabled"), query.Escape(isEnabled));
			return query;
		}

		/// <summary>
		/// Строит запрос для получения учетных записей для копирования
		/// </summary>
		/// <param name="database">База данных</param>
		/// <param name="referenceId">Id справочника, для которого необходимо выполнить запрос</param>
		/// <param name="oldObjectId">Старый Id элемента справочника</param>
		/// <param name="newObjectId">Новый Id элемента справочника</param>
		/// <returns>query</returns>
		public static SelectQueryBuilder BuildGetCredentialsForCopyQuery
			(DatabaseGateway database, Int32 referenceId, Int32 oldObjectId, Int32 newObjectId)
		{
			var naming = database.Naming;
			var service = new ParameterGroupsGateway(database, null);
			var credentialTargets = service.GetParameterGroup(SystemParameterGroups.CredentialTargets, true, true, true, true);
			var crossLinkCredentialTargetToReference = service.GetParameterGroup(SystemParameterGroups.CredentialTargetsObjectsLink, true);

			// Selects the ObjectIds of credential targets that the credential-target-to-object
			// link ties to oldObjectId within referenceId. These rows become the derived table cl
			// joined below.
			var selectCredentialTargetsIds = SelectQueryBuilder.Create(SystemTables.CrossLinks, "cl", database)
				.AddField(naming.GetFieldName("cl", Fields.CrossLinks.MasterID))
				.WithTerm(naming.GetFieldName("cl", Fields.CrossLinks.LinkID), OperationType.Equal, crossLinkCredentialTargetToReference.Key.Id)
				.WithTerm(naming.GetFieldName("cl", Fields.CrossLinks.MasterGroupID), OperationType.Equal, credentialTargets.Key.Id)
				.WithTerm(naming.GetFieldName("cl", Fields.CrossLinks.SlaveGroupID), OperationType.Equal, referenceId)
				.WithTerm(naming.GetFieldName("cl", Fields.CrossLinks.SlaveID), OperationType.Equal, oldObjectId);

			//Главный запрос, по данным таблицы CredentialTargets находит Id учетной записи
			//использует в join полученную выборку по CrossLinks
			SelectQueryBuilder subQuery = SelectQueryBuilder.Create(credentialTargets, "ct", database)
				.AddField(naming.GetFieldName("ct", SystemFields.PrimaryKey))
				.AddField(naming.GetFieldName("ar2", Fields.xAccessRights.PrimaryKey))
				.AddField(naming.GetFieldName("ar", Fields.xAccessRights.AccessGroupID));

			// The inner join keeps only credential targets found by that cross-link select.
			subQuery.AddJoinQuery(selectCredentialTargetsIds, "cl", JoinType.Inner)
				.On.AddTerm(naming.GetFieldName("cl", Fields.CrossLinks.MasterID), OperationType.Equal, naming.GetFieldName("ct", SystemFields.ObjectId));

			// The source right ar must be the target's own AccessRightPK and active now.
			var accessRightsTermBlock = subQuery.AddJoin(SystemTables.xAccessRights, "ar", JoinType.Inner)
				.On;
			accessRightsTermBlock.AddTerm(naming.GetFieldName("ar", Fields.xAccessRights.PrimaryKey), OperationType.Equal, naming.GetFieldName("ct", Fields.CredentialTargets.AccessRightPK));
			accessRightsTermBlock.AddTerm(naming.GetFieldName("ar", Fields.xAccessRights.StartDate), OperationType.LessThanOrEqual, database.SystemFunctions.Now());
			accessRightsTermBlock.AddTerm(naming.GetFieldName("ar", Fields.xAccessRights.EndDate), OperationType.GreaterThanOrEqual, database.SystemFunctions.Now());

			//вложенный SQL запрос для поля ar2.ObjectID
			CaseField caseFieldAccessRightObjectId = CaseFieldBuilder.BuildTemplate(subQuery)
				.Else(-1, true);

			// The CASE maps ar's access type to the ObjectID expected in ar2. Type All gives 0,
			// type Object gives newObjectId, and any other type gives -1. For example, an Object
			// right on old item 15 copied to item 42 is matched only by an ar2 with ObjectID 42.
			caseFieldAccessRightObjectId
				.When(new TermBlock(subQuery)
				{
					new Term(naming.GetFieldName("ar", Fields.xAccessRights.AccessTypeID), OperationType.Equal, (Int32)AccessTypeID.All)
				}, true)
				.Then(0, true);

			caseFieldAccessRightObjectId
				.When(new TermBlock(subQuery)
				{
					new Term(naming.GetFieldName("ar", Fields.xAccessRights.AccessTypeID), OperationType.Equal, (Int32)AccessTypeID.Object)
				}, true)
				.Then(newObjectId, true);

			// Being an inner join, this drops every credential target that has no matching copied
			// right yet.
			var copiedAccessRightsTermBlock = subQuery.AddJoin(SystemTables.xAccessRights, "ar2", JoinType.Inner)
				.On;
			copiedAccessRightsTermBlock.AddTerm(naming.GetFieldName("ar2", Fields.xAccessRights.AccessTypeID), OperationType.Equal, naming.GetFieldName("ar", Fields.xAccessRights.AccessTypeID));
			copiedAccessRightsTermBlock.AddTerm(naming.GetFieldName("ar2", Fields.xAccessRights.AccessGroupID), OperationType.Equal, naming.GetFieldName("ar", Fields.xAccessRights.AccessGroupID));
			copiedAccessRightsTermBlock.AddTerm(naming.GetFieldName("ar2", Fields.xAccessRights.UserID), OperationType.Equal, naming.GetFieldName("ar", Fields.xAccessRights.UserID));
			copiedAccessRightsTermBlock.AddTerm(naming.GetFieldName("ar2", Fields.xAccessRights.ReferenceID), OperationType.Equal, naming.GetFieldName("ar", Fields.xAccessRights.ReferenceID));
			copiedAccessRightsTermBlock.AddTerm(naming.GetFieldName("ar2", Fields.xAccessRights.ObjectID), OperationType.Equal, caseFieldAccessRightObjectId);
			copiedAccessRightsTermBlock.AddTerm(naming.GetFieldName("ar2", Fields.xAccessRights.StageID), OperationType.Equal, naming.GetFieldName("ar", Fields.xAccessRights.StageID));
			copiedAccessRightsTermBlock.AddTerm(naming.GetFieldName("ar2", Fields.xAccessRights.LinkID), OperationType.Equal, naming.GetFieldName("ar", Fields.xAccessRights.LinkID));
			copiedAccessRightsTermBlock.AddTerm(naming.GetFieldName("ar2", Fields.xAccessRights.AccessDirection), OperationType.Equal, naming.GetFieldName("ar", Fields.xAccessRights.AccessDirection));
			// This term and the four after it require every x-prefixed field of ar2 to be 0,
			// rather than copying them from ar.
			copiedAccessRightsTermBlock.AddTerm(naming.GetFieldName("ar2", Fields.xAccessRights.xAuthorID), OperationType.Equal, database.Escape(0));
			copiedAccessRightsTermBlock.AddTerm(naming.GetFieldName("ar2", Fields.xAccessRights.xReferenceID), OperationType.Equal, database.Escape(0));
			copiedAccessRightsTermBlock.AddTerm(naming.GetFieldName("ar2", Fields.xAccessRights.xObjectID), OperationType.Equal, database.Escape(0));
			copiedAccessRightsTermBlock.AddTerm(naming.GetFieldName("ar2", Fields.xAccessRights.xAccessObjectID), OperationType.Equal, database.Escape(0));
			copiedAccessRightsTermBlock.AddTerm(naming.GetFieldName("ar2", Fields.xAccessRights.xReferenceAuthorGroupID), OperationType.Equal, database.Escape(0));
			// The copied right must also be active at the database's current time.
			copiedAccessRightsTermBlock.AddTerm(naming.GetFieldName("ar2", Fields.xAccessRights.StartDate), OperationType.LessThanOrEqual, database.SystemFunctions.Now());
			copiedAccessRightsTermBlock.AddTerm(naming.GetFieldName("ar2", Fields.xAccessRights.EndDate), OperationType.GreaterThanOrEqual, database.SystemFunctions.Now());

			return subQuery;
		}

		/// <summary>
		/// Copies the CredentialTargets row with primary key fromCredentialTargetPk into a new row
		/// of the same table. The new row gets a newly generated ObjectId, current dates, the given
		/// name and the given access right key, and every other column is copied. ReturnIdentity
		/// asks for the new row's identity value.
		/// </summary>
		public static InsertSelectQueryBuilder BuildCreateCredentialFromCredentialQuery(DatabaseGateway database, Int32 fromCredentialTargetPk, Int32 newAccessRightPrimaryKey, String credentialName)
		{
			var service = new ParameterGroupsGateway(database, null);
			var credentialTargets = service.GetParameterGroup(SystemParameterGroups.CredentialTargets, true, true, true, true);

			var insertBuilder = InsertSelectQueryBuilder.Create(credentialTargets, "ct", database);
			// The select filters on the source primary key, so no row is inserted when
			// fromCredentialTargetPk matches no target.
			insertBuilder.Select.WithTerm(insertBuilder.Field(SystemFields.PrimaryKey), OperationType.Equal, fromCredentialTargetPk);
			insertBuilder.ReturnIdentity = true;

			foreach (SystemFields field in credentialTargets.SystemParameters)
			{
				switch (field)
				{
					case SystemFields.ObjectId: //uid
						// The ObjectId is generated once while the query is built and goes into
						// the select as a constant value.
						Int32 newUid = ObjectIdsGenerator.GenerateObjectId(credentialTargets, database);
						insertBuilder.AddInsertField(insertBuilder.Field(field));
						insertBuilder.Select.AddValueField(newUid, SystemFields.ObjectId.EnumToString());
						break;
					case SystemFields.CreatingDate:
					case SystemFields.ModifyingDate:
						insertBuilder.AddInsertField(insertBuilder.Field(field));
						// Both dates take the application's DateTime.Now, not the database Now()
						// used by the selects above.
						insertBuilder.Select.AddValueField(DateTime.Now, insertBuilder.Field(field));
						break;
					// The primary key is neither inserted nor selected, so the new row gets a
					// fresh identity value.
					case SystemFields.PrimaryKey:
						break;
					default:
						insertBuilder.AddInsertField(insertBuilder.Field(field));
						insertBuilder.Select.AddField("ct", field);
						break;
				}
			}

			// Parameter field names are compared with these names case-insensitively, so a column
			// named in different casing is still replaced instead of copied.
			String name = Fields.CredentialTargets.Name.EnumToString();
			String accessRightPK = Fields.CredentialTargets.AccessRightPK.EnumToString();
			foreach (ParameterInfo p in credentialTargets.Parameters)
			{
				// Each branch adds one insert column and one select column together, which keeps
				// the two lists in the same order.
				String fieldName = p.FieldName;
				if (String.Equals(fieldName, name, StringComparison.OrdinalIgnoreCase))
				{
					insertBuilder.AddInsertField(insertBuilder.Field(fieldName));
					insertBuilder.Select.AddValueField(credentialName, fieldName);
				}
				else if (String.Equals(fieldName, accessRightPK, StringComparison.OrdinalIgnoreCase))
				{
					insertBuilder.AddInsertField(insertBuilder.Field(fieldName));
					insertBuilder.Select.AddValueField(newAccessRightPrimaryKey, insertBuilder.Field(fieldName));
				}
				else
				{
					insertBuilder.AddInsertField(insertBuilder.Field(fieldName));
					insertBuilder.Select.AddField("ct", insertBuilder.Field(fieldName));
				}
			}

			return insertBuilder;
		}

		/// <summary>
		/// Inserts a CrossLinks row that ties the credential target with primary key
		/// credentialTargetPk to object objectId of reference referenceGroupId. The link ID and
		/// both group IDs come from the given groups. The select reads the credential target table,
		/// so no link is inserted when the key is not found.
		/// </summary>
		public static InsertSelectQueryBuilder BuildAddObjectIntoCredentialQuery
			(DatabaseGateway database, ParameterGroup linkGroup, ParameterGroup credentialTargetGroup, Int32 credentialTargetPk, Int32 referenceGroupId, Int32 objectId)
		{
			String credentialTargetTable = database.Naming.GetTableName(credentialTargetGroup.TableName);
			var insertBuilder = InsertSelectQueryBuilder.Create(SystemTables.CrossLinks, credentialTargetTable, database);

			// Adds an insert column together with its constant value, escaped as Int. The two
			// calls stay paired so that insert and select columns line up by position.
			void addField(Enum fieldName, Object value)
			{
				insertBuilder.AddInsertField(insertBuilder.Field(fieldName));
				insertBuilder.Select.AddValueField(insertBuilder.Escape(value, ParameterTypeId.Int), insertBuilder.Field(fieldName));
			}

			// The unqualified PrimaryKey refers to the credential target table that the select
			// reads, not to CrossLinks.
			insertBuilder.Select.WithTerm(database.Naming.GetFieldName(SystemFields.PrimaryKey), OperationType.Equal, credentialTargetPk);
			addField(Fields.CrossLinks.LinkID, linkGroup.Key.Id);
			addField(Fields.CrossLinks.MasterGroupID, credentialTargetGroup.Key.Id);
			addField(Fields.CrossLinks.SlaveGroupID, referenceGroupId);
			// MasterID is the one column taken from the selected row, namely the credential
			// target's ObjectId, instead of a constant.
			insertBuilder.AddInsertField(insertBuilder.Field(Fields.CrossLinks.MasterID));
			insertBuilder.Select.AddField(insertBuilder.Field(SystemFields.ObjectId));
			addField(Fields.CrossLinks.SlaveID, objectId);

			return insertBuilder;
		}
	}
}

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using System.Collections.Generic;
using System.Linq;


namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	internal static class CredentialAccessObjectsQueryBuilders
	{
		#region GetAllowedObjectsQuery overloads

		#region Получение запроса без дополнительных сведений

		/// <summary>
		/// Создает запрос для получения списка объектов, к которым есть доступ с командой, переданной в аргументе <paramref name="commandId"/>
		/// </summary>
		/// <param name="database">База данных, к которой будет выполняться запрос к базе</param>
		/// <param name="userOrGroupId">ID группы или пользователя, для которого выполняется проверка</param>
		/// <param name="credentialTargetType"><seealso cref="CredentialTargetTypes"/></param>
		/// <param name="referenceId">Идентификатор ссылки на объект полномочий</param>
		/// <param name="isAllowed">Значение <see langword="true"/>, если выполняется проверка на наличие разрешения, в противном случае - <see langword="false"/></param>
		/// <param name="commandId">Идентификатор команды</param>
		/// <returns>Запрос на выборку</returns>
		public static SelectQueryBuilder GetAllowedObjectsQuery(
			DatabaseGateway database,
			int userOrGroupId,
			CredentialTargetTypes credentialTargetType,
			int referenceId,
			bool isAllowed,
			bool addCredentialsInfo,
			AccessCommandId commandId)
		{
			var initialQuery = GetAllowedObjectsQueryTemplate(database, userOrGroupId, credentialTargetType, referenceId, isAllowed, addCredentialsInfo);

			if (initialQuery is null)
				return null;

			// Adds the command filter on top of the target type, reference and enabled filters
			// from the template. All terms are combined in the same WHERE clause.
			var query = initialQuery
				.WithTerm(
					database.Naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CommandID),
					"=",
					(int)commandId);

			// The builder's WithTerm result is checked for null so a failed term yields no query
			// rather than an unnamed one.
			if (query is null)
				return null;

			// String plus char plus int concatenates, giving "GetAllowedObjectsQuery-1". The
			// suffix tells the overloads' queries apart.
			return query.SetQueryName(nameof(GetAllowedObjectsQuery) + '-' + 1);
		}

		/// <summary>
		/// Создает запрос для получения списка объектов, для <c>ACCESS_GROUP_ID</c>, переданного в аргументе <paramref name="accessGroupId"/>, включенных в выражение <c>AllowedObjectIds</c>
		/// </summary>
		/// <param name="database">База данных, к которой будет выполняться запрос к базе</param>
		/// <param name="userOrGroupId">ID группы или пользователя, для которого выполняется проверка</param>
		/// <param name="credentialTargetType"><seealso cref="CredentialTargetTypes"/></param>
		/// <param name="referenceId">Идентификатор ссылки на объект полномочий</param>
		/// <param name="isAllowed">Значение <see langword="true"/>, если выполняется проверка на наличие разрешения, в противном случае - <see langword="false"/></param>
		/// <param name="accessGroupId">Идентификатор группы доступа - <c>ACCESS_GROUP_ID</c></param>
		/// <returns>Запрос на выборку</returns>
		public static SelectQueryBuilder GetAllowedObjectsQuery(
			DatabaseGateway database,
			int userOrGroupId,
			CredentialTargetTypes credentialTargetType,
			int referenceId,
			bool isAllowed,
			bool addCredentialsInfo,
			int accessGroupId)
		{
			var initialQuery = GetAllowedObjectsQueryTemplate(database, userOrGroupId, credentialTargetType, referenceId, isAllowed, addCredentialsInfo);

			if (initialQuery is null)
				return null;

			// Filters by access group instead of command. This is the only difference from
			// overload 1.
			var query = initialQuery.WithTerm(
				database.Naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.AccessGroupID),
				"=",
				accessGroupId);

			if (query is null)
				return null;

			return query.SetQueryName(nameof(GetAllowedObjectsQuery) + '-' + 2);
		}

		/// <summary>
		/// Создает запрос для получения списка объектов, к ним есть доступ с командой, переданной в аргументе <paramref name="commandId"/> и объект включен в список <paramref name="objectIds"/>.
		/// </summary>
		/// <param name="database">База данных, к которой будет выполняться запрос к базе</param>
		/// <param name="userOrGroupId">ID группы или пользователя, для которого выполняется проверка</param>
		/// <param name="credentialTargetType"><seealso cref="CredentialTargetTypes"/></param>
		/// <param name="referenceId">Идентификатор ссылки на объект полномочий</param>
		/// <param name="isAllowed">Значение <see langword="true"/>, если выполняется проверка на наличие разрешения, в противном случае - <see langword="false"/></param>
		/// <param name="commandId">Идентификатор команды</param>
		/// <param name="objectIds">Коллекция объектов, для которых выполняется проверка</param>
		/// <returns>Запрос на выборку</returns>
		public static SelectQueryBuilder GetAllowedObjectsQuery(
			DatabaseGateway database,
			int userOrGroupId,
			CredentialTargetTypes credentialTargetType,
			int referenceId,
			bool isAllowed,
			bool addCredentialsInfo,
			AccessCommandId commandId,
			IReadOnlyCollection<int> objectIds)
		{
			// Checked before any query is built. An empty list would produce an empty IN filter,
			// so null or empty input throws instead of returning null.
			ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(objectIds, nameof(objectIds));

			// Builds on overload 1, which already adds the command filter and sets its own name.
			// The name is overwritten below with "-3".
			var initialQuery = GetAllowedObjectsQuery(database, userOrGroupId, credentialTargetType, referenceId, isAllowed, addCredentialsInfo, commandId);

			if (initialQuery is null)
				return null;

			var query = initialQuery.WithOneOfTerm(
				database.Naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ObjectID),
				objectIds);

			if (query is null)
				return null;

			return query.SetQueryName(nameof(GetAllowedObjectsQuery) + '-' + 3);
		}

		/// <summary>
		/// Создает запрос для получения списка объектов, для <c>ACCESS_GROUP_ID</c>, переданного в аргументе <paramref name="accessGroupId"/>, включенных в выражение <c>AllowedObjectIds</c>
		/// </summary>
		/// <param name="database">База данных, к которой будет выполняться запрос к базе</param>
		/// <param name="userOrGroupId">ID группы или пользователя, для которого выполняется проверка</param>
		/// <param name="credentialTargetType"><seealso cref="CredentialTargetTypes"/></param>
		/// <param name="referenceId">Идентификатор ссылки на объект полномочий</param>
		/// <param name="accessGroupId">Идентификатор группы доступа - <c>ACCESS_GROUP_ID</c></param>
		/// <param name="objectIds">Коллекция объектов, для которых выполняется проверка</param>
		/// <returns>Запрос на выборку</returns>
		public static SelectQueryBuilder GetAllowedObjectsQuery(
			DatabaseGateway database,
			int userOrGroupId,
			CredentialTargetTypes credentialTargetType,
			int referenceId,
			bool addCredentialsInfo,
			bool addCredentials,
			int accessGroupId,
			IReadOnlyCollection<int> objectIds)
		{
			// Null or empty objectIds throw here, before the tables are checked.
			ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(objectIds, nameof(objectIds));

			// Builds on overload 2, passing the two bool parameters on by position. Its "-2" name
			// is replaced below with "-4".
			var initialQuery = GetAllowedObjectsQuery(
				database, 
				userOrGroupId, 
				credentialTargetType, 
				referenceId, 
				addCredentialsInfo, 
				addCredentials,
				accessGroupId);

			if (initialQuery is null)
				return null;

			var query = initialQuery.WithOneOfTerm(
				database.Naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ObjectID),
				objectIds);

			if (query is null)
				return null;

			return query.SetQueryName(nameof(GetAllowedObjectsQuery) + '-' + 4);
		}

		#endregion

		/// <summary>
		/// Создает шаблонный запрос, на основе переданных параметров.
		/// В запросе выбираются поля <see langword="DISTINCT" /> <c>OBJECT_ID</c>, а также <c>USER_ID</c> и <c>CREDENTIAL_ID</c> при <paramref name="addCredentialsInfo"/>.
		/// И выполняется соединение с пользователями <seealso cref="AccessRightsCommonQueries.WithUserJoins(SelectQueryBuilder, int, JoinType, string, bool, string, string, string)"/>
		/// </summary>
		/// <param name="database">База данных, к которой будет выполняться запрос к базе</param>
		/// <param name="userOrGroupId">ID группы или пользователя, для которого выполняется проверка</param>
		/// <param name="credentialTargetType"><seealso cref="CredentialTargetTypes"/></param>
		/// <param name="referenceId">Идентификатор ссылки на объект полномочий</param>
		/// <param name="isAllowed">Значение <see langword="true"/>, если выполняется проверка на наличие разрешения, в противном случае - <see langword="false"/></param>
		/// <returns>В случае успешного добавления фильтра - <see cref="SelectQueryBuilder"/>, в противном случае - <see langword="NULL"/></returns>
		private static SelectQueryBuilder GetAllowedObjectsQueryTemplate(
			DatabaseGateway database,
			int userOrGroupId, 
			CredentialTargetTypes credentialTargetType,
			int referenceId,
			bool isAllowed,
			bool addCredentialsInfo)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			// A zero id is rejected, so the template never builds a query for an unset user.
			ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId, nameof(userOrGroupId));

			// Returns null instead of throwing when the credential tables or views are absent.
			// Every overload passes that null on, so callers must handle a null query.
			if (!CredentialAccessRightsManager.CheckCredentialTablesExists(database) ||
				!CredentialAccessRightsManager.CheckCredentialViewsExists(database))
				return null;

			var naming = database.Naming;

			// With addCredentialsInfo the DISTINCT covers USER_ID and CREDENTIAL_ID too, so one
			// OBJECT_ID can appear in several rows, one per granting user and credential. Without
			// it each object appears once.
			return SelectQueryBuilder.Create(naming.GetTableName("av_ActiveCredentials"), "ACTIVE_CREDENTIALS", database)
				.Distinct()
				.AddField(CredentialAccessRightsViews.ActiveCredentials.ObjectID)
				.AddFieldIf(addCredentialsInfo, CredentialAccessRightsViews.ActiveCredentials.UserID)
				.AddFieldIf(addCredentialsInfo, CredentialAccessRightsViews.ActiveCredentials.CredentialID)
				.WithTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.TargetType), "=", (int)credentialTargetType)
				.WithTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ReferenceID), "=", referenceId)
				.WithTerm(
					naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CommandEnabled),
					"=",
					isAllowed ? 1 : 0)
				.WithUserJoins(userOrGroupId, JoinType.Inner, "ACTIVE_CREDENTIALS");
		}

		#endregion

		/// <summary>
		/// The order here matches the fields AddField adds in the template: object, then user, then
		/// credential. Keep the two in step if either changes.
		/// </summary>
		internal static readonly string[] AllowedObjectsFields = new string[]
		{
			CredentialAccessRightsViews.ActiveCredentials.ObjectID.EnumToString(),
			CredentialAccessRightsViews.ActiveCredentials.UserID.EnumToString(),
			CredentialAccessRightsViews.ActiveCredentials.CredentialID.EnumToString()
		};
	}
}

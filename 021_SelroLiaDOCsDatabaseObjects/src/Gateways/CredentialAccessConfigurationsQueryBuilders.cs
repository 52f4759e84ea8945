using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Содержить набор утилитных методов для построения SQL-запросов, предназначенных для получения конфигурационных 
	/// идентификаторов доступных объектов.
	/// </summary>
	/// <remarks>
	/// Внимание! Для успешной компиляции всех запросов, перед вызовом любого метода класса, необходимо убедиться 
	/// в существовании соотвтествующих таблиц и представлений с помощью метода <see cref="CredentialAccessRightsManager.CheckCredentialTablesExists"/> 
	/// и <see cref="CredentialAccessRightsManager.CheckCredentialViewsExists"/> соответственно.
	/// </remarks>
	internal static class CredentialAccessConfigurationsQueryBuilders
	{
		#region Query Builders

		/// <summary>
		/// Возвращает SQL-запрос для получения всех идентификаторов конфигураций объектов, доступных пользователю <paramref name="userOrGroupId"/>.
		/// </summary>
		/// <param name="database">База данных, в которой необходимо выполнить запрос.</param>
		/// <param name="userOrGroupId">Идентификатор пользователя или группы.</param>
		/// <param name="rootQuery">Корневой запрос, к результатам которого должны быть применены <see cref="AccessRights"/>.</param>
		internal static SelectQueryBuilder GetUserCredentialConfigurationsQuery(DatabaseGateway database, int userOrGroupId, SelectQueryBuilder rootQuery = null)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);
			ArgumentsValidator.ThrowIfUserIdIsZero(userOrGroupId, nameof(userOrGroupId));

			// Without both the credential tables and views the query could not be compiled, so a
			// caller gets null instead of a builder and must handle that.
			if (!CredentialAccessRightsManager.CheckCredentialTablesExists(database) || !CredentialAccessRightsManager.CheckCredentialViewsExists(database))
			{
				return null;
			}

			DatabaseNaming naming = database.Naming;
			// DISTINCT is needed because several active credentials can point to the same
			// configuration, and each identifier should appear once.
			return SelectQueryBuilder.Create(naming.GetTableName("av_ActiveCredentials"), "ACTIVE_CREDENTIALS", database)
				.SetQueryName("GetUserCredentialConfigurationsQuery")
				.Distinct()
				.AddField(CredentialAccessRightsViews.ActiveCredentials.ConfigurationID)
				.WithTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.TargetType), "=", 6)
				.WithTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.CommandEnabled), "=", 1)
				.WithTerm(naming.GetFieldName("ACTIVE_CREDENTIALS", CredentialAccessRightsViews.ActiveCredentials.ConfigurationID), ">", 0)
				.WithUserJoins(userOrGroupId, JoinType.Inner, "ACTIVE_CREDENTIALS", false, "value", rootQuery);
		}

		#endregion
	}
}

/*
 * Authenticates a user through a single-row query on the users parameter group, then finds that
 * user's client view and host. GetUserInfo builds the query through BuildSelectUserQuery. It joins
 * user parameters, excludes users of the disconnected-user class or any class derived from it, and
 * filters by token guid, by login and password, or by Windows SID, in that priority. When a user
 * id is found, GetWorkspaceInfo queries client views by user, web configuration, and either the
 * shared slot or the caller's host. Both queries open their own DatabaseSession and read only the
 * first row.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Authorization
{
	using System;
	using System.Data.Common;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Database.Terms;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Search;

	/// <summary>
	/// Шлюз для работы с источниками аутентификации через базу данных.
	/// </summary>
	public class LoginGateway : Gateway
	{
		/// <summary>
		/// Идентификатор неизвестного хоста.
		/// </summary>
		public static int UnknownHostId { get; } = -1;

		/// <summary>
		/// Идентификатор неизвестного пользователя.
		/// </summary>
		public static int UnknownUserId { get; } = -1;

		/// <summary>
		/// Used only to check the password sent with the "$System" login.
		/// </summary>
		private readonly IEventServerConnection _eventServerConnection;

		/// <summary>
		/// Создаёт экземпляр класса <see cref="LoginGateway"/>.
		/// </summary>
		/// <param name="database">Шлюз базы данных.</param>
		/// <param name="session">Информация о сессии работы с базой данных.</param>
		/// <param name="eventServerConnection">Подключение к серверу событий.</param>
		public LoginGateway(DatabaseGateway database, ClientSessionData session, IEventServerConnection eventServerConnection)
			: base(database, session)
		{
			_eventServerConnection = eventServerConnection;
		}

		/// <summary>
		/// Выполняет вход в систему.
		/// </summary>
		/// <param name="connectionParameters">Параметры подключения к серверу.</param>
		/// <param name="userGuidFromToken">Идентификатор пользователя.</param>
		/// <param name="onlyUserGuidField">Получить только поле <see cref="SystemFields.Guid"/> из объекта <see cref="SystemTables.Users"/>.</param>
		/// <returns>Результат входа в систему.</returns>
		public LoginResult PerformLogin(ConnectionParameters connectionParameters, string userGuidFromToken = null, bool onlyUserGuidField = false)
		{
			(Guid userGuid, int userId, string userFullName, bool sharedWorkspace) = GetUserInfo(connectionParameters, userGuidFromToken);

			// A guid-only request that matched a user skips the workspace lookup. With no match
			// the guid is empty, so control falls through to the check for user id 0.
			if (onlyUserGuidField && userGuid != Guid.Empty)
			{
				return new LoginResult(userGuid);
			}

			// A user id of 0 comes from the default tuple when no row was read. Empty carries -1
			// ids and Successful false.
			if (userId == 0)
			{
				return LoginResult.Empty;
			}

			(int clientViewId, int hostId) = GetWorkspaceInfo(connectionParameters, userId, sharedWorkspace);

			// If no client view matched, clientViewId and hostId are both 0, and the result is
			// still marked successful.
			return new LoginResult(userId, userGuid, userFullName, hostId, clientViewId, sharedWorkspace);
		}

		private (Guid Guid, int ObjectId, string FullName, bool SharedWorkspace) GetUserInfo(ConnectionParameters parameters, string userGuidFromToken)
		{
			var parameterGroupGateway = new ParameterGroupsGateway(Database);

			// Both groups must exist. Otherwise ParameterGroupNotFound is thrown before any query
			// runs.
			ParameterGroup userGroup = parameterGroupGateway.GetParameterGroup(SystemParameterGroups.Users, true) ??
				throw Fault.Build(FaultType.ParameterGroupNotFound, nameof(SystemParameterGroups.Users));

			ParameterGroup userParametersGroup = parameterGroupGateway.GetParameterGroup(
				SystemObjects.UserParameters,
				parameters: true) ?? throw Fault.Build(FaultType.ParameterGroupNotFound, nameof(SystemObjects.UserParameters));

			// A users group whose status is not Normal rejects every login with WrongLogin, naming
			// the group's caption.
			if (userGroup.ActivityStatus != GroupActivityStatus.Normal)
				throw Fault.Build(FaultType.WrongLogin, SystemParameterGroups.Users.ToString(), userGroup.Caption);

			SelectQueryBuilder userQuery = BuildSelectUserQuery(parameters, userGroup, userParametersGroup, userGuidFromToken);

			// The order of these fields fixes reader columns 0 to 3 as guid, id, full name and
			// shared-workspace flag. Reordering them breaks the typed reads by ordinal below.
			userQuery
				.AddField(userGroup, SystemFields.ObjectGuid)
				.AddField(userGroup, SystemFields.Id)
				.AddField(userGroup, Fields.Users.FullName)
				.AddField(userParametersGroup, Fields.UserParameters.SharedWorkspace);

			using var session = new DatabaseSession(Database);
			using DbDataReader reader = userQuery.ExecuteReader();

			// With no row, the default is Guid.Empty, 0, null and false.
			return !reader.Read() ?
				default :
				(reader.GetGuid(0), reader.GetInt32(1), reader.GetString(2), reader.GetBoolean(3));
		}

		private SelectQueryBuilder BuildSelectUserQuery(
			ConnectionParameters parameters,
			ParameterGroup usersGroup,
			ParameterGroup userParametersGroup,
			string userGuidFromToken)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create(usersGroup, Alias(usersGroup), Database);
			// At most one user row is returned, and no ordering is added, so if several users
			// match, the database decides which one comes back.
			query.SetTop(1);

			// Because of the inner join, users without a user-parameters row never match.
			query.AddJoin(userParametersGroup, JoinType.Inner).On
				.AddTerm(userParametersGroup, SystemFields.LinkedInstanceId, OperationType.Equal, usersGroup, SystemFields.Id);

			AddNotDisconnectedUserClause(query, usersGroup);

			// A token guid takes priority over a login, and a login over the SID. A token that is
			// not a valid guid throws instead of falling back. The result of WithTerm is
			// discarded.
			if (!string.IsNullOrEmpty(userGuidFromToken))
			{
				_ = Guid.TryParse(userGuidFromToken, out Guid userGuid) ?
					query.WithTerm(usersGroup, SystemFields.ObjectGuid, OperationType.Equal, query.Escape(userGuid)) :
					throw new InvalidOperationException("userGuidFromToken");
			}
			else if (!string.IsNullOrEmpty(parameters.Login))
			{
				AddServerAuthClause(query, usersGroup, userParametersGroup, parameters.Login, parameters.Password);
			}
			else
			{
				AddWindowsAuthClause(query, userParametersGroup, parameters.Sid);
			}

			return query;
		}

		/// <summary>
		/// Builds a recursive CTE whose anchor is the disconnected-user class and whose recursive
		/// step adds every class whose BaseClassID is already in the tree. Users in any of these
		/// classes are then excluded. For example, if the anchor has PK 10, class 11 has base 10
		/// and class 12 has base 11, users of classes 10, 11 and 12 are all filtered out.
		/// </summary>
		private void AddNotDisconnectedUserClause(SelectQueryBuilder query, ParameterGroup usersGroup)
		{
			string classTree = Field("ClassTree"), child = Field("Child");

			query.RecursiveQuery = new CTEQueryBuilder(classTree, query);

			query
				.RecursiveQuery
				.AddField(Fields.Classes.PK)
				.RecursiveUnion
				.AddSelect(SystemTables.Classes)
				.AddField(Fields.Classes.PK)
				.WithTerm(Fields.Classes.Guid, OperationType.Equal, query.Escape(SystemObjects.DisconnectedUserClass));

			query.RecursiveQuery
				.RecursiveUnion
				.AddSelect(SystemTables.Classes, child)
				.AddField(child, Fields.Classes.PK)
				.AddTemporaryTableJoin(classTree, string.Empty, JoinType.Inner).On
				.AddTermEquals(classTree, Fields.Classes.PK, child, Fields.Classes.BaseClassID);

			// A subquery over the CTE that yields every excluded class PK, used by the NOT
			// IN-style term below.
			SelectQueryBuilder notDisconnectedClass = SelectQueryBuilder.Create(classTree, Database)
				.SetQueryName("AFC99CFC-DEA2-4261-A54A-8C8C05B496C0")
				.AddField(Fields.Classes.PK);

			query.WithNotOneOfTerm(usersGroup, SystemFields.ClassId, notDisconnectedClass);
		}

		private void AddServerAuthClause(SelectQueryBuilder query, ParameterGroup usersGroup, ParameterGroup userParametersGroup, string login, string password)
		{
			// The "$System" login never looks up stored credentials. It succeeds only while the
			// event server connection accepts the password, and then it selects the user with id
			// UsersGateway.EvreTroId.
			if (login == "$System")
			{
				if (_eventServerConnection.IsConnecting(password))
				{
					query.Where.AddTerm(usersGroup, SystemFields.Id, OperationType.Equal, UsersGateway.EvreTroId);
				}
				else
				{
					throw Fault.Build(FaultType.WrongLogin);
				}
			}
			else
			{
				// All three parameters must exist in the user parameters group, even though only
				// their values are compared. A missing one throws ParameterNotFound.
				ParameterInfo loginParameter = userParametersGroup.Parameters.Find(SystemObjects.LoginField) ??
					throw Fault.Build(FaultType.ParameterNotFound, nameof(SystemObjects.LoginField));

				ParameterInfo passwordParameter = userParametersGroup.Parameters.Find(SystemObjects.PasswordField) ??
					throw Fault.Build(FaultType.ParameterNotFound, nameof(SystemObjects.PasswordField));

				ParameterInfo sidOnlyAuthParameter = userParametersGroup.Parameters.Find(SystemObjects.UserSidOnlyField) ??
					throw Fault.Build(FaultType.ParameterNotFound, nameof(SystemObjects.UserSidOnlyField));

				query.Where.AddStringComparison(userParametersGroup, loginParameter, "=", (string)query.Escape(login));

				query.Where.AddTerm(userParametersGroup, passwordParameter, OperationType.Equal, query.Escape(password, passwordParameter));

				// The SID-only flag must be false, so accounts limited to Windows authentication
				// never match by login and password.
				query.Where.AddTerm(userParametersGroup, sidOnlyAuthParameter, OperationType.Equal, query.Escape(false, sidOnlyAuthParameter));
			}
		}

		private static void AddWindowsAuthClause(SelectQueryBuilder query, ParameterGroup userParametersGroup, string sid)
		{
			ParameterInfo sidParameter = userParametersGroup.Parameters.Find(SystemObjects.UserSidField) ??
				throw Fault.Build(FaultType.ParameterNotFound, nameof(SystemObjects.UserSidField));

			// Windows authentication matches on the SID alone.
			query.Where.AddTerm(userParametersGroup, sidParameter, OperationType.Equal, query.Escape(sid, sidParameter));
		}

		private (int ClientViewId, int HostId) GetWorkspaceInfo(ConnectionParameters parameters, int userId, bool sharedWorkspace)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.ClientViews, "cv", Database);

			query.Where.AddTerm("cv", Fields.ClientViews.UserID, OperationType.Equal, query.Escape(userId));
			// Web server sessions match views tagged with their configuration guid. Every other
			// session matches Guid.Empty.
			query.Where.AddTerm("cv", Fields.ClientViews.WebConfigurationGuid, OperationType.Equal, query.Escape(parameters.IsWebServer ? parameters.ConfigurationGuid : Guid.Empty));

			// A shared workspace uses the single view with host 0 and an empty ClientSID, whatever
			// machine is connecting.
			if (sharedWorkspace)
			{
				query.Where.AddTerm("cv", Fields.ClientViews.HostID, OperationType.Equal, query.Escape(0));
				query.Where.AddTerm("cv", Fields.ClientViews.ClientSID, OperationType.Equal, query.Escape(string.Empty));
			}
			else
			{
				Join hostJoin = query.AddJoin(SystemTables.Hosts, "h", JoinType.Inner);
				// The host is matched by name with Like, and the view must belong to that host.
				hostJoin.On.AddTerm("h", Fields.Hosts.HostName, OperationType.Like, query.Escape(parameters.Host, 255));
				hostJoin.On.AddTerm("cv", Fields.ClientViews.HostID, OperationType.Equal, "h", Fields.Hosts.HostID);

				if (!string.IsNullOrEmpty(parameters.Login))
				{
					// Login-based sessions accept a view with an empty ClientSID or the caller's
					// SID. The ordering makes the first row read predictable when both exist.
					hostJoin.On.AddOneOfTerm("cv", Fields.ClientViews.ClientSID, new[] { string.Empty, parameters.Sid });
					query.AddOrder("cv", Fields.ClientViews.ClientSID);
				}
				else
				{
					// Windows sessions need a view bound to exactly the caller's SID.
					hostJoin.On.AddTerm("cv", Fields.ClientViews.ClientSID, OperationType.Equal, query.Escape(parameters.Sid));
				}
			}

			// Column 0 is the client view id and column 1 is the host id, as read below.
			query.AddField("cv", Fields.ClientViews.s_ClientViewID);
			query.AddField("cv", Fields.ClientViews.HostID);

			using var session = new DatabaseSession(Database);
			using DbDataReader reader = query.ExecuteReader();

			// With no matching view, both ids are 0.
			return !reader.Read() ? default : (reader.GetInt32(0), reader.GetInt32(1));
		}
	}
}

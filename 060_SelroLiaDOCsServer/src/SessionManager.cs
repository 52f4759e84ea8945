/*
 * Authenticates client connections against the users reference and keeps open sessions in one
 * shared in-memory map. Each public entry point first calls Prepare to settle the SID and login,
 * then BuildLoginQuery to build a one-row query whose columns 0, 1 and 2 are the user, host and
 * client-view ids, and reads that row inside a DatabaseSession. OpenSession fills in a missing
 * host or client view and registers the session. GetSession only checks that a registered session
 * still matches the view found, and GetUserInfo returns the ids without registering anything.
 * RemoveSession unregisters the session, releases its licenses and disposes it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.ServiceModel;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Server.Connections;
using SelroLia.DOCs.Server.EventServer;


namespace SelroLia.DOCs.Server
{
	/// <summary>
	/// Класс, реализующий управление сессиями.
	/// </summary>
	public static partial class SessionManager
	{
		/// <summary>
		/// Открыть новую сессию
		/// </summary>
		/// <param name="parameters">Параметры подключения</param>
		/// <param name="database">Шлюз к базе</param>
		/// <returns>Информация о сессии</returns>
		public static ClientSessionData OpenSession(ConnectionParameters parameters, DatabaseGateway database)
		{
			// Must run before BuildLoginQuery, which reads the Sid and Login that Prepare settles.
			Prepare(parameters);

			var query = BuildLoginQuery(parameters, database);
			if (query == null)
				return null;

			using (var session = new DatabaseSession(database))
			{
				int userId = 0;
				int hostId = 0;
				int viewId = 0;

				// Only the first row is read. Host and view come from outer joins and may be null,
				// in which case they stay 0.
				using (DbDataReader reader = query.ExecuteReader())
				{
					if (reader.Read())
					{
						userId = reader.GetInt32(0);
						if (!reader.IsDBNull(1)) hostId = reader.GetInt32(1);
						if (!reader.IsDBNull(2)) viewId = reader.GetInt32(2);
					}
				}

				// No matching row leaves userId at 0, and that counts as a failed login.
				if (userId < 1)
					return null;

				// The host name is not yet in the hosts table, so it is looked up again and added
				// if absent. This throws only if adding also yields no id.
				if (hostId < 1)
				{
					HostsGateway hostsGateway = new HostsGateway(session.Database, null);

					hostId = hostsGateway.GetHostId(parameters.Host);
					if (hostId < 1)
					{
						hostId = hostsGateway.AddHost(parameters.Host);
						if (hostId < 1)
							throw new ApplicationException(String.Format("Host '{0}' not found", parameters.Host));
					}
				}

				ClientViewsGateway viewsGateway = new ClientViewsGateway(session.Database, null);

				// No client view matched this user, host, SID and configuration, so
				// GetClientViewId resolves one. The configuration Guid is passed only for web
				// servers and Guid.Empty otherwise, as in the join in BuildLoginQuery.
				if (viewId < 1)
				{
					viewId = viewsGateway.GetClientViewId(userId, hostId, parameters.Sid, !String.IsNullOrEmpty(parameters.Login), parameters.IsWebServer ? parameters.ConfigurationGuid : Guid.Empty, false);
					if (viewId < 1)
						throw new ApplicationException(String.Format("Client view '{0} : {1}' not found", userId, hostId));
				}

				ClientView clientView = viewsGateway.GetClientView(viewId, false);
				// Visit counters are updated only when a session is opened, not in GetSession.
				viewsGateway.UpdateCurrentUserVisits(clientView, viewId);

				ClientSessionData result = new ClientSessionData(userId, hostId, viewId, session.Database);

				lock ((_sessions as ICollection).SyncRoot)
				{
					// Add throws if result.Id is already a key in the map.
					_sessions.Add(result.Id, result);
				}

				return result;
			}
		}

		/// <summary>
		/// Получить существующую сессию
		/// </summary>
		/// <param name="parameters">Параметры подключения</param>
		/// <param name="database">Шлюз к базе</param>
		/// <returns>Информация о сессии</returns>
		public static ClientSessionData GetSession(ConnectionParameters parameters, DatabaseGateway database)
		{
			Prepare(parameters);

			var query = BuildLoginQuery(parameters, database);
			if (query == null)
				return null;

			using (new DatabaseSession(database))
			{
				int viewId = 0;

				using (DbDataReader reader = query.ExecuteReader())
				{
					if (reader.Read())
					{
						// Only the client-view column is read here.
						if (!reader.IsDBNull(2)) viewId = reader.GetInt32(2);
					}
				}

				if (viewId < 1)
					return null;

				ClientSessionData session = null;

				lock ((_sessions as ICollection).SyncRoot)
				{
					// The caller must pass the SessionId received at open. An unknown id gives
					// null.
					if (!_sessions.TryGetValue(parameters.SessionId, out session))
						return null;
				}

				// A session is returned only while the credentials still resolve to the view it
				// was opened for. For example, a stored view 12 against a query result of 15
				// yields null.
				if (session.ClientViewId != viewId)
					return null;

				return session;
			}
		}

		/// <summary>
		/// Получить список всех сессий
		/// </summary>
		/// <returns>Список всех сессий</returns>
		public static List<ClientSessionData> GetSessions()
		{
			lock ((_sessions as ICollection).SyncRoot)
			{
				// Returns a copy, so callers can iterate over it without holding the lock.
				return new List<ClientSessionData>(_sessions.Values);
			}
		}

		/// <summary>
		/// Получить информацию о пользователе
		/// </summary>
		/// <param name="parameters">Параметры подключения</param>
		/// <param name="database">Шлюз к базе</param>
		/// <returns>Информация о сессии</returns>
		/// <remarks>Сессия не будет создана, соединение с базой не сохранится</remarks>
		public static ClientSessionData GetUserInfo(ConnectionParameters parameters, DatabaseGateway database)
		{
			Prepare(parameters);

			var query = BuildLoginQuery(parameters, database);
			if (query == null)
				return null;

			using (var session = new DatabaseSession(database))
			{
				int userId = 0;
				int hostId = 0;
				int viewId = 0;

				using (DbDataReader reader = query.ExecuteReader())
				{
					if (reader.Read())
					{
						userId = reader.GetInt32(0);
						if (!reader.IsDBNull(1)) hostId = reader.GetInt32(1);
						if (!reader.IsDBNull(2)) viewId = reader.GetInt32(2);
					}
				}

				// Unlike OpenSession, a missing host or view is not created here, and hostId and
				// viewId stay 0 in the returned data.
				if (userId > 0)
					return new ClientSessionData(userId, hostId, viewId, session.Database);

				return null;
			}
		}

		/// <summary>
		/// Удалить сессию
		/// </summary>
		/// <param name="session">Сессия</param>
		public static void RemoveSession(ClientSessionData session)
		{
			lock ((_sessions as ICollection).SyncRoot)
			{
				// The map entry is removed first. Then the licenses of the session's host for its
				// products are released, and the session is disposed last.
				_sessions.Remove(session.Id);
			}

			Licenses.LicenseManager.Release(session.HostId, session.Products);

			session.Dispose();
		}

		private static void Prepare(ConnectionParameters parameters)
		{
			// A Windows-authenticated WCF call replaces any supplied SID with the caller's account
			// SID and skips the login requirement.
			if (OperationContext.Current?.ServiceSecurityContext?.WindowsIdentity != null)
			{
				parameters.Sid = OperationContext.Current.ServiceSecurityContext.WindowsIdentity.User.ToString();
				return;
			}

			if (String.IsNullOrEmpty(parameters.Login))
				throw Fault.Build(FaultType.WrongLogin);

			// A null SID becomes empty, so the SID terms in BuildLoginQuery always receive a
			// string.
			if (parameters.Sid == null)
				parameters.Sid = String.Empty;
		}

		private static SelectQueryBuilder BuildLoginQuery(ConnectionParameters parameters, DatabaseGateway database)
		{
			// A non-empty login means authorization by login and password; otherwise the user is
			// matched by SID.
			bool authorize = !String.IsNullOrEmpty(parameters.Login);

			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(database, null);

			ParameterGroup usersGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.Users, false, true);
			ParameterGroup userParametersGroup = parameterGroupsGateway.GetParameterGroup(SystemObjects.UserParameters, true, true);
			// If either system group is missing, the login returns null rather than throwing.
			if (usersGroup == null || userParametersGroup == null)
				return null;

			if (usersGroup.ActivityStatus != GroupActivityStatus.Normal)
				throw Fault.Build(FaultType.ReferenceIsNotActiveError, usersGroup.Caption);

			SelectQueryBuilder select = SelectQueryBuilder.Create(usersGroup, "u", database);
			select.Top = 1;

			select.AddJoin(userParametersGroup, "up").On
				.AddTerm("up", SystemFields.Id, "=", "u", SystemFields.Id);

			// The recursive CTE ClassTree starts from the class with the DisconnectedUserClass
			// Guid and keeps adding every class whose BaseClassID is already in the tree. It ends
			// up holding that class and all its descendants.
			select.RecursiveQuery = new CTEQueryBuilder(select.Table("ClassTree"), select);

			select.RecursiveQuery.AddField(Classes.PK);

			var minSelect = select.RecursiveQuery.RecursiveUnion.AddSelect(SystemTables.Classes);
			minSelect.AddField(Classes.PK);
			minSelect.Where.AddTerm(Classes.Guid, "=", select.Escape(SystemObjects.DisconnectedUserClass));

			var maxSelect = select.RecursiveQuery.RecursiveUnion.AddSelect(SystemTables.Classes, "child");
			maxSelect.AddField("child", Classes.PK);
			maxSelect.AddTemporaryTableJoin("ClassTree", "base").On
				.AddTerm("base", Classes.PK, "=", "child", Classes.BaseClassID);

			SelectQueryBuilder disabledGroups = SelectQueryBuilder.Create(select.Table("ClassTree"), database);
			disabledGroups.AddField(Classes.PK);

			// The negated one-of term excludes users whose ParentClass lies anywhere in ClassTree.
			select.Where.AddOneOfTerm("u", SystemFields.ParentClass, disabledGroups).Not = true;

			// Outer joins keep the user row when the host or client view is not registered, which
			// is why callers can see a null host or view id.
			Join hostsJoin = select.AddJoin(SystemTables.Hosts, "h", JoinType.LeftOuter, false);
			hostsJoin.On.AddTerm("h", Hosts.HostName, "LIKE", select.Escape(parameters.Host, 255));

			Join viewsJoin = select.AddJoin(SystemTables.ClientViews, "cv", JoinType.LeftOuter, false);
			viewsJoin.On.AddTerm("cv", ClientViews.UserID, "=", "u", SystemFields.Id);
			viewsJoin.On.AddTerm("cv", ClientViews.HostID, "=", "h", Hosts.HostID);
			viewsJoin.On.AddTerm("cv", ClientViews.WebConfigurationGuid, "=", select.Escape(parameters.IsWebServer ? parameters.ConfigurationGuid : Guid.Empty));

			if (authorize)
			{
				// With a login, a view bound to no SID or to the caller's SID both qualify, and
				// the ordering by ClientSID decides which one Top 1 returns.
				viewsJoin.On.AddOneOfTerm("cv", ClientViews.ClientSID, new String[] { String.Empty, parameters.Sid });
				select.AddOrder("cv", ClientViews.ClientSID);
			}
			else
			{
				// Without a login, the view's SID must match exactly.
				viewsJoin.On.AddTerm("cv", ClientViews.ClientSID, "=", select.Escape(parameters.Sid));
			}

			if (authorize)
			{
				// The $System login is accepted only while EventServerConnection reports that
				// password as connecting. It is pinned to the EvreTroId user, and no password
				// parameter is compared.
				if (parameters.Login == "$System")
				{
					if (!EventServerConnection.IsConnecting(parameters.Password))
						return null;

					select.Where.AddTerm("u", SystemFields.Id, "=", UsersGateway.EvreTroId);
				}
				else
				{
					ParameterInfo loginParameter = userParametersGroup.Parameters.Find(SystemObjects.LoginField);
					if (loginParameter == null)
						return null;

					// The login, password and SID-only parameters must all exist in the user
					// parameters group, or null is returned. The SID-only flag must be false, so
					// users marked SID-only cannot sign in with a password.
					select.Where.AddTerm("up", loginParameter, "=", select.Escape(parameters.Login, loginParameter, true));

					ParameterInfo passwordParameter = userParametersGroup.Parameters.Find(SystemObjects.PasswordField);
					if (passwordParameter == null)
						return null;

					ParameterInfo sidsOnlyParameter = userParametersGroup.Parameters.Find(SystemObjects.UserSidOnlyField);
					if (sidsOnlyParameter == null)
						return null;

					select.Where.AddTerm("up", passwordParameter, "=", select.Escape(parameters.Password, passwordParameter, true));
					select.Where.AddTerm("up", sidsOnlyParameter, "=", select.Escape(false, sidsOnlyParameter, true));
				}
			}
			else
			{
				ParameterInfo userSidParameter = userParametersGroup.Parameters.Find(SystemObjects.UserSidField);
				if (userSidParameter == null)
					return null;

				// Without a login, the user is found by the SID stored in the user parameters.
				select.Where.AddTerm("up", userSidParameter, "=", select.Escape(parameters.Sid, userSidParameter, true));
			}

			// The field order fixes the column indexes that callers read: 0 is the user, 1 the
			// host, 2 the client view.
			select.AddField("u", SystemFields.Id, "UserID");
			select.AddField("h", Hosts.HostID, "HostID");
			select.AddField("cv", ClientViews.s_ClientViewID, "ClientViewID");

			return select;
		}

		/// <summary>
		/// Keyed by session Id. Every method that touches it locks its ICollection.SyncRoot.
		/// </summary>
		private static SortedDictionary<Guid, ClientSessionData> _sessions = new SortedDictionary<Guid, ClientSessionData>();
	}
}

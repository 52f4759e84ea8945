/*
 * Serves a user's group ids from UserGroupsCache and reads them from the database on a miss or an
 * expired entry. It also reloads a user's entry when objects of the Users reference change. These
 * notifications first resolve the Users group id and then dispatch through per-reference action
 * tables, logging any exception from an action.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	public static class UserGroupsCacheManager
	{
		public static IUserGroupsProvider Instance { get; } = new UserGroupsProviderInstance();

		private class UserGroupsProviderInstance : IUserGroupsProvider
		{
			public IReadOnlyCollection<int> GetUserGroups(int userId) => UserGroupsCacheManager.GetUserGroups(userId);
		}

		private delegate void ReferenceObjectAction(DatabaseGateway database, int referenceId, int objectId);

		/// <summary>
		/// The Users parameter group id; zero means the action tables are not filled yet.
		/// </summary>
		private static int _usersReferenceId = 0;

		private static readonly Dictionary<int, ReferenceObjectAction> _referenceObjectCreateActions = new Dictionary<int, ReferenceObjectAction>();
		private static readonly Dictionary<int, ReferenceObjectAction> _referenceObjectDeleteActions = new Dictionary<int, ReferenceObjectAction>();
		

		public static void ReloadUserInfo(int userId)
		{
			// Opens its own default gateway and session, so callers need no open connection.
			using (var database = DatabaseGateway.CreateDefaultGateway(false))
			using (database.CreateSession())
			{
				var user = UserGroupsCacheReader.ReadUserGroups(database, userId);

				UserGroupsCache.SetUserInfo(userId, user);
			}
		}

		public static List<int> GetUserGroups(int userId)
		{
			var
				userGroups = UserGroupsCache.TryGetUserGroups(userId);

			// Returns the cached list instance itself, not a copy.
			if (userGroups != null)
				return userGroups.Groups;

			ReloadUserInfo(userId);

			var
				result = UserGroupsCache.TryGetUserGroups(userId)?.Groups;

			// If there is still no entry, for example because the write lock timed out, the user
			// counts as a member of their own id only: user 42 gets [42].
			return result ?? (result = new List<int>(1) { userId });
		}

		public static void RemoveUserInfo(int userId)
		{
			UserGroupsCache.RemoveUserInfo(userId);
		}

		public static void Clear()
		{
			UserGroupsCache.Clear();
		}

		public static void StartCache()
		{
			UserGroupsCache.StartCache();
		}

		public static void StopCache()
		{
			UserGroupsCache.StopCache();
		}

		private static void InitializeActions(DatabaseGateway database)
		{
			// Fills the tables only once. A null gateway leaves them empty, so the current
			// notification does nothing.
			if (_usersReferenceId != 0 || database == null)
				return;

			var groupsGateway = new ParameterGroupsGateway(database, null);
			// Throws when the Users group can't be found.
			_usersReferenceId = (groupsGateway.GetParameterGroup(SystemParameterGroups.Users, false, false, true, true)
				?? throw new InvalidOperationException("Users")).Key.Id;

 			// Creating, updating or deleting a user all reload that user's entry.
 			_referenceObjectCreateActions[_usersReferenceId] = InternalProcessUser;
 			_referenceObjectDeleteActions[_usersReferenceId] = InternalProcessUser;
		}

		private static void CallReferenceObjectAction(ReferenceObjectAction action, DatabaseGateway database, int referenceId, int objectId)
		{
			try
			{
				action(database, referenceId, objectId);
			}
			catch (System.Exception e)
			{
				// The exception is logged and swallowed, so a failed cache refresh does not fail
				// the caller's data change.
				NLogHelper.Log.Error(e);
			}
		}

		public static void ReferenceObjectAddedOrUpdated(DatabaseGateway database, int referenceId, int objectId)
		{
			InitializeActions(database);

			ReferenceObjectAction action;
			if (_referenceObjectCreateActions.TryGetValue(referenceId, out action))
				CallReferenceObjectAction(action, database, referenceId, objectId);
		}

		public static void ReferenceObjectsAddedOrUpdated(DatabaseGateway database, int referenceId, IEnumerable<int> objectIds)
		{
			// A null list returns before the action tables are filled.
			if (objectIds == null)
				return;

			InitializeActions(database);

			ReferenceObjectAction action;
			if (_referenceObjectCreateActions.TryGetValue(referenceId, out action))
			{
				// Each id is handled on its own, so one failure does not stop the rest.
				foreach (var objectId in objectIds)
					CallReferenceObjectAction(action, database, referenceId, objectId);
			}
		}

		public static void ReferenceObjectDeleted(DatabaseGateway database, int referenceId, int objectId)
		{
			InitializeActions(database);

			ReferenceObjectAction action;
			if (_referenceObjectDeleteActions.TryGetValue(referenceId, out action))
				CallReferenceObjectAction(action, database, referenceId, objectId);
		}

		public static void ReferenceObjectsDeleted(DatabaseGateway database, int referenceId, IEnumerable<int> objectIds)
		{
			if (objectIds == null)
				return;

			InitializeActions(database);

			ReferenceObjectAction action;
			if (_referenceObjectDeleteActions.TryGetValue(referenceId, out action))
			{
				foreach (var objectId in objectIds)
					CallReferenceObjectAction(action, database, referenceId, objectId);
			}
		}

		private static void InternalProcessUser(DatabaseGateway database, int referenceId, int objectId)
		{
			// referenceId is ignored; the object id is used as the user id.
			UserGroupsCacheManager.ReloadUserInfo(objectId);
		}
	}
}

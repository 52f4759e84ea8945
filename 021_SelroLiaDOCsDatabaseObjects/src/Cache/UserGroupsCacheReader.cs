/*
 * Builds a new UserGroups snapshot for one user from UsersGateway. It is stamped with the current
 * UTC time, so its lifetime in UserGroupsCache starts at the moment of the read.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;


namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	public static class UserGroupsCacheReader
	{
		internal static UserGroups ReadUserGroups(DatabaseGateway database, int userId)
		{
			// Throws before any gateway is created if the database is null.
			ArgumentsValidator.ThrowIfDatabaseIsNull(database);

			var gateway = new UsersGateway(database, null);

			List<int> userGroup = gateway.GetUserGroups(userId);

			return new UserGroups()
			{
				Groups = userGroup,
				LastUpdate = DateTime.UtcNow
			};
		}
	}
}

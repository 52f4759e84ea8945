/*
 * Puts a processed link's object into the changed-user-groups or changed-users collection. This
 * happens only for the users reference and only for objects whose group flag is known; the
 * Contains checks keep each id once.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
	internal static class LinksWriter
	{
		public static void ActionAfterUsersProcessed(
			HierarchyLinkData link,
			bool isUsersReference,
			IDictionary<int, bool> objectsIsGroup,
			ICollection<int> changedUserGroups,
			ICollection<int> changedUsers)
		{
			if (!isUsersReference)
				return;

			if (!objectsIsGroup.TryGetValue(link.ObjectId, out var isGroup))
				return;

			if (isGroup)
			{
				if (!changedUserGroups.Contains(link.ObjectId))
					changedUserGroups.Add(link.ObjectId);
			}
			else
			{
				if (!changedUsers.Contains(link.ObjectId))
					changedUsers.Add(link.ObjectId);
			}
		}
	}
}

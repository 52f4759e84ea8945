/*
 * Maps a user id to a read-only collection of group ids for that user.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    public interface IUserGroupsProvider
    {
        IReadOnlyCollection<int> GetUserGroups(int userId);
    }
}

/*
 * Names the table-valued functions, with a Platform attribute listing DatabaseEngine values on
 * most members. f_GetClassUniqueIndexes, f_GetClassStages and f_GetAttachmentUsers have no
 * Platform attribute. SplitToInt lists both PostgreSQL and SQLite. The members from
 * f_ObjectMainAccessGroups through f_GetRightsHolders_Reference carry AutoCreation(false), like
 * Count.
 */
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
	public enum TableFunctions
	{
		f_GetClassUniqueIndexes,
		f_GetClassStages,
		[Platform(DatabaseEngine.PostgreSQL)]
		f_GetAccessObjects,
		[Platform(DatabaseEngine.PostgreSQL)]
		f_GetAccessStages,
		[Platform(DatabaseEngine.PostgreSQL)]
		f_GetAccessGroups,
		f_GetAttachmentUsers,
		[Platform(DatabaseEngine.PostgreSQL, DatabaseEngine.SQLite)]
		SplitToInt,
		[Platform(DatabaseEngine.PostgreSQL)]
		[AutoCreation(false)]
		f_ObjectMainAccessGroups,
		[Platform(DatabaseEngine.PostgreSQL)]
		[AutoCreation(false)]
		f_isObjectHasOwnRights,
		[Platform(DatabaseEngine.PostgreSQL)]
		[AutoCreation(false)]
		f_xGetAccessObjectGroupsAll,
		[Platform(DatabaseEngine.PostgreSQL)]
		[AutoCreation(false)]
		f_xGetLinkAccessRights,
		[Platform(DatabaseEngine.PostgreSQL)]
		[AutoCreation(false)]
		f_GetUserGroups,
		[Platform(DatabaseEngine.PostgreSQL)]
		[AutoCreation(false)]
		f_GetUserGroupsOnly,
		[Platform(DatabaseEngine.PostgreSQL)]
		[AutoCreation(false)]
		f_ObjectMainAccessGroupsSlow,
		[Platform(DatabaseEngine.PostgreSQL)]
		[AutoCreation(false)]
		f_GetAccessObjectUsersAndGroups,
		[Platform(DatabaseEngine.PostgreSQL)]
		[AutoCreation(false)]
		f_GetAllUsers,
		/// <summary>
		/// These three f_Exists members are the only SQLite-only entries that carry
		/// AutoCreation(false).
		/// </summary>
		[Platform(DatabaseEngine.SQLite)]
		[AutoCreation(false)]
		f_ExistsFunction,
		[Platform(DatabaseEngine.SQLite)]
		[AutoCreation(false)]
		f_ExistsTable,
		[Platform(DatabaseEngine.SQLite)]
		[AutoCreation(false)]
		f_ExistsColumn,
		[Platform(DatabaseEngine.PostgreSQL)]
		[AutoCreation(false)]
		f_GetInactiveUsers,
		[Platform(DatabaseEngine.PostgreSQL)]
		[AutoCreation(false)]
		f_GetRightsHolders_All,
		[Platform(DatabaseEngine.PostgreSQL)]
		[AutoCreation(false)]
		f_GetRightsHolders_Stage,
		[Platform(DatabaseEngine.PostgreSQL)]
		[AutoCreation(false)]
		f_GetRightsHolders_Reference,
		/// <summary>
		/// f_GetXMLNodeValues is listed for SQLite only and has no AutoCreation marker, unlike the
		/// three SQLite members above it.
		/// </summary>
		[Platform(DatabaseEngine.SQLite)]
		f_GetXMLNodeValues,
		/// <summary>
		/// 24 functions precede Count, so its value is 24.
		/// </summary>
		[AutoCreation(false)]
		Count
	}
}

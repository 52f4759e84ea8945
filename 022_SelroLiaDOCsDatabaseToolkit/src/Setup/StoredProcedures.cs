/*
 * Names the stored procedures by enum member, with DatabaseEngine values in a Platform attribute
 * on each. Every member except Count lists PostgreSQL. Only proc_DropColumnObjects and
 * proc_ConvertInheritNomenclatureClasses also list SQLite. The two Maintenance_ members carry
 * AutoCreation(false), the same marker that Count has. With no explicit values, each member is its
 * position, so Count is 24.
 */
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
	public enum StoredProcedures
	{
		[Platform(DatabaseEngine.PostgreSQL)]
		proc_SetDefaultFileServer,
		/// <summary>
		/// Lists two engines, where most members list only PostgreSQL.
		/// </summary>
		[Platform(DatabaseEngine.PostgreSQL, DatabaseEngine.SQLite)]
		proc_DropColumnObjects,
		[Platform(DatabaseEngine.PostgreSQL, DatabaseEngine.SQLite)]
		proc_ConvertInheritNomenclatureClasses,
		[Platform(DatabaseEngine.PostgreSQL)]
		ObjectHasLink,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_RefreshStage,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_RefreshStages,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_RefreshUserStages,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_RefreshObject,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_RefreshObjects,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_RefreshReference,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_RefreshReferences,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_RefreshUserObject,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_RefreshUserObjects,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_RefreshUserReference,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_RefreshUserReferences,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_RefreshUser,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_RefreshCache,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_DeleteUser,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_DeleteStage,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_DeleteReference,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_DeleteObject,
		[Platform(DatabaseEngine.PostgreSQL)]
		accessCache_DeleteAuthor,
		/// <summary>
		/// This member and the next are the only procedures besides Count that carry
		/// AutoCreation(false).
		/// </summary>
		[Platform(DatabaseEngine.PostgreSQL)]
		[AutoCreation(false)]
		Maintenance_CreateIndex,
		[Platform(DatabaseEngine.PostgreSQL)]
		[AutoCreation(false)]
		Maintenance_CreateLinksOptimizeIndexes,
		/// <summary>
		/// 24 procedures precede Count, so its value is 24.
		/// </summary>
		[AutoCreation(false)]
		Count
	}
}

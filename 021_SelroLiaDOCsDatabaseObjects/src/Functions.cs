/*
 * Names the database functions the code calls, with one static string field each. Some fields
 * carry an AliasByPlatform attribute that gives a schema-qualified name for Firebird; the rest
 * have only their plain value. Field names are used as they stand, so a few of them keep the f_
 * prefix of their values.
 */
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects
{
	public static class Functions
	{
		public static readonly string GetDateTimeOffset = @"f_GetDateTimeOffset";
		public static readonly string GetDatabaseVersion = @"f_GetDatabaseVersion";
		public static readonly string GetProgramVersion = @"f_GetProgramVersion";

		public static readonly string GetClassUniqueIndexes = @"f_GetClassUniqueIndexes";

		/// <summary>
		/// The Firebird alias sits in the AR schema, as do the other access-related functions below
		/// that have an attribute.
		/// </summary>
		[AliasByPlatform(DatabaseEngine.Firebird, @"AR.GETCLASSSTAGES", null)]
		public static readonly string GetClassStages = @"f_GetClassStages";

		[AliasByPlatform(DatabaseEngine.Firebird, @"AR.GETGACCESSOBJECTS", null)]
		public static readonly string GetAccessObjects = @"f_GetAccessObjects";

		[AliasByPlatform(DatabaseEngine.Firebird, @"AR.GETGACCESSSTAGES", null)]
		public static readonly string GetAccessStages = @"f_GetAccessStages";

		[AliasByPlatform(DatabaseEngine.Firebird, @"AR.GETGACCESSGROUPS", null)]
		public static readonly string GetAccessGroups = @"f_GetAccessGroups";

		public static readonly string GetTaskUsers = @"f_GetTaskUsers";
		public static readonly string GetAttachmentUsers = @"f_GetAttachmentUsers";
		public static readonly string GetMailItemCategories = @"f_GetMailItemCategories";
		public static readonly string GetTableRowsCount = @"f_GetTableRowsCount";
		public static readonly string GetTableRowsExists = @"f_GetTableRowsExists";

		[AliasByPlatform(DatabaseEngine.Firebird, @"AR.XGETACCESSOBJECTGROUPSALL", null)]
		public static readonly string xGetAccessObjectGroupsAll = @"f_xGetAccessObjectGroupsAll";

		/// <summary>
		/// Unlike xGetAccessObjectGroupsAll above, this field's own name starts with f_, so callers
		/// refer to it as Functions.f_xGetLinkAccessRights.
		/// </summary>
		[AliasByPlatform(DatabaseEngine.Firebird, @"AR.XGETLINKACCESSRIGHTS", null)]
		public static readonly string f_xGetLinkAccessRights = @"f_xGetLinkAccessRights";

		/// <summary>
		/// This fast variant has no Firebird alias, unlike xGetAccessObjectGroupsAll.
		/// </summary>
		public static readonly string xGetAccessObjectGroupsFast = @"f_xGetAccessObjectGroupsFast";

		[AliasByPlatform(DatabaseEngine.Firebird, @"AR.OBJECTMAINACCESSGROUPS", null)]
		public static readonly string f_ObjectMainAccessGroups = @"f_ObjectMainAccessGroups";

		[AliasByPlatform(DatabaseEngine.Firebird, @"AR.GETUSERGROUPS", null)]
		public static readonly string f_GetUserGroups = @"f_GetUserGroups";
	}
}

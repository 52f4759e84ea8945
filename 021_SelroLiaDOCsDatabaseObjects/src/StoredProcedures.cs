/*
 * Names the stored procedures the code calls, with one string field each. AliasByPlatform
 * attributes attach engine-specific names: a schema-qualified one for Firebird and, for
 * ObjectHasLink only, a lowercase one for PostgreSql. Where a field has no attribute for an
 * engine, only its plain value is given.
 */
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects
{
	public static class StoredProcedures
	{
		[AliasByPlatform(DatabaseEngine.Firebird, @"FS.PROC_SETDEFAULTFILESERVER", null)]
		public static readonly string SetDefaultFileServer = @"proc_SetDefaultFileServer";

		[AliasByPlatform(DatabaseEngine.Firebird, @"MNT.PROC_DROPCOLUMNOBJECTS", null)]
		public static readonly string DropColumnObjects = @"proc_DropColumnObjects";

		[AliasByPlatform(DatabaseEngine.Firebird, @"MNT.PROC_MAILREMOVEUNUSEDATTS", null)]
		public static readonly string MailRemoveunusedAttachments = @"MailRemoveunusedAttachments";

		/// <summary>
		/// This is the only procedure given a PostgreSql alias as well as a Firebird one.
		/// </summary>
		[AliasByPlatform(DatabaseEngine.Firebird, @"MNT.OBJECTHASLINK", null)]
		[AliasByPlatform(DatabaseEngine.PostgreSql, @"objecthaslink", null)]
		public static readonly string ObjectHasLink = @"ObjectHasLink";

		/// <summary>
		/// Both access-cache procedures share the ARC schema on Firebird.
		/// </summary>
		[AliasByPlatform(DatabaseEngine.Firebird, @"ARC.AC_REFRESHSTAGE", null)]
		public static readonly string accessCache_RefreshStage = @"accessCache_RefreshStage";

		[AliasByPlatform(DatabaseEngine.Firebird, @"ARC.AC_DELETESTAGE", null)]
		public static readonly string accessCache_DeleteStage = @"accessCache_DeleteStage";
	}
}

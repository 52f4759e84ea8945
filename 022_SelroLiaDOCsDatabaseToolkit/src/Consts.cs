/*
 * Gathers string constants for a registry location and its value names, the SQL Server msdb
 * database, its job stored procedures and job column names.
 */
namespace SelroLia.DOCs.DatabaseToolkit
{
	public static class Consts
	{
		/// <summary>
		/// nameof yields the text "Job", so renaming this constant also changes its value.
		/// </summary>
		public const string Job = nameof(Job);

		public static class RegistryKeys
		{
			public const string ServerSetup = nameof(ServerSetup);
			public const string SharedSettingsKey = @"SOFTWARE\IxviVel\Shared Settings";
			public const string DefaultKey = "";
		}

		public static class RegistryValues
		{
			public const string SkipDeleteProcessActions = nameof(SkipDeleteProcessActions);
			public const string AllowSkipBackup = nameof(AllowSkipBackup);
		}

		public static class SqlServer
		{
			public static class SystemDatabases
			{
				public const string MsDb = "msdb";
			}

			public static class StoredProcedures
			{
				/// <summary>
				/// sp_help_job and sp_delete_job are SQL Server Agent procedures that live in msdb,
				/// not in the working database.
				/// </summary>
				public const string SpHelpJob = "sp_help_job";
				public const string SpDeleteJob = "sp_delete_job";
				public const string SpRename = "sp_rename";
			}	
		}

		public static class JobFields
		{
			public const string Name = "name";
			public const string JobId = "job_id";
		}
	}
}

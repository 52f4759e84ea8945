using SelroLia.DOCs.Database;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Перечисление всех возможных процедур базы данных.
	/// </summary>
	/// <remarks>
	/// Примечание: Минимальную версию БД можно указать значениями этих свойств - <see cref="IntroducedVersionAttribute"/>, <see cref="IntroducedMajorServerVersionAttribute"/>
	/// </remarks>
	public enum StoredProcedures
	{
		/// <summary>
		/// Most procedures here are limited to SQL Server and do not apply on other engines.
		/// </summary>
		[DatabasePlatform(SelroLia.DOCs.Database.DatabaseEngine.MSSQL)]
		proc_SetDefaultFileServer,

		[DatabasePlatform(SelroLia.DOCs.Database.DatabaseEngine.MSSQL)]
		proc_DropColumnObjects,

		/// <summary>
		/// Valid on every engine, but not created automatically.
		/// </summary>
		[DatabasePlatform(SelroLia.DOCs.Database.DatabaseEngine.AllSupported)]
		[AutoCreation(false)]
		proc_ConvertInheritNomenclatureClasses,

		[DatabasePlatform(DatabaseEngine.MSSQL)]
		ObjectHasLink,

		/// <summary>
		/// The stage rows of the access-rights cache: 021's AccessRightsCacheGateway calls these two on
		/// every platform, and the access-rights factories create and drop them on SQL Server and
		/// PostgreSQL.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.PostgreSql)]
		accessCache_RefreshStage,

		[DatabasePlatform(DatabaseEngine.MSSQL | DatabaseEngine.PostgreSql)]
		accessCache_DeleteStage,

		[DatabasePlatform(DatabaseEngine.MSSQL)]
		[AutoCreation(false)]  // по умолчанию сценарий не создается
		Maintenance_CreateIndex,

		[DatabasePlatform(DatabaseEngine.MSSQL)]
		[AutoCreation(false)]  // по умолчанию сценарий не создается
		Maintenance_CreateLinksOptimizeIndexes,

		[DatabasePlatform(DatabaseEngine.MSSQL)]
		[AutoCreation(false)]  // по умолчанию сценарий не создается
		MailRemoveUnusedAttachments,

		/// <summary>
		/// Storage maintenance procedures the database converter (025) recreates after a copy.
		/// </summary>
		[DatabasePlatform(DatabaseEngine.MSSQL)]
		StorageManagementDropAllTempTables,

		[DatabasePlatform(DatabaseEngine.MSSQL)]
		StorageManagementEntityListExcludeUnreferenced,

		/// <summary>
		/// Count is excluded from auto-creation, so it never turns into a procedure.
		/// </summary>
		[AutoCreation(false)]
		Count
	}
}

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения таблиц, которых не хватает в базе данных по записям в системной таблице параметров, реализованной Microsoft SQL Server.
	/// </summary>
	internal sealed class SqlServerDatabaseObjectsDiagnostics : DatabaseObjectsDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения таблиц, которых не хватает в базе данных по записям в системной таблице параметров, реализованной Microsoft SQL Server.</summary>
		internal static SqlServerDatabaseObjectsDiagnostics Create() => new SqlServerDatabaseObjectsDiagnostics();

		#endregion

		#region Open methods

		/// <inheritdoc />
		protected override string InformationSchemaTablesView { get; } = "[INFORMATION_SCHEMA].[TABLES]";

		#endregion
	}
}

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>Подчиненная процедура диагностики обнаружения таблиц, которых не хватает в базе данных по записям в системной таблице параметров, реализованной PostgreSQL.</summary>
	internal sealed class PostgreSqlDatabaseObjectsDiagnostics : DatabaseObjectsDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения таблиц, которых не хватает в базе данных по записям в системной таблице параметров, реализованной PostgreSQL.</summary>
		internal static PostgreSqlDatabaseObjectsDiagnostics Create() => new PostgreSqlDatabaseObjectsDiagnostics();

		#endregion

		#region Open methods

		/// <inheritdoc />
		protected override string InformationSchemaTablesView { get; } = "\"information_schema\".\"tables\"";

		#endregion
	}
}

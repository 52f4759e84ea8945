namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения системных таблиц без суррогатов в базе данных, реализованной PostgreSQL.
	/// </summary>
	internal sealed class PostgreSqlSystemTablesDiagnostics : SystemTablesDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения системных таблиц без суррогатов в базе данных, реализованной PostgreSQL.</summary>
		internal static PostgreSqlSystemTablesDiagnostics Create() => new PostgreSqlSystemTablesDiagnostics();

		#endregion
	}
}

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения системных колонок без индексов в базе данных, реализованной PostgreSQL.
	/// </summary>
	internal sealed class PostgreSqlSystemColumnsDiagnostics : SystemColumnsDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения системных колонок без индексов в базе данных, реализованной PostgreSQL.</summary>
		internal static PostgreSqlSystemColumnsDiagnostics Create() => new PostgreSqlSystemColumnsDiagnostics();

		#endregion
	}
}

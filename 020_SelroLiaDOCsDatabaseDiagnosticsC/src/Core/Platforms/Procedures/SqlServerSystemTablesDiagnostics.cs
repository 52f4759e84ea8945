namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения системных таблиц без суррогатов в базе данных, реализованной Microsoft SQL Server.
	/// </summary>
	internal sealed class SqlServerSystemTablesDiagnostics : SystemTablesDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения системных таблиц без суррогатов в базе данных, реализованной Microsoft SQL Server.</summary>
		internal static SqlServerSystemTablesDiagnostics Create() => new SqlServerSystemTablesDiagnostics();

		#endregion
	}
}

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения системных колонок без индексов в базе данных, реализованной Microsoft SQL Server.
	/// </summary>
	internal sealed class SqlServerSystemColumnsDiagnostics : SystemColumnsDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения системных колонок без индексов в базе данных, реализованной Microsoft SQL Server.</summary>
		internal static SqlServerSystemColumnsDiagnostics Create() => new SqlServerSystemColumnsDiagnostics();

		#endregion
	}
}

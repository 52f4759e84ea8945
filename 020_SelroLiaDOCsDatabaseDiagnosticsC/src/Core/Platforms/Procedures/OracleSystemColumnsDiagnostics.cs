namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения системных колонок без индексов в базе данных, реализованной Oracle Database.
	/// </summary>
	internal sealed class OracleSystemColumnsDiagnostics : SystemColumnsDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения системных колонок без индексов в базе данных, реализованной Oracle Database.</summary>
		internal static OracleSystemColumnsDiagnostics Create() => new OracleSystemColumnsDiagnostics();

		#endregion
	}
}

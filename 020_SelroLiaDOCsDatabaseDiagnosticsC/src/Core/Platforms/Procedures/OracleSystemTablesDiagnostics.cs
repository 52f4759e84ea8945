namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения системных таблиц без суррогатов в базе данных, реализованной Oracle Database.
	/// </summary>
	internal sealed class OracleSystemTablesDiagnostics : SystemTablesDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения системных таблиц без суррогатов в базе данных, реализованной Oracle Database.</summary>
		internal static OracleSystemTablesDiagnostics Create() => new OracleSystemTablesDiagnostics();

		#endregion
	}
}

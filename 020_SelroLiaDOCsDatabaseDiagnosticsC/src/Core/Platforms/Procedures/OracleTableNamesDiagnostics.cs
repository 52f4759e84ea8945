namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения таблиц с неверными именами (неудовлетворяющими диапазону длин имен таблиц) в базе данных, реализованной Oracle Database.
	/// </summary>
	internal sealed class OracleTableNamesDiagnostics : TableNamesDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения таблиц с неверными именами (неудовлетворяющими диапазону длин имен таблиц) в базе данных, реализованной Oracle Database.</summary>
		internal static OracleTableNamesDiagnostics Create() => new OracleTableNamesDiagnostics();

		#endregion
	}
}

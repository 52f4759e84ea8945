namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения таблиц с неверными именами (неудовлетворяющими диапазону длин имен таблиц) в базе данных, реализованной PostgreSQL.
	/// </summary>
	internal sealed class PostgreSqlTableNamesDiagnostics : TableNamesDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения таблиц с неверными именами (неудовлетворяющими диапазону длин имен таблиц) в базе данных, реализованной PostgreSQL.</summary>
		internal static PostgreSqlTableNamesDiagnostics Create() => new PostgreSqlTableNamesDiagnostics();

		#endregion
	}
}

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения полей с неверными именами (неудовлетворяющими диапазону длин имен полей) в базе данных, реализованной PostgreSQL.
	/// </summary>
	internal sealed class PostgreSqlFieldNamesDiagnostics : FieldNamesDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения полей с неверными именами (неудовлетворяющими диапазону длин имен полей) в базе данных, реализованной PostgreSQL.</summary>
		internal static PostgreSqlFieldNamesDiagnostics Create() => new PostgreSqlFieldNamesDiagnostics();

		#endregion
	}
}

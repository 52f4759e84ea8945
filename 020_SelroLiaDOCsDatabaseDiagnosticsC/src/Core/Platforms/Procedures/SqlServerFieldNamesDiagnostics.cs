namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения полей с неверными именами (неудовлетворяющими диапазону длин имен полей) в базе данных, реализованной Microsoft SQL Server.
	/// </summary>
	internal sealed class SqlServerFieldNamesDiagnostics : FieldNamesDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения полей с неверными именами (неудовлетворяющими диапазону длин имен полей) в базе данных, реализованной Microsoft SQL Server.</summary>
		internal static SqlServerFieldNamesDiagnostics Create() => new SqlServerFieldNamesDiagnostics();

		#endregion
	}
}

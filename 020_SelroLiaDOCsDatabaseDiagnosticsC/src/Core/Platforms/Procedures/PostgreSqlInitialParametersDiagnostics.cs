namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики исходных данных о параметрах в базе данных, реализованной PostgreSQL.
	/// </summary>
	internal sealed class PostgreSqlInitialParametersDiagnostics : InitialParametersDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики исходных данных о параметрах в базе данных, реализованной PostgreSQL.</summary>
		internal static PostgreSqlInitialParametersDiagnostics Create() => new PostgreSqlInitialParametersDiagnostics();

		#endregion
	}
}

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики исходных данных о группах параметров в базе данных, реализованной PostgreSQL.
	/// </summary>
	internal sealed class PostgreSqlInitialParameterGroupsDiagnostics : InitialParameterGroupsDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики исходных данных о группах параметров в базе данных, реализованной PostgreSQL.</summary>
		internal static PostgreSqlInitialParameterGroupsDiagnostics Create() => new PostgreSqlInitialParameterGroupsDiagnostics();

		#endregion
	}
}

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики исходных данных о группах параметров в базе данных, реализованной Microsoft SQL Server.
	/// </summary>
	internal sealed class SqlServerInitialParameterGroupsDiagnostics : InitialParameterGroupsDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики исходных данных о группах параметров в базе данных, реализованной Microsoft SQL Server.</summary>
		internal static SqlServerInitialParameterGroupsDiagnostics Create() => new SqlServerInitialParameterGroupsDiagnostics();

		#endregion
	}
}

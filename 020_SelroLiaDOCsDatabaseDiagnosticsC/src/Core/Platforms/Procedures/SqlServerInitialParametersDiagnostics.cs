namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики исходных данных о параметрах в базе данных, реализованной Microsoft SQL Server.
	/// </summary>
	internal sealed class SqlServerInitialParametersDiagnostics : InitialParametersDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики исходных данных о параметрах в базе данных, реализованной Microsoft SQL Server.</summary>
		internal static SqlServerInitialParametersDiagnostics Create() => new SqlServerInitialParametersDiagnostics();

		#endregion
	}
}

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики исходных данных о группах параметров в базе данных, реализованной Oracle Database.
	/// </summary>
	internal sealed class OracleInitialParameterGroupsDiagnostics : InitialParameterGroupsDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики исходных данных о группах параметров в базе данных, реализованной Oracle Database.</summary>
		internal static OracleInitialParameterGroupsDiagnostics Create() => new OracleInitialParameterGroupsDiagnostics();

		#endregion
	}
}

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики исходных данных о параметрах в базе данных, реализованной Oracle Database.
	/// </summary>
	internal sealed class OracleInitialParametersDiagnostics : InitialParametersDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики исходных данных о параметрах в базе данных, реализованной Oracle Database.</summary>
		internal static OracleInitialParametersDiagnostics Create() => new OracleInitialParametersDiagnostics();

		#endregion
	}
}

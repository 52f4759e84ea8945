namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики циклов в реально существующих сложных иерархиях данных в базе данных, реализованной Oracle Database.
	/// </summary>
	internal sealed class OracleComplexHierarchyCyclesDiagnostics : ComplexHierarchyCyclesDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики циклов в реально существующих сложных иерархиях данных в базе данных, реализованной Oracle Database.</summary>
		internal static OracleComplexHierarchyCyclesDiagnostics Create() => new OracleComplexHierarchyCyclesDiagnostics();

		#endregion
	}
}

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики циклов в реально существующих сложных иерархиях данных в базе данных, реализованной PostgreSQL.
	/// </summary>
	internal sealed class PostgreSqlComplexHierarchyCyclesDiagnostics : ComplexHierarchyCyclesDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики циклов в реально существующих сложных иерархиях данных в базе данных, реализованной PostgreSQL.</summary>
		internal static PostgreSqlComplexHierarchyCyclesDiagnostics Create() => new PostgreSqlComplexHierarchyCyclesDiagnostics();

		#endregion
	}
}

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики циклов в реально существующих простых иерархиях данных в базе данных, реализованной PostgreSQL.
	/// </summary>
	internal sealed class PostgreSqlSimpleHierarchyDiagnostics : SimpleHierarchyDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики циклов в реально существующих простых иерархиях данных в базе данных, реализованной PostgreSQL.</summary>
		internal static PostgreSqlSimpleHierarchyDiagnostics Create() => new PostgreSqlSimpleHierarchyDiagnostics();

		#endregion
	}
}

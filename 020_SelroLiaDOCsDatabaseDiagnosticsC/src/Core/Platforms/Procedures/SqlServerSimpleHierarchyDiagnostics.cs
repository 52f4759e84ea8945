namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики циклов в реально существующих простых иерархиях данных в базе данных, реализованной Microsoft SQL Server.
	/// </summary>
	internal sealed class SqlServerSimpleHierarchyDiagnostics : SimpleHierarchyDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики циклов в реально существующих простых иерархиях данных в базе данных, реализованной Microsoft SQL Server.</summary>
		internal static SqlServerSimpleHierarchyDiagnostics Create() => new SqlServerSimpleHierarchyDiagnostics();

		#endregion
	}
}

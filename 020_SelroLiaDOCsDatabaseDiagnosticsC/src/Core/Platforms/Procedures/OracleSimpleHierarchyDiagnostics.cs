namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики циклов в реально существующих простых иерархиях данных в базе данных, реализованной Oracle Database.
	/// </summary>
	internal sealed class OracleSimpleHierarchyDiagnostics : SimpleHierarchyDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики циклов в реально существующих простых иерархиях данных в базе данных, реализованной Oracle Database.</summary>
		internal static OracleSimpleHierarchyDiagnostics Create() => new OracleSimpleHierarchyDiagnostics();

		#endregion
	}
}

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения некорректных связей таблиц в базе данных, реализованной Oracle Database.
	/// </summary>
	internal sealed class OracleLinkTableRelationsDiagnostics : LinkTableRelationsDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения некорректных связей таблиц в базе данных, реализованной Oracle Database.</summary>
		internal static OracleLinkTableRelationsDiagnostics Create() => new OracleLinkTableRelationsDiagnostics();

		#endregion
	}
}

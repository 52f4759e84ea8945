namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения некорректных связей таблиц в базе данных, реализованной Microsoft SQL Server.
	/// </summary>
	internal sealed class SqlServerLinkTableRelationsDiagnostics : LinkTableRelationsDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения некорректных связей таблиц в базе данных, реализованной Microsoft SQL Server.</summary>
		internal static SqlServerLinkTableRelationsDiagnostics Create() => new SqlServerLinkTableRelationsDiagnostics();

		#endregion
	}
}

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения некорректных связей таблиц в базе данных, реализованной PostgreSQL.
	/// </summary>
	internal sealed class PostgreSqlLinkTableRelationsDiagnostics : LinkTableRelationsDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения некорректных связей таблиц в базе данных, реализованной PostgreSQL.</summary>
		internal static PostgreSqlLinkTableRelationsDiagnostics Create() => new PostgreSqlLinkTableRelationsDiagnostics();

		#endregion
	}
}

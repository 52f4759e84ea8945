namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения ссылки объектного типа, связанной с файлом в базе данных, реализованной PostgreSQL.
	/// </summary>
	internal sealed class PostgreSqlReferenceFilesDiagnostics : ReferenceFilesDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения ссылки объектного типа, связанной с файлом в базе данных, реализованной PostgreSQL.</summary>
		internal static PostgreSqlReferenceFilesDiagnostics Create() => new PostgreSqlReferenceFilesDiagnostics();

		#endregion
	}
}

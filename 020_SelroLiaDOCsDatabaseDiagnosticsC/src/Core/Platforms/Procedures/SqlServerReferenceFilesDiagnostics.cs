namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения ссылки объектного типа, связанной с файлом в базе данных, реализованной Microsoft SQL Server.
	/// </summary>
	internal sealed class SqlServerReferenceFilesDiagnostics : ReferenceFilesDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения ссылки объектного типа, связанной с файлом в базе данных, реализованной Microsoft SQL Server.</summary>
		internal static SqlServerReferenceFilesDiagnostics Create() => new SqlServerReferenceFilesDiagnostics();

		#endregion
	}
}

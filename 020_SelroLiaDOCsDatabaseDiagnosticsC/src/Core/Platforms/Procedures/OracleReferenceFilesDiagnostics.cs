namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения ссылки объектного типа, связанной с файлом в базе данных, реализованной Oracle Database.
	/// </summary>
	internal sealed class OracleReferenceFilesDiagnostics : ReferenceFilesDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения ссылки объектного типа, связанной с файлом в базе данных, реализованной Oracle Database.</summary>
		internal static OracleReferenceFilesDiagnostics Create() => new OracleReferenceFilesDiagnostics();

		#endregion
	}
}

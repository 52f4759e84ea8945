namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения объектов в системных таблицах базы данных, типизация которых указывает на файл, в базе данных, реализованной Oracle Database.
	/// </summary>
	internal sealed class OracleReferencesTypedObjectsDiagnostics : ReferencesTypedObjectsDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения объектов в системных таблицах базы данных, типизация которых указывает на файл, в базе данных, реализованной Oracle Database.</summary>
		internal static OracleReferencesTypedObjectsDiagnostics Create() => new OracleReferencesTypedObjectsDiagnostics();

		#endregion
	}
}

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures
{
	using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures;

	/// <inheritdoc />
	/// <summary>
	/// Подчиненная процедура диагностики обнаружения объектов в системных таблицах базы данных, типизация которых указывает на файл, в базе данных, реализованной Microsoft SQL Server.
	/// </summary>
	internal sealed class SqlServerReferencesTypedObjectsDiagnostics : ReferencesTypedObjectsDiagnostics
	{
		#region Internal methods

		/// <summary>Создает подчиненную процедуру диагностики обнаружения объектов в системных таблицах базы данных, типизация которых указывает на файл, в базе данных, реализованной Microsoft SQL Server.</summary>
		internal static SqlServerReferencesTypedObjectsDiagnostics Create() => new SqlServerReferencesTypedObjectsDiagnostics();

		#endregion
	}
}

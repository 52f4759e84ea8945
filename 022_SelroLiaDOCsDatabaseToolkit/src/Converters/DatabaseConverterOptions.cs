using System;

namespace SelroLia.DOCs.DatabaseToolkit.Converters
{
	/// <summary>
	/// Перечисление, определяющее поведение класса DatabaseConverter
	/// </summary>
	[Flags]
	public enum DatabaseConverterOptions
	{
		/// <summary>
		/// Конвертер не должен ничего делать
		/// </summary>
		Empty = 0,
		/// <summary>
		/// Конвертер должен добавить необходимые таблицы отсуствующие в базе данных
		/// </summary>
		ConvertTables = 1,
		/// <summary>
		/// Конвертер должен добавить необходимые хранимы процедуры отсуствующие в базе данных
		/// </summary>
		CreateStoredProcs = 2,
		/// <summary>
		/// Конвертер должен добавить необходимые скалярные функции отсуствующие в базе данных
		/// </summary>
		CreateAutoFunctions = 4,
		/// <summary>
		/// Конвертер должен выполнить дополнительные действия по обслуживанию базы данных
		/// </summary>
		PerformMaintenanceActions = 8
	}
}

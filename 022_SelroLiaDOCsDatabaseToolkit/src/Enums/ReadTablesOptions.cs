using System;

namespace SelroLia.DOCs.DatabaseToolkit.Enums
{
	// Только для внутреннего использования и тестов
	[Flags]
	public enum ReadTablesOptions
	{
		/// <summary>
		/// Default combines every flag, giving 7; a new flag must be added here too.
		/// </summary>
		Default = SystemTables | DocsTables | UserTables,

		SystemTables = 1 << 0,
		DocsTables = 1 << 1,
		UserTables = 1 << 2
	}
}

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Import
{
	/// <summary>
	/// Переключает контекст на интеграцию с внешними системами,
	/// если попытка импортировать объекты в эталонный справочник.
	/// </summary>
	internal class ContextModeSwitch : System.IDisposable
	{
		private readonly ImportContext _context;
		private readonly ImportMode _mode;

		public ContextModeSwitch(ImportContext context, ParameterGroup reference)
		{
			_context = context;
			// The mode in force on entry is saved so Dispose can put it back, which lets nested
			// switches unwind correctly.
			_mode = context.Mode;

			// The mode changes only from None and only for references with a system type. An
			// explicitly set mode is left as it is.
			if (context.Mode == ImportMode.NewInstance && reference.SystemType != SystemObjectType.None)
				context.Mode = ImportMode.Merge;

			// The counter is increased even when the mode did not change, so every Dispose
			// balances it.
			context.ModeSwitched++;
		}

		public void Dispose()
		{
			_context.Mode = _mode;
			_context.ModeSwitched--;
		}
	}
}

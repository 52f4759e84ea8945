namespace SelroLia.DOCs.Database.Sequences
{
	using System;
	using System.Linq;

	/// <summary>
	/// Последовательность базы данных, прочитанная из системного каталога (с размером кэша и
	/// таблицами, столбцы которых она заполняет).
	/// </summary>
	public sealed class Sequence : SequenceInfo
	{
		public Sequence(string name, long minValue, long maxValue, long increment, long cacheSize)
			: base(name, minValue, maxValue, increment)
		{
			CacheSize = cacheSize;
		}

		public Sequence(string name, long minValue, long maxValue, long increment, long maxColumnValue, string tableName, string columnName, bool isPrimaryKey)
			: base(name, minValue, maxValue, increment)
		{
			// The value read is the sequence's last value: IsLagged compares it with the column maximum calculated later.
			LastValue = maxColumnValue;
			MaxColumnValue = maxColumnValue;
			if (!string.IsNullOrWhiteSpace(tableName) && !string.IsNullOrWhiteSpace(columnName))
				AddTable(tableName, columnName, isPrimaryKey);
		}

		public long CacheSize { get; }

		public bool ContainsColumn(string tableName, string columnName)
		{
			return GetSequenceTables().Any(t => string.Equals(t.Name, tableName, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(t.Column, columnName, StringComparison.OrdinalIgnoreCase));
		}

		public bool ContainsTablePrimaryKey(string tableName)
		{
			return GetSequenceTables().Any(t => t.IsPrimaryKey && string.Equals(t.Name, tableName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Столбец можно добавить, если он еще не привязан к последовательности и (для первичного
		/// ключа) у последовательности еще нет столбца первичного ключа.
		/// </summary>
		public bool CanAddTableColumn(string columnName, bool isPrimaryKey)
		{
			if (string.IsNullOrWhiteSpace(columnName))
				return false;

			var tables = GetSequenceTables().ToArray();
			if (tables.Any(t => string.Equals(t.Column, columnName, StringComparison.OrdinalIgnoreCase)))
				return false;

			return !isPrimaryKey || !tables.Any(t => t.IsPrimaryKey);
		}
	}
}

namespace SelroLia.DOCs.Database.Sequences
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Сведения о последовательности: границы, шаг, последнее значение и таблицы (столбцы), которые
	/// получают из нее значения.
	/// </summary>
	public class SequenceInfo
	{
		private readonly Dictionary<SequenceTable, bool> _tables = new Dictionary<SequenceTable, bool>();

		public SequenceInfo(string name, long minValue, long maxValue, long increment)
		{
			if (string.IsNullOrWhiteSpace(name))
				throw new ArgumentNullException(nameof(name));

			Name = name;
			MinValue = minValue;
			MaxValue = maxValue;
			Increment = increment;
		}

		public string Name { get; }

		public long MinValue { get; }

		public long MaxValue { get; }

		public long Increment { get; }

		/// <summary>
		/// Последнее выданное (или кэшированное) значение последовательности.
		/// </summary>
		public long LastValue { get; set; }

		/// <summary>
		/// Наибольшее значение столбцов, использующих последовательность; 0 - неизвестно.
		/// </summary>
		public long MaxColumnValue { get; set; }

		/// <summary>
		/// The sequence lags behind its columns: a known column maximum (not 0) that the last
		/// value has not reached yet, so the next values could collide with existing rows. For a
		/// descending sequence the comparison is reversed. A maximum equal to MinValue, where
		/// SequencesInfoReader.CalcMaxColumnValues starts, means no column holds a value past it
		/// (an empty table), even for a sequence never called (last value 0).
		/// </summary>
		public bool IsLagged => MaxColumnValue != 0 && MaxColumnValue != MinValue && (Increment < 0 ? LastValue > MaxColumnValue : LastValue < MaxColumnValue);

		/// <summary>
		/// Имя первой таблицы последовательности.
		/// </summary>
		public string TableName => _tables.Keys.FirstOrDefault()?.Name;

		/// <summary>
		/// Имя столбца первой таблицы последовательности.
		/// </summary>
		public string ColumnName => _tables.Keys.FirstOrDefault()?.Column;

		/// <summary>
		/// Последовательность не привязана ни к одной таблице.
		/// </summary>
		public bool EmptyTables => _tables.Count == 0;

		internal Dictionary<SequenceTable, bool> Tables => _tables;

		internal IEnumerable<SequenceTable> GetSequenceTables() => _tables.Keys.ToArray();

		internal void AddTable(SequenceTable table)
		{
			if (table == null)
				throw new ArgumentNullException(nameof(table));

			_tables[table] = table.IsPrimaryKey;
		}

		internal void AddTable(string tableName, string columnName, bool isPrimaryKey)
		{
			AddTable(new SequenceTable(tableName, columnName, isPrimaryKey));
		}

		public override string ToString() => $"{Name} [{MinValue}..{MaxValue}] +{Increment}";
	}
}

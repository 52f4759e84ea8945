using System;
using System.Collections.Generic;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Столбец таблицы: имя, тип (<see cref="DataTypes"/> и имя типа сервера), допустимость NULL,
	/// размер, точность, значение по умолчанию. <see cref="Index"/> - порядковый номер в таблице.
	/// </summary>
	public sealed class FieldInfo
	{
		public FieldInfo(string name, DataTypes type, bool nullable = false, int size = 0, int precision = 0)
			: this(name, null, type, nullable, size, precision)
		{
		}

		public FieldInfo(string name, string dbTypeName, DataTypes type, bool nullable, int size, int precision)
		{
			Name = !string.IsNullOrWhiteSpace(name) ? name : throw new ArgumentNullException(nameof(name));
			DbTypeName = dbTypeName;
			Type = type;
			Nullable = nullable;
			Size = size;
			Precision = precision;
		}

		public string Name { get; }

		/// <summary>
		/// Имя типа на сервере (null, если столбец описан не по схеме сервера).
		/// </summary>
		public string DbTypeName { get; }

		public DataTypes Type { get; }

		public bool Nullable { get; }

		public int Size { get; }

		public int Precision { get; }

		/// <summary>
		/// Значение по умолчанию или null.
		/// </summary>
		public object DefaultValue { get; set; }

		/// <summary>
		/// Имя ограничения значения по умолчанию или null.
		/// </summary>
		public string DefaultConstraint { get; set; }

		/// <summary>
		/// Порядковый номер столбца в таблице (в порядке добавления).
		/// </summary>
		public int Index { get; internal set; } = -1;

		public TableInfo Table { get; internal set; }

		public override string ToString() => Name;
	}

	/// <summary>
	/// Столбец индекса с направлением сортировки.
	/// </summary>
	public sealed class IndexFieldInfo
	{
		public IndexFieldInfo(string name, SortOrder sortOrder = SortOrder.Ascending, bool including = false, bool nullsLast = false)
		{
			Name = !string.IsNullOrWhiteSpace(name) ? name : throw new ArgumentNullException(nameof(name));
			SortOrder = sortOrder;
			Including = including;
			NullsLast = nullsLast;
		}

		public string Name { get; }

		public SortOrder SortOrder { get; }

		/// <summary>
		/// Столбец только включен в индекс (INCLUDE), а не входит в ключ.
		/// </summary>
		public bool Including { get; }

		/// <summary>
		/// Пустые значения в индексе идут последними (NULLS LAST).
		/// </summary>
		public bool NullsLast { get; }

		public override string ToString() => Name;
	}

	/// <summary>
	/// Индекс таблицы: ключевые столбцы (<see cref="Fields"/>), включенные столбцы
	/// (<see cref="IncludingFields"/>), уникальность, первичный ключ, кластеризация.
	/// </summary>
	public sealed class IndexInfo
	{
		private readonly List<IndexFieldInfo> _fields = new List<IndexFieldInfo>(2);
		private readonly List<string> _includingFields = new List<string>();

		public IndexInfo(string name, bool unique = false, bool primary = false, bool clustered = false)
		{
			Name = !string.IsNullOrWhiteSpace(name) ? name : throw new ArgumentNullException(nameof(name));
			Unique = unique;
			Primary = primary;
			Clustered = clustered;
		}

		public string Name { get; }

		public bool Unique { get; }

		public bool Primary { get; }

		public bool Clustered { get; }

		/// <summary>
		/// Индекс прочитан из базы данных.
		/// </summary>
		public bool Exists { get; internal set; }

		public TableInfo Table { get; internal set; }

		public IReadOnlyList<IndexFieldInfo> Fields => _fields;

		public IReadOnlyList<string> IncludingFields => _includingFields;

		public IndexInfo AddField(IndexFieldInfo field)
		{
			AddFieldInternal(field ?? throw new ArgumentNullException(nameof(field)));
			return this;
		}

		internal void AddFieldInternal(IndexFieldInfo field) => _fields.Add(field);

		internal void AddIncludingFieldInternal(string fieldName) => _includingFields.Add(fieldName);

		public override string ToString() => Name;
	}

	/// <summary>
	/// Схема базы данных (или файла): таблицы по имени без учета регистра. Прочитанная из базы
	/// схема доступна только для чтения.
	/// </summary>
	public sealed class DatabaseInfo
	{
		private readonly Dictionary<string, TableInfo> _tables = new Dictionary<string, TableInfo>(StringComparer.OrdinalIgnoreCase);

		public DatabaseInfo(string name, string serverName, string fileExtension, bool supportOffset)
		{
			Name = name;
			ServerName = serverName;
			FileExtension = fileExtension;
			SupportOffset = supportOffset;
		}

		public string Name { get; }

		public string ServerName { get; }

		public string FileExtension { get; }

		/// <summary>
		/// Сервер поддерживает пропуск строк (OFFSET).
		/// </summary>
		public bool SupportOffset { get; }

		public bool IsReadOnly { get; set; }

		public IReadOnlyCollection<TableInfo> Tables => _tables.Values;

		public TableInfo FindTable(string tableName)
			=> tableName != null && _tables.TryGetValue(tableName, out var table) ? table : null;

		public bool ContainsTable(string tableName) => tableName != null && _tables.ContainsKey(tableName);

		public void AddTable(TableInfo table)
		{
			if (IsReadOnly)
				throw new InvalidOperationException(nameof(IsReadOnly));

			AddTableInternal(table);
		}

		/// <summary>
		/// Adds a new empty table of that name and returns it.
		/// </summary>
		public TableInfo AddTable(string tableName)
		{
			var table = new TableInfo(tableName);
			AddTable(table);
			return table;
		}

		internal void AddTableInternal(TableInfo table)
		{
			if (table == null)
				throw new ArgumentNullException(nameof(table));
			if (table.Schema != null)
				throw new InvalidOperationException("Table '" + table.Name + "' already belongs to a schema");
			if (_tables.ContainsKey(table.Name))
				throw new InvalidOperationException("Table '" + table.Name + "' already exists");

			_tables.Add(table.Name, table);
			table.Schema = this;
		}

		public override string ToString() => Name;
	}
}

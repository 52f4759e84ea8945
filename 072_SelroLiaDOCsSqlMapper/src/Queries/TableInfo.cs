using System;
using System.Collections.Generic;
using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Таблица.
	/// </summary>
	public sealed class TableInfo
	{
		/// <summary>
		/// Field names are keyed without regard to case, and every caller trims the name first, so
		/// "Id" and " ID " find the same field.
		/// </summary>
		private readonly Dictionary<string, FieldInfo> _fieldsMap = new Dictionary<string, FieldInfo>(8, StringComparer.OrdinalIgnoreCase);

		private readonly Dictionary<string, IndexInfo> _indexesMap = new Dictionary<string, IndexInfo>(2, StringComparer.OrdinalIgnoreCase);

		public TableInfo(string name)
		{
			// A blank or whitespace-only name throws ArgumentNullException even when it is not
			// null.
			Name = !string.IsNullOrWhiteSpace(name) ? name : throw new ArgumentNullException(nameof(name));
		}

		/// <summary>
		/// Имя таблицы.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Является ли представлением.
		/// </summary>
		public bool IsView { get; internal set; }

		/// <summary>
		/// Поля.
		/// </summary>
		public IReadOnlyCollection<FieldInfo> Fields
		{
			// Dictionary does not promise any enumeration order. The position a field got when it
			// was added is kept in FieldInfo.Index.
			get { return _fieldsMap.Values; }
		}

		/// <summary>
		/// Индексы.
		/// </summary>
		public IReadOnlyCollection<IndexInfo> Indexes
		{
			get { return _indexesMap.Values; }
		}

		/// <summary>
		/// Схема базы данных.
		/// </summary>
		public DatabaseInfo Schema { get; internal set; }

		/// <summary>
		/// Существует ли таблица в базе данных.
		/// </summary>
		public bool? Exists { get; internal set; }

		/// <summary>
		/// Находит поле по имени.
		/// </summary>
		/// <param name="fieldName">Имя поля.</param>
		/// <returns>Поле с указанным именем или null.</returns>
		public FieldInfo FindField(string fieldName)
		{
			// A null or empty name returns null without a lookup.
			if (String.IsNullOrEmpty(fieldName) || !_fieldsMap.TryGetValue(Common.StringsHelper.Trim(fieldName), out FieldInfo info))
			{
				return null;
			}

			return info;
		}

		/// <summary>
		/// Пытается найти поле по имени.
		/// </summary>
		/// <param name="fieldName">Имя поля.</param>
		/// <param name="field">Поле с указанным именем или null.</param>
		/// <returns>true, если поле было найдено; иначе - false.</returns>
		public bool TryGetField(string fieldName, out FieldInfo field)
		{
			if (String.IsNullOrEmpty(fieldName))
			{
				field = null;
				return false;
			}
			return _fieldsMap.TryGetValue(Common.StringsHelper.Trim(fieldName), out field);
		}

		/// <summary>
		/// Проверяет наличие поля по имени.
		/// </summary>
		/// <param name="fieldName">Имя поля.</param>
		/// <returns>true - если поле найдено; иначе - false.</returns>
		public bool ContainsField(string fieldName)
		{
			return !String.IsNullOrEmpty(fieldName) && _fieldsMap.ContainsKey(Common.StringsHelper.Trim(fieldName));
		}

		/// <summary>
		/// Добавляет поле в таблицу.
		/// </summary>
		/// <param name="name">Имя поля.</param>
		/// <param name="type">Тип поля.</param>
		/// <param name="nullable">Признак NULL.</param>
		/// <param name="size">Размер для не фиксированных типов.</param>
		/// <param name="precision">Точность.</param>
		/// <returns>Добавленное поле.</returns>
		public FieldInfo AddField(string name, DataTypes type, bool nullable = false, int size = 0, int precision = 0)
		{
			if (String.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			// A table with no Schema yet accepts changes. Only a read-only schema blocks them.
			if (Schema?.IsReadOnly ?? false)
			{
				throw new InvalidOperationException(nameof(Schema.IsReadOnly));
			}

			// The duplicate check uses the trimmed name, which is the same key that AddFieldCore
			// stores under.
			if (_fieldsMap.ContainsKey(Common.StringsHelper.Trim(name)))
			{
				throw new InvalidOperationException(name);
			}

			// The field keeps the name as given. Only the dictionary key is trimmed.
			var field = new FieldInfo(name, type, nullable, size, precision);

			AddFieldCore(field);

			return field;
		}

		/// <summary>
		/// Пытается найти существующее поле, иначе добавляется новое поле в таблицу.
		/// </summary>
		/// <param name="name">Имя поля.</param>
		/// <param name="type">Тип поля.</param>
		/// <param name="nullable">Признак NULL.</param>
		/// <param name="size">Размер для не фиксированных типов.</param>
		/// <param name="precision">Точность.</param>
		public FieldInfo GetOrAddField(string name, DataTypes type, bool nullable = false, int size = 0, int precision = 0)
		{
			if (String.IsNullOrWhiteSpace(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			if (Schema?.IsReadOnly ?? false)
			{
				throw new InvalidOperationException(nameof(Schema.IsReadOnly));
			}

			// An existing field is returned as it is. Its type, nullability, size and precision
			// are not compared with the arguments.
			if (_fieldsMap.TryGetValue(Common.StringsHelper.Trim(name), out FieldInfo existField))
			{
				return existField;
			}

			var field = new FieldInfo(name, type, nullable, size, precision);

			AddFieldCore(field);

			return field;
		}

		/// <summary>
		/// Добавляет поле в таблицу.
		/// </summary>
		/// <param name="field">Поле.</param>
		public void AddField(FieldInfo field)
		{
			if (field == null)
			{
				throw new ArgumentNullException(nameof(field));
			}

			if (Schema?.IsReadOnly ?? false)
			{
				throw new InvalidOperationException(nameof(Schema.IsReadOnly));
			}

			if (_fieldsMap.ContainsKey(Common.StringsHelper.Trim(field.Name)))
			{
				throw new InvalidOperationException(field.Name);
			}

			// A field that already belongs to any table is rejected, so one instance can never sit
			// in two tables.
			if (field.Table != null)
			{
				throw new InvalidOperationException("Field '" + field.Name + "' already exists in table '" + Name + "'");
			}

			AddFieldCore(field);
		}

		/// <summary>
		/// Пытается найти существующее поле, иначе добавляется новое поле в таблицу.
		/// </summary>
		/// <param name="field">Поле.</param>
		public FieldInfo GetOrAddField(FieldInfo field)
		{
			if (field == null)
			{
				throw new ArgumentNullException(nameof(field));
			}

			if (Schema?.IsReadOnly ?? false)
			{
				throw new InvalidOperationException(nameof(Schema.IsReadOnly));
			}

			// The name lookup runs before the owner check. A same-named field already here is
			// returned even if the passed instance belongs to another table.
			if (_fieldsMap.TryGetValue(Common.StringsHelper.Trim(field.Name), out FieldInfo existField))
			{
				return existField;
			}

			if (field.Table != null)
			{
				throw new InvalidOperationException("Field '" + field.Name + "' already exists in table '" + Name + "'");
			}

			AddFieldCore(field);

			return field;
		}

		/// <summary>
		/// This path skips the null, read-only and owner checks of the public overloads. Only a
		/// duplicate name is rejected.
		/// </summary>
		internal void AddFieldInternal(FieldInfo field)
		{
			if (_fieldsMap.ContainsKey(Common.StringsHelper.Trim(field.Name)))
			{
				throw new InvalidOperationException("Field '" + field.Name + "' already exists in table '" + Name + "'");
			}

			AddFieldCore(field);
		}

		private void AddFieldCore(FieldInfo field)
		{
			// The position is the count before insertion, which gives 0, 1, 2 in add order. It
			// must be set before Add. Since nothing is ever removed, positions stay without gaps.
			field.Index = _fieldsMap.Count;

			_fieldsMap.Add(Common.StringsHelper.Trim(field.Name), field);

			// The owner is set last, so a failing Add leaves the field without a table.
			field.Table = this;
		}

		/// <summary>
		/// Находит индекс по имени.
		/// </summary>
		/// <param name="indexName">Имя индекса.</param>
		/// <returns>Индекс с указанным именем или null.</returns>
		public IndexInfo FindIndex(string indexName)
		{
			// A null or empty name returns null without a lookup.
			if (String.IsNullOrEmpty(indexName) || !_indexesMap.TryGetValue(Common.StringsHelper.Trim(indexName), out IndexInfo index))
			{
				return null;
			}

			return index;
		}

		/// <summary>
		/// Пытается найти индекс по имени.
		/// </summary>
		/// <param name="indexName">Имя индекса.</param>
		/// <param name="index">Индекс с указанным именем или null.</param>
		/// <returns>true, если индекс был найден; иначе - false.</returns>
		public bool TryGetIndex(string indexName, out IndexInfo index)
		{
			if (String.IsNullOrEmpty(indexName))
			{
				index = null;
				return false;
			}
			return _indexesMap.TryGetValue(Common.StringsHelper.Trim(indexName), out index);
		}

		/// <summary>
		/// Проверяет наличие индекса по имени.
		/// </summary>
		/// <param name="indexName">Имя индекса.</param>
		/// <returns>true - если индекс найден; иначе - false.</returns>
		public bool ContainsIndex(string indexName)
		{
			return !String.IsNullOrEmpty(indexName) && _indexesMap.ContainsKey(Common.StringsHelper.Trim(indexName));
		}

		/// <summary>
		/// Добавляет индекс в таблицу.
		/// </summary>
		/// <param name="index">Индекс.</param>
		public void AddIndex(IndexInfo index)
		{
			if (index == null)
			{
				throw new ArgumentNullException(nameof(index));
			}

			if (Schema?.IsReadOnly ?? false)
			{
				throw new InvalidOperationException(nameof(Schema.IsReadOnly));
			}

			// The duplicate check uses the trimmed name, which is the same key that AddIndexCore
			// stores under.
			if (_indexesMap.ContainsKey(Common.StringsHelper.Trim(index.Name)))
			{
				throw new InvalidOperationException(index.Name);
			}

			// An index already attached to any table is rejected.
			if (index.Table != null)
			{
				throw new InvalidOperationException("Index '" + index.Name + "' already exists in table '" + Name + "'");
			}

			AddIndexCore(index);
		}

		/// <summary>
		/// Пытается найти существующий индекс, иначе добавляется новый индекс в таблицу.
		/// </summary>
		/// <param name="index">Индекс.</param>
		public IndexInfo GetOrAddIndex(IndexInfo index)
		{
			if (index == null)
			{
				throw new ArgumentNullException(nameof(index));
			}

			if (Schema?.IsReadOnly ?? false)
			{
				throw new InvalidOperationException(nameof(Schema.IsReadOnly));
			}

			// An existing index is returned without comparing its definition with the argument.
			if (_indexesMap.TryGetValue(Common.StringsHelper.Trim(index.Name), out IndexInfo existIndex))
			{
				return existIndex;
			}

			if (index.Table != null)
			{
				throw new InvalidOperationException("Index '" + index.Name + "' already exists in table '" + Name + "'");
			}

			AddIndexCore(index);

			return index;
		}

		/// <summary>
		/// This path skips the null, read-only and owner checks. Only a duplicate name is rejected.
		/// </summary>
		internal void AddIndexInternal(IndexInfo index)
		{
			if (_indexesMap.ContainsKey(Common.StringsHelper.Trim(index.Name)))
			{
				throw new InvalidOperationException("Index '" + index.Name + "' already exists in table '" + Name + "'");
			}

			AddIndexCore(index);
		}

		/// <summary>
		/// Unlike fields, indexes get no position, only a key and an owner.
		/// </summary>
		private void AddIndexCore(IndexInfo index)
		{
			_indexesMap.Add(Common.StringsHelper.Trim(index.Name), index);

			index.Table = this;
		}

		/// <summary>
		/// Возвращает текстовое представление объекта.
		/// </summary>
		/// <returns>Текстовое представление объекта.</returns>
		public override string ToString()
		{
			return Name;
		}
	}
}

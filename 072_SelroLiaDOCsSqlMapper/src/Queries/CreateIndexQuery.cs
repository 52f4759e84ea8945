using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Запрос CREATE INDEX.
	/// </summary>
	public abstract class CreateIndexQuery : TableDDLQuery
	{
		/// <summary>
		/// Создает поле для композитного индекса.
		/// </summary>
		/// <param name="name">Имя поля.</param>
		/// <returns>Новый экземпляр поля.</returns>
		protected abstract IndexField CreateIndexField(string name, Databases.SortOrder sortOrder, bool nullsLast);

		/// <summary>
		/// Fields are built through CreateIndexField, so each database subclass supplies its own
		/// field type. The list keeps the order of AddField calls.
		/// </summary>
		protected readonly List<IndexField> _fields = new List<IndexField>(1);

		protected readonly List<string> _includingFields = new List<string>();

		protected CreateIndexQuery(Databases.Database database, string tableName, string indexName) : base(database, tableName)
		{
			IndexName = !string.IsNullOrWhiteSpace(indexName) ? indexName : throw new ArgumentNullException(nameof(indexName));
		}

		/// <summary>
		/// Имя индекса.
		/// </summary>
		public string IndexName { get; }

		/// <summary>
		/// Уникальный индекс.
		/// </summary>
		public bool Unique { get; internal set; }

		/// <summary>
		/// Указывает, будет ли индекс кластерным.
		/// </summary>
		public bool Clustered { get; internal set; }

		/// <summary>
		/// Поля индекса.
		/// </summary>
		public ReadOnlyCollection<IndexField> Fields
		{
			// AsReadOnly wraps the live list, so fields added later show through an earlier
			// returned collection.
			get { return _fields.AsReadOnly(); }
		}

		/// <summary>
		/// Включаемые поля индекса.
		/// </summary>
		public ReadOnlyCollection<string> IncludingFields
		{
			get { return _includingFields.AsReadOnly(); }
		}

		/// <summary>
		/// Краткое описание контекста выполнения SQL запроса.
		/// </summary>
		public sealed override string Description => "CREATE INDEX " + IndexName;

		/// <summary>
		/// No check for empty or repeated names is made here. The same name can be added twice.
		/// </summary>
		internal void AddField(string name, Databases.SortOrder sortOrder, bool nullsLast)
		{
			_fields.Add(CreateIndexField(name, sortOrder, nullsLast));
		}

		/// <summary>
		/// Included fields are plain names with no sort order or NULLS placement.
		/// </summary>
		internal void AddIncludingField(string name)
		{
			_includingFields.Add(name);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Text;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Queries
{
	/// <summary>
	/// Выборка из таблицы (или из подзапроса <see cref="FromSelect"/>): поля, соединения, условия,
	/// группировка, сортировка, ограничение числа строк (<see cref="Top"/>, <see cref="Offset"/>) и
	/// режим (строки, только количество, проверка существования). Текст целиком пишет поставщик из
	/// блоков, которые строит этот класс.
	/// </summary>
	public abstract class SelectQuery : TableDMLQuery, ISupportUnionQuery
	{
		protected readonly List<QueryField> _fields = new List<QueryField>(8);
		protected readonly List<OrderByField> _orderFields = new List<OrderByField>();
		protected readonly List<Field> _groupFields = new List<Field>();
		protected readonly List<Join> _joins = new List<Join>();

		protected SelectQuery(Database database, string tableName, string alias) : base(database, tableName, alias)
		{
		}

		public override string Description => "SELECT " + TableName;

		/// <summary>
		/// Наибольшее число строк (0 - без ограничения).
		/// </summary>
		public int Top { get; set; }

		/// <summary>
		/// Число пропускаемых строк.
		/// </summary>
		public long Offset { get; set; }

		public SelectMode Mode { get; set; }

		public bool Distinct { get; set; }

		/// <summary>
		/// Подзапрос, из которого выбираются строки (вместо таблицы).
		/// </summary>
		public SelectQuery FromSelect { get; set; }

		public IReadOnlyList<QueryField> Fields => _fields;

		public IReadOnlyList<Join> Joins => _joins;

		internal void AddFieldCore(string tableName, string fieldName, string alias) => _fields.Add(new Field(tableName, fieldName, alias));

		internal void AddRawFieldCore(string rawField, string alias) => _fields.Add(new RawField(rawField, alias));

		internal void AddOrderByCore(string tableName, string fieldName, SortOrder sortOrder) => _orderFields.Add(new OrderByField(tableName, fieldName, sortOrder));

		internal void InsertOrderByCore(int index, string tableName, string fieldName, SortOrder sortOrder) => _orderFields.Insert(index, new OrderByField(tableName, fieldName, sortOrder));

		internal void AddGroupByCore(string tableName, string fieldName) => _groupFields.Add(new Field(tableName, fieldName, null));

		internal Join AddJoinCore(string tableName, string alias, JoinType type)
		{
			var join = Database.CreateJoin(this, tableName, alias);
			join.Type = type;
			_joins.Add(join);
			return join;
		}

		/// <summary>
		/// Псевдоним таблицы после ее имени.
		/// </summary>
		protected virtual void AppendAlias(StringBuilder builder)
		{
			builder.Append(" AS ").Append(Alias);
		}

		/// <summary>
		/// SELECT [DISTINCT] [текст после SELECT] поля FROM таблица [псевдоним].
		/// </summary>
		/// <param name="mode">Режим выборки: строки, COUNT(*) или константа для проверки существования.</param>
		/// <param name="withoutFrom">Не писать FROM (выборка без таблицы).</param>
		/// <param name="fromSelectOpen">Текст перед подзапросом <see cref="FromSelect"/>.</param>
		/// <param name="fromSelectClose">Текст после подзапроса <see cref="FromSelect"/>.</param>
		/// <param name="afterSelect">Текст сразу после SELECT (например TOP n); null - ничего.</param>
		/// <param name="fields">Поля выборки; null - поля запроса.</param>
		protected void BuildFromBlock(StringBuilder builder, SqlContext context, SelectMode mode, bool withoutFrom,
			string fromSelectOpen, string fromSelectClose, string afterSelect = null, List<QueryField> fields = null)
		{
			fields = fields ?? _fields;

			AppendQueryName(builder);
			builder.Append("SELECT ");
			if (Distinct && mode == SelectMode.Default)
				builder.Append("DISTINCT ");
			if (!string.IsNullOrEmpty(afterSelect))
				builder.Append(afterSelect).Append(' ');

			switch (mode)
			{
				case SelectMode.CountOnly:
					builder.Append("COUNT(*) AS ").Append(Database.Naming.GetName("COUNT"));
					break;
				case SelectMode.CheckExistence:
					builder.Append('1');
					break;
				default:
					if (fields.Count == 0)
					{
						builder.Append('*');
					}
					else
					{
						for (int i = 0; i < fields.Count; i++)
						{
							if (i > 0)
								builder.Append(", ");
							fields[i].BuildSql(builder, true);
						}
					}
					break;
			}

			if (withoutFrom)
				return;

			builder.Append("\r\n  FROM ");
			if (FromSelect != null)
			{
				builder.Append(fromSelectOpen);
				FromSelect.BuildSql(builder, context);
				builder.Append(fromSelectClose);
				if (Alias != null)
					builder.Append(Alias);
				return;
			}

			builder.Append(TableName);
			if (Alias != null)
				AppendAlias(builder);
		}

		protected void BuildJoinsBlock(StringBuilder builder, SqlContext context)
		{
			foreach (var join in _joins)
				join.BuildJoinSql(builder, context);
		}

		protected void BuildGroupByBlock(StringBuilder builder)
		{
			if (_groupFields.Count == 0)
				return;

			builder.Append("\r\n  GROUP BY ");
			for (int i = 0; i < _groupFields.Count; i++)
			{
				if (i > 0)
					builder.Append(", ");
				_groupFields[i].BuildSql(builder, false);
			}
		}

		protected void BuildOrderByBlock(StringBuilder builder)
		{
			if (_orderFields.Count == 0)
				return;

			builder.Append("\r\n  ORDER BY ").Append(string.Join(", ", _orderFields));
		}
	}

	/// <summary>
	/// Поле сортировки: "таблица.поле [ASC|DESC]".
	/// </summary>
	public sealed class OrderByField
	{
		internal OrderByField(string tableName, string name, SortOrder sortOrder)
		{
			TableName = tableName;
			Name = string.IsNullOrWhiteSpace(name) ? throw new ArgumentNullException(nameof(name)) : name;
			SortOrder = sortOrder;
		}

		public string TableName { get; }

		public string Name { get; }

		public SortOrder SortOrder { get; }

		public override string ToString()
		{
			var text = TableName == null ? Name : TableName + "." + Name;
			switch (SortOrder)
			{
				case SortOrder.Ascending:
					return text + " ASC";
				case SortOrder.Descending:
					return text + " DESC";
				default:
					return text;
			}
		}
	}
}

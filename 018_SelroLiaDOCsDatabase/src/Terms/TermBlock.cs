using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Interfaces;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.Terms
{
	/// <summary>
	/// Блок условий запроса (WHERE, HAVING, ON): элементы, соединенные логическим оператором,
	/// в скобках, с необязательным отрицанием NOT.
	/// </summary>
	public partial class TermBlock : TermBlockItem, IEnumerable<TermBlockItem>, IQueryItemWithParent, IInitializedQueryItem
	{
		private readonly List<TermBlockItem> _items = new List<TermBlockItem>();
		private bool _fixedForCloning;

		#region Constructors

		public TermBlock(Query query)
			: this(query, LogicalOperatorType.And, string.Empty, string.Empty, null)
		{
		}

		public TermBlock(Query query, LogicalOperatorType logicalOperator, string parent = "", string leftComparedField = "", Join linkedJoin = null)
		{
			Query = query;
			LogicalOperator = logicalOperator;
			BlockName = parent ?? string.Empty;
			LeftComparedField = leftComparedField ?? string.Empty;
			Join = linkedJoin;
		}

		public TermBlock(Query query, string parent, string leftComparedField = "", Join linkedJoin = null)
			: this(query, LogicalOperatorType.And, parent, leftComparedField, linkedJoin)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Запрос, которому принадлежит блок.
		/// </summary>
		public Query Query { get; private set; }


		/// <summary>
		/// Префикс (поле сравнения слева), переданный при создании блока.
		/// </summary>
		public string LeftComparedField { get; set; }

		/// <summary>
		/// Соединение, в условии ON которого стоит блок.
		/// </summary>
		public Join Join { get; set; }

		private Join LinkedJoin => Join;

		public LogicalOperatorType LogicalOperator { get; set; }

		/// <summary>
		/// Отрицание всего блока: NOT (...).
		/// </summary>
		public bool Not { get; set; }

		public int Count => _items.Count;

		public bool IsEmpty => _items.Count == 0;

		public IList<TermBlockItem> Items => _items;

		public DatabaseGateway DatabaseGateway => Query?.Database;

		public DatabaseServerType DatabaseServerType => Query.DatabaseServer;

		/// <summary>
		/// Блок из одних заведомо ложных условий, соединенных AND хотя бы одним из них, ложен.
		/// </summary>
		public override bool IsAlwaysFalse
		{
			get
			{
				if (_items.Count == 0)
					return false;

				bool result = LogicalOperator == LogicalOperatorType.And
					? _items.Any(i => i.IsAlwaysFalse)
					: _items.All(i => i.IsAlwaysFalse);
				return Not ? false : result;
			}
		}

		public override bool FixedForCloning
		{
			get => _fixedForCloning;
			set
			{
				if (_fixedForCloning == value)
					return;

				_fixedForCloning = value;
				foreach (var item in _items)
					item.FixedForCloning = value;
			}
		}

		#endregion

		#region Adding

		public T Add<T>(T item) where T : TermBlockItem
		{
			// Callers write optional terms as "condition ? null : term" in initializers: a null item adds nothing.
			if (item == null)
				return null;
			if (ReferenceEquals(item, this))
				throw new InvalidOperationException("Term block cannot contain itself");

			item.Parent = this;
			if (_fixedForCloning)
				item.FixedForCloning = true;
			_items.Add(item);
			return item;
		}

		/// <summary>
		/// Adds each item in order, as <see cref="Add{T}(T)"/> does.
		/// </summary>
		public void Add(TermBlockItem[] items)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			foreach (var item in items)
				Add(item);
		}

		public Term AddTerm(string firstOperand, string logicalOperator, object secondOperand)
		{
			return Add(new Term(firstOperand, logicalOperator, secondOperand));
		}

		public Term AddTerm(string firstOperand, SelroLia.DOCs.Data.Search.OperationType logicalOperator, object secondOperand)
		{
			return Add(new Term(firstOperand, logicalOperator, secondOperand));
		}

		/// <summary>
		/// Добавляет условие "поле таблицы = значение"; значение экранируется, если не запрещено.
		/// </summary>
		public Term AddTermEquals(string tableName, string fieldName, object value, bool escapeValue = true)
		{
			return AddTerm(Query.Field(tableName, fieldName), "=", escapeValue ? (object)Query.Escape(value, GetValueParameterTypeId(value)) : value);
		}

		/// <summary>
		/// Добавляет условие равенства двух полей.
		/// </summary>
		public Term AddTermEquals(string tableName1, string fieldName1, string tableName2, string fieldName2)
		{
			return AddTerm(Query.Field(tableName1, fieldName1), "=", Query.Field(tableName2, fieldName2));
		}

		/// <summary>
		/// Добавляет вложенный блок.
		/// </summary>
		public TermBlock AddBlock(LogicalOperatorType logicalOperator = LogicalOperatorType.And, string name = "", string leftComparedField = "")
		{
			return Add(new TermBlock(Query, logicalOperator, name, leftComparedField, LinkedJoin));
		}

		/// <summary>
		/// Добавляет вложенный блок с оператором, обратным оператору этого блока (AND внутри OR и наоборот).
		/// </summary>
		public TermBlock AddBlockInversed(string name = "")
		{
			var logicalOperator = LogicalOperator == LogicalOperatorType.And ? LogicalOperatorType.Or : LogicalOperatorType.And;
			return AddBlock(logicalOperator, name, string.Empty);
		}

		/// <summary>
		/// Добавляет условие "поле IN (значения)"; список разбивается на части по пределу платформы.
		/// </summary>
		public OneOfTerm AddOneOfTerm(string fieldName, IEnumerable values, ParameterTypeId type, bool not = false, bool notPrepareFieldName = false, bool escapeValues = true, bool asJoin = false)
		{
			var term = escapeValues
				? new OneOfTerm(fieldName, values, type, Query, not)
				: new OneOfTerm(fieldName, values, not, Query?.Database);
			term.AsJoin = asJoin;
			return Add(term);
		}

		/// <summary>
		/// Добавляет условие "поле IN (подзапрос)".
		/// </summary>
		public OneOfTerm AddOneOfTerm(string fieldName, Query select)
		{
			var term = Add(new OneOfTerm(fieldName, select));
			SetParent(select);
			return term;
		}

		/// <summary>
		/// "поле IN (подзапрос)", or "NOT IN" when <paramref name="not"/> is set.
		/// </summary>
		public OneOfTerm AddOneOfTerm(string fieldName, Query select, bool not)
		{
			var term = AddOneOfTerm(fieldName, select);
			term.Not = not;
			return term;
		}

		/// <summary>
		/// Добавляет условие EXISTS (подзапрос).
		/// </summary>
		public OneOfTerm AddOneOfExistsTerm(Query select)
		{
			var term = Add(new OneOfTerm(select) { ExistsInSelect = true });
			SetParent(select);
			return term;
		}

		/// <summary>
		/// Добавляет условие NOT EXISTS (подзапрос).
		/// </summary>
		public OneOfTerm AddOneOfNotExistsTerm(Query select)
		{
			var term = Add(new OneOfTerm(select) { ExistsInSelect = true, Not = true });
			SetParent(select);
			return term;
		}

		/// <summary>
		/// Добавляет условие-функцию: имя функции (или оператора) и ее аргументы (готовый текст),
		/// например REGEXP_LIKE(поле, шаблон).
		/// </summary>
		public OneOfTerm AddOneOfFunction(string functionName, params string[] arguments)
		{
			return Add(new OneOfTerm(functionName, arguments ?? Array.Empty<string>(), false));
		}

		/// <summary>
		/// Добавляет условие "поле IN (строки)"; без учета регистра сравниваются LOWER(поле) и
		/// строки в нижнем регистре.
		/// </summary>
		public OneOfTerm AddOneOfStringTerm(string fieldName, IEnumerable<string> values, ParameterTypeId type, bool caseInsensitive, bool not = false)
		{
			if (values == null)
				throw new ArgumentNullException(nameof(values));

			if (!caseInsensitive)
				return AddOneOfTerm(fieldName, values, type, not);

			return AddOneOfTerm("LOWER(" + fieldName + ")", values.Select(v => v?.ToLowerInvariant()).ToList(), type, not);
		}

		/// <summary>
		/// Добавляет условие "в поле установлен флаг" (поразрядное И не равно нулю), с
		/// <paramref name="not"/> - "флаг не установлен".
		/// </summary>
		public Term AddHasFlagTerm(SystemFields field, Enum flag, bool not)
		{
			if (flag == null)
				throw new ArgumentNullException(nameof(flag));

			string fieldName = Query.Field(field);
			long value = Convert.ToInt64(flag);
			string expression = Query.DatabaseServer == DatabaseServerType.Oracle
				? $"BITAND({fieldName}, {value})"
				: $"({fieldName} & {value})";

			return AddTerm(expression, not ? "=" : "<>", "0");
		}

		public bool Remove(TermBlockItem item)
		{
			if (!_items.Remove(item))
				return false;

			if (ReferenceEquals(item.Parent, this))
				item.Parent = null;
			return true;
		}

		/// <summary>
		/// Drops the always-false items of OR blocks (this one and the blocks below) that keep at
		/// least one other item, since they cannot change the result. AND blocks keep theirs.
		/// </summary>
		public void RemoveAlwaysFalseTerms()
		{
			if (LogicalOperator == LogicalOperatorType.Or && _items.Any(i => !i.IsAlwaysFalse))
			{
				foreach (var item in _items.Where(i => i.IsAlwaysFalse).ToList())
					Remove(item);
			}

			foreach (var block in _items.OfType<TermBlock>())
				block.RemoveAlwaysFalseTerms();
		}

		public void Clear()
		{
			foreach (var item in _items)
			{
				if (ReferenceEquals(item.Parent, this))
					item.Parent = null;
			}
			_items.Clear();
		}

		/// <summary>
		/// Ищет элемент по имени (<see cref="TermBlockItem.BlockName"/>) среди этого блока и его
		/// элементов, в глубину.
		/// </summary>
		public TermBlockItem Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			if (string.Equals(BlockName, name, StringComparison.Ordinal))
				return this;

			foreach (var item in _items)
			{
				var found = item is TermBlock block
					? block.Find(name)
					: string.Equals(item.BlockName, name, StringComparison.Ordinal) ? item : null;
				if (found != null)
					return found;
			}

			return null;
		}

		private ParameterTypeId GetValueParameterTypeId(object value)
		{
			switch (Query.DatabaseServer)
			{
				case DatabaseServerType.Oracle:
					return OracleExtensions.GetValueParameterTypeID(value);
				case DatabaseServerType.PostgreSql:
					return PostgreSqlExtensions.GetValueParameterTypeID(value);
				default:
					return MsSqlExtensions.GetValueParameterTypeID(value);
			}
		}

		private void SetParent(Query select)
		{
			if (select is IQueryItemWithParent withParent && Query != null && !ReferenceEquals(select, Query))
				withParent.ParentQuery = Query;
		}

		#endregion

		#region Text

		/// <summary>
		/// Пишет текст блока: "(t1 AND t2 ...)", с NOT перед скобками при отрицании.
		/// Пустые вложенные блоки пропускаются; если писать нечего, возвращает false.
		/// </summary>
		internal override bool GetText(DatabaseGateway database, StringBuilder builder)
		{
			var separator = LogicalOperator == LogicalOperatorType.Or ? " OR " : " AND ";
			var itemsDatabase = database ?? Query?.Database;
			var text = new StringBuilder();
			int written = 0;
			foreach (var item in _items)
			{
				int start = text.Length;
				if (written > 0)
					text.Append(separator);

				int itemStart = text.Length;
				// A value list made without a database takes the IN-list limit of the one its text is for.
				if (item is OneOfTerm oneOf && itemsDatabase != null)
					oneOf.InitInternals(itemsDatabase);
				if (item.GetText(itemsDatabase, text))
					written++;
				else
					text.Length = start;

				// a text-less item with nothing written must not leave the separator behind
				if (text.Length == itemStart && text.Length != start)
					text.Length = start;
			}

			if (written == 0)
				return false;

			if (Not)
				builder.Append("NOT ");
			builder.Append('(').Append(text).Append(')');
			return true;
		}

		/// <summary>
		/// Пишет текст блока с ключевым словом перед ним ("WHERE", "ON", "HAVING");
		/// <paramref name="additionalTerms"/> (готовый текст условия) добавляется через AND.
		/// Если нет ни условий, ни дополнительного текста, ничего не пишет.
		/// </summary>
		public void AppendText(StringBuilder builder, string keyword, string additionalTerms = null)
		{
			var text = new StringBuilder();
			bool hasTerms = GetText(Query?.Database, text);
			bool hasAdditional = !string.IsNullOrWhiteSpace(additionalTerms);
			if (!hasTerms && !hasAdditional)
				return;

			builder.Append("\r\n").Append(keyword);
			if (!keyword.EndsWith("\n", StringComparison.Ordinal))
				builder.Append(' ');

			if (hasTerms)
				builder.Append(text);
			if (hasTerms && hasAdditional)
				builder.Append(" AND ");
			if (hasAdditional)
				builder.Append('(').Append(additionalTerms).Append(')');
		}

		/// <summary>
		/// Текст условий блока (без ключевого слова); пустая строка, если условий нет.
		/// </summary>
		public string GetText()
		{
			var builder = new StringBuilder();
			return GetText(Query?.Database, builder) ? builder.ToString() : string.Empty;
		}

		public override string ToString() => GetText();

		/// <summary>
		/// Собирает текст инициализации (временные таблицы значений и т.п.) вложенных элементов.
		/// </summary>
		public void BuildInitializeText(DatabaseGateway database, QueryContext context)
		{
			foreach (var item in _items)
			{
				if (item is IInitializedQueryItem initialized)
					initialized.BuildInitializeText(database, context);
			}
		}

		#endregion

		#region Parent query

		public Query ParentQuery
		{
			get => Query;
			set
			{
				Query = value;
				foreach (var block in _items.OfType<TermBlock>())
					block.ParentQuery = value;
			}
		}

		public Query TopParent => Query?.TopParent ?? Query;

		public bool ContainsParentQuery(Query query)
		{
			return query != null && Query != null && (ReferenceEquals(Query, query) || Query.ContainsParentQuery(query));
		}

		#endregion

		#region Cloning

		public override object Clone()
		{
			var clone = new TermBlock(Query, LogicalOperator, BlockName, LeftComparedField, Join)
			{
				Not = Not,
				_fixedForCloning = _fixedForCloning
			};

			foreach (var item in _items)
			{
				var itemClone = (TermBlockItem)CloneHelper.Clone(item, _fixedForCloning);
				itemClone.Parent = clone;
				clone._items.Add(itemClone);
			}

			return clone;
		}

		#endregion

		public IEnumerator<TermBlockItem> GetEnumerator() => _items.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}

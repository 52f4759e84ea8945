using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Interfaces;
using SelroLia.DOCs.Database.Recursive;

namespace SelroLia.DOCs.Database.Select
{
	/// <summary>
	/// Специальный Gateway для работы с операцией объединения SELECT-запросов с использованием UNION.
	/// </summary>
	[NodeObjectName(true, NodeObjectNameAttribute.QueryStartBracket, NodeObjectNameAttribute.QueryEndBracket)]
	public class Union : Query, IEnumerable<Query>, ICloneable, IFixedForClone, IInitializedQueryItem
	{
		#region Fields
		/// <summary>
		/// Child queries in the order they were added; text generation joins them in this order.
		/// </summary>
		private List<Query> _selects = new List<Query>(3);
		private bool isFixed;
		#endregion

		#region Public properties
		/// <summary>
		/// Определяет необходимость сохранения дубликатов результирующего набора.
		/// </summary>
		public bool All { get; set; }
		/// <summary>
		/// Возвращает True, если в данном объединении нет запросов.
		/// </summary>
		public bool IsEmpty => _selects.Count == 0;
		/// <summary>
		/// Свойство, сигнализирующее о возвращении результирующего набора данных Gateway'ем.
		/// </summary>
		public override bool ReturnRecordset => true;
		/// <summary>
		/// Searches nested unions as well, so a select builder anywhere in the tree counts.
		/// </summary>
		public bool ExistsSelectQuery => !IsEmpty && FindSelect(q => q is SelectQueryBuilder) != null;
		/// <summary>
		/// True when any select builder in the tree, including nested unions, carries a recursive
		/// query.
		/// </summary>
		public bool ExistsSelectRecursiveQuery => !IsEmpty && FindSelect(q => q is SelectQueryBuilder s && s.RecursiveQuery != null) != null;
		/// <summary>
		/// True only for a recursive query that names a local temporary table; this blocks
		/// recursion in CanApplyRecursion.
		/// </summary>
		public bool ExistsRecursiveQueryLocalTable => !IsEmpty && FindSelect(q => q is SelectQueryBuilder s && s.RecursiveQuery != null && !string.IsNullOrEmpty(s.RecursiveQuery.LocalTemporaryTableName)) != null;
		/// <summary>
		/// Описание запроса для логов.
		/// </summary>
		public override string ShortDescription
		{
			get
			{
				// Joins child descriptions with " UNION " even when All is set, so log text never
				// shows UNION ALL.
				var desriptions = _selects.Select(select => select.ShortDescription);
				return string.Join(" UNION ", desriptions);
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Создает Gateway UNION.
		/// </summary>
		/// <param name="database">Database, использующаяся для запроса.</param>
		public Union(DatabaseGateway database) : base(database) { All = true; }

		/// <summary>
		/// The params array is handed to AddSelectQueries, so each query gets the same duplicate
		/// check and parameter sharing as a single add.
		/// </summary>
		public Union(DatabaseGateway database, bool unionAll, params Query[] unionSubQueruis) : base(database)
		{
			All = unionAll;
			AddSelectQueries(unionSubQueruis);
		}
		#endregion

		/// <summary>
		/// Depth-first search: a child is tested before the contents of a nested union. Returns the
		/// first match, or null when nothing matches or the union is empty.
		/// </summary>
		public Query FindQuery(Func<Query, bool> fn)
		{
			if (IsEmpty)
				return null;
			foreach (var select in _selects)
			{
				if (fn(select))
					return select;
				// A nested union that fails the predicate is still searched, so matches at any
				// depth are found.
				if (select is Union union)
				{
					var q = union.FindQuery(fn);
					if (q != null)
						return q;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first select builder in depth-first order that passes the predicate. A null
		/// predicate returns the first select builder found. Returns null when none exists.
		/// </summary>
		public SelectQueryBuilder FindSelect(Func<Query, bool> fn = null)
		{
			if (IsEmpty)
				return null;
			foreach (var q in _selects)
			{
				if ((q as SelectQueryBuilder) is SelectQueryBuilder select)
				{
					if (fn == null || fn(select))
						return select;
				}
				// A SelectQueryBuilder is never a Union here, so this branch only descends into
				// nested unions.
				if (q is Union union)
				{
					var query = union.FindSelect(fn);
					if (query != null)
						return query;
				}
			}
			return null;
		}

		/// <summary>
		/// Добавляет новый UNION в данный UNION.
		/// </summary>
		/// <returns>Созданный UNION.</returns>
		public Union AddUnion()
		{
			var union = new Union(Database);
			// The duplicate check is skipped because the union was just created and cannot already
			// be in the tree.
			AddSelectQuery(union, false);
			return union;
		}

		/// <summary>
		/// Добавляет запрос на выборку в данный UNION.
		/// </summary>
		/// <returns>Созданный запрос.</returns>
		public SelectQueryBuilder AddSelect(string tableName)
		{
			var select = SelectQueryBuilder.Create(tableName, Database);
			AddSelectQuery(select);
			return select;
		}

		/// <summary>
		/// Добавляет запрос на выборку в данный UNION.
		/// </summary>
		/// <returns>Созданный запрос.</returns>
		public SelectQueryBuilder AddSelect(string tableName, string alias)
		{
			var select = SelectQueryBuilder.Create(tableName, alias, Database, false, false);
			AddSelectQuery(select);
			return select;
		}

		/// <summary>
		/// Добавляет запрос на выборку в данный UNION.
		/// </summary>
		/// <returns>Созданный запрос.</returns>
		public SelectQueryBuilder AddSelect<TEnum>(TEnum tableName) where TEnum : Enum
		{
			// Tables named by enum or parameter group are read WITH NOLOCK. The string overloads
			// above are not.
			return AddSelect(Table(tableName)).WithNoLock();
		}

		/// <summary>
		/// Добавляет запрос на выборку в данный UNION.
		/// </summary>
		/// <returns>Созданный запрос.</returns>
		public SelectQueryBuilder AddSelect(ParameterGroup table)
		{
			return AddSelect(Table(table)).WithNoLock();
		}

		/// <summary>
		/// Добавляет запрос на выборку в данный UNION.
		/// </summary>
		/// <returns>Созданный запрос.</returns>
		public SelectQueryBuilder AddSelect<TEnum>(TEnum tableName, string alias) where TEnum : Enum
		{
			return AddSelect(Table(tableName, alias)).WithNoLock();
		}

		/// <summary>
		/// Добавляет запрос на выборку в данный UNION.
		/// </summary>
		/// <returns>Созданный запрос.</returns>
		public SelectQueryBuilder AddSelect(ParameterGroup table, string alias)
		{
			return AddSelect(Table(table, alias)).WithNoLock();
		}

		/// <summary>
		/// Each query goes through AddSelectQuery. With checkExists, queries already in the tree
		/// are skipped, not added twice.
		/// </summary>
		public void AddSelectQueries(IReadOnlyCollection<Query> queries, bool checkExists = true)
		{
			foreach (var select in queries)
			{
				AddSelectQuery(select, checkExists);
			}
		}

		/// <summary>
		/// Adds a child query that shares this union's parameter list. Adding the union to itself
		/// throws. With checkExists, a query already anywhere in the tree is ignored.
		/// </summary>
		public void AddSelectQuery(Query select, bool checkExists = true)
		{
			if (ReferenceEquals(this, select))
				throw new ArgumentException("'select' equals to 'this'");
			// The duplicate check compares references, so two equal but separate queries are both
			// kept.
			if (checkExists && FindQuery(q => ReferenceEquals(q, select)) != null)
				return;
			// Both contexts must exist before the child is attached to this union as its parent.
			CreateContext();
			select.ParentQuery = this;
			select.CreateContext();
			// The child's parameters are copied into this list first. The child then uses this
			// list, so later child parameters land in the shared list.
			AddParametersFromQuery(select);
			select.Parameters = Parameters;
			_selects.Add(select);
			// A nested union takes the outer All setting when added. GetText applies it again at
			// render time.
			if (select is Union union)
				union.All = All;
		}

		/// <summary>
		/// Удаляет все запросы на выборку из UNION.
		/// </summary>
		public void Clear()
		{
			// The shared parameter list is cleared in place, so children that were removed still
			// hold the same, now empty, list.
			Parameters.Clear();
			_selects.Clear();
		}

		/// <summary>
		/// Recursion is allowed only if some child select is recursive and no recursive child uses
		/// a local temporary table.
		/// </summary>
		protected sealed override bool CanApplyRecursion => base.CanApplyRecursion && ExistsSelectRecursiveQuery && !ExistsRecursiveQueryLocalTable;

		#region Conversion to sql text
		/// <summary>
		/// Возвращает свойства запросов на выборку, объединяемых с помощью UNION, в соответствии с порядком их добавления в UNION.
		/// </summary>
		public override void GetSqlText(StringBuilder builder)
		{
			// Only the SQL Server path creates a context and builds the initialization text. The
			// PostgreSQL and Oracle paths render the children only.
			if (Context == null)
				Context = new QueryContext(this);
			BuildInitializeText(Database, Context);
			// Initialization text collected from the children is moved up to the top context
			// before the child text is written.
			Context.PushInitTextToTopContext();
			GetText(builder, (select, sb) => select.GetSqlText(sb));
			AppendOptions(builder);
		}

		/// <summary>
		/// Возвращает ToString SELECT запросов, объединяемых с помощью UNION, в соответствии с порядком их добавления в UNION.
		/// </summary>
		public override void GetPostgreSqlText(StringBuilder builder)
		{
			GetText(builder, (select, sb) => select.GetPostgreSqlText(sb));
		}

		/// <summary>
		/// Возвращает ToString SELECT запросов, объединяемых с помощью UNION, в соответствии с порядком их добавления в UNION.
		/// </summary>
		public override void GetOracleText(StringBuilder builder)
		{
			GetText(builder, (select, sb) => select.GetOracleText(sb));
		}

		private void GetText(StringBuilder builder, Action<Query, StringBuilder> getSelectText)
		{
			for (int i = 0; i < _selects.Count; i++)
			{
				// The separator goes between children only, so one child gives plain select text
				// and no children give empty text.
				if (i > 0)
				{
					builder.AppendLine();
					builder.AppendLine(All ? " UNION ALL " : " UNION ");
					builder.AppendLine();
				}
				// A nested union is forced to the outer All value on every render, so its own All
				// setting never shows in the output.
				if (_selects[i] is Union unionSrc)
					unionSrc.All = All;
				getSelectText(_selects[i], builder);
			}
		}
		#endregion

		#region IEnumerable members
		public IEnumerator<Query> GetEnumerator() => _selects.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => _selects.GetEnumerator();
		#endregion

		#region ICloneable members
		/// <summary>
		/// A fixed clone passes FixedForCloning to CloneHelper for both the parameters and the
		/// children. The child list is replaced as a whole, so AddSelectQuery is not run again for
		/// the cloned children.
		/// </summary>
		public virtual object Clone()
		{
			return new Union(this.Database)
			{
				All = All,
				CommandTimeout = CommandTimeout,
				Parameters = CloneHelper.Clone(Parameters, FixedForCloning) as List<System.Data.Common.DbParameter>,
				isFixed = FixedForCloning,
				_selects = CloneHelper.Clone(_selects, FixedForCloning) as List<Query>
			};
		}
		#endregion

		#region IFixedForClone members
		public bool FixedForCloning
		{
			get => isFixed;
			set
			{
				// Assigning the same value again does nothing and does not walk the children.
				if (isFixed == value)
					return;
				isFixed = value;
				// The flag spreads to every child that supports it, which includes nested unions.
				_selects?.ForEach(item =>
				{
					if (item is IFixedForClone fixedForClone)
						fixedForClone.FixedForCloning = value;
				});
			}
		}
		#endregion

		#region Override
		public override void BuildInitializeText(DatabaseGateway database, QueryContext context)
		{
			base.BuildInitializeText(database, context);
			if (SuppressInitializeTextBuilding)
				return;
			// Runs after the base, and only when suppression is off, so each child adds its own
			// initialization text to the same context.
			_selects.ForEach(select => select.BuildInitializeText(database, context));
		}

		public override void OnDatabaseChanging(DatabaseGateway database, DatabaseGateway prevDatabase)
		{
			base.OnDatabaseChanging(database, prevDatabase);
			// Changing the database here sets it on every child as well, so all parts of the union
			// render for the same database.
			_selects?.ForEach(select => select.Database = database);
		}
		#endregion
	}
}

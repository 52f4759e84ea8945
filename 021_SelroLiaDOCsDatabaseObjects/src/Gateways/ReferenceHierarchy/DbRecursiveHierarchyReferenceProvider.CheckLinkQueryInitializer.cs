using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy
{
    /// <summary>
    /// Инициализатор нерекурсивного запроса для предварительной проверки зацикливания, полученных новых связей
    /// </summary>
    internal abstract class CheckLinkBaseQueryInitializer :
		BaseNonRecursiveQueryInitializer
	{
		/// <summary>
		/// Base for the dialect-specific query that pre-checks new links for cycles without a
		/// recursive CTE. It walks down from the given parents one level per loop iteration,
		/// collecting pairs into a results temp table, then selects the pairs whose ParentId is one
		/// of the given children.
		/// </summary>
		protected const string Hier = "hier";

		protected internal const string NewParentIdField = "NewParentId";

		protected abstract string FastNonRecursiveQueryTemplateSql { get; }

		protected abstract string ExtraSelectField { get; }

		public virtual ComplexHierarchyReferenceGateway Gateway { get; }

		public virtual DatabaseGateway Database => Gateway.Database;

		protected virtual string QueryName => $"'{Gateway.HierarchyGroup.Caption}' CheckLink NonRecursive Query";

		/// <summary>
		/// Возвращает идентификатор типа структуры
		/// </summary>
		public virtual int StructureTypeId { get; }

		public virtual IReadOnlyCollection<int> Parents { get; }

		public virtual IReadOnlyCollection<int> Children { get; }

		public virtual AnonymousBlockQueryBuilder InnerQuery { get; }

		/// <summary>
		/// Создает экземпляр класса <see cref="CheckLinkBaseQueryInitializer" /> 
		/// Используется для инициализации нерекурсивного запроса на поиск родителей для родителей или детей для детей
		/// </summary>
		/// <param name="gateway"> Экземпляр класса <see cref="ComplexHierarchyReferenceGateway" /> </param>
		private CheckLinkBaseQueryInitializer(ComplexHierarchyReferenceGateway gateway)
		{
			Gateway = gateway ?? throw new ArgumentNullException(nameof(gateway));

			InnerQuery = new AnonymousBlockQueryBuilder(Database, false);
		}

		/// <summary>
		/// Создает экземпляр класса <see cref="CheckLinkBaseQueryInitializer" /> 
		/// Используется для инициализации нерекурсивного запроса на поиск родителей для родителей или детей для детей
		/// </summary>
		/// <param name="gateway"> Экземпляр класса <see cref="ComplexHierarchyReferenceGateway" /> </param>
		/// <param name="parents"> Родители, по которым необходимо запустить рекурсивный запрос, чтобы проверить наличие зацикливания</param>
		/// <param name="children"> Дети, по которым необходимо запустить рекурсивный запрос, чтобы проверить наличие зацикливания</param>
		/// <param name="structureTypeId"> Тип структуры изделия </param>
		public CheckLinkBaseQueryInitializer(
			ComplexHierarchyReferenceGateway gateway,
			IReadOnlyCollection<int> parents,
			IReadOnlyCollection<int> children,
			int structureTypeId) :
				this(gateway)
		{
			// Both collections must be non-empty. An empty IN list would produce invalid or
			// meaningless SQL.
			ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(parents,	nameof(parents));
			ArgumentsValidator.ThrowIfCollectionIsNullOrEmpty(children, nameof(children));

			Parents = parents;
			Children = children;
			StructureTypeId = structureTypeId;
		}

        public override void BuildBlockQueries(NonRecursiveCompositeQueryBuilder query)
        {
            ArgumentsValidator.ThrowIfQueryIsNull(query);

            // The inner block must use the outer query's statement separator, or the concatenated
            // script would be malformed.
            InnerQuery.Separator = query.Separator;

            // The first-level select seeds the results table and must come before the loop block,
            // which reads that table.
            InnerQuery.AddBlockQuery(InternalBuildFirstLevelObjectsQuery(query, Parents, StructureTypeId), true);

            InnerQuery.AddBlockQuery(BuildFastNonRecursiveQuery(query), false);

			// The main query's select is replaced, and the whole inner block is placed before it,
			// so the results table is fully filled before the final select runs.
			query.ReplaceMainQuery(BuildMainQuery(query), query.DatabaseServer == DatabaseServerType.SqlServer);

            query.InsertBlockQueryBefore(query.MainQuery, InnerQuery, false);
        }

        /// <summary>
        /// Строит быстрый нерекурсивный запрос
        /// </summary>
        /// <param name="query"> Экземпляр класса <see cref="NonRecursiveCompositeQueryBuilder" /> </param>
        /// <returns> Возвращает экземпляр класса <see cref="Query" /> </returns>
        protected virtual Query BuildFastNonRecursiveQuery(NonRecursiveCompositeQueryBuilder query)
        {
            var queryNames = query.Names;
            var names = queryNames.First ?? queryNames.CreateQueryBlockNames();
            var database = query.Database;

            var fastQuery = new AnonymousBlockQueryBuilder(database, false, query.Separator);

            var insertQuery = InternalBuildOtherObjectLevelsQuery(query, StructureTypeId);

            // The placeholder indices must match both dialect templates. {3} is the per-iteration
            // insert, and its row count drives the loop.
            string sql = string.Format(FastNonRecursiveQueryTemplateSql,
                /* {0}*/ names.PreviousIterationTempTable,	// Временная таблица, которая содержит объекты для текущей итерации
                /* {1}*/ queryNames.ResultsTempTable,		// Временная таблица с результатами
                /* {2}*/ names.CurrentIterationTempTable,	// Временная таблица, в которую записываются объекты, относящиеся к следующей итерации
                /* {3}*/ insertQuery,						// Вставка объектов следующей итерации в таблицу с объектами для текущей итерации
                /* {4}*/ names.PreviousCountVariable,		// Переменная, в которую записывается количество объектов из текущей итерации
                /* {5}*/ names.FirstIterationTempTable,		// Временная таблица, которая содержит объекты первой итерации
				/* {6}*/ ExtraSelectField); // Перечисление полей объекта родителя

			fastQuery.AddBlockQuery(new RawQuery(database, sql, true), false);

            return fastQuery;
        }

        /// <summary>
        /// Формирует начало рекурсивного запроса
        /// </summary>
        /// <param name="query"> Экземпляр класса <see cref="NonRecursiveCompositeQueryBuilder" /> </param>
        /// <param name="parents"> Родители, по которым необходимо запустить рекурсивный запрос, чтобы проверить наличие зацикливания</param>
        /// <param name="structureTypeId"> Тип структуры изделия </param>
        /// <returns> Экземпляр класса <see cref="Query" /> </returns>
        private Query InternalBuildFirstLevelObjectsQuery(
			NonRecursiveCompositeQueryBuilder query,
			IReadOnlyCollection<int> parents,
			int structureTypeId)
        {
            ArgumentsValidator.ThrowIfQueryIsNull(query);

			var firstLevelQuery = 
				BuildFirstLevelQueryTemplate(query)
					.AddField(string.Empty, SystemFields.ObjectId, NewParentIdField)
					.WithOneOfTerm(Hier, SystemFields.ObjectId, parents.Distinct());

			CheckLinkReader.AddCheckRecursionTerms(Gateway, firstLevelQuery.Where, Hier, structureTypeId);

			return firstLevelQuery;
        }

		private Query InternalBuildOtherObjectLevelsQuery(NonRecursiveCompositeQueryBuilder query, int productStructureId)
		{
            ArgumentsValidator.ThrowIfQueryIsNull(query);

            var queryNames = query.Names;
			var names = queryNames.First ?? queryNames.CreateQueryBlockNames();

			var objLevelQuery = 
				BuildOtherObjectLevelsQueryTemplate(query)
					.AddField(names.PreviousIterationTempTable, NewParentIdField);

			CheckLinkReader.AddCheckRecursionTerms(Gateway, objLevelQuery.Where, Hier, productStructureId);

			return objLevelQuery;
		}

		/// <summary>
		/// Формирует первую часть запроса с объектами первого уровня
		/// </summary>
		/// <returns> Экземпляр класса SelectQueryBuilder </returns>
		private SelectQueryBuilder BuildFirstLevelQueryTemplate(NonRecursiveCompositeQueryBuilder query)
		{
			return SelectQueryBuilder
				.Create(Gateway.HierarchyGroup, Hier, Database)
				.WithNoLock()
				.Distinct(true)
				.AddField(Hier, SystemFields.ObjectId)
				.AddField(Hier, SystemFields.ParentId)
				.IntoTable(query.Names.ResultsTempTable, true, false, false);
		}

		/// <summary>
		/// Формирует вторую часть запроса с объектами последующих уровней
		/// </summary>
		/// <returns> Экземпляр класса SelectQueryBuilder </returns>
		private SelectQueryBuilder BuildOtherObjectLevelsQueryTemplate(
			NonRecursiveCompositeQueryBuilder query)
		{
            var queryNames = query.Names;
			var names = queryNames.First ?? queryNames.CreateQueryBlockNames();

			var selectQueryBuilder = SelectQueryBuilder
				.Create(Gateway.HierarchyGroup, Hier, Database)
				.Distinct(true)
				.WithNoLock()
				.AddField(Hier, SystemFields.ObjectId)
				.AddField(Hier, SystemFields.ParentId);

			// EXCEPT against the results table drops pairs that were already collected. The loop
			// therefore ends on cyclic existing data, because an iteration that adds no new rows
			// has a row count of 0.
			selectQueryBuilder
				.AddExceptQuery(SelectQueryBuilder.Create(queryNames.ResultsTempTable, Database))
				.IntoTable(names.CurrentIterationTempTable, true, false, true);

			// Children of the previous level are found by joining the previous level's ParentId to
			// hier.ObjectId.
			selectQueryBuilder.AddTemporaryTableJoin(names.PreviousIterationTempTable, names.PreviousIterationTempTable).On.AddTerm(
				names.PreviousIterationTempTable,
				SystemFields.ParentId,
				"=",
				Hier,
				SystemFields.ObjectId);

			return selectQueryBuilder;
		}

		/// <summary>
		/// Формирует третью часть запроса
		/// </summary>
		/// <param name="query"> Экземпляр класса <see cref="NonRecursiveCompositeQueryBuilder" /> </param>
		/// <returns> Экземпляр класса SelectQueryBuilder </returns>
		private SelectQueryBuilder BuildMainQuery(NonRecursiveCompositeQueryBuilder query)
		{
			var selectQueryBuilder = SelectQueryBuilder
				.Create(query.Names.ResultsTempTable, Database)
				.WithNoLock()
				.AddField(SystemFields.ObjectId)
				.AddField(SystemFields.ParentId)
				.AddField(Gateway.Field(NewParentIdField));

			// Matches are rows whose ParentId is one of the prospective children. Such a row means
			// the child already lies in the subtree being walked from a new parent, so the new
			// link would close a loop.
			if (Children != null)
				selectQueryBuilder.WithOneOfTerm(SystemFields.ParentId, Children.Distinct());

			return selectQueryBuilder;
		}
	}
}

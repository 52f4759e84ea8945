using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Filters
{
	/// <summary>
	/// Данные об объектах, найденных в процессе рекурсивного поиска.
	/// </summary>
	internal abstract class RecursiveFilterResult
	{
		/// <summary>
		/// Concrete results supply AddJoinForNextLevelObjects; the shared join and query builders
		/// below are static so they can be used without an instance.
		/// </summary>
		protected RecursiveFilterResult()
		{
		}

		/// <summary>
		/// Имя главного временного рекурсивного запроса.
		/// </summary>
		public const string ResultsTempTable = "ResultsTempTable";

		/// <summary>
		/// Присоединяет совокупность иерархических объектов рекурсивного поиска к запросу, отобранному по текущему критерию.
		/// </summary>
		/// <param name="filteredObjectsQuery">Запрос, в котором осуществялется дальнейшая фильтрация.</param>
		/// <param name="nextLevelJoinAlias">Псевдоним соединения для объектов, отобранных в процессе рекурсивного поиска.
		/// Данный псевдоним обязательно используется как <see cref="ISearchFieldsContext.ParentJoinAlias"/> и <see cref="ISearchFieldsContext.ParentHierarchyJoinAlias"/> при выполнении последующего поиска</param>.
		/// <param name="nextLevelHierarchyJoinAlias">Псевдоним соединения для групп иерархических объектов.
		/// Данный псевдоним обязательно используется как <see cref="ISearchFieldsContext.ParentHierarchyJoinAlias"/> при выполнении последующего поиска; в остальных случаях игнорируется.</param>
		/// <param name="objectIdFieldFullName">Полное имя поля, в котором хранится Id объекта, которые принадлежат к текущему "уровню"; если не задан, то по умолчанию <see cref="LevelObject"/>.<see cref="SystemFields.SysKey"/>.</param>
		public abstract void AddJoinForNextLevelObjects(SelectQueryBuilder filteredObjectsQuery, out string nextLevelJoinAlias, out string nextLevelHierarchyJoinAlias, string objectIdFieldFullName = null);

		public ParameterGroup MainGroup { get; set; }

		public string MainGroupAlias { get; set; }

		public ParameterGroup MainGroupHierarchy { get; set; }

		public string MainGroupHierarchyAlias { get; set; }

		/// <summary>
		/// Запрос на сбор объектов, удовлетворяющих критерию.
		/// </summary>
		public SelectQueryBuilder AppropriateObjectsQuery { get; set; }

		/// <summary>
		/// Наборы имен результата поиска.
		/// </summary>
		public TemporaryQueryBlockNames Names { get; set; }

		/// <summary>
		/// "Уровень" иерархических объектов отдаленности, для которых найдены объекты, удовлетворяющие критерию поиска.
		/// </summary>
		public int LevelObject { get; set; }

		/// <summary>
		/// Имя или SQL-код дополнительного источника данных, в котором находятся объекты, удовлетворяющие критерию поиска, для "уровня" <see cref="LevelObject"/>.
		/// </summary>
		/// <remarks>
		/// Данный источник данных обязательно содержит поле, в котором находится Id объекта, удовлетворяющего критерию поиска.
		/// </remarks>
		public string AppropriateObjectsTable { get; set; }

		/// <summary>
		/// Имя или SQL-код дополнительного источника данных, в котором "пройденные" объекты, находящиеся вначале и в середине цепочки иерархии.
		/// </summary>
		/// <remarks>
		/// Данный источник данных обязательно содержит поля <see cref="SelroLia.DOCs.Common.SystemFields.SysParentThisKey"/> и <see cref="SelroLia.DOCs.Common.SystemFields.SysParentGroupKey"/>,
		/// в котором находится Id объекта, удовлетворяющего критерию поиска.
		/// </remarks>
		public string TraversedObjectsTable { get; set; }

		public string DistinctObjectsTable { get; set; }

		public virtual string DistinctFullAppropriateObjectsTable { get; }

		/// <summary>
		/// Запрос на поиск Id объектов, удовлетворяющих всему рекурсивному критерию.
		/// Выполняется лишь при наличии хотя бы одного дополнительного критерия (число P в цепочке объект=&gt;P=&gt;O...=&gt;Q=&gt;R больше 0).
		/// </summary>
		/// <remarks>
		/// После выполнения данного запроса как <see cref="NonRecursiveSearchQuery"/>.<see cref="AnonymousBlockQueryBuilder.QueryName"/> необходимо установить <see cref="TemporaryQueryBlockNames.AppropriateObjectsTempTable"/>.
		/// </remarks>
		public AnonymousBlockQueryBuilder NonRecursiveSearchQuery { get; set; }

		public SelectQueryBuilderJoinsMap FindObjectsQueryMap { get; set; }

		/// <summary>
		/// Контекст поискового механизма, к которому принадлежит данный результат поиска.
		/// </summary>
		public SearchFieldParameterContext Context { get; set; }

		/// <summary>
		/// Псевдоним для поля, в котором хранится Id объекта, удовлетворяющего критерию: "Ref_s_ObjectID" или ключевое поле объекта.
		/// </summary>
		public string AppropriateObjectIdAlias
		{
			// The Id column name depends on whether the pre/post reader query engine is allowed
			// for the current term. If it is not, the object's own key field holds the Id;
			// otherwise the "Ref_s_ObjectID" column does.
			get
			{
				if (!Context.Owner.QueryData.CanUsePrePostReaderQueriesEngineForSpecialCases(Context.Term))
					return SystemFields.SysKey.EnumToString();

				// также возможно действительно необходимо использовать ключ, если данная совокупность используется для SystemFields.SysLinksBack!
				return "Ref_s_ObjectID";
			}
		}

		/// <summary>
		/// Добавляет неиерархический запрос поиска объектов, удовлетворяющих всему рекурсивному критерию.
		/// </summary>
		public void PrepareNonRecursiveSearchQuery(NonRecursiveCompositeQueryBuilder compositeQuery)
		{
			// The block is named after Names.AppropriateObjectsTempTable, so later joins can refer
			// to its result by that name.
			var query = new AnonymousBlockQueryBuilder(compositeQuery.Database, false, false, compositeQuery.Separator, null, null) { QueryName = Names.AppropriateObjectsTempTable }.WithContext();
			// The query is stored before insertion, so callers can reach it through
			// NonRecursiveSearchQuery once it is in the composite query.
			NonRecursiveSearchQuery = query;

			// Добавляем данный запрос после запроса на сбор объектов, удовлетворяющих критерию
			compositeQuery.InsertBlockQueryAfter(AppropriateObjectsQuery, query, false);
		}

		/// <summary>
		/// Добавляет соединения для родительских объектов иерархии.
		/// </summary>
		/// <param name="filteredObjectsQuery">Запрос, в котором осуществляется фильтрация объектов.</param>
		/// <param name="context">Контекст поискового механизма.</param>
		/// <param name="mainGroup">Группа объектов.</param>
		/// <param name="hierarchyGroup">Иерархическая группа.</param>
		/// <param name="currentLevelObjectIdFieldFullName">Имя поля, содержащего идентификатор объекта текущего уровня иерархии.</param>
		/// <param name="parentalJoinAlias">Соединение общего характера с родительской группой объекта.</param>
		/// <param name="parentalHierarchyJoinAlias">Соединение общего характера с родительской иерархической группой объекта.</param>
		public static void AddParentalJoins(SelectQueryBuilder filteredObjectsQuery, SearchFieldParameterContext context, ParameterGroup mainGroup, ParameterGroup hierarchyGroup, string currentLevelObjectIdFieldFullName, out string parentalJoinAlias, out string parentalHierarchyJoinAlias)
		{
			var reader = context.Owner;

			// The alias is built against filteredObjectsQuery, so it stays distinct from aliases
			// already used in that query.
			parentalJoinAlias = AliasBuilder.BuildForGroup(mainGroup, filteredObjectsQuery);
			CommonQueriesBuilder.AddJoinWithReference(
				mainGroup,
				parentalJoinAlias,
				filteredObjectsQuery,
				context,
				null,
				currentLevelObjectIdFieldFullName,
				null,
				true,
				JoinType.Inner);

			// для иерархических групп соединяем их по родительскому объекту
			parentalHierarchyJoinAlias = null;
			// A hierarchy join is added only when a hierarchy group exists and the reader is not
			// in the plain case of parent id 0 with inheritance level 1. In every other case
			// parentalHierarchyJoinAlias stays null.
			if ((hierarchyGroup != null)
				&& ((reader.ComplexHierarchyParentId != 0) || (reader.ComplexHierarchyInheritanceLevel != 1)))
			{
				// The hierarchy group is joined on its own key against the key of the parent group
				// join. That join must already exist, so the reference join above has to run
				// first.
				parentalHierarchyJoinAlias = AliasBuilder.BuildForGroup(hierarchyGroup, filteredObjectsQuery);
				CommonQueriesBuilder.AddJoinWithHierarchyGroup(
					mainGroup,
					parentalHierarchyJoinAlias,
					filteredObjectsQuery,
					context,
					null,
					hierarchyGroup,
					filteredObjectsQuery.Field(parentalJoinAlias, SystemFields.SysKey),
					filteredObjectsQuery.Field(parentalHierarchyJoinAlias, SystemFields.SysKey),
					true,
					false,
					JoinType.RightOuter);
			}
		}

		/// <summary>
		/// Добавляет соединения для дочерних объектов иерархии.
		/// </summary>
		/// <param name="filteredObjectsQuery">Запрос, в котором осуществляется фильтрация объектов.</param>
		/// <param name="context">Контекст поискового механизма.</param>
		/// <param name="mainGroup">Группа объектов.</param>
		/// <param name="hierarchyGroup">Иерархическая группа.</param>
		/// <param name="currentLevelObjectIdFieldFullName">Имя поля, содержащего идентификатор объекта текущего уровня иерархии.</param>
		/// <param name="childJoinAlias">Соединение общего характера с дочерней группой объекта.</param>
		/// <param name="childHierarchyJoinAlias">Соединение общего характера с дочерней иерархической группой объекта.</param>
		public static void AddChildJoins(SelectQueryBuilder filteredObjectsQuery, SearchFieldParameterContext context, ParameterGroup mainGroup, ParameterGroup hierarchyGroup, string currentLevelObjectIdFieldFullName, out string childJoinAlias, out string childHierarchyJoinAlias)
		{
			var reader = context.Owner;
			var hasHierarchyGroup = hierarchyGroup != null;

			// A non-empty digital structure name adds an extra join, and the object Id is then
			// taken from that structure.
			var digitalStructureName = reader.GetDigitalStructureName(mainGroup.Key.Id);

			childJoinAlias = AliasBuilder.BuildForGroup(mainGroup, filteredObjectsQuery);
			// When there is no hierarchy group, childHierarchyJoinAlias is null.
			childHierarchyJoinAlias = hasHierarchyGroup ? AliasBuilder.BuildForGroup(hierarchyGroup, filteredObjectsQuery) : null;

			// связь с родительским объектом константна, в зависимости от типа соединения выбирается нужный вариант
			string outerLinkField;
			if (hasHierarchyGroup)
			{
				// Hierarchy elements are matched to the current level object through their
				// SysParentThisKey field.
				CommonQueriesBuilder.AddJoinWithHierarchyGroup(
					mainGroup,
					childHierarchyJoinAlias,
					filteredObjectsQuery,
					context,
					null,
					hierarchyGroup,
					currentLevelObjectIdFieldFullName,
					filteredObjectsQuery.Field(childHierarchyJoinAlias, SystemFields.SysParentThisKey),
					true,
					false,
					JoinType.Inner);
				outerLinkField = childHierarchyJoinAlias;
			}
			else
			{
				// если нет иерархического справочника, LeftOuterJoin уже не используем, потому что дочерний объект всегда один
				CommonQueriesBuilder.AddJoinWithReference(
					mainGroup,
					childJoinAlias,
					filteredObjectsQuery,
					context,
					null,
					currentLevelObjectIdFieldFullName,
					filteredObjectsQuery.Field(childJoinAlias, SystemFields.SysParentThisKey),
					true,
					JoinType.Inner);
				outerLinkField = childHierarchyJoinAlias;
			}

			// By default, objectIdField is the key of the outer link join chosen above.
			var objectIdField = filteredObjectsQuery.Field(outerLinkField, SystemFields.SysKey);

			if (!String.IsNullOrEmpty(digitalStructureName))
			{
				// The structure is joined to the hierarchy alias if one exists, and to the
				// reference alias otherwise.
				CommonQueriesBuilder.CreateDigitalStructureHierarchyJoin(
					filteredObjectsQuery,
					mainGroup,
					hasHierarchyGroup ? childHierarchyJoinAlias : childJoinAlias, // только для иерархических групп могут быть подстроки в полях иерархии объектов
					context,
					digitalStructureName,
					null,
					null,
					null,
					false,
					false,
					null,
					JoinType.Inner);

				// From here on, objects are matched by the structure's "Ref_s_ObjectID" column
				// instead of the outer link key.
				objectIdField = filteredObjectsQuery.Field(digitalStructureName, "Ref_s_ObjectID");
			}

			// The objects themselves are joined last, through objectIdField. That field may come
			// from the digital structure, so this join must follow the structure join.
			if (hasHierarchyGroup)
			{
				// добавляем соединение для объектов, соответствующих элементам иерархических групп
				CommonQueriesBuilder.AddJoinWithReference(
					mainGroup,
					childJoinAlias,
					filteredObjectsQuery,
					context,
					null,
					objectIdField,
					null,
					true,
					JoinType.Inner);
			}
		}

		/// <summary>
		/// Строит запрос, выполняющий отбор объектов, удовлетворяющих последнему критерию рекурсивного поиска.
		/// </summary>
		/// <param name="context">в контексте которого выполняется.</param>
		/// <param name="recursiveFilterResult">Результат рекурсивного поиска.</param>
		/// <returns>Запрос на отборку записей, удовлетворяющих поисковому критерию.</returns>
		public static SelectQueryBuilder BuildAppropriateObjectsQuery(SearchFieldParameterContext context, RecursiveFilterResult recursiveFilterResult)
		{
			var reader = context.Owner;

			var pathItemsInfo = context.PathItemsInfo;
			var recursiveFilterPathIndex = pathItemsInfo.RecursiveFilterPathIndex;
			// The path index set for the recursive filter picks the group in which the last
			// criterion is evaluated.
			var groupId = pathItemsInfo.PreparedPathItems[recursiveFilterPathIndex];

			var mainGroup = reader.GroupsGateway.GetParameterGroup(groupId, true);

			// tryReverseOperation is true, so the term is negated when the context marks the link
			// operation as negative for all.
			var context2 = CreateGroupTermsArgs(context, mainGroup, null, true);
			// These context keys tell AddGroupTermsCore that it is filtering by a recursive term
			// and which result it fills. They must be set before that call.
			context2.PutToContext(QueryContextKeys.RecursiveFilterPathIndex, recursiveFilterPathIndex);
			context2.PutToContext(QueryContextKeys.RecursiveFilterResult, recursiveFilterResult);

			reader.AddGroupTermsCore(context2);

			return context2.Query;
		}

		/// <summary>
		/// Создает объект с параметрами дополнения запроса на отбору объектов, удовлетворяющих поисковому критерию данного поиска.
		/// </summary>
		/// <param name="context">Контекст поискового запроса.</param>
		/// <param name="mainGroup">Основная группа объектов.</param>
		/// <param name="aliasPrefix">Префикс для псевдонима основной группы объектов. Важен из-за того, что за один запрос <see cref="AddGroupTermsArgs.MainGroupAlias"/> может встречаться неоднократно.
		/// Плюс нельзя допустить совпадение псевдонимов при цикличных вызовах <see cref="BaseReferenceDataReader.AddGroupTermsCore"/>.</param>
		/// <param name="tryReverseOperation">Если он равен <c>true</c> и <see cref="SearchFieldParameterContext.IsNegativeLinkOperationForAll"/> равен <c>true</c>, условие будет обращено.</param>
		/// <returns>Объект с параметрами добавления.</returns>
		public static AddGroupTermsArgs CreateGroupTermsArgs(SearchFieldParameterContext context, ParameterGroup mainGroup, string aliasPrefix = null, bool tryReverseOperation = false)
		{
			var reader = context.Owner;
			var originalQuery = context.Args.MainQuery;

			var groupsGateway = reader.GroupsGateway;

			#region Создаем основное условие поиска

			// A null aliasPrefix concatenates as an empty string, so the alias is then just the
			// reader's group alias.
			var mainGroupAlias = aliasPrefix + reader.Alias(mainGroup);
			// Distinct, because the joins can return the same object more than once.
			var query = SelectQueryBuilder.Create(mainGroup, mainGroupAlias, groupsGateway.Database)
				.Distinct(true)
				.WithNoLock()
				.WithContext<SelectQueryBuilder>()
				.EnableJoinsMapping(mainGroup, mainGroupAlias);

			ParameterGroup hierarchyGroup = null;
			string hierarchyGroupAlias = null, parentObjectIdField;

			CommonQueriesBuilder.AddBasicJoins(query, reader, mainGroup, mainGroupAlias, true, null, out hierarchyGroup, out hierarchyGroupAlias, out parentObjectIdField);

			if (hierarchyGroup != null)
				query.JoinsMapping.SetHierarchyGroup(hierarchyGroup, hierarchyGroupAlias);

			// подзапрос нужен для связи со внешним запросом (GlobalSearch)
			((QueryBuilder) query).ParentQuery = originalQuery;

			// основной терм, по котором происходит поиск
			var groupTermsItem = new TermGroup(TermGroupItemType.Default);
			groupTermsItem.Add(context.Term);
			if (tryReverseOperation)
			{
				if (context.IsNegativeLinkOperationForAll)
				{
					// Only the wrapping group is negated, so the original term object is left
					// unchanged.
					groupTermsItem.Not = true;
				}
			}

			#endregion

			// Group terms are later written into this "ApprObjectsTerms" block, joined with AND to
			// the rest of the WHERE clause.
			var resultTermBlock = query.Where.AddBlock(LogicalOperatorType.And, "ApprObjectsTerms", "");

			// The main group alias is passed on only when a prefix was given; otherwise null is
			// passed.
			return new AddGroupTermsArgs(
				query,
				originalQuery,
				mainGroup,
				groupTermsItem,
				resultTermBlock,
				0,
				0,
				true,
				false,
				false,
				false,
				false,
				JoinType.RightOuter,
				aliasPrefix != null ? mainGroupAlias : null,
				false);
		}
	}
}

/*
 * Builds the search, filter, sorting and count parts of the SQL select that reference-data readers
 * run, and hooks into the reader lifecycle. AddSearchQuery sends the settings filter through
 * AddSearchTerms and BuildSearchQuery, which build a separate search subquery (or reuse the main
 * query) and attach it. Without a filter, it adds main terms and complex-hierarchy level terms
 * directly to the main query. AddSorting turns the settings' order parameters into ORDER BY items
 * and adds a final order on Order or ObjectId. PrepareElseFilter keeps state in ElseGroup,
 * ElseGroupInFilter and ElseItemIndex across calls.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SortOrder = SelroLia.DOCs.Data.Search.SortOrder;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	/// <summary>Базовый класс для всех читателей, возвращающих таблицу значений-ссылок.</summary>
	public abstract partial class BaseReferenceDataReader : PageReader<DynamicDataSet>
	{
		/// <summary>
		/// Limits the query to objects placed in the configured catalog folders, as ObjectId IN
		/// (select ObjectID from CatalogFolderItems where CatalogFolderID is one of the ids).
		/// </summary>
		protected void TryAddCatalogFoldersTerm(SelroLia.DOCs.Database.Select.SelectQueryBuilder query, ParameterGroup mainGroup, bool isSearchQuery = false)
		{
			// When filter terms exist, the main-query call is skipped because BuildSearchQuery
			// calls this again with isSearchQuery set, so the folder term lands in the search
			// query instead.
			if (this.HasFilterTerms(mainGroup) && !isSearchQuery)
				return;

			List<int>? catalogIDs = this.Settings.CatalogFolders;
			if (catalogIDs.IsNullOrEmpty())
				return;

			SelectQueryBuilder join = SelectQueryBuilder.Create(SystemTables.CatalogFolderItems, this.Database)
				.AddField(Fields.CatalogFolderItems.ObjectID)
				.WithOneOfTerm(Fields.CatalogFolderItems.CatalogFolderID, catalogIDs);

			// The folder subquery becomes a one-of term on the main group's ObjectId inside
			// mainGroup's term scope.
			query.WithOneOfTerm(mainGroup, SystemFields.ObjectId, join);
		}
		/// <summary>
		/// A null Filter makes the comparison null &gt; 0, which is false, so only the revision
		/// check can then make this true.
		/// </summary>
		internal bool HasFilterTerms(ParameterGroup mainGroup) => this.Settings.Filter?.Terms.Items.Count > 0 || this.NeedBuildRevisionTerms(mainGroup);

		internal bool NeedBuildRevisionTerms(ParameterGroup mainGroup)
		{
			// All three conditions must hold; revision terms are built only for complex-hierarchy
			// groups.
			return this.HasSelectRevisionTerms && mainGroup.HierarchyType == ParameterGroupHierarchyType.Complex && this.SupportsRevisionSelection;
		}

		protected void AddSearchQuery(SelectQueryBuilder mainQuery, ParameterGroup mainGroup)
		{
			// Stays false on the no-filter path, which makes the condition at the end add main
			// terms.
			bool searchQueryCreated = false;

			//Если есть фильтрующие условия то добавляем их.
			var hasFilterTerms = this.HasFilterTerms(mainGroup);

			string mainRelativeAlias = this.Alias(mainGroup);
			
			if (hasFilterTerms)
			{
				// Narrows the filter's Else group to its next item before search terms are built
				// from the filter.
				this.PrepareElseFilter();

				searchQueryCreated = this.AddSearchTerms(mainQuery, mainGroup);
			}
			else if (this.ComplexHierarchyLevelObjectsType != ComplexHierarchyLevelObjectsType.None)
			{
				// No filter but a level-objects mode: the level term goes straight onto the main
				// query, which serves as both outer and search query, with no search arguments or
				// hierarchy aliases.
				ParameterGroup hierarchyGroup = GroupsGateway.GetHierarchyGroup(mainGroup.Key!.Id, false);
				this.TryAddComplexHierarchyLevelObjectsTerm(null, null, mainQuery, mainQuery, mainGroup, mainRelativeAlias, hierarchyGroup, null, null);
			}

			// Main terms are added when there is no filter, and also when AddSearchTerms reported
			// that it built nothing.
			if (!hasFilterTerms || !searchQueryCreated)
				this.AddMainTerms(mainGroup, mainRelativeAlias, mainQuery, mainQuery.Where, true);
		}

		protected void AddSorting(SelectQueryBuilder mainQuery, ParameterGroup mainGroup, ParameterGroupCollection groups)
		{
			List<OrderParameter>? orderParameters = this.Settings.OrderParameters;
			// Explicit order parameters are ignored while a SelectionContext is set; ranking by
			// selection is used instead further down.
			if (!orderParameters.IsNullOrEmpty() && this.Settings.SelectionContext == null)
			{
				// The main group is added so that groups.Find can resolve order parameters that
				// belong to it.
				if (!groups.Contains(mainGroup))
					groups.Add(mainGroup);

				foreach (var orderParameter in orderParameters)
				{
					ParameterGroup? slaveGroup = null;

					// A positive LinkId means the parameter is reached through a link group; if
					// that link is not among the groups, the parameter is skipped.
					if (orderParameter.LinkId > 0)
					{
						slaveGroup = groups.Find(orderParameter.LinkId);
						if (slaveGroup == null)
							continue;
					}

					ParameterGroup? auxiliaryGroup = groups.Find(orderParameter.GroupId);
					// Parameters reached through a link or from another group can only be sorted
					// on if their table is joined; unresolved cases continue to the next
					// parameter.
					if (slaveGroup != null || auxiliaryGroup != mainGroup)
					{
						if (auxiliaryGroup == null)
							continue;

						Join? join;
						// One-to-many tables are looked up by their alias, other tables by the
						// table name for the slave and auxiliary pair.
						if (slaveGroup == null && auxiliaryGroup.GroupType == ParameterGroupType.TableOneToMany)
						{
							join = mainQuery.GetJoinByAlias(this.Alias(auxiliaryGroup));
						}
						else
						{
							join = mainQuery.GetJoin(this.Table(slaveGroup, auxiliaryGroup));
						}

						// A one-to-one table not yet joined is joined through its master group,
						// when that master is among the groups.
						if (join == null && auxiliaryGroup.GroupType == ParameterGroupType.TableOneToOne)
						{
							var master = groups.Find(auxiliaryGroup.MasterGroupId);
							if (master != null)
								join = this.AddOneToOneTableJoin(slaveGroup, master, mainQuery, auxiliaryGroup);
						}

						if (join == null)
							continue;
					}

					// Only groups with Normal activity status contribute an order item; the
					// null-conditional also drops a group that was not found.
					if (auxiliaryGroup?.ActivityStatus == GroupActivityStatus.Normal)
					{
						if (orderParameter.IsSystem)
						{
							string orderParameterField = this.Field(slaveGroup!, auxiliaryGroup, orderParameter.SystemField);
							mainQuery.AddOrder(orderParameterField, orderParameter.Order);
						}
						else
						{
							var parameter = auxiliaryGroup!.Parameters.Find(orderParameter.ParameterId);
							if (parameter != null)
							{
								// Extended parameters are sorted by the column of their auto-view
								// join, which is added to the query if missing.
								if (parameter is ExtendedParameterInfo parameterEx)
								{
									var join = AutoViewJoinBuilder.GetOrAddAutoViewJoin(slaveGroup!, mainGroup, mainQuery, parameterEx);
									var fieldName = AutoViewFieldNameGenerator.Generate(mainQuery.Database.DatabaseServer, parameterEx);
									mainQuery.AddOrder(Field(join!.Alias, fieldName), orderParameter.Order, -1, parameter);
								}
								else
								{
									mainQuery.AddOrder(slaveGroup!, auxiliaryGroup, parameter, orderParameter.Order);
								}
							}
						}
					}
				}

				// Adds a tie-breaking order on Order for groups that support ordering, else on
				// ObjectId, unless the user's parameters already named that field.
				if (mainGroup.SupportsOrder)
				{
					if (!orderParameters.Any(prop => prop.SystemField == SystemFields.Order))
						mainQuery.AddOrder(mainGroup, SystemFields.Order);
				}
				else
				{
					if (!orderParameters.Any(prop => prop.SystemField == SystemFields.ObjectId))
						mainQuery.AddOrder(mainGroup, SystemFields.ObjectId);
				}
			}

			// Any sorting already present ends here, so the ranking and default order below apply
			// only when nothing above produced an order.
			if (mainQuery.HasSorting)
				return;

			if (this.Settings.SelectionContext != null)
			{
				// LEFT OUTER join to the ranking table on reference id, object id and the escaped
				// context; objects without a ranking row get rank 0 through IsNull and sort after
				// ranked ones, since rank is descending.
				Join join = mainQuery.AddJoin(SystemTables.SelectionObjectsRanking, "sRanking", JoinType.LeftOuter);
				TermBlock block = join.On.AddBlock();
				block.AddTerm("sRanking", Fields.SelectionObjectsRanking.ReferenceID, OperationType.Equal, mainGroup.Key!.Id);
				block.AddTerm("sRanking", Fields.SelectionObjectsRanking.ObjectID, OperationType.Equal, mainGroup, SystemFields.ObjectId);
				block.AddTerm("sRanking", Fields.SelectionObjectsRanking.Context, OperationType.Equal, mainQuery.Escape(this.Settings.SelectionContext));
				string rankField = this.Field(Fields.SelectionObjectsRanking.Rank);
				mainQuery.AddValueField(this.SysFunc.IsNull(this.Field("sRanking", Fields.SelectionObjectsRanking.Rank), 0), rankField)
					.AddOrder(rankField, SortOrder.Descending);
				mainQuery.TryAddJoinMapping(join, "sRanking");
			}

			// Final stable order on Order or ObjectId, after the rank order when a selection
			// context was used.
			mainQuery.AddOrder(mainGroup, mainGroup.SupportsOrder ? SystemFields.Order : SystemFields.ObjectId);
		}

		protected void BuildCountOnlyMode(SelectQueryBuilder query, ParameterGroup mainGroup)
		{
			if (!this.CountOnlyMode)
				return;

			// In count-only mode, table groups count on their Id field rather than on all fields.
			query.SelectMode = SelectMode.CountOnly;
			if (mainGroup.IsTable)
				query.SelectAllField = this.Field(mainGroup, SystemFields.Id);
		}

		protected override DynamicDataSet ReadPage(out int count)
		{
			DynamicDataSet result = base.ReadPage(out count);

			// The HasChildren column is filled from the loaded child-objects cache unless the
			// query already computes it with a subquery; EndChanges then runs whichever path was
			// taken.
			if (!this.HasChildrenCheckIsSubQuery)
				this.FillHasChildrenColumn(result);

			result.EndChanges();
			return result;
		}

		protected override void BeforeCreateReader()
		{
			// Loads the child-objects cache before the reader is created, so it is ready when the
			// page is read.
			this.LoadChildObjectsCache();
		}

		protected sealed override void ReleaseReader()
		{
			// Child-object info is released before the base reader is released.
			this.DisposeChildObjectsInfo();
			base.ReleaseReader();
		}

		/// <summary>
		/// Вызывается при необходимости выполнить действия после построения SQL-запроса.
		/// Например, можно добавить параметры к SQL-запросу, если такое предусмотрено библиотекой базы данных.
		/// </summary>
		/// <param name="query">Построитель SQL-запроса к базе данных.</param>
		/// <param name="mainGroup">Параметры, основные настройки которых включены в формат таблицы значений.</param>
		/// <param name="groups">Параметры, по которым в SQL выполняется присоединение к параметрам основной группы.</param>
		protected virtual void OnBuildSelectQuery(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroupCollection groups)
		{
		}

		protected internal void AddQueryRemarks(SelectQueryBuilder query)
		{
			// Remarks are only built when slow-query tracing is on, so normal runs skip the
			// stack-trace capture.
			if (!DatabaseQueryExecuteLogging.SqlSlowQueriesIsTraceEnabled)
				return;

			var sb = new StringBuilder();

			string filter = this.Settings.Filter?.ToString() ?? string.Empty;
			if (!string.IsNullOrEmpty(filter))
				sb.AppendLine("Filter:").AppendLine(filter).AppendLine();

			// The remark holds the filter text, when there is any, followed by a trimmed stack
			// trace.
			sb.AppendLine("Trimmed stack trace:").AppendLine(GetTrimmedStackTrace()).AppendLine();

			query.QueryRemarks = sb.ToString();
		}

		protected internal static string GetTrimmedStackTrace()
		{
			string stackTrace = Environment.StackTrace;
			// Cuts the trace after the line holding the first AppServerImpl frame. If that frame
			// starts at character 500 and the next newline is at 580, the first 580 characters are
			// kept. Without a match, or when the match is at index 0, the full trace is returned.
			int startIndex = stackTrace.IndexOf("SelroLia.DOCs.Server.Services.AppServerImpl");

			if (startIndex > 0)
			{
				int endIndex = stackTrace.IndexOf(Environment.NewLine, startIndex + 1);

				stackTrace = endIndex > 0
					? stackTrace.Substring(0, endIndex)
					: stackTrace;
			}

			return stackTrace;
		}


		/// <summary> 
		/// Обработка настройки расчетной структуры.
		/// </summary>
		/// <param name="mainGroup">Группа.</param>
		/// <param name="query">Запрос.</param>
		/// <param name="externalDigitalStructureTermGroup">Внешний фильтр.</param>
		protected internal void AddDigitalStructureCte(ParameterGroup mainGroup, SelectQueryBuilder query, TermGroup? externalDigitalStructureTermGroup = null)
		{
			// Configuration settings of the main group are built as digital-structure queries,
			// either as block queries on the composite builder or as legacy queries.
			if (this.CanApplyConfigurationSettings(mainGroup))
			{
				var digitalStructureInit = NonRecursiveQueryInitializersFactory.GetDigitalStructureInitializer(this, mainGroup, externalDigitalStructureTermGroup);
				// The pre/post query engine, whether required by special filter terms or already
				// in use, forces the legacy path.
				bool usePrePostQueriesEngineForDigitalStructure = QueryData.CanUsePrePostReaderQueriesEngineForSpecialCases(Settings.Filter?.Terms)
					|| IsUsingPrePostQueriesEngine();
				if (QueryData.UseNonRecursiveCompositeQuery 
					&& !usePrePostQueriesEngineForDigitalStructure)
				{		
					// The non-recursive composite path requires the query's top parent to be a
					// NonRecursiveCompositeQueryBuilder and throws otherwise.
					var nonRecursiveCompositeQueryBuilder = query.TopParent as NonRecursiveCompositeQueryBuilder
						?? throw new InvalidOperationException(nameof(query.TopParent));

					digitalStructureInit.BuildBlockQueries(nonRecursiveCompositeQueryBuilder);
				}
				else
				{
					digitalStructureInit.BuildLegacyQueries(query, null, false, true, false);
				}
			}

			if (Settings.LinksConfigurationSettings != null)
			{
				// Each entry key is a group id whose linked configuration-settings terms are
				// applied as extra legacy digital-structure queries on the same query.
				foreach (KeyValuePair<int, LoadSettingsFilter> pair in Settings.LinksConfigurationSettings)
				{
					var filter = pair.Value;
					var linkedConfigurationSettingsTerms = filter.ConfigurationSettingsTerms;
					if (!linkedConfigurationSettingsTerms?.Items?.IsNullOrEmpty() == true)
					{
						ParameterGroup? linkGroup = GroupsGateway.GetParameterGroup(pair.Key, true);

						// For a link group, the side opposite the main group is taken: if the main
						// group is the link's master, the slave group is used, otherwise the
						// master. A one-to-many table group is replaced by its master group.
						if (linkGroup?.IsLink == true)
							linkGroup = GroupsGateway.GetParameterGroup(mainGroup.Key!.Id == linkGroup.MasterGroupId ? linkGroup.SlaveGroupId : linkGroup.MasterGroupId, true);
						if (linkGroup?.GroupType == ParameterGroupType.TableOneToMany)
							linkGroup = GroupsGateway.GetMasterGroup(linkGroup);
						if (linkGroup != null)
						{
							NonRecursiveQueryInitializersFactory.GetDigitalStructureInitializer(this, linkGroup, linkedConfigurationSettingsTerms!).
								BuildLegacyQueries(query, null, true, linkGroup.HierarchyType == ParameterGroupHierarchyType.Complex, filter.UseInstanceConfigurationTerms);
						}
					}
				}
			}
		}

		/// <summary> Использовать или нет DigitalStructure. </summary>
		/// <param name="digitalStructureFilter">Использовать только расчетную структуру.</param>
		public void PrepareElseFilter(bool digitalStructureFilter = false)
		{
			// Sets up the Else filter; each call moves the filter's Else group to its next item.
			TermGroup? termGroup = this.Settings.Filter?.Terms;

			// Returns when there is no filter, no term group, or the term group has no items.
			if (termGroup?.Items.IsNullOrEmpty() != false)
				return;

			bool isDigitalStructureFilter = false;

			// проверка - есть группа расчетной структуры
			var foundGroup = termGroup.FindTermGroup(
				(TermGroup x) => x.ItemType == TermGroupItemType.DigitalStructure, true);

			bool hasDigitalStructureTermGroup = foundGroup != null;

			// A digital-structure group with nested term groups counts as a digital-structure
			// filter only when it holds an AND subgroup, which then becomes the group examined.
			if (hasDigitalStructureTermGroup && !foundGroup!.Items.OfType<TermGroup>().TakeList().IsNullOrEmpty())
			{
				termGroup = foundGroup.FindTermGroup(x => x.Operator == LogicalOperator.AND, true);
				isDigitalStructureFilter = termGroup != null;
			}

			// The rest runs only when the filter kind matches the requested mode, so a plain call
			// never processes a digital-structure-only filter and the reverse.
			if (isDigitalStructureFilter != digitalStructureFilter)
				return;

			// Если не только расчетная структура, то фильтр по расчетной структуре не нужно обрабатывать Else-фильтром.
			if (!digitalStructureFilter && hasDigitalStructureTermGroup)
				termGroup = this.Settings.Filter?.Terms.FindTermGroup(x => x.ItemType == TermGroupItemType.Default, true);

			if (termGroup == null)
				return;

			// The first ELSE-operator group found is kept for later calls; afterwards the same
			// instance is reused.
			if (this.ElseGroupInFilter == null && termGroup.Operator == LogicalOperator.ELSE)
				this.ElseGroupInFilter = termGroup;

			if (this.ElseGroupInFilter != null || this.ElseGroup != null)
			{
				// Having a cloned ElseGroup without the filter's Else group is treated as an
				// invalid state.
				if (this.ElseGroupInFilter == null)
					throw new InvalidOperationException(nameof(this.ElseGroupInFilter));

				// The full item list is cloned once, on the first call, before the filter's group
				// is cleared, so later calls still see every item.
				if (this.ElseGroup == null)
					this.ElseGroup = (TermGroup)this.ElseGroupInFilter.Clone(new TermGroup());

				this.ElseGroupInFilter.Items.Clear();
				// Each call narrows the filter's Else group to the single item at ElseItemIndex of
				// the cloned ElseGroup and then advances the index, so repeated calls walk the
				// items one by one. The index is not checked against the item count here, so a
				// call past the last item throws ArgumentOutOfRangeException.
				this.ElseGroupInFilter.Items.Add(this.ElseGroup.Items[this.ElseItemIndex]);
				this.ElseItemIndex++;
			}
		}

		/// <summary> Добавить поиск. </summary>
		/// <param name="mainQuery">Основной запрос к БД.</param>
		/// <param name="mainGroup">Основная группа.</param>
		/// <returns>True если фильтр добавлен.</returns>
		private bool AddSearchTerms(SelectQueryBuilder mainQuery, ParameterGroup mainGroup)
		{
			// Search arguments key the search on the main group's alias and its Id field.
			var searchQueryArgs = new BuildSearchQueryArgs()
			{
				MainGroup = mainGroup, 
				Filter = this.Settings.Filter,
				MainQuery = mainQuery,
				KeyTableName = Alias(mainGroup),
				KeyField = Field(SystemFields.Id),
			};

			// For complex hierarchies outside level-objects mode, the hierarchy group alias is
			// passed on, and hierarchy primary keys are used only if the main query already joins
			// that alias.
			if (mainGroup.HierarchyType == ParameterGroupHierarchyType.Complex
				&& ComplexHierarchyLevelObjectsType == ComplexHierarchyLevelObjectsType.None)
			{
				ParameterGroup? valueGroup = GroupsGateway.GetHierarchyGroup(mainGroup.Key!.Id, false);
				string valueGroupAlias = this.Alias(valueGroup);
				searchQueryArgs.HierarchyGroupAlias = valueGroupAlias;
				searchQueryArgs.UseHierarchyPrimaryKeys = mainQuery.GetJoinByAlias(valueGroupAlias) != null;
			}

			var searchResult = BuildSearchQuery(searchQueryArgs);

			if (!searchResult.Success)
				return false;

			var searchQuery = searchResult.SearchQuery!;

			// When the main query was reused as the search query, its terms are already in place
			// and nothing needs attaching.
			if (mainQuery != searchQuery)
				AttachSearchQuery(mainGroup, mainQuery, searchQuery, searchQueryArgs, searchResult);

			return true;
		}

		/// <summary>
		/// Builds the search query from the filter and returns it with flags that tell the caller
		/// whether a new query was created and whether terms were built.
		/// </summary>
		internal virtual BuildSearchQueryResult BuildSearchQuery(BuildSearchQueryArgs searchQueryArgs)
		{
			var buildSearchResult = new BuildSearchQueryResult();

			ParameterGroup mainGroup = searchQueryArgs.MainGroup;
			SelectQueryBuilder? mainQuery = searchQueryArgs.MainQuery;
			bool searchByLink = searchQueryArgs.LinkSearchQuery;

			LoadSettingsFilter filter = searchQueryArgs.Filter;
			string mainAlias = Alias(mainGroup);

			bool hasRecursiveSearchField = RecursiveSearchExtensions.HasAnyRecursiveSearchField(filter.Terms);
			
			filter.Terms.HasAnyComplexHierarchySearchField(GroupsGateway);

			filter.Terms!.FindTermGroup(
				(TermGroup termGroup) => termGroup.ItemType == TermGroupItemType.DigitalStructure, true);

			Aliases.AddConstantAlias(mainAlias);

			bool createdSearchQuery;
			// A simple indexed term lets the main query carry the search itself, so no subquery is
			// created.
			if (ContainsSimpleIndexedTermInFilter(mainGroup, filter))
			{
				createdSearchQuery = false;
				buildSearchResult.SearchQuery = searchQueryArgs.MainQuery;
			}
			else
			{
				createdSearchQuery = true;
				buildSearchResult.HasCreatedSearchQuery = createdSearchQuery;
				var computermLevelObjectsType = GetComplexHierarchyLevelObjectsCoreType();
				bool isComplexHierarchyLevelObjectsQuery = computermLevelObjectsType != ComplexHierarchyLevelObjectsType.None;

				// The name combines the reader type and level mode, for example a reader type
				// XReader in Root mode gives XReader[Root]::SearchQuery.
				string queryName =
					$"{GetType().Name}{(isComplexHierarchyLevelObjectsQuery ? $"[{computermLevelObjectsType}]" : string.Empty)}::SearchQuery";

				var searchQuery = SelectQueryBuilder.Create(mainGroup, mainAlias, Database)
					.SetQueryName(queryName)
					.WithNoLock()
					.WithContext()
					.UnionAll(false)
					.EnableJoinsMapping(mainGroup, mainAlias);

				buildSearchResult.SearchQuery = searchQuery;
				searchQuery.ParentQuery = searchQueryArgs.MainQuery!;
				// The named block uses the filter's top-level operator and is looked up again by
				// name further down.
				searchQuery.Where.AddBlock((LogicalOperatorType)filter.Terms.Operator, "MainTermBlock");
			}

			AddParentIdsOneOfTerm(buildSearchResult.SearchQuery!, mainGroup, mainAlias, false);

			TryAddCatalogFoldersTerm(buildSearchResult.SearchQuery!, mainGroup, true);

			OnAddingQueryTerms(buildSearchResult.SearchQuery!, mainGroup, GetAdditionalGroups(out var externalLinkParameters), true);

			// Access filter tables are used when the main query is reused, or when the access
			// check is not done in the main query.
			bool useAccessFilterTables = !createdSearchQuery || !AccessGateway.AccessCheckInMainQuery;
			this.AddTerms(mainGroup, mainAlias, searchQueryArgs.RootQuery ?? searchQueryArgs.MainQuery!,
				buildSearchResult.SearchQuery!.Where, false, useAccessFilterTables, buildSearchResult.SearchQuery);

			if (filter.SourceGroupId > 0)
			{
				// An empty source-object list is replaced with a one-element list so the join's
				// one-of term always has a value.
				if (filter.SourceObjects.IsNullOrEmpty())
					filter.SourceObjects = new List<int>(1) { 0 };

				var sourceGroup = GroupsGateway.GetParameterGroup(filter.SourceGroupId, true)!;
				var sourceGroupAlias = AliasBuilder.BuildForFilterSourceGroup(this.Alias(sourceGroup));
				var srcGroupJoin = buildSearchResult.SearchQuery!.AddJoin(sourceGroup, sourceGroupAlias, JoinType.LeftOuter);
				srcGroupJoin.On.AddOneOfTerm(sourceGroupAlias, SystemFields.ObjectId, filter.SourceObjects);
				buildSearchResult.SearchQuery!.TryAddJoinMapping(srcGroupJoin, sourceGroup);
				this.AddTerms(sourceGroup, sourceGroupAlias, searchQueryArgs.RootQuery ?? searchQueryArgs.MainQuery!,
					buildSearchResult.SearchQuery!.Where);
			}

			// Marked fixed for cloning before group terms are added.
			buildSearchResult.SearchQuery.FixedForCloning = true;
			
			// The reused main query has no MainTermBlock yet, so one is added here in that case.
			TermBlock? mainTermBlock = buildSearchResult.SearchQuery!.Where.Find("MainTermBlock") as TermBlock
				?? buildSearchResult.SearchQuery!.Where.AddBlock((LogicalOperatorType)filter.Terms.Operator, "MainTermBlock");

			ParameterGroup? hierarchyGroup = null;
			string? hierarchyGroupAlias = null;
			string? hierarchyRelativeAlias = null;

			//use levelMode	- LevelObjects имеет отдельную обработку
			if (createdSearchQuery 
				&& !(AllowLevelObjectsQuery && this.ComplexHierarchyLevelObjectsType == ComplexHierarchyLevelObjectsType.Root))
			{
				CommonQueriesBuilder.AddBasicJoins(buildSearchResult.SearchQuery!, this,
					mainGroup, mainAlias, true, null, out hierarchyGroup, out hierarchyGroupAlias, out hierarchyRelativeAlias);
			}
			else
			{
				hierarchyGroup = GroupsGateway.GetHierarchyGroup(mainGroup.Key!.Id);
			}

			this.TryAddComplexHierarchyLevelObjectsTerm(searchQueryArgs, buildSearchResult, mainQuery!, buildSearchResult.SearchQuery!,
				mainGroup, mainAlias, hierarchyGroup,
				hierarchyGroupAlias, hierarchyRelativeAlias);

			var addGroupTermsArgs = new AddGroupTermsArgs(buildSearchResult.SearchQuery!, mainQuery!, mainGroup,
				filter.Terms, mainTermBlock, 0, 0, !hasRecursiveSearchField, true,
				true, searchByLink, false,
				JoinType.LeftOuter, null);

			this.AddGroupTerms(addGroupTermsArgs);

			// Always-false terms are pruned from the parent block unless the whole block is itself
			// always false.
			if (!addGroupTermsArgs.ParentBlock!.IsAlwaysFalse)
				addGroupTermsArgs.ParentBlock.RemoveAlwaysFalseTerms();

			var lastSearchQuery = buildSearchResult.SearchQuery!;
			// AddGroupTerms can replace the query, and the result then returns the replacement.
			if (lastSearchQuery != addGroupTermsArgs.Query)
				buildSearchResult.SearchQuery = addGroupTermsArgs.Query!;

			buildSearchResult.UseHierarchyPrimaryKeys = false;

			this.TryRelinkPrimaryKey(mainQuery, mainGroup, searchQueryArgs, buildSearchResult);

			// The query from before group terms were added must select at least one field, or an
			// exception is thrown.
			if (lastSearchQuery.FieldCount == 0)
				throw new InvalidOperationException("FieldCount");

			// Success is the negation of TermsAdded; when it is false, AddSearchTerms returns
			// false and AddSearchQuery adds the main terms itself.
			buildSearchResult.Success = !addGroupTermsArgs.TermsAdded;

			return buildSearchResult;
		}
	}
}

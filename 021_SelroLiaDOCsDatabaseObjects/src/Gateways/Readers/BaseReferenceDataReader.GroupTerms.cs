/*
 * Turns a search filter's tree of terms into nested WHERE blocks of a select query, and applies
 * grouping, ordering and quantity search rules by wrapping the query in an outer query limited by
 * a row number. AddGroupTermsCore walks each term group item and handles it by kind. Nested groups
 * recurse one level deeper and carry the caller's negation. Subquery terms become a term against a
 * separately built search query. Plain search terms are resolved to parameter info and written by
 * FillTermBlock, with special paths for recursive fields, ItemIn, IsClass, null parent and
 * extended parameters. The extended-parameter helpers add an EXISTS check that the parameter
 * applies to the object's class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using static SelroLia.DOCs.Data.ExtendedParameters.Fields;
using ExtendedParameters = SelroLia.DOCs.Data.ExtendedParameters.Fields.ExtendedParameters;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Data.Search.Rules;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Update;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Filters;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	public abstract partial class BaseReferenceDataReader : PageReader<DynamicDataSet>
	{
		/// <summary>
		/// Applies search rules to args.Query. It first settles whether the query is DISTINCT and
		/// returns early when there is no term group, no rules, or a total quantity of zero.
		/// Otherwise it adds a RowNumber column and replaces args.Query with an outer query that
		/// keeps only rows whose RowNumber is at most the summed quantity.
		/// </summary>
		private void AddSearchRules(AddGroupTermsArgs args)
		{
			var searchTerms = args.Terms;
			var isSelectRevisionTerms = args.IsSelectRevisionTerms;
			// This flag is true when revision terms are selected or when args is not a digital
			// structure filter. It both picks which half of the term tree is kept and controls
			// DISTINCT.
			var isDigitalStructureFilter = isSelectRevisionTerms || !args.IsDigitalStructureFilter;
			var digitalStructureName = GetDigitalStructureName(args.MainGroup.Key.Id);
			// When a digital structure name exists, the term tree is narrowed. With the flag set,
			// only groups that are not digital structure groups are kept; otherwise only digital
			// structure groups are kept.
			if(!isSelectRevisionTerms && !String.IsNullOrEmpty(digitalStructureName))
			{
				if(isDigitalStructureFilter)
				{
					searchTerms = searchTerms.FindTermGroup(x => x.ItemType != TermGroupItemType.DigitalStructure);
				}
				else
				{
					searchTerms = searchTerms.FindTermGroup(x => x.ItemType == TermGroupItemType.DigitalStructure);
				}
			}

			var searchQuery = args.Query;

			// Evaluates the predicate and turns DISTINCT on only when both the flag and the
			// predicate are true. On every other path it passes false. It returns the predicate so
			// the caller can stop early.
			bool AddDistinct(Func<bool> func, bool isNotDigitalStructureFilter, SelectQueryBuilder query)
			{
				var result = func();

				query.Distinct(isNotDigitalStructureFilter & result);

				return result;
			}

			if(AddDistinct(() => searchTerms == null, isDigitalStructureFilter, searchQuery)) return;

			ArgumentsValidator.ThrowIfTermGroupIsNull(searchTerms);
			// For an OR group only the first item's search rules are used, so such a group needs
			// at least one item.
			var searchRulesSource = (searchTerms.Operator == LogicalOperator.OR
				? searchTerms.Items[0]
				: searchTerms).SearchRules;

			if(AddDistinct(searchRulesSource.IsNullOrEmpty, isDigitalStructureFilter, searchQuery)) return;

			var totalQuantity = 0;

			var groupingSearchRules = new List<string>(searchRulesSource.Count);
			var orderingSearchRuleInfos = new List<(string Alias, string SortOrder)>(searchRulesSource.Count);

			foreach(var sourceSearchRule in searchRulesSource)
			{
				if(sourceSearchRule is QuantitySearchRule quantitySearchRule)
				{
					// Quantities from every QuantitySearchRule are summed. For example, rules of 3
					// and 2 give a limit of 5.
					totalQuantity += quantitySearchRule.GetValue();
					continue;
				}

				// Any rule that is not a quantity rule must be field based; anything else throws.
				if(sourceSearchRule is not IBySearchFieldSearchRule bySearchFieldSearchRule) throw new InvalidOperationException("searchRule");

				var context = new SearchFieldParameterContext(this, args)
				{
					Field = bySearchFieldSearchRule.GetValue(),
					SearchFieldResult = new(),
				};

				// Resolves the rule's field to a parameter name and adds the joins along its path
				// to the query, so the name can be used in grouping and ordering.
				PrepareParameterInfo(context);
				BuildJoinsOfPathToParameter(context, false);
				var parameterName = context.SearchFieldResult.ParameterName;

				if(sourceSearchRule is GroupingSearchRule)
				{
					groupingSearchRules.Add(parameterName);
					continue;
				}

				if(sourceSearchRule is OrderingSearchRule orderingSearchRule)
					orderingSearchRuleInfos.Add((parameterName, SortOrderHelper.GetText(orderingSearchRule.SortOrder)));
			}

			// A total of zero means no limit, so nothing is grouped or wrapped.
			if(AddDistinct(() => totalQuantity == 0, isDigitalStructureFilter, searchQuery)) return;

			// The aliases are captured before RowNumber is added, so the outer query exposes only
			// the original columns.
			var queryFields = searchQuery.Fields.Select(x => x.Alias).TakeReadOnlyCollection();

			// With no ordering rule, rows are ordered by the User system field with an empty sort
			// order.
			if(orderingSearchRuleInfos.IsEmpty())
				orderingSearchRuleInfos.Add((Field(searchQuery.TableAlias, SystemFields.User), string.Empty));

			orderingSearchRuleInfos.ForEach(x => searchQuery.AddGroup(x.Alias));
			groupingSearchRules.ForEach(x => searchQuery.AddGroup(x));

			// The RowNumber expression orders by each "alias sortOrder" pair and also receives the
			// grouping parameter names.
			searchQuery.AddValueField(
				SysFunc.RowNumber(orderingSearchRuleInfos.Select(x => $"{x.Alias} {x.SortOrder}"), groupingSearchRules),
				"RowNumber",
				false);

			// Wraps the built query as a derived table under its select alias and keeps rows with
			// RowNumber <= totalQuantity. Callers then see the wrapped query in args.Query.
			args.Query = SelectQueryBuilder.Create(searchQuery, searchQuery.SelectAlias, Database, false)
				.AddFields(queryFields)
				.WithTerm(
					"RowNumber",
					OperationType.LessThanOrEqual,
					totalQuantity);
		}

		/// <summary>
		/// Recursively writes one term group into term blocks of args.Query. Negation is pushed
		/// down to the leaves and whole-group handling is delegated per item kind. args.Query is
		/// restored before each item because branches can replace it.
		/// </summary>
		internal void AddGroupTermsCore(AddGroupTermsArgs args)
		{
			// Reads and resets SkipTerm, so a set flag causes exactly one skip.
			bool NeedSkipTerm(SearchFieldParameterContext parameterContext)
			{
				if(!parameterContext.SkipTerm) return false;

				parameterContext.SkipTerm = false;
				return true;
			}

			var parentBlock = args.ParentBlock ?? throw new InvalidOperationException(nameof(AddGroupTermsArgs.ParentBlock));

			var block = parentBlock;

			var termsLevel = args.TermsLevel;

			var group = args.MainGroup;
			var groupId = group.Key.Id;

			var terms = args.Terms;
			var operatorType = (LogicalOperatorType)terms.Operator;

			var not = args.Not;

			// XOR of the group's own NOT and the inherited NOT. For example, true and true give
			// false, so a double negation cancels.
			var prepareNot = PrepareNot(terms.Not, not);

			// Every leaf later gets the negation applied directly, so by De Morgan's law the
			// operator joining the items must flip.
			if(prepareNot)
			{
				// инвертируем оператор И/ИЛИ
				switch(operatorType)
				{
					case LogicalOperatorType.And:
						operatorType = LogicalOperatorType.Or;
						break;
					case LogicalOperatorType.Or:
						operatorType = LogicalOperatorType.And;
						break;
				}
			}

			// A group gets its own block, named by query, level and term index. An existing block
			// with that name is reused so repeated calls do not add duplicates.
			if(terms.IsGroup)
			{
				// At nested levels the block named for the previous level and the same index is
				// looked up, and the new block is placed under it when found.
				if(termsLevel > 0)
				{
					var parentLevelBlockName = GetGroupTermBlockName(args.Query, termsLevel - 1, args.TermIndex);
					if(parentBlock.Find(parentLevelBlockName) is TermBlock parentLevelBlock) parentBlock = parentLevelBlock;
				}

				var groupTermBlockName = GetGroupTermBlockName(args.Query, termsLevel, args.TermIndex);
				if(parentBlock.Find(groupTermBlockName) is TermBlock groupTermBlock)
				{
					block = groupTermBlock;
				}
				else
				{
					block = parentBlock.AddBlock(operatorType, groupTermBlockName);
				}
			}

			// Saved because branches below may set args.Query; it is restored at the start of
			// every iteration.
			var argsQuery = args.Query;

			var index = -1;
			foreach(var termGroupItem in terms.Items)
			{
				index++;

				args.Query = argsQuery;
				var innerBlock = block;
				if(termGroupItem.IsGroup && termGroupItem is TermGroup innerTermGroup)
				{
					// Digital structure groups are skipped unless this call is building a digital
					// structure filter.
					if(!args.IsDigitalStructureFilter && innerTermGroup.ItemType == TermGroupItemType.DigitalStructure) continue;

					var innerArgs = AddGroupTermsArgs.MakeFrom(args, innerTermGroup, innerBlock, args.TermsLevel + 1, index);
					innerArgs.Not = prepareNot;

					// Outside an order-by action the group is first offered to the CTE builder; if
					// that succeeds, no inline terms are added.
					if(!args.IsInContext(QueryContextKeys.IsOrderByAction) && TryBuildTermGroupItemAsCte(null, innerArgs)) continue;

					AddGroupTermsCore(innerArgs);
					// The inner call's context and TermsAdded flag are copied back to the outer
					// arguments.
					innerArgs.CopyContext(args);
					args.TermsAdded = innerArgs.TermsAdded;
					continue;
				}

				if(termGroupItem.IsSubquery)
				{
					var subqueryTerm = (SubqueryTerm)termGroupItem;

					var buildArgs = new BuildSearchQueryArgs
					{
						MainGroup = group,
						Filter = subqueryTerm.Filter,
						MainQuery = args.Query,
						LinkSearchQuery = args.IsLinkSearchQuery,
						UseHierarchyPrimaryKeys = false,
						KeyTableName = Alias(group),
						KeyField = Field(SystemFields.Id),
					};

					// Builds a full search query for the subquery filter, keyed on the group's Id.
					// If the build fails, nothing is added and TermsAdded is left unchanged.
					var buildResult = BuildSearchQuery(buildArgs);

					if(buildResult.Success)
					{
						TopOptimizeQuery(buildResult.SearchQuery, subqueryTerm.Filter);

						innerBlock
							.AddOneOfTerm(buildResult.RelinkTableAlias ?? Alias(group), SystemFields.Id, buildResult.SearchQuery);

						args.TermsAdded = false;
					}

					continue;
				}

				var searchTerm = (SearchTerm)termGroupItem;

				// The first operand must be a SearchField; otherwise a NotSupportedException
				// naming its type is thrown.
				if(searchTerm.First is not SearchField firstField) throw new NotSupportedException(searchTerm.First?.GetType().Name);

				// Full-text operations are rewritten by the session's converter. firstField is
				// read again because the converted term carries its own first operand.
				if(IsFullTextSearchOperation(searchTerm.Operation))
				{
					searchTerm = SessionContext.GetFullTextSearchTermConverter().Convert(searchTerm);
					firstField = (SearchField)searchTerm.First;
				}

				var context = new SearchFieldParameterContext(this, args)
				{
					Term = searchTerm,

					IsLinkSearchQuery = args.IsLinkSearchQuery,

					Not = PrepareNot(searchTerm.Not, prepareNot),
				};

				var secondOperand = context.SecondAsValueOperand;
				var secondField = context.SecondAsSearchField;

				var secondIsValue = secondOperand != null;
				// The second operand counts as recursive when it is a SearchField but not a
				// ColumnSearchField.
				var secondIsFieldRecursive = secondField != null && secondField is not ColumnSearchField;

				// Resolves the first operand, which may add joins and may set SkipTerm; that flag
				// is checked right after.
				var firstParameterInfo = AddSearchFieldParameter(context);

				if(NeedSkipTerm(context)) continue;

				firstParameterInfo.Alias = Aliases.TryRemapAlias(firstParameterInfo.Alias);

				args.TermsAdded = false;

				SearchFieldResult secondParameterInfo = null;

				var firstIsRecursive = firstField is RecursiveSearchField;
				var avoidFilterRecursion = args.AvoidFilterRecursion;

				// Holds -1 when the context has no recursive filter path item id.
				var recursiveFilterPathItemId = args.IsInContext(QueryContextKeys.RecursiveFilterPathItemId)
					? (int)args.GetFromContext(QueryContextKeys.RecursiveFilterPathItemId)
					: -1;
				var secondArgs = args;
				if(secondIsFieldRecursive && (!firstIsRecursive || avoidFilterRecursion))
				{ // если сравниваемый параметр рекурсивный, то его нужно обработать еще раз(подзапрос), т.к. рекурсивное поле нельзя так сравнить
					if(secondField.IsAnyOfRecursiveTypes())
					{
						throw new InvalidOperationException(Texts.RecursiveFieldsAsSecondOperandError);
					}

					// When the first field is recursive, recursion is being avoided and the path
					// item id is not 0, the second operand is resolved in its own subquery. That
					// subquery is attached to the outer query through EXISTS, and the context is
					// redirected so the filter term lands in the new block.
					if(firstIsRecursive && avoidFilterRecursion
							&& recursiveFilterPathItemId != 0)
					{
						var recursiveFilterGroup = GroupsGateway.GetParameterGroup(secondField.PathToParameter[0], true);

						var newAlias = AliasBuilder.BuildForSubQuery(String.Empty);

						var newArgs = Filters.RecursiveFilterResult.CreateGroupTermsArgs(context, recursiveFilterGroup, newAlias);

						var innerQuery = newArgs.Query
							.AddValueField(1, string.Empty, true);

						argsQuery.Where.AddOneOfExistsTerm(innerQuery);
						context.FilterTermTargetTermBlock = newArgs.ParentBlock;
						context.AvoidAddingFilterTermToSearchQuery = true; // у рекурсивных фильтров будут свои правила

						secondArgs = newArgs;
					}

					var secondContext = new SearchFieldParameterContext(this, secondArgs)
					{
						Term = searchTerm,
						Field = secondField,
					};

					secondParameterInfo = AddSearchFieldParameter(secondContext, true);
				}

				if(searchTerm.Operation == OperationType.ItemIn)
				{
					if(context.IsOptimizedByLink)
					{
						// ItemIn не нужен, т.к. в линке присутствует только 2 записи для указанной ГО, а значит идет фильтр на уровень ГО
						// ItemIn сработает для любого объекта, что содержит в дочерних элементах ГО, участвующую в фильтре, поэтому заменяем на обычное сравнение

						searchTerm.Operation = OperationType.NotEqual;
					}
					else
					{
						// Builds a correlated NOT EXISTS subquery over the parameter's group,
						// joined on the field's system column, and moves later terms into that
						// subquery's WHERE clause.
						var innerAlias = Alias(firstParameterInfo.Group);
						var innerParameterName = Field(firstField.SystemField);

						var innerQuery = SelectQueryBuilder.Create(firstParameterInfo.Group, innerAlias, Database)
							.AddValueField(1, string.Empty, false)
							.WithNoLock()
							.UnionAll(false)
							.WithTerm(firstParameterInfo.Alias, innerParameterName, OperationType.Equal, innerAlias, innerParameterName);

						innerBlock.AddOneOfNotExistsTerm(innerQuery);

						// Uses TermIndex + 1 so the new block name differs from the current
						// group's block name.
						var innerBlockName = GetGroupTermBlockName(args.Query, args.TermsLevel, args.TermIndex + 1);
						innerBlock = innerQuery.Where.AddBlock((LogicalOperatorType)args.Terms.Operator, innerBlockName);

						// Rewrites the parameter name from the outer alias to the subquery alias,
						// so the term compares the subquery's row; the operation then becomes
						// Equal.
						firstParameterInfo.ParameterName = firstParameterInfo.ParameterName.Replace(Database.Naming.GetAlias(firstParameterInfo.Alias), innerAlias);
						firstParameterInfo.Alias = innerAlias;

						searchTerm.Operation = OperationType.Equal;
					}
				}

				// For IsClass with a value on an ordinary group, the table's ClassID is restricted
				// to the group's classes in a nested block. A group with no classes adds nothing.
				if(searchTerm.Operation == OperationType.IsClass && secondIsValue && !firstParameterInfo.Group.IsObjectsList && !firstParameterInfo.Group.IsTable)
				{
					var classesGateway = new ClassesGateway(this);
					var groupClasses = classesGateway.GetGroupClasses(firstParameterInfo.Group.Key.Guid);

					if(groupClasses.Count > 0)
					{
						var classBlock = innerBlock.AddBlock();
						classBlock.AddOneOfTerm(argsQuery.TableAlias, SystemFields.ClassID, groupClasses);
						innerBlock = classBlock;
					}
				}

				if(context.FilterByHierarchyTable) BuildFilterLinkedObjects(args, context);

				// The current group is resolved once and cached on the context. The main group is
				// reused when the ids match, and a missing group throws.
				var currentGroup = context.CurrentGroup
					??= context.CurrentGroupId != groupId
						? GroupsGateway.GetParameterGroup(context.CurrentGroupId, false, false, true)
						: group;

				if (currentGroup == null)
				{
					throw new InvalidOperationException(
						string.Format(Texts.GroupNotFoundFormat, context.CurrentGroupId));

				}

				var recursiveSearchType = firstParameterInfo.RecursiveSearchType;

				// AllParents and AllChildren filters are written into the group block, not
				// innerBlock. Any appendix terms are OR-ed in first and then cleared, and SkipTerm
				// stops the normal term path below.
				if(!avoidFilterRecursion && (recursiveSearchType is RecursiveSearchType.AllParents or RecursiveSearchType.AllChildren))
				{
					var rootBlock = block;
					if(!context.AppendixTerms.IsNullOrEmpty())
					{
						rootBlock = rootBlock.AddBlock(LogicalOperatorType.Or);
						rootBlock.Add(context.AppendixTerms.Select(x => x).ToArray());
						context.FilterTermTargetTermBlock = null;
						context.AppendixTerms.Clear(); // если добавляли условия к родительскому фильтру, то их обработали
					}

					// The pre/post reader query engine is chosen when the group at the recursive
					// filter's path index has no hierarchy.
					var usePrePostReaderQueriesEngine = context.PathItemsInfo.PreparedParameterGroups[context.PathItemsInfo.RecursiveFilterPathIndex].HierarchyType == ParameterGroupHierarchyType.None;

					var useCompositeFilterQuery = (usePrePostReaderQueriesEngine && QueryData.UseNonRecursiveCompositeQuery) ||
						QueryData.CanUsePrePostReaderQueriesEngineForSpecialCases(context.Term);

					if(recursiveSearchType == RecursiveSearchType.AllParents)
					{
						AddAllParentsFilterTerms(context, rootBlock,
							useCompositeFilterQuery, usePrePostReaderQueriesEngine);
					}
					else
					{
						AddAllChildrenFilterTerms(context, rootBlock,
							useCompositeFilterQuery, usePrePostReaderQueriesEngine);
					}
					context.SkipTerm = true; // уже обработан фильтр
				}
				else if(firstField.IsSystem && firstField.SystemField == SystemFields.ParentID && secondIsValue
					&& (searchTerm.Operation is OperationType.Is or OperationType.IsNot)
						)
				{
					if(secondOperand.Value == null && currentGroup.HierarchyType == ParameterGroupHierarchyType.Simple)
					{ // если значение фильтра для родителя равно null, значит нужны объекты корневого уровня, т.е. у которых родитель пуст или сами родители
						// For example, "ParentID Is null" on a simple hierarchy becomes "ParentID
						// Equal 0", and "IsNot null" becomes "NotEqual 0".
						secondOperand.Value = (DynamicData)0;
						searchTerm.Operation = searchTerm.Operation == OperationType.Is
							? OperationType.Equal
							: OperationType.NotEqual;
					}
				}

				if(NeedSkipTerm(context))
				{
					continue;
				}

				if(firstParameterInfo.ExtendedParameterNames is null
					|| firstParameterInfo.IsExtendedParameter && secondParameterInfo?.IsExtendedParameter == true)
				{
					// Если нет группового параметра для расширенного параметра,
					// или оба операнда являются расширенными параметрами,
					// то добавляем обычные условия
					FillTermBlock(argsQuery, args, context, innerBlock, searchTerm, firstField, firstParameterInfo, secondParameterInfo);
				}
				else
				{
					// Формируем условия с объединением через OR для каждого имени table_name/column_name
					// таблиц/колонок для положительного результата условия
					var extendedBlock = innerBlock.AddBlock(LogicalOperatorType.Or);

					// Writes one term per extended name and then one for the original name.
					// Because the original name comes last, ParameterName ends up holding its
					// starting value again.
					foreach (var parameterName
						in firstParameterInfo.ExtendedParameterNames.Concat(firstParameterInfo.ParameterName))
					{
						firstParameterInfo.ParameterName = parameterName;

						FillTermBlock(
							argsQuery,
							args,
							context,
							extendedBlock,
							searchTerm,
							firstField,
							firstParameterInfo,
							secondParameterInfo);
					}
				}
			}
		}

		/// <summary>
		/// Acts only when the first operand resolves to an extended parameter of the main group and
		/// the second operand is a value. It adds the auto-view join, rewrites Equal/NotEqual
		/// against null or an empty string to Is/IsNot with a null value, and appends an EXISTS
		/// class check to AppendixTerms.
		/// </summary>
		private static void TryPreprocessExtendedParameter(SearchFieldParameterContext context)
        {
            var args = context.Args;
            var mainGroup = args.MainGroup;
            var pathItemsInfo = context.Term.First is SearchField firstField ? firstField.PathToParameter : throw new InvalidOperationException(nameof(context.Term.First));

            if (context.SearchFieldResult.ParameterInfo is not ExtendedParameterInfo extendedParameterInfo||
                pathItemsInfo[^1] != mainGroup.Key.Id) return;

            if (context.Term.Second is not ValueOperand valueOperand) return;
            var secondValue = valueOperand?.Value;
            var operation = context.Term.Operation;

            AutoViewJoinBuilder.GetOrAddAutoViewJoin(null, mainGroup, args.Query, extendedParameterInfo);

            if (operation is OperationType.Equal or OperationType.NotEqual)
            {
                if (secondValue == null || secondValue.GetWrappedValue().Equals(string.Empty))
                {
                    context.Term.Operation = operation == OperationType.Equal ? OperationType.Is : OperationType.IsNot;
                    valueOperand.Value = null;
                }
            }

            var mainQuery = BuildClassExistQueryForExtendedParameter(
                context,
                context.Owner.Field(mainGroup, SystemFields.ClassID));

	        context.AppendixTerms.AddOneOfExistsTerm(mainQuery);
        }

        /// <summary>
        /// Combines two NOT flags by XOR. For example, true and false give true, and true and true
        /// give false.
        /// </summary>
        private static bool PrepareNot(bool first, bool second) => first ^ second;

        /// <summary>
        /// Builds a "select 1" from ExtendedParameters for the main group's Guid, joined to Classes
        /// and correlated with classField. The EXISTS term built from it holds only when the
        /// parameter is defined for the row's class.
        /// </summary>
        private static SelectQueryBuilder BuildClassExistQueryForExtendedParameter(
            SearchFieldParameterContext context,
            string classField)
        {
            var database = context.Owner.Database;
            var mainGroup = context.Args.MainGroup;
	        var searchFieldResult = context.SearchFieldResult;

            // Throws when the resolved parameter is not an extended parameter.
            var parameterInfoOfLastStepInPath = (ParameterInfo)(searchFieldResult.ParameterInfo as ExtendedParameterInfo) ?? throw new InvalidOperationException(nameof(ExtendedParameterInfo));

            var genericParameterId = parameterInfoOfLastStepInPath.Key.Id;

            var extendedParametersAlias = AliasBuilder.BuildForEnumTable(Tables.ExtendedParameters);

            var innerQuery = SelectQueryBuilder.Create(Tables.ExtendedParameters, extendedParametersAlias, database)
                .WithNoLock()
                .AddValueField(1, string.Empty, true);

            innerQuery.WithTerm(extendedParametersAlias, ExtendedParameterRefLinks.GroupGuid, OperationType.Equal, innerQuery.Escape(mainGroup.Key.Guid));

            // An aliased parameter is matched by its PK directly. Otherwise the reference row is
            // joined to the ExtendedParameters row with the same parameter Guid and that PK,
            // limited to references whose alias is the empty string value.
            if (parameterInfoOfLastStepInPath is AliasedParameterInfo)
            {
                innerQuery.WithTerm(extendedParametersAlias, ExtendedParameters.PK, OperationType.Equal, genericParameterId);
            }
            else
            {
                var genericParametersAlias = AliasBuilder.BuildForEnumTable(Tables.ExtendedParameters);

                var genericParametersOn = innerQuery.AddJoin(Tables.ExtendedParameters, genericParametersAlias, JoinType.Inner)
                    .On;
                genericParametersOn.AddTermEquals(genericParametersAlias, ExtendedParameters.Guid, extendedParametersAlias, ExtendedParameterRefLinks.ParameterGuid);
                genericParametersOn.AddTermEquals(genericParametersAlias, ExtendedParameters.PK, genericParameterId);
                genericParametersOn.AddTermEquals(extendedParametersAlias, ExtendedParameterRefLinks.Alias, database.ValuesManager.EmptyStringValue)
                ;
            }

            var classTableAlias = AliasBuilder.BuildForEnumTable(SystemTables.Classes);

            var classOrBlock = innerQuery.AddJoin(SystemTables.Classes, classTableAlias, JoinType.LeftOuter)
                .On
                .AddBlock(LogicalOperatorType.Or);
            // A Classes row joins when its Guid matches the reference's class Guid, or when the
            // reference's class Guid equals Guid.Empty.
            classOrBlock.AddTermEquals(classTableAlias, Fields.Classes.Guid, extendedParametersAlias, ExtendedParameterRefLinks.ClassGuid);
            classOrBlock.AddTerm(extendedParametersAlias, ExtendedParameterRefLinks.ClassGuid, OperationType.Equal, innerQuery.Escape(Guid.Empty))
            ;

            // Correlates the subquery with classField, the outer query's ClassID column. A PK
            // greater than 0 is also required, so an unmatched left join does not satisfy the
            // check.
            innerQuery.WithTerm(classTableAlias, Fields.Classes.PK, OperationType.Equal, classField);
            innerQuery.WithTerm(classTableAlias, Fields.Classes.PK, OperationType.GreaterThan, 0);

            return innerQuery;
        }
    }
}

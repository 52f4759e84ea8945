/*
 * Builds the SQL pieces that let a search field take part in a filter: the joins along the field's
 * parameter path, the column expression the filter compares against, and a CTE form for link and
 * one-to-many conditions. BuildJoinsOfPathToParameter walks the path's group ids, extends the
 * accumulated alias per group and adds each join the query lacks, then calls PrepareParameterName
 * when no column name was set. TryBuildTermGroupItemAsCte, when CanBuildTermAsCte allows, builds a
 * distinct subquery over the main group, registers it as a named recursive query and replaces the
 * term with an ExistsInSelect appendix, reversing the operation through ReverseOperation for
 * negative cases. The methods share state through SearchFieldParameterContext and its
 * SearchFieldResult, which each reads and mutates in turn.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Filters;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Gateways.TermsBuilders;
using SelroLia.DOCs.DatabaseObjects.Gateways.TermsBuilders.ApplicabilityTermsBuilder;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	public abstract partial class BaseReferenceDataReader : PageReader<DynamicDataSet>
	{
#region Условия

		#region Построение фильтров

		/// <summary>
		/// Each path entry is a group id whose sign matters: the absolute value loads the group,
		/// and a negative id on a Link group prefixes the alias with "R". Example: path [5, -7]
		/// loads group 5 at i = 0 and builds its alias, then loads group 7 at i = 1 and appends its
		/// alias, prefixed with "R" if group 7 is a Link group.
		/// </summary>
		private void BuildJoinsOfPathToParameter(SearchFieldParameterContext context, bool useSecondField = false)
		{
			// The caller must have prepared SearchFieldResult; without it nothing can be built.
			var searchFieldResult = context.SearchFieldResult ?? throw new InvalidOperationException($"{nameof(SearchFieldResult)}");
			var args = context.Args;
			var query = args.Query;
			var field = useSecondField ? context.SecondAsSearchField : context.Field;
			var isTerm = context.Term is not null;
			var isFilterByStructure = args.IsDigitalStructureFilter;
			// True only for a non-recursive field when args ask to avoid filter recursion; it
			// decides whether repeated groups end the walk and whether appendix terms are added
			// per step.
			var isNotFilterRecursion = !field.IsAnyOfRecursiveTypes() && args.AvoidFilterRecursion;
			var isLastTermGroupItem = false;
			var buildStagesHistoryJoin = false;
			var buildStructureTypesJoin = false;

			// Chooses the join builder at call time; searchFieldResult.Group has already been set
			// to the current group, so the fallback builds a join for that group's type.
			void BuildJoin()
			{
				SearchFieldAction action;

				if (buildStagesHistoryJoin)
					action = SelectQueryJoinsBuilder.BuildObjectStagesJoin;
				else if (buildStructureTypesJoin)
					action = SelectQueryJoinsBuilder.BuildStructureTypesJoin;
				else
					action = SelectQueryJoinsBuilder.GetBuildJoinAction(searchFieldResult.Group.GroupType);

				action.Invoke(context, searchFieldResult);
			}

			// -1 means no recursive filter path index was stored in the args context.
			int firstGroupIndex = -1;

			if (args.IsInContext(QueryContextKeys.RecursiveFilterPathIndex))
				firstGroupIndex = (int)args.GetFromContext(QueryContextKeys.RecursiveFilterPathIndex);

			bool hasFirstGroupIndex = firstGroupIndex != -1;

			// The walk starts at the stored index only for the first field, when an index exists
			// and recursion is avoided; otherwise it starts at 0. Example: index 2 on a four-item
			// path runs i = 2..3.
			int groupIndex = !useSecondField & hasFirstGroupIndex & isNotFilterRecursion ? firstGroupIndex : 0;
			var path = field.PathToParameter;
			var lastGroupIndex = path.Count - 1;
			// Starting from 0 means the first step counts as a repeated group only if path[i] is
			// itself 0.
			int prevGroupId = 0;

			for (int i = groupIndex; i <= lastGroupIndex; ++i)
			{
				int oldPrevGroupId = prevGroupId;
				prevGroupId = path[i];

				// Signed ids are compared, so 7 followed by -7 is not a repeat.
				bool isSameGroup = prevGroupId == oldPrevGroupId,
					isLastGroupIndex = i == lastGroupIndex;

				// The context is updated before any skip, so join builders and later steps see the
				// current index and group.
				context.CurrentGroupIndex = i;
				context.CurrentGroupId = prevGroupId;
				context.PrevGroupId = oldPrevGroupId;

				// The group is loaded by absolute id; a missing group raises an error formatted
				// with the signed id.
				var group = GroupsGateway.GetParameterGroup(Math.Abs(prevGroupId), true, true, true) ?? throw new InvalidOperationException(
					string.Format(Strings.Texts.GroupNotFoundFormat, prevGroupId));
				context.CurrentGroup = group;

				// With recursion in play, the first repeated group sets isLastTermGroupItem, and
				// this step and every later one are then skipped.
				if (!isNotFilterRecursion && (isSameGroup | isLastTermGroupItem))
				{
					isLastTermGroupItem = true;
					continue;
				}

				if (isSameGroup)
				{
					// A repeat at the last index means the target lives on the same group, so the
					// stage history or structure types join and alias suffix are chosen from the
					// field's search target.
					if (isLastGroupIndex)
					{
						var searchTarget = field.SearchTarget;

						buildStagesHistoryJoin = searchTarget == SearchTargets.ObjectStages;
						buildStructureTypesJoin = searchTarget == SearchTargets.StructureTypes;
					}
					else if (i - 1 == firstGroupIndex)
					{
						// A repeat directly after the recursive start index adds no join.
						continue;
					}
				}

				// The alias from before this step is kept so a first group can reuse it when its
				// own alias is empty.
				string prevAlias = context.PrevAlias;
				context.AliasChanged = false;
				context.PrevAlias = searchFieldResult.Alias;

				// Archive shortcut conditions: administrator, a term filter, not the start step,
				// the last step, an ObjectID field, a plain link previous group and a table or
				// one-to-many current group.
				bool isArchiveRequired = AccessGateway.Session.Access.IsAdministrator
					&& isTerm && i > groupIndex && isLastGroupIndex && field.SystemField == SystemFields.ObjectID
					&& searchFieldResult.Group.IsPlainLink && group.GroupType is ParameterGroupType.Table
						or ParameterGroupType.TableOneToMany;

				if (isArchiveRequired
					&& !group.SupportsRecycleBin // Нет корзины у группы
					&& !group.SupportsDesktop // Нет связи с элементами рабочего стола
					&& !group.IsObjectsInstancesImpl) // Группа, в которой хранятся наименования объектов
				{
					// Оптимизация условия на объекты в архиве
					context.IsOptimizedByLink = true;
					// The link column of the previous path item is used, so the condition compares
					// that already joined column instead of joining the last group; the break ends
					// the walk and leaves ParameterName set, which skips PrepareParameterName.
					var linkField = PathItemsConverter.FindOutLinkJoinOnField(GroupsGateway, path, lastGroupIndex - 1, true);
					var linkFieldName = linkField.EnumToString();

					var alias = searchFieldResult.Alias;

					if ((group.SupportsConfigurationSettings || group.SupportsRecycleBin)
						&& !isFilterByStructure)
					{
						// Adds the digital structure hierarchy join keyed on the link field name,
						// then the context's appendix terms.
						CommonQueriesBuilder.AddDigitalStructureHierarchyJoin(query, context, group, alias, true, linkFieldName);
						AddAppendixTermsToSearchFieldContext(context);
					}

					searchFieldResult.ParameterName = Field(Aliases.TryRemapAlias(alias), linkField);
					searchFieldResult.ParameterType = ParameterTypeId.Int;
					break;
				}

				// Set before alias building and BuildJoin so both see the current group.
				searchFieldResult.Group = group;

				bool isEmptyAlias = string.IsNullOrEmpty(searchFieldResult.Alias),
					isFirstGroup = context.CurrentGroupIndex == 0;

				// The alias grows only when recursive search is disabled, the alias is still
				// empty, or there is no parent object.
				if (searchFieldResult.RecursiveSearchType == RecursiveSearchType.Disabled || isEmptyAlias || context.ParentObjectID == 0)
				{
					if (buildStagesHistoryJoin)
					{
						searchFieldResult.Alias += AliasBuilder.BuildForObjectStages(group);
						context.AliasChanged = true;
					}
					else if (buildStructureTypesJoin)
					{
						searchFieldResult.Alias += AliasBuilder.BuildForStructureTypes(group);
						context.AliasChanged = true;
					}
					else if (isEmptyAlias)
					{
						// A new alias segment is added for the first group or when the absolute
						// ids differ; stepping back through the same group with the opposite sign
						// keeps the alias.
						if (isFirstGroup || Math.Abs(context.PrevGroupId) != Math.Abs(context.CurrentGroupId))
						{
							// The first group reuses the previous alias when one exists; otherwise
							// the alias is built from the group and index i.
							var aliasBuffer = !isFirstGroup || string.IsNullOrEmpty(prevAlias)
								? AliasBuilder.BuildForGroup(group, i) : prevAlias;

							// For a structure filter the first group's alias replaces the current
							// one and its join type comes from args.MainGroupJoinType.
							if (isFilterByStructure & isFirstGroup)
							{
								searchFieldResult.Alias = aliasBuffer;
								context.JoinType = args.MainGroupJoinType;
							}
							else
							{
								// A negative id on a Link group marks a reverse step, and the "R"
								// prefix gives it an alias distinct from a forward step through
								// the same group.
								if (group.GroupType == ParameterGroupType.Link && prevGroupId < 0)
									aliasBuffer = "R" + aliasBuffer;

								searchFieldResult.Alias += aliasBuffer;
							}

							context.AliasChanged = true;
						}
					}

					Aliases.TryRemapAlias(searchFieldResult.Alias);

					// OutAlias is captured once, at the first step whose group equals LastGroup,
					// and later overrides the final alias.
					if (context.UseFirstGroup && string.IsNullOrEmpty(context.OutAlias) &&
						context.LastGroup?.Equals(group) == true)
					{
						context.OutAlias = searchFieldResult.Alias;
					}
				}

				// A start step that is the query's main table, or any start step of a link search
				// query, needs no join; PrevGroupId is reset to the signed id.
				context.IsMainTableAlias = query.TableName == Table(group, Aliases.TryRemapAlias(searchFieldResult.Alias));
				if (i == groupIndex && (context.IsMainTableAlias || context.IsLinkSearchQuery))
				{
					context.PrevGroupId = path[i];
					continue;
				}

				ReferenceFillContext.FillContextStep(context, searchFieldResult);

				var alias1 = Aliases.TryRemapAlias(searchFieldResult.Alias);
				var table1 = Table(group, alias1);

				// Joins are added only when no join exists for this table and alias, so fields
				// sharing a path prefix reuse the same joins.
				if (query.GetJoin(table1) is null)
				{
					if (i == groupIndex)
					{
						var joinsMapping = query.JoinsMapping;
						var mainGroup = joinsMapping?.MainGroup;

						// At the start step a join is built only when the joins mapping has a main
						// group whose table differs, ignoring case; with no mapping, no join is
						// built.
						if (mainGroup is not null
							&& !string.Equals(Table(mainGroup, Aliases.TryRemapAlias(joinsMapping!.MainGroupAlias)), table1, StringComparison.OrdinalIgnoreCase))
						{
							BuildJoin();
						}
					}
					else
					{
						BuildJoin();
					}
				}

				// Appendix terms are added after every non-recursive step.
				if (isNotFilterRecursion)
				{
					AddAppendixTermsToSearchFieldContext(context);
				}
			}

			// The final alias is OutAlias when set and not _srcPrefix, then replaced by its
			// remapped alias if one exists.
			string newAlias = searchFieldResult.Alias;
			string outAlias = context.OutAlias;

			if (!string.IsNullOrEmpty(outAlias) && outAlias != _srcPrefix)
				newAlias = outAlias;

			if (Aliases.RemappedAliases?.TryGetValue(newAlias, out string? remappedAlias) == true)
				newAlias = remappedAlias;

			searchFieldResult.Alias = newAlias;

			// ParameterName may already be set by the archive shortcut or earlier work; otherwise
			// it is derived from the final alias.
			if (searchFieldResult.ParameterName is null)
				PrepareParameterName(context);
		}

		/// <summary>
		/// A null searchFieldContext selects term-group mode with termGroupArgs; otherwise a single
		/// term is handled. Returns false when the item cannot be a CTE, leaving the query
		/// unchanged.
		/// </summary>
		private bool TryBuildTermGroupItemAsCte(SearchFieldParameterContext searchFieldContext, AddGroupTermsArgs? termGroupArgs = null)
		{
			bool isSearchTermArgs = searchFieldContext is null;
			var args = isSearchTermArgs ? termGroupArgs : searchFieldContext!.Args;

			if (args is null)
				throw new InvalidOperationException(nameof(args));

			var termGroupItem = isSearchTermArgs
				? (TermGroupItem)args.Terms! : searchFieldContext!.Term!;

			var searchTerm = termGroupItem as SearchTerm;
			var termGroup = termGroupItem as TermGroup;

			bool isLinkOperationToAnyReference = false;
			bool isChildObjectsOperation = false;
			bool isNegativeLinkOperationForAll = false;
			bool isNegativeTableOneToManyOperationForAll = false;
			bool isRecursiveAppropriateObjectsQuery = false;

			if ((!isSearchTermArgs && !CanBuildTermAsCte(searchFieldContext!, out _,
					out isLinkOperationToAnyReference, out isChildObjectsOperation, out isNegativeLinkOperationForAll,
					out isNegativeTableOneToManyOperationForAll, out isRecursiveAppropriateObjectsQuery))
				|| (isSearchTermArgs && !CanBuildTermGroupAsCte(args)))
			{
				return false;
			}

			var group = args.MainGroup;
			var mainQuery = args.MainQuery;
			var recursiveFilterResult = args.GetFromContext(QueryContextKeys.RecursiveFilterResult) as RecursiveFilterResult;
			// The CTE is attached to the recursive filter's appropriate-objects query when one is
			// in context, otherwise to the main query.
			var appropriateObjectsQuery = recursiveFilterResult?.AppropriateObjectsQuery ?? mainQuery;
			var startAlias = args.StartAlias;
			var mainGroupAlias = Alias(group);

			var isFilterByDigitalStructure = args.IsDigitalStructureFilter;
			var digitalStructureAlias = isFilterByDigitalStructure ? "DSH_" : string.Empty;
			var groupItemsType = isSearchTermArgs ? "tg" : "t";
			// The name joins a DSH_ prefix for structure filters, "tg" or "t", and the item's hash
			// code, so the same item maps to the same CTE name and the check below builds it once.
			var cteItemName = Field($"{digitalStructureAlias}{groupItemsType}_{termGroupItem.GetHashCode()}");
			// True when the item has no recursive search field.
			bool hasAnyRecursiveSearchField = !termGroupItem.HasAnyRecursiveSearchField();
			// A hierarchy join is needed for hierarchy-table filters, except when child or parent
			// object filtering meets an item with no recursive search field.
			bool needHierarchyJoin = searchFieldContext!.FilterByHierarchyTable &&
				!(searchFieldContext.IsFilterChildObjects & hasAnyRecursiveSearchField) &&
				!(searchFieldContext.IsFilterParentObject & hasAnyRecursiveSearchField);

			var basicAlias = !string.IsNullOrEmpty(startAlias)
				? startAlias!
				: mainGroupAlias;

			// Параметр PK в CTE (дабы в подзапросе использовать как FK)
			basicAlias = needHierarchyJoin ? CommonQueriesBuilder.BuildHierarchyGroupBasicAlias(this, group, basicAlias) : basicAlias;
			// The CTE's key column; the outer condition compares the main ID against it.
			var cteBasicPkField = needHierarchyJoin ? "Hier_s_PK" : "Ref_s_PK";

			if (appropriateObjectsQuery.FindRecursiveQuery(cteItemName) == null)
			{
				// Distinct subquery over the main group with joins mapping, so nested joins
				// resolve against it.
				var termGroupQuery = SelectQueryBuilder.Create(group, mainGroupAlias, Database)
					.Distinct(true)
					.WithNoLock()
					.WithContext()
					.EnableJoinsMapping(group, mainGroupAlias);

				var termBlock = termGroupQuery.Where;

				termGroupQuery.ParentQuery = mainQuery;
				// The subquery adds parameters only if the main query can.
				termGroupQuery.DisabledToAddParameters = !mainQuery.CanAddParameter;

				// AddBasicJoins gets no CTE name when non-recursive composite queries serve a
				// recursive appropriate-objects query.
				var removeParentheses = QueryData.UseNonRecursiveCompositeQuery && isRecursiveAppropriateObjectsQuery
					? null : cteItemName.RemoveParentheses();

				CommonQueriesBuilder.AddBasicJoins(termGroupQuery, this, group, mainGroupAlias,
					!isFilterByDigitalStructure, removeParentheses, out var digitalStructure, out var hierarchyAlias, out _);

				// Selects ID from the hierarchy alias or the main alias, matching cteBasicPkField.
				termGroupQuery.AddField(needHierarchyJoin ? hierarchyAlias :
					mainGroupAlias, SystemFields.ID);

				// A single term is wrapped in a default group with its operation possibly
				// reversed. Example: NotEqual 5 under negative-for-all becomes Equal 5, so the CTE
				// gathers objects with a matching row and the negated appendix keeps those without
				// one.
				var termGroupToProcess = isSearchTermArgs
					? termGroup
					: new TermGroup(TermGroupItemType.Default)
					{
						Items = new List<TermGroupItem>(new[]
						{
							new SearchTerm
							{
								First = searchTerm!.First,
								Operation = ReverseOperation(searchFieldContext),
								Second = searchTerm.Second,
								CaseInsensitive = searchTerm.CaseInsensitive
							}
						})
					};

				// Terms go into the subquery's Where block, with the appropriate-objects query as
				// the target.
				var addArgs = new AddGroupTermsArgs(termGroupQuery, appropriateObjectsQuery, group, termGroupToProcess!,
					termBlock, 0, 0, true,
					false, true, false, isFilterByDigitalStructure);

				if (isSearchTermArgs)
				{
					addArgs.PutToContext(QueryContextKeys.BuildCteTermGroup, true);
				}
				else
				{
					// Recursive context is copied so nested term building sees the same path index
					// and filter result.
					addArgs.PutToContext(QueryContextKeys.BuildCteTerm, true);

					if (isRecursiveAppropriateObjectsQuery)
					{
						addArgs.PutToContext(QueryContextKeys.RecursiveFilterPathIndex, args.GetFromContext(QueryContextKeys.RecursiveFilterPathIndex));
						addArgs.PutToContext(QueryContextKeys.RecursiveFilterResult, recursiveFilterResult);
					}
				}

				addArgs.PutToContext(QueryContextKeys.SourceSearchFieldParameterContext, searchFieldContext);
				addArgs.PutToContext(QueryContextKeys.TargetSearchQuery, appropriateObjectsQuery);
				AddGroupTerms(addArgs);

				AddTerms(group, mainGroupAlias, appropriateObjectsQuery, termBlock);

				if (isRecursiveAppropriateObjectsQuery)
				{
					// Then the subquery is registered under cteItemName through
					// PrependRecursiveQuery for structure filters or CreateRecursiveQuery
					// otherwise, exposing cteBasicPkField and unioned from termGroupQuery.
					NonRecursiveFilter.AddDigitalStructureQueries(appropriateObjectsQuery, this,
						termGroupQuery.JoinsMapping, group.Key.Id, digitalStructure?.Key.Id, false);
				}

				(isFilterByDigitalStructure
					? appropriateObjectsQuery.PrependRecursiveQuery(cteItemName)
					: appropriateObjectsQuery.CreateRecursiveQuery(cteItemName))
				.AddField(cteBasicPkField)
				.RecursiveUnion
				.AddSelectQuery(termGroupQuery, true);
			}

			var finalSelect = SelectQueryBuilder.Create(cteItemName, cteItemName, Database, false, true);
			var termAliasField = Field(basicAlias, SystemFields.ID);

			if (isSearchTermArgs)
			{
				finalSelect.AddField(cteBasicPkField);
				// Group mode: the main ID must be one of the CTE keys.
				args.ParentBlock!.AddOneOfTerm(termAliasField, finalSelect);
			}
			else
			{
				// Term mode: a correlated select of 1 matching the main ID to the CTE key becomes
				// an appendix, and the search field result is redirected to the main group's ID.
				finalSelect.AddValueField(1)
					.WithTerm(termAliasField, OperationType.Equal, Field(cteItemName, cteBasicPkField));

				var searchFieldResult = searchFieldContext.SearchFieldResult!;
				bool isInsideNot = searchFieldContext.IsFilterNegativeOperation;

				searchFieldResult.ParameterName = termAliasField;
				searchFieldResult.Alias = mainGroupAlias;
				searchFieldResult.TableAlias = mainGroupAlias;
				searchFieldResult.Group = group;

				// Stops the original term from also being added to the search query.
				searchFieldContext.AvoidAddingFilterTermToSearchQuery = true;

				var appendix = new OneOfTerm(string.Empty, finalSelect) { ExistsInSelect = true };

				// Same four conditions that make ReverseOperation reverse, so a reversed CTE is
				// always negated.
				if (isNegativeLinkOperationForAll
					| isNegativeTableOneToManyOperationForAll
					| (isLinkOperationToAnyReference && isInsideNot)
					| (isChildObjectsOperation && isInsideNot))
				{
					appendix.Not = true;
				}

				searchFieldContext.AppendixTerms.Add(appendix);
				// The context is reset to the main group at index 0 for later steps.
				searchFieldContext.CurrentGroup = group;
				searchFieldContext.CurrentGroupId = group.Key.Id;
				searchFieldContext.CurrentGroupIndex = 0;
			}

			return true;
		}

		/// <summary>
		/// True when the operation reaches many rows, is an any-reference link or is
		/// negative-for-all; for recursive fields or an existing recursive filter result,
		/// AvoidFilterRecursion must also be set. Example: HasLinkToMany with a recursive field and
		/// AvoidFilterRecursion false gives false.
		/// </summary>
		private static bool CanBuildTermAsCte(SearchFieldParameterContext context, out bool isOperationToMany,
			out bool isLinkOperationToAnyReference, out bool isChildObjectsOperation,
			out bool isNegativeLinkOperationForAll, out bool isNegativeTableOneToManyOperationForAll,
			out bool isRecursiveAppropriateObjectsQuery)
		{
			var args = context.Args;
			isChildObjectsOperation = context.IsFilterChildObjects;
			isOperationToMany = context.HasLinkToMany | context.HasTableOneToMany | isChildObjectsOperation;
			isLinkOperationToAnyReference = context.IsAnyReferenceLink;
			isNegativeLinkOperationForAll = context.IsNegativeLinkOperationForAll;
			isNegativeTableOneToManyOperationForAll = context.IsNegativeTableOneToManyOperationForAll;

			var result = isOperationToMany | isLinkOperationToAnyReference
				| isNegativeLinkOperationForAll | isNegativeTableOneToManyOperationForAll;

			if (context.Field.IsAnyOfRecursiveTypes() || args.IsInContext(QueryContextKeys.RecursiveFilterResult))
			{
				isRecursiveAppropriateObjectsQuery = args.AvoidFilterRecursion;
				result &= isRecursiveAppropriateObjectsQuery;
			}
			else
			{
				isRecursiveAppropriateObjectsQuery = false;
			}

			return result;
		}

		private static bool CanBuildTermGroupAsCte(AddGroupTermsArgs args)
		{
			// Пока не будем переформатировать группы терминов.
			return false;
		}

		/// <summary>
		/// Returns the operation unchanged unless one of the negative cases applies; then each
		/// mapped operation becomes its complement, GreaterThan to LessThanOrEqual, and NotExists
		/// throws.
		/// </summary>
		private static OperationType ReverseOperation(SearchFieldParameterContext context)
		{
			var operation = context.Term!.Operation;
			var isInsideNot = context.IsFilterNegativeOperation;

			if (!context.IsNegativeLinkOperationForAll
				&& !context.IsNegativeTableOneToManyOperationForAll
				&& !(context.IsAnyReferenceLink & isInsideNot)
				&& !(context.IsFilterChildObjects & isInsideNot))
			{
				return operation;
			}

			var reverseOperation = operation switch
			{
				OperationType.NotContainsNoCase => OperationType.ContainsNoCase,
				OperationType.NotEqual => OperationType.Equal,
				OperationType.NotExists => throw new InvalidOperationException(nameof(OperationType.NotExists)),
				OperationType.GreaterThan => OperationType.LessThanOrEqual,
				OperationType.NotLike => OperationType.Like,
				OperationType.LessThan => OperationType.GreaterThanOrEqual,
				OperationType.Is => OperationType.IsNot,
				_ => operation
			};

			// An unmapped operation on a data-is-null filter is flipped instead: Equal to
			// NotEqual, Like to NotLike.
			if (reverseOperation == operation && context.IsFilterDataIsNullOperation)
			{
				reverseOperation = operation switch
				{
					OperationType.Equal => OperationType.NotEqual,
					OperationType.Like => OperationType.NotLike,
					_ => operation
				};
			}

			return reverseOperation;
		}

		/// <summary>
		/// Sets ParameterName and ParameterType by field kind: system field, stage history or
		/// structure type, encrypted, extended auto-view column, or plain or normalized column.
		/// </summary>
		private void PrepareParameterName(SearchFieldParameterContext context, bool useSecondField = false)
		{
			// TableAlias wins over Alias when set, then the remapped alias is returned.
			string PrepareTableAlias(BaseReferenceDataReader reader, SearchFieldResult searchFieldResult)
			{
				string tableAlias = searchFieldResult.Alias!;

				if (!string.IsNullOrEmpty(searchFieldResult.TableAlias))
					tableAlias = searchFieldResult.TableAlias!;

				return reader.Aliases.TryRemapAlias(tableAlias);
			}

			var searchFieldResult = context.SearchFieldResult ?? throw new InvalidOperationException($"{nameof(SearchFieldResult)}");
			var args = context.Args;
			var query = args.Query;
			var databaseServerType = Database.DatabaseServer;
			var group = searchFieldResult.Group!;
			var field = useSecondField ? context.SecondAsSearchField : context.Field;
			var searchTarget = field.SearchTarget;
			var parameterId = field.ParameterId;
			var term = context.Term;
			var parameterInfo = context.SearchFieldResult.ParameterInfo;
			var fieldName = parameterInfo?.FieldName;

			if (field.IsSystem)
			{
				var systemField = field.SystemField;

				// For many-to-many link groups system fields are emitted without a table alias.
				bool isPlainLinkForExtendedFields = group.LinkType == LinkType.ManyToMany;

				// A recursive ObjectID search through a many-to-many link compares the unqualified
				// Path link field as Int.
				if ((term?.HasAnyRecursiveSearchField() ?? false)
					&& isPlainLinkForExtendedFields && systemField == SystemFields.ObjectID)
				{
					searchFieldResult.ParameterName = Field(string.Empty, LinkSystemFields.Path);
					searchFieldResult.ParameterType = ParameterTypeId.Int;
					return;
				}

				string tableAlias1 = isPlainLinkForExtendedFields ? string.Empty : PrepareTableAlias(this, searchFieldResult);
				searchFieldResult.ParameterName = Field(tableAlias1, systemField);
				searchFieldResult.ParameterType = ParameterTypeInfo.GetParameterType(systemField);
				return;
			}
			else
			{
				var tableAlias = PrepareTableAlias(this, searchFieldResult);

				if (searchTarget is SearchTargets.ObjectStages or SearchTargets.StructureTypes)
				{
					ParameterTypeId parameterType;

					if (searchTarget == SearchTargets.StructureTypes)
					{
						// Parameter id 0 selects the structure type id column of
						// UsingInStructures.
						if (parameterId == 0)
						{
							fieldName = Field<Fields.UsingInStructures>(tableAlias, Fields.UsingInStructures.StructureTypeId);
							parameterType = ParameterTypeId.Int;
						}
						else
						{
							if (parameterInfo is null)
								throw new InvalidOperationException(nameof(parameterInfo));

							fieldName = Field(tableAlias, fieldName);
							parameterType = parameterInfo.ParameterType;
						}
					}
					else
					{
						(var stagesHistoryField, parameterType) = ObjectStagesGateway.GetStagesHistoryField(parameterId);

						// The stage history column and its type both come from the parameter id.
						fieldName = Field<Fields.StagesHistory>(tableAlias, stagesHistoryField);
					}

					searchFieldResult.ParameterName = fieldName;
					searchFieldResult.ParameterType = parameterType;
					return;
				}

				if (parameterInfo == null)
					throw new InvalidOperationException(nameof(parameterInfo));

				// Encrypted columns are wrapped in the database's decryption expression, using the
				// query's authenticator or an empty one without a query.
				if (parameterInfo.Encrypted)
				{
					searchFieldResult.ParameterName = Database.GetDecryptionSelectFieldName(
						Field(tableAlias, fieldName), string.Empty, parameterInfo, query != null ? query.Authenticator : string.Empty);
				}
				else if (searchFieldResult.IsExtendedParameter && parameterInfo is ExtendedParameterInfo extendedParameterInfo)
				{
					// A custom table filter gets its own auto view join first.
					if (searchFieldResult.CustomTableFilterQuery is not null)
					{
						AutoViewJoinBuilder.GetOrAddAutoViewJoin(null,
							searchFieldResult.CustomTableFilterGroup!, searchFieldResult.CustomTableFilterQuery!,
							extendedParameterInfo);
					}

					// The auto view join is added once per alias, and the column name is generated
					// for the current database server type.
					var autoViewName = AutoViewJoinBuilder.GetAutoViewName(Database, group, extendedParameterInfo, out var autoViewAlias);
					AutoViewJoinBuilder.GetOrAddAutoViewJoin(searchFieldResult.Alias, autoViewName, autoViewAlias, query!, extendedParameterInfo);
					searchFieldResult.ParameterName = Field(autoViewAlias, AutoViewFieldNameGenerator.Generate(databaseServerType, extendedParameterInfo));

					// Collects columns for aliased parameters whose link points at the main group;
					// aliases not found in the cache are skipped.
					if (!extendedParameterInfo.IsVirtual && extendedParameterInfo.HasAnyAlias)
					{
						var groupId = args.MainGroup.Key.Id;
						var referenceLinks = extendedParameterInfo.Aliases.FindAll(referenceLink => referenceLink.GroupId == groupId);

						if (referenceLinks != null)
						{
							searchFieldResult.ExtendedParameterNames = new List<string>(referenceLinks.Count);

							foreach (var referenceLink in referenceLinks)
							{
								var aliasedParameterInfo = ParameterInfoCache.FindCachedExtendedParameter(referenceLink.Key.Id);

								if (aliasedParameterInfo != null)
									searchFieldResult.ExtendedParameterNames.Add(Field(autoViewAlias, AutoViewFieldNameGenerator.Generate(databaseServerType, aliasedParameterInfo)));
							}
						}
					}
				}
				else
				{
					var normalizedFieldName = parameterInfo.NormalizedFieldName;
					var operation = term?.Operation;

					// The normalized column is used only with virtual columns supported, no
					// case-insensitive contains operation, case insensitivity unset or true, and a
					// normalizable parameter with a normalized name.
					if (Database.Features.IsSupported_VirtualColumns
						&& operation != OperationType.ContainsNoCase && operation != OperationType.NotContainsNoCase
						&& (term?.CaseInsensitive is null || term.CaseInsensitive == true)
						&& !string.IsNullOrEmpty(normalizedFieldName) && parameterInfo.CanBeNormalized)
					{
						searchFieldResult.IsNormalizedParameter = true;
						fieldName = Field(tableAlias, normalizedFieldName!);
					}
					else
					{
						fieldName = Field(tableAlias, fieldName);

						// Columns needing text operations are converted from blob to text.
						if (parameterInfo.IsRequireConvertToTextForOperations)
							fieldName = SysFunc.GetTextFromBlob(fieldName);
					}

					searchFieldResult.ParameterName = fieldName;
				}

				searchFieldResult.ParameterType = parameterInfo.ParameterType;
			}
		}

#endregion

#endregion

#region Построение фильтров

		protected internal void AddHierarchyTerms(ParameterGroup mainGroup, TermBlock terms, string tableAlias)
		{
			ReferenceTermsBuilder.AddHierarchyTerms(
				GroupsGateway, mainGroup, terms, Settings, ClientViewId, tableAlias);
		}

		protected internal void AddApplicabilityTerms(string tableAlias, TermBlock? terms,
			ApplicabilityGroupType applicabilityGroupType)
		{
			ApplicabilityTermsBuilder.AddApplicabilityTerms(tableAlias, GroupsGateway, GetMainGroup(), terms, Settings,
				applicabilityGroupType);
		}

		/// <summary>
		/// Does nothing for a null filter; otherwise runs AddGroupTerms from the start of the
		/// group, with both indexes 0.
		/// </summary>
		internal void AddSimpleFilterTerms(ParameterGroup mainGroup, SelectQueryBuilder mainQuery,
			SelectQueryBuilder query, TermGroup? filterTermGroup, TermBlock queryTermBlock, JoinType mainGroupJoinType,
			bool isConfigurationSettings = false, string? startAlias = null)
		{
			if (filterTermGroup == null)
				return;

			var addArgs = new AddGroupTermsArgs(query, mainQuery, mainGroup, filterTermGroup, queryTermBlock, 0, 0, true,
				false, true, false, isConfigurationSettings, mainGroupJoinType, startAlias);

			AddGroupTerms(addArgs);
		}

#endregion
	}
}

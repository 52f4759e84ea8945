/*
 * Builds the search part of a reference-data query and links its results back to the rows of the
 * main parameter group. TryRelinkPrimaryKey makes the search query select key columns under fixed
 * aliases: Ref_s_PK, Ref_s_ObjectID, Hier_s_PK or Ref_s_HierarchyLinkID. AttachSearchQuery then
 * looks those aliases up and joins the search to the main query in one of three ways: as a CTE,
 * through an EXISTS subquery, or through an ID IN list. The aliases chosen and the ones looked up
 * must agree, and CanApplySearchQueryFieldsOptimization switches all of them between the row key
 * and ObjectID. Helper methods add desktop, owner, state and access terms to term blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Data.Search.Rules;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    /// <summary>
    /// Класс, отвечающий за загрузку данных <see cref="DynamicDataSet"/> из параметрической группы с определёнными настройками.
    /// </summary>
    public abstract partial class BaseReferenceDataReader : PageReader<DynamicDataSet>
    {
        /// <summary>
        /// Returns true only when the filter is a single plain SearchTerm whose path is exactly the
        /// main group. The group must have no digital structure, there must be no search rules and
        /// no source group, and the field must be ObjectID, Path or an indexed parameter. Any other
        /// shape returns false.
        /// </summary>
        private bool ContainsSimpleIndexedTermInFilter(ParameterGroup mainGroup, LoadSettingsFilter filter)
        {
            int targetId = mainGroup.Key.Id;

            // A group that has a digital structure name is never treated as simple, whatever the
            // filter holds.
            string digitalStructureName = GetDigitalStructureName(targetId);
            if (!string.IsNullOrEmpty(digitalStructureName))
            {
                return false;
            }

            TermGroup terms = filter.Terms;
            IList<TermGroupItem> cteTermItems = terms.Items;

            // Search rules on the whole term group or on any single item make the filter complex.
            bool containsComplexSearchRule = !terms.SearchRules.IsNullOrEmpty()
                || cteTermItems.Any(x => !x.SearchRules.IsNullOrEmpty());

            if (containsComplexSearchRule)
            {
                return false;
            }

            SearchTerm searchTerm;
            // searchTerm is assigned inside the condition. Because of short-circuiting it is only
            // read after all three tests have passed: no source group (id zero or below), exactly
            // one item, and that item is a SearchTerm.
            if (!(filter.SourceGroupId <= 0 && cteTermItems.Count == 1
                && (searchTerm = cteTermItems[0] as SearchTerm) != null))
            {
                return false;
            }

            SearchField field = searchTerm.First as SearchField;
            // The path must hold exactly one step, which is the group itself. For group 42, path
            // {42} passes, while {42, 7} or {17} returns false.
            if (field == null || field.PathToParameter == null || field.PathToParameter.Count != 1
                || field.PathToParameter[0] != targetId)
            {
                return false;
            }

            // Of the system fields, only ObjectID and Path count as indexed; every other system
            // field returns false.
            if (field.IsSystem)
            {
                SystemFields sysParam = field.SystemField;
                return sysParam == SystemFields.ObjectID || sysParam == SystemFields.Path;
            }

            ParameterInfo parameter = mainGroup.Parameters.Find(field.ParameterId);

            // A parameter that Find cannot locate counts as not indexed.
            return parameter?.IsIndexed ?? false;
        }

        /// <summary>
        /// Makes the search query select the key columns that later link its rows back to the main
        /// query, but only while it selects no fields yet. It writes searchQueryArgs.KeyTableName
        /// and, for Complex hierarchy groups, searchQueryResult.RelinkTableAlias and
        /// UseHierarchyPrimaryKeys. AttachSearchQuery and the CTE and EXISTS builders read those
        /// values.
        /// </summary>
        private void TryRelinkPrimaryKey(
            SelectQueryBuilder mainQuery,
            ParameterGroup mainGroup,
            BuildSearchQueryArgs searchQueryArgs,
            BuildSearchQueryResult searchQueryResult)
        {
            SelectQueryBuilder searchQuery = searchQueryResult.SearchQuery;
            string mainAlias = Alias(mainGroup);
            var isHiearachyGr = mainGroup.HierarchyType == ParameterGroupHierarchyType.Complex;
            int mainGroupId = mainGroup.Key.Id;

            bool applyFieldsOptimization = CanApplySearchQueryFieldsOptimization();

            string searchPkFieldAlias;
            SystemFields mainPkField;
            // With the field optimization on, ObjectID is selected under Ref_s_ObjectID instead of
            // the row's key under Ref_s_PK. The same pairing is repeated in BuildResultsCte and
            // BuildResultsExistsIn, and the three must match.
            if (!applyFieldsOptimization)
            {
                searchPkFieldAlias = "Ref_s_PK";
                mainPkField = ParameterGroupsGateway.RowKey(mainGroup);
            }
            else
            {
                searchPkFieldAlias = "Ref_s_ObjectID";
                mainPkField = SystemFields.ObjectID;
            }

            // A search query that already selects fields gets no key columns from these two
            // branches.
            if (searchQuery.FieldCount == 0)
            {
                // For a linked search, the caller's key field is selected under Ref_s_ObjectID
                // whether or not the optimization is on, and nothing more is added.
                if (searchQueryArgs.LinkSearchQuery)
                {
                    AddFieldToSearchQuery(searchQuery, Field(searchQueryArgs.KeyTableName, searchQueryArgs.KeyField), "Ref_s_ObjectID");
                    return;
                }
                else if (!isHiearachyGr)
                {
                    // Records the main alias as the key table, so callers know where the key came
                    // from.
                    searchQueryArgs.KeyTableName = mainAlias;

                    AddFieldToSearchQuery(searchQuery, Field(mainAlias, mainPkField), searchPkFieldAlias);
                    return;
                }
            }

            // Applies only when the caller asks for hierarchy keys and the group's hierarchy type
            // is Complex.
            if (searchQueryArgs.UseHierarchyPrimaryKeys & isHiearachyGr)
            {
                // The main query may carry a list of hierarchy aliases in its context. The first
                // one that is also joined in the search query becomes the relink alias, so list
                // order decides when several match.
                var hierarchyAliases = mainQuery.GetContextItem(QueryContextKeys.HierarchyAliases) as List<string>;

                if (hierarchyAliases != null)
                {
                    foreach (string alias in hierarchyAliases)
                    {
                        if (searchQueryResult.SearchQuery.GetJoinByAlias(alias) != null)
                        {
                            searchQueryResult.RelinkTableAlias = alias;
                            break;
                        }
                    }
                }

                ParameterGroup hier = GroupsGateway.GetHierarchyGroup(mainGroupId, false);

                if (hier != null)
                {
                    // Hierarchy keys are only added to a search query that selects nothing yet;
                    // otherwise the flag is cleared at the else below.
                    if (searchQuery.FieldCount == 0)
                    {
                        // Without a matching hierarchy alias, the search query's own table alias
                        // is used for relinking.
                        if (string.IsNullOrEmpty(searchQueryResult.RelinkTableAlias))
                        {
                            searchQueryResult.RelinkTableAlias = searchQuery.TableAlias;
                        }

                        // Without the optimization, both Ref_s_PK and Ref_s_ObjectID are selected;
                        // with it, only Ref_s_ObjectID, which keeps the same alias pairing used in
                        // BuildResultsCte and BuildResultsExistsIn.
                        if (!applyFieldsOptimization)
                        {
                            AddFieldToSearchQuery(searchQuery, Field(mainAlias, mainPkField), "Ref_s_PK");
                        }

                        AddFieldToSearchQuery(searchQuery, Field(mainAlias, SystemFields.ObjectID), "Ref_s_ObjectID");

                        // If the search already produced a hierarchy result column, that column is
                        // reused under its own alias and no join lookup is done.
                        if (searchQueryResult.HierarchyGroupResultAlias != null)
                        {
                            string field = Field(searchQueryResult.HierarchyGroupResultAlias, searchQueryResult.HierarchyGroupResultField);

                            AddFieldToSearchQuery(searchQuery, field, searchQueryResult.HierarchyGroupResultFieldAlias);
                        }
                        else
                        {
                            // Otherwise it looks for a plain hierarchy join and for a
                            // digital-structure join. Both are searched in the inner SubQuery when
                            // one exists, because the outer query carries the filter.
                            Join hierJoin = TryFindHierarchyJoin(mainGroup, hier, searchQueryResult);

                            string hierarchyDigitalStructurePath = GetDigitalStructureName(mainGroupId);

                            var seachQueryWithoutFilter = searchQuery.SubQuery ?? searchQuery;
                            MappingTableJoin digitalStructureJoin = seachQueryWithoutFilter.JoinsMapping.FindJoin(hierarchyDigitalStructurePath);

                            bool isDigitalStructure = digitalStructureJoin != null;
                            bool isPlainHierarchy = hierJoin != null;

                            if (isPlainHierarchy || isDigitalStructure)
                            {
                                // A plain hierarchy join wins when both are found. With both
                                // present, useDigitalHierarchy is false and the key field is read
                                // from hierJoin.Alias.
                                bool useDigitalHierarchy = isDigitalStructure && !isPlainHierarchy;
                                string hierPkField = useDigitalHierarchy ? Field("Ref_s_HierarchyLinkID") : Field(SystemFields.Id);
                                // Ref_s_HierarchyLinkID is used for a digital structure or when
                                // the key field is HierarchyLinkID; otherwise Hier_s_PK.
                                // AttachSearchQuery and the builders below test for exactly these
                                // names.
                                string hierPkFieldAlias = useDigitalHierarchy || searchQueryArgs.KeyField == Field(SystemFields.HierarchyLinkID) ? "Ref_s_HierarchyLinkID" : "Hier_s_PK";
                                string resultFieldName = useDigitalHierarchy ?
                                    Field(digitalStructureJoin.JoinAlias, hierPkField) :
                                    Field(hierJoin.Alias, searchQueryArgs.KeyField);

                                AddFieldToSearchQuery(searchQuery, resultFieldName, hierPkFieldAlias);

                                // The flag is only set when a hierarchy key column was actually
                                // added; if neither join exists it keeps its earlier value.
                                searchQueryResult.UseHierarchyPrimaryKeys = true;
                            }

                            Aliases.AddConstantAlias(searchQueryResult.RelinkTableAlias);
                        }
                    }
                    else
                    {
                        searchQueryResult.UseHierarchyPrimaryKeys = false;
                    }
                }
            }

            // Fallback for a hierarchy group whose search still selects nothing, for example when
            // no hierarchy group was found or hierarchy keys were not requested. The key field is
            // selected from the main alias as Ref_s_PK.
            if (!searchQueryResult.UseHierarchyPrimaryKeys & isHiearachyGr && searchQuery.FieldCount == 0)
            {
                searchQueryArgs.KeyTableName = mainAlias;

                // With the optimization on, the linking code expects Ref_s_ObjectID rather than
                // Ref_s_PK, so this path throws instead of adding a field under an alias nothing
                // would look for.
                if (applyFieldsOptimization)
                {
                    throw new InvalidOperationException("applyFieldsOptimization");
                }

                AddFieldToSearchQuery(searchQuery, Field(searchQueryArgs.KeyTableName, searchQueryArgs.KeyField), "Ref_s_PK");
            }
        }

        /// <summary>
        /// Adds a key column under the given alias. When the search query wraps a SubQuery, the
        /// column is selected and grouped in the inner query, and the outer query selects it by
        /// alias. For example, the inner query gets m.Id AS Ref_s_PK GROUP BY m.Id and the outer
        /// one gets Ref_s_PK.
        /// </summary>
        private static void AddFieldToSearchQuery(SelectQueryBuilder searchQuery, string fieldName, string fieldAlias)
        {
            string targetFieldName = searchQuery.Field(fieldName);

            SelectQueryBuilder innerQuery = searchQuery.SubQuery;
            if (innerQuery != null)
            {
                innerQuery.AddField(string.Empty, targetFieldName, fieldAlias).AddGroup(targetFieldName);
                targetFieldName = fieldAlias;
            }

            searchQuery.AddField(string.Empty, targetFieldName, fieldAlias);
        }

        /// <summary>
        /// Finds the hierarchy group's join in the unfiltered search query, or returns null. It
        /// tries the joins mapping first, then the hierarchy group's own alias, then the alias
        /// built for the two-step path from the main group to the hierarchy group.
        /// </summary>
        private Join TryFindHierarchyJoin(ParameterGroup mainGroup, ParameterGroup hier, BuildSearchQueryResult searchQueryResult)
        {
            var seachQueryWithoutFilter = searchQueryResult.SearchQuery;
            seachQueryWithoutFilter = seachQueryWithoutFilter.SubQuery ?? seachQueryWithoutFilter;

            var joinsMapping = seachQueryWithoutFilter.JoinsMapping;
            // When the mapping is built for this very hierarchy group, its answer is final even if
            // null, and the alias lookups are skipped.
            if (joinsMapping?.HierarchyGroup != null && joinsMapping.HierarchyGroup.Key.Id == hier.Key.Id)
            {
                return joinsMapping.FindFirstParameterGroupJoin(hier)?.Join;
            }

            string alias = Alias(hier);

            Join hierJoin = seachQueryWithoutFilter.GetJoinByAlias(alias);

            if (hierJoin == null)
            {
                alias = AliasBuilder.BuildForPath(
                    GroupsGateway,
                    new List<int>(2) { mainGroup.Key.Id, hier.Key.Id },
                    2);

                hierJoin = seachQueryWithoutFilter.GetJoinByAlias(alias);
            }

            return hierJoin;
        }

        /// <summary>
        /// Overridable entry point for the main group's terms; by default it adds them as unlinked
        /// terms.
        /// </summary>
        protected virtual void AddMainTerms(ParameterGroup mainGroup, string tableAlias, SelectQueryBuilder rootQuery, TermBlock termBlock, bool addAccessTerms)
        {
            AddTerms(mainGroup, tableAlias, rootQuery, termBlock, linked: false, addAccessTerms: addAccessTerms);
        }

        /// <summary>
        /// Adds desktop terms unless they are ignored, and then owner, state and optional access
        /// terms. All of them go into termBlock under tableAlias.
        /// </summary>
        internal void AddTerms(
            ParameterGroup mainGroup,
            string tableAlias,
            SelectQueryBuilder rootQuery,
            TermBlock termBlock,
            bool linked = false,
            bool addAccessTerms = true,
            SelectQueryBuilder queryForAddAccessJoins = null)
        {
            // IgnoreDesktopTerms only takes effect for unlinked terms; linked references always
            // get desktop terms.
            bool ignoreDesktopTerms = !linked && IgnoreDesktopTerms;

            if (!ignoreDesktopTerms)
            {
                ReferenceTermsBuilder.AddDesktopTerms(
                    GroupsGateway,
                    mainGroup,
                    tableAlias,
                    termBlock,
                    ClientViewId,
                    Settings,
                    linked);
            }

            // ignoreDesktopTerms is passed on so that the state terms are built with the same
            // choice.
            AddNotDesktopTerms(mainGroup, tableAlias, rootQuery, termBlock, ignoreDesktopTerms, linked, addAccessTerms, queryForAddAccessJoins);
        }

        internal void AddNotDesktopTerms(
            ParameterGroup mainGroup,
            string tableAlias,
            SelectQueryBuilder query,
            TermBlock termBlock,
            bool ignoreDesktopTerms = false,
            bool linked = false,
            bool addAccessTerms = true,
            SelectQueryBuilder queryForAddAccessJoins = null)
        {
            ReferenceTermsBuilder.AddOwnerTerms(mainGroup, tableAlias, termBlock, Settings);
            ReferenceTermsBuilder.AddStateTerms(tableAlias, termBlock, Settings, linked, ignoreDesktopTerms);

            if (addAccessTerms)
            {
                // Access terms may need joins in another query than the one being filtered, so a
                // separate query for those joins can be given; otherwise query is used.
                AddAccessTerms(mainGroup, tableAlias, queryForAddAccessJoins ?? query, termBlock, linked);
            }
        }

        /// <summary>
        /// Adds the access check for reading objects, passing whether the reference is linked.
        /// </summary>
        protected void AddAccessTerms(ParameterGroup mainGroup, string tableAlias, SelectQueryBuilder rootQuery, TermBlock termBlock, bool linked = false)
        {
            AccessGateway.AddAccessTerms(mainGroup, tableAlias, rootQuery, termBlock, AccessCommandId.ObjectRead, isLinkedReference: linked);
        }

        /// <summary>
        /// Hook that does nothing by default; derived readers may add a parent-ids term.
        /// </summary>
        protected virtual void AddParentIdsOneOfTerm(SelectQueryBuilder query, ParameterGroup mainGroup, string mainGroupAlias, bool skipAdding) { }

        /// <summary>
        /// Attaches the prepared search query to the main query and then adds the main group's own
        /// terms. It moves the search query's initialization queries to the main query, so it
        /// should run after the search query is complete.
        /// </summary>
        private void AttachSearchQuery(
            ParameterGroup mainGroup,
            SelectQueryBuilder mainQuery,
            SelectQueryBuilder searchQuery,
            BuildSearchQueryArgs buildSearchQueryArgs,
            BuildSearchQueryResult buildSearchQueryResult)
        {
            string mainAlias = Alias(mainGroup);
            string joinHierAlias = buildSearchQueryArgs.HierarchyGroupAlias;
            bool useHierarchyPrimaryKeys = buildSearchQueryArgs.UseHierarchyPrimaryKeys;
            TermBlock mainWhere = mainQuery.Where;

            // Only the All level type materialises the search as a CTE without linking
            // conditions. The other types link the search results back to the main rows.
            if (ComplexHierarchyLevelObjectsType >= ComplexHierarchyLevelObjectsType.All)
            {
                // In this branch the search is only registered as a CTE in the main query; no
                // linking term is added here.
                BuildSearchQueryCte(mainQuery, searchQuery, buildSearchQueryArgs.SearchQueryCteName);
            }
            else
            {
                // The linking term goes into the block named by GetCteTermBlockName if the Where
                // holds one, else into Where itself. Inside that block, a nested MainTermBlock is
                // preferred.
                TermBlock cteSelectTermBlock = (mainWhere.Find(GetCteTermBlockName(mainQuery)) as TermBlock) ?? mainWhere;

                TermBlock mainTermBlock = cteSelectTermBlock.Find("MainTermBlock") as TermBlock;
            
                if (mainTermBlock != null)
                {
                    cteSelectTermBlock = mainTermBlock;
                }

                var canUseHierarchyPks = CanUseHierarchyPks(mainQuery, searchQuery, buildSearchQueryResult, joinHierAlias, useHierarchyPrimaryKeys);
                bool hasPkPath = searchQuery.FindField("Ref_s_PK") != null;
                bool hasHierPath = searchQuery.FindField("Hier_s_PK") != null;
                bool hasHierLinkId = searchQuery.FindField("Ref_s_HierarchyLinkID") != null;

                LoadSettingsFilter filter = Settings.Filter;
                // == true turns a missing filter or missing terms into false.
                bool containsRecursiveInTerms = filter?.Terms?.HasAnyRecursiveSearchField() == true;

                // EXISTS is worth building only when the search selects more than one column and
                // one of them is a row or hierarchy key.
                bool needToBuildExistsIn = searchQuery.FieldCount > 1 && (hasPkPath || hasHierPath);

                // Without recursive search fields, the search is always linked through a CTE. With
                // them, EXISTS is used when needToBuildExistsIn holds, and otherwise an IN term on
                // Id.
                if (!containsRecursiveInTerms)
                {
                    BuildResultsCte(
                        mainGroup,
                        mainQuery,
                        searchQuery,
                        cteSelectTermBlock,
                        joinHierAlias,
                        addComplexTerm: canUseHierarchyPks);
                }
                else if (needToBuildExistsIn)
                {
                    // The hierarchy condition is added only when a hierarchy key column is
                    // actually selected.
                    BuildResultsExistsIn(
                        mainGroup,
                        mainQuery,
                        searchQuery,
                        cteSelectTermBlock,
                        joinHierAlias,
                        addComplexTerm: canUseHierarchyPks && (hasHierPath || hasHierLinkId));
                }
                else
                {
                    // Если поиск возвращает только ID, то нет смысла делать тяжелую конструкцию SELECT FROM WHERE EXISTS(...),
                    // лучше тогда сделать SELECT FROM WHERE ID IN (...)

                    cteSelectTermBlock.AddOneOfTerm(canUseHierarchyPks ? joinHierAlias : mainAlias, SystemFields.Id, searchQuery);
                }
            }

            // With the optimization on, the full set of owner, state and desktop terms is added to
            // the main query, and access terms only when the access check belongs there. Without
            // it, only access terms are added, and only in that case.
            bool changeCheckAccess = CanApplySearchQueryFieldsOptimization();
            if (changeCheckAccess)
            {
                AddTerms(mainGroup, mainAlias, mainQuery, mainWhere, linked: false, addAccessTerms: AccessGateway.AccessCheckInMainQuery);
            }
            else if (AccessGateway.AccessCheckInMainQuery)
            {
                AddAccessTerms(mainGroup, mainAlias, mainQuery, mainWhere);
            }

            // Инициализационные запросы, которые были нужны для построения условий поиска.
            mainQuery.InitializationQueries.AddRange(searchQuery.InitializationQueries);
            // The initialization queries now belong to the main query; clearing them stops the
            // same queries from being carried twice.
            searchQuery.InitializationQueries.Clear();
        }

        /// <summary>
        /// Links the main rows through EXISTS (SELECT 1 FROM search AS ResultsJoin WHERE ...). The
        /// condition matches the main key to the search key column, plus a hierarchy condition when
        /// addComplexTerm is set.
        /// </summary>
        private void BuildResultsExistsIn(
            ParameterGroup mainGroup,
            SelectQueryBuilder mainQuery,
            SelectQueryBuilder searchQuery,
            TermBlock cteSelectTermBlock,
            string joinHierAlias,
            bool addComplexTerm)
        {
            // Если не переместить, то выйдет ошибка "MoreOne records"
            searchQuery.MoveRecursiveQueriesTo(mainQuery);

            string searchPkFieldAlias;
            SystemFields mainPkField;
            if (!CanApplySearchQueryFieldsOptimization())
            {
                searchPkFieldAlias = "Ref_s_PK";
                mainPkField = ParameterGroupsGateway.RowKey(mainGroup);
            }
            else
            {
                searchPkFieldAlias = "Ref_s_ObjectID";
                mainPkField = SystemFields.ObjectID;
            }

            // Wraps the search query under the alias ResultsJoin and selects the constant 1, since
            // EXISTS only tests for a row.
            SelectQueryBuilder results = SelectQueryBuilder
                .Create(searchQuery, "ResultsJoin", Database)
                .AddValueField(1);

            TermBlock resultsBlock = results.Where.AddBlock(LogicalOperatorType.And);

            bool hasHierLinkId = searchQuery.FindField("Ref_s_HierarchyLinkID") != null;
            // The hierarchy link id is used when the search selects it; otherwise the hierarchy Id
            // under Hier_s_PK.
            SystemFields hierIdField = hasHierLinkId ? SystemFields.HierarchyLinkID : SystemFields.Id;
            string hierIdFieldAlias = hasHierLinkId ? "Ref_s_HierarchyLinkID" : "Hier_s_PK";

            if (addComplexTerm)
            {
                string hierId = Field(joinHierAlias, hierIdField);
                TermBlock hierBlock = resultsBlock;
                // When there is no parent id (0) or the inheritance level is negative, an OR block
                // also lets rows with a null hierarchy id match. Otherwise the equality goes
                // straight into the AND block.
                if (ComplexHierarchyParentId == 0 || ComplexHierarchyInheritanceLevel < 0)
                {
                    hierBlock = resultsBlock.AddBlock(LogicalOperatorType.Or);
                    hierBlock.AddTerm(hierId, OperationType.Is, Database.ValuesManager.NullValueString);
                }

                hierBlock.AddTerm("ResultsJoin", hierIdFieldAlias, OperationType.Equal, hierId);
            }

            // The key pairing here must match the aliases that TryRelinkPrimaryKey selected, or no
            // row will match.
            resultsBlock.AddTerm(mainGroup, mainPkField, OperationType.Equal, "ResultsJoin", searchPkFieldAlias);

            cteSelectTermBlock.AddOneOfExistsTerm(results);
        }

        /// <summary>
        /// Registers the search query as a recursive CTE of the main query: its recursive queries
        /// are moved over and its DISTINCT rows are added to the union. Returns the CTE name, which
        /// is either the given name or SearchQueryCte_2 built through the database naming.
        /// </summary>
        private static string BuildSearchQueryCte(SelectQueryBuilder mainQuery, SelectQueryBuilder searchQuery, string targetSearchQueryCteName = null)
        {
            string searchQueryCteName = targetSearchQueryCteName ?? BuildSearchQueryCteName(mainQuery.Database);

            searchQuery.MoveRecursiveQueriesTo(mainQuery);
            CTEQueryBuilder searchResultQuery = mainQuery.CreateRecursiveQuery(searchQueryCteName);

            searchResultQuery.RecursiveUnion.AddSelectQuery(searchQuery.Distinct());

            // CTE columns follow the order of the search fields. A field without an alias is named
            // by its bare column name.
            foreach (QueryField targetField in searchQuery.Fields)
            {
                string fieldAlias = targetField.Alias;
                if (string.IsNullOrEmpty(fieldAlias))
                {
                    fieldAlias = targetField.NameOnly;
                }

                searchResultQuery.AddField(fieldAlias);
            }

            return searchQueryCteName;
        }

        /// <summary>
        /// Links the main rows to the search CTE. With no parent id it uses a right outer join plus
        /// an IS NOT NULL term; otherwise an EXISTS subquery over the CTE. Either way the main key
        /// is matched to the CTE's key column.
        /// </summary>
        private void BuildResultsCte(
            ParameterGroup mainGroup,
            SelectQueryBuilder mainQuery,
            SelectQueryBuilder searchQuery,
            TermBlock cteSelectTermBlock,
            string joinHierAlias,
            bool addComplexTerm)
        {
            string searchQueryCteName = BuildSearchQueryCte(mainQuery, searchQuery);

            string searchPkFieldAlias;
            SystemFields mainPkField;
            if (!CanApplySearchQueryFieldsOptimization())
            {
                searchPkFieldAlias = "Ref_s_PK";
                mainPkField = ParameterGroupsGateway.RowKey(mainGroup);
            }
            else
            {
                searchPkFieldAlias = "Ref_s_ObjectID";
                mainPkField = SystemFields.ObjectID;
            }

            SelectQueryBuilder results = null;

            TermBlock resultsBlock;
            // The IS NOT NULL term on the CTE key keeps only main rows that found a match in the
            // join.
            if (ComplexHierarchyParentId == 0)
            {
                Join join = mainQuery.AddJoin(searchQueryCteName, searchQueryCteName, JoinType.RightOuter, isTemporary: true); // the query's own CTE: no schema
                cteSelectTermBlock.AddTerm(searchQueryCteName, searchPkFieldAlias, OperationType.IsNot, Database.ValuesManager.NullValueString);
                resultsBlock = join.On.AddBlock(LogicalOperatorType.And);
            }
            else
            {
                // Если не делать через EXISTS, тогда не будет работать подзапрос в CTE searchQueryCteName (выходит ошибка консистентности схемы)

                results = SelectQueryBuilder
                    .Create(searchQueryCteName, Database)
                    .AddValueField(1);

                resultsBlock = results.Where.AddBlock(LogicalOperatorType.And);
            }

            if (addComplexTerm)
            {
                bool hasHierPath = searchQuery.FindField("Hier_s_PK") != null;
                bool hasHierLinkId = searchQuery.FindField("Ref_s_HierarchyLinkID") != null;

                // The hierarchy condition needs a non-negative inheritance level and a hierarchy
                // key column in the CTE.
                if (ComplexHierarchyInheritanceLevel >= 0 && (hasHierPath || hasHierLinkId))
                {
                    SystemFields hierIdField = hasHierLinkId ? SystemFields.HierarchyLinkID : SystemFields.Id;
                    string hierIdFieldAlias = hasHierLinkId ? "Ref_s_HierarchyLinkID" : "Hier_s_PK";

                    string hierId = Field(searchQueryCteName, hierIdFieldAlias);

                    var termBlockComplexTerm = resultsBlock.AddBlock(LogicalOperatorType.Or);

                    // Adds joinHier.Id = cte.Hier_s_PK (or the HierarchyLinkID pair) as the first
                    // alternative of the OR block.
                    termBlockComplexTerm.AddTerm(joinHierAlias, hierIdField, OperationType.Equal, EscapedValue.Create(hierId, hierId));

                    // Unless only hierarchy links are wanted, rows with no hierarchy id are
                    // accepted as well.
                    if (!Settings.HierarchyLinksOnly)
                    {
                        termBlockComplexTerm.AddTerm(joinHierAlias, hierIdField, OperationType.Is, Database.ValuesManager.NullValueString);
                    }
                }
            }

            resultsBlock.AddTerm(mainGroup, mainPkField, OperationType.Equal, searchQueryCteName, searchPkFieldAlias);

            // Only the EXISTS variant still has to be attached; the join variant already placed
            // its conditions in the join's ON clause.
            if (ComplexHierarchyParentId != 0)
            {
                cteSelectTermBlock.AddOneOfExistsTerm(results);
            }
        }

        /// <summary>
        /// Возвращает необходимо ли применять оптимизацию SELECT-запроса, если нам нужно только получить значения в первичных столбцах
        /// </summary>
        private bool CanApplySearchQueryFieldsOptimization()
        {
            // True only on SQL Server and when the level type is not None.
            return DatabaseServer == DatabaseServerType.SqlServer &&
                ComplexHierarchyLevelObjectsType != ComplexHierarchyLevelObjectsType.None;
        }

        /// <summary>
        /// Hierarchy keys can be used when they are requested or the Eo context item is set, the
        /// search produced them, and the hierarchy alias is joined in the main query. A search that
        /// selects a single hierarchy column makes the result true regardless of these.
        /// </summary>
        private static bool CanUseHierarchyPks(SelectQueryBuilder query, SelectQueryBuilder searchQuery, BuildSearchQueryResult buildSearchQueryResult, string joinHierAlias, bool useHierarchyPrimaryKeys)
        {
            object eo = query.GetContextItem(QueryContextKeys.Eo);
            Join hierJoin = string.IsNullOrEmpty(joinHierAlias) ? null : query.GetJoinByAlias(joinHierAlias);

            bool canUseHierarchyPks = (useHierarchyPrimaryKeys || eo != null)
                 && buildSearchQueryResult.UseHierarchyPrimaryKeys
                 && (hierJoin != null);

            if (ContainsSelectFromHierarchy(searchQuery))
            {
                canUseHierarchyPks = true;
            }

            return canUseHierarchyPks;
        }

        private static string BuildSearchQueryCteName(DatabaseGateway database)
        {
            return database.Naming.GetFieldName("SearchQueryCte_2");
        }

        /// <summary>
        /// True only for a search with exactly one field that is a hierarchy key or comes from a
        /// table joined in the search itself. Parentheses are removed from the name, for example
        /// "(Hier_s_PK)" matches, and the comparison ignores case.
        /// </summary>
        private static bool ContainsSelectFromHierarchy(SelectQueryBuilder searchQuery)
        {
            if (searchQuery.FieldCount == 1)
            {
                QueryField orderFieldProperty = searchQuery.Fields.FirstOrDefault();

                if (orderFieldProperty != null)
                {
                    string name = orderFieldProperty.NameOnly.ToUpperInvariant().RemoveParentheses();

                    if (name.Equals("hierPk", StringComparison.OrdinalIgnoreCase) ||
                        name.Equals("Hier_s_PK", StringComparison.OrdinalIgnoreCase) ||
                        name.Equals("Ref_s_HierarchyLinkID", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    string tableName = orderFieldProperty.TableName;

                    // A single field read through one of the search query's joins also counts as
                    // selecting from the hierarchy.
                    if (searchQuery.GetJoinByAlias(tableName) != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// AttachSearchQuery finds a block only if it was added under exactly this name. The select
        /// alias is preferred, then the table alias, then the table name.
        /// </summary>
        private static string GetCteTermBlockName(SelectQueryBuilder query)
        {
            return "сteTB:" + (query.SelectAlias ?? query.TableAlias ?? query.TableName);
        }

        /// <summary>
        /// Builds a name of the form alias:level.index; for example table alias m, level 1, index 2
        /// gives "m:1.2".
        /// </summary>
        private static string GetGroupTermBlockName(SelectQueryBuilder query, int termLevel, int termIndex)
        {
            return $"{query.TableAlias ?? query.TableName}:{termLevel}.{termIndex}";
        }

        /// <summary>
        /// Adds the revision terms to a new AND block named Filter in the filter query and runs the
        /// group-term and search-rule steps on them. It returns the query held by the arguments
        /// afterwards.
        /// </summary>
        protected internal SelectQueryBuilder AddSelectRevisionsTerms(ParameterGroup mainGroup, SelectQueryBuilder filterQuery, TermGroup selectRevisionTerms)
        {
            var filterBlock = filterQuery.Where.AddBlock(LogicalOperatorType.And, "Filter");
            var addGroupTermsArgs = new AddGroupTermsArgs(
                filterQuery,
                filterQuery,
                mainGroup,
                selectRevisionTerms,
                filterBlock,
                0,
                0,
                true,
                false,
                true,
                false,
                true,
                JoinType.RightOuter,
                filterQuery.SelectAlias,
                true);

            AddGroupTerms(addGroupTermsArgs);

            return addGroupTermsArgs.Query;
        }

        /// <summary>
        /// Hook that does nothing by default; derived readers may change the filter query of the
        /// digital structure CTE.
        /// </summary>
        protected internal virtual void OnBuildDigitalStructureCteFilterQuery(SelectQueryBuilder filterQuery, ParameterGroup mainGroup)
        {
        }

        /// <summary>
        /// Group terms are added first and search rules after them, both with the same arguments.
        /// </summary>
        private void AddGroupTerms(AddGroupTermsArgs args)
        {
            AddGroupTermsCore(args);

            AddSearchRules(args);
        }
    }
}

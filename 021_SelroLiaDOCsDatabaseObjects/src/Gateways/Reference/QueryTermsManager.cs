/*
 * Appends filter terms and joins to query builders for reference data. These cover version and
 * client-view filters for update queries, class and id filters, deletion, state and access filters
 * for reads, a recursive tree query for hierarchy loading, and predicates translated from a search
 * TermGroup. AddSearchTerms calls BuildSearchQuery, which adds the AddAdditionalTerms filters and
 * then walks the term tree with AddGroupTerms. AddGroupTerms calls itself for nested groups and
 * calls BuildSearchQuery again for subquery terms. AddSimpleHierarchyTerms reuses
 * AddAdditionalTerms and, when asked, AddSearchTerms on both halves of its recursive query. Apart
 * from the builders themselves, the only state passed between calls is the ref isEmpty flag, and
 * AddGroupTerms rewrites the operation and value of the search terms it reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference
{
    /// <summary>
    /// Holds no state of its own; the methods write into the query builders and term blocks passed
    /// in, so the caller decides which query receives the terms.
    /// </summary>
    static class QueryTermsManager
    {
        /// <summary>
        /// A positive objectId narrows the query to that one object by Id. Zero or a negative value
        /// adds no id term, so only the version terms from the overload below apply.
        /// </summary>
        public static void AddUpdateTerms(ReferenceGateway referenceGateway, QueryBuilder query, int objectId, string alias = null)
        {
            if (objectId > 0)
                query.WithTerm(alias, SystemFields.Id, OperationType.Equal, objectId);
            
            AddUpdateTerms(referenceGateway, query, alias);
        }

        /// <summary>
        /// Adds the terms that pick which stored version of a record an update touches, reading
        /// SupportsDesktop, UpdateActualVersion and ClientViewId from the gateway. Unlike the
        /// context overloads, it never adds an alternative block.
        /// </summary>
        public static void AddUpdateTerms(ReferenceGateway referenceGateway, QueryBuilder query, string alias = null)
        {
            // With desktop support the gateway's own client view row is targeted: for example,
            // UpdateActualVersion false and ClientViewId 5 give IsActualVersion = 0 and
            // ClientViewId = 5. Without it, only IsActualVersion = 1 is required.
            if (referenceGateway.SupportsDesktop)
                query.WithTerm(alias, SystemFields.IsActualVersion, OperationType.Equal, (referenceGateway.UpdateActualVersion ? 1 : 0))
                    .WithTerm(alias, SystemFields.ClientViewId, OperationType.Equal, referenceGateway.ClientViewId);
            else
                query.WithTerm(alias, SystemFields.IsActualVersion, OperationType.Equal, 1);
        }

        /// <summary>
        /// Unlike AddUpdateTerms, the id is not checked for being positive: it always becomes a
        /// one-element ID list, so an id of 0 is matched literally. Version terms then come from
        /// the context overload, which adds no second id term.
        /// </summary>
        public static void AddCommonTableTerms(ReferenceGateway referenceGateway, ImportContext context, QueryBuilder query, int objectId, int masterGroupId, string alias = null)
        {
            AddCommonTableTerms(referenceGateway, context, query, new[] { objectId }, masterGroupId, alias);
            
            AddUpdateTerms(referenceGateway, context, query, alias);
        }

        /// <summary>
        /// Restricts rows to class masterGroupId and to IDs contained in objectIds, both added as
        /// top-level terms of the query.
        /// </summary>
        public static void AddCommonTableTerms(ReferenceGateway referenceGateway, ImportContext context, QueryBuilder query, IEnumerable<int> objectIds, int masterGroupId, string alias = null)
        {
            query.WithTerm(alias, SystemFields.ClassID, OperationType.Equal, masterGroupId)
                .WithOneOfTerm(alias, SystemFields.ID, objectIds);
        }

        /// <summary>
        /// Same id rule as the overload without context: only a positive objectId adds an Id term
        /// before the version terms.
        /// </summary>
        public static void AddUpdateTerms(ReferenceGateway referenceGateway, ImportContext context, QueryBuilder query, int objectId, string alias = null)
        {
            if (objectId > 0)
                query.WithTerm(alias, SystemFields.Id, OperationType.Equal, objectId);
            
            AddUpdateTerms(referenceGateway, context, query, alias);
        }

        public static void AddUpdateTerms(ReferenceGateway referenceGateway, ImportContext context, QueryBuilder query, string alias = null)
        {
            // A null context counts as false, so only the gateway's own view block is added unless
            // the context has SendVersionAndDates set to true.
            AddUpdateTerms(referenceGateway, context?.SendVersionAndDates == true, query, alias);
        }

        /// <summary>
        /// With desktop support the terms go into a block from AddBlockInversed that holds one or
        /// two inner blocks, each pairing IsActualVersion with ClientViewId. Without desktop
        /// support, only IsActualVersion = 1 is required.
        /// </summary>
        public static void AddUpdateTerms(ReferenceGateway referenceGateway, bool withActualVersion, QueryBuilder query, string alias = null)
        {
            if (referenceGateway.SupportsDesktop)
            {
                var logicalOrBlock = query.Where.AddBlockInversed();

                if (withActualVersion)
                {
                    // Only when withActualVersion is true: this inner block matches rows with
                    // IsActualVersion = 1 and ClientViewId 0, next to the gateway's own view block
                    // added below.
                    var versionBlock = logicalOrBlock.AddBlockInversed();
                    versionBlock.AddTerm(alias, SystemFields.IsActualVersion, OperationType.Equal, 1);
                    versionBlock.AddTerm(alias, SystemFields.ClientViewId, OperationType.Equal, 0);
                }

                // Always added under desktop support; for example, UpdateActualVersion true and
                // ClientViewId 3 give IsActualVersion = 1 and ClientViewId = 3.
                var updateBlock = logicalOrBlock.AddBlockInversed();
                updateBlock.AddTerm(alias, SystemFields.IsActualVersion, OperationType.Equal, (referenceGateway.UpdateActualVersion ? 1 : 0));
                updateBlock.AddTerm(alias, SystemFields.ClientViewId, OperationType.Equal, referenceGateway.ClientViewId);
            }
            else
            {
                query.WithTerm(alias, SystemFields.IsActualVersion, OperationType.Equal, 1);
            }
        }

        /// <summary>
        /// Adds version, deletion, state and access filters for one table alias into the given
        /// where block; rootQuery is only handed to AccessGateway. loadVersion -1 means the actual
        /// version only, 0 the default selection, and a positive value a specific CurrentVersionId.
        /// Load adds no IsDeleted term, DeletedOnly requires IsDeleted = 1, and any other setting
        /// requires IsDeleted = 0.
        /// </summary>
        public static void AddAdditionalTerms(Gateway gateway, ParameterGroup mainGroup, string tableAlias, SelectQueryBuilder rootQuery, TermBlock where, bool supportsDesktop, AccessRightsMode checkAccess, DeletedLoadSettings deleted, 
            List<ReferenceDataObject.States> states, int loadVersion = 0)
        {
            // The view id always comes from the gateway, even when supportsDesktop is taken from
            // another group, as in the join case of AddGroupTerms.
            var clientViewId = gateway.ClientViewId;

            if (supportsDesktop)
            {
                // A positive client view gets an Or block of alternatives: the versionBlock with
                // its version and deletion terms, and for loadVersion 0 an extra block for the
                // view's own rows.
                if (clientViewId > 0)
                {
                    var commandBlock = where.AddBlock(LogicalOperatorType.Or);
                    var versionBlock = commandBlock.AddBlock(LogicalOperatorType.And);

                    if (loadVersion == -1)
                    {
                        versionBlock.AddTerm(tableAlias, SystemFields.IsActualVersion, OperationType.Equal, 1);
                    }
                    else if (loadVersion == 0)
                    {
                        versionBlock.AddTerm(tableAlias, SystemFields.IsActualVersion, OperationType.Equal, 1);
                        // For loadVersion 0, the actual rows of other views are taken here and
                        // this view's rows come from the updateBlock below. For example, view 7
                        // gives (IsActualVersion = 1 AND ClientViewId <> 7 ...) OR
                        // (IsActualVersion = 0 AND ClientViewId = 7).
                        versionBlock.AddTerm(tableAlias, SystemFields.ClientViewId, OperationType.NotEqual, clientViewId);
                    }
                    else
                    {
                        // A positive loadVersion selects rows by CurrentVersionId and never adds
                        // the view's own block, so no ClientViewId term applies.
                        versionBlock.AddTerm(tableAlias, SystemFields.CurrentVersionId, OperationType.Equal, loadVersion);
                    }

                    if (deleted != DeletedLoadSettings.Load)
                    {
                        if (deleted == DeletedLoadSettings.DeletedOnly)
                        {
                            versionBlock.AddTerm(tableAlias, SystemFields.IsDeleted, OperationType.Equal, 1);
                        }
                        else
                        {
                            versionBlock.AddTerm(tableAlias, SystemFields.IsDeleted, OperationType.Equal, 0);
                        }
                    }

                    // The view's own rows are skipped when only deleted rows are wanted; when they
                    // are added, they get no IsDeleted term of their own.
                    if (deleted != DeletedLoadSettings.DeletedOnly)
                    {
                        if (loadVersion == 0)
                        {
                            var updateBlock = commandBlock.AddBlock(LogicalOperatorType.And);
                            updateBlock.AddTerm(tableAlias, SystemFields.IsActualVersion, OperationType.Equal, 0);
                            updateBlock.AddTerm(tableAlias, SystemFields.ClientViewId, OperationType.Equal, clientViewId);
                        }
                    }
                }
                else
                {
                    // Without a positive client view there is no alternative block: loadVersion 0
                    // and -1 both mean IsActualVersion = 1, and terms go straight into where.
                    if (loadVersion <= 0)
                    {
                        where.AddTerm(tableAlias, SystemFields.IsActualVersion, OperationType.Equal, 1);
                    }
                    else
                    {
                        where.AddTerm(tableAlias, SystemFields.CurrentVersionId, OperationType.Equal, loadVersion);
                    }

                    if (deleted != DeletedLoadSettings.Load)
                    {
                        if (deleted == DeletedLoadSettings.DeletedOnly)
                        {
                            where.AddTerm(tableAlias, SystemFields.IsDeleted, OperationType.Equal, 1);
                        }
                        else
                        {
                            where.AddTerm(tableAlias, SystemFields.IsDeleted, OperationType.Equal, 0);
                        }
                    }
                }                
            }
            else if (!mainGroup.SupportsDesktop)
            {
                where.AddTerm(tableAlias, SystemFields.IsActualVersion, OperationType.Equal, 1);

                // This branch runs only when neither flag supports desktop. With supportsDesktop
                // false and mainGroup.SupportsDesktop true, no version or deletion terms are added
                // anywhere.
                if (deleted != DeletedLoadSettings.Load)
                {
                    if (deleted == DeletedLoadSettings.DeletedOnly)
                    {
                        where.AddTerm(tableAlias, SystemFields.IsDeleted, OperationType.Equal, 1);
                    }
                    else
                    {
                        where.AddTerm(tableAlias, SystemFields.IsDeleted, OperationType.Equal, 0);
                    }
                }
            }

            // States are matched as alternatives in their own Or block; a null or empty list adds
            // nothing.
            if (states?.Count > 0)
            {
                int hasNotTerm = 0;
                var stateBlock = where.AddBlock(LogicalOperatorType.Or);

                // AllUsers is not matched by state alone: it also requires Executor to be one of
                // the session user's group IDs, with zero and negative IDs dropped.
                if (states.Any(x => x == ReferenceDataObject.States.AllUsers))
                {
                    var notBlock = stateBlock.AddBlock(LogicalOperatorType.And);
                    notBlock.AddTerm(tableAlias, SystemFields.State, OperationType.Equal, (int)ReferenceDataObject.States.AllUsers);
                    notBlock.AddOneOfTerm(tableAlias, SystemFields.Executor, gateway.Session.Access.UserGroupIDs.Where(x => x > 0));
                    hasNotTerm++;
                }

                // The remaining states go into one IsOneOf term. For example, [AllUsers, X] has
                // Count 2 > 1, so X is added, while [AllUsers] alone adds no second term.
                if (states.Count > hasNotTerm)
                    stateBlock.AddOneOfTerm(tableAlias, SystemFields.State, states.Where(s => (s != ReferenceDataObject.States.AllUsers)).Select(s => (int)s));
            }

            // Access terms for reading objects are added only when the Enabled flag is set; the
            // hierarchy caller passes None, and the join and search callers pass the group's own
            // CheckAccess.
            if (checkAccess.HasFlag(AccessRightsMode.Enabled))
            {
                new AccessGateway(gateway).AddAccessTerms(mainGroup, tableAlias, rootQuery, where, AccessCommandId.ObjectRead);
            }
        }

        /// <summary>
        /// Restricts the main group's RecordId to the records found by the search. When the root
        /// query already uses the main group's alias, BuildSearchQuery writes the terms into
        /// rootQuery itself and returns a null query, so nothing more is added here.
        /// </summary>
        public static void AddSearchTerms(ReferenceGateway referenceGateway, SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroupCollection groups,
            TermGroup terms, DataLoadSettings loadSettings, int parentRecordId)
        {
            if (BuildSearchQuery(referenceGateway, query, mainGroup, groups, terms, loadSettings, parentRecordId, out var searchQuery) && searchQuery != null)
                query.WithOneOfTerm(mainGroup, SystemFields.RecordId, searchQuery);
        }

        /// <summary>
        /// Limits the query to records in a subtree. inheritanceLevel 1 only matches direct
        /// children of parentRecordIds. Any other value builds a recursive query named Tree and
        /// inner-joins it: a positive value caps the depth, and zero or less leaves it unlimited.
        /// </summary>
        public static void AddSimpleHierarchyTerms(ReferenceGateway referenceGateway, SelectQueryBuilder query, DataLoadSettings loadSettings,
            IEnumerable<int> parentRecordIds, int inheritanceLevel, bool addSearchTerms = false)
        {
            var database = referenceGateway.Database;
            var mainGroup = referenceGateway.Group;

            // только первый уровень (дети)
            if (inheritanceLevel == 1)
            {
                query.WithOneOfTerm(referenceGateway.Alias(mainGroup), SystemFields.Parent, parentRecordIds);
                return;
            }

            // Level is computed when the depth must be capped or when sorting by level is
            // requested.
            bool sortByLevel = inheritanceLevel > 0 || loadSettings.Sorting?.SortByLevel == true;

            // The Tree table holds PK (the record id), ID, ParentID and, if needed, Level; PK is
            // what the main query joins on at the end.
            var cte = query.CreateRecursiveQuery(referenceGateway.Table("Tree")).AddField(referenceGateway.Field("PK"), ParameterTypeId.Int, isPrimaryKey: true).AddField(referenceGateway.Field("ID")).AddField(referenceGateway.Field("ParentID"))
                .AddFieldIf(sortByLevel, referenceGateway.Field("Level"));

            var queryAlias = referenceGateway.Alias(mainGroup);

            // Anchor part of the recursion: the starting rows, all at level 1.
            var queryPart1 = cte.RecursiveUnion.AddSelect(mainGroup, queryAlias)
                .AddField(queryAlias, SystemFields.RecordId)
                .AddField(queryAlias, SystemFields.Id)
                .AddField(queryAlias, SystemFields.Parent);

            if (sortByLevel)
                queryPart1.AddField("1");

            // With no parent list, the anchor is all root records (Parent = 0). With
            // IncludeParents, the listed records themselves start the tree; otherwise their
            // children do.
            if (parentRecordIds == null)
                queryPart1.WithTerm(queryAlias, SystemFields.Parent, OperationType.Equal, 0);
            else
                queryPart1.WithOneOfTerm(queryAlias, loadSettings.TreeMode == DataLoadSettings.LoadTreeMode.IncludeParents ? SystemFields.Id : SystemFields.Parent, parentRecordIds);

            // Both halves get the same version, deletion and state filters, without access checks
            // and with loadVersion 0.
            AddAdditionalTerms(referenceGateway, mainGroup, queryAlias, query, queryPart1.Where, mainGroup.SupportsDesktop, AccessRightsMode.None, loadSettings.Deleted, loadSettings.States);

            // Recursive part: rows whose Parent equals an ID already in Tree, one level deeper
            // than the matching Tree row.
            var queryPart2 = cte.RecursiveUnion.AddSelect(mainGroup, queryAlias)
                .AddField(queryAlias, SystemFields.RecordId)
                .AddField(queryAlias, SystemFields.Id)
                .AddField(queryAlias, SystemFields.Parent);

            if (sortByLevel)
            {
                var levelTerm = $"({referenceGateway.Field("t", "Level")} + 1)";
                queryPart2.AddField(string.Empty, levelTerm, string.Empty);
            }
                
            // PostgreSQL takes Tree as a plain table with the link condition in WHERE; other
            // servers use an inner join on the temporary table.
            if (database.DatabaseServer == DatabaseServerType.PostgreSql)
            {
                queryPart2.AddTable(queryPart2.Table("Tree"), "t", false)
                    .WithTerm(referenceGateway.Field("t", "ID"), OperationType.Equal, referenceGateway.Field(queryAlias, SystemFields.Parent));
            }
            else
            {
                queryPart2.AddTemporaryTableJoin(queryPart2.Table("Tree"), "t", JoinType.Inner).On.AddTerm("t", "ID", OperationType.Equal, queryAlias, SystemFields.Parent);
            }

            // Example: inheritanceLevel 3 lets only rows at levels 1 and 2 produce children, so
            // the deepest rows have level 3.
            if (inheritanceLevel > 0)
                queryPart2.WithTerm("t", "Level", OperationType.LessThan.GetOperation(), inheritanceLevel);

            AddAdditionalTerms(referenceGateway, mainGroup, queryAlias, query, queryPart2.Where, mainGroup.SupportsDesktop, AccessRightsMode.None, loadSettings.Deleted, loadSettings.States);

            ParameterGroupCollection searchGroups;
            // Search terms are applied to each half separately, with only the main group available
            // for joins and no parent record.
            if (addSearchTerms)
            {
                searchGroups = new ParameterGroupCollection(new[] { mainGroup });
                AddSearchTerms(referenceGateway, queryPart1, mainGroup, searchGroups, loadSettings.SearchTerms, loadSettings, 0);
                AddSearchTerms(referenceGateway, queryPart2, mainGroup, searchGroups, loadSettings.SearchTerms, loadSettings, 0);
            }

            // The join target depends on whether the builder emits the tree as a table variable or
            // as a named table.
            string cteTableName = cte.CreateTableVariable ? cte.TableVariableName : cte.Table;

            // This inner join drops every main-query row whose RecordId was not collected in Tree;
            // the alias t here belongs to the main query, not to the recursive part.
            query.AddTemporaryTableJoin(cteTableName, "t", JoinType.Inner).On.AddTerm("t", "PK", OperationType.Equal, referenceGateway.Alias(mainGroup), 
                SystemFields.RecordId);

            // Level ordering is inserted before any existing order, so records come out level by
            // level.
            if (loadSettings.Sorting?.SortByLevel == true)
                query.InsertOrderFirst(query.Field("t", "Level"));
        }

        /// <summary>
        /// Translates one TermGroup into a block under parentBlock, using the group's operator and
        /// recursing for nested groups. Fields on other groups are reached through left outer joins
        /// added to query along each field's path, and existing joins are reused. isEmpty turns
        /// false once a plain term or a non-null subquery is added, and search terms are modified
        /// in place.
        /// </summary>
        public static void AddGroupTerms(ReferenceGateway referenceGateway, SelectQueryBuilder rootQuery, SelectQueryBuilder query, ParameterGroup mainGroup,
            ParameterGroupCollection groups, TermGroup terms, TermBlock parentBlock, DataLoadSettings loadSettings, int parentRecordId, ref bool isEmpty)
        {
            var database = referenceGateway.Database;
            var systemFunctions = database.SystemFunctions;
            var clientViewId = referenceGateway.ClientViewId;

            // The TermGroup operator is cast directly to LogicalOperatorType, so both enums must
            // share numeric values.
            var block = parentBlock.AddBlock((LogicalOperatorType)terms.Operator);

            foreach (var item in terms.Items)
            {
                if (item.IsGroup)
                {
                    // Nested groups become nested blocks under this block and share the same
                    // isEmpty flag.
                    AddGroupTerms(referenceGateway, rootQuery, query, mainGroup, groups, (TermGroup)item, block, loadSettings, parentRecordId, ref isEmpty);
                    continue;
                }

                if (item.IsSubquery)
                {
                    var subquery = (SubqueryTerm)item;
                    var subqueryTerms = subquery.Filter.Terms;

                    // Subquery filters go through BuildSearchQuery against rootQuery. If that puts
                    // the terms straight into rootQuery.Where, it returns a null query and nothing
                    // is added to this block.
                    if (BuildSearchQuery(referenceGateway, rootQuery, mainGroup, groups, subqueryTerms, loadSettings, parentRecordId, out var subSearchQuery))
                    {
                        if (subSearchQuery != null)
                        {
                            block.AddOneOfTerm(mainGroup, SystemFields.RecordId, subSearchQuery);
                            isEmpty = false;
                        }
                    }

                    continue;
                }

                var term = (SearchTerm)item;
                var field = term.First as SearchField;
                if (field == null)
                    throw new ArgumentException("term.First as SearchField");

                SelroLia.DOCs.Data.ParameterInfo parameter = null;
                EscapedValue defaultParameterValue = null;

                var alias = string.Empty;
                ParameterGroup group = null;

                // The first id in PathToParameter is expected to be the query's own table; the
                // loop ends with group set to the last id, the group that owns the field.
                var fieldGroupIds = field.PathToParameter;
                for (var i = 0; i < fieldGroupIds.Count; i++)
                {
                    group = groups.Find(fieldGroupIds[i]) ?? throw new InvalidOperationException();

                    var aliasOld = alias;
                    // Aliases are concatenated along the path, so the same group reached by two
                    // different paths gets two distinct joins; for example, aliases A then B give
                    // AB for the second step.
                    alias += referenceGateway.Alias(group);
                    if (query.TableName == referenceGateway.Table(group, alias) && i == 0)
                        continue;

                    // A join already made for this alias, for example by an earlier term that
                    // shares the path, is reused instead of added twice.
                    if (query.GetJoin(referenceGateway.Table(group, alias)) != null)
                        continue;

                    // The previous group on the path decides which columns the new join uses.
                    var masterGroupId = fieldGroupIds[i - 1];

                    switch (group.GroupType)
                    {
                        case ParameterGroupType.Reference:
                            {
                                var groupJoin = query.AddJoin(group, alias, JoinType.LeftOuter);
                                // A group that follows itself on the path joins child rows to the
                                // previous row by Parent = previous Id.
                                if (masterGroupId == group.Key.Id)
                                {
                                    groupJoin.On.AddTerm(alias, SystemFields.Parent, OperationType.Equal, aliasOld, SystemFields.Id);
                                }
                                else
                                {
                                    var masterGroup = groups.Find(masterGroupId);
                                    // The previous group's SlaveID column is used unless this
                                    // group is its SlaveGroupId, in which case MasterID is used.
                                    var field1 = masterGroup.SlaveGroupId != group.Key.Id ? LinkSystemFields.SlaveID : LinkSystemFields.MasterID;
                                    groupJoin.On.AddTerm(alias, SystemFields.Id, OperationType.Equal, aliasOld, field1);
                                }

                                // Joined reference rows get the same filters as a direct read,
                                // placed in the ON clause so the left join still keeps unmatched
                                // outer rows. Deleted reference rows are never joined.
                                AddAdditionalTerms(referenceGateway, group, alias, rootQuery, groupJoin.On, group.SupportsDesktop, (AccessRightsMode)group.CheckAccess, DeletedLoadSettings.NotLoad, loadSettings.States);
                                break;
                            }
                        case ParameterGroupType.HierarchyTable:
                            {
                                var groupJoin = query.AddJoin(group, alias, JoinType.LeftOuter);

                                groupJoin.On.AddTerm(alias, SystemFields.Id, OperationType.Equal, aliasOld, SystemFields.Id);

                                var masterGroup = groups.Find(masterGroupId);

                                // The hierarchy gateway adds its own filters to the ON clause and
                                // copies the encryption flag from the calling gateway.
                                var complexHierarchyReferenceGateway = new ComplexHierarchyReferenceGateway(referenceGateway, masterGroup, group) { EncryptionSupported = referenceGateway.EncryptionSupported };
                                complexHierarchyReferenceGateway.AddAdditionalTerms(groupJoin.On, alias, DeletedLoadSettings.NotLoad, 0);

                                // Only for the first joined step, a positive parentRecordId
                                // restricts joined rows to that parent.
                                if (i == 1 && parentRecordId > 0)
                                    groupJoin.On.AddTerm(alias, SystemFields.Parent, OperationType.Equal, parentRecordId);
                                break;
                            }
                        // Table rows join on the same Id, client view and version as the previous
                        // row.
                        case ParameterGroupType.Table:
                            {
                                var groupJoin = query.AddJoin(group, alias, JoinType.LeftOuter);
                                groupJoin.On.AddTerm(alias, SystemFields.Id, OperationType.Equal, aliasOld, SystemFields.Id);
                                groupJoin.On.AddTerm(alias, SystemFields.ClientViewId, OperationType.Equal, aliasOld, SystemFields.ClientViewId);
                                groupJoin.On.AddTerm(alias, SystemFields.CurrentVersionId, OperationType.Equal, aliasOld, SystemFields.CurrentVersionId);
                                break;
                            }
                        case ParameterGroupType.TableOneToMany:
                            {
                                var groupJoin = query.AddJoin(group, alias, JoinType.LeftOuter);
                                groupJoin.On.AddTerm(alias, SystemFields.ID, OperationType.Equal, aliasOld, SystemFields.Id);
                                groupJoin.On.AddTerm(alias, SystemFields.ClientViewId, OperationType.Equal, aliasOld, SystemFields.ClientViewId);
                                groupJoin.On.AddTerm(alias, SystemFields.CurrentVersionId, OperationType.Equal, aliasOld, SystemFields.CurrentVersionId);
                                // Unlike the other cases, this IsDeleted term goes into the
                                // query's WHERE, not into the join condition.
                                query.WithTerm(alias, SystemFields.IsDeleted, OperationType.Equal, 0);
                                break;
                            }
                        // SlaveID is joined to the previous Id when the link's MasterGroupId is
                        // the previous group, and MasterID otherwise. Only links not deleted by a
                        // changelist, added in view 0 or the current view, and not deleted in the
                        // current view are joined; for example, view 4 accepts AddedClientViewID 0
                        // or 4.
                        case ParameterGroupType.Link:
                            {
                                if (group.LinkType == LinkType.ManyToMany)
                                    throw new NotSupportedException();

                                var field1 = LinkSystemFields.SlaveID;
                                var isReversed = !(group.MasterGroupId == masterGroupId);
                                if (isReversed)
                                    field1 = LinkSystemFields.MasterID;

                                var groupJoin = query.AddJoin(group, alias, JoinType.LeftOuter);
                                groupJoin.On.AddTerm(alias, field1, OperationType.Equal, aliasOld, SystemFields.Id);
                                groupJoin.On.AddTerm(alias, LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0);
                                groupJoin.On.AddOneOfTerm(alias, LinkSystemFields.AddedClientViewID, new[] { 0, clientViewId });
                                groupJoin.On.AddTerm(alias, LinkSystemFields.DeletedClientViewID, OperationType.NotEqual, clientViewId);
                                // Asymmetric links also exclude one Direction: 2 when not
                                // reversed, 1 when reversed.
                                if (group.IsAsymmetricLink)
                                    groupJoin.On.AddTerm(LinkSystemFields.Direction, OperationType.NotEqual, isReversed ? 1 : 2);

                                break;
                            }
                        default:
                            throw new InvalidOperationException();
                    }
                }

                // group stays null only when PathToParameter is empty.
                if (group == null) 
                    throw new InvalidOperationException(nameof(group));

                var tableAlias = alias;
                string fieldName;
                ParameterTypeId parameterType;
                // System fields use the enum name as the column name; other fields are looked up
                // in the parameters of the field's own group.
                if (field.IsSystem)
                {
                    fieldName = field.SystemField.ToString();
                    parameterType = ParameterTypeInfo.GetParameterType(field.SystemField);
                }
                else
                {
                    parameter = group.Parameters.Find(field.ParameterId) ?? throw new InvalidOperationException();
                    fieldName = parameter.FieldName;
                    parameterType = parameter.ParameterType;
                    // A default value is looked up only for non-nullable parameters of Table
                    // groups. The master key expression is passed as a delegate, and a parse
                    // failure is only logged.
                    if (!parameter.Nullable)
                    {
                        if (group.GroupType == ParameterGroupType.Table)
                        {
                            Func<string> masterKeyEx = () => referenceGateway.Field(groups.Find(group.MasterGroupId), SystemFields.Key);
                            if (!database.TryParseDefaultValue(parameter, masterKeyEx, out defaultParameterValue))
                            {
                                NLogHelper.Log.Warn(String.Format(Texts.ErrorDefaultParameterValueParsing, parameter, parameter.DefaultValue));
                            }
                        }
                    }
                }

                // On PostgreSQL, string parameters of non-system fields are compared without the
                // default substitution below.
                bool stringEmptyAsNull = !field.IsSystem && database.DatabaseServer == DatabaseServerType.PostgreSql && ParameterTypeInfo.IsString(parameter.ParameterType);

                isEmpty = false;

                // Equal, NotEqual and IsOneOf always take a value list and become one IsOneOf
                // term, negated for NotEqual; all other operations take a single value.
                switch (term.Operation)
                {
                    case (OperationType.Equal):
                    case (OperationType.NotEqual):
                    case (OperationType.IsOneOf):
                        {
                            if (!(term.Second is ValueListOperand valueList))
                                throw new ArgumentException("The second statement must be a list of values", nameof(term.Second));

                            var not = (term.Operation == OperationType.NotEqual);
                            var values = (IEnumerable)valueList.Values?.GetWrappedValue();
                            OneOfTerm termBlock;
                            // With a default value, the column is replaced by an IsNull expression
                            // over the column and that default, so a row missing from the left
                            // join is compared as the default.
                            if ((defaultParameterValue == null) || stringEmptyAsNull)
                                termBlock = block.AddOneOfTerm(tableAlias, fieldName, values, parameterType);
                            else
                                termBlock = block.AddOneOfTerm(systemFunctions.IsNull(referenceGateway.Field(tableAlias, fieldName), (string)defaultParameterValue), values, parameterType);
                            termBlock.Not = not;

                            break;
                        }
                    default:
                        {
                            // A second operand that is not a ValueOperand throws, naming its type.
                            if (!(term.Second is ValueOperand valueOperand))
                                throw new NotImplementedException(term.Second?.GetType().FullName ?? nameof(term.Second));

                            switch (term.Operation)
                            {
                                case OperationType.Equal:
                                    {
                                        if (valueOperand.Value == null)
                                            term.Operation = OperationType.Is;
                                        break;
                                    }
                                case OperationType.NotEqual:
                                    {
                                        if (valueOperand.Value == null)
                                            term.Operation = OperationType.IsNot;
                                        break;
                                    }
                                case OperationType.Contains:
                                case OperationType.NotContain:
                                    {
                                        // Contains wraps the value for a pattern match and forces
                                        // NVarChar: 'abc' becomes '%abc%', and a null value
                                        // becomes '%%'.
                                        valueOperand.Value = "%" + valueOperand.Value?.GetString() + "%";
                                        parameterType = ParameterTypeId.NVarChar;
                                        break;
                                    }
                                case OperationType.Like:
                                case OperationType.NotLike:
                                    {
                                        parameterType = ParameterTypeId.NVarChar;
                                        break;
                                    }
                                // StartsWith gives 'abc%' and EndsWith gives '%abc', both compared
                                // as NVarChar.
                                case OperationType.StartsWith:
                                    {
                                        valueOperand.Value = valueOperand.Value?.GetString() + "%";
                                        parameterType = ParameterTypeId.NVarChar;
                                        break;
                                    }
                                case OperationType.EndsWith:
                                    {
                                        valueOperand.Value = "%" + valueOperand.Value?.GetString();
                                        parameterType = ParameterTypeId.NVarChar;
                                        break;
                                    }
                                // Is and IsNot ignore the supplied value.
                                case OperationType.Is:
                                case OperationType.IsNot:
                                    valueOperand.Value = null;
                                    break;
                            }

                            // The database picks the SQL form of the operation for this parameter
                            // type, and the value is escaped with that same type.
                            var operation = database.GetOperation(term.Operation, parameterType);
                            if ((defaultParameterValue == null) || stringEmptyAsNull)
                            {
                                block.AddTerm(tableAlias, fieldName, operation, query.Escape(valueOperand.Value?.GetWrappedValue(), parameterType));
                            }
                            else
                            {
                                block.AddTerm(systemFunctions.IsNull(referenceGateway.Field(tableAlias, fieldName), (string)defaultParameterValue), operation,
                                    query.Escape(valueOperand.Value?.GetWrappedValue(), parameterType));
                            }

                            break;
                        }
                }
            }
        }

        /// <param name="searchQuery">Если текущая группа является основной, а запрос простой, то вернёт null, т.к. использовать отдельный внутренний запрос по сути необходимости нет</param>
        /// <returns>false - необходимо выйти из вызывающего метода</returns>
        private static bool BuildSearchQuery(ReferenceGateway referenceGateway, SelectQueryBuilder rootQuery, ParameterGroup mainGroup,
            ParameterGroupCollection groups, TermGroup terms, DataLoadSettings loadSettings, int parentRecordId, out SelectQueryBuilder searchQuery)
        {
            // searchQuery stays null when the terms are merged into rootQuery.
            searchQuery = null;

            TermBlock where;
            int loadVersion = 0;

            var rootQueryAlias = rootQuery.TableAlias;
            var mainGroupAlias = referenceGateway.Alias(mainGroup);
            // если подзапрос для основной группы (следовательно это простое условие), то нет смысла генерировать внутренний запрос,
            // т.к. его можно объединить с мастер-запросом 
            if (string.Equals(rootQueryAlias, mainGroupAlias, StringComparison.OrdinalIgnoreCase))
            {
                where = rootQuery.Where;
                // Only the merged case honours the requested LoadVersion; a separate subquery
                // reads with loadVersion 0.
                loadVersion = loadSettings.LoadVersion;
            }
            else
            {
                // The separate subquery selects only RecordId from the main group's table,
                // matching the IsOneOf on RecordId that callers build from it.
                searchQuery = SelectQueryBuilder.Create(referenceGateway.Table(mainGroup), referenceGateway.Database).AddField(mainGroup, SystemFields.RecordId);
                searchQuery.EncryptionSupported = referenceGateway.EncryptionSupported;
                where = searchQuery.Where;
            }

            // Access terms are built with rootQuery even when where belongs to the subquery. These
            // filters are added before the search terms and remain even if no search term follows.
            AddAdditionalTerms(referenceGateway, mainGroup, mainGroupAlias, rootQuery, where, referenceGateway.SupportsDesktop, (AccessRightsMode)mainGroup.CheckAccess, loadSettings.Deleted,
                loadSettings.States, loadVersion);

            bool isEmpty = true;
            // Joins go into whichever query owns where, so joined aliases resolve in the same
            // query as the terms that use them.
            AddGroupTerms(referenceGateway, rootQuery, searchQuery ?? rootQuery, mainGroup, groups, terms, where, loadSettings, parentRecordId, ref isEmpty);

            // True only if AddGroupTerms added a plain term or a non-null subquery; version, state
            // and access terms alone do not count.
            return !isEmpty;
        }
    }
}

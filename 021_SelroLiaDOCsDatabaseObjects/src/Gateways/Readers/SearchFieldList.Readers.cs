/*
 * Builds the joins that carry a search field's path, one parameter group at a time, into a select
 * query. GetBuildJoinAction picks a builder for the current group's type from a static table. Each
 * builder remaps the context's previous alias through the owner's alias map and reuses any join
 * already added under the new alias, otherwise adding one with its ON terms and a join mapping. It
 * then writes the new alias back to the SearchFieldResult and to the context's OutAlias and, in
 * most builders, PrevAlias. Steps must run in path order, because every builder reads PrevAlias,
 * PrevGroupId and CurrentGroupIndex as left by the step before. A negative CurrentGroupId selects
 * upward movement in hierarchies, which is why group lookups use its absolute value; any-reference
 * links may also run database queries to build a recursive CTE over every linked group's table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.ServerSetup.Configuration;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	internal static class SelectQueryJoinsBuilder
	{
        /// <summary>
        /// Joins a common-table one-to-one group onto the previous alias. The alias is rebuilt from
        /// the group and index only when this step starts a new group past the first and would
        /// otherwise reuse the previous table's alias. For example, at index 2 with PrevAlias equal
        /// to the result's alias, a group alias for index 2 replaces it.
        /// </summary>
        private static void BuildCommonTableOneToOneJoin(
            SearchFieldParameterContext context, 
            SearchFieldResult searchFieldResult)
        {
            var query = context.Args.Query;
            var aliases = context.Owner.Aliases;
            var remappedPrevAlias = aliases.TryRemapAlias(context.PrevAlias);
            var alias = searchFieldResult.Alias;

            if (context.CurrentGroupIndex > 0 && context.CurrentGroupId != context.PrevGroupId && alias == context.PrevAlias)
            {
                alias = AliasBuilder.BuildForGroup(searchFieldResult.Group, context.CurrentGroupIndex);
            }

            var remappedAlias = aliases.TryRemapAlias(alias);

            // Reusing an existing join with the same remapped alias keeps one join per path
            // segment when several fields walk the same path.
            var join = query.GetJoinByAlias(remappedAlias);

            if (join == null)
            {
                join = CreateCommonTableOneToOneJoin(searchFieldResult.Group, query, remappedPrevAlias, 
                    remappedAlias, context.JoinType, context.Args.MainGroup.Key.Id);
                query.TryAddJoinMapping(join, searchFieldResult.Group, remappedPrevAlias);
            }

            // The result keeps the remapped alias and OutAlias matches it; PrevAlias is left as
            // the caller set it.
            searchFieldResult.Alias = context.OutAlias = remappedAlias;
        }

		/// <summary>
		/// Adds a no-lock join whose rows share ObjectId and ParameterId with the previous row,
		/// take the previous row's Id as MasterId, and belong to the main group through
		/// ParameterGroupId = masterGroupId.
		/// </summary>
		internal static Join CreateCommonTableOneToOneJoin(
			ParameterGroup group,
			SelectQueryBuilder query,
            string prevAlias, 
			string tAlias, 
			JoinType joinType, 
			int masterGroupId)
		{
			Join join = query.AddJoin(group, tAlias, joinType).JoinWithNoLock();
			join.On.AddTermEquals(tAlias, SystemFields.ObjectId, prevAlias, SystemFields.ObjectId);
			join.On.AddTermEquals(tAlias, SystemFields.ParameterId, prevAlias, SystemFields.ParameterId);
			join.On.AddTermEquals(tAlias, SystemFields.MasterId, prevAlias, SystemFields.Id);
			join.On.AddTermEquals(tAlias, SystemFields.ParameterGroupId, masterGroupId);

            return join;
		}

		/// <summary>
		/// Upward hierarchy step: delegates to BuildNextLevelJoin with levelDown false.
		/// </summary>
		private static void BuildHierarchyLevelUpJoins(
            SearchFieldParameterContext context, 
            SearchFieldResult searchFieldResult, 
            ParameterGroup prevHierarchyTable = null)
        {
            BuildNextLevelJoin(context, searchFieldResult, false);
        }

        /// <summary>
        /// Downward hierarchy step: delegates to BuildNextLevelJoin with its default levelDown
        /// true.
        /// </summary>
        private static void BuildHierarchyLevelDownJoins(
            SearchFieldParameterContext context, 
            SearchFieldResult searchFieldResult, 
            ParameterGroup prevHierarchyTable = null)
        {
            BuildNextLevelJoin(context, searchFieldResult);
        }

        /// <summary>
        /// Adds two joins for one hierarchy step of a simple-hierarchy group and does nothing for
        /// any other hierarchy type. The first join reaches the group's hierarchy object table, the
        /// second reaches the target group's table by Id. Each join's alias is the result's alias
        /// with a suffix appended, so the logical alias grows along the path.
        /// </summary>
        private static void BuildNextLevelJoin(
            SearchFieldParameterContext context, 
            SearchFieldResult searchFieldResult, 
            bool levelDown = true)
        {
            if (searchFieldResult.Group.HierarchyType != ParameterGroupHierarchyType.Simple)
                return;

            var owner = context.Owner;
            var groupsGateway = owner.GroupsGateway;
            var query = context.Args.Query;
            var fromGroup = searchFieldResult.Group;
            var toGroup = groupsGateway.GetParameterGroup(Math.Abs(context.CurrentGroupId)); // get a parameter group for the hierarchical relationship between master and slave.
            // A simple-hierarchy group without a hierarchy group cannot be walked, so this throws
            // rather than building a partial join.
            var objectsTable = groupsGateway.GetHierarchyGroup(searchFieldResult.Group.Key.Id) ?? throw new InvalidOperationException("GetParameterGroup");
            var aliases = owner.Aliases;
            SystemFields targetSystemField;

            string fromAlias, toAlias, newAlias, remappedNewAlias;
            Join newJoin;

            if (levelDown)
            {
                // Downward branch: hierarchy rows whose ParentObjectId equals the current row's Id
                // are the children.
                fromAlias = aliases.TryRemapAlias(searchFieldResult.Alias);
                var newAlias1 = searchFieldResult.Alias + AliasBuilder.BuildForLevelDownHierarchy(query.Alias(objectsTable));
                var remappedNewAlias1 = aliases.TryRemapAlias(newAlias1);

                var join = query.GetJoin(remappedNewAlias1);

                if (join == null)
                {
                    join = CommonQueriesBuilder.AddJoinWithHierarchyGroup(fromGroup, remappedNewAlias1, query, context, 
                        fromAlias, objectsTable, query.Field(fromAlias, SystemFields.Id),
                        query.Field(remappedNewAlias1, SystemFields.ParentObjectId));
                    // The flag is consumed by the next BuildHierarchyTableJoin, which adds a
                    // ParentObjectId = main table Id term and clears it.
                    context.FilterChildObjects_AddParentIdTermForHierarchyJoin = true;
                }

                context.OutAlias = join.Alias;
                context.PrevAlias = searchFieldResult.Alias;
                searchFieldResult.Alias = newAlias1;
                // Going down, the target group's Id matches the hierarchy row's Id; going up, it
                // matches ParentObjectId and so lands on the parent object.
                targetSystemField = SystemFields.Id;
            }
            else
            {
                // Upward branch: IsParentObjectTerm makes BuildHierarchyTableJoin use the level-up
                // alias, and it is reset right after the call.
                context.IsParentObjectTerm = true;
                // BuildHierarchyTableJoin looks up its group from CurrentGroupId, so the call runs
                // inside a FixValue scope that sets that id to the hierarchy group's id.
                using (new FixValue<int>(context, nameof(context.CurrentGroupId), objectsTable.Key.Id, true))
                {
                    BuildHierarchyTableJoin(context, searchFieldResult);
                }
                context.IsParentObjectTerm = false;
                targetSystemField = SystemFields.ParentObjectId;
            }

            fromAlias = aliases.TryRemapAlias(searchFieldResult.Alias);
            // The level-up marker keeps the upward and downward joins to the same group under
            // distinct aliases.
            toAlias = AliasBuilder.BuildForGroup(toGroup, context.CurrentGroupIndex);
            if (!levelDown)
                toAlias = AliasBuilder.BuildForLevelUpHierarchy(toAlias);
            newAlias = searchFieldResult.Alias + toAlias;
            remappedNewAlias = aliases.TryRemapAlias(newAlias);

            newJoin = query.GetJoin(remappedNewAlias);
            if (newJoin == null)
            {
                var isDigitalStructureHierarchyJoined = false;
                newJoin = query.AddJoin(fromGroup, remappedNewAlias, context.JoinType);
                var terms = newJoin.On;
                if (levelDown)
                {
                    // A pending digital structure hierarchy join replaces the plain Id match in
                    // the downward direction. Its alias is cleared so only one join consumes it.
                    var joinedDigitalStructureHierarchyAlias = context.JoinedDigitalStructureHierarchyAlias;

                    if (!string.IsNullOrEmpty(joinedDigitalStructureHierarchyAlias))
                    {
                        terms.AddTermEquals(joinedDigitalStructureHierarchyAlias, "Ref_s_ObjectID",
                            remappedNewAlias, SystemFields.Id);
                        context.JoinedDigitalStructureHierarchyAlias = null;
                        isDigitalStructureHierarchyJoined = true;
                    }
                }

                if (!isDigitalStructureHierarchyJoined)
                    terms.AddTermEquals(remappedNewAlias, SystemFields.Id, fromAlias, targetSystemField);
                // The target group's own terms go into this join's ON block.
                owner.AddTerms(toGroup, remappedNewAlias, query, terms, false, false);

                query.TryAddJoinMapping(newJoin, fromGroup, fromAlias);
            }

            // OutAlias gets the remapped SQL alias, while the result keeps the unremapped
            // concatenated alias so the next step appends to the logical path.
            context.OutAlias = remappedNewAlias;
            context.PrevAlias = searchFieldResult.Alias;
            searchFieldResult.Alias = newAlias;
        }

        /// <summary>
        /// Joins the hierarchy-table group named by CurrentGroupId. The group alias is appended
        /// only if the full alias does not already end with it: with fullAlias "XH" and groupAlias
        /// "H" the alias stays "XH", with "X" it becomes "XH". IsParentObjectTerm switches to the
        /// level-up form of the group alias.
        /// </summary>
        private static void BuildHierarchyTableJoin(SearchFieldParameterContext context, SearchFieldResult searchFieldResult)
        {
            var args = context.Args;
            var query = args.Query;
            var owner = context.Owner;
            var groupsGateway = owner.GroupsGateway;
            var groupIndex = context.CurrentGroupIndex;
            var aliases = owner.Aliases;
            var remappedPrevAlias = aliases.TryRemapAlias(context.PrevAlias);
            var group = groupsGateway.GetParameterGroup(Math.Abs(context.CurrentGroupId)) ?? throw new InvalidOperationException("GetParameterGroup");
            var fullAlias = searchFieldResult.Alias;
            var groupAlias = AliasBuilder.BuildForGroup(group, groupIndex);
            if (context.IsParentObjectTerm)
                groupAlias = AliasBuilder.BuildForLevelUpHierarchy(groupAlias);
            var newAlias = fullAlias;
            if (!fullAlias.EndsWith(groupAlias))
                newAlias += groupAlias;
            var remappedNewAlias = aliases.TryRemapAlias(newAlias);
            // For a digital structure filter the join gets neither the link/Id equality term nor
            // the digital structure hierarchy join.
            var addDigitalStructureTerm = !args.IsDigitalStructureFilter;

            var join = query.GetJoin(remappedNewAlias);
            if (join == null)
            {
                string searchFieldAlias;
                SystemFields searchFieldField;
                // After a link group, the join matches this table's LinkId against the link's
                // join-on field for the previous path index; otherwise Id matches Id.
                var prevHierarchyGroup = groupsGateway.GetParameterGroup(Math.Abs(context.PrevGroupId), true, true, true);
                if (prevHierarchyGroup.IsLink)
                {
                    searchFieldAlias = query.Field(PathItemsConverter.FindOutLinkJoinOnField(
                        groupsGateway, context.Field.PathToParameter, groupIndex - 1, true));
                    searchFieldField = SystemFields.LinkId;
                }
                else
                {
                    searchFieldAlias = query.Field(SystemFields.Id);
                    searchFieldField = SystemFields.Id;
                }

                join = query.AddJoin(group, remappedNewAlias, context.JoinType);
                query.TryAddJoinMapping(join, group, remappedPrevAlias);
                // Records this alias as the mapping's hierarchy group when the query keeps join
                // mappings.
                query.JoinsMapping?.TrySetHierarchyGroup(group, remappedNewAlias);
                if (addDigitalStructureTerm)
                {
                    join.On.AddTerm(remappedNewAlias, searchFieldField, OperationType.Equal, remappedPrevAlias, searchFieldAlias);
                }
                // Consumes the flag set by a downward BuildNextLevelJoin, restricting rows to
                // children of the main table's object, and clears it so later joins are
                // unaffected.
                if (context.FilterChildObjects_AddParentIdTermForHierarchyJoin)
                {
                    join.On.AddTermEquals(remappedNewAlias, SystemFields.ParentObjectId, query.TableAlias, SystemFields.Id);
                    context.FilterChildObjects_AddParentIdTermForHierarchyJoin = false;
                }

                // Only hierarchy-table groups are accepted here; any other group type throws after
                // the join has been added.
                if (group.GroupType != ParameterGroupType.HierarchyTable)
                    throw new InvalidOperationException("hierarchyGroup");

                // Hierarchy terms are taken from the master group of the hierarchy table, not from
                // the table itself.
                owner.AddHierarchyTerms(groupsGateway.GetMasterGroup(group), join.On, remappedNewAlias);

                if (group.SupportsConfigurationSettings && addDigitalStructureTerm)
                {
                    CommonQueriesBuilder.AddDigitalStructureHierarchyJoin(query, context, group, remappedNewAlias);
                }
            }

            // PrevAlias becomes the alias from before the append, so the next step chains from
            // this segment.
            context.OutAlias = join.Alias;
            context.PrevAlias = fullAlias;
            searchFieldResult.Alias = newAlias;
        }

        /// <summary>
        /// Joins a link group. An any-reference link is delegated to the cross-links builder. An
        /// ordinary link joins its link table by MasterID or SlaveID depending on the direction of
        /// travel and keeps only link rows visible to the current client view.
        /// </summary>
        private static void BuildLinkJoin(SearchFieldParameterContext context, SearchFieldResult searchFieldResult)
        {
            var query = context.Args.Query;
            var owner = context.Owner;
            var groupIndex = context.CurrentGroupIndex;
            var searchField = context.Field;
            var aliases = owner.Aliases;
            var database = owner.Database;
            var groupsGateway = owner.GroupsGateway;
            var clientViewId = owner.ClientViewId;
            var pathItem = searchField.PathToParameter;
            var currentGroup = searchFieldResult.Group;
            if (currentGroup == null) throw new InvalidOperationException("Group");

            // AliasChanged guards the append so the group alias is added once per step, even if
            // TryAddJoinToLink also runs for it.
            if(!context.AliasChanged)
            {
                context.PrevAlias = searchFieldResult.Alias;
                searchFieldResult.Alias += AliasBuilder.BuildForGroup(currentGroup, groupIndex);
                context.AliasChanged = true;
            }

            var alias = aliases.TryRemapAlias(searchFieldResult.Alias);
            var prevAlias = aliases.TryRemapAlias(context.PrevAlias);
            var term = context.Term;
            TermBlock tb = null;
            var linkCondition = LinkSystemFields.MasterID;
            // A null check is needed only for a negative filter that is not an all-quantifier and
            // has no link joined yet on this path. In that case a link value of the null-value
            // string is excluded at the end.
            var requestValueIsNull = term != null && string.IsNullOrEmpty(context.LastLinkAlias) && context.IsFilterNegativeOperation && !context.UseAllQuantifier;
            context.LastLinkIsAnyReference = currentGroup.LinkType == LinkType.AnyReference;
            if (context.LastLinkIsAnyReference)
            {
                context.LastLinkAlias = alias;

                // An any-reference link must be the last item of the path; anywhere else it
                // throws.
                if(groupIndex != pathItem.Count - 1)
                    throw new InvalidOperationException();

                BuildLinkToAnyReferenceJoins(context, query, alias, prevAlias, out tb);
            }
            else
            {
                // The link counts as a link to self when its master is not the previous group or
                // when the step moves upward (negative current id).
                var isLinkToSelf = currentGroup.MasterGroupId != Math.Abs(context.PrevGroupId) || context.CurrentGroupId < 0;
                var joinOn = PathItemsConverter.FindOutLinkJoinOnField(groupsGateway, pathItem, groupIndex);
                // When the join column is MasterID the walk goes outward, so the far end is
                // SlaveID; otherwise it is MasterID.
                var isOutLink = joinOn == LinkSystemFields.MasterID;
                var targetCondition = isOutLink ? LinkSystemFields.SlaveID : LinkSystemFields.MasterID;
                // && binds tighter than ||, so an outgoing link-to-one or an incoming
                // link-from-one drops the null check: at most one row exists on the far side.
                if (isOutLink && currentGroup.IsLinkToOne || !isOutLink && currentGroup.IsLinkFromOne)
                    requestValueIsNull = false;
                linkCondition = targetCondition;
                context.LastLinkAlias = alias;

                // Block to add link condition for selecting alias value (for alias:search & values:withAliases)
                var join = query.GetJoinByAlias(alias);

                if (join == null)
                {
                    join = query.AddJoin(currentGroup, alias, context.JoinType);
                    var terms = join.On;

                    var masterGroup = groupsGateway.GetParameterGroup(currentGroup.MasterGroupId, true)
                        ?? throw new InvalidOperationException("GetParameterGroup");

                    // A hierarchy-table master reached through a non-self link is matched by the
                    // previous row's LinkId; every other case matches the previous row's Id.
                    if (masterGroup.GroupType == ParameterGroupType.HierarchyTable && !isLinkToSelf)
                    {
                        var prevID = aliases.GetDefaultOrRemappedAlias(context.PrevAlias);
                        terms.AddTermEquals(alias, joinOn, prevID, SystemFields.LinkId);
                    }
                    else
                    {
                        terms.AddTermEquals(alias, joinOn, prevAlias, SystemFields.Id);
                    }

                    // Keeps link rows not deleted by a change list, added in view 0 or the current
                    // view, and with DeletedClientViewID at most the current view. For example,
                    // with clientViewId 5, rows added in view 0 or 5 and having
                    // DeletedClientViewID ≤ 5 pass.
                    terms.AddTermEquals(alias, LinkSystemFields.DeletedChangelistID, 0, true);
                    terms.AddOneOfTerm(alias, LinkSystemFields.AddedClientViewID, new[] { 0, clientViewId });
                    terms.AddTerm(alias, LinkSystemFields.DeletedClientViewID, OperationType.LessThanOrEqual, clientViewId);

                    // Asymmetric links limit Direction to at most 1 for a link to self and at most
                    // 2 otherwise.
                    if (currentGroup.IsAsymmetricLink)
                        terms.AddTerm(alias, LinkSystemFields.Direction, OperationType.LessThanOrEqual, isLinkToSelf ? 1 : 2);

                    query.TryAddJoinMapping(join, currentGroup, prevAlias);
                }

                context.OutAlias = join.Alias;

                // When the path ends at the system Users group and this link reaches it as slave
                // rather than master, the link is recorded on the result; only the first such link
                // is kept.
                var lastGroup = context.LastGroup;
                if (lastGroup != null)
                {
                    var lastGroupId = lastGroup.Key.Id;
                    if (searchFieldResult.LinkGroup == null && lastGroup.Key.Guid == SystemParameterGroups.Users &&
                        currentGroup.MasterGroupId != lastGroupId && currentGroup.SlaveGroupId == lastGroupId)
                    {
                        searchFieldResult.LinkGroup = currentGroup;
                    }
                }
            }

            if (requestValueIsNull)
            {
                // If the any-reference builder produced no block, a new AND block is appended to
                // AppendixTerms and becomes the target for the filter term.
                if (tb == null)
                {
                    tb = new TermBlock(query, LogicalOperatorType.And, alias, "", null);
                    context.AppendixTerms.Add(tb);
                    context.FilterTermTargetTermBlock = tb;
                }
                tb.AddTerm(owner.Field(alias, linkCondition), OperationType.IsNot, database.ValuesManager.NullValueString);
            }
        }

        /// <summary>
        /// Joins CrossLinks rows of this link whose MasterID is the previous row's Id, using the
        /// same visibility terms as ordinary links. It returns the mapping of the last join added
        /// here, or null when every join was reused or none was added. For an Id search the result
        /// simply reads the SlaveID column; any other field needs a recursive CTE over the linked
        /// groups.
        /// </summary>
        public static MappingBaseJoin BuildLinkToAnyReferenceJoins(
            SearchFieldParameterContext context,
            SelectQueryBuilder targetQuery,
            string targetAlias,
            string prevAlias,
            out TermBlock targetTermBlock,
            bool changeContext = true)
        {
            targetTermBlock = null;

            var searchFieldResult = context.SearchFieldResult;
            var owner = context.Owner;
            var database = owner.Database;
            var searchFieldField = context.Field.SystemField;
            var linkId = searchFieldResult.Group.Key.Id;
            var clientViewId = owner.ClientViewId;
            var clientViewIds = new[] { 0, clientViewId };
            MappingBaseJoin joinMapping = null;

            var join = targetQuery.GetJoinByAlias(targetAlias);
            if (join == null)
            {
                join = targetQuery.AddJoin<SystemTables>(SystemTables.CrossLinks, targetAlias, context.JoinType);

                join.On.AddTermEquals(targetAlias, Fields.CrossLinks.LinkID, linkId);
                join.On.AddTermEquals(targetAlias, Fields.CrossLinks.MasterID, prevAlias, SystemFields.Id);
                join.On.AddTermEquals(targetAlias, Fields.CrossLinks.DeleteChangeListID, 0);
                join.On.AddOneOfTerm(targetAlias, Fields.CrossLinks.AddedClientViewID, clientViewIds);
                join.On.AddTerm(targetAlias, Fields.CrossLinks.DeletedClientViewID, OperationType.LessThanOrEqual, clientViewId);

                joinMapping = targetQuery.TryAddJoinMapping(join, join.Table, prevAlias);
            }

            // changeContext false lets a caller add the join without moving the context's
            // OutAlias.
            if (changeContext)
                context.OutAlias = join.Alias;

            var parent = context.AppendixTerms;
            var iconAlias = owner.Field(targetAlias, Fields.CrossLinks.SlaveID);
            if (searchFieldField != SystemFields.Id)
            {
                // A negative filter combines its terms with OR, so either branch below can satisfy
                // it; otherwise they are combined with AND.
                targetTermBlock = new TermBlock(targetQuery,
                    context.IsFilterNegativeOperation ? LogicalOperatorType.Or : LogicalOperatorType.And, "", "", null);

                if (TryBuildCrossLinksCteName(context, searchFieldResult, "GroupId", out string cteName))
                {
                    // The CTE is inner-joined by matching its GroupId and Ref_s_ObjectID to the
                    // cross link's SlaveGroupID and SlaveID.
                    join = targetQuery.AddTemporaryTableJoin(cteName, cteName, JoinType.Inner);
                    join.On.AddTermEquals(cteName, "GroupId", targetAlias, Fields.CrossLinks.SlaveGroupID);
                    join.On.AddTermEquals(cteName, "Ref_s_ObjectID", targetAlias, Fields.CrossLinks.SlaveID);
                    joinMapping = targetQuery.TryAddJoinMapping(join, cteName, targetAlias, true);

                    // A Ref_s_ObjectID other than 0 means the linked object matched the CTE.
                    targetTermBlock.Add(new Term(owner.Field(cteName, "Ref_s_ObjectID"), OperationType.NotEqual, 0));

                    // Under OR, the negated IN over all masters with an active link of this id
                    // also lets through objects that have no such link at all.
                    if (context.IsFilterNegativeOperation)
                    {
                        var subQuery = SelectQueryBuilder
                            .Create<SystemTables>(SystemTables.CrossLinks, database)
                            .AddField(Fields.CrossLinks.MasterID)
                            .WithTerm(Fields.CrossLinks.LinkID, OperationType.Equal, linkId)
                            .WithTerm(Fields.CrossLinks.DeleteChangeListID, OperationType.Equal, 0)
                            .WithTerm(Fields.CrossLinks.DeletedClientViewID, OperationType.LessThanOrEqual, clientViewId)
                            .WithOneOfTerm(Fields.CrossLinks.AddedClientViewID, clientViewIds);

                        targetTermBlock
                            .AddOneOfTerm(targetQuery.Field(prevAlias, SystemFields.Id), subQuery, false)
                            .Not = true;
                    }
                }
                else
                {
                    // No chance to build recursive cte select
                    targetTermBlock.Add(new AlwaysFalseTerm());
                    // With no linked groups, the block is always false and the filter term is kept
                    // out of the search query.
                    context.AvoidAddingFilterTermToSearchQuery = true;
                }

                parent.Add(targetTermBlock);
            }
            else
                searchFieldResult.ParameterName = iconAlias;

            return joinMapping;
        }

        /// <summary>
        /// Builds a recursive CTE on the main query that lists, for every group reachable through
        /// active cross links of this link, the group id and each object Id. It returns false when
        /// no such group exists. Both lookups are executed against the database while the query is
        /// being built. Every union branch shares one WHERE block, registered as
        /// FilterTermTargetTermBlock, so a later filter term lands in all branches at once.
        /// </summary>
        private static bool TryBuildCrossLinksCteName(
            SearchFieldParameterContext context,
            SearchFieldResult searchFieldResult,
            string groupIdField,
            out string crossLinksCteName)
        {
            crossLinksCteName = null;
            var args = context.Args;
            var query = args.MainQuery;
            var owner = context.Owner;
            var clientViewId = owner.ClientViewId;
            var database = owner.Database;
            var groupsGateway = owner.GroupsGateway;
            var databaseNaming = database.Naming;

            // Note: This aproach is implementetd for full applicability of building relative link query.
            // First we take and actualize all different linked groups to be able to build corresponding cte join.

            var searchField = context.Field;
            var linkId = searchFieldResult.Group.Key.Id;

            string parameterFieldName;
            ParameterTypeId groupParameterTypeId;
            // A non-system field takes its column name and type from ParameterInfo and throws
            // without it; a system field uses its own enum name and type.
            if (!searchField.IsSystem)
            {
                var parameterInfo = searchFieldResult.ParameterInfo;
                if (parameterInfo == null)
                    throw new InvalidOperationException("ParameterId");

                parameterFieldName = parameterInfo.FieldName;
                groupParameterTypeId = parameterInfo.ParameterType;
            }
            else
            {
                var searchFieldField = searchField.SystemField;
                parameterFieldName = searchFieldField.EnumToString();
                groupParameterTypeId = ParameterTypeInfo.GetParameterType(searchFieldField);
            }

            // Distinct slave group ids of active cross links for this link id, with the same view
            // filters as the join.
            var groupIds = SelectQueryBuilder
                .Create<SystemTables>(SystemTables.CrossLinks, database)
                .WithNoLock()
                .Distinct()
                .AddField(Fields.CrossLinks.SlaveGroupID)
                .WithTerm(Fields.CrossLinks.LinkID, OperationType.Equal, linkId)
                .WithTerm(Fields.CrossLinks.DeleteChangeListID, OperationType.Equal, 0)
                .WithOneOfTerm(Fields.CrossLinks.AddedClientViewID, new[] { 0, clientViewId })
                .WithTerm(Fields.CrossLinks.DeletedClientViewID, OperationType.LessThanOrEqual, clientViewId)
                .Get<List<int>>(true);

            if (groupIds.Count == 0)
                return false;

            // Maps each of those group ids to its table name, for one union branch per group.
            var dict = SelectQueryBuilder
                .Create<SystemTables>(SystemTables.ParameterGroups, database)
                .WithNoLock()
                .Distinct()
                .AddField(Fields.ParameterGroups.PK)
                .AddField(Fields.ParameterGroups.TableName)
                .WithOneOfTerm(Fields.ParameterGroups.PK, groupIds)
                .ExecuteDictionary<int, string>(0, 1);

            var targetTermBlock = new TermBlock(args.Query, LogicalOperatorType.And, "", "", null);
            context.FilterTermTargetTermBlock = targetTermBlock;

            // The field carries an empty alias so filter terms address the bare column inside each
            // branch's table.
            searchFieldResult.ParameterName = owner.Field(string.Empty, parameterFieldName);
            searchFieldResult.ParameterType = groupParameterTypeId;

            var crossLinksAlias = AliasBuilder.BuildForEnumTable(SystemTables.CrossLinks);
            // A global unique value in the name keeps several CTEs built for one query from
            // colliding.
            var tableName = groupsGateway.Field($"{crossLinksAlias}_{parameterFieldName}_{UniqueNaming.GenerateGlobalUniqueValue()}");
            var cteSelectQueryBuilder = query
                .CreateRecursiveQuery(tableName)
                .AddFields(new[]
                {
                    groupIdField,
                    "Ref_s_ObjectID"
                });

            foreach (var pair in dict)
            {
                // Each branch selects the group id as a constant under groupIdField and the row Id
                // as Ref_s_ObjectID from that group's table.
                var recurrSubQuery = SelectQueryBuilder
                    .Create(databaseNaming.GetTableName(pair.Value), string.Empty, database)
                    .AddValueField(pair.Key, groupIdField, true)
                    .AddField(string.Empty, SystemFields.Id, "Ref_s_ObjectID");

                cteSelectQueryBuilder
                    .RecursiveUnion
                    .AddSelectQuery(recurrSubQuery, true);

                var termBlock = recurrSubQuery.Where;
                termBlock.Add(targetTermBlock);

                // The group's own terms are added to that branch's WHERE block with an empty
                // alias.
                owner.AddTerms(
                    groupsGateway.GetParameterGroup(pair.Key, true),
                    string.Empty,
                    recurrSubQuery,
                    termBlock,
                    false,
                    false);
            }

            crossLinksCteName = cteSelectQueryBuilder.Table;
            return true;
        }

        /// <summary>
        /// Joins StagesHistory rows whose ReferenceId is the previous group's id and whose ObjectId
        /// is the previous row's Id. The stages alias is appended only when the result alias does
        /// not already end with it. PrevAlias and OutAlias change only when the join is newly
        /// added; a reused join leaves the context as it was.
        /// </summary>
        public static void BuildObjectStagesJoin(SearchFieldParameterContext context, SearchFieldResult searchFieldResult)
		{
			var aliases = context.Owner.Aliases;
			var prevAlias = aliases.TryRemapAlias(context.PrevAlias);
			var currGroup = context.Owner.GroupsGateway.GetParameterGroup(Math.Abs(context.CurrentGroupId));
            var newAlias = AliasBuilder.BuildForObjectStages(currGroup);
            var fullAlias = searchFieldResult.Alias.EndsWith(newAlias) ? searchFieldResult.Alias : searchFieldResult.Alias + newAlias;
			var remappedNewAlias = aliases.TryRemapAlias(fullAlias);

			var join = context.Args.Query.GetJoinByAlias(remappedNewAlias);
			if (join == null)
			{
				join = context.Args.Query.AddJoin<SystemTables>(SystemTables.StagesHistory, remappedNewAlias, context.JoinType);
				join.On.AddTerm(remappedNewAlias, Fields.StagesHistory.ReferenceId, "=", Math.Abs(context.PrevGroupId));
				join.On.AddTerm(remappedNewAlias, Fields.StagesHistory.ObjectId, "=", prevAlias, SystemFields.Id);

				// Set join mapping
				context.PrevAlias = searchFieldResult.Alias;
				context.Args.Query.TryAddJoinMapping(join, join.Table, prevAlias);
				context.OutAlias = join.Alias;
			}

			searchFieldResult.Alias = fullAlias;
		}

        /// <summary>
        /// Chooses how a reference group is joined. A same-group step, a step from a hierarchy
        /// table into a simple hierarchy, or a step with no previous group goes to the hierarchy
        /// helpers. Otherwise the previous group decides: a link is joined through it, Nomenclature
        /// pairs add no join, Remarks after a reference gets the remarks join, and anything else
        /// throws.
        /// </summary>
        private static void BuildReferenceJoin(SearchFieldParameterContext context, SearchFieldResult searchFieldResult)
        {
            var aliases = context.Owner.Aliases;
            var groupsGateway = context.Owner.GroupsGateway;
            var currGroup = searchFieldResult.Group;
            var currGroupGuid = currGroup.Key.Guid;
            var prevAlias = aliases.TryRemapAlias(context.PrevAlias);

            // A reference join always needs an alias to join from.
            if (string.IsNullOrEmpty(prevAlias))
                throw new InvalidOperationException("remappedPrevAlias");

            ParameterGroup link = null;
            var prevGroupId = context.PrevGroupId;
            var prevId = Math.Abs(prevGroupId);
            var currHierarchyType = currGroup.HierarchyType;
            var isHierarchy = currHierarchyType == ParameterGroupHierarchyType.Simple;
            var isHierarchyComplex = false;
            if (isHierarchy)
            {
                // Only for a simple hierarchy is the previous group loaded up front, to see
                // whether it is a hierarchy table.
                link = groupsGateway.GetParameterGroup(prevId, true, true, true);
                isHierarchyComplex = link?.GroupType == ParameterGroupType.HierarchyTable;
            }

            if (prevId == currGroup.Key.Id | isHierarchyComplex || prevGroupId == 0)
            {
                if (isHierarchy)
                    TryAddJoinToComplexHierarchy(context, searchFieldResult, prevAlias);
                else
                    TryAddJoinToNonComplexHierarchy(context, searchFieldResult, prevAlias);
            }
            else
            {
                // Get a parameter group for the link between master and slave
                link = link
                    ?? groupsGateway.GetParameterGroup(prevId, true, true, true)
                    ?? throw new InvalidOperationException("link is null");

                var isRemarksWithNumerator = currGroupGuid == SystemParameterGroups.Remarks && link.GroupType == ParameterGroupType.Reference;
                if (link.IsLink)
                {
                    TryAddJoinToLink(context, searchFieldResult, prevAlias, link);
                }
                else if (link.Key.Guid == SystemParameterGroups.Nomenclature && !isRemarksWithNumerator)
                {
                    // Nomenclature reached from another group adds no join unless this is Remarks
                    // after a reference; aliases and context stay as they were.
                    return;
                }
                else if (currGroupGuid == SystemParameterGroups.Nomenclature &&
                         link.GroupType == ParameterGroupType.Reference)
                {
                    return;
                }
                else if (isRemarksWithNumerator)
                {
                    // The remarks join is skipped when the previous group is the recursive group
                    // being walked.
                    if (context.RecursiveGroup == null ||
                        prevGroupId != context.RecursiveGroupId)
                    {
                        BuildObjectRemarksJoin.Build(context, searchFieldResult, prevAlias, aliases);
                    }
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Moves into or along a simple hierarchy group. When the current and previous ids match in
        /// absolute value, or the previous group is the hierarchy group itself, the step is a level
        /// move up or down. Otherwise the hierarchy table is joined under the result's current
        /// alias and then the group's own table is joined from it. New joins are added only when
        /// recursive search is disabled or ParentObjectID is 0; with no existing join in the other
        /// case this throws.
        /// </summary>
        private static void TryAddJoinToComplexHierarchy(
            SearchFieldParameterContext context,
            SearchFieldResult searchFieldResult,
            string remappedPrevAlias)
        {
            var owner = context.Owner;
            var aliases = owner.Aliases;
            var query = context.Args.Query;
            var currGroupId = context.CurrentGroupId;
            var prevGroupId = context.PrevGroupId;
            var addHierarchyJoin = false;

            // We need the correct levelUp/Down movement within the complex hierarchy
            var hier = owner.GroupsGateway.GetHierarchyGroup(searchFieldResult.Group.Key.Id)
                ?? throw new InvalidOperationException();
            var isFirstGroup = prevGroupId == hier.Key.Id;

            var isObjecttype_p = isFirstGroup ? hier : null;

            if (Math.Abs(currGroupId) == Math.Abs(prevGroupId) | isFirstGroup)
            {
                if (currGroupId < 0) // level up, bcs lvl of slave is below
                    BuildHierarchyLevelUpJoins(context, searchFieldResult, isObjecttype_p);
                else
                    BuildHierarchyLevelDownJoins(context, searchFieldResult, isObjecttype_p);
            }
            else // standard movement for all kinds of groups
            {
                var newAlias = searchFieldResult.Alias;
                var remappedNewAlias = aliases.TryRemapAlias(newAlias);

                var join = query.GetJoinByAlias(remappedNewAlias);
                if (join == null)
                {
                    if (searchFieldResult.RecursiveSearchType == Data.Search.RecursiveSearchType.Disabled ||
                        context.ParentObjectID == 0)
                    {
                        join = query.AddJoin(hier, remappedNewAlias, context.JoinType);
                        addHierarchyJoin = true;
                        query.JoinsMapping?.TrySetHierarchyGroup(hier, remappedNewAlias);
                    }
                }

                if (join == null)
                    throw new InvalidOperationException("Join is not added");

                AttachJoinToContext(context, hier, remappedPrevAlias, join);

                // Moving down with no previous alias makes the hierarchy row the query's own
                // object (Id = SelectAlias Id). With a previous alias it takes the hierarchy rows
                // that are children of that row.
                if (currGroupId > 0)
                {
                    if (addHierarchyJoin)
                    {
                        if (string.IsNullOrEmpty(remappedPrevAlias))
                        {
                            remappedPrevAlias = query.SelectAlias;
                            join.On.AddTerm(remappedNewAlias, SystemFields.Id, OperationType.Equal, remappedPrevAlias, SystemFields.Id);
                        }
                        else
                        {
                            join.On.AddTerm(remappedNewAlias, SystemFields.ParentObjectId, OperationType.Equal, remappedPrevAlias, SystemFields.Id);
                        }
                    }
                }
                else if (addHierarchyJoin)
                {
                    // Moving up, the hierarchy row matches by Id when
                    // ComplexHierarchyInheritanceLevel is at least 0 and by ParentObjectId
                    // otherwise.
                    var systemFieldName = owner.ComplexHierarchyInheritanceLevel >= 0
                        ? SystemFields.Id
                        : SystemFields.ParentObjectId;
                    join.On.AddTerm(remappedNewAlias, systemFieldName, OperationType.Equal, remappedPrevAlias, SystemFields.Id);
                }

                if (addHierarchyJoin)
                    owner.AddHierarchyTerms(searchFieldResult.Group, join.On, remappedNewAlias);

                if (searchFieldResult.RecursiveSearchType == Data.Search.RecursiveSearchType.Disabled ||
                    context.ParentObjectID == 0)
                {
                    // If the hierarchy join was just added, the alias is unchanged, so the lookup
                    // below finds that same join and no second join is added. Only a reused
                    // hierarchy join leads to a separate join for the group under an extended
                    // alias.
                    var newSearchFieldResultAlias = !addHierarchyJoin
                        ? newAlias + AliasBuilder.BuildForGroup(searchFieldResult.Group, context.CurrentGroupIndex)
                        : searchFieldResult.Alias;
                    searchFieldResult.Alias = newSearchFieldResultAlias;

                    var remappedNewSearchFieldAlias = owner.Aliases.TryRemapAlias(searchFieldResult.Alias);

                    join = query.GetJoinByAlias(remappedNewSearchFieldAlias);

                    if (join == null)
                    {
                        join = query.AddJoin(searchFieldResult.Group, remappedNewSearchFieldAlias, context.JoinType);

                        var digitalStructureHierarchyAlias = context.JoinedDigitalStructureHierarchyAlias;

                        // A pending digital structure join supplies the match and is cleared.
                        // Otherwise the group row matches the hierarchy row's Id going down, or
                        // its ParentObjectId going up.
                        if (!string.IsNullOrEmpty(digitalStructureHierarchyAlias))
                        {
                            join.On.AddTermEquals(digitalStructureHierarchyAlias, "Ref_s_ObjectID",
                                remappedNewSearchFieldAlias, SystemFields.Id);
                            context.JoinedDigitalStructureHierarchyAlias = null;
                        }
                        else if (context.CurrentGroupId > 0)
                        {
                            join.On.AddTermEquals(remappedNewSearchFieldAlias, SystemFields.Id, remappedNewAlias, SystemFields.Id);
                        }
                        else
                        {
                            join.On.AddTermEquals(remappedNewSearchFieldAlias, SystemFields.Id, remappedNewAlias, SystemFields.ParentObjectId);
                        }
                    }
                    AttachJoinToContext(context, searchFieldResult.Group, remappedNewAlias, join);
                }
            }
        }

        /// <summary>
        /// Joins a plain hierarchical group to itself or to the previous row, skipped entirely when
        /// recursive search is on with a non-zero ParentObjectID. The suffix depends on the ids.
        /// With current -7 and previous 7, the level-up alias is used. With 7 and 7 it is the
        /// level-down alias, with -7 and -7 the plain group alias. With 7 and 3 there is no suffix,
        /// so the result's own alias is remapped.
        /// </summary>
        private static void TryAddJoinToNonComplexHierarchy(
            SearchFieldParameterContext context,
            SearchFieldResult searchFieldResult,
            string remappedPrevAlias)
        {
            if (searchFieldResult.RecursiveSearchType != Data.Search.RecursiveSearchType.Disabled && context.ParentObjectID != 0)
                return;

            var args = context.Args;
            var query = args.Query;
            var owner = context.Owner;
            var currGroup = searchFieldResult.Group;
            var aliases = owner.Aliases;
            var addHierarchyJoin = false;
            Join join;
            TermBlock targetTermBlock = null;

            var newAlias = string.Empty;
            var groupAlias = AliasBuilder.BuildForGroup(currGroup);
            var oldAlias = searchFieldResult.Alias;
            if (context.CurrentGroupId == -context.PrevGroupId && context.CurrentGroupId < 0) // check case with OrderByCalc for hierarchy.
                newAlias = AliasBuilder.BuildForLevelUpHierarchy(groupAlias);
            else if (context.CurrentGroupId == context.PrevGroupId)
            {
                if (context.CurrentGroupId > 0)
                    newAlias = AliasBuilder.BuildForLevelDownHierarchy(groupAlias);
                else
                    newAlias = groupAlias;
            }

            var remappedNewAlias = aliases.TryRemapAlias(oldAlias + newAlias);
            join = query.GetJoinByAlias(remappedNewAlias);
            if (join == null)
            {
                join = query.AddJoin(currGroup, remappedNewAlias, context.JoinType);
                targetTermBlock = join.On;
                addHierarchyJoin = true;
            }

            AttachJoinToContext(context, currGroup, remappedPrevAlias, join);
            searchFieldResult.Alias = aliases.TryRemapAlias(remappedNewAlias);

            if (addHierarchyJoin)
            {
                // A positive id joins child rows (ParentObjectId = previous Id); a negative id
                // joins the parent row (Id = previous ParentObjectId).
                if (context.CurrentGroupId > 0)
                {
                    targetTermBlock.AddTermEquals(remappedNewAlias, SystemFields.ParentObjectId, remappedPrevAlias, SystemFields.Id);
                }
                else
                {
                    targetTermBlock.AddTermEquals(remappedNewAlias, SystemFields.Id, remappedPrevAlias, SystemFields.ParentObjectId);
                }

                var digitalStructureName = owner.GetDigitalStructureName(currGroup.Key.Id);
                // A digital structure join is added only for a group that has a digital structure
                // name and outside a digital structure filter.
                if (!args.IsDigitalStructureFilter && !string.IsNullOrEmpty(digitalStructureName))
                {
                    CommonQueriesBuilder.CreateDigitalStructureHierarchyJoin(query, currGroup, remappedNewAlias, context,
                        digitalStructureName, AliasBuilder.BuildForDigitalStructure(remappedNewAlias));
                }

                owner.AddTerms(currGroup, remappedNewAlias, query, targetTermBlock, false, false);
            }
        }

        /// <summary>
        /// Joins the group reached through a link: its Id matches the link row's join-on field for
        /// the previous path index. The alias is extended once per step under the AliasChanged
        /// guard shared with BuildLinkJoin. IsMainTableAlias records whether this group's table is
        /// the query's main table.
        /// </summary>
        private static void TryAddJoinToLink(
            SearchFieldParameterContext context,
            SearchFieldResult searchFieldResult,
            string remappedPrevAlias,
            ParameterGroup link)
        {
            var aliases = context.Owner.Aliases;
            Join join;
            var args = context.Args;
            var searchField = context.Field;
            var query = args.Query;
            var owner = context.Owner;
            var groupIndex = context.CurrentGroupIndex;
            var currGroup = searchFieldResult.Group;
            var addHierarchyJoin = currGroup.HierarchyType != ParameterGroupHierarchyType.Simple;
            var linkCondition = PathItemsConverter.FindOutLinkJoinOnField(owner.GroupsGateway, searchField.PathToParameter, groupIndex - 1, true);

            // Block to add link condition for select alias(for values:alias)
            if (!context.AliasChanged)
            {
                context.PrevAlias = searchFieldResult.Alias;
                remappedPrevAlias = aliases.TryRemapAlias(context.PrevAlias);
                searchFieldResult.Alias += AliasBuilder.BuildForGroup(currGroup, context.CurrentGroupIndex);
                context.AliasChanged = true;
                context.IsMainTableAlias = query.TableName == owner.Table(currGroup, searchFieldResult.Alias);
            }
            var newAlias = aliases.TryRemapAlias(searchFieldResult.Alias);
            
            // The digital structure join below also needs addHierarchyJoin, which is true when the
            // group's hierarchy type is not Simple.
            var addDigitalStructureTerm = !string.IsNullOrEmpty(owner.GetDigitalStructureName(currGroup.Key.Id)) && !args.IsDigitalStructureFilter;
            
            join = query.GetJoinByAlias(newAlias);
            if (join == null)
            {
                join = query.AddJoin(currGroup, newAlias, context.JoinType);

                var terms = join.On;
                terms.AddTermEquals(newAlias, SystemFields.Id, remappedPrevAlias, linkCondition);

                if (addDigitalStructureTerm && addHierarchyJoin)
                {
                    CommonQueriesBuilder.AddDigitalStructureHierarchyJoin(query, context, currGroup, newAlias);
                }
                // Group terms are added with access terms for linked references only when both the
                // global setting and the request ask for them.
                owner.AddTerms(currGroup, newAlias, query, terms, true, AccessGateway.AccessCheckLinkedReferences && args.AddAccessTerms);
            }

            AttachJoinToContext(context, currGroup, remappedPrevAlias, join);
        }

        /// <summary>
        /// Records the join mapping and makes the join the context's output; PrevAlias and the
        /// result alias are left to the caller.
        /// </summary>
        private static void AttachJoinToContext(SearchFieldParameterContext context, ParameterGroup parameterGroup, string remappedPrevAlias, Join join)
        {
            context.Args.Query.TryAddJoinMapping(join, parameterGroup, remappedPrevAlias);
            context.OutAlias = join.Alias;
        }

        /// <summary>
        /// Joins UsingInStructures from the previous row's LinkId. When the field names a
        /// parameter, it also inner-joins the StructureTypes group on that row's StructureTypeId.
        /// The result's alias ends at the deepest join: the remapped base alias plus the group
        /// alias when the second join is made.
        /// </summary>
        public static void BuildStructureTypesJoin(SearchFieldParameterContext context, SearchFieldResult searchFieldResult)
		{
			var owner = context.Owner;
			var query = context.Args.Query;
			var groupsGateway = owner.GroupsGateway;
			var aliases = owner.Aliases;
			var remappedPrevAlias = aliases.TryRemapAlias(context.PrevAlias);
			var explicitAlias = AliasBuilder.BuildForStructureTypes(groupsGateway.GetParameterGroup(Math.Abs(context.CurrentGroupId)));
			var fullAlias = searchFieldResult.Alias.EndsWith(explicitAlias) ? searchFieldResult.Alias : searchFieldResult.Alias + explicitAlias;
			var remappedNewAlias = aliases.TryRemapAlias(fullAlias);

			TryAddStructureTypesJoin(context, query, remappedNewAlias, remappedPrevAlias);

			if (context.Field.ParameterId > 0)
			{
				var structureTypesGroup = groupsGateway.GetParameterGroup(SystemParameterGroups.StructureTypes, true);
				var groupAlias = AliasBuilder.BuildForGroup(structureTypesGroup);
				var newAlias = remappedNewAlias + groupAlias;

				TryAddStructureTypesJoin(context, query, newAlias, remappedNewAlias, true, structureTypesGroup);

				fullAlias = newAlias;
			}

			searchFieldResult.Alias = fullAlias;
		}

		/// <summary>
		/// Adds a structure-types join once per alias; if the alias is already joined, nothing
		/// changes, including the context. The StructureTypes group is always joined INNER,
		/// whatever the context's join type.
		/// </summary>
		public static void TryAddStructureTypesJoin(SearchFieldParameterContext context, SelectQueryBuilder query, string alias, string prevAlias,
			bool changeContext = true, ParameterGroup structureTypesGroup = null)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			var owner = context.Owner;

			var joinType = context.JoinType;

			var join = query.GetJoinByAlias(alias);
			if (join == null)
			{
				if (structureTypesGroup == null)
				{
					join = query.AddJoin<SystemTables>(SystemTables.UsingInStructures, alias, joinType);
					join.On.AddTermEquals(alias, Fields.UsingInStructures.NomenclatureLinkId, prevAlias, SystemFields.LinkId);
				}
				else
				{
					join = query.AddJoin(structureTypesGroup, alias, JoinType.Inner);

					var terms = join.On;
					terms.AddTermEquals(alias, SystemFields.Id, prevAlias, Fields.UsingInStructures.StructureTypeId);
					owner.AddTerms(structureTypesGroup, alias, query, terms, false, false);
				}

				// Set join mapping
				if (changeContext)
				{
					// PrevAlias takes the result alias as it stood before the caller assigns the
					// new one.
					context.PrevAlias = context.SearchFieldResult.Alias;
					context.OutAlias = join.Alias;
				}
				query.TryAddJoinMapping(join, join.Table, prevAlias);
			}
		}

		/// <summary>
		/// Joins the rows of a one-to-many table that belong to the previous row. The alias is the
		/// remapped previous alias plus the group alias for this index. Deleted rows follow the
		/// owner's settings: DeletedOnly keeps IsDeleted = 1 rows, NotLoad keeps IsDeleted = 0
		/// rows, and any other value adds no term, so both kinds are loaded.
		/// </summary>
		private static void BuildTableOneToManyJoin(SearchFieldParameterContext context, SearchFieldResult searchFieldResult)
		{
			var owner = context.Owner;
			var query = context.Args.Query;
			var aliases = owner.Aliases;
			var remappedPrevAlias = aliases.TryRemapAlias(context.PrevAlias);
			var groupAlias = AliasBuilder.BuildForGroup(searchFieldResult.Group, context.CurrentGroupIndex);
			var remappedNewAlias = aliases.TryRemapAlias(remappedPrevAlias + groupAlias);

			var join = query.GetJoinByAlias(remappedNewAlias);
			if (join == null)
			{
				join = query.AddJoin(searchFieldResult.Group, remappedNewAlias, context.JoinType);

				var terms = join.On;
				// A list entry joins its master by MasterId alone: its row's object id is its own and
				// the list's table has no parameter column.
				terms.AddTerm(remappedNewAlias, SystemFields.MasterId, OperationType.Equal, remappedPrevAlias, SystemFields.Id);
				var deletedLoadSettings = owner.Settings.LoadDeleted;
				switch (deletedLoadSettings)
				{				
					case DeletedLoadSettings.DeletedOnly:
						terms.AddTerm(remappedNewAlias, SystemFields.IsDeleted, OperationType.Equal, 1);
						break;
					case DeletedLoadSettings.NotLoad:
						terms.AddTerm(remappedNewAlias, SystemFields.IsDeleted, OperationType.Equal, 0);
						break;
				}

				// Set join mapping
				query.TryAddJoinMapping(join, searchFieldResult.Group, remappedPrevAlias);
			}

			context.PrevAlias = searchFieldResult.Alias;
			context.OutAlias = join.Alias;
			searchFieldResult.Alias = remappedNewAlias;
		}

        /// <summary>
        /// Joins a one-to-one table under the same alias scheme as the one-to-many builder.
        /// Whenever the context has a term, a null-data filter term is added for the alias, even
        /// when the join was reused.
        /// </summary>
        private static void BuildTableOneToOneJoin(SearchFieldParameterContext context, SearchFieldResult searchFieldResult)
        {
            var query = context.Args.Query;
            var aliases = context.Owner.Aliases;
            var remappedPrevAlias = aliases.TryRemapAlias(context.PrevAlias);
            var groupAlias = AliasBuilder.BuildForGroup(searchFieldResult.Group, context.CurrentGroupIndex);
            var remappedNewAlias = aliases.TryRemapAlias(remappedPrevAlias + groupAlias);

            var join = query.GetJoinByAlias(remappedNewAlias);

            if (join == null)
            {
                join = CreateTableOneToOneJoin(searchFieldResult.Group, query, remappedPrevAlias, 
                    remappedNewAlias, context.JoinType);
                query.TryAddJoinMapping(join, searchFieldResult.Group, remappedPrevAlias);
            }

            if (context.Term != null)
            {
                CommonQueriesBuilder.TryAddFilterDataIsNullTermForTableOneTo(context, remappedNewAlias);
            }

            context.PrevAlias = searchFieldResult.Alias;
            context.OutAlias = join.Alias;
            searchFieldResult.Alias = remappedNewAlias;
        }

        /// <summary>
        /// Adds a no-lock join on the same ObjectId, ParameterId and Id as the previous row, a
        /// row-to-row match instead of the MasterId match used for common tables.
        /// </summary>
        internal static Join CreateTableOneToOneJoin(ParameterGroup group, 
            SelectQueryBuilder query, string prevAlias, string tAlias, JoinType joinType)
        {
            var join = query.AddJoin(group, tAlias, joinType).JoinWithNoLock();
            join.On.AddTermEquals(tAlias, SystemFields.ObjectId, prevAlias, SystemFields.ObjectId);
            join.On.AddTermEquals(tAlias, SystemFields.ParameterId, prevAlias, SystemFields.ParameterId);
            join.On.AddTermEquals(tAlias, SystemFields.Id, prevAlias, SystemFields.Id);

            return join;
        }
        
        /// <summary>
        /// Maps each supported group type to its builder; the table is filled once and only read
        /// afterwards.
        /// </summary>
        private static readonly Dictionary<ParameterGroupType, SearchFieldAction> _joinBuilders =
			new Dictionary<ParameterGroupType, SearchFieldAction>
			{
				{ParameterGroupType.Reference, BuildReferenceJoin},
				{ParameterGroupType.HierarchyTable, BuildHierarchyTableJoin},
				{ParameterGroupType.Table, BuildTableOneToOneJoin},
                {ParameterGroupType.CommonTableOneToOne, BuildCommonTableOneToOneJoin},
				{ParameterGroupType.TableOneToMany, BuildTableOneToManyJoin},
				{ParameterGroupType.Link, BuildLinkJoin}
			};

		/// <summary>
		/// Returns the builder for a group type; any type not in the table throws
		/// InvalidOperationException without a message.
		/// </summary>
		internal static SearchFieldAction GetBuildJoinAction(ParameterGroupType groupType)
		{
			if (_joinBuilders.TryGetValue(groupType, out var action))
				return action;

			throw new InvalidOperationException();
        }
    }
}

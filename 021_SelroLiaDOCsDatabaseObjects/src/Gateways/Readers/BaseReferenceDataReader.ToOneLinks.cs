/*
 * Builds the "to one" link part of a reference-data select query and holds the reader's static
 * configuration and query hooks. BuildToOneLinksQueryPart collects Normal link and reference
 * groups and keeps those that TryAddToOneToOneLinks accepts, either directly against the main
 * group or its hierarchy parent, or chained through a link already accepted.
 * AppendToOneLinkToQuery then adds a join on each link table and records a JoinLinkGroupInfo in a
 * shared list. A second pass over that list picks id columns, creates LinkReadActions and joins
 * the referenced groups. The first pass must finish before the second, because chained
 * many-to-many links look up earlier infos. ReloadAppConfiguration fills static settings from app
 * config, and the pre/post query hooks can change a PostgreSQL planner setting around a read.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Linq;
using System.Reflection;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Server.Common;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    public abstract partial class BaseReferenceDataReader : PageReader<DynamicDataSet>
    {
        #region Reader Properties

        /// <summary>
        /// Copies appendix term blocks from the query args context into context.AppendixTerms.
        /// Without a recursive type, it adds the single block keyed by the hash of the field path
        /// from parameter 0 to the current group index. With a recursive type, it adds every block
        /// whose BlockName contains the enum's string form. It returns silently when the context
        /// key is missing or does not hold a Dictionary&lt;ulong, TermBlock&gt;.
        /// </summary>
        private static void AddAppendixTermsToSearchFieldContext(SearchFieldParameterContext context, RecursiveSearchType? recursiveType = null)
        {
            var args = context.Args;
            if (!args.IsInContext(QueryContextKeys.DigitalStructureAppendixTerms))
            {
                return;
            }

            // Once appendix terms are in context, a null term is an invalid state and is not
            // skipped.
            var term = context.Term ?? throw new InvalidOperationException("Term");

            // Only terms whose first operand is a SearchField are handled; any other operand
            // throws with its type name.
            if (!(term.First is SearchField))
            {
                throw new NotSupportedException(term.First.GetType().ToString());
            }

            if(!(args.GetFromContext(QueryContextKeys.DigitalStructureAppendixTerms) is Dictionary<ulong, TermBlock> appendixTermBlockValues))
            {
                return;
            }

            var resultTerms = context.AppendixTerms;

            if (!recursiveType.HasValue)
            {
                ulong hash = context.Field.GetHashOfPathToParameter(0, context.CurrentGroupIndex);
                // When IsFilterChildObjectsIsNull is set and the path hash equals FullPathHash,
                // the block for the field's own full path is not added.
                if(context.IsFilterChildObjectsIsNull && hash == context.FullPathHash)
                {
                    return;
                }
                // The dictionary is left unchanged here, so the same hash can match again on a
                // later call.
                if (appendixTermBlockValues.TryGetValue(hash, out var termBlock))
                {
                    resultTerms.Add(termBlock);
                    return;
                }
            }
            else
            {
                var recursiveTypeName = recursiveType.EnumToString();

                // ToList materializes the matches before removal, so the dictionary is not
                // modified while the Where query is still enumerating it.
                var recursiveTerms = appendixTermBlockValues.Where(x => x.Value.BlockName.Contains(recursiveTypeName)).ToList();
                recursiveTerms.ForEach(x => resultTerms.Add(x.Value));

                // Removing the matched blocks consumes them: a later call with the same recursive
                // type finds none of them.
                for (var i = 0; i < recursiveTerms.Count; i++)
                {
                    appendixTermBlockValues.Remove(recursiveTerms[i].Key);
                }
            }
        }

        #endregion

        #region Queries

        /// <summary>
        /// Accepts a group as a to-one link of mainGroupId in two cases. Either mainGroupId is its
        /// master and it links to one, or mainGroupId is its slave and it links from one. When the
        /// main group is the Nomenclature system group, a Reference group also qualifies if
        /// IsContainInSettings accepts it, which the base implementation never does. A null
        /// mainGroup leaves only the first rule.
        /// </summary>
        private bool TryAddToOneToOneLinks(ParameterGroup group, int mainGroupId, ParameterGroup mainGroup)
        {
            if (   (group.MasterGroupId == mainGroupId && group.IsLinkToOne)
                || (group.SlaveGroupId == mainGroupId && group.IsLinkFromOne)
            )
            {
                return true;
            }

            if(mainGroup?.Key.Guid == SystemParameterGroups.Nomenclature
                && group.GroupType == ParameterGroupType.Reference
                && IsContainInSettings(group)
            )
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Extends the plain check with the main group's hierarchy parent. The parent is resolved
        /// at most once per build and cached through ref. It is wrapped in a Tuple so that "looked
        /// up, no parent" (Item1 null) is distinct from "not looked up yet" (tuple null). With a
        /// parent, a group qualifies if the parent is its master with a OneToMany or ManyToOne
        /// link, or its slave with an AnyReference or OneToMany link.
        /// </summary>
        private bool TryAddToOneToOneLinks(
            ParameterGroup group,
            int mainGroupId,
            ParameterGroup mainGroup,
            ref Tuple<ParameterGroup> hierarchyGroup,
            bool hierarchyOneToOneLinks
        )
        {
            if (TryAddToOneToOneLinks(group, mainGroupId, mainGroup))
            {
                return true;
            }

            if (hierarchyOneToOneLinks)
            {
                if(hierarchyGroup == null)
                {
                    // Only Simple hierarchies are looked up; other types cache a null parent, so
                    // GroupsGateway is not asked again for later groups.
                    var parentGroup = mainGroup.HierarchyType == ParameterGroupHierarchyType.Simple
                        ? GroupsGateway.GetHierarchyGroup(mainGroupId, false)
                        : null;

                    hierarchyGroup = new Tuple<ParameterGroup>(parentGroup);
                }

                if(hierarchyGroup.Item1 != null)
                {
                    int groupId = hierarchyGroup.Item1.Key.Id;

                    bool checkLinkLink = (
                        @group.MasterGroupId == groupId
                        &&
                        (
                            @group.LinkType == LinkType.OneToMany ||
                            @group.LinkType == LinkType.ManyToOne
                        )
                    );
                    if (checkLinkLink)
                    {
                        return true;
                    }

                    bool checkLinkMaster = (
                        @group.SlaveGroupId == groupId
                        &&
                        (
                            @group.LinkType == LinkType.AnyReference ||
                            @group.LinkType == LinkType.OneToMany
                        )
                    );
                    if (checkLinkMaster)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        internal virtual void BuildToOneLinksQueryPart(
            SelectQueryBuilder query,
            ParameterGroup mainGroup,
            ParameterGroupCollection groups,
            bool hierarchyOneToOneLinks = true
        )
        {
            // Only groups with Normal activity are candidates. Link groups are always taken.
            // Reference groups are taken only when the main group is Nomenclature and the group is
            // not the main group itself.
            List<ParameterGroup> linkGroups = new List<ParameterGroup>(groups.Count);

            foreach (var group in groups)
            {
                if(group.ActivityStatus == GroupActivityStatus.Normal)
                {
                    if(group.GroupType == ParameterGroupType.Link)
                    {
                        linkGroups.Add(group);
                    }
                    else if(   group.GroupType == ParameterGroupType.Reference
                        && mainGroup.Key.Id != group.Key.Id
                        && mainGroup.Key.Guid == SystemParameterGroups.Nomenclature
                    )
                    {
                        linkGroups.Add(group);
                    }
                }                
            }

            if(linkGroups.Count == 0)
            {
                return;
            }

            // Pairs are kept in discovery order. The owner is mainGroup for direct links, or the
            // previously accepted link group for chained ones.
            var links = new List<(ParameterGroup OwnerGroup, ParameterGroup LinkGroup)>(linkGroups.Count);

            int mainGroupId = mainGroup.Key.Id;
            // Null until the first hierarchy check needs it, then shared by every later iteration
            // through ref.
            Tuple<ParameterGroup> hierarchyGroup = null;

            foreach (var group in linkGroups)
            {
                if (TryAddToOneToOneLinks(group, mainGroupId, mainGroup, ref hierarchyGroup, hierarchyOneToOneLinks))
                {
                    links.Add((mainGroup, group));
                    continue;
                }

                // Chaining: a group not linked to the main group is still taken when its master is
                // the target of an earlier accepted link. For a Reference pair the target is the
                // reference group itself; otherwise it is the link's slave group, loaded from
                // GroupsGateway. Only earlier entries are searched, so the order of linkGroups
                // decides which chains are found. The break right after Add is required, because
                // enumerating a List after it changes throws.
                foreach (var link in links)
                {
                    var isReference = link.LinkGroup.GroupType == ParameterGroupType.Reference;
                    var groupId = isReference ? link.LinkGroup.Key.Id : link.LinkGroup.SlaveGroupId;
                    var group2 = isReference ? link.LinkGroup : GroupsGateway.GetParameterGroup(groupId, true);
                    
                    if (@group.MasterGroupId == groupId && TryAddToOneToOneLinks(group, groupId, group2))
                    {
                        links.Add((link.LinkGroup, group));
                        break;
                    }
                }
            }

            if(links.Count == 0)
            {
                return;
            }

            // With hierarchy links off, pairs are processed in reverse, so joins enter the query
            // in reverse discovery order. Reversing joinsInfo afterwards returns the second pass
            // to discovery order.
            if(!hierarchyOneToOneLinks)
            {
                links.Reverse();
            }

            List<JoinLinkGroupInfo> joinsInfo = new List<JoinLinkGroupInfo>(links.Count);

            foreach (var pair in links)
            {
                // The parameter order differs from the tuple: mainGroup goes to
                // AppendToOneLinkToQuery's ownerGroup parameter and pair.OwnerGroup to its
                // mainGroup parameter. Inside that method, "main group" is therefore the pair's
                // owner.
                AppendToOneLinkToQuery(query, mainGroup, pair.LinkGroup, pair.OwnerGroup, hierarchyGroup?.Item1, groups, joinsInfo);
            }

            if (!hierarchyOneToOneLinks)
            {
                joinsInfo.Reverse();
            }

            // Second pass: for each recorded join it chooses the link id column, creates a
            // LinkReadAction, selects fields, and either joins the referenced group or only reads
            // its version.
            foreach (var linkInfo in joinsInfo)
            {
                // ReSharper disable SuggestVarOrType_SimpleTypes
                ParameterGroup ownerGroup = linkInfo.OwnerGroup;
                ParameterGroup linkGroup = linkInfo.LinkGroup;
                int linkMasterGroupId = linkGroup.MasterGroupId;
                int linkSlaveGroupId = linkGroup.SlaveGroupId;
                ParameterGroup linkReferenceGroup = linkInfo.LinkReferenceGroup;
                string linkGroupAlias = Alias(linkGroup, linkReferenceGroup);
                // A data table is added only when the referenced group exists, has Normal activity
                // and its objects are to be loaded; otherwise linkTable stays null.
                DynamicDataTable linkTable = linkReferenceGroup == null || linkReferenceGroup.ActivityStatus != GroupActivityStatus.Normal || !linkInfo.LoadObjects ?
                    null : AddTable(linkGroup);

                ReadActionGroup linkReadAction = linkInfo.ReadActions;

                int linkHavingGroupId;

                // An owner that is itself a link marks a chained many-to-many case. The read
                // action is borrowed from the info whose referenced group is this link's master,
                // so that info must come earlier in joinsInfo and already hold a LinkReadAction;
                // otherwise the link is skipped.
                if (ownerGroup.IsLink)
                {
                    // отношение многие ко многим
                    linkReadAction = joinsInfo.FirstOrDefault(j => j.LinkReferenceGroup.Key.Id == linkGroup.MasterGroupId)?.LinkReadAction;
                    if (linkReadAction == null)
                    {
                        continue;
                    }
                    // OwnerGroupIsMaster comes from isMainGroupMaster in AppendToOneLinkToQuery;
                    // the far side of the owner link is its slave when the owner was master.
                    linkHavingGroupId = linkInfo.OwnerGroupIsMaster ? ownerGroup.SlaveGroupId : ownerGroup.MasterGroupId;
                }
                else
                {
                    linkHavingGroupId = ownerGroup.Key.Id;
                }

                // Reads the id column of the opposite end: SlaveID when the having group is the
                // link's master, MasterID otherwise. For an AnyReference self-link (master equals
                // slave), the choice is flipped.
                var linkIdField = linkMasterGroupId == linkHavingGroupId ? LinkSystemFields.SlaveID : LinkSystemFields.MasterID;
                if (linkMasterGroupId == linkSlaveGroupId && linkGroup.LinkType == LinkType.AnyReference)
                {
                    linkIdField = linkIdField == LinkSystemFields.SlaveID ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID;
                }

                // TableOneToMany referenced groups are matched on ParentId rather than Id.
                SystemFields systemIdField = linkReferenceGroup.GroupType == ParameterGroupType.TableOneToMany
                    ? SystemFields.ParentId : SystemFields.Id;

                // An object link is needed only when the version is checked and the link is
                // OneToMany or ManyToOne.
                bool needObjectLink = linkInfo.CheckVersion &&
                    (linkGroup.LinkType == LinkType.OneToMany || linkGroup.LinkType == LinkType.ManyToOne);

                // query.FieldCount is read before the link id field is added below.
                LinkReadAction linkAction = new LinkReadAction(query.FieldCount, linkGroup.Key.Id, linkReadAction.Table, linkTable,
                    systemIdField, needObjectLink);

                // Stored on the info so that later many-to-many infos can find this action through
                // the lookup above.
                linkInfo.LinkReadAction = linkAction;
                linkReadAction.Actions.Add(linkAction);

                query.AddField(linkGroup, linkIdField);

                if (linkAction.LoadObjects)
                {
                    string digitalStructureTableAlias = null;
                    if (linkReferenceGroup.SupportsConfigurationSettings)
                    {
                        AddJoinToDigitalStructureHierarchyForLink(query, linkGroup, linkReferenceGroup, linkIdField, ref digitalStructureTableAlias);
                    }

                    var (linkReferenceJoin, joinWasCreated) = GetInstanceLinkJoin(mainGroup, linkGroup, query, linkGroupAlias);
                    if (linkReferenceJoin == null)
                    {
                        linkReferenceJoin = query.AddJoin(linkReferenceGroup, linkGroupAlias, GetLinkReferenceJoinType(mainGroup, linkGroup));
                    }

                    var onTerms = linkReferenceJoin.On;
                    // There are three ways the ON clause is completed. With a digital structure
                    // alias, the structure's Ref_s_ObjectID is matched to the system id. When
                    // joinWasCreated reports that an existing join was reused, no term is added.
                    // Otherwise, for a new join, the link id is matched to the referenced group's
                    // system id.
                    if (digitalStructureTableAlias != null)
                    {
                        onTerms.AddTermEquals(digitalStructureTableAlias, nameof(SystemFields.Ref_s_ObjectID), linkGroupAlias, systemIdField);
                    }
                    else if (!joinWasCreated)
                    {
                        onTerms.AddTerm(null, linkGroup, linkIdField, OperationType.Equal, linkGroup, linkReferenceGroup, systemIdField);
                    }

                    Aliases.AddConstantAlias(linkGroupAlias);

                    var select = query.AddField(linkGroup, linkReferenceGroup, systemIdField);
                    select.TryAddJoinMapping(linkReferenceJoin, linkReferenceGroup, string.Empty);

                    // Extra reference access terms apply only to non-administrators, or to
                    // administrators when AccessRightsChecksAdmins is set, and only with
                    // EnableAdditionalReferencesAccessCheck. They go into the join's ON terms, not
                    // the WHERE clause.
                    if (!AccessGateway.Session.Access.IsAdministrator || AccessGateway.AccessRightsChecksAdmins)
                    {
                        if (AccessGateway.EnableAdditionalReferencesAccessCheck)
                        {
                            AddAccessTerms(linkReferenceGroup, linkGroupAlias, query, onTerms);
                        }
                    }

                    // The last argument is true only when the join was newly added, not reused.
                    SetupLink(query, mainGroup, groups, linkGroup, linkReferenceGroup, linkAction, linkReferenceJoin, linkGroupAlias, !joinWasCreated);
                }
                else if (linkAction.LoadVersion)
                {
                    var join = query.AddJoin(linkReferenceGroup, linkGroupAlias, JoinType.LeftOuter);
                    join.On.AddTerm(null, linkGroup, linkIdField, OperationType.Equal, linkGroup, linkReferenceGroup, systemIdField);

                    Aliases.AddConstantAlias(linkGroupAlias);
                    var select = query.AddField(linkGroup, linkReferenceGroup, SystemFields.VersionId);
                    select.TryAddJoinMapping(join, linkReferenceGroup, string.Empty);
                }

                // ReSharper restore SuggestVarOrType_SimpleTypes
            }
        }

        /// <summary>
        /// Only for instance links, returns a join already in the query under the same alias.
        /// JoinWasCreated is true when such a join was found, which callers use to avoid adding its
        /// link-id ON term twice. In every other case it returns (null, false).
        /// </summary>
        private (Join Join, bool JoinWasCreated) GetInstanceLinkJoin(ParameterGroup mainGroup, ParameterGroup linkGroup, SelectQueryBuilder query,
            string joinAlias)
        {
            Join joinInstanceLink = null;
            bool joinWasCreated = false;
            if (IsObjectInstanceLink(mainGroup, linkGroup))
            {
                joinInstanceLink = query.GetJoinByAlias(joinAlias);
                if (joinInstanceLink != null)
                {
                    joinWasCreated = true;
                }
            }

            return (joinInstanceLink, joinWasCreated);
        }

        /// <summary>
        /// Prepares a left outer join from the link's id column to the digital structure hierarchy
        /// of the referenced group. It does this only when the group's hierarchy is not Simple and
        /// a structure name exists. The alias is returned through ref. It is reset to null when the
        /// builder returns null or AddDistinctForDigitalStructureHierarchy rejects the group, and
        /// the caller then uses the plain ON term.
        /// </summary>
        private void AddJoinToDigitalStructureHierarchyForLink(SelectQueryBuilder query, ParameterGroup linkGroup, ParameterGroup linkReferenceGroup,
            LinkSystemFields linkIdField, ref string digitalStructureAlias)
        {
            if (linkReferenceGroup.HierarchyType == ParameterGroupHierarchyType.Simple)
            {
                return;
            }
            var structureName = GetDigitalStructureName(linkReferenceGroup.Key.Id);

            if(string.IsNullOrEmpty(structureName))
            {
                return;
            }

            var baseAlias = Alias(linkGroup);

            // The structure alias is the link group's alias followed by the suffix built for the
            // referenced group.
            digitalStructureAlias = baseAlias + AliasBuilder.BuildForDigitalStructure(linkReferenceGroup);

            var digitalStructureTableQuery = CommonQueriesBuilder.CreateDigitalStructureHierarchyJoin(query, linkGroup, baseAlias, null,
                structureName, digitalStructureAlias, 
                Field(linkIdField), nameof(SystemFields.Ref_s_ObjectID), false, false, null, JoinType.LeftOuter);

            if (digitalStructureTableQuery == null || !CommonQueriesBuilder.AddDistinctForDigitalStructureHierarchy(linkReferenceGroup))
            {
                digitalStructureAlias = null;
            }
        }

        /// <summary>
        /// Joins the link group's table for one pair, adds ON conditions for identity, deletion,
        /// client view and direction, and places access terms on the WHERE clause. It then records
        /// a JoinLinkGroupInfo for the second pass. Reference groups return before anything is
        /// added, so they never get an info. A hierarchy switch without a read action, and a Table
        /// main group whose master is in groups, also add nothing.
        /// </summary>
        private void AppendToOneLinkToQuery(
            SelectQueryBuilder query,
            ParameterGroup ownerGroup,
            ParameterGroup linkGroup,
            ParameterGroup mainGroup,
            ParameterGroup hierarchyGroup,
            ParameterGroupCollection groups,
            List<JoinLinkGroupInfo> joinsInfo
        )
        {
            int linkHavingGroupId;
            string systemIdentityField = SystemFields.Id.EnumToString();
            ReadActionGroup linkReadAction = _readActions;
            var mainGroupId = mainGroup.Key.Id;
            var linkMasterGroupId = linkGroup.MasterGroupId;
            var linkSlaveGroupId = linkGroup.SlaveGroupId;

            if (linkGroup.GroupType == ParameterGroupType.Reference)
            {
                return;
            }

            // Tells which end of the link the main (owner) group sits on.
            bool isMainGroupMaster;

            // Если главная группа является ссылкой
            if(mainGroup.IsLink)
            {
                isMainGroupMaster = true;
                systemIdentityField = LinkSystemFields.SlaveID.EnumToString();
                linkHavingGroupId = linkGroup.SlaveGroupId;
            }
            else
            {
                isMainGroupMaster = linkMasterGroupId == mainGroupId;
                linkHavingGroupId = isMainGroupMaster ? linkGroup.MasterGroupId : linkGroup.SlaveGroupId;
            }
            var linkIdField = isMainGroupMaster ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID;

            if (!mainGroup.IsLink)
            {
                if (linkMasterGroupId == linkSlaveGroupId && linkGroup.LinkType == LinkType.AnyReference)
                {
                    linkIdField = linkIdField == LinkSystemFields.SlaveID ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID;
                }

                // If the main group is the slave and the hierarchy parent is the link's master,
                // the link is attached to the parent and matched on ParentId. It uses the first
                // HierarchyBaseReadActionGroup, and without one nothing is added.
                if ( (hierarchyGroup != null && !isMainGroupMaster)
                    && linkGroup.MasterGroupId == hierarchyGroup.Key.Id)
                {
                    // переключаем на иерархическую группу
                    isMainGroupMaster = true;
                    mainGroup = hierarchyGroup;
                    systemIdentityField = SystemFields.ParentId.EnumToString();
                    linkReadAction = _readActions.Actions.OfType<HierarchyBaseReadActionGroup>().FirstOrDefault();
                    if (linkReadAction == null)
                    {
                        return;
                    }
                }

                // для параметров типа Справочник не учитывает лишние связи
                // (выбор договора в карточке заказа)
                if (!isMainGroupMaster && mainGroup.GroupType == ParameterGroupType.Table)
                {
                    // The link is dropped when its master group is among the groups being read.
                    ParameterGroup masterGroup = groups.Find(linkGroup.MasterGroupId);
                    if (masterGroup != null)
                    {
                        return;
                    }
                }
                // Recomputed after a possible hierarchy switch, it is the link end opposite the
                // main group. For a link main group, the SlaveGroupId set above is kept.
                linkHavingGroupId = isMainGroupMaster ? linkGroup.SlaveGroupId : linkGroup.MasterGroupId;
            }

            var toOneParameters = CreateToOneLinkToParameters(linkGroup);

            // The referenced group is loaded only when CreateToOneLinkToParameters reports a
            // linked parameter; otherwise it is recorded as null.
            var linkReferenceGroup = toOneParameters.HasLinkedParameter
                ? GroupsGateway.GetParameterGroup(linkHavingGroupId, true)
                : null;

            var linkGroupAlias = Alias(linkGroup);
            var (linkReferenceJoin, joinWasCreated) = GetInstanceLinkJoin(mainGroup, linkGroup, query, linkGroupAlias);
            if (linkReferenceJoin == null)
            {
                linkReferenceJoin = query.AddJoin(linkGroup, linkGroupAlias, GetLinkReferenceJoinType(mainGroup, linkGroup));
            }

            query.TryAddJoinMapping(linkReferenceJoin, linkGroup, String.Empty);

            // Access terms for the link table go into query.Where, so rows failing them are
            // removed from the result.
            if (linkGroup.CheckAccess > 0)
            {
                AccessGateway.AddAccessTerms(
                    linkGroup,
                    linkReferenceJoin.Alias,
                    query,
                    query.Where,
                    AccessCommandId.ObjectRead
                );
            }

            //Добавление условия на определение параметров владельца, а не группы параметров
            // по которым мы определяем связанный параметр
            var linkTermAlias = mainGroup.GroupType == ParameterGroupType.Reference && ownerGroup != mainGroup ?
                Alias(mainGroup, mainGroup) : Alias(mainGroup);

            // A reused join already carries its identity condition, so it is added only to a new
            // join.
            if (!joinWasCreated)
            {
                linkReferenceJoin.On.AddTermEquals(linkGroupAlias, linkIdField, linkTermAlias,
                    systemIdentityField);
            }

            // Only link rows whose DeletedChangelistID is 0 are joined.
            linkReferenceJoin.On.AddTermEquals(linkGroupAlias, LinkSystemFields.DeletedChangelistID, 0, false);

            // если редактируемый объект не помещен ни в одно представление, то добавим условие на 0
            if (ClientViewId > 0)
            {
                // For example, with ClientViewId 5, rows with AddedClientViewID 0 or 5 are joined.
                // On a new join, unless deleted rows are loaded, rows with DeletedClientViewID 5
                // are excluded.
                linkReferenceJoin.On.AddOneOfTerm(linkGroupAlias, LinkSystemFields.AddedClientViewID, new[] {0, ClientViewId});

                if (!joinWasCreated && Settings.LoadDeleted != DeletedLoadSettings.Load)
                {
                    linkReferenceJoin.On.AddTerm(linkGroupAlias, LinkSystemFields.DeletedClientViewID, OperationType.NotEqual, ClientViewId);
                }
            }
            else
            {
                linkReferenceJoin.On.AddTermEquals(linkGroupAlias, LinkSystemFields.AddedClientViewID, 0, false);
            }

            if(linkGroup.IsAsymmetricLink)
            {
                // Rows whose Direction equals FromSlave are excluded when the main group is
                // master, and rows equal to FromMaster otherwise.
                var linkDirection = isMainGroupMaster ? LinkDirection.FromSlave : LinkDirection.FromMaster;
                linkReferenceJoin.On.AddTerm(linkGroupAlias, LinkSystemFields.Direction, OperationType.NotEqual, (int) linkDirection);
            }

            var joinInfo = new JoinLinkGroupInfo(linkReferenceJoin, mainGroup, isMainGroupMaster, linkReadAction, linkGroup, linkReferenceGroup,
                toOneParameters.LoadObjects, toOneParameters.CheckVersion);
            joinsInfo.Add(joinInfo);
        }

        /// <summary>
        /// Does nothing here; it is a hook that the second pass calls after a referenced group is
        /// joined, given the join, its alias and the read action.
        /// </summary>
        internal virtual void SetupLink(SelectQueryBuilder mainQuery, ParameterGroup mainGroup, ParameterGroupCollection parameterGroups,
            ParameterGroup linkGroup, ParameterGroup linkReferenceGroup, ReadActionGroup linkReadAction, Join linkReferenceJoin, string linkGroupAlias,
            bool addDesktopTerms)
        {
        }

        /// <summary>
        /// After the null check the base rejects every group, so the Nomenclature reference rule
        /// takes effect only in overrides.
        /// </summary>
        internal virtual bool IsContainInSettings(ParameterGroup linkGroup)
        {
            ArgumentsValidator.ThrowIfParameterGroupIsNull(linkGroup);

            return false;
        }

        /// <summary>
        /// Throws for groups that are not links; the base builds the parameters from the group id
        /// alone.
        /// </summary>
        internal virtual ToOneLinkToParameters CreateToOneLinkToParameters(ParameterGroup linkGroup)
        {
            ArgumentsValidator.ThrowIfParameterGroupIsNull(linkGroup);

            if(!linkGroup.IsLink)
            {
                throw new ArgumentException(nameof(linkGroup));
            }

            return new ToOneLinkToParameters(linkGroup.Key.Id);
        }
        
        /// <summary>
        /// Instance links use an inner join. All others use a left outer join, so main rows without
        /// a link row are kept.
        /// </summary>
        private JoinType GetLinkReferenceJoinType(ParameterGroup mainGroup, ParameterGroup linkGroup)
        {
            if (IsObjectInstanceLink(mainGroup, linkGroup))
            {
                return JoinType.Inner;
            }
            return JoinType.LeftOuter;
        }

        #endregion
        #region Configuration
        protected static UseLevelByLevelNotRecursionModeType UseLevelByLevelNotRecursionMode { get; set; }

        /// <summary>
        /// Reads all four settings through a helper bound to the given assembly's configuration.
        /// EnableNonRecursiveQueries defaults to true.
        /// </summary>
        public static void ReloadAppConfiguration(Assembly assembly = null)
        {
            var configHelper = new Common.Helpers.Configuration.ConfigurationManagerHelper(assembly);
            GlobalAllowedNonRecursionQueries = configHelper.GetBoolSetting("EnableNonRecursiveQueries", true);
            ReloadGlobalNonRecursiveQueriesReferences(configHelper);
            ReadSettingTryOptimizeObjectsReadReferences(configHelper);
            ReadSettingUseLevelByLevelNotRecursionMode(configHelper);
        }

        private static void ReloadGlobalNonRecursiveQueriesReferences(Common.Helpers.Configuration.ConfigurationManagerHelper configHelper)
        {
            // Clearing and reseeding means Nomenclature is present after every reload, together
            // with the configured guids.
            GlobalNonRecursiveQueriesReferencesGuid.Clear();

            GlobalNonRecursiveQueriesReferencesGuid.Add(SystemParameterGroups.Nomenclature);

            var referenceGuids = configHelper.GetStringSetting("NonRecursiveQueriesReferences");
            if (string.IsNullOrEmpty(referenceGuids))
            {
                return;
            }

            // Parts are split on commas or semicolons. Any part that Guid.TryParse rejects throws,
            // including the empty part produced by "a,,b". The guids added before the throw stay
            // in the set.
            string[] guidArray = referenceGuids.Split(new[] { ',', ';' });

            foreach (var guidString in guidArray)
            {
                if(Guid.TryParse(guidString, out var result))
                {
                    GlobalNonRecursiveQueriesReferencesGuid.Add(result);
                }
                else
                {
                    throw new InvalidOperationException("referenceGuid");
                }
            }
        }

        private static void ReadSettingTryOptimizeObjectsReadReferences(Common.Helpers.Configuration.ConfigurationManagerHelper configHelper)
        {
            // This set is not cleared first, so repeated reloads add to the guids already present.
            var referenceGuids = configHelper.GetStringSetting("TryOptimizeObjectsReadReferences");
            if (string.IsNullOrEmpty(referenceGuids))
            {
                return;
            }

            string[] guidArray = referenceGuids.Split(new[] { ',', ';' });

            foreach (var guidString in guidArray)
            {
                if (Guid.TryParse(guidString, out var result))
                {
                    TryOptimizeObjectsReadReferences.Add(result);
                }
                else
                {
                    throw new InvalidOperationException("referenceGuid");
                }
            }
        }

        private static void ReadSettingUseLevelByLevelNotRecursionMode(Common.Helpers.Configuration.ConfigurationManagerHelper configHelper)
        {
            var value = configHelper.GetInt32Setting("UseLevelByLevelNotRecursionMode", 0);
            // 0 maps to None, and 1 to 3 are cast directly. Values above 3 set both
            // LevelDownObjects and LevelUpObjects, for example 7. Negative values give None.
            switch (value)
            {
                case 0: UseLevelByLevelNotRecursionMode = UseLevelByLevelNotRecursionModeType.None; break;
                case 1:
                case 2:
                case 3: UseLevelByLevelNotRecursionMode = (UseLevelByLevelNotRecursionModeType)value; break;
                default: UseLevelByLevelNotRecursionMode = value > 3
                    ? UseLevelByLevelNotRecursionModeType.LevelDownObjects | UseLevelByLevelNotRecursionModeType.LevelUpObjects
                    : UseLevelByLevelNotRecursionModeType.None; break;
            }
        }
        #endregion
        #region Query
        protected override void BeforeExecutePreQueries()
        {
            var group = GetMainGroup();
            // The hook applies only on PostgreSQL and only when the main group's guid is in
            // TryOptimizeObjectsReadReferences.
            if (group == null || DatabaseServer != SelroLia.DOCs.Common.DatabaseServerType.PostgreSql || !TryOptimizeObjectsReadReferences.Contains(group.Key.Guid))
            {
                return;
            }

            var engine = QueryData.PrePostReaderQueriesEngine;

            // It queues RANDOM_PAGE_COST 0.5 as a pre query, and a second query with a null value
            // as a post query.
            engine.AddQuery(PostgreSqlDatabaseGateway.BuildSettingQuery(Database, "RANDOM_PAGE_COST", 0.5, true), true, false);
            engine.AddQuery(PostgreSqlDatabaseGateway.BuildSettingQuery(Database, "RANDOM_PAGE_COST", null, false), false, true);
        }

        protected override void ExecutePreQueries()
        {
            // Runs whatever BeforeExecutePreQueries queued on the shared engine.
            QueryData.PrePostReaderQueriesEngine.ExecutePreQueries();
        }

        protected override void ExecutePostQueries(bool safeExecute = true)
        {
            // safeExecute is passed through unchanged to the engine.
            QueryData.PrePostReaderQueriesEngine.ExecutePostQueries(safeExecute);
        }

        /// <summary>
        /// Clears only the digital structure name and query caches. The method is sealed, so
        /// derived readers cannot change what is cleared.
        /// </summary>
        protected sealed override void ClearState()
        {
            QueryData.DigitalStructureNames.Clear();
            QueryData.DigitalStructureQueries.Clear();
        }

        protected internal ReferenceChildObjectsInfo ChildObjectsInfo { get; set; }
        protected bool HasChildrenCheckIsSubQuery { get; set; }

        /// <summary>
        /// Returns null in CountOnlyMode. Otherwise it captures the reader's database, gateway,
        /// client view, group id and settings with the default timeout.
        /// </summary>
        public static ReferenceChildObjectsInfo BuildReferenceChildObjectsInfo(BaseReferenceDataReader reader, bool hasChildrenCheck)
        {
            ArgumentsValidator.ThrowIfReaderIsNull<BaseReferenceDataReader, DynamicDataSet>(reader);

            if(reader.CountOnlyMode)
            {
                return null;
            }

            return new ReferenceChildObjectsInfo(
                reader.Database,
                reader.GroupsGateway,
                reader.ClientViewId,
                reader.GetGroupId(),
                hasChildrenCheck,
                Timeouts.DefaultTimeout,
                reader.Settings
           );
        }
        #endregion
    }
}

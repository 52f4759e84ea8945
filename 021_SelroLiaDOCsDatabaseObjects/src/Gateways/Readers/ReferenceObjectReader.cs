/*
 * Builds the SELECT query that a reader uses to load reference objects and their links, and
 * decides which parameters get a column. BuildSelectQuery clears earlier state and runs its steps
 * in a fixed order: it adds columns for the main group's system, regular and extended parameters
 * and one-to-one tables, then a "has link" column per requested relation, then terms, sorting and
 * the final query. SetupLink adds the same kinds of columns for a linked group inside the main
 * query. CanLoad filters parameters by load-settings flags, by the requested (link, parameter)
 * pairs and by filter terms. AddGroupTermsArgs carries the state of one level of filter-term
 * building, including a path-info cache and a string-keyed context that nested levels copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    /// <summary>
    /// Reader whose query shape is driven by ObjectLoadSettings. Its requested parameters, relation
    /// checks, child checks and flags decide which columns and subqueries are added.
    /// </summary>
    public abstract class ReferenceObjectReader : BaseReferenceDataReader
    {
        protected ReferenceObjectReader(int groupId, ObjectLoadSettings settings, SessionContext sessionContext)
            : base(groupId, settings, sessionContext)
        {
            // Count-only mode is on only when the CountOnly bit is set in the flags. Other bits do
            // not affect it.
            this.CountOnlyMode = ((settings.Flags & AdditionalFlags.CountOnly) == AdditionalFlags.CountOnly);
        }
        protected ReferenceObjectReader(ReferenceObjectReader reader)
            : base(reader)
        {
            // The copy builds its own child-objects info from the source, keeping the source's
            // has-children check. It does so only when the source has that info and is not
            // count-only.
            if (reader.ChildObjectsInfo != null && !reader.CountOnlyMode)
            {
                this.ChildObjectsInfo = BaseReferenceDataReader.BuildReferenceChildObjectsInfo(reader, reader.ChildObjectsInfo.HasChildrenCheck);
            }
        }
        /// <summary>
        /// Hides the base property with a typed view. The cast holds because the constructor only
        /// accepts ObjectLoadSettings.
        /// </summary>
        public new ObjectLoadSettings Settings
        {
            get { return (ObjectLoadSettings)base.Settings; }
        }
        public override int PageSize
        {
            get
            {
                // More than ten requested parameters halves the page. For example, 11 parameters
                // give 1000 rows and 10 give 2000.
                if (Settings.Parameters.Count > 10)
                {
                    return 1000;
                }
                return 2000;
            }
        }
        public override int Capacity
        {
            get
            {
                // A positive requested count is used, otherwise the base capacity, and the page
                // size caps either one. For example, Count 50 gives 50, and Count 5000 with three
                // parameters gives 2000.
                int capacity = (Settings.Count > 0) ? (Settings.Count) : (base.Capacity);
                int pageSize = this.PageSize;
                return capacity > pageSize ? pageSize : capacity;
            }
        }

        /// <summary>
        /// Hook for derived readers. At false, GetAdditionalGroups passes no extra parameter ids
        /// and the main group's parameters stay subject to CanLoad.
        /// </summary>
        protected virtual bool CanForcedAddMainGroupParameters()
        {
            return false;
        }

        protected override ParameterGroupCollection GetAdditionalGroups(out IEnumerable<int> additionalParameters)
        {
            var mainGroup = this.GetMainGroup();
            var addGroupParam = this.CanForcedAddMainGroupParameters();
            // When forced, the main group's parameter ids go into the group lookup and are
            // reported back to the caller. Otherwise the out value is null.
            additionalParameters = addGroupParam ? mainGroup.Parameters.GetIDs() : null;
            return this.GroupsGateway.GetParameterGroups(this.Settings, additionalParameters);
        }



        protected override SelectQueryBuilder BuildSelectQuery()
        {
            // Each build starts from an empty data set and alias table, so a repeated call does
            // not keep entries from an earlier build.
            DataSet.Clear();
            Aliases.Clear();

            var mainGroup = this.GetMainGroup();
            var groups = this.GetAdditionalGroups(out var additionalParameters);
            // Null additional parameters means nothing was forced, so AddGroupParameters checks
            // settings for each parameter. When the main group's parameters were forced in,
            // checkSettings is false and all of them are loaded.
            var addGroupParam = additionalParameters == null;

            // Counts the system parameters, regular parameters and relation checks of the main
            // group. CreateReadActions receives this total.
            var parametersCount =
                mainGroup.SystemParameters.Count +
                mainGroup.Parameters.Count +
                Settings.CheckRelations.Count;

            var query = this.CreateQuery(mainGroup, out var mainGroupAlias);
            this.AddQueryRemarks(query);
            this.AddDigitalStructureCte(mainGroup, query, null);

            this.BuildIteratorFilter(mainGroup, groups);
            // The read actions must exist before the column-adding steps below, which append to
            // _readActions.
            this.CreateReadActions(query, mainGroup, parametersCount);
            this.OnBuildingSelectQuery(query, mainGroup, groups, true);

            AddSearchQuery(query, mainGroup);

            // Main-group columns have no link group, so their system fields are matched by Id and
            // relation checks use link id 0.
            this.AddGroupParameters(mainGroup, groups, query, _readActions, null, addGroupParam);
            this.AddHasLinkParameters(mainGroup, query, _readActions);
            
            this.BuildToOneLinksQueryPart(query, mainGroup, groups, false);
            this.TryAddCatalogFoldersTerm(query, mainGroup, false);
            this.AddHasChildrenTerms(query, mainGroup, mainGroupAlias, _readActions);
            this.OnAddingQueryTerms(query, mainGroup, groups, false);
            this.AddSorting(query, mainGroup, groups);
            this.OnBuildSelectQuery(query, mainGroup, groups);

            return this.BuildResultQuery(query, mainGroup, mainGroupAlias);            
        }
        
        /// <summary>
        /// Adds a linked reference group's columns and has-link columns to the main query,
        /// recording them in the link's read action. It then puts either desktop or not-desktop
        /// terms on the link join's ON block.
        /// </summary>
        internal override void SetupLink(SelectQueryBuilder mainQuery, ParameterGroup mainGroup, ParameterGroupCollection parameterGroups, ParameterGroup linkGroup, ParameterGroup linkReferenceGroup, ReadActionGroup linkReadAction, Join linkReferenceJoin, string linkGroupAlias, bool addDesktopTerms)
        {
            this.AddGroupParameters(linkReferenceGroup, parameterGroups, mainQuery, linkReadAction, linkGroup);
            this.AddHasLinkParameters(linkReferenceGroup, mainQuery, linkReadAction, linkGroup);

            if (addDesktopTerms)
            {
                this.AddTerms(linkReferenceGroup, linkGroupAlias, mainQuery, linkReferenceJoin.On);
            }
            else
            {
                AddNotDesktopTerms(mainGroup: mainGroup, tableAlias: linkGroupAlias, query: mainQuery, termBlock: linkReferenceJoin.On); 
            }

            // Has-children terms are added only when CheckChildren lists this link's id. A null
            // CheckChildren counts as not listed.
            if (Settings.CheckChildren?.Contains(linkGroup.Key.Id) ?? false)
            {
                 AddHasChildrenTerms(mainQuery, linkReferenceGroup, linkGroupAlias, linkReadAction);
            }
        }
        /// <summary>
        /// Adjusts the base to-one link parameters from the first requested parameter with the same
        /// link id. It searches Settings.Parameters first and then OrderParameters.
        /// </summary>
        internal override ToOneLinkToParameters CreateToOneLinkToParameters(ParameterGroup linkGroup)
        {
            var result = base.CreateToOneLinkToParameters(linkGroup);
            var loadParameter = Settings.Parameters.FirstOrDefault(x => x.LinkId == result.LinkId) ??
                                this.Settings.OrderParameters.FirstOrDefault(x => x.LinkId == result.LinkId);
            if (loadParameter == null)
            {
                // With no matching request, the base result is returned unchanged.
                return result;
            }

            result.HasLinkedParameter = true;
            // A request with ParameterId 0 marks the link as having a linked parameter but does
            // not load its objects.
            result.LoadObjects = loadParameter.ParameterId != 0;
            if (loadParameter is RelationParameter relationParameter)
            {
                // Only relation parameters carry a version check, so other request types leave
                // CheckVersion as the base set it.
                result.CheckVersion = relationParameter.CheckVersion;
            }

            return result;
        }
        
        #region Additions IsOwner and link to One and common additions
        /// <summary>
        /// Selects the relation checks for this link; the main group uses link id 0. A negative
        /// relation id asks for the swapped direction and is split out.
        /// </summary>
        private void AddHasLinkParameters(
            ParameterGroup ownerGroup,
            SelectQueryBuilder query,
            ReadActionGroup readActions,
            ParameterGroup linkGroup = null)
        {
            // Without relation checks, no has-link columns or read actions are added.
            if (Settings.CheckRelations.Count == 0)
            {
                return;
            }
            int linkId = linkGroup == null ? 0 : linkGroup.Key.Id;
            var linkRelations =
                Settings.CheckRelations.Where(r => r.LinkId == linkId).Select(r => r.RelationId);

            // For example, ids {5, -7, 0} give swapped [7] and regular [5], and the 0 is dropped.
            // Without any negative id, all ids go to the final call unchanged.
            if (linkRelations.Any(id => id < 0))
            {
                var swappedRelations = new List<int>(linkRelations.Count());
                var regularRelations = new List<int>(swappedRelations.Count);
                foreach (var id in linkRelations)
                {
                    if (id < 0)
                    {
                        swappedRelations.Add(-id);
                    }
                    else if (id > 0)
                    {
                        regularRelations.Add(id);
                    }
                }

                // From here on only the positive ids remain, so the final call does not repeat the
                // swapped ones.
                linkRelations = regularRelations;
                AddHasLinkParameters(ownerGroup, query, readActions, linkId, swappedRelations, linkGroup, true);
            }

            AddHasLinkParameters(ownerGroup, query, readActions, linkId, linkRelations, linkGroup);
        }

        /// <summary>
        /// Adds one named column and one read action per relation group. For example, link 12 with
        /// group 34 swapped gives "HasLink_12_34_Swapped", and the main group with group 34 gives
        /// "HasLink_34".
        /// </summary>
        private void AddHasLinkParameters(
            ParameterGroup ownerGroup,
            SelectQueryBuilder query,
            ReadActionGroup readActions,
            int linkId,
            IEnumerable<int> groupIds,
            ParameterGroup linkGroup,
            bool swapped = false)
        {
            var linkParameterGroups = this.GroupsGateway.GetParameterGroups(groupIds, false, true, true);
            // An object's links name it by its row's Id (as the link joins do); a hierarchy link's row by its LinkId.
            var ownerLinkField = linkGroup == null ? SystemFields.Id : SystemFields.LinkId;

            foreach (var group in linkParameterGroups)
            {
                bool wholeRow = false;
                var parameterName = $"HasLink_{(linkGroup != null ? $"{linkId}_" : string.Empty)}{group.Key.Id}";
                if (swapped)
                {
                    parameterName += "_Swapped";
                }

                var isCrossLink = group.LinkType == LinkType.ManyToMany;
                HasLinkReadActionBase readAction;
                // A subquery is built when the group's table exists or the link is many-to-many.
                // Otherwise a NULL column stands in, so a read action still has its column.
                if (TableExistCache.Instance.CheckTableExists(this.Database, group.TableName) | isCrossLink)
                {
                    SelectQueryBuilder parameterQuery;
                    var alias = this.Alias(group);
                    // Table groups get an existence check (TOP 1, constant 1). It carries the
                    // group's own terms and ties the row Id to the owner's Id or LinkId.
                    if (group.GroupType == ParameterGroupType.Table)
                    {
                        parameterQuery = SelectQueryBuilder.Create(group, alias, this.Database);
                        this.SetExistsHasLinkQuery(parameterQuery);
                        this.AddTerms(group, alias, query, parameterQuery.Where, false, true, null);
                        parameterQuery.Where.AddTerm<SystemFields, SystemFields>(linkGroup, ownerGroup, ownerLinkField, OperationType.Equal, group, SystemFields.Id);
                    }
                    else if (isCrossLink)
                    {
                        // The owner is matched on MasterID when it is the link's master group, and
                        // on SlaveID otherwise.
                        bool isSource = ownerGroup.Key.Id == group.MasterGroupId;
                        parameterQuery = SelectQueryBuilder.Create(SystemTables.CrossLinks, alias, this.Database);
                        this.SetExistsHasLinkQuery(parameterQuery);
                        parameterQuery.Where.AddTerm(group, Fields.CrossLinks.LinkID, OperationType.Equal, group.Key.Id);
                        // Counts only cross-link rows with no deleting change list that were added
                        // in no client view (0) or in this one.
                        parameterQuery.Where.AddTerm(group, Fields.CrossLinks.DeleteChangeListID, OperationType.Equal, 0);
                        parameterQuery.Where.AddOneOfTerm(group, Fields.CrossLinks.AddedClientViewID, new[] { 0, this.ClientViewId });
                        parameterQuery.Where.AddTerm<SystemFields, Fields.CrossLinks>(linkGroup, ownerGroup, ownerLinkField, OperationType.Equal, group, isSource ? Fields.CrossLinks.MasterID : Fields.CrossLinks.SlaveID);
                        if (this.Settings.LoadDeleted == DeletedLoadSettings.NotLoad)
                        {
                            // When deleted items are not loaded, rows deleted in this client view
                            // are excluded too.
                            parameterQuery.Where.AddTerm(group, Fields.CrossLinks.DeletedClientViewID, "<>", this.ClientViewId);
                        }
                    }
                    else
                    {
                        // Any-reference links are skipped before any column is added. Because this
                        // skips the read action as well, columns and actions stay aligned.
                        if (group.LinkType == LinkType.AnyReference)
                            continue;
                        wholeRow = true;

                        bool isMaster = ownerGroup.Key.Id == group.MasterGroupId;
                        // A swapped check reads the link from the other side: the owner is matched
                        // on the opposite end and the reported id comes from the end it would
                        // otherwise match.
                        if (swapped)
                            isMaster = !isMaster;

                        // siteIdField is always the end opposite to the one the owner is matched
                        // on.
                        var siteIdField = isMaster ? LinkSystemFields.SlaveID : LinkSystemFields.MasterID;
                        parameterQuery = SelectQueryBuilder.Create(group, alias, this.Database);
                        parameterQuery.Where.AddTerm(group, LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0);
                        parameterQuery.Where.AddOneOfTerm(group, LinkSystemFields.AddedClientViewID, new[] { 0, this.ClientViewId });
                        parameterQuery.Where.AddTerm<SystemFields, LinkSystemFields>(linkGroup, ownerGroup, ownerLinkField, OperationType.Equal, group, (isMaster ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID));

                        if (this.Settings.LoadDeleted == DeletedLoadSettings.NotLoad)
                        {
                            parameterQuery.Where.AddTerm(group, LinkSystemFields.DeletedClientViewID, OperationType.NotEqual, this.ClientViewId);
                        }

                        if (group.IsAsymmetricLink)
                        {
                            // For an asymmetric link, rows with Direction 2 are excluded when the
                            // owner is master, and rows with Direction 1 when the owner is slave.
                            parameterQuery.Where.AddTerm(group, LinkSystemFields.Direction, OperationType.NotEqual, (isMaster ? 2 : 1));
                        }

                        if (IsLinkToOne(ownerGroup, group))
                        {
                            // A to-one link returns the other end's id from at most one row.
                            parameterQuery.Top = 1;
                            parameterQuery.AddField(group, siteIdField);
                        }
                        else
                        {
                            var countField = this.SysFunc.Count("*");
                            var hasReferenceField = this.SysFunc.Min(parameterQuery.Field(group, siteIdField));
                            // No rows give NULL, exactly one row gives that row's other-end id,
                            // and more rows give 0. For example, a single link to 57 yields 57,
                            // and three links yield 0.
                            var caseStatement = $"(CASE WHEN {countField} = 0 THEN NULL WHEN {countField} = 1 THEN {hasReferenceField} ELSE 0 END)";
                            parameterQuery.AddField(caseStatement);
                        }
                    }

                    // The subquery becomes a named column of the main query.
                    query.AddFieldQuery(parameterQuery, parameterName);
                }
                else
                {
                    query.AddValueField(this.Database.ValuesManager.NullValueString, parameterName);
                }
                // FieldCount - 1 is the index of the column just added, whether it is the subquery
                // or the NULL column. Only the many-to-one-style link rows use the read action
                // that takes an id.
                readAction = wholeRow ?
                    (HasLinkReadActionBase)new HasLinkWithIdReadAction(query.FieldCount - 1, group, swapped, readActions.Table) :
                    new HasLinkReadAction(query.FieldCount - 1, group, swapped, readActions.Table);

                readActions.Actions.Add(readAction);
            }
        }

        /// <summary>
        /// Turns the query into an existence probe that returns a single 1, or no row.
        /// </summary>
        private void SetExistsHasLinkQuery(SelectQueryBuilder query)
        {
            query.Top = 1;
            query.AddField("1");
        }

        /// <summary>
        /// One-to-one is always to-one. Many-to-one is to-one only for its master, and one-to-many
        /// only for its slave. Every other type is to-many.
        /// </summary>
        private static bool IsLinkToOne(ParameterGroup ownerGroup, ParameterGroup linkGroup)
        {
            switch (linkGroup.GetLinkType())
            {
                case LinkType.OneToOne:
                    return true;
                case LinkType.ManyToOne:
                    return ownerGroup.Key.Id == linkGroup.GetMasterGroupId();
                case LinkType.OneToMany:
                    return ownerGroup.Key.Id == linkGroup.GetSlaveGroupId();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Union with a group's own system parameters drops duplicates, so a field listed in both
        /// is added once.
        /// </summary>
        private static readonly SystemFields[] _objectReadFields =
        {
            SystemFields.Guid, SystemFields.Version, SystemFields.IsActualVersion, SystemFields.s_ClientViewID, SystemFields.AuthorId, SystemFields.CreationDate,
            SystemFields.EditorId, SystemFields.EditDate, SystemFields.IsDeleted, SystemFields.State, SystemFields.OnBehalfOf, SystemFields.CredentialId,
            SystemFields.SourceVersion, SystemFields.s_ServerId, SystemFields.ParentId, SystemFields.ObjectId,
        };

        /// <summary>
        /// Adds columns in a fixed order: system fields, then regular and extended parameters
        /// filtered by CanLoad, then one-to-one table parameters. A null linkGroup means the main
        /// group.
        /// </summary>
        private void AddGroupParameters(ParameterGroup ownerGroup, ParameterGroupCollection groups, SelectQueryBuilder query, ReadActionGroup readActions, ParameterGroup linkGroup = null, bool checkSettings = true)
        {
            // A reference's objects and list entries also carry the fields the client's object read takes from every row.
            var systemFields = ownerGroup.GroupType is ParameterGroupType.Reference or ParameterGroupType.TableOneToMany
                ? ownerGroup.SystemParameters.Union(_objectReadFields) : ownerGroup.SystemParameters;
            // A list entry carries its master's id, by which a load of several masters' lists hands each entry to its master.
            if (ownerGroup.GroupType == ParameterGroupType.TableOneToMany)
                systemFields = systemFields.Union(new[] { SystemFields.MasterId });
            foreach (SystemFields systemField in systemFields)
            {
                // LinkId is never added as a column here, even when the group lists it among its
                // system parameters.
                if (systemField != SystemFields.LinkId)
                {
                    AddParameter(systemField, ownerGroup, query, readActions, linkGroup);
                }
            }

            ParameterGroupAddParameters.AddGroupParameters(
                ownerGroup, query, readActions, linkGroup: linkGroup,
                canAddParameterFunc: parameter => this.CanLoad(linkGroup, parameter, checkSettings)
            );
            ParameterGroupAddParameters.AddGroupExtendedParameters(
                ownerGroup, query, readActions, linkGroup: linkGroup,
                canAddParameterFunc: parameter => this.CanLoad(linkGroup, parameter, checkSettings)
            );

            var oneToOneTables = GetOptimizedOneToOneTables(ownerGroup, groups);
            this.AddOneToOneTablesParameters(oneToOneTables, ownerGroup, query, readActions, linkGroup, checkSettings);
        }

        /// <summary>
        /// For each one-to-one table, the join and the group read action are created lazily on the
        /// first loadable parameter. A table with no parameters, or none that pass CanLoad, adds no
        /// join.
        /// </summary>
        private void AddOneToOneTablesParameters(
            List<ParameterGroup> oneToOneTables,
            ParameterGroup ownerGroup,
            SelectQueryBuilder query,
            ReadActionGroup readActions,
            ParameterGroup linkGroup = null,
            bool checkSettings = true)
        {
            foreach (var table in oneToOneTables)
            {
                Join join = null;
                ParameterGroupReadAction readAction = null;

                if (table.Parameters.Count <= 0)
                {
                    continue;
                }

                foreach (var parameter in table.Parameters)
                {
                    if (!this.CanLoad(linkGroup, parameter, checkSettings))
                    {
                        continue;
                    }

                    if (join == null)
                    {
                        readAction = BaseReferenceDataReader.BuildGroupReadAction(table, query, readActions, linkGroup);
                        join = AddOneToOneTableJoin(linkGroup, ownerGroup, query, table);
                    }

                    ParameterGroupAddParameters.AddParameter(query, parameter, table, readActions, linkGroup, readAction);
                }
            }
        }

        #endregion

        #region Parameters and Link checks
        /// <summary>
        /// Rejects binary parameters under SkipBinaryData, and parameters holding their default
        /// value under ExceptDefaultValue. Any other parameter passes.
        /// </summary>
        public bool CanLoad(ParameterInfo parameter)
        {
            if (((ReferenceLoadSettings)Settings).Flags.HasFlag(AdditionalFlags.SkipBinaryData) && ParameterTypeInfo.IsBinary(parameter.ParameterType))
            {
                return false;
            }
            if (((ReferenceLoadSettings)Settings).Flags.HasFlag(AdditionalFlags.ExceptDefaultValue) && parameter.State.HasFlag(ParameterInfo.States.IsDefaultValue))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// With checkSettings false, everything loads. Otherwise, after the flag checks, a
        /// parameter loads only if it is requested for this exact link id or is an extended
        /// parameter named in the filter's terms.
        /// </summary>
        public bool CanLoad(ParameterGroup link, ParameterInfo parameter, bool checkSettings = true)
        {
            if (!checkSettings)
            {
                return true;
            }

            if (!this.CanLoad(parameter))
            {
                return false;
            }

            var linkId = link != null ? link.Key.Id : 0;
            // The pair must match. For example, parameter 8 requested under link 0 loads for the
            // main group but not under link 12.
            if (Settings.Parameters.Any(x => x.LinkId == linkId && x.ParameterId == parameter.Key.Id))
            {
                return true;
            }

            if (parameter.IsExtended && Settings.Filter != null)
            {
                if (LoadSettingsFilterExtensions.FindParameterTerm(Settings.Filter.Terms, parameter.Key.Id, null) != null)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
    }

    #region Context Class for link Parameters
    /// <summary>
    /// Holds the queries, group, term group, target block and flags for one level of filter-term
    /// building. It also holds a mutable context and a path-info cache that carry over between
    /// levels.
    /// </summary>
    internal sealed class AddGroupTermsArgs
    {
        public AddGroupTermsArgs(
            SelroLia.DOCs.Database.Select.SelectQueryBuilder query,
            SelroLia.DOCs.Database.Select.SelectQueryBuilder mainQuery,
            SelroLia.DOCs.Data.ParameterGroup mainGroup,
            SelroLia.DOCs.Data.Search.TermGroup terms,
            SelroLia.DOCs.Database.Terms.TermBlock parentBlock,
            int termsLevel,
            int termIndex,
            bool avoidFilterRecursion,
            bool addAccessTerms,
            bool termsAdded = true,
            bool isLinkSearchQuery = false,
            bool isDigitalStructureFilter = false,
            SelroLia.DOCs.Database.Select.JoinType mainGroupJoinType = SelroLia.DOCs.Database.Select.JoinType.Inner,
            string startAlias = null,
            bool isSelectRevisionTerms = false)
        {
            this.Query = query;
            this.MainQuery = mainQuery;
            this.MainGroup = mainGroup;
            this.Terms = terms;
            this.ParentBlock = parentBlock;
            this.TermsLevel = termsLevel;
            this.TermIndex = termIndex;
            this.AvoidFilterRecursion = avoidFilterRecursion;
            this.AddAccessTerms = addAccessTerms;
            this.TermsAdded = termsAdded;
            this.IsLinkSearchQuery = isLinkSearchQuery;
            this.IsDigitalStructureFilter = isDigitalStructureFilter;
            this.MainGroupJoinType = mainGroupJoinType;
            this.StartAlias = startAlias;
            this.IsSelectRevisionTerms = isSelectRevisionTerms;
        }
        
        /// <summary>
        /// Builds the arguments for a nested term group: the queries, group, flags and start alias
        /// are kept, while the terms, block, level and index are new.
        /// </summary>
        internal static AddGroupTermsArgs MakeFrom(AddGroupTermsArgs args, SelroLia.DOCs.Data.Search.TermGroup terms, SelroLia.DOCs.Database.Terms.TermBlock parentBlock, int termsLevel, int termIndex)
        {
            // IsSelectRevisionTerms is reset to false and Not is not carried over, so both start
            // at their defaults in the nested level.
            var value = new AddGroupTermsArgs(args.Query, args.MainQuery, args.MainGroup, terms, parentBlock, termsLevel, termIndex, args.AvoidFilterRecursion, args.AddAccessTerms, 
                args.TermsAdded, args.IsLinkSearchQuery, args.IsDigitalStructureFilter, args.MainGroupJoinType, args.StartAlias, false);
            // Context entries are copied into the new args' own dictionary, so later keys added at
            // either level do not reach the other. The stored values themselves are shared.
            args.CopyContext(value);
            // The cache dictionary itself is shared, so paths added at one level are seen by the
            // other. If the source had no cache, the nested level creates its own, which the
            // source does not see.
            value.PathInfoCache = args.PathInfoCache;
            return value;
        }

        public string StartAlias { get; set; }
        public SelroLia.DOCs.Database.Select.SelectQueryBuilder Query { get; set; }
        public SelroLia.DOCs.Database.Select.SelectQueryBuilder MainQuery { get; private set; }
        public SelroLia.DOCs.Data.ParameterGroup MainGroup { get; private set; }
        public SelroLia.DOCs.Data.Search.TermGroup Terms { get; private set; }
        public SelroLia.DOCs.Database.Terms.TermBlock ParentBlock { get; private set; }

        public bool AvoidFilterRecursion { get; private set; }
        public bool TermsAdded { get; set; }
        public bool IsLinkSearchQuery { get; set; }
        public bool IsDigitalStructureFilter { get; set; }
        public SelroLia.DOCs.Database.Select.JoinType MainGroupJoinType { get; set; }
        public int TermsLevel { get; private set; }
        public int TermIndex { get; private set; }
        public Dictionary<int, BaseReferenceDataReader.PathInfo> PathInfoCache { get; private set; }

        public bool Not { get; set; }
        public bool AddAccessTerms { get; set; }
        public bool IsSelectRevisionTerms { get; set; }

        public BaseReferenceDataReader.PathInfo FindPathInfo(int checkSum)
        {
            // Returns null when no cache exists yet or the checksum is absent.
            return PathInfoCache != null && PathInfoCache.ContainsKey(checkSum) ? PathInfoCache[checkSum] : null;
        }
        /// <summary>
        /// Null path info is ignored. The cache is created on first use, and a path with an
        /// existing checksum replaces the stored one.
        /// </summary>
        public void AddPathInfo(BaseReferenceDataReader.PathInfo pathInfo)
        {
            if (pathInfo == null)
            {
                return;
            }

            if (PathInfoCache == null)
            {
                PathInfoCache = new Dictionary<int, BaseReferenceDataReader.PathInfo>(4);
            }

            PathInfoCache[pathInfo.CheckSum] = pathInfo;
        }

        public Dictionary<string, object> Context { get; } = new Dictionary<string, object>();
        /// <summary>
        /// Overwrites matching keys in the target and leaves its other keys in place.
        /// </summary>
        internal void CopyContext(AddGroupTermsArgs toArgs)
        {
            foreach (KeyValuePair<string, object> pair in this.Context)
            {
                toArgs.Context[pair.Key] = pair.Value;
            }
        }
        internal void PutToContext(string key, object value)
        {
            this.Context[key] = value;
        }
        internal void PutToContext(QueryContextKeys keyItem, object value)
        {
            // Enum keys are turned into strings, so the enum and string overloads reach the same
            // entries.
            this.PutToContext(keyItem.EnumToString(), value);
        }
        internal object GetFromContext(string key)
        {
            object value;
            // A missing key and a stored null both return null. Use IsInContext to tell them
            // apart.
            return this.Context.TryGetValue(key, out value) ? value : null;
        }
        internal object GetFromContext(QueryContextKeys keyItem)
        {
            return this.GetFromContext(keyItem.EnumToString());
        }
        internal void RemoveFromContext(string itemName)
        {
            this.Context.Remove(itemName);
        }
        internal bool IsInContext(string key)
        {
            return this.Context.ContainsKey(key);
        }
        internal bool IsInContext(QueryContextKeys keyItem)
        {
            return this.IsInContext(keyItem.EnumToString());
        }
        internal bool IsInContext(string key, object value)
        {
            // True only when the key is present and its stored value compares equal through
            // ObjectsCompareHelper.
            return this.Context.ContainsKey(key) && SelroLia.DOCs.Common.ObjectsCompareHelper.CompareObjects(this.Context[key], value);
        }
        internal bool IsInContext(QueryContextKeys keyItem, object value)
        {
            return this.IsInContext(keyItem.EnumToString(), value);
        }
    }
    #endregion
}

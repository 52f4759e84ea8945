/*
 * A base reader that loads reference-book objects page by page into a DynamicDataSet. CreateQuery
 * builds a select over the main group; it applies paging, the root filter block and, for some
 * searches, a non-recursive composite query. Subclasses then add fields through AddParameter,
 * AddHierarchyParameter and BuildGroupReadAction, which pair each added column with a read action.
 * CreateReadActions must run before rows are read, because ReadRow hands every row to the
 * RootReadAction it creates. In iterator mode, paging is turned into an ObjectId range, found by a
 * separate ranked query and appended to Settings.Filter.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Linq;

    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Data.Search;
    using SelroLia.DOCs.Database;
    using SelroLia.DOCs.Database.Select;
    using SelroLia.DOCs.Database.Terms;
    using SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy;
    using SelroLia.DOCs.Server.Common;

    public abstract partial class BaseReferenceDataReader : PageReader<DynamicDataSet>
    {
        private const string _srcPrefix = "src_";

        /// <summary>
        /// Settings is required, while missing gateways are created over this reader. QueryData is
        /// always a fresh instance, so per-query state is never shared between readers.
        /// </summary>
        protected BaseReferenceDataReader(int groupId, ReferenceLoadSettings settings, SessionContext sessionContext,
            ParameterGroupsGateway groupsGateway = null, AccessGateway accessGateway = null) : base(sessionContext.Database, sessionContext.SessionData)
        {
            GroupIdCore = groupId;
            DataSet = new DynamicDataSet();

            Settings = settings ?? throw new ArgumentNullException(nameof(settings));

            SessionContext = sessionContext;
            GroupsGateway = groupsGateway ?? new ParameterGroupsGateway(this);
            AccessGateway = accessGateway ?? new AccessGateway(this);

            Aliases = new AliasesMapper(Database);

            QueryData = new ReferenceReaderQueryData(this);
        }

        /// <summary>
        /// The copy shares the source's Settings object and gateways and keeps its CountOnlyMode,
        /// but gets its own data set, alias mapper and query data. Filter terms appended by
        /// BuildIteratorFilter are therefore visible to both readers.
        /// </summary>
        protected BaseReferenceDataReader(BaseReferenceDataReader reader) : this(reader.GroupIdCore, reader.Settings, reader.SessionContext, reader.GroupsGateway, reader.AccessGateway)
        {
            CountOnlyMode = reader.CountOnlyMode;
        }

        protected int GroupIdCore { get; set; }

        public ReferenceLoadSettings Settings { get; }

        public SessionContext SessionContext { get; }
        
        public ParameterGroupsGateway GroupsGateway { get; }
        
        public AccessGateway AccessGateway { get; }

        internal AliasesMapper Aliases { get; }

		internal virtual bool IgnoreDesktopTerms => false;

        internal ReferenceReaderQueryData QueryData { get; private set; }

        /// <summary>
        /// True only when a revision term group exists and holds at least one item; a null Filter
        /// gives false.
        /// </summary>
        internal bool HasSelectRevisionTerms => Settings.Filter?.SelectRevisionsTermGroup != null && !Settings.Filter.SelectRevisionsTermGroup.Items.IsNullOrEmpty();

        /// <summary>
        /// Aliases used by BuildWrappedQuery: the ranked inner query is named SubQuery and exposes
        /// s_Rank and ObjectId; MinObjectId names the optional minimum column.
        /// </summary>
        private const string _subAlias = "SubQuery";
        private const string _rankAlias = "s_Rank";
        private const string _objIdAlias = "ObjectId";
        private const string _minObjIdAlias = "MinObjectId";

        protected internal virtual int ComplexHierarchyParentId => 0;

        protected internal virtual int ComplexHierarchyInheritanceLevel => 0;

        protected internal IList<int> ObjectIds { get; internal set; }

         /// <summary>
         /// Hierarchy is loaded by default only when no catalog folders are given.
         /// </summary>
         protected internal virtual bool LoadHierarchy => Settings.CatalogFolders == null;

        protected internal virtual bool CanUseNonRecursiveCompositeQuery => true;

        /// <summary>
        /// Calls GetMainGroup, so reading this may load the main group; both the instances
        /// implementation and an explicit true setting are required.
        /// </summary>
        internal bool UseInstanceConfigurationTermsSettings
        {
            get
            {
                var mainGroup = GetMainGroup();
                return mainGroup.IsObjectsInstancesImpl && Settings.Filter?.UseInstanceConfigurationTerms == true;
            }
        }

        protected internal virtual bool SupportsRevisionSelection => false;

        #region Работа с группами

        /// <summary>
        /// Cache for GetMainGroup, keyed by the group id current at the time of the call.
        /// </summary>
        private ParameterGroup _group;
        /// <summary>
        /// Загружает параметры конкретного справочника.
        /// </summary>
        /// <returns> Возвращает загруженный справочник.</returns>
        public ParameterGroup GetMainGroup()
        {
            int groupId = GetGroupId();

            // The group is reloaded whenever GetGroupId returns a different id, so a subclass
            // overriding GetGroupId never gets a stale group. A null result throws instead of
            // being cached.
            if (_group == null || groupId != _group.Key.Id)
            {
                _group = GroupsGateway.GetParameterGroup(groupId, true, true, true) ?? throw new InvalidOperationException(nameof(_group));
            }

            return _group;
        }

        /// <summary>
        /// Загружает иерархию.
        /// </summary>
        /// <returns> Возвращает загруженный класс.</returns>
        public ParameterGroup GetHierarchyGroup()
        {
            return GroupsGateway.GetHierarchyGroup(GetGroupId());
        }

        protected virtual int GetGroupId()
        {
            return GroupIdCore;
        }

        /// <summary>
        /// Возвращает справочник группы, если он поддерживает настройки конфигурации.
        /// </summary>
        /// <param name="groupId"> Идентификатор группы; знак не учитывается.</param>
        private ParameterGroup GetSupportingConfigurationSettingsGroup(int groupId)
        {
            // Negative ids are accepted and treated as their absolute value.
            ParameterGroup group = GroupsGateway.GetParameterGroup(Math.Abs(groupId), true);
            if (group == null)
            {
                throw new InvalidOperationException(nameof(group));
            }

            // Digital structure queries must be set up before any lookup, even for groups that
            // would later be rejected.
            if (QueryData.DigitalStructureQueries == null)
            {
                throw new InvalidOperationException(string.Format(SelroLia.DOCs.ServerResources.Strings.Texts.ErrorDigitalStructureQueriesNotInitialized, nameof(QueryData.DigitalStructureQueries)));
            }

            // A non-reference group, for example a table, is replaced by its master group, one
            // level up only.
            if (group.GroupType != ParameterGroupType.Reference)
            {
                group = GroupsGateway.GetParameterGroup(group.MasterGroupId, true);
            }

            // Returning null here makes both digital structure lookups below return null.
            if (!CanApplyConfigurationSettings(group))
            {
                return null;
            }

            return group;
        }

        internal virtual bool CanApplyConfigurationSettings(ParameterGroup group) => group.SupportsConfigurationSettings;

        internal CTEQueryBuilder GetDigitalStructureCteQuery(int groupId)
        {
            ParameterGroup group = GetSupportingConfigurationSettingsGroup(groupId);
            if (group == null)
            {
                return null;
            }

            // A registered CTE is returned only when its naming owner is a SelectQueryBuilder;
            // otherwise the caller gets null as if none existed.
            if (QueryData.DigitalStructureQueries.TryGetValue(group.Key.Id, out CTEQueryBuilder result) && result.NamingOwner is SelectQueryBuilder)
            {
                return result;
            }
            return null;
        }

        internal string GetDigitalStructureName(int groupId)
        {
            ParameterGroup group = GetSupportingConfigurationSettingsGroup(groupId);
            if (group == null)
            {
                return null;
            }

            if (QueryData.DigitalStructureNames.TryGetValue(group.Key.Id, out string name))
            {
                return name;
            }
            return null;
        }

        #endregion

        #region Построение и выполнение запросов.

        /// <summary>
        /// Получает коллекцию дополнительных групп, таких как свойств, связей и iLink.
        /// </summary>
        /// <param name="additionalParameters">Идентификаторы, используемое в пост-запросах.</param>
        /// <returns> Возвращает коллекцию групп.</returns>
        protected virtual ParameterGroupCollection GetAdditionalGroups(out IEnumerable<int> additionalParameters)
        {
            // The base reader has no additional groups: it returns an empty collection and null
            // identifiers, and subclasses override this to add properties and links.
            additionalParameters = null;
            return new ParameterGroupCollection();
        }

        protected virtual void OnAddingQueryTerms(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroupCollection groups, bool isSearchQuery = false)
        {
        }

        internal bool IsUsingPrePostQueriesEngine()
        {
            ParameterGroup mainGroup = GetMainGroup();
            // The engine is used only for all-levels-down or all-levels-up hierarchy reads of an
            // eligible reference. A main group that is not a reference makes
            // CanExecuteNonRecursionQueries throw.
            return (ComplexHierarchyLevelObjectsType == ComplexHierarchyLevelObjectsType.AllLevelDown || ComplexHierarchyLevelObjectsType == ComplexHierarchyLevelObjectsType.AllLevelUp) && CanExecuteNonRecursionQueries(mainGroup);
        }

        internal bool IsObjectInstanceLink(ParameterGroup mainGroup, ParameterGroup linkGroup)
        {
            // Instance data is loaded before its link ids are compared, and only for groups that
            // implement object instances.
            if (mainGroup.IsObjectsInstancesImpl)
            {
                GroupsGateway.LoadObjectsInstancesData(mainGroup);
            }
            return mainGroup.IsObjectsInstancesImpl && (mainGroup.ObjectsInstancesData.LinkToObjectID == linkGroup.Key.Id || mainGroup.ObjectsInstancesData.LinkToHierarchyID == linkGroup.Key.Id);
        }

        /// <summary>
        /// Eligibility needs both the global switch and the reference's Guid in the global list.
        /// Non-reference groups either throw or, with throwIfNotReference false, return false.
        /// </summary>
        internal static bool CanExecuteNonRecursionQueries(ParameterGroup reference, bool throwIfNotReference = true)
        {
            ArgumentsValidator.ThrowIfParameterGroupIsNull(reference);

            if (reference.GroupType == ParameterGroupType.Reference)
            {
                return GlobalAllowedNonRecursionQueries && GlobalNonRecursiveQueriesReferencesGuid.Contains(reference.Key.Guid);
            }
            else if (throwIfNotReference)
            {
                throw new ArgumentException(nameof(reference));
            }

            return false;
        }

        protected DynamicDataSet DataSet { get; set; }

        protected DynamicDataTable AddTable(string name, int columnsCapacity = 4)
        {
            return AddTable(DataSet, name, columnsCapacity);
        }

        protected DynamicDataTable AddTable(ParameterGroup group, int columnsCapacity = 4)
        {
            return AddTable(DataSet, group.Key.Id.ToString(), columnsCapacity);
        }

        private static DynamicDataTable AddTable(DynamicDataSet dataSet, string name, int columnsCapacity = 4)
        {
            // Each table carries a FieldMapping of the same capacity under the FieldMapping tag.
            // CreateCollection relies on that tag to reset the mappings.
            var dataTable = dataSet.AddTable(name, columnsCapacity);
            dataTable.Tags[nameof(FieldMapping)] = new FieldMapping(columnsCapacity);
            return dataTable;
        }

        protected override DynamicDataSet CreateCollection(int size)
        {
            // The flag is false before the first page, so the first call neither clears rows nor
            // resets mappings; every later call does both.
            if (_needClearDataSet)
            {
                DataSet.ClearRows(size);
            }
            DataSet.BeginChanges();
            // Tables whose names start with '~' keep their field mappings between pages.
            if (_needClearDataSet)
            {
                foreach (var table in DataSet.Tables.Where(t => !t.Name.StartsWith('~')))
                {
                    ((FieldMapping)table.Tags[nameof(FieldMapping)]).RestoreDefaultSettings();
                }
            }
            // From now on every page starts from cleared rows.
            _needClearDataSet = true;
            return DataSet;
        }

        protected string MainGroupDataTableName { get; private set; }

        protected void CreateReadActions(SelectQueryBuilder query, ParameterGroup mainGroup, int capacity)
        {
            // The main table is named after the main group id, for example "42" for group 42. It
            // is the same name AddTable(ParameterGroup) would give.
            MainGroupDataTableName = $"{mainGroup.Key.Id}";
            var dataTable = AddTable(MainGroupDataTableName, capacity);
            _readActions = new RootReadAction(dataTable, mainGroup, query);
        }

        protected override bool ReadRow(DbDataReader reader, DynamicDataSet objects)
        {
            // Every row goes to the root read action; CreateReadActions must have been called
            // before reading starts.
            return _readActions.Read(reader);
        }

        internal static void AddParameter(SystemFields systemParameter, ParameterGroup ownerGroup, SelectQueryBuilder query, ReadActionGroup readActions, ParameterGroup linkGroup = null)
        {
            // The read action takes query.FieldCount before the field is added, so its index is
            // the position of the column added just below. For example, with 3 fields already in
            // the query, the action reads column 3.
            var action = FieldReadAction.CreateSystemField(systemParameter, query.FieldCount, readActions.Table);

            // With no read action, no column is added either, keeping actions and columns in step.
            if (action == null)
            {
                return;
            }
            readActions.Actions.Add(action);

            // Start and finish dates are read through a computed expression instead of a plain
            // column.
            if (systemParameter == SystemFields.StartDate || systemParameter == SystemFields.FinishDate)
            {
                query.AddStartEndDatesFieldExpression(query.Alias(linkGroup, ownerGroup), systemParameter);
            }
            else
            {
                // The record's table keeps some of the object's fields under other columns, and
                // lacks some a table may have; a missing one reads as 0. A client's s_ field is read
                // from its plain member's column (its read action keeps the s_ number).
                var plain = SearchField.ToPlainField(systemParameter);
                // For example, for a Reference or one-to-many table owner, Guid is read from
                // ObjectGuid; EditorId is read from ObjectLastEditor for any owner.
                var column = ownerGroup.GroupType is ParameterGroupType.Reference or ParameterGroupType.TableOneToMany && plain == SystemFields.Guid ? SystemFields.ObjectGuid
                    : _objectFieldColumns.TryGetValue(plain, out var other) ? other : plain;
                // The column's presence in the owner's table is checked through a cache; when it
                // is absent, a substitute field is added instead, so the read action still has a
                // column at its index.
                if (SelroLia.DOCs.Database.Caches.TableColumnsExistCache.Instance.CheckColumnExists(query.Database, ownerGroup.TableName, column, true))
                    query.AddField(linkGroup, ownerGroup, column, linkGroup != null);
                else
                    ParametersBuilder.AddSystemFieldSubstitute(ownerGroup, query, systemParameter, linkGroup != null);
            }
        }

        /// <summary>
        /// Maps a plain system field to the column that holds it in an object's table.
        /// </summary>
        private static readonly Dictionary<SystemFields, SystemFields> _objectFieldColumns = new Dictionary<SystemFields, SystemFields>
        {
            { SystemFields.EditorId, SystemFields.ObjectLastEditor },
        };

		/// <summary>
		/// The field's column is column when given (a client's s_ field named after the hierarchy
		/// row's own column).
		/// </summary>
		internal static void AddHierarchyParameter(SystemFields systemParameter, ParameterGroup ownerGroup, SelectQueryBuilder query, ReadActionGroup readActions, SystemFields? column = null)
        {
            // As in AddParameter, the action index is the current field count, so the column is
            // added only if an action was created.
            var action = FieldReadAction.CreateSystemField(systemParameter, query.FieldCount, readActions.Table);
            if (action == null)
            {
                return;
            }

            readActions.Actions.Add(action);

            if (systemParameter == SystemFields.StartDate || systemParameter == SystemFields.FinishDate)
            {
                query.AddStartEndDatesFieldExpression(query.Alias(ownerGroup), systemParameter);
            }
            else
            {
                // Without an explicit column, the system field itself names the column.
                query.AddField(ownerGroup, column ?? systemParameter, true);
            }
        }

        internal static ParameterGroupReadAction BuildGroupReadAction(ParameterGroup group, SelectQueryBuilder query, ReadActionGroup readActions, ParameterGroup linkGroup = null)
        {
            // The group action reads the column at the current field count, which is the linked
            // group's Id added right after.
            var groupAction = new ParameterGroupReadAction(query.FieldCount, readActions.Table);
            readActions.Actions.Add(groupAction);

            query.AddField(linkGroup, group, SystemFields.Id, true);

            return groupAction;
        }

        protected virtual void OnBuildingSelectQuery(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroupCollection groups, bool appendFields = true)
        {
            TryInitChildObjectsInfo(mainGroup);
        }

        /// <summary>
        /// Получает SelectQueryBuilder для указанной группы и ее связей.
        /// </summary>
        /// <param name="mainGroup">группа.</param>
        /// <returns>Возвращает SelectQueryBuilder.</returns>
        protected SelectQueryBuilder CreateQuery(ParameterGroup mainGroup, out string mainGroupAlias)
        {
            // The alias chosen here is returned to the caller and registered as a constant alias.
            // Later steps such as BuildWrappedQuery refer to it.
            mainGroupAlias = Alias(mainGroup);
            var query = SelectQueryBuilder.Create(mainGroup, mainGroupAlias, Database)
                .WithNoLock()
                .SetQueryName($"{GetType().Name}::BuildSelectQuery")
                .EnableJoinsMapping(mainGroup, mainGroupAlias)
                .WithContext();

            // Outside iterator mode, paging is done with Take and Skip. Iterator mode only
            // supports simple hierarchies and leaves paging to BuildIteratorFilter.
            if (!Settings.IteratorMode)
            {
                query = query.Take(Settings.Count).Skip(Settings.Offset);
            }
            else if (mainGroup.HierarchyType != ParameterGroupHierarchyType.Simple)
            {
                throw new InvalidOperationException(mainGroup.HierarchyType.EnumToString());
            }

            // The root where block uses the filter's top operator, defaulting to AND when there is
            // no filter.
            LogicalOperatorType operatorType = (LogicalOperatorType)(Settings.Filter?.Terms.Operator ?? LogicalOperator.AND);
            var termBlock = query.Where.AddBlock(operatorType);
            Aliases.AddConstantAlias(mainGroupAlias);

            // When the special-case pre/post engine cannot be used, a composite non-recursive
            // query may wrap this one. SetAllowedNonRecursionQueries decides that.
            if (!QueryData.CanUsePrePostReaderQueriesEngineForSpecialCases(Settings.Filter?.Terms))
            {
                SetAllowedNonRecursionQueries(mainGroup, query);
                if (QueryData.UseNonRecursiveCompositeQuery)
                {
                    BaseNonRecursiveQueryInitializer nonRecursiveInitializer = NonRecursiveQueryInitializersFactory.GetDefaultInitializer(Database.DatabaseServer);

                    NonRecursiveCompositeQueryBuilder.Create(query, true, null, termBlock, nonRecursiveInitializer);
                }
            }

            // The pre/post queries engine is always put in the query context, whichever branch ran
            // above.
            query.Context.Add(BasePrePostQueriesEngine.ContextKey, QueryData.PrePostReaderQueriesEngine);

            return query;
        }
        
        private void SetAllowedNonRecursionQueries(ParameterGroup mainGroup, SelectQueryBuilder query)
        {
            bool anyTermsHaveRecursiveSearchField = Settings.Filter?.Terms?.HasAnyRecursiveSearchField() == true;
            // With no recursive search field in the terms, or when a subclass forbids it, the
            // composite query is switched off.
            if (!CanUseNonRecursiveCompositeQuery || !anyTermsHaveRecursiveSearchField)
            {
                QueryData.UseNonRecursiveCompositeQuery = false;
                return;
            }

            // It also needs an eligible reference, checked without throwing, and a SQL Server or
            // MSSQLCE database.
            QueryData.UseNonRecursiveCompositeQuery = CanExecuteNonRecursionQueries(mainGroup, false) && anyTermsHaveRecursiveSearchField && (DatabaseServer == DatabaseServerType.SqlServer || DatabaseServer == DatabaseServerType.MSSQLCE);
        }

        protected void BuildIteratorFilter(ParameterGroup mainGroup, ParameterGroupCollection groups)
        {
            // Runs only in iterator mode, outside count-only mode, and when at least one of Count
            // or Offset is positive.
            if (CountOnlyMode || !Settings.IteratorMode || (Settings.Count <= 0 && Settings.Offset <= 0))
            {
                return;
            }

            (int start, int count) = GetIntervalObjectIds(mainGroup, groups);

            // A count of 0, for example when the range query returns no row or NULL, leaves the
            // filter untouched.
            if (count <= 0)
            {
                return;
            }

            // A missing filter is created on the shared Settings, so the range terms persist in
            // Settings after this call; each call appends new terms.
            var filter = (Settings.Filter ?? (Settings.Filter = new LoadSettingsFilter {Terms = new TermGroup()}));
            // For example, start 100 and count 150 add Id < 150 and Id > 100 to the main group's
            // terms.
            filter.Terms.AddTerm(mainGroup.Key.Id, SystemFields.Id, OperationType.LessThan, count);
            if (start > 0)
            {
                filter.Terms.AddTerm(mainGroup.Key.Id, SystemFields.Id, OperationType.GreaterThan, start);
            }
        }

        private (int start, int count) GetIntervalObjectIds(ParameterGroup mainGroup, ParameterGroupCollection groups)
        {
            // The range query gets its own QueryData, so its CTEs and pre/post queries do not mix
            // with those of the main query. The finally block restores the previous instance.
            var oldQueryData = QueryData;
            QueryData = new ReferenceReaderQueryData(this);

            try
            {
                int start = 0, count = 0;
                var query = CreateQuery(mainGroup, out string mainGroupAlias);
                AddDigitalStructureCte(mainGroup, query);
                // The query is built with the same steps as the result query, but appendFields is
                // false; the wrapping below replaces the fields anyway.
                OnBuildingSelectQuery(query, mainGroup, groups, false);
                AddSearchQuery(query, mainGroup);
                AddSorting(query, mainGroup, groups);
                OnAddingQueryTerms(query, mainGroup, groups);
                int countValue = Settings.Count;
                int offsetValue = Settings.Offset;
                bool hasCount = countValue > 0;
                bool hasOffset = offsetValue > 0;                
                // The wrapped query selects the maximum ObjectId of the ranked rows, plus their
                // minimum when an offset is given.
                var wrappedQuery = BuildWrappedQuery(query, mainGroupAlias, _objIdAlias, hasOffset);

                // запрос, возвращающий диапазон
                if (hasOffset)
                {
                    // With Offset 10 and Count 5, ranks are kept from 10 up to but not including
                    // 15.
                    wrappedQuery.WithTerm(_subAlias, _rankAlias, OperationType.GreaterThanOrEqual, offsetValue);
                    if (hasCount)
                    {
                        wrappedQuery.WithTerm(_subAlias, _rankAlias, OperationType.LessThan, offsetValue + countValue);
                    }
                }
                else if (hasCount)
                {
                    wrappedQuery.WithTerm(_subAlias, _rankAlias, OperationType.LessThan, countValue);
                }
                else
                {
                    // Unreachable through BuildIteratorFilter, which returns early when neither
                    // Count nor Offset is positive.
                    throw new InvalidOperationException();
                }

                // Pre-queries run before the reader is opened. When the wrapped query sits under a
                // composite builder, that builder executes the whole statement.
                ExecutePreQueries();
                // результат - диапазон
                using var objectIdReader = ((wrappedQuery.TopParent as NonRecursiveCompositeQueryBuilder)?.ExecuteReader() ?? wrappedQuery.ExecuteReader());
                // Column 0 is the maximum ObjectId and column 1, present only with an offset, is
                // the minimum; NULL values read as 0.
                if (objectIdReader.Read())
                {
                    count = objectIdReader.IsDBNull(0) ? 0 : objectIdReader.GetInt32(0);
                    if (hasOffset)
                    {
                        start = objectIdReader.IsDBNull(1) ? 0 : objectIdReader.GetInt32(1);
                    }
                }

                return (start, count);
            }
            finally
            {
                // Post-queries run even when building or reading fails, before QueryData is
                // switched back.
                ExecutePostQueries(true);
                QueryData = oldQueryData;
            }
        }

        protected SelectQueryBuilder BuildResultQuery(SelectQueryBuilder query, ParameterGroup mainGroup, string mainGroupAlias)
        {
            // In iterator mode the query already holds the ObjectId range, so it is returned as
            // is; count-only mode instead wraps it to return the maximum rank.
            if (Settings.IteratorMode)
            {
                return CountOnlyMode ? BuildWrappedQuery(query, mainGroupAlias, _rankAlias) : query;
            }

            // Outside iterator mode, count-only handling is left to BuildCountOnlyMode.
            BuildCountOnlyMode(query, mainGroup);

            return query;
        }

        private SelectQueryBuilder BuildWrappedQuery(SelectQueryBuilder query, string mainGroupAlias, string maxAlias, bool addMinField = false)
        {
            // The composite parent is captured before the inner query is altered, since its main
            // query is swapped below.
            var nonRecursiveCompositeQueryBuilder = query.TopParent as NonRecursiveCompositeQueryBuilder;
            // The dense rank is built from the query's current orders, so it must be taken before
            // ClearOrders removes them.
            var rankExpression = SysFunc.DenseRank(query.BuildOrders);

            // The original query loses its orders and fields and becomes a subquery with just the
            // rank and the main object's Id.
            var subquery = query.ClearOrders()
                .ClearFields()
                .AddValueField(rankExpression, _rankAlias)
				.AddField(mainGroupAlias, SystemFields.Id, _objIdAlias);

            var context = query.Context;
            // The outer query reads from the inner one under the SubQuery alias; both end up with
            // the same context object.
            var result = SelectQueryBuilder.Create(query, _subAlias, Database, false);
            result.Context = context;
            // Under a composite builder, the outer query becomes its main query and takes over the
            // temporary-table target from the inner query.
            if (nonRecursiveCompositeQueryBuilder != null)
            {
                nonRecursiveCompositeQueryBuilder.ReplaceMainQuery(result, false);
                result.IntoTable(query.TemporaryTableName);
                query.IntoTable(null);
            }
            
            query.Context = context;

            // The same expression feeds both Max and the optional Min, so the minimum is taken
            // over the column named by maxAlias.
            string expression = Field(maxAlias);
            result.AddValueField(SysFunc.Max(expression), maxAlias);
            if (addMinField)
            {
                result.AddValueField(SysFunc.Min(expression), _minObjIdAlias);
            }

            return result;
        }

        private static bool CheckIfAnyTermGroupHasOrOperator(TermGroup termGroup)
        {
            if (termGroup.Operator == LogicalOperator.OR)
            {
                return true;
            }

            // The search is recursive, so an OR in any nested group counts.
            return termGroup.FindTermGroup(x => x.Operator == LogicalOperator.OR, true) != null;
        }

        protected List<ParameterGroup> GetOptimizedOneToOneTables(ParameterGroup ownerGroup, ParameterGroupCollection groups)
        {
            List<ParameterGroup> oneToOneTables = null;
            // The class-based table list is only built for filters with AND operators throughout;
            // any OR falls back to the groups collection.
            if (Settings.Filter != null && !CheckIfAnyTermGroupHasOrOperator(Settings.Filter.Terms))
            {
                // если условие поиска содержит только оператор And, то можно применить оптимизацию для one-to-one таблиц.
                if (Settings.Filter?.Terms?.FindSystemFieldTerm(SystemFields.Classifier, OperationType.Equal)?.Second is ValueOperand valueOperand)
                {
                    // The classifier term's value is cast directly to int; a value of 0 skips the
                    // class lookup.
                    int classId = (int)valueOperand.Value;
                    if (classId != 0)
                    {
                        var classesGateway = new ClassesGateway(this);
                        var groupGuids = classesGateway.GetClassGroups(classId, true);
                        oneToOneTables = new List<ParameterGroup>();
                        groupGuids.ForEach(groupGuid => oneToOneTables.Add(GroupsGateway.GetParameterGroup(groupGuid, true, true, true, true)));
                    }
                }

                if (oneToOneTables != null)
                {
                    // The owner group is removed, so it is never joined to itself as a one-to-one
                    // table.
                    int index = oneToOneTables.IndexOf(ownerGroup);
                    if (index > -1)
                    {
                        oneToOneTables.RemoveAt(index);
                    }
                }
            }

            // Without a usable classifier, or without a filter, the one-to-one tables come from
            // the groups collection for the owner's id.
            return oneToOneTables ?? groups.GetOneToOneTables(ownerGroup.Key.Id);
        }

        protected Join AddOneToOneTableJoin(ParameterGroup link, ParameterGroup mainGroup, SelectQueryBuilder query, ParameterGroup group)
        {
            // A join already registered under the table name is reused, so repeated calls for the
            // same link and group add only one join.
            var join = query.GetJoinByAlias(Table(link, group));
            if (join == null)
            {
                // A group table's record names its owner object by ObjectId, the owner's Id.
                bool isForAttribute = group.GroupType == ParameterGroupType.Table;
                string linkAlias = Alias(link, mainGroup);
                string tableAlias = Alias(link, group);
                // An inner join, so objects without a row in the one-to-one table drop out of the
                // result.
                join = query.AddJoin(Table(link, group), JoinType.Inner).JoinWithNoLock();
                var onBlock = join.On;
                onBlock.AddTermEquals(linkAlias, SystemFields.Version, tableAlias, SystemFields.Version);
                onBlock.AddTermEquals(linkAlias, SystemFields.Id, tableAlias, SystemFields.ObjectId);
                if (isForAttribute)
                {
                    // For attribute tables, the row must also belong to the main group's directory
                    // type, its id cast to int.
                    onBlock.AddTermEquals(tableAlias, SystemFields.DirectoryType, (int)mainGroup.Key.Id, false);
                }

                query.TryAddJoinMapping(join, group);
            }
            return join;
        }
        #endregion
        
        #region Структурные переменные
        /// <summary>
        /// Set after the first CreateCollection call; it makes each later page start from cleared
        /// rows.
        /// </summary>
        private bool _needClearDataSet;
        /// <summary>
        /// Root read action created by CreateReadActions and used by ReadRow for each row.
        /// </summary>
        internal RootReadAction _readActions;
        #endregion
    }
}

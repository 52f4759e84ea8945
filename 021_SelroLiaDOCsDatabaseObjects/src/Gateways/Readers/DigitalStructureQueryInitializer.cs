/*
 * Builds the SQL pieces that limit what a reference reader returns to objects matched by the
 * filter's digital-structure term group or by revision selections. For each parameter group it
 * builds a recursive CTE whose member queries carry the object id and, when a hierarchy join
 * exists, the hierarchy link and parent ids. BuildBlockQueries and BuildLegacyQueries are the
 * entry points; the latter sends object-instance groups to BuildLegacyQueriesForInstance and all
 * others to BuildLegacyQueriesBase. Reader.QueryData is the shared state: its
 * DigitalStructureQueries and DigitalStructureNames maps, keyed by parameter-group id, record each
 * CTE once built and make later calls for that group stop early. The instance path first gets the
 * master reference's hierarchy CTE from a nested ComplexHierarchyReader and initializer, copies
 * its registrations back, then builds the instance CTE whose members join that source CTE.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Database.Select.Fields;
	using SelroLia.DOCs.Database.Terms;
	using Term = SelroLia.DOCs.Database.Terms.Term;

	internal partial class DigitalStructureQueryInitializer : BaseNonRecursiveQueryInitializer
	{
		/// <summary>
		/// Copied into DisabledToAddParameters of the digital-structure member queries and the
		/// revision subqueries built here; BuildObjectIdFieldForRevisionSelect copies any
		/// parameters a subquery still holds into the outer query explicitly.
		/// </summary>
		private const bool _disableToAddParameters = true;
		private const string _instances = "Instances";

		/// <summary>
		/// Result of GenerateInitializationData: the CTE name already passed through Reader.Field,
		/// the name later code selects from, the query that owns the recursive CTE, and whether the
		/// pre/post engine must create a temp table from that owner.
		/// </summary>
		private class DigitalStructureInitializationData
		{
			public string DigitalStructureCteName { get; set; }
			public string DigitalStructureSelectName { get; set; }
			public SelectQueryBuilder DigitalStructureQueryOwner { get; set; }
			public bool CreateTempTableByEngine { get; set; }
		}

		/// <summary>
		/// Reader and parameter group are required. A non-null externalDigitalStructureTermGroup
		/// replaces the lookup in the reader's filter and also skips Reader.PrepareElseFilter (see
		/// FindDigitalStructureTermGroup).
		/// </summary>
		public DigitalStructureQueryInitializer(BaseReferenceDataReader reader, ParameterGroup parameterGroup, TermGroup externalDigitalStructureTermGroup = null)
		{
			Reader = reader ?? throw new ArgumentNullException(nameof(reader));
			ParameterGroup = parameterGroup ?? throw new ArgumentNullException(nameof(parameterGroup));
			ExternalDigitalStructureTermGroup = externalDigitalStructureTermGroup;
			// Cached type test; the instance path uses it to include root instances for every link
			// reader.
			IsLinkReader = Reader is LinkReader;
		}

		public BaseReferenceDataReader Reader { get; }

		internal bool IsLinkReader { get; }

		public ParameterGroup ParameterGroup { get; }

		public TermGroup ExternalDigitalStructureTermGroup { get; }

		/// <summary>
		/// Throws if the reader is not set up for the non-recursive composite query. Does nothing
		/// when the composite already has a DigitalStructureCte (set by an earlier non-link build),
		/// when the group does not support configuration settings, or when there is no main query
		/// or the reader's own filter has no usable digital-structure group. The static lookup used
		/// here ignores ExternalDigitalStructureTermGroup. Otherwise it adds a block query that
		/// selects into the digital-structure temp table and fills it through BuildLegacyQueries.
		/// </summary>
		public override void BuildBlockQueries(NonRecursiveCompositeQueryBuilder query)
		{
			if (!Reader.QueryData.UseNonRecursiveCompositeQuery)
				throw new InvalidOperationException(nameof(Reader.QueryData.UseNonRecursiveCompositeQuery));

			ArgumentsValidator.ThrowIfQueryIsNull(query, null);

			if (query.DigitalStructureCte != null)
				return;

			if (!ParameterGroup.SupportsConfigurationSettings)
				return;

			if (query.MainQuery == null || FindDigitalStructureTermGroup(Reader.Settings) == null)
				return;

			// The temp table name comes from the composite query's naming and is handed on to
			// BuildLegacyQueries, so GenerateInitializationData uses it as the select name when
			// the engine is not used.
			string mainTableName = Reader.Field(query.Names.DigitalStructureTempTable);
			SelectQueryBuilder dentSelectQuery = SelectQueryBuilder.Create("DigitalStructureHierarchy", string.Empty, query.Database)
				.WithContext()
				.IntoTable(mainTableName, true, false, false);
			// Index 0 places this block ahead of any block queries already added.
			query.InsertBlockQuery(0, dentSelectQuery, true);
			BuildLegacyQueries(dentSelectQuery, mainTableName);
		}

		/// <summary>
		/// Picks between the instance build and the base build for ParameterGroup; mainQuery
		/// receives the CTE unless the pre/post engine path gives it a standalone owner query.
		/// </summary>
		public void BuildLegacyQueries(SelectQueryBuilder mainQuery, string digitalStructureTempTableName = null, bool buildForLink = false, bool addHierarchyIdField = true, bool useInstanceConfigurationTermsForLink = false)
		{
			// CreateDigitalStructureRecursiveQuery adds this key, so a group is built once per
			// reader through this entry point.
			if (Reader.QueryData.DigitalStructureQueries.ContainsKey(ParameterGroup.Key.Id))
				return;

			// The instance path is taken only for object-instance implementation groups, and only
			// when a link build asks for instance configuration terms or the filter sets
			// UseInstanceConfigurationTerms to true; a null filter counts as false.
			bool buildForInstances = ParameterGroup.IsObjectsInstancesImpl && (buildForLink && useInstanceConfigurationTermsForLink || Reader.Settings.Filter?.UseInstanceConfigurationTerms == true);

			if (buildForInstances)
			{
				BuildLegacyQueriesForInstance(mainQuery, digitalStructureTempTableName, buildForLink, addHierarchyIdField);
				return;
			}

			BuildLegacyQueriesBase(mainQuery, digitalStructureTempTableName, buildForLink, addHierarchyIdField);
		}

		/// <summary>
		/// Decides where the CTE lives and under which names. Without the engine, or for link
		/// builds, the CTE is attached to mainQuery and the select name is the given temp table
		/// name or the Reader.Field form of the CTE name. With the engine on a non-link build, the
		/// CTE gets a unique t_ prefixed name, a standalone owner query and a temp-table select
		/// name. Example: a link build for group 42 without cteName gives
		/// DigitalStructureHierarchy42; a non-link build gives DigitalStructureHierarchy.
		/// </summary>
		private DigitalStructureInitializationData GenerateInitializationData(SelectQueryBuilder mainQuery, string digitalStructureTempTableName, bool buildForLink, bool usePrePostQueriesEngine, string cteName = null)
		{
			DatabaseGateway database = Reader.Database;
			DigitalStructureInitializationData initData = new DigitalStructureInitializationData
			{
				DigitalStructureCteName = cteName ?? $"DigitalStructureHierarchy{(buildForLink ? ParameterGroup.Key.Id.ToString() : string.Empty)}"
			};

			if (usePrePostQueriesEngine && !buildForLink)
			{
				initData.CreateTempTableByEngine = true;
				initData.DigitalStructureCteName = $"t_{initData.DigitalStructureCteName}_{UniqueNaming.GenerateGlobalUniqueValue()}";
				initData.DigitalStructureQueryOwner = SelectQueryBuilder.Create(initData.DigitalStructureCteName, string.Empty, database);
				initData.DigitalStructureSelectName = database.GetTempTableName(initData.DigitalStructureCteName, false, false);
			}
			else
			{
				initData.CreateTempTableByEngine = false;
				initData.DigitalStructureQueryOwner = mainQuery;
				initData.DigitalStructureSelectName = digitalStructureTempTableName ?? Reader.Field(initData.DigitalStructureCteName);
			}

			// Applied last, so the temp-table name above is derived from the raw unique name, and
			// the owner query keeps the raw name it was created with.
			initData.DigitalStructureCteName = Reader.Field(initData.DigitalStructureCteName);

			return initData;
		}

		/// <summary>
		/// Creates the recursive CTE on the owner query with Ref_s_ObjectID as its first column and
		/// registers it, with the select name, under the group id. TryAdd keeps the first
		/// registration, so a rebuild allowed by ElseGroupInFilter leaves the earlier entries in
		/// place.
		/// </summary>
		private CTEQueryBuilder CreateDigitalStructureRecursiveQuery(DigitalStructureInitializationData initializationData)
		{
			int mainParameterGroupId = ParameterGroup.Key.Id;
			CTEQueryBuilder recursiveQuery = initializationData.DigitalStructureQueryOwner.CreateRecursiveQuery(initializationData.DigitalStructureCteName).AddField("Ref_s_ObjectID");
			ReferenceReaderQueryData queryData = Reader.QueryData;

			queryData.DigitalStructureQueries.TryAdd(mainParameterGroupId, recursiveQuery);
			queryData.DigitalStructureNames.TryAdd(mainParameterGroupId, initializationData.DigitalStructureSelectName);

			return recursiveQuery;
		}

		/// <summary>
		/// Builds the CTE for ParameterGroup from one member query (dshQuery) over the group,
		/// filtered by desktop, applicability, digital-structure and not-desktop terms. Its columns
		/// depend on whether a hierarchy join is present and on revision terms. cteName and
		/// buildForInstances are set only when the instance path builds the master hierarchy;
		/// buildForInstances then turns off the pre/post engine and forces the hierarchy link and
		/// parent columns that the instance members join on.
		/// </summary>
		private void BuildLegacyQueriesBase(SelectQueryBuilder mainQuery, string digitalStructureTempTableName = null, bool buildForLink = false, bool addHierarchyIdField = true, string cteName = null, bool buildForInstances = false)
		{
			if (!Reader.CanApplyConfigurationSettings(ParameterGroup))
				return;

			bool anyReferenceLinksReader = Reader is AnyReferenceLinksReader;
			bool isComplexHierarchyReader = Reader is ComplexHierarchyReader;
			bool isLinkReader = Reader is LinkReader;
			bool isObjectRoot = Reader.ComplexHierarchyLevelObjectsType == ComplexHierarchyLevelObjectsType.Root;
			bool isSingleObjectOrHierarchyLevel = ParameterGroup.HierarchyType == ParameterGroupHierarchyType.Simple;

			TermGroup digitalStructureTermGroup = FindDigitalStructureTermGroup();
			// Nothing to build without a digital-structure term group or a need for revision
			// terms. The lookup also runs Reader.PrepareElseFilter unless an external group was
			// supplied.
			if (digitalStructureTermGroup == null && !Reader.NeedBuildRevisionTerms(ParameterGroup))
				return;

			ReferenceReaderQueryData queryData = Reader.QueryData;
			int mainParameterGroupId = ParameterGroup.Key.Id;
			// A group that is already registered is rebuilt only when the reader has an else-group
			// in its filter.
			if (queryData.DigitalStructureQueries.ContainsKey(mainParameterGroupId) && Reader.ElseGroupInFilter == null)
				return;

			DatabaseGateway database = Reader.Database;
			bool usePrePostQueriesEngine = !buildForInstances && (queryData.CanUsePrePostReaderQueriesEngineForSpecialCases(Reader.Settings.Filter?.Terms) || Reader.IsUsingPrePostQueriesEngine());
			bool hasRevisionTerms = ParameterGroup.SupportsRevisions && Reader.HasSelectRevisionTerms;

			// Null when mainQuery is not under a non-recursive composite query; the CTE is still
			// built, but nothing is recorded on a composite.
			NonRecursiveCompositeQueryBuilder compositeQuery = mainQuery.TopParent as NonRecursiveCompositeQueryBuilder;
			DigitalStructureInitializationData initializationData = GenerateInitializationData(mainQuery, digitalStructureTempTableName, buildForLink, usePrePostQueriesEngine, cteName);
			SelectQueryBuilder selectQuery = initializationData.DigitalStructureQueryOwner;
			string digitalStructureSelectName = initializationData.DigitalStructureSelectName;

			// Link readers with revision terms first get the LinkedSelectedRevisions CTE on the
			// owner query.
			if (hasRevisionTerms && isLinkReader)
			{
				BuildRevisionsForLinkCte(selectQuery, queryData);

				// Далее в методе строим DSH, но для связи это не нужно, потому что уже построен CTE LinkedSelectedRevisions
				if (digitalStructureTermGroup == null)
					return;
			}

			// Registration happens here, after the link early return, so a link reader that needed
			// only revisions registers nothing for this group.
			CTEQueryBuilder recursiveQuery = CreateDigitalStructureRecursiveQuery(initializationData);
			string groupAlias = Reader.Alias(ParameterGroup);
			bool distinct = CommonQueriesBuilder.AddDistinctForDigitalStructureHierarchy(ParameterGroup);

			SelectQueryBuilder dshQuery = SelectQueryBuilder.Create(ParameterGroup, groupAlias, database)
				.SetQueryName(digitalStructureSelectName)
				.WithNoLock()
				.Distinct(distinct)
				.WithContext()
				.EnableJoinsMapping(ParameterGroup, groupAlias);
			dshQuery.DisabledToAddParameters = _disableToAddParameters;

			// Добавляем блочные условия
			TermBlock where = dshQuery.Where;
			// Two blocks: the first holds desktop terms; the second collects the digital-structure
			// filter terms and the not-desktop terms added further down.
			TermBlock objectInLinkTermsBlock = where.AddBlock();
			TermBlock digitalStructureTermGroupBlock = where.AddBlock();
			ReferenceTermsBuilder.AddDesktopTerms(Reader.GroupsGateway, ParameterGroup, groupAlias, objectInLinkTermsBlock, Reader.ClientViewId, Reader.Settings, false, false, false);

			// A complex hierarchy reader over a simple group needs a hierarchy join to read link
			// and parent ids. One is added only if the joins mapping lacks it, and it is picked up
			// again below through FirstHierarchyGroupJoin.
			if (isSingleObjectOrHierarchyLevel && isComplexHierarchyReader)
			{
				if (dshQuery.JoinsMapping.FirstHierarchyGroupJoin == null)
				{
					AddHierarchyJoin(dshQuery);
				}
			}

			// Applicability terms get their own block and are skipped for complex hierarchy
			// readers.
			if (!isComplexHierarchyReader)
			{
				TermBlock applicabilityTermBlock = where.AddBlock();
				Reader.AddApplicabilityTerms(groupAlias, applicabilityTermBlock, ApplicabilityGroupType.Readonly);
			}

			recursiveQuery.RecursiveUnion.AddSelectQuery(dshQuery);

			// Both the owner query and the member query are passed; joins needed by the filter
			// terms are added as left outer joins.
			Reader.AddSimpleFilterTerms(ParameterGroup, selectQuery, dshQuery, digitalStructureTermGroup, digitalStructureTermGroupBlock, JoinType.LeftOuter, true);
			Reader.AddNotDesktopTerms(ParameterGroup, groupAlias, dshQuery, digitalStructureTermGroupBlock, false);

			// At the root level of a complex hierarchy over an instance-supporting group, only
			// rows with IsFolder equal to 0 match.
			if (ParameterGroup.SupportsObjectsInstances && isComplexHierarchyReader && isObjectRoot)
			{
				digitalStructureTermGroupBlock.AddTerm(groupAlias, SystemFields.IsFolder, OperationType.Equal, 0);
			}

			SelectQueryBuilderJoinsMap joinsMapping = dshQuery.JoinsMapping;

			// With a hierarchy join, the object id comes from PrepareObjectIdField. CTE columns
			// and dshQuery fields are added in the same order (object id, optional container id,
			// hierarchy link id, parent id and, for LevelUp, id), because a CTE column list binds
			// to the select list by position.
			if (isSingleObjectOrHierarchyLevel && joinsMapping.FirstHierarchyGroupJoin != null)
			{
				TermBlock on = joinsMapping.FirstHierarchyGroupJoin.Join.On;
				string secondAlias = joinsMapping.FirstHierarchyGroupJoinAlias;

				// Ties the hierarchy row to the group row by id on the join's ON block.
				on.AddTermEquals(secondAlias, SystemFields.Id, groupAlias, SystemFields.Id);
				PrepareObjectIdField(anyReferenceLinksReader, isComplexHierarchyReader, hasRevisionTerms, recursiveQuery, groupAlias, dshQuery, secondAlias);

				// Instance builds always need these columns, because
				// BuildDSHQueryForNotRootInstances joins the source CTE on Ref_s_HierarchyLinkID.
				if (addHierarchyIdField || buildForInstances)
				{
					recursiveQuery
						.AddField("Ref_s_HierarchyLinkID")
						.AddField("Ref_s_ParentID")
						.Context.Add("Ref_s_HierarchyLinkID", true);
					dshQuery.AddField(secondAlias, SystemFields.Link);
					dshQuery.AddField(secondAlias, SystemFields.ParentId);

					// HasFlag tests only the LevelUp bit, so combined flag values also add the row
					// id column.
					if (Reader.ComplexHierarchyLevelObjectsType.HasFlag(ComplexHierarchyLevelObjectsType.LevelUp))
					{
						recursiveQuery.AddField(SystemFields.Id);
						dshQuery.AddField(groupAlias, SystemFields.Id);
					}
				}
			}
			else if (hasRevisionTerms && anyReferenceLinksReader)
			{
				BuildObjectIdFieldForRevisionSelect(dshQuery, groupAlias);
				dshQuery.AddField(groupAlias, SystemFields.Id, "Ref_s_ContainerID");
				recursiveQuery.AddField("Ref_s_ContainerID");
			}
			else
			{
				// Default case: the group row id is the single Ref_s_ObjectID column.
				dshQuery.AddField(groupAlias, SystemFields.Id);
			}

			Reader.OnBuildDigitalStructureCteFilterQuery(dshQuery, ParameterGroup);

			// Engine path: the standalone owner query becomes a temp-table creation step under the
			// select name, and the composite query, if any, records that name.
			if (initializationData.CreateTempTableByEngine)
			{
				queryData.PrePostReaderQueriesEngine.AddCreateTempTableQuery(selectQuery, digitalStructureSelectName, true, true, false, true, false);
				compositeQuery?.Names.SetDigitalStructureTempTableName(digitalStructureSelectName);
			}

			if (compositeQuery == null)
				return;

			// Only non-link builds become the composite's digital-structure query and CTE. Setting
			// DigitalStructureCte makes later BuildBlockQueries calls return early.
			if (!buildForLink)
			{
				compositeQuery.DigitalStructureQuery = mainQuery;
				compositeQuery.DigitalStructureCte = recursiveQuery;
			}
		}

		/// <summary>
		/// Left-joins the reader's hierarchy group to the main group on id, adds the reader's
		/// hierarchy terms, and records the join in the query's joins map, where
		/// BuildLegacyQueriesBase looks for FirstHierarchyGroupJoin. Returns the generated alias.
		/// </summary>
		private string AddHierarchyJoin(SelectQueryBuilder digitalStructureMainQuery)
		{
			ParameterGroup hierarchyGroup = Reader.GetHierarchyGroup();
			string mainGroupAlias = digitalStructureMainQuery.JoinsMapping.MainGroupAlias;
			string hierarchyGroupAlias = BaseReferenceDataReader.CreateAliasForHierarchyJoin(Reader, hierarchyGroup, mainGroupAlias);
			Join hierarchyJoin = digitalStructureMainQuery.AddJoin(hierarchyGroup, hierarchyGroupAlias, JoinType.LeftOuter);

			hierarchyJoin.On.AddTermEquals(hierarchyGroupAlias, SystemFields.Id, mainGroupAlias, SystemFields.Id);
			Reader.AddHierarchyTerms(Reader.GetMainGroup(), hierarchyJoin.On, hierarchyGroupAlias);

			digitalStructureMainQuery.JoinsMapping.AddJoin(hierarchyJoin, hierarchyGroup, mainGroupAlias);

			return hierarchyGroupAlias;
		}

		/// <summary>
		/// An external group is returned at once. Otherwise the reader's else filter is prepared
		/// for digital-structure use before the filter is searched, so these two calls must stay in
		/// this order.
		/// </summary>
		private TermGroup FindDigitalStructureTermGroup()
		{
			if (ExternalDigitalStructureTermGroup != null)
				return ExternalDigitalStructureTermGroup;

			Reader.PrepareElseFilter(digitalStructureFilter: true);
			return FindDigitalStructureTermGroup(Reader.Settings);
		}

		/// <summary>
		/// Returns null when settings, filter or terms are missing, when no DigitalStructure group
		/// is found, or when the group found has a recursive search field.
		/// </summary>
		internal static TermGroup FindDigitalStructureTermGroup(ReferenceLoadSettings loadSettings)
		{
			TermGroup digitalStructureTermGroup = loadSettings?.Filter?.Terms?.FindTermGroup(termGroup => termGroup.ItemType == TermGroupItemType.DigitalStructure, true);
			// Если есть поиск с полем, определяющим рекурсивность DSH, то в Hierarchy CTE эти условия не добавляем
			if (digitalStructureTermGroup == null || digitalStructureTermGroup.HasAnyRecursiveSearchField())
				return null;
			return digitalStructureTermGroup;
		}

		/// <summary>
		/// Loads ObjectsInstancesData for the group and throws if it is still missing. Then it
		/// finds the master reference's hierarchy group, makes sure a hierarchy CTE exists for it,
		/// and builds this group's CTE, whose members join that source CTE.
		/// </summary>
		private void BuildLegacyQueriesForInstance(SelectQueryBuilder mainQuery, string digitalStructureTempTableName, bool buildForLink, bool addHierarchyIdField)
		{
			if (FindDigitalStructureTermGroup() == null && !Reader.NeedBuildRevisionTerms(ParameterGroup))
				return;

			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Reader);
			parameterGroupsGateway.LoadObjectsInstancesData(ParameterGroup);

			if (ParameterGroup.ObjectsInstancesData == null)
				throw new InvalidOperationException(nameof(ParameterGroup.ObjectsInstancesData));

			ReferenceReaderQueryData queryData = Reader.QueryData;
			int mainReferenceId = ParameterGroup.ObjectsInstancesData.MasterReferenceID;
			ParameterGroup mainReferenceHierarchyGroup = parameterGroupsGateway.GetParameterGroup(mainReferenceId, true);

			ComplexHierarchyReferenceGateway mainReferenceDsGateway = new ComplexHierarchyReferenceGateway(parameterGroupsGateway, mainReferenceHierarchyGroup);

			SimpleHierarchyReader simpleHierarchyReader = Reader as SimpleHierarchyReader;
			bool isSimpleHierarchyReader = simpleHierarchyReader != null;
			bool isComplexHierarchyReaderWithInstanceMode = Reader is ComplexHierarchyReaderWithInstanceMode;

			// A null or empty ObjectIds list becomes a single 0, so the flag below is true both
			// for no ids and for ids that are all zero or negative. Example: {0} or {-3} give
			// true; {0, 5} gives false.
			List<int> objectIds = !Reader.ObjectIds.IsNullOrEmpty() ? Reader.ObjectIds.ToList() : new List<int> { 0 };

			bool isExpectedContradiction = !objectIds.Any(x => x > 0);
			// Instance-mode complex readers that were given specific positive object ids build
			// nothing here.
			if (isComplexHierarchyReaderWithInstanceMode && !isExpectedContradiction)
				return;


			bool includeRootObjects = isSimpleHierarchyReader || isComplexHierarchyReaderWithInstanceMode;
			// && binds before ||: link readers always include root instances; simple hierarchy and
			// instance-mode readers include them only when no positive object id was given.
			bool isObjectRoot = IsLinkReader || includeRootObjects && isExpectedContradiction;

			string digitalStructureCteName = null;
			// A master CTE already registered under the master reference id is reused by its
			// registered name.
			if (queryData.DigitalStructureNames.TryGetValue(mainReferenceId, out string refName))
			{
				digitalStructureCteName = refName;
			}
			else
			{
				int inheritanceLevel = isSimpleHierarchyReader ? simpleHierarchyReader.InheritanceLevel : 0;
				digitalStructureCteName = $"DigitalStructureHierarchy{mainReferenceId}";
				// Otherwise a ComplexHierarchyReader over the master reference, disposed after
				// use, builds the master CTE into the same mainQuery under
				// DigitalStructureHierarchy{masterId} (DigitalStructureHierarchy15 for master 15).
				// buildForInstances is true, so no engine temp table is used.
				using (ComplexHierarchyReader complexHierarchyReader = new ComplexHierarchyReader(mainReferenceId, (ObjectLoadSettings)Reader.Settings, Reader.SessionContext))
				{
					complexHierarchyReader.Initialize(mainReferenceDsGateway.HierarchyGroup.Key.Id, objectIds, inheritanceLevel);
					new DigitalStructureQueryInitializer(complexHierarchyReader, mainReferenceHierarchyGroup, ExternalDigitalStructureTermGroup)
						.BuildLegacyQueriesBase(mainQuery, digitalStructureTempTableName, buildForLink, addHierarchyIdField, digitalStructureCteName, true);

					// The nested reader registered its CTE in its own QueryData. Copying the
					// entries lets this reader's later lookups, such as
					// GetSourceDigitalStructureName and the BuildLegacyQueries guard, find them;
					// keys that already exist keep their values.
					var additionalQueryData = complexHierarchyReader.QueryData;
					foreach (int key in additionalQueryData.DigitalStructureNames.Keys)
					{
						queryData.DigitalStructureNames.TryAdd(key, additionalQueryData.DigitalStructureNames[key]);
						queryData.DigitalStructureQueries.TryAdd(key, additionalQueryData.DigitalStructureQueries[key]);
					}
				}
			}

			BuildCteQueryForInstance(mainQuery, digitalStructureTempTableName, buildForLink, parameterGroupsGateway, digitalStructureCteName, mainReferenceDsGateway, isObjectRoot);
		}

		/// <summary>
		/// Creates the instance CTE and fills its union with the root-instance member, only when
		/// includeRootObjects is set, and the non-root member. Both members select the instance id
		/// alone, which matches the single Ref_s_ObjectID column. Both link groups, to the object
		/// and to the hierarchy, must exist, or InvalidOperationException is thrown.
		/// </summary>
		private void BuildCteQueryForInstance(SelectQueryBuilder mainQuery, string digitalStructureTempTableName, bool buildForLink, ParameterGroupsGateway parameterGroupsGateway, string sourceDigitalStructureCteName, ComplexHierarchyReferenceGateway sourceComplexHierarchyGateway, bool includeRootObjects)
		{
			#region Init vars
			ReferenceReaderQueryData queryData = Reader.QueryData;
			LoadSettingsFilter filter = Reader.Settings.Filter;
			string mainGroupAlias = Reader.Alias(ParameterGroup);
			ParameterGroup linkToObjectGroup = parameterGroupsGateway.GetParameterGroup(ParameterGroup.ObjectsInstancesData.LinkToObjectID, true) ?? throw new InvalidOperationException(nameof(ParameterGroup.ObjectsInstancesData.LinkToObjectID));
			ParameterGroup linkToHierarchyGroup = parameterGroupsGateway.GetParameterGroup(ParameterGroup.ObjectsInstancesData.LinkToHierarchyID, true) ?? throw new InvalidOperationException(nameof(ParameterGroup.ObjectsInstancesData.LinkToHierarchyID));
			string linkToHierarchyGroupAlias = AliasBuilder.BuildForGroup(linkToHierarchyGroup);
			string linkToObjectGroupAlias = AliasBuilder.BuildForGroup(linkToObjectGroup);

			// Instance builds never use the pre/post engine, because their CTE references the
			// master hierarchy CTE inside mainQuery.
			bool needUsePrePostQueriesEngine = !ParameterGroup.IsObjectsInstancesImpl && (queryData.CanUsePrePostReaderQueriesEngineForSpecialCases(filter?.Terms) || Reader.IsUsingPrePostQueriesEngine());
			DigitalStructureInitializationData initializationData = GenerateInitializationData(mainQuery, digitalStructureTempTableName, buildForLink, needUsePrePostQueriesEngine);

			CTEQueryBuilder digitalStructureRecursiveQuery = CreateDigitalStructureRecursiveQuery(initializationData);
			Union recursiveUnion = digitalStructureRecursiveQuery.RecursiveUnion;

			InstancesDSHQueryCommonBuildArgs args = new InstancesDSHQueryCommonBuildArgs
			{
				InitializationData = initializationData,
				MainGroupAlias = mainGroupAlias,
				SourceComplexHierarchyGateway = sourceComplexHierarchyGateway,
				SourceDigitalStructureCteName = sourceDigitalStructureCteName,
				LinkToObjectGroup = linkToObjectGroup,
				LinkToObjectGroupAlias = linkToObjectGroupAlias,
				LinkToHierarchyGroup = linkToHierarchyGroup,
				LinkToHierarchyGroupAlias = linkToHierarchyGroupAlias,
			};
			#endregion

			// All is turned off, so the members form a plain union rather than a union all, and an
			// instance reached through both members appears once.
			recursiveUnion.All = false;

			if (includeRootObjects)
			{
				SelectQueryBuilder rootDigitalStructureQuery = BuildDSHQueryForRootInstances(args);
				recursiveUnion.AddSelectQuery(rootDigitalStructureQuery);
			}

			SelectQueryBuilder notRootDigitalStructureQuery = BuildDSHQueryForNotRootInstances(args, parameterGroupsGateway);
			recursiveUnion.AddSelectQuery(notRootDigitalStructureQuery);
		}

		/// <summary>
		/// Root instances: instances of an object of the source hierarchy that are not placed on
		/// any hierarchy link (their link to the hierarchy is absent).
		/// </summary>
		private SelectQueryBuilder BuildDSHQueryForRootInstances(InstancesDSHQueryCommonBuildArgs args)
		{
			DatabaseGateway database = Reader.Database;
			// Field ends are resolved per link group, since each link group may hold the instance
			// on either end.
			GetInstanceLinkFields(args.LinkToObjectGroup, out LinkSystemFields instanceFieldInObjectLink, out LinkSystemFields objectFieldInObjectLink);
			GetInstanceLinkFields(args.LinkToHierarchyGroup, out LinkSystemFields instanceFieldInHierarchyLink, out LinkSystemFields hierarchyFieldInHierarchyLink);

			SelectQueryBuilder query = CreateInstancesDSHQuery(args);

			// The inner joins keep only instances linked to an object in the source CTE. The
			// hierarchy link is left-joined and then required to be missing, so a hierarchy link
			// that fails the link terms also counts as missing.
			Join objectLinkJoin = query.AddJoin(args.LinkToObjectGroup, args.LinkToObjectGroupAlias, JoinType.Inner);
			objectLinkJoin.On.AddTerm(Reader.Field(args.LinkToObjectGroupAlias, instanceFieldInObjectLink), OperationType.Equal, Reader.Field(args.MainGroupAlias, SystemFields.Id));
			AddInstanceLinkTerms(objectLinkJoin.On, args.LinkToObjectGroupAlias);

			Join sourceJoin = query.AddJoin(GetSourceDigitalStructureName(args), _sourceDigitalStructureAlias, JoinType.Inner);
			sourceJoin.On.AddTerm(Reader.Field(_sourceDigitalStructureAlias, "Ref_s_ObjectID"), OperationType.Equal, Reader.Field(args.LinkToObjectGroupAlias, objectFieldInObjectLink));

			Join hierarchyLinkJoin = query.AddJoin(args.LinkToHierarchyGroup, args.LinkToHierarchyGroupAlias, JoinType.LeftOuter);
			hierarchyLinkJoin.On.AddTerm(Reader.Field(args.LinkToHierarchyGroupAlias, instanceFieldInHierarchyLink), OperationType.Equal, Reader.Field(args.MainGroupAlias, SystemFields.Id));
			AddInstanceLinkTerms(hierarchyLinkJoin.On, args.LinkToHierarchyGroupAlias);

			query.Where.AddTerm(args.LinkToHierarchyGroupAlias, hierarchyFieldInHierarchyLink, OperationType.Is, database.ValuesManager.NullValueString);

			// With an activity date, the date block also requires BeginDate to be earlier than the
			// day after that date.
			DateTime? activityDate = Reader.Settings.Filter?.ActivityDate;
			if (activityDate.HasValue)
				AddDateTermsForInstances(args, hierarchyFieldInHierarchyLink, activityDate.Value, query);

			return query;
		}

		/// <summary>
		/// Instances placed on a hierarchy link of the source hierarchy.
		/// </summary>
		private SelectQueryBuilder BuildDSHQueryForNotRootInstances(InstancesDSHQueryCommonBuildArgs args, ParameterGroupsGateway parameterGroupsGateway)
		{
			// Only the hierarchy link's field ends are needed here.
			GetInstanceLinkFields(args.LinkToHierarchyGroup, out LinkSystemFields instanceFieldInHierarchyLink, out LinkSystemFields hierarchyFieldInHierarchyLink);

			SelectQueryBuilder query = CreateInstancesDSHQuery(args);

			// The instance must have a hierarchy link that passes the link terms, and that link's
			// hierarchy end must equal a Ref_s_HierarchyLinkID of the source CTE. No date terms
			// apply to this member.
			Join hierarchyLinkJoin = query.AddJoin(args.LinkToHierarchyGroup, args.LinkToHierarchyGroupAlias, JoinType.Inner);
			hierarchyLinkJoin.On.AddTerm(Reader.Field(args.LinkToHierarchyGroupAlias, instanceFieldInHierarchyLink), OperationType.Equal, Reader.Field(args.MainGroupAlias, SystemFields.Id));
			AddInstanceLinkTerms(hierarchyLinkJoin.On, args.LinkToHierarchyGroupAlias);

			Join sourceJoin = query.AddJoin(GetSourceDigitalStructureName(args), _sourceDigitalStructureAlias, JoinType.Inner);
			sourceJoin.On.AddTerm(Reader.Field(_sourceDigitalStructureAlias, "Ref_s_HierarchyLinkID"), OperationType.Equal, Reader.Field(args.LinkToHierarchyGroupAlias, hierarchyFieldInHierarchyLink));

			return query;
		}

		/// <summary>
		/// Alias under which both instance member queries join the source hierarchy CTE.
		/// </summary>
		private const string _sourceDigitalStructureAlias = "srcDSH";

		/// <summary>
		/// Common base for the instance members: distinct group ids under the main alias, filtered
		/// by desktop terms in their own block. Callers add the joins and further terms.
		/// </summary>
		private SelectQueryBuilder CreateInstancesDSHQuery(InstancesDSHQueryCommonBuildArgs args)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create(ParameterGroup, args.MainGroupAlias, Reader.Database)
				.WithNoLock()
				.Distinct()
				.AddField(args.MainGroupAlias, SystemFields.Id);
			query.DisabledToAddParameters = _disableToAddParameters;
			ReferenceTermsBuilder.AddDesktopTerms(Reader.GroupsGateway, ParameterGroup, args.MainGroupAlias, query.Where.AddBlock(), Reader.ClientViewId, Reader.Settings, false, false, false);
			return query;
		}

		/// <summary>
		/// The source hierarchy CTE as registered in the query data (quoted), else its raw name quoted.
		/// </summary>
		private string GetSourceDigitalStructureName(InstancesDSHQueryCommonBuildArgs args)
		{
			// The lookup key is the source gateway's master group id.
			int sourceGroupId = args.SourceComplexHierarchyGateway.MasterGroup.Key.Id;
			return Reader.QueryData.DigitalStructureNames.TryGetValue(sourceGroupId, out string name) && !string.IsNullOrEmpty(name)
				? name
				: Reader.Field(args.SourceDigitalStructureCteName);
		}

		/// <summary>
		/// Which end of an instance link holds the instance and which the other object, as in
		/// PrepareObjectIdField: when the link's master group is not the instances group, the
		/// instance is the slave.
		/// </summary>
		private void GetInstanceLinkFields(ParameterGroup linkGroup, out LinkSystemFields instanceField, out LinkSystemFields otherField)
		{
			// Example: if the link group's MasterGroupId equals InstancesReferenceID 7, the
			// instance is on MasterID and the other object on SlaveID; any other master id gives
			// SlaveID for the instance and MasterID for the other object.
			bool instanceIsSlave = linkGroup.MasterGroupId != ParameterGroup.ObjectsInstancesData.InstancesReferenceID;
			instanceField = instanceIsSlave ? LinkSystemFields.SlaveID : LinkSystemFields.MasterID;
			otherField = instanceIsSlave ? LinkSystemFields.MasterID : LinkSystemFields.SlaveID;
		}

		/// <summary>
		/// Adds an AND block named LinkTerms. It requires DeletedChangelistID equal to 0,
		/// AddedClientViewID equal to 0 or the reader's client view, and DeletedClientViewID
		/// different from that view. These are the same three conditions as AddLinksTerms inside
		/// PrepareObjectIdField.
		/// </summary>
		private void AddInstanceLinkTerms(TermBlock block, string linkAlias)
		{
			int clientView = Reader.ClientViewId;
			TermBlock linkBlock = block.AddBlock(LogicalOperatorType.And, "LinkTerms");
			linkBlock.AddTerm(linkAlias, LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0);
			linkBlock.AddOneOfTerm(linkAlias, LinkSystemFields.AddedClientViewID, new[] { 0, clientView });
			linkBlock.AddTerm(linkAlias, LinkSystemFields.DeletedClientViewID, OperationType.NotEqual, clientView);
		}

		/// <summary>
		/// Adds an OR block: either the hierarchy end of the link is present, or it is missing and
		/// BeginDate is before activityDate plus one day. The root-instance member already requires
		/// the hierarchy end to be missing, so there only the BeginDate limit has effect. With a
		/// midnight activityDate, AddDays(1) admits every BeginDate on that day.
		/// </summary>
		private static void AddDateTermsForInstances(InstancesDSHQueryCommonBuildArgs args, LinkSystemFields hierarchyLinkFieldInLink, DateTime activityDate, SelectQueryBuilder digitalStructureQuery)
		{
			DatabaseGateway database = digitalStructureQuery.Database;
			TermBlock dateBlock = digitalStructureQuery.Where.AddBlock(LogicalOperatorType.Or, "DateBlock");
			dateBlock.AddTerm(args.LinkToHierarchyGroupAlias, hierarchyLinkFieldInLink, OperationType.IsNot, database.ValuesManager.NullValueString);

			TermBlock rootInstanceDateBlock = dateBlock.AddBlock(LogicalOperatorType.And, "RootInstanceDateBlock");
			rootInstanceDateBlock.AddTerm(args.LinkToHierarchyGroupAlias, hierarchyLinkFieldInLink, OperationType.Is, database.ValuesManager.NullValueString);

			rootInstanceDateBlock.AddTerm(args.MainGroupAlias, SystemFields.BeginDate, OperationType.LessThan, digitalStructureQuery.Escape(activityDate.AddDays(1)));
		}

		/// <summary>
		/// Adds dshQuery's object id column. Normally this is the hierarchy row id. For alternative
		/// representations it is a correlated subquery that falls back to that id. With revision
		/// terms in the alt-rep or any-reference-links case, the revision CASE is used instead, and
		/// any-reference-links readers also get Ref_s_ContainerID.
		/// </summary>
		private void PrepareObjectIdField(bool isAnyReferenceLinksReader, bool isComplexHierarchyReader, bool hasRevisionTerms, CTEQueryBuilder recursiveQuery, string mainGroupAlias, SelectQueryBuilder digitalStructureQuery, string hierarchyGroupAlias)
		{
			DatabaseGateway database = Reader.Database;
			// Alt-rep handling needs a positive ComplexHierarchyParentId on a complex hierarchy
			// reader.
			bool useAltRepGroup = Reader.ComplexHierarchyParentId > 0 && isComplexHierarchyReader;
			int instanceParentId = 0;
			if (Reader is ComplexHierarchyReaderWithInstanceMode instanceReader && instanceReader.ParentInstanceId > 0)
				instanceParentId = instanceReader.ParentInstanceId;
			bool supportAltReps = InstancesGateway.SupportsAltReps(ParameterGroup);
			string hierarchyObjectId = Reader.Field(hierarchyGroupAlias, SystemFields.Id);
			int contextClientView = Reader.ClientViewId;

			// Обрабатываем альтернативные представления
			string objectIdField;
			// All five must hold: alt-rep support, instance support, a positive parent instance id
			// from an instance-mode reader, the condition above, and a reader that is not an
			// any-reference-links reader.
			if (supportAltReps && ParameterGroup.SupportsObjectsInstances && instanceParentId > 0 && useAltRepGroup && !isAnyReferenceLinksReader)
			{
				ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Reader);
				ParameterGroup linkToObjectGroup = parameterGroupsGateway.GetParameterGroup(ParameterGroup.ObjectsInstancesData.LinkToObjectID, false, false, true) ?? throw new InvalidOperationException(nameof(ParameterGroup.ObjectsInstancesData.LinkToObjectID));
				ParameterGroup linkToHierarchyGroup = parameterGroupsGateway.GetParameterGroup(ParameterGroup.ObjectsInstancesData.LinkToHierarchyID, false, false, true) ?? throw new InvalidOperationException(nameof(ParameterGroup.ObjectsInstancesData.LinkToHierarchyID));
				ParameterGroup instancesGroup = parameterGroupsGateway.GetParameterGroup(ParameterGroup.ObjectsInstancesData.InstancesReferenceID, false, false, true) ?? throw new InvalidOperationException(nameof(ParameterGroup.ObjectsInstancesData.InstancesReferenceID));
				ParameterGroup linkToAltRepGroup = parameterGroupsGateway.GetParameterGroup(ParameterGroup.ObjectsInstancesData.LinkToAltRepID, false, false, true) ?? throw new InvalidOperationException(nameof(ParameterGroup.ObjectsInstancesData.LinkToAltRepID));

				string linkToObjectGroupAlias = AliasBuilder.BuildForGroup(linkToObjectGroup);
				string linkToHierarchyGroupAlias = AliasBuilder.BuildForGroup(linkToHierarchyGroup);
				string instancesGroupAlias = AliasBuilder.BuildForGroup(instancesGroup);
				string linkToAltRepGroupAlias = AliasBuilder.BuildForGroup(linkToAltRepGroup);
				string altRepFieldAlias = $"AltRep_{linkToObjectGroupAlias}";

				LinkSystemFields linkMasterObjectFieldInLink;
				LinkSystemFields hierarchyLinkFieldInLink;
				// Which end holds the object and which holds the hierarchy-side value depends on
				// whether the instances group is the link's master group. The same rule is applied
				// to the link to the hierarchy just below.
				if (linkToObjectGroup.MasterGroupId != instancesGroup.Key.Id)
				{
					linkMasterObjectFieldInLink = LinkSystemFields.MasterID;
					hierarchyLinkFieldInLink = LinkSystemFields.SlaveID;
				}
				else
				{
					linkMasterObjectFieldInLink = LinkSystemFields.SlaveID;
					hierarchyLinkFieldInLink = LinkSystemFields.MasterID;
				}

				LinkSystemFields linkHierarchyObjectFieldInLink;
				LinkSystemFields hierarchyObjectFieldInLink;
				if (linkToHierarchyGroup.MasterGroupId != instancesGroup.Key.Id)
				{
					linkHierarchyObjectFieldInLink = LinkSystemFields.MasterID;
					hierarchyObjectFieldInLink = LinkSystemFields.SlaveID;
				}
				else
				{
					linkHierarchyObjectFieldInLink = LinkSystemFields.SlaveID;
					hierarchyObjectFieldInLink = LinkSystemFields.MasterID;
				}

				// The subquery walks the link to the object, the link to the hierarchy, the
				// instances with ParentId equal to instanceParentId, the link to the alt-rep, and
				// a second copy of the link to the object aliased AltRep_<alias>. It returns the
				// object end of that second link. Its WithTerm conditions correlate it to the
				// outer hierarchy row through that row's Link and Id.
				SelectQueryBuilder recursiveAltRepQuery = SelectQueryBuilder.Create(linkToObjectGroup, linkToObjectGroupAlias, database)
					.AddField(altRepFieldAlias, linkMasterObjectFieldInLink);

				AddLinksTerms(recursiveAltRepQuery.Where, linkToObjectGroupAlias);
				Join linkToHierarchyJoin = recursiveAltRepQuery.AddJoin(linkToHierarchyGroup, linkToHierarchyGroupAlias, JoinType.Inner);
				linkToHierarchyJoin.On.AddTerm(
					Reader.Field(linkToObjectGroupAlias, hierarchyLinkFieldInLink),
					OperationType.Equal,
					Reader.Field(linkToHierarchyGroupAlias, hierarchyObjectFieldInLink));
				recursiveAltRepQuery
					.WithTerm(Reader.Field(linkToHierarchyGroupAlias, linkHierarchyObjectFieldInLink), OperationType.Equal, Reader.Field(hierarchyGroupAlias, SystemFields.Link))
					.WithTerm(Reader.Field(linkToObjectGroupAlias, linkMasterObjectFieldInLink), OperationType.Equal, Reader.Field(hierarchyGroupAlias, SystemFields.Id));
				AddLinksTerms(linkToHierarchyJoin.On, linkToHierarchyGroupAlias);

				Join instancesJoin = recursiveAltRepQuery.AddJoin(instancesGroup, instancesGroupAlias, JoinType.Inner);
				instancesJoin.On.AddTerm(Reader.Field(linkToObjectGroupAlias, hierarchyLinkFieldInLink), OperationType.Equal, Reader.Field(instancesGroupAlias, SystemFields.Id));
				instancesJoin.On.AddTerm(Reader.Field(instancesGroupAlias, SystemFields.ParentId), OperationType.Equal, instanceParentId);

				Join linkToAltRepJoin = recursiveAltRepQuery.AddJoin(linkToAltRepGroup, linkToAltRepGroupAlias, JoinType.Inner);
				linkToAltRepJoin.On.AddTerm(Reader.Field(instancesGroupAlias, SystemFields.Id), OperationType.Equal, Reader.Field(linkToAltRepGroupAlias, LinkSystemFields.MasterID));
				AddLinksTerms(linkToAltRepJoin.On, linkToAltRepGroupAlias);

				Join altRepJoin = recursiveAltRepQuery.AddJoin(linkToObjectGroup, altRepFieldAlias, JoinType.Inner);
				altRepJoin.On.AddTerm(Reader.Field(altRepFieldAlias, hierarchyLinkFieldInLink), OperationType.Equal, Reader.Field(linkToAltRepGroupAlias, LinkSystemFields.SlaveID));
				AddLinksTerms(altRepJoin.On, altRepFieldAlias);

				// The subquery is embedded as text; IsNull falls back to the hierarchy row id when
				// it yields no row.
				objectIdField = database.SystemFunctions.IsNull($"({recursiveAltRepQuery.GetQueryText()})", hierarchyObjectId);

				// Local helper; it captures contextClientView from the enclosing method.
				void AddLinksTerms(TermBlock block, string queryAlias)
				{
					TermBlock linkBlock = block.AddBlock(LogicalOperatorType.And, "LinkTerms");
					linkBlock.AddTerm(queryAlias, LinkSystemFields.DeletedChangelistID, OperationType.Equal, 0);

					linkBlock.AddOneOfTerm(queryAlias, LinkSystemFields.AddedClientViewID, new[] { 0, contextClientView });
					linkBlock.AddTerm(queryAlias, LinkSystemFields.DeletedClientViewID, OperationType.NotEqual, contextClientView);
				}
			}
			else
			{
				objectIdField = hierarchyObjectId;
			}

			// In the revision case, objectIdField is passed as the hierarchy value that the CASE
			// falls back to.
			if (hasRevisionTerms && (useAltRepGroup || isAnyReferenceLinksReader))
			{
				BuildObjectIdFieldForRevisionSelect(digitalStructureQuery, mainGroupAlias, hierarchyGroupAlias, objectIdField);
				if (isAnyReferenceLinksReader)
				{
					digitalStructureQuery.AddField(mainGroupAlias, SystemFields.Id, "Ref_s_ContainerID");
					recursiveQuery.AddField("Ref_s_ContainerID");
				}
			}
			else
			{
				digitalStructureQuery.AddValueField(objectIdField);
			}
		}

		/// <summary>
		/// Builds the LinkedSelectedRevisions CTE on the owner query from distinct group rows whose
		/// id is in queryData.ResultSlaveIds, filtered by desktop terms, with the revision CASE as
		/// Ref_s_ObjectID. The union uses union all, and HasLinkedSelectedRevisionsCte records that
		/// the CTE exists.
		/// </summary>
		private void BuildRevisionsForLinkCte(SelectQueryBuilder digitalStructureMainQuery, ReferenceReaderQueryData queryData)
		{
			string mainGroupAlias = Reader.Alias(ParameterGroup);
			SelectQueryBuilder revisionsQuery = SelectQueryBuilder.Create(ParameterGroup, mainGroupAlias, Reader.Database)
				.Distinct()
				.WithNoLock()
				.WithOneOfTerm(mainGroupAlias, SystemFields.Id, queryData.ResultSlaveIds);

			TermBlock where = revisionsQuery.Where;
			TermBlock objectInLinkTermsBlock = where.AddBlock();
			ReferenceTermsBuilder.AddDesktopTerms(Reader.GroupsGateway, ParameterGroup, mainGroupAlias, objectInLinkTermsBlock, Reader.ClientViewId, Reader.Settings, false, false, false);

			BuildObjectIdFieldForRevisionSelect(revisionsQuery, mainGroupAlias);

			Union revisionsUnion = digitalStructureMainQuery.CreateRecursiveQuery(Reader.Table("LinkedSelectedRevisions")).AddField("Ref_s_ObjectID").RecursiveUnion;
			revisionsUnion.All = true;
			revisionsUnion.AddSelectQuery(revisionsQuery);

			queryData.HasLinkedSelectedRevisionsCte = true;
		}

		/// <summary>
		/// Adds a CASE column: when the main row's MasterId is 0 it uses the hierarchy id;
		/// otherwise it uses COALESCE over one revision subquery per selector, then the hierarchy
		/// id. Settings.Filter and its SelectRevisionsTermGroup must be non-null. Without an
		/// explicit field, the hierarchy id is Id of hierarchyGroupAlias, or of mainGroupAlias when
		/// that is null as well.
		/// </summary>
		private void BuildObjectIdFieldForRevisionSelect(SelectQueryBuilder digitalStructureQuery, string mainGroupAlias, string hierarchyGroupAlias = null, string hierarchyObjectIdField = null)
		{
			if (hierarchyObjectIdField == null)
			{
				if (hierarchyGroupAlias == null)
					hierarchyGroupAlias = mainGroupAlias;

				hierarchyObjectIdField = Reader.Field(hierarchyGroupAlias, SystemFields.Id);
			}

			TermGroup rootSelectRevisionsTermGroup = Reader.Settings.Filter.SelectRevisionsTermGroup;
			// An AND group with two or more items is split, so each item gets its own subquery;
			// any other group is one selector. Example: AND(a, b) gives COALESCE(sub(a), sub(b),
			// hierarchyId), and the first non-null value wins, so item order decides precedence.
			List<TermGroupItem> selectRevisionsGroupItems = rootSelectRevisionsTermGroup.Operator == LogicalOperator.AND
				&& rootSelectRevisionsTermGroup.Items.Count > 1
				? rootSelectRevisionsTermGroup.Items
				: new List<TermGroupItem>(1) { rootSelectRevisionsTermGroup };

			List<object> objectSelectors = new List<object>();
			foreach (TermGroupItem item in selectRevisionsGroupItems)
			{
				SelectQueryBuilder objectIdSelector = CreateObjectIdForRevisionsQuery(mainGroupAlias, GetTermGroupItemAsGroup(item));

				// A subquery's parameters are copied into the query that will contain it.
				if (!objectIdSelector.Parameters.IsNullOrEmpty())
				{
					digitalStructureQuery.AddParametersFromQuery(objectIdSelector);
				}

				objectSelectors.Add(objectIdSelector);
			}

			objectSelectors.Add(hierarchyObjectIdField);
			digitalStructureQuery.AddCaseField(FluentApiFieldConditions.Else(FluentApiFieldConditions.Then(FluentApiFieldConditions.When(
						   CaseFieldBuilder.BuildTemplate(digitalStructureQuery, Reader.Field(SystemFields.Id)),
						   new Term(Reader.Field(mainGroupAlias, SystemFields.MasterId), OperationType.Equal, 0),
						   true),
					   hierarchyObjectIdField),
				Reader.SysFunc.Coalesce(objectSelectors)));
		}

		/// <summary>
		/// Subquery for one revision selector. It looks at other rows of the group with the same
		/// language and MasterId 0 that pass the desktop, applicability and selector revision
		/// terms, and returns MIN(Id) only if exactly one such row exists. Example: two matching
		/// rows fail the HAVING count of 1, the subquery yields no row, and COALESCE moves on to
		/// the next selector.
		/// </summary>
		private SelectQueryBuilder CreateObjectIdForRevisionsQuery(string mainGroupAlias, TermGroup currentGroup)
		{
			string commonAlias = $"In_Ref_{Reader.Alias(ParameterGroup)}";

			SelectQueryBuilder objectIdForRevisionsQuery = SelectQueryBuilder.Create(ParameterGroup, commonAlias, Reader.Database)
				.WithNoLock()
				.AddValueField(Reader.SysFunc.Min(Reader.Field(commonAlias, SystemFields.Id)), Reader.Field(SystemFields.Id))
				.WithTerm(mainGroupAlias, SystemFields.Language, OperationType.Equal, commonAlias, SystemFields.Language)
				.WithTerm(mainGroupAlias, SystemFields.Id, OperationType.NotEqual, commonAlias, SystemFields.Id)
				.WithTerm(commonAlias, SystemFields.MasterId, OperationType.Equal, 0)
				.AddGroup(commonAlias, SystemFields.Language)
				.HavingWithTerm(Reader.SysFunc.Count(Reader.Field(commonAlias, SystemFields.Language)), OperationType.Equal.GetOperation(), 1);

			objectIdForRevisionsQuery.DisabledToAddParameters = _disableToAddParameters;

			TermBlock requestWhere = objectIdForRevisionsQuery.Where;
			TermBlock objectInLinkTermsBlock = requestWhere.AddBlock();
			ReferenceTermsBuilder.AddDesktopTerms(Reader.GroupsGateway, ParameterGroup, commonAlias, objectInLinkTermsBlock, Reader.ClientViewId, Reader.Settings, false, false, false);
			Reader.AddApplicabilityTerms(commonAlias, requestWhere.AddBlock(), ApplicabilityGroupType.Readonly);

			// From here on the builder returned by AddSelectRevisionsTerms is used, not the one
			// created above.
			objectIdForRevisionsQuery = Reader.AddSelectRevisionsTerms(ParameterGroup, objectIdForRevisionsQuery, currentGroup);
			return objectIdForRevisionsQuery;
		}

		/// <summary>
		/// A single item is wrapped in a one-item Default group, so CreateObjectIdForRevisionsQuery
		/// always receives a group; groups are passed through unchanged.
		/// </summary>
		private static TermGroup GetTermGroupItemAsGroup(TermGroupItem item)
		{
			return item.IsGroup
				? (item as TermGroup)
				: new TermGroup(TermGroupItemType.Default) { Items = new List<TermGroupItem>(1) { item } };
		}

		/// <summary>
		/// Bundles the names, groups and gateway shared by the instance member builders. Because it
		/// is a struct, it is copied on each call.
		/// </summary>
		private struct InstancesDSHQueryCommonBuildArgs
		{
			public string SourceDigitalStructureCteName { get; set; }
			public ComplexHierarchyReferenceGateway SourceComplexHierarchyGateway { get; set; }
			public DigitalStructureInitializationData InitializationData { get; set; }
			public string MainGroupAlias { get; set; }
			public ParameterGroup LinkToObjectGroup { get; set; }
			public string LinkToObjectGroupAlias { get; set; }
			public ParameterGroup LinkToHierarchyGroup { get; set; }
			public string LinkToHierarchyGroupAlias { get; set; }
		}
	}
}

/*
 * Reads parameter group records and serves lookups by integer ID, GUID, table name, group type,
 * master group or load settings. Most lookups first reduce their input to a set of group IDs. They
 * then go through GetParameterGroups, which takes what ParameterGroupCache already holds and
 * queries the database only for the keys still missing. The database path builds one select over
 * the parameter groups table under the PAR alias, reads it through AddToCache, and then hands the
 * collection to FillGroupData. Helper gateways for parameters, auto views and credential access
 * rights are built from this gateway the first time they are used.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.AccessRights;
using SelroLia.DOCs.DatabaseObjects.Gateways.ParameterGroups;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public partial class ParameterGroupsGateway : Gateway, IParameterGroupsGateway
	{
		/// <summary>
		/// Alias for the parameter groups table in the ID, GUID and table-name selects;
		/// Field&lt;&gt; qualifies column names with it.
		/// </summary>
		private const string _tableParameterGroupsAlias = "PAR";
		private const string _joinxAccessRightsAlias = "xAR";
		private const string _joinExtendedParametersStorageAlias = "extParsStorage";
		private const string _objectField = "Object";
		private const string _objectFieldSeparator = " - ";
		private const string _hierarchy = "Hierarchy";

		/// <summary>
		/// Backing fields for the helper gateway properties below; each stays null until its
		/// property is first read, and the same instance is reused afterwards.
		/// </summary>
		private ParametersGateway _parametersGateway;
		private ParameterGroupsAutoViewsGateway _parameterGroupsAutoViewsGateway;
		private CredentialAccessRightsGateway _credentialAccessRightsGateway;

		public ParameterGroupsGateway(DatabaseGateway database, ClientSessionData session = null)
			: base(database, session)
		{
		}

		public ParameterGroupsGateway(Gateway gateway)
			: base(gateway)
		{
		}

		public static bool SkipDesktopDisable { get; set; }

		/// <summary>
		/// Static, so the list is shared by every gateway instance; ReloadReferencesWithLinks
		/// replaces it as a whole.
		/// </summary>
		public static List<int> ReferencesWithLinkAccesses { get; set; }

		public ParametersGateway ParametersGateway => _parametersGateway ?? (_parametersGateway = new ParametersGateway(this));

		public ParameterGroupsAutoViewsGateway AutoViewsGateway
		{
			get => _parameterGroupsAutoViewsGateway ?? (_parameterGroupsAutoViewsGateway = new ParameterGroupsAutoViewsGateway(this));
		}

		public CredentialAccessRightsGateway CredentialAccessRightsGateway
		{
			get => _credentialAccessRightsGateway ?? (_credentialAccessRightsGateway = new CredentialAccessRightsGateway(this));
		}

		internal static void ReloadReferencesWithLinks(DatabaseGateway database)
		{
			// Assigns a new list instead of changing the old one, so code still holding the
			// previous reference keeps reading that list.
			ReferencesWithLinkAccesses = LinkInheritedAccessHelper.GetReferencesWithAccessRightsLinks(database);
		}

		public ParameterGroup GetParameterGroup(int id, bool logIfNotFound = true)
		{
			// Loads the group without parameter descriptions but with signatures.
			return GetParameterGroup(id, false, true, logIfNotFound);
		}

		public ParameterGroup GetParameterGroup(int id, bool loadParameterDescriptions, bool loadSignatures = true, bool logIfNotFound = true)
		{
			// Non-positive IDs are rejected up front, so no cache or database lookup runs and no
			// warning is logged.
			if (id <= 0)
				return null;

			// SingleOrDefault gives null when neither the cache nor the database has the group,
			// and throws if the collection holds more than one entry.
			var group = GetParameterGroups(new[] { id }, loadParameterDescriptions, loadSignatures).SingleOrDefault();
			if (group != null)
				return group;

			if (logIfNotFound)
				GatewayLogger.Warn("Parameter group with ID={id} not found.", id);

			return null;
		}

		public ParameterGroup GetParameterGroup(Guid guid, bool logIfNotFound = true)
		{
			// Uses checkEmptyTableName=true, so AddCheckTableNameTerm is applied if the group has
			// to be read from the database.
			return GetParameterGroup(guid, false, true, true, logIfNotFound);
		}

		public ParameterGroup GetParameterGroup(Guid guid, bool parameters, bool signatureTypes = true, bool checkEmptyTableName = true, bool logIfNotFound = true)
		{
			if (guid == Guid.Empty)
				return null;

			// instances is fixed to true here; only parameters, signatureTypes and
			// checkEmptyTableName come from the caller.
			var group = GetParameterGroups(new[] { guid }, parameters, signatureTypes, true, checkEmptyTableName).SingleOrDefault();
			if (group != null)
				return group;

			if (logIfNotFound)
				GatewayLogger.Warn("Parameter group with GUID={guid} not found.", guid);

			return null;
		}

		public ParameterGroupCollection GetParameterGroups(IEnumerable<int> groupIds, bool parameters, bool signatureTypes = true, bool instances = true, bool fillSigningParametersData = false)
		{
			// A cached group counts only if it already meets the request. When parameters is true,
			// a cached group whose Parameters is null is dropped and reloaded. Example: for IDs
			// {5, 7}, where 5 is cached with parameters and 7 without, only 5 is kept and 7 is
			// queried.
			var result = new ParameterGroupCollection(ParameterGroupCache.Get(groupIds).Where(x => !parameters || x.Parameters != null));

			// Non-positive IDs are filtered out so they never reach the query; Except also yields
			// each missing ID once.
			IEnumerable<int> except = groupIds.Where(x => x > 0).Except(result.Select(x => x.Key.Id));
			if (!except.IsEmpty())
				result.AddRange(GetParameterGroupsFromDb(except, parameters, signatureTypes, instances));

			// Runs over the whole result, covering cached and freshly loaded groups alike.
			if (fillSigningParametersData)
				FillSigningParametersData(result);

			return result;
		}

		public ParameterGroupCollection GetParameterGroups(IEnumerable<Guid> guids, bool parameters, bool signatureTypes = false, bool instances = true, bool checkEmptyTableName = true, bool fillSigningParametersData = false)
		{
			var result = new ParameterGroupCollection(ParameterGroupCache.Get(guids).Where(x => !parameters || x.Parameters != null));

			// Same cache-then-database scheme as the ID overload, keyed by Guid; Guid.Empty keys
			// are dropped before querying.
			IEnumerable<Guid> except = guids.Where(x => x != Guid.Empty).Except(result.Select(x => x.Key.Guid));
			if (!except.IsEmpty())
				result.AddRange(GetParameterGroupsFromDb(except, parameters, signatureTypes, instances, checkEmptyTableName));

			if (fillSigningParametersData)
				FillSigningParametersData(result);

			return result;
		}

		public ParameterGroupCollection GetAllParameterGroups(bool parameters, bool signatureTypes = false, bool instances = true)
		{
			// Reads only primary keys, then resolves them through GetParameterGroups so groups
			// already in the cache are not reread.
			List<int> ids = SelectQueryBuilder.Create(SystemTables.ParameterGroups, Database)
				.AddField(Fields.ParameterGroups.PK)
				.Get<List<int>>(true);

			return GetParameterGroups(ids, parameters, signatureTypes, instances);
		}

		public ParameterGroupCollection GetParameterGroups(DataLoadSettings loadSettings)
		{
			// One DatabaseSession spans both the parameter lookup and the group load.
			using (new DatabaseSession(Database))
			{
				IEnumerable<int> ids = loadSettings.GetAllGroups();

				IEnumerable<int> parameterIds = loadSettings.GetAllParameters();
				if (parameterIds.Any())
				{
					ParameterInfoCollection parameters = ParametersGateway.GetParameters(parameterIds);
					// Adds the groups that own the requested parameters, so those groups load even
					// when they were not listed; Union also removes duplicate IDs.
					ids = ids.Union(parameters.Select(p => p.GroupId));
				}

				// Returns an empty collection without a cache lookup when no groups or parameters
				// were requested.
				if (!ids.Any())
					return new ParameterGroupCollection();

				return GetParameterGroups(ids, true);
			}
		}

		public ParameterGroupCollection GetParameterGroups(ReferenceDataObject data, bool parameters, bool signatureTypes = true)
		{
			// Collects the owning group of every parameter referenced by data; the HashSet keeps
			// each group ID once.
			ParameterInfoCollection parameterInfos = ParametersGateway.GetParameters(data.GetParameterIds());

			var groupIds = new HashSet<int>();

			foreach (ParameterInfo parameter in parameterInfos)
				groupIds.Add(parameter.GroupId);

			// FillGroups receives the set before the load, so any IDs it adds are loaded too.
			data.FillGroups(groupIds);

			return GetParameterGroups(groupIds, parameters, signatureTypes);
		}

		public ParameterGroupCollection GetParameterGroups(ObjectLoadSettings settings, IEnumerable<int> additionalParameters = null)
		{
			using (new DatabaseSession(Database))
			{
				ParameterInfoCollection parameters = ParametersGateway.GetParameters(settings.GetParameterIds(additionalParameters));

				// Combines the owners of the requested parameters with the explicitly requested
				// groups.
				var groupIds = parameters.GetGroupIDs().Union(settings.GetGroupIds()).Distinct();

				return GetParameterGroups(groupIds, true);
			}
		}

		public ParameterGroupCollection GetParameterGroups(EntityLoadSettings settings)
		{
			using (new DatabaseSession(Database))
			{
				// The master group is always included, even when no parameters or links are
				// requested.
				var groupIds = new HashSet<int>() { settings.MasterGroupId };
				if (!settings.Parameters.IsNullOrEmpty())
				{
					foreach (ParameterInfo parameter in ParametersGateway.GetParameters(settings.Parameters))
						groupIds.Add(parameter.GroupId);
				}
				if (!settings.Links.IsNullOrEmpty())
				{
					// FillLinks walks the link tree recursively and adds each link ID and the
					// groups of its parameters.
					FillLinks(groupIds, settings);
				}

				if (!settings.OrderParameters.IsNullOrEmpty())
				{
					// Only order parameters with a positive LinkId contribute. Their LinkId values
					// are looked up as parameter IDs, and the owning groups are added.
					foreach (ParameterInfo parameter in ParametersGateway.GetParameters(settings.OrderParameters.Where(p => p.LinkId > 0).Select(p => p.LinkId)))
						groupIds.Add(parameter.GroupId);
				}

				return GetParameterGroups(groupIds, true);
			}
		}

		public ParameterGroupCollection GetParameterGroups(ParameterGroupType groupType, int masterGroupId = 0, bool loadParameterDescriptions = false, bool loadSignatures = true)
		{
			// When masterGroupId is 0 or less, the master-group filter is skipped and every group
			// of the type is selected.
			var selectQueryBuilder = SelectQueryBuilder.Create(SystemTables.ParameterGroups, Database)
				.AddField(Fields.ParameterGroups.PK)
				.WithTerm(Fields.ParameterGroups.Type, OperationType.Equal, (int)groupType)
				.WithTermIf(masterGroupId > 0, Fields.ParameterGroups.MasterGroupID, OperationType.Equal, masterGroupId);
			AddCheckTableNameTerm(selectQueryBuilder);
			List<int> result = selectQueryBuilder
				.Get<List<int>>(true);

			// An empty ID list returns at once without touching the cache.
			if (result.IsNullOrEmpty())
				return new ParameterGroupCollection();

			return GetParameterGroups(result, loadParameterDescriptions, loadSignatures);
		}

		public ParameterGroupCollection GetParameterGroups(IEnumerable<ParameterGroupType> groupTypes, int masterGroupId = 0)
		{
			var result = new ParameterGroupCollection();
			// Each ID is loaded separately, with parameter descriptions and signatures. A group
			// that is not found comes back null, is passed to Add as it is, and is logged as a
			// warning.
			foreach (ParameterGroup group in GetParameterGroupIds(groupTypes, masterGroupId).Select(x => GetParameterGroup(x, true, true, true)))
				result.Add(group);

			return result;
		}

		private List<int> GetParameterGroupIds(IEnumerable<ParameterGroupType> groupTypes, int masterGroupId = 0)
		{
			// WithOneOfTerm matches any of the given types, compared as their integer values.
			var selectQueryBuilder = SelectQueryBuilder.Create(SystemTables.ParameterGroups, Database)
				.AddField(Fields.ParameterGroups.PK)
				.WithOneOfTerm(Fields.ParameterGroups.Type, groupTypes.Select(x => (int)x))
				.WithTermIf(masterGroupId > 0, Fields.ParameterGroups.MasterGroupID, OperationType.Equal, masterGroupId);
			AddCheckTableNameTerm(selectQueryBuilder);
			return selectQueryBuilder
				.Get<List<int>>(true);
		}

		private ParameterGroupCollection GetParameterGroupsFromDb(IEnumerable<int> groupIds, bool parameters, bool signatureTypes = false, bool instances = true)
		{
			// A null list means no ID filter: asGroupIds becomes null and the core query reads
			// every group. An empty but non-null list returns an empty collection instead.
			bool isEmptyGroupIds = groupIds == null;
			if (!isEmptyGroupIds && groupIds.IsEmpty())
				return new ParameterGroupCollection();

			return GetParameterGroupsFromDbCore(groupIds, isEmptyGroupIds ? (bool?)null : true, parameters, signatureTypes, instances);
		}

		private ParameterGroupCollection GetParameterGroupsFromDb(IEnumerable<Guid> groupGuids, bool parameters, bool signatureTypes = false, bool instances = true, bool checkEmptyTableName = true)
		{
			bool isEmptyGroupIds = groupGuids == null;
			if (!isEmptyGroupIds && groupGuids.IsEmpty())
				return new ParameterGroupCollection();

			// false makes the core query filter on the Guid column.
			return GetParameterGroupsFromDbCore(groupGuids, isEmptyGroupIds ? (bool?)null : false, parameters, signatureTypes, instances, checkEmptyTableName);
		}

		/// <summary>
		/// asGroupIds picks the key column. true filters PK with Int parameters, false filters Guid
		/// with Guid parameters, and null applies no key filter.
		/// </summary>
		private ParameterGroupCollection GetParameterGroupsFromDbCore(System.Collections.IEnumerable ids, bool? asGroupIds, bool parameters, bool signatureTypes = false, bool instances = true, bool checkEmptyTableName = true)
		{
			var selectQueryBuilder = SelectQueryBuilder.Create(SystemTables.ParameterGroups, _tableParameterGroupsAlias, Database);
			if (asGroupIds.HasValue)
			{
				bool byId = asGroupIds.Value;
				selectQueryBuilder.WithOneOfTerm(Field<Fields.ParameterGroups>(_tableParameterGroupsAlias, byId ? Fields.ParameterGroups.PK : Fields.ParameterGroups.Guid), ids, byId ? ParameterTypeId.Int : ParameterTypeId.Guid);
			}
			if (checkEmptyTableName)
				AddCheckTableNameTerm(selectQueryBuilder);
			// Rows are read in primary key order.
			selectQueryBuilder.AddOrder(Field<Fields.ParameterGroups>(_tableParameterGroupsAlias, Fields.ParameterGroups.PK));

			// Must run before ExecuteReader; its result is passed to AddToCache together with the
			// reader.
			var selectInfo = InternalPrepareQuery(selectQueryBuilder, _tableParameterGroupsAlias);

			ParameterGroupCollection collection;
			using (new DatabaseSession(Database))
			using (DbDataReader reader = selectQueryBuilder.ExecuteReader())
			{
				collection = AddToCache(reader, selectInfo);
			}

			// Runs after the reader and the session scope are disposed, working on the collection
			// already built.
			FillGroupData(collection, parameters, signatureTypes, instances);

			return collection;
		}

		public ParameterGroup FindParameterGroup(string tableName, bool loadParameters)
		{
			ParameterGroup parameterGroup = FindParameterGroup(tableName);

			// Parameters are filled only for a group that was found; a null result is returned
			// unchanged.
			if (loadParameters && parameterGroup != null)
				FillParameters(parameterGroup);

			return parameterGroup;
		}

		public ParameterGroup FindParameterGroup(string tableName)
		{
			ParameterGroup parameterGroup = null;

			var selectQueryBuilder = SelectQueryBuilder.Create(SystemTables.ParameterGroups, _tableParameterGroupsAlias, Database);

			string field = Field<Fields.ParameterGroups>(_tableParameterGroupsAlias, Fields.ParameterGroups.TableName);
			string tableNameToCompare = tableName;

			// On Oracle both the column and the value are upper-cased, so the match ignores case
			// there; other servers compare the value as given.
			if (DatabaseServer == DatabaseServerType.Oracle)
			{
				field = SysFunc.Upper(field);
				tableNameToCompare = tableNameToCompare.ToUpper();
			}

			// The table name passes through Escape before it goes into the term.
			selectQueryBuilder.WithTerm(field, OperationType.Equal, selectQueryBuilder.Escape(tableNameToCompare));
			AddCheckTableNameTerm(selectQueryBuilder);

			var selectInfo = InternalPrepareQuery(selectQueryBuilder, _tableParameterGroupsAlias);

			using (new DatabaseSession(Database))
			using (DbDataReader reader = selectQueryBuilder.ExecuteReader())
			{
				// Only the first matching row is read; any further groups with the same table name
				// are ignored.
				if (reader.Read())
				{
					parameterGroup = CreateParameterGroup(reader, selectInfo);
					var options = CreateParameterGroupOptions(reader, selectInfo);
					// The group and its options are both cached under the group ID, so later
					// lookups by ID can skip the database.
					ParameterGroupCache.Add(parameterGroup);
					ParameterGroupOptionsCache.Set(parameterGroup.Key.Id, options);
				}

				return parameterGroup;
			}
		}

		public ParameterGroup GetHierarchyGroup(int masterGroupId)
		{
			return GetHierarchyGroup(masterGroupId, false);
		}

		public ParameterGroup GetHierarchyGroup(int masterGroupId, bool parameters)
		{
			// Maps a master group ID to the ID of its hierarchy-table group; a cache miss falls
			// through to a query.
			int? id = ParameterGroupHierarchyCache.Get(masterGroupId);
			if (!id.HasValue)
			{
				var selectQueryBuilder = SelectQueryBuilder.Create(SystemTables.ParameterGroups, Database)
					.AddField(Fields.ParameterGroups.PK)
					.WithTerm(Fields.ParameterGroups.MasterGroupID, OperationType.Equal, masterGroupId)
					.WithTerm(Fields.ParameterGroups.Type, OperationType.Equal, (int)ParameterGroupType.HierarchyTable);
				AddCheckTableNameTerm(selectQueryBuilder);
				// A result of 0 or less counts as not found and is not cached, so the next call
				// queries again.
				int g = selectQueryBuilder.ExecuteInt(true);
				if (g > 0)
				{
					id = g;
					ParameterGroupHierarchyCache.Set(masterGroupId, id.Value);
				}
			}

			if (!id.HasValue)
				return null;

			// Loads with signatures and logs a warning if the group is missing.
			return GetParameterGroup(id.Value, parameters, true, true);
		}

		private void FillLinks(HashSet<int> groupIds, IEntityLinkLoadSettings settings)
		{
			// Each link adds its own LinkId and the groups of its parameters, then recurses into
			// its nested Links. The shared HashSet absorbs IDs reached through several branches.
			foreach (EntityLinkLoadSettings link in settings.Links)
			{
				groupIds.Add(link.LinkId);
				if (!link.Parameters.IsNullOrEmpty())
				{
					foreach (ParameterInfo parameter in ParametersGateway.GetParameters(link.Parameters))
					{
						groupIds.Add(parameter.GroupId);
					}
				}
				if (!link.Links.IsNullOrEmpty())
				{
					FillLinks(groupIds, link);
				}
			}
		}

		/// <param name="referenceId"> id </param>
		/// <param name="includeSlaveLinks"> Включать ведомые связи </param>
		/// <param name="parameters"> Загрузить параметры </param>
		public ParameterGroupCollection GetParameterGroupTree(int referenceId, LoadChildParameterGroupsMode includeSlaveLinks, bool parameters = true)
		{
			// Delegates to ParameterGroupTreeCache with readIcons fixed to true.
			return ParameterGroupTreeCache.GetParameterGroupTree(this, referenceId, includeSlaveLinks, parameters, true);
		}		
		/// <param name="referenceGuid"> GUID</param>
		/// <param name="includeSlaveLinks"> Включать ведомые связи </param>
		/// <param name="parameters"> Загрузить параметры </param>
		public ParameterGroupCollection GetParameterGroupTree(Guid referenceGuid, LoadChildParameterGroupsMode includeSlaveLinks, bool parameters = true)
		{
			return ParameterGroupTreeCache.GetParameterGroupTree(this, referenceGuid, includeSlaveLinks, parameters, true);
		}

		public ParameterGroupCollection GetParameterGroupTree(GuidKey referenceKey, LoadChildParameterGroupsMode includeSlaveLinks = LoadChildParameterGroupsMode.All, bool parameters = true, bool readIcons = true)
		{
			return ParameterGroupTreeCache.GetParameterGroupTree(this, referenceKey, includeSlaveLinks, parameters, readIcons);
		}

		public Dictionary<GuidKey, ParameterGroupCollection> GetParameterGroupsTree(List<GuidKey> referenceKeys, LoadChildParameterGroupsMode includeSlaveLinks, bool parameters, bool readIcons = true)
		{
			// TryAdd keeps the first tree when a key repeats in referenceKeys, although the tree
			// is still built for every repetition.
			var result = new Dictionary<GuidKey, ParameterGroupCollection>(referenceKeys.Count);
			foreach (GuidKey referenceKey in referenceKeys)
				result.TryAdd(referenceKey, ParameterGroupTreeCache.GetParameterGroupTree(this, referenceKey, includeSlaveLinks, parameters, readIcons));
			return result;
		}
	}
}

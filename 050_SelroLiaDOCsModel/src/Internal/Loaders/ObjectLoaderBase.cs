/*
 * Builds the server-side load request for a reference object's children. CreateLoadSettings and
 * its async twin convert the caller's LoadSettings, apply count and offset, and merge into one
 * LoadSettingsFilter the configuration-settings terms, the loader's own filter and, on connections
 * that are neither system nor administrator, the access filters. They also map linked groups to
 * configuration filters and set the private folder owner. Each sync step has an async counterpart
 * that runs in the same order, and GetFilter overwrites the reference's UseConfigurationSettings
 * flag while it works and restores it on return. Loading, counting and storing objects are left to
 * subclasses.
 */
namespace SelroLia.DOCs.Model.Internal.Loaders
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Common;
	using Common.Extensions;
	using Data;
	using Data.Search;
	using Data.Search.Rules;
	using Model.Macros;
	using Model.References;
	using Model.References.Nomenclature;
	using Model.Structure;
	using Model.Structure.Builders;
	using GroupActivityStatus = Model.Structure.GroupActivityStatus;

	/// <summary>
	/// Base for loaders of a reference object's children; it prepares the request, and subclasses
	/// run it and keep the resulting objects.
	/// </summary>
	internal abstract class ObjectLoaderBase
	{
		/// <summary>
		/// The loader's own filter from construction, read through the virtual Filter so a subclass
		/// can supply a different one.
		/// </summary>
		private readonly LoadSettingsFilter _filter;

		protected ObjectLoaderBase(ReferenceObject @object, LoadSettingsFilter filter)
		{
			this.Object = @object;
			this._filter = filter;
		}

		/// <summary>
		/// BuildFilter compares this instance by reference with the single collected filter, so the
		/// identity of the returned object affects how the final filter is built.
		/// </summary>
		public virtual LoadSettingsFilter Filter => this._filter;
		/// <summary>
		/// Clear sets this back to LoadState.NotLoaded.
		/// </summary>
		public LoadState State { get; set; }
		public ReferenceObject Object { get; }

		/// <summary>
		/// These four flags are passed to ToServer when the settings are converted, so an override
		/// changes the shape of every request the loader builds.
		/// </summary>
		internal virtual bool ForceLoadRequiredParametersAndIndexes => true;
		protected virtual bool LoadRelations => true;
		protected virtual bool IsCatalog => false;
		protected virtual bool IsSystemCatalog => false;

		protected virtual ObjectLoadSettings CreateLoadSettings(LoadSettings loadSettings, int count, int offset = 0)
		{
			var settings = loadSettings.ToServer(this.LoadRelations, this.IsCatalog, this.IsSystemCatalog, this.ForceLoadRequiredParametersAndIndexes);

			// A count of zero or less leaves the count produced by ToServer unchanged.
			if (count > 0)
				settings.Count = count;

			// Without an object only the converted settings and count come back: the activity
			// check is skipped, and no filter, offset, links or owner are set.
			if (this.Object == null)
				return settings;

			// A reference whose group is not in Normal activity status fails here, before any
			// filter or link work is done.
			if (this.Object.Reference.ParameterGroup.ReferenceGroup.ActivityStatus != GroupActivityStatus.Normal)
			{
				throw new ReferenceIsNotActiveException(this.Object.Reference.ParameterGroup.ReferenceGroup.Name);
			}

			// The filter must be in place before BuildLinks, which reads the group ids used in its
			// terms.
			settings.Filter = this.GetFilter(loadSettings);
			settings.Offset = offset;

			// This changes the caller's LoadSettings, not the server copy, and it runs before
			// BuildLinks, so a relation it adds is included in BuildLinks' scan of the relations.
			this.AddInstancesRelationToSettings(loadSettings);
			this.BuildLinks(loadSettings, settings);

			// Root objects, and objects whose owner id is 0, use the current user's id; for
			// example, a non-root object with owner 42 sends 42. For a root object the base
			// object's info is never read.
			settings.PrivateFolderOwnerId = this.Object.IsRoot || this.Object._baseObject.ObjectInfo.PrivateFolderOwnerId == 0
				? this.Object.Reference.Connection.ClientView.UserId
				: this.Object._baseObject.ObjectInfo.PrivateFolderOwnerId;

			// The reference gets the fully built settings last, so any changes it makes are not
			// overwritten by this method.
			this.Object.Reference.OnCreateLoadSettings(settings, this.Object, false);

			return settings;
		}

		/// <summary>
		/// Follows the same steps and checks as CreateLoadSettings, using the async conversion,
		/// filter and link builders with the given token.
		/// </summary>
		protected virtual async ValueTask<ObjectLoadSettings> CreateLoadSettingsAsync(LoadSettings loadSettings, int count, int offset = 0, CancellationToken token = default)
		{
			var settings = await loadSettings.ToServerAsync(this.LoadRelations, this.IsCatalog, this.IsSystemCatalog, this.ForceLoadRequiredParametersAndIndexes, token).ConfigureAwait(false);

			if (count > 0)
				settings.Count = count;

			if (this.Object == null)
				return settings;

			if (this.Object.Reference.ParameterGroup.ReferenceGroup.ActivityStatus != GroupActivityStatus.Normal)
			{
				throw new ReferenceIsNotActiveException(this.Object.Reference.ParameterGroup.ReferenceGroup.Name);
			}

			settings.Filter = await this.GetFilterAsync(loadSettings, token).ConfigureAwait(false);
			settings.Offset = offset;

			this.AddInstancesRelationToSettings(loadSettings);
			await this.BuildLinksAsync(loadSettings, settings, token).ConfigureAwait(false);

			settings.PrivateFolderOwnerId = this.Object.IsRoot || this.Object._baseObject.ObjectInfo.PrivateFolderOwnerId == 0
				? this.Object.Reference.Connection.ClientView.UserId
				: this.Object._baseObject.ObjectInfo.PrivateFolderOwnerId;

			this.Object.Reference.OnCreateLoadSettings(settings, this.Object, false);

			return settings;
		}

		/// <summary>
		/// Adds a relation to the instances reference only when the master group supports both
		/// object instances and configuration settings and the load settings turn on both instance
		/// mode and configuration settings.
		/// </summary>
		private void AddInstancesRelationToSettings(LoadSettings loadSettings)
		{
			var instancesGroup = loadSettings.MasterGroup;

			if (instancesGroup == null ||
				!instancesGroup.SupportsObjectsInstances ||
				!loadSettings.UseInstanceMode ||
				!instancesGroup.SupportsConfigurationSettings ||
				!loadSettings.UseConfigurationSettings)
				return;

			var instanceGroupId = instancesGroup.InstancesGroupInfo.InstancesReferenceId;

			// A relation to the instances reference that is already present stops the method, so
			// repeated calls with the same LoadSettings add it only once.
			if (loadSettings.Relations.Any(x => x.MasterGroup?.Id == instanceGroupId))
				return;

			var instanceGroupSettings = loadSettings.AddRelation(instanceGroupId);
			instanceGroupSettings.UseConfigurationSettings = loadSettings.UseConfigurationSettings;
			// The new relation takes the reference's configuration settings, not any held by the
			// load settings.
			instanceGroupSettings.ConfigurationSettings = this.Object.Reference.ConfigurationSettings;
		}

		/// <summary>
		/// Fills LinksConfigurationSettings in two passes: first keyed by relation id from
		/// configured relations, then keyed by group id for groups named in the filter terms. The
		/// dictionary is always replaced, so it ends up empty rather than null when nothing
		/// applies.
		/// </summary>
		private void BuildLinks(LoadSettings loadSettings, ObjectLoadSettings settings)
		{
			var links = settings.LinksConfigurationSettings = new Dictionary<Int32, LoadSettingsFilter>();

			if (loadSettings.UseConfigurationSettings)
			{
				foreach (var relationLoadSettings in loadSettings.Relations.Where(r => r.Type == LoadSettingsType.Relation && r.UseConfigurationSettings))
				{
					var group = relationLoadSettings.Relation.SlaveGroup;

					if (group != null &&
						group.IsReference && group.SupportsConfigurationSettings &&
						relationLoadSettings.ConfigurationSettings != null)
						links[relationLoadSettings.Relation.Id] = relationLoadSettings.ConfigurationSettings.ToLoadSettingsFilter(group, relationLoadSettings.Relation);
				}
			}

			// With no filter only the relation entries from the first pass remain.
			if (settings.Filter == null)
				return;

			var catalog = this.Object.Reference.Connection.ReferenceCatalog;
			List<ReferenceInfo> allReferences = null;
			var groupIdSet = new HashSet<Int32>();

			// Each item from GetTerms is cast to TermGroupItem, so an item of any other type
			// throws InvalidCastException.
			foreach (var t in settings.Filter.Terms.GetTerms())
			{
				groupIdSet.AddRange(((TermGroupItem)t).GetGroups());
			}

			if (!loadSettings.UseConfigurationSettings)
				return;

			foreach (var groupId in groupIdSet)
			{
				// Relation ids and group ids share one dictionary, so an entry written in the
				// first pass under the same number is kept.
				if (links.ContainsKey(groupId))
					continue;

				// A group id is looked up directly first, then matched against HierarchyGroupId;
				// the full reference list is fetched once, on the first miss, and reused for the
				// remaining ids.
				var referenceInfo = catalog.Find(groupId)
					?? (allReferences ?? (allReferences = catalog.GetReferences())).FirstOrDefault(ri => ri.HierarchyGroupId == groupId);
				var parameterGroup = referenceInfo?.Description;

				// Groups without configuration support are skipped, as is the loader's own group,
				// whose configuration terms GetFilter already adds.
				if (parameterGroup?.SupportsConfigurationSettings != true ||
					parameterGroup.Id == this.Object.Reference.ParameterGroup.Id)
					continue;

				// If the loader's group supports configuration settings, the reference's settings
				// are projected onto the other group; otherwise that group's configurator defaults
				// are used, and with no configurator no entry is written.
				if (this.Object.Reference.ParameterGroup.SupportsConfigurationSettings)
					links[groupId] = this.Object.Reference.ConfigurationSettings.ToLoadSettingsFilter(parameterGroup, null);
				else if (parameterGroup?.Configurator != null)
					links[groupId] = parameterGroup.Configurator.GetDefaultConfigurationSettings().ToLoadSettingsFilter(parameterGroup, null);
			}
		}

		/// <summary>
		/// Same two passes as BuildLinks, with the group description fetched through
		/// GetDescriptionAsync.
		/// </summary>
		private async ValueTask BuildLinksAsync(LoadSettings loadSettings, ObjectLoadSettings settings, CancellationToken token)
		{
			var links = settings.LinksConfigurationSettings = new Dictionary<Int32, LoadSettingsFilter>();

			if (loadSettings.UseConfigurationSettings)
			{
				foreach (var relationLoadSettings in loadSettings.Relations.Where(r => r.Type == LoadSettingsType.Relation && r.UseConfigurationSettings))
				{
					var group = relationLoadSettings.Relation.SlaveGroup;

					if (group != null &&
						group.IsReference && group.SupportsConfigurationSettings &&
						relationLoadSettings.ConfigurationSettings != null)
						links[relationLoadSettings.Relation.Id] = await relationLoadSettings.ConfigurationSettings
							.ToLoadSettingsFilterAsync(group, relationLoadSettings.Relation, token).ConfigureAwait(false);
				}
			}

			if (settings.Filter == null)
				return;

			var catalog = this.Object.Reference.Connection.ReferenceCatalog;
			List<ReferenceInfo> allReferences = null;
			var groupIdSet = new HashSet<Int32>();

			foreach (var t in settings.Filter.Terms.GetTerms())
			{
				groupIdSet.AddRange(((TermGroupItem)t).GetGroups());
			}

			if (!loadSettings.UseConfigurationSettings)
				return;

			foreach (var groupId in groupIdSet)
			{
				if (links.ContainsKey(groupId))
					continue;

				var referenceInfo = catalog.Find(groupId)
					?? (allReferences ?? (allReferences = catalog.GetReferences())).FirstOrDefault(ri => ri.HierarchyGroupId == groupId);
				// A reference that is not found yields a null group, and the check below skips it.
				var parameterGroup = referenceInfo == null ? null : await referenceInfo.GetDescriptionAsync(token).ConfigureAwait(false);

				if (parameterGroup?.SupportsConfigurationSettings != true ||
					parameterGroup.Id == this.Object.Reference.ParameterGroup.Id)
					continue;

				if (this.Object.Reference.ParameterGroup.SupportsConfigurationSettings)
					links[groupId] = await this.Object.Reference.ConfigurationSettings.ToLoadSettingsFilterAsync(parameterGroup, null, token).ConfigureAwait(false);
				else if (parameterGroup?.Configurator != null)
					links[groupId] = await parameterGroup.Configurator.GetDefaultConfigurationSettings().ToLoadSettingsFilterAsync(parameterGroup, null, token).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Collects filters in this order: the configuration filter, custom criteria filters, the
		/// loader's filter, then the group and reference access filters. It merges them with
		/// BuildFilter and stamps the result with the configuration filter's structure type,
		/// activity date and instance flag.
		/// </summary>
		protected virtual LoadSettingsFilter GetFilter(LoadSettings loadSettings)
		{
			var filters = new List<LoadSettingsFilter>(3);

			// The reference's own flag is set to the requested value during the conversions below
			// and restored before returning.
			var initialUseConfigurationSettingsValue = this.Object.Reference.LoadSettings.UseConfigurationSettings;
			var useConfigurationSettings = loadSettings.UseConfigurationSettings;
			this.Object.Reference.LoadSettings.UseConfigurationSettings = useConfigurationSettings;

			// A slave reference is treated as supporting configuration settings even when its
			// parameter group does not.
			var supportsConfigurationSettings =
				this.Object.Reference.ParameterGroup.SupportsConfigurationSettings ||
				this.Object.Reference.IsSlave;

			var structureTypeId = 0;
			DateTime? activityDate = null;
			var useInstanceConfigurationTerms = false;

			// Configuration terms are added only when the loader's filter does not already carry
			// its own ConfigurationSettingsTerms.
			if (this.Filter?.ConfigurationSettingsTerms == null &&
				supportsConfigurationSettings &&
				this.Object.Reference.ConfigurationSettings != null
				&& useConfigurationSettings)
			{
				var toAdd = this.Object.Reference.ConfigurationSettings.ToLoadSettingsFilter(
					this.Object.Reference.ParameterGroup,
					this.Object.Reference.LinkInfo?.LinkGroup ?? this.Object.Reference.ConfigurationSettingsLinkGroup);

				// The converted filter is kept only if it carries configuration terms or a
				// revisions group, and only then are its structure type, date and instance flag
				// recorded.
				if (toAdd?.ConfigurationSettingsTerms != null || toAdd?.SelectRevisionsTermGroup != null)
				{
					structureTypeId = toAdd.StructureTypeId;
					activityDate = toAdd.ActivityDate;
					useInstanceConfigurationTerms = toAdd.UseInstanceConfigurationTerms;

					filters.Add(toAdd);
				}

				// Custom criteria filters are added whether or not the converted filter above was
				// kept.
				var configurationSettingsFilters = this.Object.Reference.ConfigurationSettings.ToLoadSettingsCustomCriteriaFilters(
					this.Object.Reference.ParameterGroup,
					this.Object.Reference.LinkInfo?.LinkGroup ?? this.Object.Reference.ConfigurationSettingsLinkGroup);

				if (configurationSettingsFilters.Count > 0)
					filters.AddRange(configurationSettingsFilters);
			}

			var settingsFilter = this.Filter;
			if (settingsFilter != null)
				filters.Add(settingsFilter);

			// Access filters apply only to connections that are neither system nor administrator:
			// first the parameter group's, then the reference's.
			if (!Object.Reference.Connection.IsSystem && !Object.Reference.Connection.IsAdministrator)
			{
				this.AddFilter(filters, Object.Reference.ParameterGroup.GetAccessFilter());
				this.AddFilter(filters, Object.Reference.GetAccessFilterInternal(false));
			}

			var filter = BuildFilter(filters, settingsFilter, useConfigurationSettings);

			// These values replace whatever BuildFilter produced, so when no configuration filter
			// was kept the result gets 0, null and false.
			if (filter != null)
			{
				filter.StructureTypeId = structureTypeId;
				filter.UseInstanceConfigurationTerms = useInstanceConfigurationTerms;
				filter.ActivityDate = activityDate;
			}

			this.Object.Reference.LoadSettings.UseConfigurationSettings = initialUseConfigurationSettingsValue;

			return filter;
		}

		/// <summary>
		/// Same sequence as GetFilter, with the configuration conversion and the group access
		/// filter awaited.
		/// </summary>
		protected virtual async ValueTask<LoadSettingsFilter> GetFilterAsync(LoadSettings loadSettings, CancellationToken token)
		{
			var filters = new List<LoadSettingsFilter>(3);

			var initialUseConfigurationSettingsValue = this.Object.Reference.LoadSettings.UseConfigurationSettings;
			var useConfigurationSettings = loadSettings.UseConfigurationSettings;
			this.Object.Reference.LoadSettings.UseConfigurationSettings = useConfigurationSettings;

			var supportsConfigurationSettings =
				this.Object.Reference.ParameterGroup.SupportsConfigurationSettings ||
				this.Object.Reference.IsSlave;

			var structureTypeId = 0;
			DateTime? activityDate = null;
			var useInstanceConfigurationTerms = false;

			if (this.Filter?.ConfigurationSettingsTerms == null &&
				supportsConfigurationSettings &&
				this.Object.Reference.ConfigurationSettings != null
				&& useConfigurationSettings)
			{
				// Passes ConfigurationSettingsLinkGroup as a fallback when the reference has no
				// link group.
				var toAdd = await this.Object.Reference.ConfigurationSettings.ToLoadSettingsFilterAsync(
					this.Object.Reference.ParameterGroup, 
					this.Object.Reference.LinkInfo?.LinkGroup ?? this.Object.Reference.ConfigurationSettingsLinkGroup,
					token).ConfigureAwait(false);

				if (toAdd?.ConfigurationSettingsTerms != null || toAdd?.SelectRevisionsTermGroup != null)
				{
					structureTypeId = toAdd.StructureTypeId;
					activityDate = toAdd.ActivityDate;
					useInstanceConfigurationTerms = toAdd.UseInstanceConfigurationTerms;

					filters.Add(toAdd);
				}

				var configurationSettingsFilters = this.Object.Reference.ConfigurationSettings.ToLoadSettingsCustomCriteriaFilters(
					this.Object.Reference.ParameterGroup, 
					this.Object.Reference.LinkInfo?.LinkGroup ?? this.Object.Reference.ConfigurationSettingsLinkGroup);

				if (configurationSettingsFilters.Count > 0)
					filters.AddRange(configurationSettingsFilters);
			}

			var settingsFilter = this.Filter;
			if (settingsFilter != null)
				filters.Add(settingsFilter);

			if (!Object.Reference.Connection.IsSystem && !Object.Reference.Connection.IsAdministrator)
			{
				this.AddFilter(filters, await Object.Reference.ParameterGroup.GetAccessFilterAsync(token).ConfigureAwait(false));
				this.AddFilter(filters, Object.Reference.GetAccessFilterInternal(false));
			}

			var filter = BuildFilter(filters, settingsFilter, useConfigurationSettings);

			if (filter != null)
			{
				filter.StructureTypeId = structureTypeId;
				filter.UseInstanceConfigurationTerms = useInstanceConfigurationTerms;
				filter.ActivityDate = activityDate;
			}

			this.Object.Reference.LoadSettings.UseConfigurationSettings = initialUseConfigurationSettingsValue;

			return filter;
		}

		/// <summary>
		/// Merges the collected filters into one and returns null when the merged filter has
		/// neither term items nor a revisions group after PrepareFilter.
		/// </summary>
		public static LoadSettingsFilter BuildFilter(List<LoadSettingsFilter> filters, LoadSettingsFilter filter, Boolean useConfigurationSettings)
		{
			LoadSettingsFilter result;

			// No filters gives null and one filter other than the loader's own is used as is;
			// otherwise the filters are wrapped in a new And group.
			switch (filters.Count)
			{
				case 0:
					result = null;
					break;
				// When the only filter is the loader's own, it falls to the default branch and is
				// wrapped in a new And group, so PrepareFilter changes the wrapper and not the
				// loader's filter.
				case 1 when filters[0] != filter:
					result = filters[0];
					break;
				default:
					result = new LoadSettingsFilter
					{
						Terms = new TermGroup(TermGroupItemType.Default) { Operator = LogicalOperator.AND },
					};

					// Only filters with at least one term item contribute, each nested whole as
					// one item of the And group.
					result.Terms.Items = filters.Where(f => f.Terms?.Items != null && f.Terms.Items.Count > 0)
						.Select(f => (TermGroupItem)f.Terms)
						.ToList();

					// For configuration terms, revisions group and values table, the first filter
					// with a non-null value supplies it.
					result.ConfigurationSettingsTerms =
						filters.FirstOrDefault(f => f.ConfigurationSettingsTerms != null)?.ConfigurationSettingsTerms;

					result.SelectRevisionsTermGroup = filters.Where(f => f.SelectRevisionsTermGroup != null)
						.Select(f => f.SelectRevisionsTermGroup)
						.FirstOrDefault();

					result.ValuesTable =
						filters.FirstOrDefault(f => f.ValuesTable != null)?.ValuesTable;

					// Unlike the fields above, this takes the first filter's value as it is,
					// including null.
					result.ApplicabilitySettingsData = filters.Select(f => f.ApplicabilitySettingsData)
						.FirstOrDefault();

					// The source group and objects come only from the loader's filter, never from
					// configuration or access filters.
					if (filter != null)
					{
						result.SourceGroupId = filter.SourceGroupId;
						result.SourceObjects = filter.SourceObjects;
					}

					// A filter has search rules if its top group has them, or if it is an OR group
					// with a subgroup that has them. Two such filters throw, and exactly one has
					// its top-level rules moved to the result.
					var filtersWithSearchRules = filters.Where(x => x.Terms != null
						&& (!x.Terms.SearchRules.IsNullOrEmpty()
							|| (x.Terms.Operator == LogicalOperator.OR
								&& x.Terms.GetTermGroups().Any(a => !a.SearchRules.IsNullOrEmpty()))))
						.ToList();

					var filtersWithSearchRulesCount = filtersWithSearchRules.Count;
					if (filtersWithSearchRulesCount > 1)
					{
						throw new InvalidOperationException(Resources.Strings.Messages.MoreThanOneSearchRulesInTermsError);
					}

					if (filtersWithSearchRulesCount == 1)
					{
						result.Terms.SearchRules = filtersWithSearchRules[0].Terms.SearchRules;
					}

					break;
			}

			if (result != null)
			{
				PrepareFilter(result, useConfigurationSettings);
			}

			// Because PrepareFilter has already moved configuration terms into Items, a filter
			// that carried only configuration terms survives here when configuration settings are
			// on.
			if ((result?.Terms?.Items == null || result.Terms.Items.Count == 0) && result?.SelectRevisionsTermGroup == null)
				return null;

			return result;
		}

		/// <summary>
		/// When configuration settings are on, their term items are appended to Terms.Items,
		/// creating the list if needed, and filter.Terms must be non-null. When they are off, the
		/// revisions group is dropped. In either case ConfigurationSettingsTerms is cleared
		/// afterwards.
		/// </summary>
		public static void PrepareFilter(LoadSettingsFilter filter, Boolean useConfigurationSettings)
		{
			if (useConfigurationSettings && filter.ConfigurationSettingsTerms != null)
			{
				foreach (var item in filter.ConfigurationSettingsTerms.Items)
				{
					var terms = filter.Terms;
					(terms.Items ?? (terms.Items = new List<TermGroupItem>())).Add(item);
				}
			}
			else if (!useConfigurationSettings)
				filter.SelectRevisionsTermGroup = null;

			filter.ConfigurationSettingsTerms = null;
		}

		/// <summary>
		/// Validates the filter against a macro context before converting it: the reference's
		/// parameter group for a root object, otherwise the object itself. A null filter or
		/// conversion result adds nothing.
		/// </summary>
		protected void AddFilter(List<LoadSettingsFilter> filters, Model.Search.Filter filter)
		{
			if (filter == null)
				return;

			var context = this.Object.IsRoot ? new MacroContext(this.Object.Reference.ParameterGroup) : new MacroContext(this.Object);

			filter.Validate(context);

			var loadFilter = filter.ToLoadSettingsFilter(context);
			if (loadFilter != null)
				filters.Add(loadFilter);
		}

		public virtual void Clear()
		{
			this.State = LoadState.NotLoaded;
		}

		/// <summary>
		/// Subclasses call this to reset an object's links; the base version does only that.
		/// </summary>
		protected virtual void ClearObject(ReferenceObject ro)
		{
			ro.ResetLinks();
		}

		/// <summary>
		/// Subclasses supply loading, counting and storage. Each loading and counting operation has
		/// a sync form and an async form that take the same count, offset and load settings.
		/// </summary>
		public abstract int CountLoaded { get; }
		public abstract void LoadNext(LoadSettings loadSettings, int count, int offset = 0);
		public abstract ValueTask LoadNextAsync(LoadSettings loadSettings, int count, int offset = 0, CancellationToken token = default);
		public abstract void LoadChunk(Action<ChunkObjectsArgs> onPartLoaded, LoadSettings loadSettings, int count, int offset = 0);
		public abstract IAsyncEnumerable<ChunkObjectsArgs> LoadChunkAsync(LoadSettings loadSettings, int count, int offset = 0, CancellationToken token = default);
		public abstract int GetCount(LoadSettings loadSettings);
		public abstract ValueTask<int> GetCountAsync(LoadSettings loadSettings, CancellationToken token = default);
		public abstract List<ReferenceObject> RecursiveLoad(int maxCount, LoadSettings loadSettings);
		public abstract ValueTask<List<ReferenceObject>> RecursiveLoadAsync(int maxCount, LoadSettings loadSettings, CancellationToken token = default);
		public abstract Boolean Contains(ReferenceObject item);
		public abstract void CopyTo(ObjectLoaderBase target);
		public abstract void CopyTo(Array array, Int32 arrayIndex);
		public abstract void Replace(ReferenceObject oldObject, ReferenceObject newObject);
		public abstract ReferenceObject GetObject(Int32 index);
		public abstract Int32 IndexOf(ReferenceObject item);
		public abstract void AddObject(ReferenceObject @object);
		public abstract Boolean RemoveObject(ReferenceObject @object);
		public abstract List<ReferenceObject> GetObjects(Boolean notNull = false);
		public abstract void SetObjects(List<ReferenceObject> objects);
	}
}

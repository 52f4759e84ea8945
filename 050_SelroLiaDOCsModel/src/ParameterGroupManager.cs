/*
 * Sorts the groups related to a main parameter group into one-to-one and one-to-many tables, the
 * link kinds and swapped links, and exposes each kind as a collection or an async stream.
 * Initialize filters the given groups into the private relation list and then rebuilds the
 * one-to-one parameter set from the main group and its one-to-one tables. AddSlaveGroup and
 * RemoveSlaveGroup keep that list and parameter set in step and then call the RefreshRelations
 * hook. The synchronous selectors read relation flags directly, while the async ones await the
 * slave-group lookups. Recursive helpers walk nested one-to-many tables to collect groups, fill
 * load settings or find a table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.Signatures;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model
{
	public abstract class ParameterGroupManager : GuidDomainObject
	{
		/// <summary>
		/// The group whose relations are managed; derived types supply it, and almost every member
		/// reads its Connection.
		/// </summary>
		internal abstract ParameterGroup MainGroup { get; }

		/// <summary>
		/// Filtered relations of MainGroup; stays null until Initialize runs, so every member that
		/// reads it needs Initialize first.
		/// </summary>
		private ParameterGroupCollection _relations;
		/// <summary>
		/// Lazily built by GetSwappedLinks on its first call and reused on later calls.
		/// </summary>
		private ParameterGroupCollection _swappedRelations;
		/// <summary>
		/// Cache behind RequiredParameters; each RefreshOneToOneParameters overload sets it back to
		/// null so the next read recomputes it.
		/// </summary>
		private ReadOnlyCollection<SelroLia.DOCs.Model.Structure.ParameterInfo> _requiredParameters;

		#region Constructor

		/// <summary>
		/// Leaves the relations unset; the creator must call one of the Initialize overloads before
		/// using the manager.
		/// </summary>
		internal ParameterGroupManager()
		{
		}

		/// <summary>
		/// Initialize reads MainGroup, so a derived type's MainGroup must already return its group
		/// when this base constructor runs.
		/// </summary>
		internal ParameterGroupManager(IEnumerable<ParameterGroup> groups)
		{
			Initialize(groups);
		}

		#endregion

		/// <summary>
		/// The manager reports no identity of its own: an empty Guid and an Id of zero.
		/// </summary>
		public override Guid Guid => Guid.Empty;

		public override Int32 Id => 0;

        public ParameterInfoCollection OneToOneParameters { get; private set; }

        /// <summary>
        /// Computed once from OneToOneParameters and cached until the one-to-one parameters are
        /// refreshed.
        /// </summary>
        public ReadOnlyCollection<ParameterInfo> RequiredParameters => _requiredParameters ?? (_requiredParameters = GetRequiredParameters().AsReadOnly());

        #region Events

        /// <summary>
        /// Null when MainGroup has no event handlers object.
        /// </summary>
        public EventCollection Events => MainGroup.EventHandlers?.Events;

        public abstract List<ParameterGroupEventHandler> GetEventHandlers(ParameterGroupEvent @event = null);

        #endregion

        #region ParameterLinks And ParameterTables

        /// <summary>
        /// Each of these properties builds a new collection over a fresh filter of the relations on
        /// every access, so a caller that reads one repeatedly should keep the result.
        /// </summary>
        public ParameterGroupCollection OneToOneTables => new ParameterGroupCollection(MainGroup.Connection, GetToOneTables());

        public ParameterGroupCollection OneToOneLinks => new ParameterGroupCollection(MainGroup.Connection, GetToOneLinks());

        public ParameterGroupCollection OneToOneLinksToComplexHierarchy => new ParameterGroupCollection(MainGroup.Connection, GetLinksToOneToComplexHierarchy());

        public ParameterGroupCollection OneToManyTables => new ParameterGroupCollection(MainGroup.Connection, GetToManyTables());

        public ParameterGroupCollection OneToManyLinks => new ParameterGroupCollection(MainGroup.Connection, GetToManyLinks());

        public ParameterGroupCollection OneToManyLinksToComplexHierarchy => new ParameterGroupCollection(MainGroup.Connection, GetLinksToManyToComplexHierarchy());

        public ParameterGroupCollection AnyReferenceLinks => new ParameterGroupCollection(MainGroup.Connection, GetAnyReferenceLinks());

        public ParameterGroupCollection SearchQueryLinks => new ParameterGroupCollection(MainGroup.Connection, GetSearchQueryLinks());

        /// <summary>
        /// The async getters stream relations through the awaited predicates below and let
        /// ParameterGroupCollection.CreateAsync gather them with the same token.
        /// </summary>
        public ValueTask<ParameterGroupCollection> GetOneToOneLinksAsync(CancellationToken token = default)
        {
            return ParameterGroupCollection.CreateAsync(MainGroup.Connection, GetToOneLinksAsync(token), token);
        }

        public ValueTask<ParameterGroupCollection> GetOneToOneLinksToComplexHierarchyAsync(CancellationToken token = default)
        {
            return ParameterGroupCollection.CreateAsync(MainGroup.Connection, GetLinksToOneToComplexHierarchyAsync(token), token);
        }

        public ValueTask<ParameterGroupCollection> GetOneToManyLinksAsync(CancellationToken token = default)
        {
            return ParameterGroupCollection.CreateAsync(MainGroup.Connection, GetToManyLinksAsync(token), token);
        }

        public ValueTask<ParameterGroupCollection> GetOneToManyLinksToComplexHierarchyAsync(CancellationToken token = default)
        {
            return ParameterGroupCollection.CreateAsync(MainGroup.Connection, GetLinksToManyToComplexHierarchyAsync(token), token);
        }

        public ValueTask<ParameterGroupCollection> GetSearchQueryLinksAsync(CancellationToken token = default)
        {
            return ParameterGroupCollection.CreateAsync(MainGroup.Connection, GetSearchQueryLinksInternalAsync(token), token);
        }

        public ParameterGroupCollection GetRelations() => _relations;

        /// <summary>
        /// Searches only the direct relations, not groups inside nested one-to-many tables.
        /// </summary>
        public ParameterGroup FindRelation(int groupId) => _relations.Find(groupId);

        public ParameterGroup FindRelation(Guid groupGuid) => _relations.Find(groupGuid);

		/// <summary>
		/// Keeps the four link kinds (to-one, to-many, any-reference and search-query) and no
		/// tables.
		/// </summary>
		public ParameterGroupCollection GetLinks()
		{
			var groups = _relations.Where(g => IsToOneLinkInternal(g) || IsToManyLinkInternal(g) || IsAnyReferenceLinkInternal(g) || IsSearchQueryLinkInternal(g));

			return new ParameterGroupCollection(MainGroup.Connection, groups);
		}

		public ValueTask<ParameterGroupCollection> GetLinksAsync(CancellationToken token = default)
		{
			// The or-chain stops at the first true test, so later awaited slave-group lookups are
			// skipped; the any-reference test has no async form and runs synchronously.
			IAsyncEnumerable<ParameterGroup> groups = _relations.WhereAsync(async (g, t) => await IsToOneLinkInternalAsync(g, t).ConfigureAwait(false)
			                                                                                || await IsToManyLinkInternalAsync(g, t).ConfigureAwait(false)
			                                                                                || IsAnyReferenceLinkInternal(g)
			                                                                                || await IsSearchQueryLinkInternalAsync(g, t).ConfigureAwait(false),
			                                              token);

			return ParameterGroupCollection.CreateAsync(MainGroup.Connection, groups, token);
		}

		/// <summary>
		/// Any relation flagged as a corrupted link, whatever its kind.
		/// </summary>
		public ParameterGroupCollection GetCorruptedLinks() => new ParameterGroupCollection(MainGroup.Connection, _relations.Where(g => g.IsCorruptedLink));

        public List<ParameterInfo> GetRequiredParameters()
        {
            var requiredParameters = new List<ParameterInfo>();

            foreach (var parameter in OneToOneParameters)
            {
                // Parameters that deny any change are never listed as required, even when marked
                // required.
                if (parameter.EditType == ParameterEditType.AnyChangeDenied)
                    continue;

                // Only a value that is exactly true counts.
                if (parameter.IsRequired == true)
                    requiredParameters.Add(parameter);
            }

            return requiredParameters;
        }

        public ParameterGroupCollection GetOneToOneRelations()
		{
			var groups = _relations.Where(g => IsToOneTableInternal(g) || IsToOneLinkInternal(g));

			return new ParameterGroupCollection(MainGroup.Connection, groups);
		}

		public ValueTask<ParameterGroupCollection> GetOneToOneRelationsAsync(CancellationToken token = default)
		{
			// The table test runs first without awaiting, so a one-to-one table never triggers the
			// async reference lookup.
			IAsyncEnumerable<ParameterGroup> groups = _relations.WhereAsync(async (g, t) => IsToOneTableInternal(g) ||
			                                                                                await IsToOneLinkInternalAsync(g, t).ConfigureAwait(false),
			                                                                token);

			return ParameterGroupCollection.CreateAsync(MainGroup.Connection, groups, token);
		}

		public ParameterGroupCollection GetOneToManyRelations() => GetOneToManyRelations(false);

		/// <summary>
		/// Search-query links are always included; any-reference links only when asked for.
		/// GetOneToManyRelationsInternal returns a smaller set with neither.
		/// </summary>
		public ParameterGroupCollection GetOneToManyRelations(Boolean includeAnyReferenceLinks)
        {
			var groups = includeAnyReferenceLinks ? 
				_relations.Where(g => IsToManyTableInternal(g) || IsToManyLinkInternal(g) || IsSearchQueryLinkInternal(g) || IsAnyReferenceLinkInternal(g)) : 
				_relations.Where(g => IsToManyTableInternal(g) || IsToManyLinkInternal(g) || IsSearchQueryLinkInternal(g));

			return new ParameterGroupCollection(MainGroup.Connection, groups);
		}

		public ValueTask<ParameterGroupCollection> GetOneToManyRelationsAsync(CancellationToken token = default) => GetOneToManyRelationsAsync(false, token);

		public ValueTask<ParameterGroupCollection> GetOneToManyRelationsAsync(Boolean includeAnyReferenceLinks, CancellationToken token = default)
		{
			IAsyncEnumerable<ParameterGroup> groups = includeAnyReferenceLinks
				? _relations.WhereAsync(async (g, t) => IsToManyTableInternal(g)
				                                        || await IsToManyLinkInternalAsync(g, t).ConfigureAwait(false)
				                                        || await IsSearchQueryLinkInternalAsync(g, t).ConfigureAwait(false)
				                                        || IsAnyReferenceLinkInternal(g),
				              token)
				: _relations.WhereAsync(async (g, t) => IsToManyTableInternal(g)
				                                        || await IsToManyLinkInternalAsync(g, t).ConfigureAwait(false)
				                                        || await IsSearchQueryLinkInternalAsync(g, t).ConfigureAwait(false),
				                        token);

			return ParameterGroupCollection.CreateAsync(MainGroup.Connection, groups, token);
		}

		public ParameterGroupCollection GetAllGroups()
		{
			// MainGroup goes in first, so it is present in the result before any relation is
			// added.
			var result = new ParameterGroupCollection.CreationHelper();
			result.Add(MainGroup);
			GetAllGroups(result);

			return new ParameterGroupCollection(MainGroup.Connection, result);
		}

		/// <summary>
		/// Adds direct relations not yet present by Id, then asks each one-to-many table to add its
		/// own groups to the same result, so nested tables are reached depth-first.
		/// </summary>
		private void GetAllGroups(ParameterGroupCollection.CreationHelper result)
		{
			foreach (var relation in GetRelations())
			{
				// Skips an Id already added, which stops a group reached twice from being added
				// again.
				if (result.ContainsKey(relation.Id))
					continue;

				result.Add(relation);
			}

			foreach (var relation in GetToManyTables())
			{
				relation.GetAllGroups(result);
			}
		}

		public ParameterGroupCollection GetSwappedLinks()
		{
			return _swappedRelations ?? (_swappedRelations = GetSwappedLinksCore());
		}

		/// <summary>
		/// Returns the connection's shared empty collection when there are no relations or no
		/// swapped links result, so no new empty collection is built.
		/// </summary>
		private ParameterGroupCollection GetSwappedLinksCore()
		{
			if (_relations.Count == 0)
			{
				return MainGroup.Connection.Data.EmptyParameterGroupCollection;
			}

			var swappedLinks = new ParameterGroupCollection.CreationHelper();
			// Keeps only links whose master group Id equals their slave group Id and that are
			// visible anywhere, e.g. a link with MasterGroup.Id 7 and SlaveGroupId 7; each is
			// mapped to its swapped form and null results are dropped.
			swappedLinks.AddRange(_relations
					.Where(g => g.MasterGroup.Id == g.SlaveGroupId && g.LinkVisibility == LinkVisibility.Anywhere)
					.Select(g => g.GetSwappedLink())
					.Where(g => g != null));

			if (swappedLinks.Count == 0)
			{
				return MainGroup.Connection.Data.EmptyParameterGroupCollection;
			}

			return new ParameterGroupCollection(MainGroup.Connection, swappedLinks);
		}

		public ParameterGroup FindSwappedLink(Int32 groupId)
		{
			return GetSwappedLinks().Find(groupId);
		}

		public ParameterGroup FindSwappedLink(Guid groupGuid)
		{
			return GetSwappedLinks().Find(groupGuid);
		}

		/// <summary>
		/// Both filter the cached swapped links by the link flag, so they reflect the set built on
		/// the first GetSwappedLinks call.
		/// </summary>
		public ParameterGroupCollection GetSwappedToOneLinks() => new ParameterGroupCollection(MainGroup.Connection, GetSwappedToOneLinksInternal());

        public ParameterGroupCollection GetSwappedToManyLinks() => new ParameterGroupCollection(MainGroup.Connection, GetSwappedToManyLinksInternal());

        #endregion

        /// <summary>
        /// A group just made by a builder has no relations yet.
        /// </summary>
        internal void Initialize() => Initialize(Enumerable.Empty<ParameterGroup>());

        /// <summary>
        /// Order matters: the relations are set before RefreshOneToOneParameters, because building
        /// the one-to-one parameters reads the one-to-one tables among them.
        /// </summary>
        internal void Initialize(IEnumerable<ParameterGroup> groups)
        {
            // A link group or a one-to-one table gets no relations of its own and shares the
            // connection's empty collection.
            if (MainGroup.IsLinkGroup || MainGroup.IsTableOneToOne)
            {
                _relations = MainGroup.Connection.Data.EmptyParameterGroupCollection;
            }
            else
            {
                // Keeps one-to-one tables, link groups, common one-to-one tables and one-to-many
                // tables other than the main group itself; other groups are dropped.
                groups = groups.Where(g => g.IsTableOneToOne || g.IsLinkGroup || (g.IsTableOneToMany && g != MainGroup) || g.IsCommonTableOneToOne);
				_relations = new ParameterGroupCollection(MainGroup.Connection, groups);
			}

			RefreshOneToOneParameters();
        }

        #region Relations

        /// <summary>
        /// Common one-to-one tables count as one-to-one tables here, so they take part wherever
        /// one-to-one tables are used, including the one-to-one parameters.
        /// </summary>
        private static Boolean IsToOneTableInternal(ParameterGroup group)
        {
            return group.IsTableOneToOne || group.IsCommonTableOneToOne;
        }

        /// <summary>
        /// A to-one link counts only when its slave group is a reference group; the
        /// complex-hierarchy test below asks instead whether the slave group is a hierarchy table.
        /// </summary>
        private static Boolean IsToOneLinkInternal(ParameterGroup group)
        {
            return group.IsLinkToOne && group.IsReferenceSlaveGroup;
        }

        private static Boolean IsLinkToOneToComplexHierarchyInternal(ParameterGroup group)
        {
            // A missing slave group gives false rather than an exception.
            return group.IsLinkToOne && (group.SlaveGroup?.IsHierarchyTable ?? false);
        }

        /// <summary>
        /// Not static because it excludes MainGroup, so a one-to-many main group is never its own
        /// relation.
        /// </summary>
        private Boolean IsToManyTableInternal(ParameterGroup group)
        {
            return group.IsTableOneToMany && group != MainGroup;
        }

        private static Boolean IsToManyLinkInternal(ParameterGroup group)
        {
            return group.IsLinkToMany && group.IsReferenceSlaveGroup;
        }

        private static Boolean IsLinkToManyToComplexHierarchyInternal(ParameterGroup group)
        {
            return group.IsLinkToMany && (group.SlaveGroup?.IsHierarchyTable ?? false);
        }

        private static Boolean IsAnyReferenceLinkInternal(ParameterGroup group)
        {
            return group.IsAnyReferenceLink;
        }

        private static Boolean IsSearchQueryLinkInternal(ParameterGroup group)
        {
            return group.IsSearchQueryLink && group.IsReferenceSlaveGroup;
        }

        /// <summary>
        /// The async tests check the cheap flag first; the &amp;&amp; short-circuit means the
        /// slave-group lookup is awaited only for groups of that link kind.
        /// </summary>
        private static async ValueTask<Boolean> IsToOneLinkInternalAsync(ParameterGroup group, CancellationToken token = default)
		{
			return group.IsLinkToOne && await group.GetIsReferenceSlaveGroupAsync(token).ConfigureAwait(false);
		}

		private static async ValueTask<Boolean> IsLinkToOneToComplexHierarchyInternalAsync(ParameterGroup group, CancellationToken token = default)
		{
			return group.IsLinkToOne && ((await group.GetSlaveGroupAsync(token).ConfigureAwait(false))?.IsHierarchyTable ?? false);
		}

		private static async ValueTask<Boolean> IsToManyLinkInternalAsync(ParameterGroup group, CancellationToken token = default)
		{
			return group.IsLinkToMany && await group.GetIsReferenceSlaveGroupAsync(token).ConfigureAwait(false);
		}

		private static async ValueTask<Boolean> IsLinkToManyToComplexHierarchyInternalAsync(ParameterGroup group, CancellationToken token = default)
		{
			return group.IsLinkToMany && ((await group.GetSlaveGroupAsync(token).ConfigureAwait(false))?.IsHierarchyTable ?? false);
		}

		private static async ValueTask<Boolean> IsSearchQueryLinkInternalAsync(ParameterGroup group, CancellationToken token = default)
		{
			return group.IsSearchQueryLink && await group.GetIsReferenceSlaveGroupAsync(token).ConfigureAwait(false);
		}

		#endregion

		#region ParameterLinksAndTables

		internal IEnumerable<ParameterGroup> GetToOneTables()
        {
            return _relations.Where(IsToOneTableInternal);
        }

        internal IEnumerable<ParameterGroup> GetToOneLinks()
        {
            return _relations.Where(IsToOneLinkInternal);
        }

        internal IEnumerable<ParameterGroup> GetLinksToOneToComplexHierarchy()
        {
            return _relations.Where(IsLinkToOneToComplexHierarchyInternal);
        }

        internal IEnumerable<ParameterGroup> GetToManyTables()
        {
            return _relations.Where(IsToManyTableInternal);
        }

        internal IEnumerable<ParameterGroup> GetToManyLinks()
        {
            return _relations.Where(IsToManyLinkInternal);
        }

        internal IEnumerable<ParameterGroup> GetLinksToManyToComplexHierarchy()
        {
            return _relations.Where(IsLinkToManyToComplexHierarchyInternal);
        }

        internal IEnumerable<ParameterGroup> GetAnyReferenceLinks()
        {
            return _relations.Where(IsAnyReferenceLinkInternal);
        }

        internal IEnumerable<ParameterGroup> GetSearchQueryLinks()
        {
            return _relations.Where(IsSearchQueryLinkInternal);
        }

        /// <summary>
        /// Unlike GetOneToManyRelations, this leaves out search-query and any-reference links.
        /// </summary>
        internal IEnumerable<ParameterGroup> GetOneToManyRelationsInternal()
        {
            return _relations.Where(g => IsToManyTableInternal(g) || IsToManyLinkInternal(g));
        }

        internal IEnumerable<ParameterGroup> GetSwappedToOneLinksInternal()
        {
            return GetSwappedLinks().Where(g => g.IsLinkToOne);
        }

        internal IEnumerable<ParameterGroup> GetSwappedToManyLinksInternal()
        {
            return GetSwappedLinks().Where(g => g.IsLinkToMany);
        }

        internal IAsyncEnumerable<ParameterGroup> GetToOneLinksAsync(CancellationToken token = default)
		{
			return _relations.WhereAsync(IsToOneLinkInternalAsync, token);
		}

		internal IAsyncEnumerable<ParameterGroup> GetLinksToOneToComplexHierarchyAsync(CancellationToken token = default)
		{
			return _relations.WhereAsync(IsLinkToOneToComplexHierarchyInternalAsync, token);
		}

		internal IAsyncEnumerable<ParameterGroup> GetToManyLinksAsync(CancellationToken token = default)
		{
			return _relations.WhereAsync(IsToManyLinkInternalAsync, token);
		}

		internal IAsyncEnumerable<ParameterGroup> GetLinksToManyToComplexHierarchyAsync(CancellationToken token = default)
		{
			return _relations.WhereAsync(IsLinkToManyToComplexHierarchyInternalAsync, token);
		}

		internal IAsyncEnumerable<ParameterGroup> GetOneToManyRelationsInternalAsync(CancellationToken token = default)
		{
			return _relations.WhereAsync(async (g, t) => IsToManyTableInternal(g) || await IsToManyLinkInternalAsync(g, t).ConfigureAwait(false), token);
		}

		internal IAsyncEnumerable<ParameterGroup> GetSearchQueryLinksInternalAsync(CancellationToken token = default)
		{
			return _relations.WhereAsync(IsSearchQueryLinkInternalAsync, token);
		}

		#endregion

		/// <summary>
		/// Builds a fresh parameter collection from CreateOneToOneParameters and drops the cached
		/// required parameters.
		/// </summary>
		internal void RefreshOneToOneParameters()
        {
            var parameters = CreateOneToOneParameters();

            OneToOneParameters = new ParameterInfoCollection(MainGroup.Connection, parameters);

            _requiredParameters = null;
        }

        /// <summary>
        /// Takes a ready collection as is and clears the required-parameter cache so it is
        /// recomputed from it.
        /// </summary>
        internal void RefreshOneToOneParameters(ParameterInfoCollection parameters)
        {
            OneToOneParameters = parameters;
            _requiredParameters = null;
        }

        /// <summary>
        /// Collects the main group's parameters, then those of each one-to-one and common
        /// one-to-one table, in one Int32-keyed set; derived types may override the rule.
        /// </summary>
        protected virtual IDictionary<Int32, ParameterInfo> CreateOneToOneParameters()
        {
            var parameters = new ParameterInfoCollection.CreationHelper();

            parameters.AddRange(MainGroup.Parameters);

            foreach (var group in GetToOneTables())
            {
                parameters.AddRange(group.Parameters);
            }

            return parameters;
        }

        internal void AddSlaveGroup(ParameterGroup group)
        {
            // Search-query links and common one-to-one tables are added here too, as Initialize
            // keeps them; any group is still passed to RefreshRelations.
            if (group.IsTableOneToOne || group.IsTableOneToMany ||
                group.IsLinkToOne || group.IsLinkToMany || group.IsAnyReferenceLink ||
                group.IsSearchQueryLink || group.IsCommonTableOneToOne)
            {
                _relations.Add(group);
            }

            // Only these kinds change the one-to-one parameter set, so other additions skip the
            // rebuild.
            if (group.IsTableOneToOne || group.IsLinkToOne || group.IsCommonTableOneToOne)
            {
                RefreshOneToOneParameters();
            }

            // Called for every group, whether or not it was added to the relations.
            RefreshRelations();
        }

        internal void RemoveSlaveGroup(ParameterGroup group)
        {
            _relations.Remove(group);

            // Removing a one-to-one table or a to-one link rebuilds the one-to-one parameters from
            // the remaining relations.
            if (group.IsTableOneToOne || group.IsLinkToOne)
            {
                RefreshOneToOneParameters();
            }

            RefreshRelations();
        }

        /// <summary>
        /// Hook for derived types after a slave group is added or removed; does nothing here.
        /// </summary>
        protected virtual void RefreshRelations()
        {
        }

        /// <summary>
        /// Adds to-one links, then to-many links, then to-many tables to the settings; a null
        /// context copies every relation, otherwise groups the context skips are left out.
        /// </summary>
        internal void FillLoadSettings(LoadSettings settings, CopyReferenceObjectsContext context)
        {
            var oneToOneLinks = GetToOneLinks();

            foreach (var group in oneToOneLinks)
            {
                if (context == null || !context.SkipCopy(group))
                {
                    settings.AddRelation(group);
                }
            }

            var oneToManyLinks = GetToManyLinks();

            foreach (var group in oneToManyLinks)
            {
                if (context == null || !context.SkipCopy(group))
                {
                    settings.AddRelation(group);
                }
            }

            var oneToManyTables = GetToManyTables();

            foreach (var group in oneToManyTables)
            {
                if (context == null || !context.SkipCopy(group))
                {
                    // A to-many table loads all its parameters and then fills its own nested
                    // relations into the returned relation settings, so the whole table tree is
                    // covered.
                    var relationSettings = settings.AddRelation(group);
                    relationSettings.AddAllParameters();
                    group.FillLoadSettings(relationSettings, context);
                }
            }
        }

        /// <summary>
        /// Looks in the direct relations first; a match that is not a one-to-many table falls
        /// through to a depth-first search of nested tables, the first hit wins, and null means no
        /// table anywhere.
        /// </summary>
        public ParameterGroup FindOneToManyTable(Int32 id)
        {
            var group = _relations.Find(id);
            if (group != null && group.IsTableOneToMany)
            {
                return group;
            }

            foreach (var relation in GetToManyTables())
            {
                group = relation.FindOneToManyTable(id);
                if (group != null)
                {
                    return group;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as the Id overload, keyed by Guid.
        /// </summary>
        public ParameterGroup FindOneToManyTable(Guid guid)
        {
            var group = _relations.Find(guid);
            if (group != null && group.IsTableOneToMany)
            {
                return group;
            }

            foreach (var relation in GetToManyTables())
            {
                group = relation.FindOneToManyTable(guid);
                if (group != null)
                {
                    return group;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as the Id overload, keyed by table name.
        /// </summary>
        public ParameterGroup FindOneToManyTable(String tableName)
        {
            var group = _relations.Find(tableName);
            if (group != null && group.IsTableOneToMany)
            {
                return group;
            }

            foreach (var relation in GetToManyTables())
            {
                group = relation.FindOneToManyTable(tableName);
                if (group != null)
                {
                    return group;
                }
            }

            return null;
        }

		#region ISigningParameters

		/// <summary>
		/// Derived types provide how the signing parameters are read, set and serialized, each in a
		/// synchronous and an async form.
		/// </summary>
		public abstract SigningParametersInfo GetSigningParametersInfo();

		public abstract Task<SigningParametersInfo> GetSigningParametersInfoAsync(CancellationToken token = default);

		public abstract void SetSigningParameters(List<String> signingParameters);

		public abstract Task SetSigningParametersAsync(List<String> signingParameters, CancellationToken token = default);

		internal abstract String GetSigningParametersData();

		internal abstract Task<String> GetSigningParametersDataAsync(CancellationToken token = default);

		#endregion
	}
}

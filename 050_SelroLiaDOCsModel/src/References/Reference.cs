/*
 * Wraps one reference's parameter group and keeps its per-reference state: the object cache, load
 * settings, the optional storage, a lazily made prototype reference and search queries. Public
 * loader methods first turn a Filter into a server-side LoadSettingsFilter, which can be bound to
 * source objects. They then wrap it in a collection whose loader type depends on the group's
 * hierarchy. Refresh re-reads the group description, then resets the cache, settings and dependent
 * references, but only while no cached object is being changed. Deleted objects and their count
 * come from this reference first and then from its prototype reference, with count and offset
 * carried over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.DOCs.Model.References.Search;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using Filter = SelroLia.DOCs.Model.Search.Filter;
using LinkInfo = SelroLia.DOCs.Model.References.Links.LinkInfo;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using ParameterGroupType = SelroLia.DOCs.Model.Structure.ParameterGroupType;

namespace SelroLia.DOCs.Model.References
{
	public partial class Reference : IComparable<Reference>
	{
		/// <summary>
		/// Created on first read of Prototypes, and refreshed along with this reference when it is
		/// not itself in prototype mode.
		/// </summary>
		private Reference _prototypeReference;
		/// <summary>
		/// Created on first use by SearchQueries and refreshed by Refresh.
		/// </summary>
		private SearchQueryReference _filters;
		/// <summary>
		/// Set through the Storage setter, which allows only one non-null storage at a time.
		/// </summary>
		private ReferencesStorage _storage;
		/// <summary>
		/// Takes precedence over both the connection's settings and the master reference's settings
		/// in ConfigurationSettings.
		/// </summary>
		private ConfigurationSettings _specialConfigurationSettings;
		private Filter _accessFilter;
		/// <summary>
		/// Dropped on every Refresh.
		/// </summary>
		private List<OutputDocument> _reports;
		private List<Guid> _classesWithReportGeneratorCommands;

		/// <summary>
		/// ParameterGroup is assigned before the root object and LoadSettings are built. The cache
		/// is set up for complex hierarchy when the group's hierarchy type is Complex.
		/// </summary>
		internal Reference(ParameterGroup referenceGroup)
		{
			if (referenceGroup == null)
            {
				throw new ArgumentNullException(nameof(referenceGroup));
            }

			// Rejects a group whose registered reference type differs from this instance's runtime
			// type.
			ThrowIfIncorrectType(GetType(), referenceGroup);

			ParameterGroup = referenceGroup;
			Root = CreateRootReferenceObject();
			Cache.Initialize(referenceGroup.HierarchyType == ReferenceHierarchyType.Complex);

			LoadSettings = new LoadSettings(ParameterGroup);
		}

		/// <summary>
		/// When masterGroup is null, it is derived from the link group's type. A one-to-many table
		/// uses the link group itself, a Link uses its slave group, and any other type throws. A
		/// hierarchy table is replaced by its reference group before the reference is created.
		/// </summary>
		internal static Reference GetLinkReference(LinkInfo linkInfo, ParameterGroup masterGroup)
		{
			if (linkInfo == null)
				throw new ArgumentNullException(nameof(linkInfo));

			if (masterGroup == null)
			{
				switch (linkInfo.LinkGroup.Type.TypeId)
				{
					case Data.ParameterGroupType.TableOneToMany:
						masterGroup = linkInfo.LinkGroup;
						break;
					case Data.ParameterGroupType.Link:
						masterGroup = linkInfo.LinkGroup.SlaveGroup;
						break;
					default:
						throw new ArgumentException("linkInfo");
				}
			}

			var reference = ReferenceManager.CreateReference(masterGroup.IsHierarchyTable ? masterGroup.ReferenceGroup : masterGroup);
			reference.LinkInfo = linkInfo;

			if (linkInfo.MasterObject != null)
			{
				// Prototype mode is inherited from the master object's reference, but only when
				// the target group supports prototypes or is a one-to-many table.
				if (linkInfo.MasterObject.Reference.PrototypeMode)
				{
					if (masterGroup.SupportsPrototypes || masterGroup.IsTableOneToMany)
						reference.LoadSettings._prototypeMode = true;
				}

				// Partial mode is switched on when the master object has a prototype or was itself
				// loaded partially.
				if (linkInfo.MasterObject.Prototype != null || linkInfo.MasterObject._baseObject.ObjectInfo.Partial)
					reference.LoadSettings._partialMode = true;
			}

			// Version support in the cache follows the link group's SupportsDesktop flag.
			reference.Cache.SupportVersions = linkInfo.LinkGroup.SupportsDesktop;
			return reference;
		}

		/// <summary>
		/// Accepts the type ReferenceManager registered for the group's Guid, and also
		/// ObjectsInstancesReference for groups with IsObjectsInstancesImpl. Anything else throws.
		/// </summary>
		private static void ThrowIfIncorrectType(Type referenceType, ParameterGroup referenceGroup)
		{
			if (referenceType == ReferenceManager.GetReferenceType(referenceGroup.Guid))
				return;

			if (referenceType == typeof(ObjectsInstancesReference) && referenceGroup.IsObjectsInstancesImpl)
				return;

			throw new InvalidOperationException(string.Format(DOCs.Resources.Strings.Messages.ReferenceClassTreeAlreadyRegisteredError,
				referenceType, referenceGroup, ReferenceManager.GetReferenceType(referenceGroup.Guid)));
		}

		#region Requests

		internal ReferenceCache Cache { get; } = new ReferenceCache();

		/// <summary>
		/// Shortcut with no source objects; an empty or null filter means no server filter.
		/// </summary>
		public ReferenceObjectCollection CreateLoader(Filter filter, ReferenceObject parent, MacroContext formulaContext = null) =>
			CreateLoader(filter, parent, sourceObjects: null, formulaContext);

		public ValueTask<ReferenceObjectCollection> CreateLoaderAsync(Filter filter, ReferenceObject parent, MacroContext formulaContext = null, CancellationToken token = default) =>
			CreateLoaderAsync(filter, parent, sourceObjects: null, formulaContext, token: token);

		/// <summary>
		/// The parent is dropped for groups without hierarchy, so the collection then starts from
		/// the reference level.
		/// </summary>
		public ReferenceObjectCollection CreateLoader(Filter filter, ReferenceObject parent, IEnumerable<ReferenceObject> sourceObjects, MacroContext formulaContext, bool ignoreLink = false)
		{
			var send = CreateServerFilter(filter, sourceObjects, formulaContext);
			return CreateReferenceObjectCollection(ParameterGroup.HasHierarchy ? parent : null, send, ignoreLink);
		}

		public async ValueTask<ReferenceObjectCollection> CreateLoaderAsync(Filter filter, ReferenceObject parent, IEnumerable<ReferenceObject> sourceObjects, MacroContext formulaContext, bool ignoreLink = false, CancellationToken token = default)
		{
			var send = await CreateServerFilterAsync(filter, sourceObjects, formulaContext, token).ConfigureAwait(false);
			return CreateReferenceObjectCollection(ParameterGroup.HasHierarchy ? parent : null, send, ignoreLink);
		}

		/// <summary>
		/// Works only for complex hierarchy. It builds an ordinary loader with referenceObject as
		/// the parent and then switches it to load parents instead of children. If the collection's
		/// loader is not an ObjectComplexHierarchyLoader, it throws.
		/// </summary>
		public ReferenceObjectCollection CreateParentsLoader(Filter filter, ReferenceObject referenceObject, MacroContext formulaContext = null)
		{
			if (ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
            {
                throw new InvalidOperationException(DOCs.Resources.Strings.Messages.ParentsGettingError);
            }

            var coll = CreateLoader(filter, referenceObject, formulaContext);

			if (coll._loader is ObjectComplexHierarchyLoader loader)
			{
				loader.LoadParents = true;
			}
			else
            {
				throw new InvalidOperationException(string.Format(DOCs.Resources.Strings.Messages.ItemNotSupportedError, coll._loader));
			}

			return coll;
		}

		/// <summary>
		/// Async twin of CreateParentsLoader with the same checks and order.
		/// </summary>
		public async ValueTask<ReferenceObjectCollection> CreateParentsLoaderAsync(Filter filter, ReferenceObject referenceObject, MacroContext formulaContext = null, CancellationToken token = default)
		{
			if (ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
            {
                throw new InvalidOperationException(DOCs.Resources.Strings.Messages.ParentsGettingError);
            }

            var coll = await CreateLoaderAsync(filter, referenceObject, formulaContext, token).ConfigureAwait(false);

			if (coll._loader is ObjectComplexHierarchyLoader loader)
			{
				loader.LoadParents = true;
			}
			else
            {
				throw new InvalidOperationException(string.Format(DOCs.Resources.Strings.Messages.ItemNotSupportedError, coll._loader));
			}

			return coll;
		}

		/// <summary>
		/// Works on a clone so the reference's own LoadSettings stay untouched. It asks for deleted
		/// objects only, turns configuration settings off and the has-children check on, and sets
		/// prototype mode from the argument.
		/// </summary>
		private LoadSettings CreateSettingsForDeletedObjects(bool prototype)
		{
			var loadSettings = LoadSettings.Clone();
			loadSettings._prototypeMode         = prototype;
			loadSettings._deletedLoadSettings   = DeletedLoadSettings.DeletedOnly;
			loadSettings.UseConfigurationSettings = false;
			loadSettings.OmitHasChildrenCheck = false;

			return loadSettings;
		}

		/// <summary>
		/// Returns false for a null filter or one without terms, which callers read as no server
		/// filter. A filter built for another group throws. Any validation exception is rethrown as
		/// ArgumentException, keeping the original as the inner exception.
		/// </summary>
		private bool ValidateServerFilter(Filter filter, MacroContext formulaContext)
		{
			if (filter == null || filter.Terms.Count == 0)
            {
                return false;
            }

            if (filter.MasterGroup != ParameterGroup)
            {
                throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.UnexpectedFilterMasterGroupError, ParameterGroup), nameof(filter));
            }

            if (formulaContext == null)
            {
                // The default context built here is used only for validation.
                formulaContext = new MacroContext(filter.MasterGroup);
            }

            try
			{
				filter.Validate(formulaContext);
				return true;
			}
			catch (Exception e)
			{
				throw new ArgumentException(e.Message, nameof(filter), e);
			}
		}

		/// <summary>
		/// When the server filter names a source group and source objects are given, SourceObjects
		/// is rebuilt from their ids. For example, objects with ids 5, null and 0 give [5]: nulls
		/// and ids of zero or less are skipped. An object from a different reference throws.
		/// </summary>
		private static LoadSettingsFilter ProcessSourceObjectsInServerFilter(LoadSettingsFilter serverFilter, Filter filter, IEnumerable<ReferenceObject> sourceObjects)
		{
			if (serverFilter == null)
				return null;

			if (serverFilter.SourceGroupId > 0 && sourceObjects != null)
			{
				serverFilter.SourceObjects = new List<int>();
				foreach (var sourceObject in sourceObjects)
				{
					if (sourceObject == null)
						continue;
					if (sourceObject.Reference.Id != serverFilter.SourceGroupId)
						throw new ArgumentException(string.Format(DOCs.Resources.Strings.Messages.ObjectIsNotObjectOfReferenceError, sourceObject, filter.SourceReference));
					if (sourceObject.Id > 0)
						serverFilter.SourceObjects.Add(sourceObject.Id);
				}
			}
			else if (serverFilter.Terms.Items.Count == 0)
				return null;

			return serverFilter;
		}

		private LoadSettingsFilter CreateServerFilter(Filter filter, MacroContext formulaContext)
		{
			if (!ValidateServerFilter(filter, formulaContext))
				return null;
			return filter.ToLoadSettingsFilter(formulaContext);
		}

		/// <summary>
		/// The default ValueTask returned here yields null, matching the synchronous overload.
		/// </summary>
		private ValueTask<LoadSettingsFilter> CreateServerFilterAsync(Filter filter, MacroContext formulaContext, CancellationToken token)
		{
			if (!ValidateServerFilter(filter, formulaContext))
				return default;
			return filter.ToLoadSettingsFilterAsync(formulaContext, token);
		}

		private LoadSettingsFilter CreateServerFilter(Filter filter, IEnumerable<ReferenceObject> sourceObjects, MacroContext formulaContext)
		{
			if (!ValidateServerFilter(filter, formulaContext))
				return null;
			return ProcessSourceObjectsInServerFilter(filter.ToLoadSettingsFilter(formulaContext), filter, sourceObjects);
		}

		/// <summary>
		/// Validation runs synchronously before any await, so filter errors throw before the
		/// conversion starts.
		/// </summary>
		private async ValueTask<LoadSettingsFilter> CreateServerFilterAsync(Filter filter, IEnumerable<ReferenceObject> sourceObjects, MacroContext formulaContext, CancellationToken token)
		{
			if (!ValidateServerFilter(filter, formulaContext))
				return null;
			return ProcessSourceObjectsInServerFilter(await filter.ToLoadSettingsFilterAsync(formulaContext, token).ConfigureAwait(false), filter, sourceObjects);
		}

		/// <summary>
		/// Forwards with no source objects; the load direction defaults to NotLoad.
		/// </summary>
		public PartialRecursiveCollection CreateRecursiveLoader(Filter filter, ReferenceObject parent, MacroContext formulaContext = null,
			RelationLoadSettings.RecursiveLoadDirection loadDirection = RelationLoadSettings.RecursiveLoadDirection.NotLoad, bool hierarchyLinksOnly = false) =>
			CreateRecursiveLoader(filter, parent, sourceObjects: null, formulaContext, loadDirection, hierarchyLinksOnly);

		public ValueTask<PartialRecursiveCollection> CreateRecursiveLoaderAsync(Filter filter, ReferenceObject parent, MacroContext formulaContext = null,
			RelationLoadSettings.RecursiveLoadDirection loadDirection = RelationLoadSettings.RecursiveLoadDirection.NotLoad, bool hierarchyLinksOnly = false, CancellationToken token = default) =>
			CreateRecursiveLoaderAsync(filter, parent, sourceObjects: null, formulaContext, loadDirection, hierarchyLinksOnly, token);

		/// <summary>
		/// The parent is ignored for groups without hierarchy, and iterator mode is always off from
		/// this entry point.
		/// </summary>
		public PartialRecursiveCollection CreateRecursiveLoader(Filter filter, ReferenceObject parent, IEnumerable<ReferenceObject> sourceObjects, MacroContext formulaContext,
			RelationLoadSettings.RecursiveLoadDirection loadDirection = RelationLoadSettings.RecursiveLoadDirection.NotLoad, bool hierarchyLinksOnly = false)
		{
			var send = CreateServerFilter(filter, sourceObjects, formulaContext);
			return CreateRecursiveLoader(ParameterGroup.HasHierarchy ? parent : null, send, loadDirection, false, hierarchyLinksOnly);
		}

		public async ValueTask<PartialRecursiveCollection> CreateRecursiveLoaderAsync(Filter filter, ReferenceObject parent, IEnumerable<ReferenceObject> sourceObjects, MacroContext formulaContext,
			RelationLoadSettings.RecursiveLoadDirection loadDirection = RelationLoadSettings.RecursiveLoadDirection.NotLoad, bool hierarchyLinksOnly = false, CancellationToken token = default)
		{
			var send = await CreateServerFilterAsync(filter, sourceObjects, formulaContext, token).ConfigureAwait(false);
			return CreateRecursiveLoader(ParameterGroup.HasHierarchy ? parent : null, send, loadDirection, false, hierarchyLinksOnly);
		}

		/// <summary>
		/// A null root falls back to Root. Simple hierarchy gets a recursive simple loader, and
		/// complex hierarchy gets the recursive complex loader with direction and flags. Any other
		/// hierarchy type returns null instead of a collection.
		/// </summary>
		private PartialRecursiveCollection CreateRecursiveLoader(ReferenceObject root, LoadSettingsFilter filter, RelationLoadSettings.RecursiveLoadDirection loadDirection, bool iteratorMode = false, bool hierarchyLinksOnly = false)
		{
			if (root == null)
				root = Root;

			ObjectLoaderBase loader;
			switch (ParameterGroup.HierarchyType)
			{
				case ReferenceHierarchyType.Simple:
					loader = new ObjectSimpleHierarchyLoader(root, filter) { Recursive = true };
					break;
				case ReferenceHierarchyType.Complex:
					loader = new ObjectComplexHierarchyRecursiveLoader(root, filter, loadDirection, iteratorMode, hierarchyLinksOnly);
					break;
				default:
					return null;
			}

			return new PartialRecursiveCollection(loader);
		}

		#endregion

		#region Description

		public ServerConnection Connection => ParameterGroup.Connection;

		/// <summary>
		/// The getter checks the special settings first, then the connection's settings for a
		/// non-slave reference. For a slave it takes the master reference's settings, which can
		/// walk up a chain of link references.
		/// </summary>
		public ConfigurationSettings ConfigurationSettings
		{
			get
			{
				if (_specialConfigurationSettings != null)
					return _specialConfigurationSettings;

				if (!IsSlave)
					return Connection.ConfigurationSettings;

				return LinkInfo.Master.Reference.ConfigurationSettings;
			}
			set { _specialConfigurationSettings = value; }
		}

		private ParameterGroup _configurationSettingsLinkGroup;
		public ParameterGroup ConfigurationSettingsLinkGroup
		{
			get => _configurationSettingsLinkGroup;
			// Accepts only null or a link group; anything else throws.
			set
            {
                if (value == null ||  value.IsLinkGroup)
                {
					_configurationSettingsLinkGroup = value;
				}
				else
                {
					throw new ArgumentException("value must be link group");
				}
			}
		}

		public ConfigurationSettings SpecialConfigurationSettings => _specialConfigurationSettings;

		public LinkInfo LinkInfo { get; private set; }
		internal RootReferenceObject Root { get; set; }

		public ReferencesStorage Storage
		{
			get { return _storage; }
			// Assigning the current instance again does nothing. A non-null storage cannot replace
			// another storage, and cannot be attached to a link reference or to the static
			// instance. Null detaches without these checks. OnStorageChanging runs before the
			// field changes, so overrides still see the old storage.
			internal set
			{
				if (ReferenceEquals(_storage, value))
					return;

				if (value != null)
				{
					if (_storage != null)
						throw new InvalidOperationException(DOCs.Resources.Strings.Messages.ReferenceStorageInReferenceError);

					if (LinkInfo != null)
						throw new InvalidOperationException(DOCs.Resources.Strings.Messages.ReferenceStorageLinkError);

					if (IsStatic)
						throw new InvalidOperationException(DOCs.Resources.Strings.Messages.ReferenceStorageStaticError);
				}

				OnStorageChanging(value);
				_storage = value;
			}
		}

		internal bool IsStatic
		{
			// True only for the one shared instance kept by a static reference info, not for other
			// references of the same group.
			get { return ParameterGroup.ReferenceInfo.IsStatic && ReferenceEquals(ParameterGroup.ReferenceInfo._instance, this); }
		}

		internal bool CheckHierarchyWhenChanging
		{
			get
			{
				// Without storage, hierarchy is always checked.
				return Storage?.Settings.CheckHierarchyWhenChanging ?? true;
			}
		}

		public LoadSettings LoadSettings { get; }

		public bool PrototypeMode
		{
			get
			{
				return LoadSettings._prototypeMode;
			}
		}

		public Reference Prototypes
		{
			// Created on demand only for groups that support prototypes, and never for a reference
			// already in prototype mode. Otherwise the getter returns whatever was stored,
			// possibly null.
			get
			{
				if (_prototypeReference == null && ParameterGroup.SupportsPrototypes && !PrototypeMode)
				{
					_prototypeReference = ParameterGroup.ReferenceInfo.CreateReference(true);
				}
				return _prototypeReference;
			}
			internal set
			{
				_prototypeReference = value;
			}
		}

		public bool IsSlave => LinkInfo != null;

		/// <summary>
		/// Slave references include their master object in the name.
		/// </summary>
		public virtual string Name => IsSlave ? string.Format(DOCs.Resources.Strings.Texts.ReferenceWithLinkInfoName, ParameterGroup.Name, LinkInfo.MasterObject) : ParameterGroup.Name;

		public virtual IconImage Icon => ParameterGroup.Icon;

		public ParameterGroup ParameterGroup { get; private set; }

		/// <summary>
		/// Defaults to false; subclasses can opt in.
		/// </summary>
		protected internal virtual bool CanRetryRequestOnDeadlock => false;

		public void Refresh()
		{
			Refresh(objectsOnly: true);
		}

		public ValueTask RefreshAsync(CancellationToken token = default) => RefreshAsync(objectsOnly: true, token);

		/// <summary>
		/// Does nothing while any cached object is being changed. The description is re-read first,
		/// so LoadSettings.Reset uses the new ParameterGroup. With objectsOnly false, the reference
		/// info description is reloaded as well. The cache, reports, search queries and prototype
		/// reference are then reset.
		/// </summary>
		public void Refresh(bool objectsOnly)
		{
			if (Cache.HasChangingAnyObject)
				return;

			RefreshDescription(!objectsOnly);
			ResetCache();
			_reports = null;
			LoadSettings.Reset(ParameterGroup);
			_filters?.Refresh(objectsOnly);

			if (!PrototypeMode)
			{
				_prototypeReference?.Refresh(objectsOnly);
			}
		}

		/// <summary>
		/// Async twin of Refresh, in the same order.
		/// </summary>
		public async ValueTask RefreshAsync(bool objectsOnly, CancellationToken token = default)
		{
			if (Cache.HasChangingAnyObject)
				return;

			await RefreshDescriptionAsync(!objectsOnly, token).ConfigureAwait(false);
			ResetCache();
			_reports = null;
			LoadSettings.Reset(ParameterGroup);
			if (_filters != null)
				await _filters.RefreshAsync(objectsOnly, token).ConfigureAwait(false);

			if (!PrototypeMode && _prototypeReference != null)
			{
				await _prototypeReference.RefreshAsync(objectsOnly, token).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Has the same guard as Refresh but keeps the description and settings.
		/// </summary>
		public void ClearLoadedObjects()
		{
			if (Cache.HasChangingAnyObject)
				return;

			ResetCache();
		}

		/// <summary>
		/// Clears the root's children and marks every cached object as not actual. Cached objects
		/// are dropped only for non-static references: a static reference keeps them but marked
		/// stale. Cached links are always dropped.
		/// </summary>
		private void ResetCache()
		{
			Objects?.Clear();
			SetNotActual(Cache.GetLoadedObjects());
			if (!ReferenceManager.IsStatic(ParameterGroup.Guid))
				Cache.ResetLoadedObjects();
			Cache.ResetLoadedLinks();
		}

		protected virtual void OnStorageChanging(ReferencesStorage newStorage)
		{ }

		protected IEnumerable<ReferenceObject> GetLoadedObjects()
		{
			// Skips objects that ResetCache marked as not actual.
			return Cache.GetLoadedObjects().Where(ro => !ro.IsNotActual);
		}

		/// <summary>
		/// Objects of other references are not touched, and the method returns false for them.
		/// </summary>
		protected bool RemoveLoadedObject(ReferenceObject referenceObject)
		{
			if (referenceObject == null)
				throw new ArgumentNullException("referenceObject");

			if (!ReferenceEquals(referenceObject.Reference, this))
				return false;

			return Cache.Remove(referenceObject);
		}

		protected bool RemoveLoadedHierarchyLink(ComplexHierarchyLink hierarchyLink)
		{
			if (hierarchyLink == null)
				throw new ArgumentNullException("hierarchyLink");

			if (!ReferenceEquals(hierarchyLink.Reference, this))
				return false;

			return Cache.Remove(hierarchyLink);
		}

		private static void SetNotActual(List<ReferenceObject> loadedObjects)
		{
			foreach (var referenceObject in loadedObjects)
			{
				referenceObject.SetNotActual(null);
			}
		}

		/// <summary>
		/// For a reference group, the reference info is re-read when asked and its description
		/// taken. For a table group, the one-to-many table with the same Guid is looked up in the
		/// current description instead.
		/// </summary>
		private void RefreshDescription(bool refreshReferenceInfoDescription)
		{
			var referenceInfo = ParameterGroup.ReferenceGroup.ReferenceInfo;
			if (ParameterGroup.IsReference)
			{
				if (refreshReferenceInfoDescription)
				{
					referenceInfo.RefreshDescription();
				}
				ParameterGroup = referenceInfo.Description;
			}
			else
			{
				ParameterGroup = referenceInfo.Description.FindOneToManyTable(ParameterGroup.Guid);
			}
		}

		/// <summary>
		/// Same as RefreshDescription, but it fetches the description asynchronously in both
		/// branches.
		/// </summary>
		private async ValueTask RefreshDescriptionAsync(bool refreshReferenceInfoDescription, CancellationToken token)
		{
			var referenceInfo = ParameterGroup.ReferenceGroup.ReferenceInfo;
			if (ParameterGroup.IsReference)
			{
				if (refreshReferenceInfoDescription)
				{
					await referenceInfo.RefreshDescriptionAsync(token: token).ConfigureAwait(false);
				}
				var desc = await referenceInfo.GetDescriptionAsync(token).ConfigureAwait(false);
				ParameterGroup = desc;
			}
			else
			{
				var desc = await referenceInfo.GetDescriptionAsync(token).ConfigureAwait(false);
				ParameterGroup = desc.FindOneToManyTable(ParameterGroup.Guid);
			}
		}

		#endregion

		#region Получение объектов

		public virtual ReferenceObjectCollection Objects => Root.Children;

		#region Классы объектов

		public ClassTree Classes => ParameterGroup.Classes;

		#endregion

		#endregion

		public int Id => ParameterGroup.Id;

		/// <summary>
		/// Created lazily for the reference's connection.
		/// </summary>
		public SearchQueryReference SearchQueries => _filters ??= new SearchQueryReference(Connection);

		/// <summary>
		/// Every root object must belong to this reference by Id, otherwise it throws before any
		/// links are filled.
		/// </summary>
		public void LoadLinks(List<ReferenceObject> rootObjects, LoadSettings settings)
		{
			if (rootObjects.Any(o => o.Reference.Id != Id))
				throw new ArgumentException("rootObjects");

			ReferenceObjectLinks.Fill(rootObjects, null, settings, new List<int>(), false, false);
		}

		public async ValueTask LoadLinksAsync(List<ReferenceObject> rootObjects, LoadSettings settings, CancellationToken token = default)
		{
			if (rootObjects.Any(o => o.Reference.Id != Id))
				throw new ArgumentException("rootObjects");

			await ReferenceObjectLinks.FillAsync(rootObjects, null, settings, new List<int>(), false, false, token).ConfigureAwait(false);
		}

		/// <summary>
		/// A count of -1 means no limit.
		/// </summary>
		public List<ReferenceObject> GetDeletedObjects() => GetDeletedObjects(null, -1);

		public ValueTask<List<ReferenceObject>> GetDeletedObjectsAsync(CancellationToken token = default) => GetDeletedObjectsAsync(null, -1, 0, null, token);

		/// <summary>
		/// Not allowed for slave or prototype-mode references. Objects are loaded from this
		/// reference and then, if prototypes are supported and more are wanted, from the prototype
		/// reference with the same server filter.
		/// </summary>
		public List<ReferenceObject> GetDeletedObjects(Filter filter, int count = -1, int offset = 0, MacroContext formulaContext = null)
		{
			if (IsSlave || PrototypeMode)
				throw new InvalidOperationException(DOCs.Resources.Strings.Messages.DeletedObjectsError);

			var settings = CreateSettingsForDeletedObjects(false);

			var send = CreateServerFilter(filter, null, formulaContext);
			var loader = new ObjectLoader(Root, send, false);
			loader.LoadNext(settings, count, offset);
			var objects = loader.GetObjects(true);

			var realCount = objects.Count;
			// Stops when prototypes are unsupported or the requested count is already reached.
			// With count 10 and 10 found, count minus found is 0, so only the first part is
			// returned.
			if (!ParameterGroup.SupportsPrototypes || (count != -1 && (count - realCount) <= 0))
                return objects;

            // Carries the remainder over to the prototype load. With count 10, offset 3 and 4
            // found, the prototype load uses count 6 and offset 0. With count -1 the result stays
            // negative and is clamped back to -1, which means no limit.
            offset -= realCount;
            offset  = offset < 0 ? 0 : offset;
            count  -= realCount;
            count   = count < 0 ? -1 : count;

			var protSettings = CreateSettingsForDeletedObjects(true);

			var protLoader = new ObjectLoader(Prototypes.Root, send, false);
			protLoader.LoadNext(protSettings, count, offset);

			objects.AddRange(protLoader.GetObjects(true));

			return objects;
		}

		/// <summary>
		/// Async twin of GetDeletedObjects with the same count and offset carry-over.
		/// </summary>
		public async ValueTask<List<ReferenceObject>> GetDeletedObjectsAsync(Filter filter, int count = -1, int offset = 0, MacroContext formulaContext = null, CancellationToken token = default)
		{
			if (IsSlave || PrototypeMode)
				throw new InvalidOperationException(DOCs.Resources.Strings.Messages.DeletedObjectsError);

			var settings = CreateSettingsForDeletedObjects(false);

			var send = await CreateServerFilterAsync(filter, null, formulaContext, token).ConfigureAwait(false);
			var loader = new ObjectLoader(Root, send, false);
			await loader.LoadNextAsync(settings, count, offset, token).ConfigureAwait(false);
			var objects = loader.GetObjects(true);

			var realCount = objects.Count;
			if (!ParameterGroup.SupportsPrototypes || count != -1 && (count - realCount) <= 0)
                return objects;

            offset -= realCount;
            offset  = offset < 0 ? 0 : offset;
            count  -= realCount;
            count   = count < 0 ? -1 : count;

            var protSettings = CreateSettingsForDeletedObjects(true);

			var protLoader = new ObjectLoader(Prototypes.Root, send, false);
			await protLoader.LoadNextAsync(protSettings, count, offset, token).ConfigureAwait(false);
			objects.AddRange(protLoader.GetObjects(true));

			return objects;
		}

		public int GetDeletedObjectsCount() => GetDeletedObjectsCount(null);

		public ValueTask<int> GetDeletedObjectsCountAsync(CancellationToken token = default) => GetDeletedObjectsCountAsync(null, token);

		/// <summary>
		/// Same restrictions as GetDeletedObjects. The count is the sum of deleted objects in this
		/// reference and, when supported, in the prototype reference. No formula context is passed
		/// to the filter.
		/// </summary>
		public int GetDeletedObjectsCount(Filter filter)
		{
			if (IsSlave || PrototypeMode)
				throw new InvalidOperationException(DOCs.Resources.Strings.Messages.DeletedObjectsError);

			var settings = CreateSettingsForDeletedObjects(false);

			var send = CreateServerFilter(filter, null, null);
			var count = new ObjectLoader(Root, send, false).GetCount(settings);

			if (ParameterGroup.SupportsPrototypes)
			{
				var protSettings = CreateSettingsForDeletedObjects(true);
				var protLoader = new ObjectLoader(Prototypes.Root, send, false);
				count += protLoader.GetCount(protSettings);
			}

			return count;
		}
	}
}

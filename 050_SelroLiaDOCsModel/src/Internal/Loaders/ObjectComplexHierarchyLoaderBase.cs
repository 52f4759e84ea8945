using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	/// <summary>
	/// Loads objects of a complex hierarchy together with their hierarchy links: the children or
	/// the parents of an object, or the whole hierarchy under it. The server returns the objects,
	/// the links and the pairs (object, link) in the order of the result; the derived loaders keep
	/// them. A loader made for several root objects (<see cref="RecursiveInheritanceLevel"/> set)
	/// writes the links it loads into each root's own children and parents collections.
	/// </summary>
	internal abstract class ObjectComplexHierarchyLoaderBase : ObjectLoaderBase
	{
		private readonly object _syncRoot = new object();

		protected ObjectComplexHierarchyLoaderBase(ReferenceObject @object, LoadSettingsFilter filter)
			: base(@object, filter)
		{
		}

		/// <summary>
		/// The depth the server loads: 1 the children, -1 the parents, 0 all descendants,
		/// <see cref="int.MinValue"/> all ancestors.
		/// </summary>
		protected internal virtual int InheritanceLevel => RecursiveInheritanceLevel ?? 1;

		/// <summary>
		/// The depth for a load of several root objects whose results go to the roots' own
		/// collections (see <see cref="InheritanceLevel"/> for the values).
		/// </summary>
		internal int? RecursiveInheritanceLevel { get; set; }

		/// <summary>
		/// The objects whose hierarchy is loaded.
		/// </summary>
		protected virtual IEnumerable<ReferenceObject> RootObjects => new[] { Object };

		/// <summary>
		/// Whether the loader starts at the reference's root (the top level).
		/// </summary>
		protected virtual bool IsRoot => false;

		private bool LoadsParents => InheritanceLevel < 0;

		protected virtual ComplexHierarchyConverter CreateConverter(LoadSettings loadSettings, CancellationToken token = default)
		{
			return new ComplexHierarchyConverter(Object.Reference, loadSettings, false, token);
		}

		protected virtual ResponseReader<DynamicDataSet> GetReader(ObjectLoadSettings settings, ClientCallContext context = null)
		{
			var reference = Object.Reference;
			return reference.Connection.Server.GetComplexHierarchyObjects(
				reference.Id, reference.ParameterGroup.HierarchyGroup.Id, settings, GetRootIds(), InheritanceLevel, context);
		}

		protected virtual ValueTask<ResponseReader<DynamicDataSet>> GetReaderAsync(ObjectLoadSettings settings, ClientCallContext context = null)
		{
			var reference = Object.Reference;
			return reference.Connection.Server.GetComplexHierarchyObjectsAsync(
				reference.Id, reference.ParameterGroup.HierarchyGroup.Id, settings, GetRootIds(), InheritanceLevel, context);
		}

		/// <summary>
		/// The reader for a load with the given model settings; the plain hierarchy query unless a
		/// loader reads another way (objects instances).
		/// </summary>
		protected virtual ResponseReader<DynamicDataSet> GetReader(LoadSettings modelLoadSettings, ObjectLoadSettings settings, ClientCallContext context = null)
		{
			return GetReader(settings, context);
		}

		protected virtual ValueTask<ResponseReader<DynamicDataSet>> GetReaderAsync(LoadSettings modelLoadSettings, ObjectLoadSettings settings, ClientCallContext context = null)
		{
			return GetReaderAsync(settings, context);
		}

		private List<int> GetRootIds() => RootObjects.Select(o => o.IsRoot ? 0 : o.Id).Distinct().ToList();

		/// <summary>
		/// Keeps the objects and links of a loaded part.
		/// </summary>
		protected abstract void OnLoad(LoadSettings loadSettings, List<ConvertedLinkDataObject> links);

		protected abstract ValueTask OnLoadAsync(LoadSettings loadSettings, List<ConvertedLinkDataObject> links, CancellationToken token);

		/// <summary>
		/// After a part is kept (and the state set): brings the rest of the hierarchy the loaded
		/// links need up to date.
		/// </summary>
		protected virtual void UpdateHierarchy(List<ConvertedLinkDataObject> loadedLinks)
		{
		}

		protected virtual ValueTask UpdateHierarchyAsync(List<ConvertedLinkDataObject> loadedLinks, CancellationToken token)
		{
			UpdateHierarchy(loadedLinks);
			return default;
		}

		/// <summary>
		/// Whether the load is complete: no count was asked for, or fewer items came than asked.
		/// </summary>
		protected virtual bool IsLoaded(ComplexHierarchyConverter converter, int count, List<ConvertedLinkDataObject> loadedLinks)
		{
			return count <= 0 || count > loadedLinks.Count;
		}

		/// <summary>
		/// The loaded hierarchy links; none for loaders that keep only objects (the root objects) or
		/// write the links into the objects' own collections.
		/// </summary>
		public virtual List<ComplexHierarchyLink> GetLinks() => new List<ComplexHierarchyLink>();

		/// <summary>
		/// The loaded objects' instances (references with objects instances); none by default.
		/// </summary>
		public virtual List<ReferenceObjectInstance> GetLoadedInstancesData() => new List<ReferenceObjectInstance>();

		#region Loading

		public override void LoadNext(LoadSettings loadSettings, int count, int offset = 0)
		{
			if (State == LoadState.Loaded)
				return;

			lock (_syncRoot)
			{
				if (State == LoadState.Loaded)
					return;

				if (!IsRoot && RootObjects.All(o => o.IsNew))
				{
					FinishLoad(loadSettings, new List<ConvertedLinkDataObject>(), null, count);
					return;
				}

				var settings = CreateLoadSettings(loadSettings, count, offset);
				using var converter = CreateConverter(loadSettings);
				using var reader = GetReader(loadSettings, settings, new ModelCallContext(ConnectionTimeouts.Load));
				if (reader != null)
					converter.Read(reader);

				if (converter.Token.IsCancellationRequested)
					return;

				FinishLoad(loadSettings, converter.GetObjects(), converter, count);
			}
		}

		public override async ValueTask LoadNextAsync(LoadSettings loadSettings, int count, int offset = 0, CancellationToken token = default)
		{
			if (State == LoadState.Loaded)
				return;

			if (!IsRoot && RootObjects.All(o => o.IsNew))
			{
				await FinishLoadAsync(loadSettings, new List<ConvertedLinkDataObject>(), null, count, token).ConfigureAwait(false);
				return;
			}

			var settings = await CreateLoadSettingsAsync(loadSettings, count, offset, token).ConfigureAwait(false);
			using var converter = CreateConverter(loadSettings, token);
			using var reader = await GetReaderAsync(loadSettings, settings, new ModelCallContext(ConnectionTimeouts.Load, token)).ConfigureAwait(false);
			if (reader != null)
				await converter.ReadAsync(reader).ConfigureAwait(false);

			if (converter.Token.IsCancellationRequested)
				return;

			await FinishLoadAsync(loadSettings, converter.GetObjects(), converter, count, token).ConfigureAwait(false);
		}

		private void FinishLoad(LoadSettings loadSettings, List<ConvertedLinkDataObject> links, ComplexHierarchyConverter converter, int count)
		{
			if (RecursiveInheritanceLevel.HasValue)
				Distribute(links);
			else
				OnLoad(loadSettings, links);

			State = IsLoaded(converter, count, links) ? LoadState.Loaded : LoadState.PartLoaded;

			if (!RecursiveInheritanceLevel.HasValue)
				UpdateHierarchy(links);
		}

		private async ValueTask FinishLoadAsync(LoadSettings loadSettings, List<ConvertedLinkDataObject> links, ComplexHierarchyConverter converter, int count, CancellationToken token)
		{
			if (RecursiveInheritanceLevel.HasValue)
				Distribute(links);
			else
				await OnLoadAsync(loadSettings, links, token).ConfigureAwait(false);

			State = IsLoaded(converter, count, links) ? LoadState.Loaded : LoadState.PartLoaded;

			if (!RecursiveInheritanceLevel.HasValue)
				await UpdateHierarchyAsync(links, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Writes the links of a load of several roots into the children collections of their
		/// parents and the parents collections of their children.
		/// </summary>
		private void Distribute(List<ConvertedLinkDataObject> links)
		{
			var objects = new Dictionary<int, ReferenceObject>();
			foreach (var root in RootObjects)
				objects[root.Id] = root;
			foreach (var item in links)
			{
				if (item.Object != null && !objects.ContainsKey(item.Object.Id))
					objects.Add(item.Object.Id, item.Object);
			}

			var children = new Dictionary<ReferenceObject, List<ComplexHierarchyLink>>();
			var parents = new Dictionary<ReferenceObject, List<ComplexHierarchyLink>>();

			foreach (var item in links)
			{
				var link = item.Link;
				if (link == null || link.ParentObjectId == link.ChildObjectId)
					continue;

				if (link.ParentObject == null && objects.TryGetValue(link.ParentObjectId, out var parent))
					link.ParentObject = parent;
				if (link.ChildObject == null && objects.TryGetValue(link.ChildObjectId, out var child))
					link.ChildObject = child;

				if (link.ParentObject == null || link.ChildObject == null)
					continue;

				Add(children, link.ParentObject, link);
				Add(parents, link.ChildObject, link);
			}

			bool loadsParents = LoadsParents;
			bool oneLevel = InheritanceLevel == 1 || InheritanceLevel == -1;

			foreach (var pair in loadsParents ? parents : children)
			{
				// One level: only the roots' collections are complete; a whole branch completes every
				// collection of its objects.
				if (oneLevel && !RootObjects.Contains(pair.Key))
					continue;

				var collection = loadsParents ? pair.Key.Parents : pair.Key.Children;
				if (collection?._loader is ObjectComplexHierarchyLoader loader)
					loader.SetLinks(pair.Value);
			}

			foreach (var root in RootObjects)
			{
				bool found = loadsParents ? parents.ContainsKey(root) : children.ContainsKey(root);
				if (found)
					continue;

				var collection = loadsParents ? root.Parents : root.Children;
				if (collection?._loader is ObjectComplexHierarchyLoader loader)
					loader.SetLinks(new List<ComplexHierarchyLink>());
			}

			_loadedObjects = links.Select(l => l.Object).Where(o => o != null).Distinct().ToList();

			static void Add(Dictionary<ReferenceObject, List<ComplexHierarchyLink>> map, ReferenceObject key, ComplexHierarchyLink link)
			{
				if (!map.TryGetValue(key, out var list))
					map.Add(key, list = new List<ComplexHierarchyLink>());
				if (!list.Contains(link))
					list.Add(link);
			}
		}

		private List<ReferenceObject> _loadedObjects;

		public override void LoadChunk(Action<ChunkObjectsArgs> onPartLoaded, LoadSettings loadSettings, int count, int offset = 0)
		{
			if (onPartLoaded is null)
				throw new ArgumentNullException(nameof(onPartLoaded));

			int before = CountLoaded;
			LoadNext(loadSettings, count, offset);
			var loaded = (GetObjects(true) ?? new List<ReferenceObject>()).Skip(before).ToList();
			onPartLoaded(new ChunkObjectsArgs(1, new(loaded)));
		}

		public override async IAsyncEnumerable<ChunkObjectsArgs> LoadChunkAsync(LoadSettings loadSettings, int count, int offset = 0, [EnumeratorCancellation] CancellationToken token = default)
		{
			int before = CountLoaded;
			await LoadNextAsync(loadSettings, count, offset, token).ConfigureAwait(false);
			var loaded = (GetObjects(true) ?? new List<ReferenceObject>()).Skip(before).ToList();
			yield return new ChunkObjectsArgs(1, new(loaded));
		}

		public override int GetCount(LoadSettings loadSettings)
		{
			var settings = CreateLoadSettings(loadSettings, -1, 0);
			var reference = Object.Reference;
			return reference.Connection.Server.GetComplexHierarchyObjectsCount(
				reference.Id, reference.ParameterGroup.HierarchyGroup.Id, settings, GetRootIds(), InheritanceLevel);
		}

		public override async ValueTask<int> GetCountAsync(LoadSettings loadSettings, CancellationToken token = default)
		{
			var settings = await CreateLoadSettingsAsync(loadSettings, -1, 0, token).ConfigureAwait(false);
			var reference = Object.Reference;
			return await reference.Connection.Server.GetComplexHierarchyObjectsCountAsync(
				reference.Id, reference.ParameterGroup.HierarchyGroup.Id, settings, GetRootIds(), InheritanceLevel, new ModelCallContext(ConnectionTimeouts.Load, token)).ConfigureAwait(false);
		}

		/// <summary>
		/// Loads the whole reach of the loader anew and returns the objects loaded: every level below
		/// the object (a search from the top finds objects at any level), or its parents.
		/// </summary>
		public override List<ReferenceObject> RecursiveLoad(int maxCount, LoadSettings loadSettings)
		{
			if (RecursiveInheritanceLevel.HasValue)
			{
				State = LoadState.NotLoaded;
				LoadNext(loadSettings, maxCount);
				return _loadedObjects ?? new List<ReferenceObject>();
			}

			if (!LoadsParents)
				return CreateChildrenLoader().RecursiveLoad(maxCount, loadSettings);

			Clear();
			LoadNext(loadSettings, maxCount);
			return GetObjects(true);
		}

		public override async ValueTask<List<ReferenceObject>> RecursiveLoadAsync(int maxCount, LoadSettings loadSettings, CancellationToken token = default)
		{
			if (RecursiveInheritanceLevel.HasValue)
			{
				State = LoadState.NotLoaded;
				await LoadNextAsync(loadSettings, maxCount, 0, token).ConfigureAwait(false);
				return _loadedObjects ?? new List<ReferenceObject>();
			}

			if (!LoadsParents)
				return await CreateChildrenLoader().RecursiveLoadAsync(maxCount, loadSettings, token).ConfigureAwait(false);

			Clear();
			await LoadNextAsync(loadSettings, maxCount, 0, token).ConfigureAwait(false);
			return GetObjects(true);
		}

		/// <summary>
		/// Loads the whole hierarchy under the object (all levels) and returns its objects and links
		/// of the given kind.
		/// </summary>
		public List<T> RecursiveLoad<T>(int maxCount, LoadSettings loadSettings) where T : DesktopObject
		{
			var loader = CreateChildrenLoader();
			var objects = loader.RecursiveLoad(maxCount, loadSettings);
			return Collect<T>(objects, loader.GetLinks());
		}

		public async ValueTask<List<T>> RecursiveLoadAsync<T>(int maxCount, LoadSettings loadSettings, CancellationToken token = default) where T : DesktopObject
		{
			var loader = CreateChildrenLoader();
			var objects = await loader.RecursiveLoadAsync(maxCount, loadSettings, token).ConfigureAwait(false);
			return Collect<T>(objects, loader.GetLinks());
		}

		/// <summary>
		/// A loader of every level below the object.
		/// </summary>
		private ObjectComplexHierarchyRecursiveLoader CreateChildrenLoader() =>
			new ObjectComplexHierarchyRecursiveLoader(Object, Filter, RelationLoadSettings.RecursiveLoadDirection.Children, false);

		private static List<T> Collect<T>(List<ReferenceObject> objects, List<ComplexHierarchyLink> links) where T : DesktopObject
		{
			return objects.Cast<DesktopObject>()
				.Concat(links ?? new List<ComplexHierarchyLink>())
				.OfType<T>()
				.Distinct()
				.ToList();
		}

		#endregion
	}
}

/*
 * Presents the objects of a reference, or the child or parent objects of one object, as a
 * read-only list that loads lazily through an ObjectLoaderBase, which holds the objects and the
 * LoadState. Members that need the contents, such as IndexOf, Contains, enumeration and the
 * interface Count, first call Load, which fetches everything unless the loader already reports
 * Loaded; the paging overloads fetch by count and offset instead. Load settings fall back to the
 * reference's settings until the collection gets its own. Complex-hierarchy operations work only
 * when the reference's hierarchy type is Complex and the loader is an
 * ObjectComplexHierarchyLoaderBase; otherwise they return an empty list or null. Adding, removing,
 * inserting and setting items throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Data.Search;
using TermGroup = SelroLia.DOCs.Model.Search.TermGroup;

namespace SelroLia.DOCs.Model.References
{
	public class ReferenceObjectCollection : IReferenceObjectCollection, IList<ReferenceObject>
	{
		/// <summary>
		/// Internal so that CopyTo can reach the loader of the target collection.
		/// </summary>
		internal ObjectLoaderBase _loader;
		/// <summary>
		/// Null means the reference's settings apply; see LoadSettings.
		/// </summary>
		private LoadSettings _loadSettings;

		internal ReferenceObjectCollection(ObjectLoaderBase loader)
		{
			_loader = loader;
		}

		public LoadState State => _loader.State;
		public Reference Reference => _loader.Object.Reference;
		/// <summary>
		/// A collection whose loader object is the root reports no parent.
		/// </summary>
		public ReferenceObject Parent => _loader.Object.IsRoot ? null : _loader.Object;

		/// <summary>
		/// Once the loader reports Loaded, repeated calls make no request; otherwise the remainder
		/// is requested with count -1.
		/// </summary>
		public void Load()
		{
			if (_loader.State == LoadState.Loaded)
				return;

			_loader.LoadNext(LoadSettings, count: -1);
		}

		public ValueTask LoadAsync(CancellationToken token = default)
		{
			if (_loader.State == LoadState.Loaded)
				return default;

			return _loader.LoadNextAsync(LoadSettings, count: -1, offset: 0, token);
		}

		/// <summary>
		/// The result tells only whether a request was made: false means the loader was already
		/// Loaded.
		/// </summary>
		public bool Load(int count, int offset = 0)
		{
			if (_loader.State == LoadState.Loaded)
				return false;

			_loader.LoadNext(LoadSettings, count, offset);
			return true;
		}

		public async ValueTask<bool> LoadAsync(int count, int offset = 0, CancellationToken token = default)
		{
			if (_loader.State == LoadState.Loaded)
				return false;

			await _loader.LoadNextAsync(LoadSettings, count, offset, token).ConfigureAwait(false);
			return true;
		}

		/// <summary>
		/// A null loadSettings falls back to the collection's LoadSettings.
		/// </summary>
		public bool Load(LoadSettings loadSettings, int count, int offset = 0)
		{
			if (_loader.State == LoadState.Loaded)
				return false;

			_loader.LoadNext(loadSettings ?? LoadSettings, count, offset);
			return true;
		}

		public async ValueTask<bool> LoadAsync(LoadSettings loadSettings, int count, int offset = 0, CancellationToken token = default)
		{
			if (_loader.State == LoadState.Loaded)
				return false;

			await _loader.LoadNextAsync(loadSettings ?? LoadSettings, count, offset, token).ConfigureAwait(false);
			return true;
		}

		/// <summary>
		/// onPartLoaded receives each chunk as the loader delivers it.
		/// </summary>
		public bool Load(Action<ChunkObjectsArgs> onPartLoaded, int count = -1, int offset = 0, LoadSettings loadSettings = null)
		{
			if (_loader.State == LoadState.Loaded)
				return false;

			_loader.LoadChunk(onPartLoaded, loadSettings ?? LoadSettings, count, offset);
			return true;
		}

		public IAsyncEnumerable<ChunkObjectsArgs> LoadAsync(int count, int offset, LoadSettings loadSettings = null, CancellationToken token = default)
		{
			// When already Loaded, no request is made and count and offset are ignored: the cached
			// objects come back as one chunk at offset 0, or as ChunkObjectsArgs.Empty if there
			// are none.
			if (_loader.State == LoadState.Loaded)
			{
				var objects = _loader.GetObjects(false);
				return Enumerable.Repeat(objects.IsNullOrEmpty() ? ChunkObjectsArgs.Empty : new ChunkObjectsArgs(0, objects, null), 1).ToAsyncEnumerable();
			}

			return _loader.LoadChunkAsync(loadSettings ?? LoadSettings, count, offset, token);
		}

		public void Reload()
		{
			// Clear must come first; otherwise the Loaded shortcut in Load would skip the fetch.
			Clear();
			Load();
		}

		public ValueTask ReloadAsync(CancellationToken token = default)
		{
			Clear();

			return LoadAsync(token);
		}

		/// <summary>
		/// Marked obsolete as an error, so any call fails to compile; cancellation goes through the
		/// CancellationToken parameters.
		/// </summary>
		[Obsolete("Use CancellationToken", true)]
		public void CancelLoad() => throw new NotSupportedException();

		public LoadSettings LoadSettings
		{
			// The fallback is evaluated on each read, so changes to Reference.LoadSettings apply
			// until a value is assigned; assigning null restores the fallback.
			get => _loadSettings ?? Reference.LoadSettings;
			set => _loadSettings = value;
		}

		internal TermGroup SearchTerms { get; set; }

		internal void CopyTo(ReferenceObjectCollection target)
		{
			// The target gets a Clone of the settings rather than the same instance, while
			// SearchTerms is shared; the loader then copies its own state into the target's
			// loader.
			target._loadSettings = _loadSettings?.Clone();
			target.SearchTerms = SearchTerms;
			_loader.CopyTo(target._loader);
		}

		internal void Replace(ReferenceObject oldObject, ReferenceObject newObject)
		{
			_loader.Replace(oldObject, newObject);
		}

		public List<ComplexHierarchyLink> GetHierarchyLinks()
		{
			// Not Complex, or a loader that cannot supply links, yields a new empty list;
			// otherwise everything is loaded first so the links match the loaded objects.
			if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
				return new List<ComplexHierarchyLink>();

			if (_loader is ObjectComplexHierarchyLoaderBase hierarchyLoader)
			{
				Load();
				return hierarchyLoader.GetLinks();
			}

			return new List<ComplexHierarchyLink>();
		}

		public async ValueTask<List<ComplexHierarchyLink>> GetHierarchyLinksAsync(CancellationToken token = default)
		{
			if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
				return new List<ComplexHierarchyLink>();

			var hierarchyLoader = _loader as ObjectComplexHierarchyLoaderBase;
			if (hierarchyLoader != null)
			{
				await LoadAsync(token).ConfigureAwait(false);
				return hierarchyLoader.GetLinks();
			}

			return new List<ComplexHierarchyLink>();
		}

		public List<ReferenceObjectInstance> GetLoadedInstancesData()
		{
			// Needs both instance support and the Complex hierarchy type.
			if (!Reference.ParameterGroup.SupportsObjectsInstances || Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
				return new List<ReferenceObjectInstance>();

			if (_loader is ObjectComplexHierarchyLoaderBase hierarchyLoader)
			{
				Load();
				return hierarchyLoader.GetLoadedInstancesData();
			}

			return new List<ReferenceObjectInstance>();
		}

		public async ValueTask<List<ReferenceObjectInstance>> GetLoadedInstancesDataAsync(CancellationToken token = default)
		{
			if (!Reference.ParameterGroup.SupportsObjectsInstances || Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
				return new List<ReferenceObjectInstance>();

			var hierarchyLoader = _loader as ObjectComplexHierarchyLoaderBase;
			if (hierarchyLoader != null)
			{
				await LoadAsync(token).ConfigureAwait(false);
				return hierarchyLoader.GetLoadedInstancesData();
			}

			return new List<ReferenceObjectInstance>();
		}

		/// <summary>
		/// Unlike GetHierarchyLinks this does not call Load, so it returns only the links the
		/// loader already holds.
		/// </summary>
		public List<ComplexHierarchyLink> GetLoadedHierarchyLinks()
		{
			if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
				return new List<ComplexHierarchyLink>();

			if (_loader is ObjectComplexHierarchyLoaderBase hierarchyLoader)
				return hierarchyLoader.GetLinks();

			return new List<ComplexHierarchyLink>();
		}

		/// <summary>
		/// Получение себя и всех дочерних объектов, доступных по ссылке (работает в режиме Complex)
		/// </summary>
		[Obsolete("Use RecursiveLoad")]
		public List<ReferenceObject> GetAllTreeNodes() => RecursiveLoad();

		/// <summary>
		/// Рекурсивная загрузка объекта и всех доступных дочерних объектов (работает в режиме Complex)
		/// </summary>
		public List<ReferenceObject> RecursiveLoad() => RecursiveLoad(true, null);

		/// <summary>
		/// Рекурсивная загрузка объекта и всех доступных дочерних объектов (работает в режиме Complex)
		/// </summary>
		public ValueTask<List<ReferenceObject>> RecursiveLoadAsync(CancellationToken token = default) => RecursiveLoadAsync(true, null, token);

		/// <summary>
		/// With reload false, the tree is first assembled from data that is already loaded; if any
		/// level is not fully loaded, that partial list is discarded and the loader fetches with
		/// maxCount -1.
		/// </summary>
		public List<ReferenceObject> RecursiveLoad(bool reload, LoadSettings loadSettings = null)
		{
			if (!reload)
			{
				var result = new List<ReferenceObject>();
				if (RecursiveLoad(result))
					return result;
			}

			return _loader.RecursiveLoad(-1, loadSettings ?? LoadSettings);
		}

		public async ValueTask<List<ReferenceObject>> RecursiveLoadAsync(bool reload, LoadSettings loadSettings = null, CancellationToken token = default)
		{
			if (!reload)
			{
				var result = new List<ReferenceObject>();
				if (await RecursiveLoadAsync(result).ConfigureAwait(false))
					return result;
			}

			return await _loader.RecursiveLoadAsync(-1, loadSettings ?? LoadSettings, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Рекурсивная загрузка уже загруженных объектов (без запросов к серверу)
		/// </summary>
		private bool RecursiveLoad(List<ReferenceObject> result)
		{
			// Если загрузка объектов не завершена, то работа метода невозможна
			if (State != LoadState.Loaded)
				return false;

			// Перебираем загруженные объекты
			foreach (var o in this)
			{
				// Добавляем в список результата текущий объект
				result.Add(o);
				// Выбираем ветку загружаемых ссылок
				ReferenceObjectCollection pc = _loader is ObjectComplexHierarchyLoader cl ? (cl.LoadParents ? o.Parents : o.Children) : o.Children;
				// Если ветка есть и не загружена полностью, то выходим
				if (pc != null && !pc.RecursiveLoad(result))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Same walk as the synchronous version. Example: this level holds A and B, A's Children is
		/// loaded with C, C's Children is loaded and empty, and B's Children is not Loaded; the
		/// result gets A, C, B and then false is returned, so the caller asks the loader.
		/// </summary>
		private async ValueTask<bool> RecursiveLoadAsync(List<ReferenceObject> result)
		{
			if (State != LoadState.Loaded)
				return false;

			foreach (ReferenceObject o in this)
			{
				result.Add(o);

				// With an ObjectComplexHierarchyLoader whose LoadParents is set, the walk goes up
				// through Parents instead of Children.
				ReferenceObjectCollection pc = _loader is ObjectComplexHierarchyLoader cl ? (cl.LoadParents ? o.Parents : o.Children) : o.Children;
				if (pc != null && !await pc.RecursiveLoadAsync(result).ConfigureAwait(false))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Рекурсивная загрузка объекта и всех доступных дочерних объектов (работает в режиме Complex)
		/// </summary>
		public List<ReferenceObject> RecursiveLoad(int maxCount, LoadSettings loadSettings = null)
		{
			// No local shortcut here: the request always goes to the loader.
			return _loader.RecursiveLoad(maxCount, loadSettings ?? LoadSettings);
		}

		/// <summary>
		/// Рекурсивная загрузка объекта и всех доступных дочерних объектов (работает в режиме Complex)
		/// </summary>
		public ValueTask<List<ReferenceObject>> RecursiveLoadAsync(int maxCount, LoadSettings loadSettings = null, CancellationToken token = default)
		{
			return _loader.RecursiveLoadAsync(maxCount, loadSettings ?? LoadSettings, token);
		}

		public List<ReferenceObject> RecursiveLoad(bool reload, int maxCount, LoadSettings loadSettings = null)
		{
			if (!reload)
			{
				var result = new List<ReferenceObject>();
				// The local shortcut does not apply maxCount, so a result built from loaded data
				// can hold more than maxCount objects.
				if (RecursiveLoad(result))
					return result;
			}
	
			return _loader.RecursiveLoad(maxCount, loadSettings ?? LoadSettings);
		}

		public async ValueTask<List<ReferenceObject>> RecursiveLoadAsync(bool reload, int maxCount, LoadSettings loadSettings = null, CancellationToken token = default)
		{
			if (!reload)
			{
				var result = new List<ReferenceObject>();
				if (await RecursiveLoadAsync(result).ConfigureAwait(false))
					return result;
			}

			return await _loader.RecursiveLoadAsync(maxCount, loadSettings ?? LoadSettings, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Рекурсивная загрузка всей доступной иерархии объекта (всех дочерних объектов, в том числе связи без привязки к инстансу). Параметр maxCount можно задать для ограничения количества объектов (если -1 то без ограничения).
		/// </summary>
		public List<DesktopObject> RecursiveLoadHierarchy(int maxCount = -1)
		{
			// Returns null rather than an empty list in the unsupported case, unlike
			// GetHierarchyLinks.
			if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex || !(_loader is ObjectComplexHierarchyLoaderBase))
				return null;

			// The type argument selects what the loader collects: DesktopObject here,
			// ComplexHierarchyLink in the Links variants; the collection's LoadSettings are always
			// used.
			return ((ObjectComplexHierarchyLoaderBase)_loader).RecursiveLoad<DesktopObject>(maxCount, LoadSettings);
		}

		/// <summary>
		/// Рекурсивная загрузка всей доступной иерархии объекта (всех дочерних объектов, в том числе связи без привязки к инстансу). Параметр maxCount можно задать для ограничения количества объектов (если -1 то без ограничения).
		/// </summary>
		public async ValueTask<List<DesktopObject>> RecursiveLoadHierarchyAsync(int maxCount = -1, CancellationToken token = default)
		{
			if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex || !(_loader is ObjectComplexHierarchyLoaderBase))
				return null;

			return await ((ObjectComplexHierarchyLoaderBase)_loader).RecursiveLoadAsync<DesktopObject>(maxCount, LoadSettings, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Рекурсивная загрузка всей доступной иерархии объекта (всех дочерних объектов, в том числе связи без привязки к инстансу). Параметр maxCount можно задать для ограничения количества объектов (если -1 то без ограничения).
		/// </summary>
		public List<ComplexHierarchyLink> RecursiveLoadHierarchyLinks(int maxCount = -1)
		{
			if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex || !(_loader is ObjectComplexHierarchyLoaderBase))
				return null;

			return ((ObjectComplexHierarchyLoaderBase)_loader).RecursiveLoad<ComplexHierarchyLink>(maxCount, LoadSettings);
		}

		/// <summary>
		/// Рекурсивная загрузка всей доступной иерархии объекта (всех дочерних объектов, в том числе связи без привязки к инстансу). Параметр maxCount можно задать для ограничения количества объектов (если -1 то без ограничения).
		/// </summary>
		public async ValueTask<List<ComplexHierarchyLink>> RecursiveLoadHierarchyLinksAsync(int maxCount = -1, CancellationToken token = default)
		{
			if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex || !(_loader is ObjectComplexHierarchyLoaderBase))
				return null;

			return await ((ObjectComplexHierarchyLoaderBase)_loader).RecursiveLoadAsync<ComplexHierarchyLink>(maxCount, LoadSettings, token).ConfigureAwait(false);
		}

		#region IList<ReferenceObject>

		public int IndexOf(ReferenceObject item)
		{
			// Null, or an object from another Reference, gives -1 without loading; any other item
			// loads everything before the search.
			if (item == null || item.Reference != Reference)
				return -1;

			Load();
			return _loader.IndexOf(item);
		}

		public ReferenceObject this[int index]
		{
			get
			{
				// A full load happens only when the index is past what is loaded; a negative index
				// skips loading and then throws.
				if (index >= _loader.CountLoaded)
					Load();

				if (index < 0 || index >= _loader.CountLoaded)
					throw new ArgumentOutOfRangeException();

				return _loader.GetObject(index);
			}
			set => throw new NotSupportedException();
		}

		void IList<ReferenceObject>.Insert(int index, ReferenceObject item) => throw new NotSupportedException();

		void IList<ReferenceObject>.RemoveAt(int index) => throw new NotSupportedException();

		#endregion

		#region ICollection<ReferenceObject>

		/// <summary>
		/// Empties the loader, so the next access that needs the contents loads again.
		/// </summary>
		public void Clear() => _loader.Clear();

		public bool Contains(ReferenceObject item)
		{
			// Membership is checked against the ParameterGroup, not the Reference as in IndexOf.
			if (item == null || item.Reference.ParameterGroup != Reference.ParameterGroup)
				return false;

			Load();
			return _loader.Contains(item);
		}

		/// <summary>
		/// Reports only what is loaded now and never triggers a load.
		/// </summary>
		public int CountLoaded => _loader.CountLoaded;

		public void CopyTo(ReferenceObject[] array, int arrayIndex)
		{
			Load();
			_loader.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Asks the loader for the count under the collection's LoadSettings instead of counting
		/// loaded objects.
		/// </summary>
		public int GetCount() => _loader.GetCount(LoadSettings);

		public ValueTask<int> GetCountAsync(CancellationToken token = default) => _loader.GetCountAsync(LoadSettings, token);

		/// <summary>
		/// Both interface Count properties load everything first, so LINQ Count() or List
		/// constructors on this collection trigger a full load.
		/// </summary>
		int ICollection<ReferenceObject>.Count => GetCountLoaded();

		int IReadOnlyCollection<ReferenceObject>.Count => GetCountLoaded();

		protected int GetCountLoaded()
		{
			Load();
			return CountLoaded;
		}

		bool ICollection<ReferenceObject>.IsReadOnly => true;

		void ICollection<ReferenceObject>.Add(ReferenceObject item) => throw new NotSupportedException();

		bool ICollection<ReferenceObject>.Remove(ReferenceObject item) => throw new NotSupportedException();

		#endregion

		public IEnumerator<ReferenceObject> GetEnumerator()
		{
			Load();
			// Enumerates the loader's objects after a full load.
			return (IEnumerator<ReferenceObject>)_loader.GetObjects(true).GetEnumerator();
		}

		public ReadOnlyCollection<ReferenceObject> GetObjects()
		{
			Load();
			return _loader.GetObjects(true).AsReadOnly();
		}

		public async ValueTask<ReadOnlyCollection<ReferenceObject>> GetObjectsAsync(CancellationToken token = default)
		{
			// Awaits the full load before wrapping the loader's objects as read-only.
			await LoadAsync(token).ConfigureAwait(false);
			return _loader.GetObjects(true).AsReadOnly();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}
}

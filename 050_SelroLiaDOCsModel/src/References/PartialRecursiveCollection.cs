using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Коллекция справочных объектов, загружаемых рекурсивно и по частям.
	/// </summary>
	public class PartialRecursiveCollection : IReferenceObjectCollection, IList<ReferenceObject>
	{
		/// <summary>
		/// Состояние загрузки коллекции.
		/// </summary>
		public LoadState State => _loader.State;

		/// <summary>
		/// Справочник.
		/// </summary>
		public Reference Reference => _loader.Object.Reference;

		/// <summary>
		/// Корневой объект, на основе которого создана данная коллекция.
		/// </summary>
		public ReferenceObject Parent => !_loader.Object.IsRoot ? _loader.Object : null;

		/// <summary>
		/// Смещение, используемое для загрузки.
		/// </summary>
		public int Offset { get; private set; }

		private readonly bool _isComplexLoader;
		private readonly ObjectLoaderBase _loader;
		internal PartialRecursiveCollection(ObjectLoaderBase loader)
		{
			_loader = loader;
			// Флаг на hierarchyType овешает на случай слишком старых бд, когда рефы грузились еще "старыми лоадерами" (если сейчас изменится вывод, то так можно будет определять этот случай (а по хорошему, надо просто переподключить старую базу к реальному серверу *_* ))
			_isComplexLoader = Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex && _loader is ObjectComplexHierarchyRecursiveLoader;
		}

		private LoadSettings LoadSettings => Reference.LoadSettings;

		/// <inheritdoc cref="Load(LoadSettings, int, int)"/>
		public int GetCount() => _loader.GetCount(LoadSettings);

		/// <inheritdoc cref="LoadAsync(LoadSettings, int, int, CancellationToken)"/>
		public ValueTask<int> GetCountAsync(CancellationToken token = default) => _loader.GetCountAsync(LoadSettings, token);

		/// <inheritdoc cref="Load(LoadSettings, int, int)"/>
		public void Load()
		{
			// A count of -1 loads all remaining elements.
			Load(-1, 0);
		}

		/// <inheritdoc cref="Load(LoadSettings, int, int)"/>
		public async ValueTask LoadAsync(CancellationToken token = default)
		{
			await LoadAsync(-1, 0, token).ConfigureAwait(false);
		}

		/// <inheritdoc cref="Load(LoadSettings, int, int)"/>
		public bool Load(int count, int offset = 0)
		{
			// Once the loader is Loaded, further calls do nothing and return false; Reload clears
			// the loader first so a full load can run again.
			if (_loader.State == LoadState.Loaded)
				return false;

			FixOffsetForLoad(ref offset);
			_loader.LoadNext(LoadSettings, count, offset);
			CompleteLoad(count, offset, null);

			return true;
		}

		/// <inheritdoc cref="Load(LoadSettings, int, int)"/>
		public async ValueTask<bool> LoadAsync(int count, int offset = 0, CancellationToken token = default)
		{
			if (_loader.State == LoadState.Loaded)
				return false;

			FixOffsetForLoad(ref offset);
			await _loader.LoadNextAsync(LoadSettings, count, offset, token).ConfigureAwait(false);
			await CompleteLoadAsync(count, offset, null, token).ConfigureAwait(false);

			return true;
		}

		/// <inheritdoc cref="Load(LoadSettings, int, int)"/>
		public bool Load(LoadSettings loadSettings)
		{
			return Load(loadSettings, -1, 0);
		}

		/// <inheritdoc cref="LoadAsync(LoadSettings, int, int, CancellationToken)"/>
		public ValueTask<bool> LoadAsync(LoadSettings loadSettings, CancellationToken token = default)
		{
			return LoadAsync(loadSettings, -1, 0, token);
		}

		/// <summary>
		/// Подгрузка элементов.
		/// </summary>
		/// <param name="loadSettings">Настройки загрузки.</param>
		/// <param name="count">
		/// Количество загружаемых элементов, -1 - загружать все.
		/// </param>
		/// <param name="offset">Смещение элементов.</param>
		public bool Load(LoadSettings loadSettings, int count, int offset = 0)
		{
			if (_loader.State == LoadState.Loaded)
				return false;

			FixOffsetForLoad(ref offset);
			// Null settings fall back to the reference settings for loading, but the original
			// argument, possibly null, is what CompleteLoad passes to Find.
			_loader.LoadNext(loadSettings ?? LoadSettings, count, offset);
			CompleteLoad(count, offset, loadSettings);

			return true;
		}

		/// <inheritdoc cref="Load(LoadSettings, int, int)"/>
		public async ValueTask<bool> LoadAsync(LoadSettings loadSettings, int count, int offset = 0, CancellationToken token = default)
		{
			if (_loader.State == LoadState.Loaded)
				return false;

			FixOffsetForLoad(ref offset);
			await _loader.LoadNextAsync(loadSettings ?? LoadSettings, count, offset, token).ConfigureAwait(false);
			await CompleteLoadAsync(count, offset, loadSettings, token).ConfigureAwait(false);

			return true;
		}

		/// <inheritdoc cref="Load(LoadSettings, int, int)"/>
		public bool Load(Action<ChunkObjectsArgs> onPartLoaded, int count = -1, int offset = 0, LoadSettings loadSettings = null)
		{
			if (_loader.State == LoadState.Loaded)
				return false;

			FixOffsetForLoad(ref offset);
			// onPartLoaded receives each chunk as the loader produces it; Offset and partial links
			// are updated only after all chunks.
			_loader.LoadChunk(onPartLoaded, loadSettings ?? LoadSettings, count, offset);
			CompleteLoad(count, offset, loadSettings);

			return true;
		}
		/// <inheritdoc cref="Load(LoadSettings, int, int)"/>
		public async IAsyncEnumerable<ChunkObjectsArgs> LoadAsync(int count = -1, int offset = 0, LoadSettings loadSettings = null, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token = default)
		{
			if (_loader.State == LoadState.Loaded)
			{
				// An already loaded collection yields one chunk at index 0 holding everything
				// loaded, or ChunkObjectsArgs.Empty when nothing is.
				var objects = _loader.GetObjects(false);
				yield return objects.IsNullOrEmpty() ? ChunkObjectsArgs.Empty : new ChunkObjectsArgs(0, objects);
				yield break;
			}

			FixOffsetForLoad(ref offset);

			// Chunks are passed on as they arrive; CompleteLoadAsync runs only if the caller
			// enumerates to the end.
			await foreach (var chunk in _loader.LoadChunkAsync(loadSettings ?? LoadSettings, count, offset, token).ConfigureAwait(false))
				yield return chunk;

			await CompleteLoadAsync(count, offset, loadSettings, token).ConfigureAwait(false);
		}
		/// <summary>
		/// Обновление коллекции. Очищает коллекцию и загружает значения заново.
		/// </summary>
		public void Reload()
		{
			Clear();
			Load();
		}

		/// <inheritdoc cref="Reload()"/>
		public ValueTask ReloadAsync(CancellationToken token = default)
		{
			Clear();
			return LoadAsync(token);
		}

		/// <summary>
		/// Отменяет загрузку данных этой коллекции, если загрузка происходила на отдельном потоке.
		/// </summary>
		[Obsolete("Use CancellationToken", true)]
		public void CancelLoad()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Возвращает загруженные связи сложной иерархии "Родитель-потомок -> потомки Родителя-потомка".
		/// </summary>
		/// <returns>Список связей или null, если коллекция загружалась не в структуре сложной иерархии.</returns>
		public List<ComplexHierarchyLink> GetLoadedHierarchyLinks()
		{
			if (!_isComplexLoader)
			{
				return null;
			}

			return ((ObjectComplexHierarchyRecursiveLoader)_loader).GetLinks();
		}

		/// <summary>
		/// Получение корневых объектов.
		/// </summary>
		public List<ReferenceObject> GetLoadedRoots()
		{
			// Roots are only available when the collection was built on the root of the reference.
			if (!_isComplexLoader || !_loader.Object.IsRoot)
				return null;

			return ((ObjectComplexHierarchyRecursiveLoader)_loader).GetRootObjects();
		}

		internal IEnumerable<ReferenceObject> GetChildrenSkippedObjects()
		{
			if (!_isComplexLoader)
				return Array.Empty<ReferenceObject>();

			return ((ObjectComplexHierarchyRecursiveLoader)_loader).GetChildrenSkippedObjects();
		}

		private void FixOffsetForLoad(ref int offset)
		{
			// NOTE: Полагаю, что если подгрузка с оффсетом больше чем мы загрузили до этого, то нет смысла грузить с оффест = первое что мы уже загружали, ибо мы уже за него чекнули, далее уже идём с него дальше (то есть грузим новое)
			if (offset > 0 && Reference.ParameterGroup.HierarchyType == Structure.ReferenceHierarchyType.Complex && _loader.State != LoadState.NotLoaded && offset > Offset)
				offset = Offset;
		}

		private void CompleteLoad(int count, int offset, LoadSettings loadSettings)
		{
			if (_isComplexLoader)
			{
				var loader = (ObjectComplexHierarchyRecursiveLoader)_loader;
				// Objects that were only partly loaded are found again with the same settings and
				// their links are updated, so the hierarchy links refer to complete objects.
				var partialLoaded = loader.GetPartialLoadedObjects();
				if (partialLoaded.Count > 0)
					loader.UpdatePartialLoadedLinks(Reference.Find(partialLoaded, loadSettings));
			}

			// Offset becomes the position after this page: count 20 at offset 40 gives 60. For
			// count -1 or 0 it becomes the number of loaded objects.
			Offset = count > 0 ? offset + count : CountLoaded;
		}
		private async ValueTask CompleteLoadAsync(int count, int offset, LoadSettings loadSettings, CancellationToken token)
		{
			if (_isComplexLoader)
			{
				var loader = (ObjectComplexHierarchyRecursiveLoader)_loader;
				var partialLoaded = loader.GetPartialLoadedObjects();
				if (partialLoaded.Count > 0)
					loader.UpdatePartialLoadedLinks(await Reference.FindAsync(partialLoaded, loadSettings, token).ConfigureAwait(false));
			}

			Offset = count > 0 ? offset + count : CountLoaded;
		}

		/// <inheritdoc/>
		public int IndexOf(ReferenceObject item)
		{
			// Objects of another reference are rejected without loading.
			if (item == null || item.Reference != Reference)
				return -1;

			// Forces a full load, so the index is the position among all objects, not just the
			// loaded page.
			Load();
			return _loader.IndexOf(item);
		}

		/// <inheritdoc cref="IList{T}.this"/>
		public ReferenceObject this[int index]
		{
			get
			{
				// An index beyond the loaded part triggers a full load before the range check, so
				// a partly loaded collection still answers any valid index.
				if (index >= _loader.CountLoaded)
					Load();

				if (index < 0 || index >= _loader.CountLoaded)
					throw new ArgumentOutOfRangeException();

				return _loader.GetObject(index);
			}

			set => throw new NotSupportedException();
		}

		void IList<ReferenceObject>.Insert(int index, ReferenceObject item)
		{
			throw new NotSupportedException();
		}

		void IList<ReferenceObject>.RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc/>
		public void Clear()
		{
			_loader.Clear();
		}

		/// <inheritdoc/>
		public bool Contains(ReferenceObject item)
		{
			if (item == null || item.Reference != Reference)
				return false;

			Load();
			return _loader.Contains(item);
		}

		/// <summary>
		/// Возвращает число загруженных элементов в этой коллекции.
		/// </summary>
		public int CountLoaded => _loader.CountLoaded;

		/// <inheritdoc/>
		public void CopyTo(ReferenceObject[] array, int arrayIndex)
		{
			Load();
			_loader.CopyTo(array, arrayIndex);
		}

		/// <inheritdoc cref="ICollection{T}.Count"/>
		int ICollection<ReferenceObject>.Count => GetCountLoaded();

		/// <inheritdoc cref="IReadOnlyCollection{T}.Count"/>
		int IReadOnlyCollection<ReferenceObject>.Count => GetCountLoaded();

		/// <summary>
		/// Общее число элементов в коллекции.
		/// </summary>
		protected int GetCountLoaded()
		{
			// Count through the collection interfaces loads the whole collection first, while
			// CountLoaded reports only what is loaded now.
			Load();
			return CountLoaded;
		}

		bool ICollection<ReferenceObject>.IsReadOnly => true;

		void ICollection<ReferenceObject>.Add(ReferenceObject item)
		{
			throw new NotSupportedException();
		}

		bool ICollection<ReferenceObject>.Remove(ReferenceObject item)
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc/>
		public IEnumerator<ReferenceObject> GetEnumerator()
		{
			// Enumeration loads everything first, so a foreach over a partly loaded collection
			// sees all objects.
			Load();
			return _loader.GetObjects(true).GetEnumerator();
		}

		/// <inheritdoc cref="PartialRecursiveCollection.GetEnumerator"/>
		public ReadOnlyCollection<ReferenceObject> GetObjects()
		{
			Load();
			return _loader.GetObjects(true).AsReadOnly();
		}

		/// <inheritdoc cref="PartialRecursiveCollection.GetEnumerator"/>
		public async ValueTask<ReadOnlyCollection<ReferenceObject>> GetObjectsAsync(CancellationToken token = default)
		{
			// Loads everything first, like GetObjects, then returns all loaded objects read-only.
			await LoadAsync(token).ConfigureAwait(false);
			return _loader.GetObjects(true).AsReadOnly();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.References.Characteristics;
using SelroLia.DOCs.Model.References.Links.Extensions;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC.Client;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using LinkType = SelroLia.DOCs.Model.Structure.LinkType;

namespace SelroLia.DOCs.Model.References.Links
{
	/// <summary>
	/// Представляет связь 1:N из объекта-владельца с объектами другой справочной информации.
	/// </summary>
	public class OneToManyLink : OneToManyRelation
	{
		/// <summary>
		/// Объекты, добавленные, но еще не записанные в БД.
		/// Может быть <see cref="ObjectHashSet{Int32,ReferenceObject}"/> или <see cref="ObjectHashSet{Int32,VersionKey}"/>.
		/// </summary>
		private IObjectHashSet _addedObjects;

		/// <summary>
		/// Объекты, удаленные, для которых не записана информация об удалении в БД.
		/// Может быть <see cref="ObjectHashSet{Int32,ReferenceObject}"/> или <see cref="ObjectHashSet{Int32,VersionKey}"/>.
		/// </summary>
		private IObjectHashSet _deletedObjects;
		/// <summary>
		/// Состояние объекта, содержащегося в контексте связи.
		/// </summary>
		private Dictionary<int, byte[]> _objectContext;
		/// <summary>
		/// Ключ связи "один ко многим".
		/// </summary>
		private OneToManyLinkKey _linkKey;
		/// <summary>
		/// Признак, что во время добавления объекта было исключение.
		/// </summary>
		private bool _onObjectAddedException;

		/// <summary>
		/// A new master has no links on the server, so it starts with a complete empty key list and
		/// never queries for them.
		/// </summary>
		internal OneToManyLink(ParameterGroup linkGroup, OneToManyRelationManager manager)
			: base(linkGroup, manager)
		{
			if (this.Master.IsNew)
				this.SetEmptyObjectKeys(false);
		}

		/// <summary>
		/// Есть ли несохранённые изменения в связи.
		/// </summary>
		public override bool IsModified
		{
			get
			{
				return (_addedObjects != null && _addedObjects.Count > 0) || (_deletedObjects != null && _deletedObjects.Count > 0);
			}
		}

		/// <summary>
		/// Возвращает <see langword="true"/>.
		/// </summary>
		public override bool IsLinkOneToMany => true;

		internal LinkLoader Loader => Objects._loader as LinkLoader;

		/// <summary>
		/// Created on first write. Readers use _linkKey directly, so reading never allocates.
		/// </summary>
		private OneToManyLinkKey LinkKey => _linkKey ??= new OneToManyLinkKey();

		internal List<VersionKey> SourceObjectKeys
		{
			get => _linkKey?.SourceObjectKeys;
			private set => LinkKey.SourceObjectKeys = value;
		}

		internal bool IsPartialLoadObjectKeys
		{
			get => _linkKey?.IsPartialLoadObjectKeys ?? false;
			private set => LinkKey.IsPartialLoadObjectKeys = value;
		}

		/// <summary>
		/// Таблица со списком объектов связи одного объекта-владельца связи уже загружена.
		/// </summary>
		public sealed override bool IsLinkedObjectIdsLoaded
		{
			// Partially loaded keys do not count as loaded, so callers keep asking the server for
			// the rest.
			get { return _linkKey != null && SourceObjectKeys != null && !IsPartialLoadObjectKeys; }
		}

		/// <summary>
		/// Определяет, пуст ли список объектов связи.
		/// </summary>
		public sealed override bool IsEmptyLinkedObjectsId
		{
			get
			{
				return this.IsLinkedObjectIdsLoaded && _linkKey.SourceObjectKeys.Count == 0;
			}
		}

		/// <summary>
		/// Загружает и возвращает список идентификаторов объектов связи.
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// Если список объектов связи еще не был проинициализирован.
		/// Обычно это происходит, если объект-владелец связи содержит более чем 50 объектов связи и ни одна из информационных таблиц связи этого объекта массовой загрузки не была загружена.
		/// </exception>
		public List<int> GetLinkedObjectsId()
		{
			return GetLinkedObjectsKeys().Select(k => k.Id).ToList();
		}

		/// <summary>
		/// Загружает и возвращает список идентификаторов объектов связи асинхронно.
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// Если список объектов связи еще не был проинициализирован.
		/// Обычно это происходит, если объект-владелец связи содержит более чем 50 объектов связи и ни одна из информационных таблиц связи этого объекта массовой загрузки не была загружена.
		/// </exception>
		public async ValueTask<List<int>> GetLinkedObjectsIdAsync(CancellationToken token = default)
		{
			return (await this.GetLinkedObjectsKeysAsync(token).ConfigureAwait(false))
				.Select(k => k.Id)
				.ToList();
		}

		/// <summary>
		/// Возвращает объекты связи с типом <typeparamref name="TReferenceObject"/>.
		/// </summary>
		/// <typeparam name="TReferenceObject">Тип объектов связи.</typeparam>
		public sealed override IEnumerable<TReferenceObject> GetLinkedObjects<TReferenceObject>()
		{
			if (this.IsEmptyLinkedObjects)
				return Array.Empty<TReferenceObject>();

			var objects = this.LinkReference.Objects;
			if (objects.State != LoadState.Loaded)
				LoadLinkedObjects(objects);

			return objects.OfType<TReferenceObject>();
		}

		/// <summary>
		/// Возвращает объекты связи с типом <typeparamref name="TReferenceObject"/> асинхронно.
		/// </summary>
		/// <typeparam name="TReferenceObject">Тип объектов связи.</typeparam>
		public sealed override async ValueTask<IEnumerable<TReferenceObject>> GetLinkedObjectsAsync<TReferenceObject>(
			CancellationToken token = default)
		{
			if (this.IsEmptyLinkedObjects)
				return Array.Empty<TReferenceObject>();

			var objects = this.LinkReference.Objects;
			if (objects.State != LoadState.Loaded)
				await LoadLinkedObjectsAsync(objects, token).ConfigureAwait(false);

			return objects.OfType<TReferenceObject>();
		}

		/// <summary>
		/// Once the ids are known, objects are copied from a reference that already holds them: a
		/// static slave reference, the master's own reference for a link to the same group, or the
		/// storage. Only if none of these applies does a normal load run.
		/// </summary>
		private void LoadLinkedObjects(ReferenceObjectCollection objects)
		{
			if (IsLinkedObjectIdsLoaded)
			{
				var slave = LinkGroup.SlaveGroup?.ReferenceInfo;
				if (slave != null)
				{
					if (slave.IsStatic)
					{
						var slaveReference = slave.CreateReference();
						CopyObjectToLink(objects, slaveReference);
						return;
					}

					// The link points back into the master's own group, so the master's reference
					// already holds the linked objects.
					if (slave.Id == LinkGroup.MasterGroup.Id)
					{
						CopyObjectToLink(objects, Master.Reference);
						return;
					}

					var slaveStorageReference = RootMasterReference.FindStorageInReference()?.Get(LinkGroup.SlaveGroupId, forLoad: false);
					if (slaveStorageReference != null)
					{
						CopyObjectToLink(objects, slaveStorageReference);
						return;
					}
				}
			}

			objects.Load();
		}

		private async ValueTask LoadLinkedObjectsAsync(ReferenceObjectCollection objects, CancellationToken token)
		{
			if (IsLinkedObjectIdsLoaded)
			{
				var slave = LinkGroup.SlaveGroup?.ReferenceInfo;
				if (slave != null)
				{
					if (slave.IsStatic)
					{
						var slaveReference = slave.CreateReference();
						await CopyObjectToLinkAsync(objects, slaveReference, token).ConfigureAwait(false);
						return;
					}

					if (slave.Id == LinkGroup.MasterGroup.Id)
					{
						await CopyObjectToLinkAsync(objects, Master.Reference, token).ConfigureAwait(false);
						return;
					}

					var slaveStorageReference = RootMasterReference.FindStorageInReference()?.Get(LinkGroup.SlaveGroupId, forLoad: false);

					if (slaveStorageReference != null)
					{
						await CopyObjectToLinkAsync(objects, slaveStorageReference, token).ConfigureAwait(false);
						return;
					}
				}
			}

			await objects.LoadAsync(token).ConfigureAwait(false);
		}

		/// <summary>
		/// Unlike the lookup during loading, this uses the storage with forLoad true and does not
		/// check it for null.
		/// </summary>
		internal void CopyObjectToLink()
		{
			var slaveReference = this.RootMasterReference.FindStorageInReference().Get(this.LinkGroup.SlaveGroupId, forLoad: true);

			CopyObjectToLink(LinkReference.Objects, slaveReference);
		}

		/// <summary>
		/// Objects that cannot be found or copied are skipped silently, so the loaded set can be
		/// smaller than SourceObjectKeys.
		/// </summary>
		private void CopyObjectToLink(ReferenceObjectCollection objects, Reference reference)
		{
			var findObjects = reference.CheckActualAndFind(SourceObjectKeys, null);

			var copyObjects = new List<ReferenceObject>(this.SourceObjectKeys.Count);

			foreach (ReferenceObject findObject in findObjects)
			{
				var copyObject = findObject.CopyTo(objects.Reference, ReferenceObject.CopyToOptions.CopyHierarchy | ReferenceObject.CopyToOptions.CopyLinks);

				if (copyObject is null)
					continue;

				copyObjects.Add(copyObject);
			}

			objects._loader.SetObjects(copyObjects);
		}

		private async ValueTask CopyObjectToLinkAsync(ReferenceObjectCollection objects,
			Reference reference, CancellationToken token)
		{
			var findObjects = await reference.CheckActualAndFindAsync(
					SourceObjectKeys,
					null,
					token: token)
				.ConfigureAwait(false);

			var copyObjects = new List<ReferenceObject>(this.SourceObjectKeys.Count);

			foreach (ReferenceObject findObject in findObjects)
			{
				var copyObject = findObject.CopyTo(objects.Reference, ReferenceObject.CopyToOptions.CopyHierarchy | ReferenceObject.CopyToOptions.CopyLinks);

				if (copyObject is null)
					continue;

				copyObjects.Add(copyObject);
			}

			objects._loader.SetObjects(copyObjects);
		}

		/// <summary>
		/// Sets the cached keys. A complete empty list also clears the loaded objects, so the two
		/// stay consistent.
		/// </summary>
		internal void SetObjectKeys(List<VersionKey> linkedObjectKeys, bool isPartialLoad = false)
		{
			if (linkedObjectKeys is null)
				throw new ArgumentNullException(nameof(linkedObjectKeys));

			if (!isPartialLoad && linkedObjectKeys.Count == 0)
				ClearObjects(true);

			this.SourceObjectKeys = linkedObjectKeys;
			this.IsPartialLoadObjectKeys = isPartialLoad;
		}

		internal void SetEmptyObjectKeys(bool isPartialLoad = false)
		{
			this.SetObjectKeys(new List<VersionKey>(), isPartialLoad);
		}

		/// <summary>
		/// An empty input is stored as complete empty keys, not as loader objects. This keeps the
		/// link treated as known to be empty without touching the loader.
		/// </summary>
		internal void SetObjects(List<ReferenceObject> objects)
		{
			if (objects.Count == 0)
			{
				this.SetEmptyObjectKeys(false);
				return;
			}

			this.SetObjectsInLoader(objects);
		}

		/// <summary>
		/// Dropping the keys means ids are derived from the loaded objects from now on.
		/// </summary>
		internal void SetObjectsInLoader(List<ReferenceObject> objects)
		{
			_linkKey = null;
			Loader?.SetObjects(objects);
		}

		/// <summary>
		/// Fills the loader from the reference cache using the current keys. It does nothing if the
		/// keys are empty or the objects are already loaded.
		/// </summary>
		internal void FillObjectsFromKey(Reference reference)
		{
			if (reference is null)
				throw new ArgumentNullException(nameof(reference));

			if (SourceObjectKeys is null)
				throw new InvalidOperationException(nameof(SourceObjectKeys));

			if (SourceObjectKeys.Count == 0)
				return;

			var objects = this.LinkReference.Objects;
			var objectLoader = objects._loader;
			if (objectLoader.State == LoadState.Loaded)
				return;

			var ids = new int[SourceObjectKeys.Count];
			for (var i = 0; i < SourceObjectKeys.Count; i++)
				ids[i] = SourceObjectKeys[i].Id;

			// Only cached objects are returned, so fewer objects than keys may come back. That is
			// why a partial key list marks the loader as only partly loaded.
			var linkedObjects = reference.Cache.GetObjects(ids);

			if (linkedObjects.Count > 0)
			{
				var newReference = this.LinkReference;
				var newObjects = new List<ReferenceObject>(linkedObjects.Count);

				foreach (ReferenceObject linkedObject in linkedObjects)
					newObjects.Add(linkedObject.CopyTo(newReference, skipLinks: false));

				linkedObjects = newObjects;
			}

			objectLoader.SetObjects(linkedObjects);

			if (this.IsPartialLoadObjectKeys)
				objectLoader.State = LoadState.PartLoaded;
		}

		/// <summary>
		/// For a saved master with no keys and no edits this returns null, which tells callers to
		/// load the keys. For a new master an empty list is set instead, because the server has
		/// nothing to return.
		/// </summary>
		private List<VersionKey> GetSourceObjectKeys()
		{
			if (this._linkKey is null && !this.IsModified)
			{
				if (this.Master.IsNew)
					this.SourceObjectKeys = new List<VersionKey>();
			}

			return this.SourceObjectKeys;
		}

		/// <summary>
		/// Возвращает список объектов связи из источника объекта-владельца связи.
		/// </summary>
		public List<ReferenceObject> GetObjectsFromReference(
			Reference reference = null,
			StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None,
			bool onlyLoadedData = false)
		{
			ValidateReference(ref reference);

			var sourceObjectKeys = GetSourceObjectKeys();

			// Checked after GetSourceObjectKeys, because a new master may have received an empty
			// list just above.
			if (this.IsEmptyLinkedObjectsId)
				return new List<ReferenceObject>();

			// onlyLoadedData accepts partially loaded keys instead of fetching the remainder from
			// the server.
			if (sourceObjectKeys != null && (onlyLoadedData || !this.IsPartialLoadObjectKeys))
				return reference.CheckActualAndFind(sourceObjectKeys, null);

			// Objects that are already loaded are turned into keys without calling the server.
			if (IsLinkedReferenceInitialized)
			{
				var objects = Objects;
				if (objects.State == LoadState.Loaded)
					return FillLoadedObjects(reference, objects);
			}

			// Partial or missing keys lead to a server query through a relation tree filtered to
			// this link only.
			this.LoadLinkedObjectKeysFromServer(reference, loadSettings);

			return reference.CheckActualAndFind(SourceObjectKeys, null);
		}

		/// <summary>
		/// Возвращает список объектов связи из источника объекта-владельца связи асинхронно.
		/// </summary>
		public async ValueTask<List<ReferenceObject>> GetObjectsFromReferenceAsync(
			Reference reference = null,
			StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None,
			bool onlyLoadedData = false,
			CancellationToken token = default)
		{
			ValidateReference(ref reference);

			var sourceObjectKeys = GetSourceObjectKeys();

			if (this.IsEmptyLinkedObjectsId)
				return new List<ReferenceObject>();

			if (sourceObjectKeys != null && (onlyLoadedData || !this.IsPartialLoadObjectKeys))
				return await reference.CheckActualAndFindAsync(sourceObjectKeys, null, token: token)
					.ConfigureAwait(false);

			if (IsLinkedReferenceInitialized)
			{
				var objects = Objects;
				if (objects.State == LoadState.Loaded)
					return FillLoadedObjects(reference, objects);
			}

			await this.LoadLinkedObjectKeysFromServerAsync(reference, loadSettings, token).ConfigureAwait(false);

			return await reference.CheckActualAndFindAsync(SourceObjectKeys, null, token: token)
				.ConfigureAwait(false);
		}

		/// <summary>
		/// Пытается загрузить данные из Кэша без обращения к серверу.
		/// </summary>
		private void FillLoadedObjectsFromCache(
			Reference reference = null,
			StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None,
			bool onlyLoadedData = false)
		{
			ValidateReference(ref reference);

			var sourceObjectKeys = GetSourceObjectKeys();

			if (sourceObjectKeys != null && (onlyLoadedData || !this.IsPartialLoadObjectKeys))
				return;

			if (IsLinkedReferenceInitialized)
			{
				var objects = Objects;
				if (objects.State == LoadState.Loaded)
				{
					FillLoadedObjects(reference, objects);
					return;
				}
			}

			this.LoadLinkedObjectKeysFromServer(reference, loadSettings);
		}

		/// <summary>
		/// Пытается загрузить данные из Кэша без обращения к серверу асинхронно.
		/// </summary>
		private async ValueTask FillLoadedObjectsFromCacheAsync(
			Reference reference = null,
			StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None,
			bool onlyLoadedData = false,
			CancellationToken token = default)
		{
			ValidateReference(ref reference);

			var sourceObjectKeys = GetSourceObjectKeys();

			if (sourceObjectKeys != null && (onlyLoadedData || !this.IsPartialLoadObjectKeys))
				return;

			if (IsLinkedReferenceInitialized)
			{
				var objects = Objects;

				if (objects.State == LoadState.Loaded)
				{
					FillLoadedObjects(reference, objects);
					return;
				}
			}

			await this.LoadLinkedObjectKeysFromServerAsync(reference, loadSettings, token).ConfigureAwait(false);
		}

		/// <summary>
		/// Same decision order as GetObjectsFromReference, but partial keys always trigger a
		/// reload, and full loading of a static reference is forbidden.
		/// </summary>
		internal IEnumerable<VersionKey> GetLinkedObjectsKeys()
		{
			var sourceObjectKeys = GetSourceObjectKeys();

			if (sourceObjectKeys != null && !this.IsPartialLoadObjectKeys)
				return sourceObjectKeys;

			if (IsLinkedReferenceInitialized)
			{
				var objects = Objects;
				if (objects.State == LoadState.Loaded)
					return objects.Select(obj => new VersionKey(obj));
			}

			// The storage reference is preferred. If there is none, a fresh reference for the
			// slave group is created, and with neither the call throws.
			var reference = RootMasterReference.Storage?.Get(LinkGroup.SlaveGroupId, forLoad: false)
							?? LinkGroup.SlaveGroup?.ReferenceInfo.CreateReference()
							?? throw new InvalidOperationException(
								string.Format(SelroLia.DOCs.Resources.Strings.Messages.ReferenceNotFoundFormat, LinkGroup.SlaveGroupId));
			LoadLinkedObjectKeysFromServer(reference, StaticReferenceLoadSettings.ForbidFullLoading);

			return SourceObjectKeys;
		}

		private async ValueTask<IEnumerable<VersionKey>> GetLinkedObjectsKeysAsync(CancellationToken token)
		{
			var sourceObjectKeys = GetSourceObjectKeys();

			if (sourceObjectKeys != null && !this.IsPartialLoadObjectKeys)
				return sourceObjectKeys;

			if (IsLinkedReferenceInitialized)
			{
				var objects = Objects;
				if (objects.State == LoadState.Loaded)
					return objects.Select(obj => new VersionKey(obj));
			}

			var reference = RootMasterReference.Storage?.Get(LinkGroup.SlaveGroupId, forLoad: false)
							?? LinkGroup.SlaveGroup?.ReferenceInfo.CreateReference()
							?? throw new InvalidOperationException(
								string.Format(SelroLia.DOCs.Resources.Strings.Messages.ReferenceNotFoundFormat, LinkGroup.SlaveGroupId));

			await LoadLinkedObjectKeysFromServerAsync(reference, StaticReferenceLoadSettings.ForbidFullLoading, token)
				.ConfigureAwait(false);

			return SourceObjectKeys;
		}

		/// <summary>
		/// Rebuilds the key list from loaded objects found in the cache. Because the keys are
		/// marked complete, later reads skip the server.
		/// </summary>
		private List<ReferenceObject> FillLoadedObjects(Reference reference, ReferenceObjectCollection objects)
		{
			var linkedObjects = LinkInfo.GetLoadedObjectsFromCache(reference, objects);

			var linkedObjectKeys = new List<VersionKey>(linkedObjects.Count);
			for (int i = 0; i < linkedObjects.Count; i++)
				linkedObjectKeys.Add(new VersionKey(linkedObjects[i]));

			SetObjectKeys(linkedObjectKeys);

			return linkedObjects;
		}

		/// <summary>
		/// Loads only this link's relation for the master. The tree may already have set
		/// SourceObjectKeys as a side effect; otherwise the keys are read from the tree's id map.
		/// </summary>
		private void LoadLinkedObjectKeysFromServer(Reference reference,
			StaticReferenceLoadSettings loadSettings)
		{
			var settings = new LoadSettings(Master.Reference.ParameterGroup);
			var linkSettings = settings.AddRelation(LinkGroup);
			linkSettings.StaticReferenceSettings = loadSettings;
			linkSettings.StaticReference = reference;

			var tree = new RelationTree(Master);
			tree.Fill(settings);

			if (SourceObjectKeys is null)
			{
				var relation = tree.Relations.FirstOrDefault(r => r.LoadSettings == linkSettings)
							   ?? throw new InvalidOperationException(LinkGroup.Name);

				// If the id map is not an IdLinkMap, the keys stay null, SetObjectKeys throws
				// ArgumentNullException, and the error check below is not reached.
				var linkedObjectKeys = (relation.IdMap as RelationTree.IdLinkMap)
					?.GetKeys(Master.Id);

				SetObjectKeys(linkedObjectKeys);
			}

			// Reaching this point with null keys means the server returned no data for the link.
			if (SourceObjectKeys is null)
				throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.LoadingLinkDataError, LinkGroup));
		}

		private async ValueTask LoadLinkedObjectKeysFromServerAsync(Reference reference,
			StaticReferenceLoadSettings loadSettings, CancellationToken token)
		{
			var settings = new LoadSettings(Master.Reference.ParameterGroup);
			var linkSettings = settings.AddRelation(LinkGroup);
			linkSettings.StaticReferenceSettings = loadSettings;
			linkSettings.StaticReference = reference;

			var tree = new RelationTree(Master);
			await tree.FillAsync(settings, token).ConfigureAwait(false);

			if (SourceObjectKeys is null)
			{
				var relation = tree.Relations.FirstOrDefault(r => r.LoadSettings == linkSettings)
							   ?? throw new InvalidOperationException(LinkGroup.Name);

				var linkedObjectKeys = (relation.IdMap as RelationTree.IdLinkMap)
					?.GetKeys(Master.Id);

				SetObjectKeys(linkedObjectKeys);
			}

			if (SourceObjectKeys is null)
				throw new InvalidOperationException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.LoadingLinkDataError, LinkGroup));
		}

		/// <summary>
		/// Pending sets are keyed by object id, so an object and its key with the same id count as
		/// one entry.
		/// </summary>
		internal virtual IObjectHashSet CreateReferenceObjectHashSet(IObjectHashSet other = null)
		{
			return new ObjectHashSet<int, ReferenceObject>(ro => ro.Id, key => key.Id, other);
		}

		internal virtual IObjectHashSet CreateObjectKeyHashSet(IObjectHashSet other = null)
		{
			return new ObjectHashSet<int, VersionKey>(key => key.Id, key => key.Id, other);
		}

		/// <summary>
		/// Дополнительные проверки перед началом добавления объекта.
		/// </summary>
		/// <param name="linkedObject">Добавляемый объект.</param>
		private void ValidateAddChange(ReferenceObject linkedObject)
		{
			if (linkedObject is null)
				throw new ArgumentNullException(nameof(linkedObject));

			if (linkedObject.Reference.Id != LinkGroup.SlaveGroupId)
			{
				throw new ArgumentException(
					string.Format(SelroLia.DOCs.Resources.Strings.Messages.AddingLinkedObjectIsNotInRequiredReferenceError,
						linkedObject, LinkReference, LinkReference.ParameterGroup), nameof(linkedObject));
			}

			if (linkedObject.Reference.ParameterGroup.IsTableOneToMany && RootMasterObject != linkedObject.Reference.LinkInfo.RootMasterObject)
			{
				throw new ArgumentException(
					string.Format(SelroLia.DOCs.Resources.Strings.Messages.LinkedListObjectMustHaveSameReferenceObjectError,
						RootMasterObject), nameof(linkedObject));
			}

			// Проверка, не добавляется ли объект, который еще не создан,
			// чтобы на вызывающей стороне не выполнилась полная загрузка
			if (linkedObject._baseObject.Id == 0)
			{
				throw new ArgumentException(
					string.Format(SelroLia.DOCs.Resources.Strings.Messages.CanNotCreateLinkToNewObjectError,
						linkedObject));
			}

			var allowedClassesToLink = GetAllowedClassesToLink();
			if (allowedClassesToLink.Count > 0 && !allowedClassesToLink.Contains(linkedObject.Class))
			{
				throw new ArgumentException(
					string.Format(SelroLia.DOCs.Resources.Strings.Messages.CanNotAddLinkedObjectWithClass,
						linkedObject.Class, this));
			}

			Master.ValidateChanging();
		}

		/// <summary>
		/// Добавляет объект в эту коллекцию связей.
		/// </summary>
		/// <returns>
		/// Возвращает добавленный объект, если объект был добавлен в коллекцию,
		/// в противном случае возвращает <see langword="null"/>.
		/// </returns>
		public ReferenceObject AddLinkedObject(ReferenceObject linkedObject)
		{
			// Reset on every add so that a flag left over from an earlier failed add cannot hide
			// the events of a later deletion.
			_onObjectAddedException = false;
			ValidateAddChange(linkedObject);

			try
			{
				if (!Master.RaiseChangingLink(this, linkedObject, null))
					return null;

				// The full list is loaded so that Contains can detect an object that is already
				// linked. If it is already there, null is returned and nothing changes.
				Objects.Load();

				if (Objects.Contains(linkedObject))
					return null;

				// From here on the copy stands for the object: it is what the event receives and
				// what the method returns.
				linkedObject = this.ToAddObjectContainer(linkedObject, true);

				Master.RaiseLinkChanged(this, linkedObject, null);
			}
			catch
			{
				_onObjectAddedException = true;
				throw;
			}

			return linkedObject;
		}

		/// <summary>
		/// Добавляет объект в эту коллекцию связей асинхронно.
		/// </summary>
		/// <returns>
		/// Возвращает добавленный объект, если объект был добавлен в коллекцию,
		/// в противном случае возвращает <see langword="null"/>.
		/// </returns>
		public async ValueTask<ReferenceObject> AddLinkedObjectAsync(ReferenceObject linkedObject, CancellationToken token = default)
		{
			_onObjectAddedException = false;
			ValidateAddChange(linkedObject);

			try
			{
				if (!Master.RaiseChangingLink(this, linkedObject, null))
					return null;

				await Objects.LoadAsync(token).ConfigureAwait(false);

				if (Objects.Contains(linkedObject))
					return null;

				linkedObject = this.ToAddObjectContainer(linkedObject, true);

				Master.RaiseLinkChanged(this, linkedObject, null);
			}
			catch
			{
				_onObjectAddedException = true;
				throw;
			}

			return linkedObject;
		}

		private static bool RemoveObjectFromHashSet(IObjectHashSet hashSet, ReferenceObject referenceObject)
		{
			if (hashSet == null)
				return false;

			if (hashSet is IObjectHashSet<ReferenceObject> referenceHashSet)
				return referenceHashSet.Remove(referenceObject);

			if (hashSet is IObjectHashSet<VersionKey> keyHashSet)
				return keyHashSet.Remove(VersionKey.Get(referenceObject));

			return false;
		}

		/// <summary>
		/// Lets the master's changing handlers veto an add that is made through the linked
		/// collection itself.
		/// </summary>
		internal override bool OnBeforeObjectAdded(ReferenceObject referenceObject)
		{
			return Master.RaiseChangingLink(this, referenceObject, null);
		}

		/// <summary>
		/// Called when an object is added through the collection rather than through this class. It
		/// updates the source keys and the pending sets without copying the object.
		/// </summary>
		internal override void OnObjectAdded(ReferenceObject referenceObject)
		{
			// An empty link is not yet loaded, so there is no loader state to update.
			if (this.State != LoadState.NotLoaded)
				Loader.AddObject(referenceObject);

			// Может быть применено после того, как объект был добавлен
			var sourceObjectKeys = SourceObjectKeys;
			if (sourceObjectKeys != null)
			{
				var currentObjectId = referenceObject._baseObject.Id;
				// Guards against the object already being in the list when the keys were filled
				// after the add.
				if(!sourceObjectKeys.Any(t => t.Id == currentObjectId))
					sourceObjectKeys.Add(new VersionKey(currentObjectId, referenceObject._baseObject.ObjectInfo.Version));
			}

			// Pending sets are kept only while the master is being edited. Re-adding an object
			// that is pending deletion just cancels the deletion.
			if (Master.Changing && !RemoveObjectFromHashSet(_deletedObjects, referenceObject))
			{
				if (this._addedObjects is null)
					this._addedObjects = this.CreateReferenceObjectHashSet();

				if (this._addedObjects is IObjectHashSet<ReferenceObject> referenceObjectSet)
					referenceObjectSet.Add(referenceObject);
				else if (this._addedObjects is IObjectHashSet<VersionKey> keySet)
					keySet.Add(new VersionKey(referenceObject));
			}

			Master.RaiseLinkChanged(this, referenceObject, null);
		}

		/// <summary>
		/// Добавление объекта в коллекцию объектов связи без копирования в режиме проектной документации.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Если текущее состояние объектов не загружено, происходит загрузка объектов.
		/// Объекты для загрузки может хранить коллекция или загружать с сервера.
		/// </para>
		/// <para>
		/// Методы загружает минимальное количество данных с сервера,
		/// но вызов с исключением <see cref="SelroLia.DOCs.RPC.RPCServerObjectException"/>, если объект отсутствует в базе данных.
		/// </para>
		/// </remarks>
		/// <param name="linkedObject">Объект, который нужно добавить в коллекцию объектов.</param>
		/// <returns>Возвращает добавленный объект или <see langword="null"/>, если этого сделать не удается.</returns>
		/// <exception cref="SelroLia.DOCs.RPC.RPCServerObjectException">
		/// Объекта не существует в базе данных.
		/// </exception>
		/// <exception cref="System.ArgumentNullException">Параметр <paramref name="linkedObject"/> не может быть пустой ссылкой.</exception>
		/// <exception cref="System.ArgumentException">Параметр <paramref name="linkedObject"/> не принадлежит справочным данным, которые определяются параметром <see cref="OneToManyLink.LinkReference"/>.</exception>
		public ReferenceObject AddLinkedObjectWithNoCopy(ReferenceObject linkedObject)
		{
			_onObjectAddedException = false;
			ValidateAddChange(linkedObject);

			try
			{
				if (!Master.RaiseChangingLink(this, linkedObject, null))
					return null;

				// Fills SourceObjectKeys from the cache or from the server without fully loading
				// the objects. If it cannot, it throws, so sourceObjectKeys below is never null.
				FillLoadedObjectsFromCache(linkedObject.Reference, StaticReferenceLoadSettings.ForbidFullLoading);

				var sourceObjectKeys = SourceObjectKeys;
				var linkedObjectKey = new VersionKey(linkedObject);
				// Duplicates are compared by id only. A second version of the same object counts
				// as already linked.
				if (sourceObjectKeys.Any(k => k.Id == linkedObjectKey.Id))
					return null;

				this.ToAddObjectContainer(sourceObjectKeys, linkedObjectKey);

				Master.RaiseLinkChanged(this, linkedObject, null);
			}
			catch
			{
				_onObjectAddedException = true;
				throw;
			}

			return linkedObject;
		}

		/// <summary>
		/// Добавление объекта в коллекцию объектов связи без копирования в режиме проектной документации асинхронно.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Если текущее состояние объектов не загружено, происходит загрузка объектов.
		/// Объекты для загрузки может хранить коллекция или загружать с сервера.
		/// </para>
		/// <para>
		/// Методы загружает минимальное количество данных с сервера,
		/// но вызов с исключением <see cref="SelroLia.DOCs.RPC.RPCServerObjectException"/>, если объект отсутствует в базе данных.
		/// </para>
		/// </remarks>
		/// <param name="linkedObject">Объект, который нужно добавить в коллекцию объектов.</param>
		/// <returns>Возвращает добавленный объект или <see langword="null"/>, если этого сделать не удается.</returns>
		/// <exception cref="SelroLia.DOCs.RPC.RPCServerObjectException">
		/// Объекта не существует в базе данных.
		/// </exception>
		/// <exception cref="System.ArgumentNullException">Параметр <paramref name="linkedObject"/> не может быть пустой ссылкой.</exception>
		/// <exception cref="System.ArgumentException">Параметр <paramref name="linkedObject"/> не принадлежит справочным данным, которые определяются параметром <see cref="OneToManyLink.LinkReference"/>.</exception>
		public async ValueTask<ReferenceObject> AddLinkedObjectWithNoCopyAsync(ReferenceObject linkedObject, CancellationToken token = default)
		{
			_onObjectAddedException = false;
			ValidateAddChange(linkedObject);

			try
			{
				if (!Master.RaiseChangingLink(this, linkedObject, null))
					return null;

				await FillLoadedObjectsFromCacheAsync(
					linkedObject.Reference, StaticReferenceLoadSettings.ForbidFullLoading, token: token).ConfigureAwait(false);

				var sourceObjectKeys = SourceObjectKeys;
				var linkedObjectKey = new VersionKey(linkedObject);
				if (sourceObjectKeys.Any(k => k.Id == linkedObjectKey.Id))
					return null;

				this.ToAddObjectContainer(sourceObjectKeys, linkedObjectKey);

				Master.RaiseLinkChanged(this, linkedObject, null);
			}
			catch
			{
				_onObjectAddedException = true;
				throw;
			}

			return linkedObject;
		}

		/// <summary>
		/// Добавление объектов в коллекцию объектов связи без копирования в режиме проектной документации.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Если текущее состояние объектов не загружено, происходит загрузка объектов.
		/// Объекты для загрузки может хранить коллекция или загружать с сервера.
		/// </para>
		/// <para>
		/// Методы загружает минимальное количество данных с сервера,
		/// но вызов с исключением <see cref="SelroLia.DOCs.RPC.RPCServerObjectException"/>, если хотя бы один объект отсутствует в базе данных.
		/// </para>
		/// </remarks>
		/// <param name="linkedObjects">Объекты, которые нужно добавить в коллекцию объектов.</param>
		/// <returns>
		/// Возвращает фактически добавленные объекты.
		/// Если <paramref name="linkedObjects"/> не содержит новых объектов, возвращает пустой список.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">Параметр <paramref name="linkedObjects"/> не может быть пустой ссылкой.</exception>
		/// <exception cref="SelroLia.DOCs.RPC.RPCServerObjectException">
		/// Хотя бы один объект не существует в базе данных.
		/// </exception>
		public List<ReferenceObject> AddLinkedObjectsWithNoCopy(ICollection<ReferenceObject> linkedObjects)
		{
			if (linkedObjects is null)
				throw new ArgumentNullException(nameof(linkedObjects));

			if (linkedObjects.Count == 0)
				return new List<ReferenceObject>();

			// Every object is validated before any of them is added, so an invalid element leaves
			// the link unchanged.
			_onObjectAddedException = false;
			foreach (var linkedObject in linkedObjects)
				ValidateAddChange(linkedObject);

			// Only the first object's reference is used to fill the cache, since every object has
			// already been checked to belong to the slave group.
			FillLoadedObjectsFromCache(linkedObjects.First().Reference, StaticReferenceLoadSettings.ForbidFullLoading);

			return AddLinkedObjectsWithNoCopyCore(linkedObjects, linkedObjects.Count);
		}

		/// <summary>
		/// Добавление объектов в коллекцию объектов связи без копирования в режиме проектной документации.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Если текущее состояние объектов не загружено, происходит загрузка объектов.
		/// Объекты для загрузки может хранить коллекция или загружать с сервера.
		/// </para>
		/// <para>
		/// Методы загружает минимальное количество данных с сервера,
		/// но вызов с исключением <see cref="SelroLia.DOCs.RPC.RPCServerObjectException"/>, если хотя бы один объект отсутствует в базе данных.
		/// </para>
		/// </remarks>
		/// <param name="linkedObjects">Объекты, которые нужно добавить в коллекцию объектов.</param>
		/// <returns>
		/// Возвращает фактически добавленные объекты.
		/// Если <paramref name="linkedObjects"/> не содержит новых объектов, возвращает пустой список.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">Параметр <paramref name="linkedObjects"/> не может быть пустой ссылкой.</exception>
		/// <exception cref="SelroLia.DOCs.RPC.RPCServerObjectException">
		/// Хотя бы один объект не существует в базе данных.
		/// </exception>
		public List<ReferenceObject> AddLinkedObjectsWithNoCopy(IReadOnlyCollection<ReferenceObject> linkedObjects)
		{
			if (linkedObjects is null)
				throw new ArgumentNullException(nameof(linkedObjects));

			if (linkedObjects.Count == 0)
				return new List<ReferenceObject>();

			_onObjectAddedException = false;
			foreach (var linkedObject in linkedObjects)
				ValidateAddChange(linkedObject);

			FillLoadedObjectsFromCache(linkedObjects.First().Reference, StaticReferenceLoadSettings.ForbidFullLoading);

			return AddLinkedObjectsWithNoCopyCore(linkedObjects, linkedObjects.Count);
		}

		/// <summary>
		/// Добавление объектов в коллекцию объектов связи без копирования в режиме проектной документации асинхронно.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Если текущее состояние объектов не загружено, происходит загрузка объектов.
		/// Объекты для загрузки может хранить коллекция или загружать с сервера.
		/// </para>
		/// <para>
		/// Методы загружает минимальное количество данных с сервера,
		/// но вызов с исключением <see cref="SelroLia.DOCs.RPC.RPCServerObjectException"/>, если хотя бы один объект отсутствует в базе данных.
		/// </para>
		/// </remarks>
		/// <param name="linkedObjects">Объекты, которые нужно добавить в коллекцию объектов.</param>
		/// <returns>
		/// Возвращает фактически добавленные объекты.
		/// Если <paramref name="linkedObjects"/> не содержит новых объектов, возвращает пустой список.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">Параметр <paramref name="linkedObjects"/> не может быть пустой ссылкой.</exception>
		/// <exception cref="SelroLia.DOCs.RPC.RPCServerObjectException">
		/// Хотя бы один объект не существует в базе данных.
		/// </exception>
		public async ValueTask<List<ReferenceObject>> AddLinkedObjectsWithNoCopyAsync(ICollection<ReferenceObject> linkedObjects,
			CancellationToken token = default)
		{
			if (linkedObjects is null)
				throw new ArgumentNullException(nameof(linkedObjects));

			if (linkedObjects.Count == 0)
				return new List<ReferenceObject>();

			_onObjectAddedException = false;
			foreach (var linkedObject in linkedObjects)
				ValidateAddChange(linkedObject);

			await FillLoadedObjectsFromCacheAsync(
				linkedObjects.First().Reference, StaticReferenceLoadSettings.ForbidFullLoading, token: token)
				.ConfigureAwait(false);

			return AddLinkedObjectsWithNoCopyCore(linkedObjects, linkedObjects.Count);
		}

		/// <summary>
		/// Добавление объектов в коллекцию объектов связи без копирования в режиме проектной документации асинхронно.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Если текущее состояние объектов не загружено, происходит загрузка объектов.
		/// Объекты для загрузки может хранить коллекция или загружать с сервера.
		/// </para>
		/// <para>
		/// Методы загружает минимальное количество данных с сервера,
		/// но вызов с исключением <see cref="SelroLia.DOCs.RPC.RPCServerObjectException"/>, если хотя бы один объект отсутствует в базе данных.
		/// </para>
		/// </remarks>
		/// <param name="linkedObjects">Объекты, которые нужно добавить в коллекцию объектов.</param>
		/// <returns>
		/// Возвращает фактически добавленные объекты.
		/// Если <paramref name="linkedObjects"/> не содержит новых объектов, возвращает пустой список.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">Параметр <paramref name="linkedObjects"/> не может быть пустой ссылкой.</exception>
		/// <exception cref="SelroLia.DOCs.RPC.RPCServerObjectException">
		/// Хотя бы один объект не существует в базе данных.
		/// </exception>
		public async ValueTask<List<ReferenceObject>> AddLinkedObjectsWithNoCopyAsync(IReadOnlyCollection<ReferenceObject> linkedObjects,
			CancellationToken token = default)
		{
			if (linkedObjects is null)
				throw new ArgumentNullException(nameof(linkedObjects));

			if (linkedObjects.Count == 0)
				return new List<ReferenceObject>();

			_onObjectAddedException = false;
			foreach (var linkedObject in linkedObjects)
				ValidateAddChange(linkedObject);

			await FillLoadedObjectsFromCacheAsync(
				linkedObjects.First().Reference, StaticReferenceLoadSettings.ForbidFullLoading, token: token)
				.ConfigureAwait(false);

			return AddLinkedObjectsWithNoCopyCore(linkedObjects, linkedObjects.Count);
		}

		/// <summary>
		/// Shared loop for the bulk no-copy adds. The cache fill that callers run first must leave
		/// SourceObjectKeys non-null, because it is used here without a null check.
		/// </summary>
		private List<ReferenceObject> AddLinkedObjectsWithNoCopyCore(IEnumerable<ReferenceObject> linkedObjects, int count)
		{
			var addedLinkedObjects = new List<ReferenceObject>(count);

			var sourceObjectKeys = SourceObjectKeys;
			// Capacity is grown once for the worst case, where every object is new, so adding the
			// keys does not reallocate the list each time.
			sourceObjectKeys.Capacity += count;

			// The id set catches duplicates against the existing links and also within the input
			// itself. For example, passing ids 5, 5, 7 when 7 is already linked adds only 5.
			var keys = new HashSet<int>(sourceObjectKeys.Count);
			foreach (var key in sourceObjectKeys)
				keys.Add(key.Id);

			try
			{
				foreach (var linkedObject in linkedObjects)
				{
					// A handler that rejects one object skips only that object; the rest of the
					// batch still goes through.
					if (!Master.RaiseChangingLink(this, linkedObject, null))
						continue;

					var linkedObjectKey = VersionKey.Get(linkedObject);
					if (!keys.Add(linkedObjectKey.Id))
						continue;

					this.ToAddObjectContainer(sourceObjectKeys, linkedObjectKey);

					Master.RaiseLinkChanged(this, linkedObject, null);

					addedLinkedObjects.Add(linkedObject);
				}
			}
			catch
			{
				// The flag tells OnObjectDeleted, when it runs during a rollback, not to raise
				// change events a second time.
				_onObjectAddedException = true;
				throw;
			}

			return addedLinkedObjects;
		}

		/// <summary>
		/// Copies the object into this link's own reference before it is stored, so the loader and
		/// the pending-add set hold the copy, and the copy is returned instead of the caller's
		/// object.
		/// </summary>
		private ReferenceObject ToAddObjectContainer(ReferenceObject linkedObject, bool skipLinks)
		{
			linkedObject = linkedObject.CopyTo(LinkReference, skipLinks);

			Loader.AddObject(linkedObject);

			// Cached keys no longer match the loaded objects, so they are dropped and read again
			// from the loader.
			_linkKey = null;

			// Re-adding an object that is pending deletion only cancels that deletion; nothing new
			// is recorded as added.
			if (RemoveObjectFromHashSet(_deletedObjects, linkedObject))
				return linkedObject;

			if (this._addedObjects is null)
				this._addedObjects = this.CreateReferenceObjectHashSet(null);

			if (this._addedObjects is IObjectHashSet<ReferenceObject> referenceObjectSet)
				referenceObjectSet.Add(linkedObject);
			else if (this._addedObjects is IObjectHashSet<VersionKey> keySet)
				keySet.Add(VersionKey.Get(linkedObject));

			return linkedObject;
		}

		/// <summary>
		/// Key-based add used by the no-copy paths: the key goes straight into the source key list,
		/// no copy of the object is made and the loader is not touched.
		/// </summary>
		private void ToAddObjectContainer(List<VersionKey> keys, VersionKey linkedObjectKey)
		{
			keys.Add(linkedObjectKey);

			// The pending-delete set may hold objects or keys; either kind is matched by the
			// key's id.
			if (_deletedObjects != null && _deletedObjects.Remove(linkedObjectKey))
				return;

			if (_addedObjects is null)
				this._addedObjects = this.CreateObjectKeyHashSet(null);

			// Once any key-based add happens, a pending-add set of objects is rebuilt as a set of
			// keys, so the whole set always has one element type. Ids are kept, but the versions
			// of earlier entries are not carried over.
			if (_addedObjects is IObjectHashSet<ReferenceObject> referenceObjects)
			{
				_addedObjects = CreateObjectKeyHashSet();

				var keyObjects = (IObjectHashSet<VersionKey>)_addedObjects;
				foreach (int id in ((IObjectHashSet)referenceObjects).GetItems<int>())
					keyObjects.Add(new VersionKey(id));
			}

			((IObjectHashSet<VersionKey>)_addedObjects).Add(linkedObjectKey);
		}

		/// <summary>
		/// Unlike the add check, this does not throw on invalid input. Null, a foreign reference or
		/// an unsaved object (id 0) just make the removal return false.
		/// </summary>
		private bool ValidateRemoveChange(ReferenceObject linkedObject)
		{
			if (linkedObject is null || linkedObject.Reference.Id != LinkGroup.SlaveGroupId)
				return false;

			if (linkedObject.Reference.ParameterGroup.IsTableOneToMany && RootMasterObject != linkedObject.Reference.LinkInfo.RootMasterObject)
				return false;

			if (linkedObject._baseObject.Id == 0)
				return false;

			Master.ValidateChanging();
			return true;
		}

		/// <summary>
		/// Удаляет указанный объект из списка объектов, связанных с этой коллекцией.
		/// </summary>
		/// <returns>
		/// Если объект успешно удален, <see langword="true" />; 
		/// если <paramref name="linkedObject"/> не был найден в общих объектах <see cref="OneToManyLink" />,
		/// метод также возвращает<see langword="false" />.
		/// </returns>
		public bool RemoveLinkedObject(ReferenceObject linkedObject)
		{
			if (!ValidateRemoveChange(linkedObject))
				return false;

			if (!Master.RaiseChangingLink(this, null, linkedObject))
				return false;

			// An already empty link has nothing to remove, and checking first avoids a load.
			if (IsEmptyLinkedObjects)
				return false;

			Objects.Load();

			// Loader.RemoveObject failing means the object was not linked, so no pending deletion
			// is recorded.
			if (Loader.CountLoaded == 0 || !Loader.RemoveObject(linkedObject))
				return false;

			ToDeleteObjectsContainer(linkedObject);

			Master.RaiseLinkChanged(this, null, linkedObject);

			return true;
		}

		/// <summary>
		/// Удаляет указанный объект из списка объектов, связанных с этой коллекцией асинхронно.
		/// </summary>
		/// <returns>
		/// Если объект успешно удален, <see langword="true" />; 
		/// если <paramref name="linkedObject"/> не был найден в общих объектах <see cref="OneToManyLink" />,
		/// метод также возвращает<see langword="false" />.
		/// </returns>
		public async ValueTask<bool> RemoveLinkedObjectAsync(ReferenceObject linkedObject, CancellationToken token = default)
		{
			if (!ValidateRemoveChange(linkedObject))
				return false;

			if (!Master.RaiseChangingLink(this, null, linkedObject))
				return false;

			if (IsEmptyLinkedObjects)
				return false;

			await Objects.LoadAsync(token).ConfigureAwait(false);

			if (Loader.CountLoaded == 0 || !Loader.RemoveObject(linkedObject))
				return false;

			ToDeleteObjectsContainer(linkedObject);

			Master.RaiseLinkChanged(this, null, linkedObject);

			return true;
		}

		/// <summary>
		/// Mirrors OnObjectAdded for removals made through the collection. The order of steps
		/// matches: loader, then source keys, then pending sets.
		/// </summary>
		internal override void OnObjectDeleted(ReferenceObject referenceObject)
		{
			if (IsLinkedReferenceInitialized)
				Loader.RemoveObject(referenceObject);

			var sourceObjectKeys = SourceObjectKeys;
			if (sourceObjectKeys != null)
			{
				var id = referenceObject._baseObject.Id;
				var key = sourceObjectKeys.FirstOrDefault(t => t.Id == id);
				if (key is not null)
					sourceObjectKeys.Remove(key);
			}

			if (!Master.Changing)
				return;

			// Removing an object that is pending addition cancels the add, and no deletion is
			// recorded.
			if (!RemoveObjectFromHashSet(_addedObjects, referenceObject))
			{
				if (_deletedObjects is null)
					_deletedObjects = CreateReferenceObjectHashSet();

				if (_deletedObjects is IObjectHashSet<ReferenceObject> referenceObjectSet)
					referenceObjectSet.Add(referenceObject);
				else if (_deletedObjects is IObjectHashSet<VersionKey> keySet)
					keySet.Add(new VersionKey(referenceObject));
			}

			// This removal is a rollback of a failed add. The flag is cleared so that only this
			// one event is suppressed.
			if (_onObjectAddedException)
			{
				_onObjectAddedException = false;
				return;
			}

			Master.RaiseChangingLink(this, null, referenceObject);
			Master.RaiseLinkChanged(this, null, referenceObject);
		}

		/// <summary>
		/// Удаление объекта из коллекции объектов связи без копирования в режиме проектной документации.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Если текущее состояние объектов не загружено, происходит загрузка объектов.
		/// Объекты для загрузки может хранить коллекция или загружать с сервера.
		/// </para>
		/// <para>
		/// Методы загружает минимальное количество данных с сервера,
		/// но вызов с исключением <see cref="SelroLia.DOCs.RPC.RPCServerObjectException"/>, если объект отсутствует в базе данных.
		/// </para>
		/// </remarks>
		/// <param name="linkedObject">Объект для удаления.</param>
		/// <exception cref="SelroLia.DOCs.RPC.RPCServerObjectException">
		/// Объекта не существует в базе данных.
		/// </exception>
		/// <exception cref="System.ArgumentException">Параметр <paramref name="linkedObject"/> не принадлежит справочным данным, которые определяются параметром <see cref="OneToManyLink.LinkReference"/>.</exception>
		public bool RemoveLinkedObjectWithNoCopy(ReferenceObject linkedObject)
		{
			return RemoveLinkedObjectWithNoCopyCore(linkedObject);
		}

		/// <summary>
		/// Удаление объекта из коллекции объектов связи без копирования в режиме проектной документации асинхронно.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Если текущее состояние объектов не загружено, происходит загрузка объектов.
		/// Объекты для загрузки может хранить коллекция или загружать с сервера.
		/// </para>
		/// <para>
		/// Методы загружает минимальное количество данных с сервера,
		/// но вызов с исключением <see cref="SelroLia.DOCs.RPC.RPCServerObjectException"/>, если объект отсутствует в базе данных.
		/// </para>
		/// </remarks>
		/// <param name="linkedObject">Объект для удаления.</param>
		/// <exception cref="SelroLia.DOCs.RPC.RPCServerObjectException">
		/// Объекта не существует в базе данных.
		/// </exception>
		/// <exception cref="System.ArgumentException">Параметр <paramref name="linkedObject"/> не принадлежит справочным данным, которые определяются параметром <see cref="OneToManyLink.LinkReference"/>.</exception>
		public ValueTask<bool> RemoveLinkedObjectWithNoCopyAsync(ReferenceObject linkedObject, CancellationToken token = default)
		{
			return RemoveLinkedObjectWithNoCopyCoreAsync(linkedObject, token: token);
		}

		private bool RemoveLinkedObjectWithNoCopyCore(
			ReferenceObject linkedObject, List<ReferenceObject> objects = null, bool searchInStart = true)
		{
			if (!ValidateRemoveChange(linkedObject))
				return false;

			if (!Master.RaiseChangingLink(this, null, linkedObject))
				return false;

			if (IsEmptyLinkedObjects)
				return false;

			// Uses the list supplied by the caller if there is one. This call may go to the server
			// and fill SourceObjectKeys, which the lookup below depends on.
			objects ??= GetObjectsFromReference(linkedObject.Reference, StaticReferenceLoadSettings.ForbidFullLoading);

			if (objects.Count == 0)
				return false;

			var linkedObjectId = linkedObject.Id;

			// When searchInStart is false, the search runs from the end of the list. Bulk removal
			// relies on this because it sorts the keys first.
			var index = searchInStart
				? SourceObjectKeys.FindIndex(k => k.Id == linkedObjectId)
				: SourceObjectKeys.FindLastIndex(k => k.Id == linkedObjectId);

			if (index < 0)
				return false;

			this.ToDeleteObjectsContainer(index);

			Master.RaiseLinkChanged(this, null, linkedObject);

			return true;
		}

		private async ValueTask<bool> RemoveLinkedObjectWithNoCopyCoreAsync(
			ReferenceObject linkedObject, List<ReferenceObject> objects = null, CancellationToken token = default)
		{
			if (!ValidateRemoveChange(linkedObject))
				return false;

			if (!Master.RaiseChangingLink(this, null, linkedObject))
				return false;

			if (IsEmptyLinkedObjects)
				return false;

			objects ??= await GetObjectsFromReferenceAsync(
					linkedObject.Reference, StaticReferenceLoadSettings.ForbidFullLoading, token: token)
				.ConfigureAwait(false);

			if (objects.Count == 0)
				return false;

			var linkedObjectId = linkedObject.Id;
			// Unlike the synchronous core, this version always searches from the start of the
			// list.
			var index = SourceObjectKeys.FindIndex(k => k.Id == linkedObjectId);
			if (index < 0)
				return false;

			this.ToDeleteObjectsContainer(index);

			Master.RaiseLinkChanged(this, null, linkedObject);

			return true;
		}

		/// <summary>
		/// Object-based removal. Dropping the link key forces the id list to be rebuilt from the
		/// loaded objects the next time it is read.
		/// </summary>
		private void ToDeleteObjectsContainer(ReferenceObject linkedObject)
		{
			if (Loader.CountLoaded != 0)
				Loader.RemoveObject(linkedObject);

			_linkKey = null;

			if (RemoveObjectFromHashSet(_addedObjects, linkedObject))
				return;

			if (_deletedObjects is null)
				_deletedObjects = this.CreateReferenceObjectHashSet();

			if (_deletedObjects is IObjectHashSet<ReferenceObject> referenceObjectSet)
				referenceObjectSet.Add(linkedObject);
			else if (_deletedObjects is IObjectHashSet<VersionKey> keySet)
				keySet.Add(new VersionKey(linkedObject));
		}

		/// <summary>
		/// Key-based removal by position in the source key list. Callers must pass an index taken
		/// from that same list, because the entry is removed before it is looked up in the pending
		/// sets.
		/// </summary>
		private void ToDeleteObjectsContainer(int linkedObjectKeyIndex)
		{
			var linkedObjectKey = SourceObjectKeys[linkedObjectKeyIndex];

			SourceObjectKeys.RemoveAt(linkedObjectKeyIndex);

			// A link that was added and then removed before saving cancels out, and nothing is
			// recorded as deleted.
			if (_addedObjects != null && _addedObjects.Remove(linkedObjectKey))
				return;

			// A pending-delete set that holds objects is converted to a key set that starts from
			// the existing entries, so the objects removed earlier are still sent when saving.
			if (_deletedObjects is null)
				_deletedObjects = this.CreateObjectKeyHashSet();
			else if (_deletedObjects is IObjectHashSet<ReferenceObject>)
				_deletedObjects = this.CreateObjectKeyHashSet(_deletedObjects); // Смешанные объекты и ключи

			((IObjectHashSet<VersionKey>)_deletedObjects).Add(linkedObjectKey);
		}

		/// <summary>
		/// Удаляет все элементы из коллекции связей.
		/// </summary>
		public void RemoveAll()
		{
			Master.ValidateChanging();

			if (IsEmptyLinkedObjects)
				return;

			var objects = Objects;
			objects.Load();

			// A snapshot is taken with ToArray, because each removal changes the collection being
			// looped over.
			foreach (var linkedObject in objects.ToArray())
				RemoveLinkedObject(linkedObject);

			// The keys are reset only if every removal succeeded. A handler veto leaves some
			// objects loaded, and then the keys are kept.
			if (objects.CountLoaded == 0)
				this.SetEmptyObjectKeys();
		}

		/// <summary>
		/// Удаляет все элементы из коллекции связей асинхронно.
		/// </summary>
		public async ValueTask RemoveAllAsync(CancellationToken token = default)
		{
			Master.ValidateChanging();

			if (IsEmptyLinkedObjects)
				return;

			var objects = Objects;
			await objects.LoadAsync(token).ConfigureAwait(false);

			// Removal here is synchronous; only the load itself awaits.
			foreach (var linkedObject in objects.ToArray())
				RemoveLinkedObject(linkedObject);

			if (objects.CountLoaded == 0)
				this.SetEmptyObjectKeys();
		}

		/// <summary>
		/// Удаляет все объекты связи без копирования объектов из одной ветки в другую в режиме проектной документации.
		/// </summary>
		public void RemoveAllWithNoCopy(Reference reference = null)
		{
			Master.ValidateChanging();

			if (IsEmptyLinkedObjects)
				return;

			var linkedObjects = GetObjectsFromReference(reference, StaticReferenceLoadSettings.ForbidFullLoading);
			RemoveAllWithNoCopyCore(linkedObjects);
		}

		/// <summary>
		/// Удаляет все объекты связи без копирования объектов из одной ветки в другую в режиме проектной документации асинхронно.
		/// </summary>
		public async ValueTask RemoveAllWithNoCopyAsync(Reference reference = null, CancellationToken token = default)
		{
			Master.ValidateChanging();

			if (IsEmptyLinkedObjects)
				return;

			var linkedObjects = await GetObjectsFromReferenceAsync(
					reference, StaticReferenceLoadSettings.ForbidFullLoading, token: token)
				.ConfigureAwait(false);
			RemoveAllWithNoCopyCore(linkedObjects);
		}

		private void RemoveAllWithNoCopyCore(List<ReferenceObject> objects)
		{
			if (objects.Count == 0)
				return;

			// Objects are processed from the highest id down, and the source keys are sorted
			// ascending. Together with the search from the end in the core removal, each match is
			// then usually found close to the tail of the list.
			objects = objects.OrderByDescending(ro => ro.Id).ToList();

			var sourceKeys = SourceObjectKeys;
			if (!sourceKeys.IsNullOrEmpty())
				SourceObjectKeys = sourceKeys.OrderBy(k => k.Id).ToList();

			if (IsLinkedReferenceInitialized)
			{
				var loader = this.Loader;

				// The Guid lookup is built once up front, which avoids a linear scan of the loaded
				// objects for every removal.
				var loadedObjects = loader.GetObjects(true);
				var loadedObjectsByGuid = new Dictionary<Guid, ReferenceObject>(loadedObjects.Count);

				foreach (var loadedObject in loadedObjects)
					loadedObjectsByGuid[loadedObject.Guid] = loadedObject;

				foreach (var linkedObject in objects)
				{
					// Включает в себя проверки актуальности в режиме проектной документации
					if (!RemoveLinkedObjectWithNoCopyCore(linkedObject, objects, false))
						continue;

					// Loaded objects are matched by Guid because the loader holds copies, not the
					// instances taken from the reference.
					if (loadedObjectsByGuid.TryGetValue(linkedObject.Guid, out var loadedObject))
						loader.RemoveObject(loadedObject);
				}
			}
			else
			{
				foreach (var linkedObject in objects)
					RemoveLinkedObjectWithNoCopyCore(linkedObject, objects, false);
			}
		}

		#region Obsolete Methods

		/// <summary>
		/// Возвращает объект связи, связанный с текущей связью "один ко многим" по обратной связи "многие к одному".
		/// </summary>
		/// <exception cref="NotSupportedException" vindex="0">
		/// Теперь связи симметричные или существует только один объект обратной связи, поэтому использование этого метода больше невозможно.
		/// Используйте свойства <see cref="ReferenceObject.Links.SwappedToOne"/> либо <see cref="ReferenceObject.Links.SwappedToMany"/>.
		/// </exception>
		[Obsolete("Use ReferenceObject.Links.SwappedToOne or ReferenceObject.Links.SwappedToMany", error: true)]
		public ReferenceObject GetSwappedLinkedObject()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Возвращает список объектов связей, связанных с текущей связью "один ко многим" по противоположной связи "многие к одному".
		/// </summary>
		/// <exception cref="NotSupportedException" vindex="0">
		/// Теперь связи симметричные или существует только один объект обратной связи, поэтому использование этого метода больше невозможно.
		/// Используйте свойства <see cref="ReferenceObject.Links.SwappedToOne"/> либо <see cref="ReferenceObject.Links.SwappedToMany"/>.
		/// </exception>
		[Obsolete("Use ReferenceObject.Links.SwappedToOne or ReferenceObject.Links.SwappedToMany", error: true)]
		public List<ReferenceObject> GetSwappedLinkedObjects()
		{
			throw new NotSupportedException();
		}

		#endregion

		/// <summary>
		/// With no context, the full link state is duplicated: objects, keys and pending changes.
		/// With a context, only new copies are produced, and they are recorded as additions on the
		/// target.
		/// </summary>
		internal override void CopyTo(LinkInfo targetLink, CopyReferenceObjectsContext context)
		{
			var target = (OneToManyLink)targetLink;

			if (context is null)
			{
				if (this.State != LoadState.NotLoaded)
				{
					Objects.Load();

					var linkedObjects = new List<ReferenceObject>(Objects.CountLoaded);
					foreach (var linkedObject in Objects)
						linkedObjects.Add(linkedObject.CopyTo(target.LinkReference, skipLinks: false));

					target.SetObjects(linkedObjects);
				}
				else if (this.SourceObjectKeys is null)
				{
					var addedObjects = this.GetAddedObjects();

					var hasToAdd = !addedObjects.IsNullOrEmpty();

					// The target loader is reset only when objects are about to be added to it, or
					// when it already exists and might hold stale data.
					if (hasToAdd || target.IsLinkedReferenceInitialized)
						target.Loader.SetObjects(null);

					if (hasToAdd)
					{
						foreach (var addedObject in addedObjects)
							target.Loader.AddObject(addedObject.CopyTo(target.LinkReference, skipLinks: false));
					}
				}

				if (this.SourceObjectKeys != null)
					target.SetObjectKeys(this.SourceObjectKeys.ToList(), this.IsPartialLoadObjectKeys);

				// Pending sets are rebuilt for the target with the same element type. An empty set
				// becomes null, which keeps IsModified false on the target.
				if (_addedObjects is IObjectHashSet<ReferenceObject> addedReferenceObjects
					&& addedReferenceObjects.Count > 0)
					target._addedObjects = target.CreateReferenceObjectHashSet(_addedObjects);
				else if (_addedObjects is IObjectHashSet<VersionKey> addedObjectKeys
						 && addedObjectKeys.Count > 0)
					target._addedObjects = target.CreateObjectKeyHashSet(_addedObjects);
				else
					target._addedObjects = null;

				if (_deletedObjects is IObjectHashSet<ReferenceObject> deletedReferenceObjects
					&& deletedReferenceObjects.Count > 0)
					target._deletedObjects = target.CreateReferenceObjectHashSet(_deletedObjects);
				else if (_deletedObjects is IObjectHashSet<VersionKey> deletedObjectKeys
						 && deletedObjectKeys.Count > 0)
					target._deletedObjects = target.CreateObjectKeyHashSet(_deletedObjects);
				else
					target._deletedObjects = null;

				return;
			}

			var targetParameters = target.LinkReference.ParameterGroup;

			// A plain one-to-many link cannot hold the same objects under two masters, so without
			// one of these conditions nothing is copied.
			var copyLinksAllowed =
				LinkGroup.LinkType == LinkType.ManyToMany ||
				LinkGroup.IsAsymmetricLink ||
				targetParameters.Guid == SystemParameterGroups.Coordinate ||
				(context.CopyLinkedPrototypes && context.CopySet != null);

			if (!copyLinksAllowed)
				return;

			if (targetParameters.Guid == SystemParameterGroups.CharacteristicObjects)
			{
				// NOTE: Это не нужно для одиночной связи со свойством, потому что
				// характеристики копируют справочные объекты из дочерней иерархии.
				// Просто перепривязываются связи.
				var copyCharacteristics = CharacteristicReference.CopyFrom(this, context)
					.Where(co => co is CharacteristicReferenceObject)
					.ToList();

				if (target._addedObjects == null)
					target._addedObjects = target.CreateReferenceObjectHashSet();

				if (target._addedObjects is IObjectHashSet<ReferenceObject> addedReferenceObjects)
					copyCharacteristics.ForEach(co => addedReferenceObjects.Add(co));
				else if (target._addedObjects is IObjectHashSet<VersionKey> addedObjectKeys)
					copyCharacteristics.ForEach(co => addedObjectKeys.Add(VersionKey.Get(co)));

				// SetObjects with an empty list leaves the target with complete empty keys and
				// does not touch the loader.
				target.SetObjects(copyCharacteristics);
			}
			else
			{
				Objects.Load();

				var copies = new List<ReferenceObject>(Objects.CountLoaded);

				foreach (var linkedObject in Objects)
				{
					ReferenceObject copy;

					// A prototype linked to a normal object is copied only when the context also
					// copies the objects themselves.
					if (linkedObject._baseObject.ObjectInfo.Prototype
							&& !target.MasterObject.IsPrototype)
					{
						// Копируем связи с прототипами только если копируем объекты
						if (!context.CopyLinkedPrototypes || context.CopySet is null)
							continue;

						copy = context.CopyLinkedPrototype(target.LinkReference, linkedObject);

						if (copy is null)
							continue;
					}
					else
					{
						// Если копируем координатную информацию от родительской связи,
						// не копируем её пользовательские ссылки для оптимизации,
						// т.к. таких не должно быть
						if (target.LinkReference.ParameterGroup.Guid == SystemParameterGroups.Coordinate
									&& LinkGroup.LinkType != LinkType.ManyToMany
									&& !LinkGroup.IsAsymmetricLink)
						{
							copy = linkedObject.CreateCopy();
							copy.EndChanges();
						}
						// Копируем пользовательские ссылки только в связи ассиметричные или "многие ко многим",
						// т.к. иначе будет несколько связей, а связь "один ко многим" не могла содержать одних и тех же объектов
						else if (LinkGroup.LinkType == LinkType.ManyToMany
									 || LinkGroup.IsAsymmetricLink)
						{
							copy = linkedObject.CopyTo(target.LinkReference, ReferenceObject.CopyToOptions.CopyLinks, context);
						}
						else
							continue;
					}

					copies.Add(copy);

					if (target._addedObjects == null)
						target._addedObjects = target.CreateReferenceObjectHashSet();

					if (target._addedObjects is IObjectHashSet<ReferenceObject> addedReferenceObjects)
						addedReferenceObjects.Add(copy);
					else if (target._addedObjects is IObjectHashSet<VersionKey> addedObjectKeys)
						addedObjectKeys.Add(VersionKey.Get(copy));
				}

				target.SetObjects(copies);
			}
		}

		internal override void UpdateModified(ReferenceDataObject data)
		{
		}

		internal sealed override void FillReferenceDataObject(ReferenceDataObject dataObject)
		{
			if (_addedObjects != null)
				FillAddedObjects(dataObject, _addedObjects);

			if (_deletedObjects != null)
				FillDeletedObjects(dataObject, _deletedObjects);
		}

		internal override void FillComplexHierarchyLinkData(HierarchyLinkData dataObject)
		{
			if (_addedObjects != null)
				FillAddedObjects(dataObject, _addedObjects);

			if (_deletedObjects != null)
				FillDeletedObjects(dataObject, _deletedObjects);
		}

		internal virtual void FillAddedObjects(ReferenceDataObject data, IObjectHashSet addedObjects)
		{
			// For a swapped link the id is sent negated, which marks the direction to the server.
			// For example, id 42 on a swapped link is sent as -42.
			foreach (int id in addedObjects.GetItems<int>())
				data.AddLink(this.LinkGroup.Id, this.Swapped ? -id : id, false);
		}

		internal virtual void FillAddedObjects(HierarchyLinkData dataObject, IObjectHashSet addedObjects)
		{
			// Hierarchy data is always sent without negation, whether or not the link is swapped.
			foreach (int id in addedObjects.GetItems<int>())
				dataObject.AddLink(this.LinkGroup.Id, id, false);
		}

		internal virtual void FillDeletedObjects(ReferenceDataObject data, IObjectHashSet deletedObjects)
		{
			foreach (int id in deletedObjects.GetItems<int>())
				data.AddDeletedLink(this.LinkGroup.Id, this.Swapped ? -id : id);
		}

		internal virtual void FillDeletedObjects(HierarchyLinkData dataObject, IObjectHashSet deletedObjects)
		{
			foreach (int id in deletedObjects.GetItems<int>())
				dataObject.AddDeletedLink(this.LinkGroup.Id, id);
		}

		internal override void ResetState()
		{
			_addedObjects = null;
			_deletedObjects = null;
		}

		/// <summary>
		/// Reads per-link context bytes for this master from the links table. The id mapping is
		/// cached in the table's tags so that it is shared across masters; when it is not found
		/// there, it is rebuilt for this call.
		/// </summary>
		internal void SetContext(DynamicDataTable linksTable)
		{
			if (linksTable is null || linksTable.RowCount == 0)
				return;

			const string LinkContextMappingKey = "LinkContextMapping";

			if (!linksTable.Tags.TryGetValue(LinkContextMappingKey, out var x)
			    || !(x is LinkContextMapping mapping))
			{
				mapping = LinkContextMapping.Create(linksTable);
			}

			if (!mapping.TryGetRows(this.Master.Id, out var rows))
				return;

			foreach (var row in rows)
			{
				var slaveId = mapping.GetSlaveId(row);
				var context = mapping.GetContext(row);

				if (context != null)
					(_objectContext ??= new Dictionary<int, byte[]>())[slaveId] = context;
				else
					_objectContext?.Remove(slaveId);
			}
		}

		/// <summary>
		/// When an object that was pending addition turns up in loaded data, it is already on the
		/// server, so the local pending entry and its duplicate are dropped.
		/// </summary>
		internal override void OnLinkedObjectLoaded(ReferenceObject linkedObject)
		{
			if (_addedObjects is IObjectHashSet<ReferenceObject> referenceSet)
			{
				if (referenceSet.Remove(linkedObject))
				{
					Loader.RemoveObject(linkedObject);
				}
			}
			else if (_addedObjects is IObjectHashSet<VersionKey> keySet)
			{
				var key = VersionKey.Get(linkedObject);
				if (keySet.Remove(key))
				{
					// Removes the key with the same id and version from the source keys, so the
					// list does not hold the same link twice.
					SourceObjectKeys.Remove(key);
				}
			}
		}

		/// <summary>
		/// Получить была ли данная связь была добавлена в Кэш и будет оправлена на сервер при Сохранении.
		/// </summary>
		public override bool IsObjectAdded(ReferenceObject @object)
		{
			if (@object.Reference.Id != LinkGroup.SlaveGroupId)
				return false;

			if (_addedObjects is IObjectHashSet<ReferenceObject> referenceSet)
				return referenceSet.Contains(@object);

			if (_addedObjects is IObjectHashSet<VersionKey> keySet)
				return keySet.Contains(new VersionKey(@object));

			return false;
		}

		/// <summary>
		/// Получить был ли объект удалён до его сохранения.
		/// </summary>
		public override bool IsObjectRemoved(ReferenceObject @object)
		{
			if (@object.Reference.Id != LinkGroup.SlaveGroupId)
				return false;

			if (_deletedObjects is IObjectHashSet<ReferenceObject> referenceSet)
				return referenceSet.Contains(@object);

			if (_deletedObjects is IObjectHashSet<VersionKey> keySet)
				return keySet.Contains(new VersionKey(@object));

			return false;
		}

		internal override List<ReferenceObject> GetAddedObjects()
		{
			if (_addedObjects is IObjectHashSet<ReferenceObject> addedReferenceObjects)
			{
				if (addedReferenceObjects.Count == 0)
					return null;

				// Pending objects can be returned only while the loader holds them; otherwise null
				// is returned.
				if (!IsLinkedReferenceInitialized || Loader.CountLoaded == 0)
					return null;

				var addedObjects = Loader.GetObjects(notNull: false)
					.Where(ro => addedReferenceObjects.Contains(ro))
					.ToList();

				// A new copy of an existing object (OriginalId > 0) must not send its originals
				// together with their copies.
				if (MasterObject?.IsNew == true && MasterObject.SystemFields.OriginalId > 0)
					RemoveOriginalsFromLinkedObjects(addedObjects);

				return addedObjects;
			}

			// Для ссылочных объектов, которые загружаются только в момент обращения к ним.
			// Потому что загружать объекты на клиенте при сохранении - плохая идея
			if (_addedObjects is IObjectHashSet<VersionKey>)
			{
				// Keys are resolved into objects only for static references; for any other
				// reference the result is null.
				if (LinkGroup.SlaveGroup?.ReferenceInfo.IsStatic == true)
					return LinkGroup.SlaveGroup.ReferenceInfo.CreateReference().Find(GetAddedObjectsIds());
			}

			return null;
		}

		/// <summary>
		/// Удалить оригиналы.
		/// </summary>
		/// <remarks>
		/// Список содержит одинаковые объекты, например,
		/// если в проектной документации создается новый объект, который
		/// копируется в список связи, где есть объект-оригинал, данный объект-оригинал
		/// из списка объектов для копирования надо удалить.
		/// Однако, он не должен попасть при проверке актуальности в кэш
		/// (см. <see cref="Reference.CheckActualAndFind(ICollection{VersionKey}, LoadSettings)"/>).
		/// </remarks>
		private static void RemoveOriginalsFromLinkedObjects(List<ReferenceObject> addedReferenceObjects)
		{
			// The caller checked the count, so First is non-empty here.
			var parameters = addedReferenceObjects.First().Reference.ParameterGroup;
			if (!parameters.SupportsDesignContexts)
				return;

			var originalIds = addedReferenceObjects
				.Where(o => o.SystemFields.OriginalId != 0)
				.Select(o => o.SystemFields.OriginalId);

			// Each object whose id is the original of another pending object is dropped. For
			// example, if object 12 has OriginalId 7, then object 7 is removed.
			addedReferenceObjects.RemoveAll(o => originalIds.Contains(o.Id));
		}

		internal List<ReferenceObject> GetDeletedObjectsInternal()
		{
			if (_deletedObjects is IObjectHashSet<ReferenceObject> deletedReferenceObjects)
			{
				if (deletedReferenceObjects.Count == 0)
					return null;

				if (!IsLinkedReferenceInitialized || Loader.CountLoaded == 0)
					return null;

				return Loader.GetObjects(notNull: false)
					.Where(deletedReferenceObjects.Contains)
					.ToList();
			}

			return null;
		}

		internal List<int> GetAddedObjectsIds()
		{
			if (_addedObjects != null)
				return ((IObjectHashSet)_addedObjects).GetItems<int>().ToList();

			return new List<int>();
		}

		internal List<int> GetDeletedObjectsIds()
		{
			if (_deletedObjects != null)
				return ((IObjectHashSet)_deletedObjects).GetItems<int>().ToList();

			return new List<int>();
		}

		internal override Reference GetReference(ReferenceDataObject dataObject)
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Keys are dropped only when nothing is pending and the master is saved, so that unsaved
		/// work never loses its keys.
		/// </summary>
		internal override void ClearKeys()
		{
			if (IsModified || Master.IsNew)
				return;

			// Сохранение также выполняется при переходе на следующий объект
			// Наполнились ли ссылки, зависит от того, сколько нужно загрузить:
			// Здесь же может и не наполниться, т.к. они могут не загружаться
			_linkKey = null;
		}

		/// <summary>
		/// Возвращает состояние связи, своего рода контекст.
		/// </summary>
		public byte[] GetContext(ReferenceObject linkedObject)
		{
			// The context dictionary is filled while the link's ids load, so the ids are loaded
			// before it is read.
			if (!IsLinkedObjectIdsLoaded)
				Objects.Load();

			return _objectContext != null && _objectContext.TryGetValue(linkedObject.Id, out var context)
				? context
				: null;
		}

		/// <summary>
		/// Возвращает состояние связи, своего рода контекст асинхронно.
		/// </summary>
		public async ValueTask<byte[]> GetContextAsync(ReferenceObject linkedObject, CancellationToken token = default)
		{
			if (!IsLinkedObjectIdsLoaded)
				await Objects.LoadAsync(token).ConfigureAwait(false);

			return _objectContext != null && _objectContext.TryGetValue(linkedObject.Id, out var context)
				? context
				: null;
		}

		/// <summary>
		/// Устанавливает состояние связи.
		/// </summary>
		/// <param name="linkedObject">Подчиненный объект связи, состояние которого устанавливается.</param>
		/// <param name="context">Устанавливаемое состояние.</param>
		public bool SetContext(ReferenceObject linkedObject, byte[] context)
		{
			// Context is stored on the server for existing links only, so pending removals and
			// pending additions are refused.
			if (IsObjectRemoved(linkedObject))
				return false;

			// Requires at least one side to be checked out by the current user. A null answer from
			// either side does not block the call.
			if (linkedObject.IsCheckedOutByCurrentUser == false &&
			    MasterObject.IsCheckedOutByCurrentUser == false)
			{
				return false;
			}

			if (_addedObjects is IObjectHashSet<ReferenceObject> referenceSet)
			{
				if (referenceSet.Contains(linkedObject))
					return false;
			}
			else if (_addedObjects is IObjectHashSet<VersionKey> keySet)
			{
				if (keySet.Contains(new VersionKey(linkedObject)))
					return false;
			}

			var masterId = MasterObject._baseObject.Id;
			var slaveId = linkedObject._baseObject.Id;

			// Вывернуть обратную связь
			if (LinkReference.LinkInfo.LinkGroup.Source.Swapped)
			{
				slaveId = masterId;
				masterId = linkedObject._baseObject.Id;
			}

			var result = LinkReference.Connection.Server.SetLinkContext(
				this.LinkGroup.Id, masterId, slaveId, context);

			// The local cache is updated only after the server accepts the change, so it always
			// matches the server's state.
			if (result)
			{
				if (context != null)
					(_objectContext ??= new Dictionary<int, byte[]>())[linkedObject._baseObject.Id] = context;
				else
					_objectContext?.Remove(linkedObject._baseObject.Id);
			}

			return result;
		}

		/// <summary>
		/// Устанавливает состояние связи асинхронно.
		/// </summary>
		/// <param name="linkedObject">Подчиненный объект связи, состояние которого устанавливается.</param>
		/// <param name="context">Устанавливаемое состояние.</param>
		public async ValueTask<bool> SetContextAsync(ReferenceObject linkedObject, byte[] context, CancellationToken token = default)
		{
			if (IsObjectRemoved(linkedObject))
				return false;

			if (linkedObject.IsCheckedOutByCurrentUser == false &&
			    MasterObject.IsCheckedOutByCurrentUser == false)
			{
				return false;
			}

			if (_addedObjects is IObjectHashSet<ReferenceObject> referenceSet)
			{
				if (referenceSet.Contains(linkedObject))
					return false;
			}
			else if (_addedObjects is IObjectHashSet<VersionKey> keySet)
			{
				if (keySet.Contains(new VersionKey(linkedObject)))
					return false;
			}

			var masterId = MasterObject._baseObject.Id;
			var slaveId = linkedObject._baseObject.Id;

			// Вывернуть обратную связь
			if (LinkReference.LinkInfo.LinkGroup.Source.Swapped)
			{
				slaveId = masterId;
				masterId = linkedObject._baseObject.Id;
			}

			var result = await LinkReference.Connection.Server.SetLinkContextAsync(
				this.LinkGroup.Id, masterId, slaveId, context, token).ConfigureAwait(false);

			if (result)
			{
				if (context != null)
					(_objectContext ??= new Dictionary<int, byte[]>())[linkedObject._baseObject.Id] = context;
				else
					_objectContext?.Remove(linkedObject._baseObject.Id);
			}

			return result;
		}
	}
}

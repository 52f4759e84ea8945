/*
 * Links a master object to objects held in any number of references and exposes them as a
 * read-only list. The linked set is kept in two forms: a key map from reference id to version
 * keys, stored in the link key, and a loader holding materialized objects. Most operations use
 * whichever form exists, loading objects or fetching keys on demand, and several changes set the
 * key map to null so it is rebuilt later. Pending changes are two sets of object keys, added and
 * deleted, that cancel each other and are written into data objects on save. Link Reference
 * instances are cached per reference id under a reader-writer lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Structure;

using ResourceStrings = SelroLia.DOCs.Resources.Strings;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using GroupActivityStatus = SelroLia.DOCs.Model.Structure.GroupActivityStatus;

namespace SelroLia.DOCs.Model.References.Links
{
	/// <summary>
	/// Представляет обратную ссылку типа "Ссылка на любой элемент".
	/// </summary>
	public class AnyReferenceLink : LinkInfo, IList<ReferenceObject>
	{
		/// <summary>
		/// Keys added since the last ResetState. Adding a key that is pending deletion removes it
		/// from _deletedObjects instead, so the add and remove paths never leave one key in both
		/// sets.
		/// </summary>
		private HashSet<ObjectKey> _addedObjects;
		/// <summary>
		/// Keys removed since the last ResetState. This set mirrors _addedObjects: removing a key
		/// that is pending addition only removes it from that set.
		/// </summary>
		private HashSet<ObjectKey> _deletedObjects;

		/// <summary>
		/// Created lazily by Loader. Whether this field is null is what
		/// IsLinkedReferenceInitialized reports, and ClearObjects(true) sets it back to null.
		/// </summary>
		private AnyReferenceLinkLoader _loader;

		/// <summary>
		/// Per-reference-id cache of the Reference instances that hold this link's object copies.
		/// GetReference fills it, _referencesLock guards it, and ClearObjects(true) discards it.
		/// </summary>
		private Dictionary<int, Reference> _references;
		private readonly System.Threading.ReaderWriterLock _referencesLock = new System.Threading.ReaderWriterLock();

		/// <summary>
		/// Holds the key map and its capacity hint. A null value means the keys are unknown, so the
		/// next key-based access must rebuild them from the loader or from the server.
		/// </summary>
		private AnyReferenceLinkKey _linkKey;

		internal AnyReferenceLink( ParameterGroup linkGroup, AnyReferenceLinkManager manager )
			: base( linkGroup, manager.OwnerDesktopObject )
		{
			// A new master has no stored links, so it starts with a known empty key map and
			// reports empty without any server call.
			if ( Master.IsNew )
			{
				SetEmptyObjectKeys();
			}
		}

		/// <summary>
		/// Reading this property creates a loader, which makes IsLinkedReferenceInitialized true.
		/// For that reason State and the key-based paths check IsLinkedReferenceInitialized before
		/// touching it.
		/// </summary>
		internal AnyReferenceLinkLoader Loader
		{
			get
			{
				return _loader ?? ( _loader = new AnyReferenceLinkLoader( this ) );
			}
		}

		public override bool IsAnyReference => true;

		/// <summary>
		/// When both sets are null, each lifted comparison yields false, so a link with no pending
		/// sets is not modified.
		/// </summary>
		public override bool IsModified => _addedObjects?.Count > 0 || _deletedObjects?.Count > 0;

		public sealed override bool IsLinkedReferenceInitialized => _loader != null;

		/// <summary>
		/// Keys count as loaded only when the link key exists and its map is set. The
		/// SourceObjectKeys setter can create a link key whose map is null.
		/// </summary>
		public sealed override bool IsLinkedObjectIdsLoaded => _linkKey != null && SourceObjectKeys != null;

		/// <summary>
		/// Only a map with no reference ids counts as empty. DeleteObjectKey removes a reference id
		/// once its list becomes empty, so removing the last key brings the count to zero.
		/// </summary>
		public sealed override bool IsEmptyLinkedObjectsId => IsLinkedObjectIdsLoaded && _linkKey.SourceObjectKeys.Count == 0;

		/// <summary>
		/// This property is the shortcut many members use to skip loading. It is true when the key
		/// map is known to be empty or when the loader has fully loaded zero objects.
		/// </summary>
		public sealed override bool IsEmptyLinkedObjects => IsEmptyLinkedObjectsId || IsEmptyLinkedReference;

		private bool IsEmptyLinkedReference
		{
			get
			{
				var loader = _loader;
				return loader != null && loader.State == LoadState.Loaded && loader.CountLoaded == 0;
			}
		}

		/// <summary>
		/// Pending changes count as loaded even when no loader exists.
		/// </summary>
		public sealed override bool IsLoaded => IsModified || ( _loader != null && _loader.State != LoadState.NotLoaded );

		public sealed override LoadState State
		{
			get
			{
				if ( !IsLinkedReferenceInitialized )
					return LoadState.NotLoaded;

				return Loader.State;
			}
		}

		public sealed override int CountLoaded
		{
			get
			{
				// If the link is not known to be empty, Loader below creates a loader when none
				// exists.
				if ( IsEmptyLinkedObjects )
					return 0;

				return Loader.CountLoaded;
			}
		}

		/// <summary>
		/// Used only by the SourceObjectKeys setter, so assigning keys always leaves a link key in
		/// place.
		/// </summary>
		private AnyReferenceLinkKey LinkKey => _linkKey ?? ( _linkKey = new AnyReferenceLinkKey() );

		internal Dictionary<int, List<VersionKey>> SourceObjectKeys
		{
			get => _linkKey?.SourceObjectKeys;
			private set
			{
				LinkKey.SourceObjectKeys = value;
				// The capacity is the total number of keys across all references. For example,
				// {5:[a,b], 7:[c]} gives 3, and a null map gives 4. GetObjectsFromKeys and
				// FillObjectsFromKey use it as the initial list size.
				_linkKey.Capacity = value != null ? value.Sum( p => p.Value.Count ) : 4;
			}
		}

		#region LinkInfo

		/// <summary>
		/// Flattens each version key to its object id, grouped by reference id. When no keys are
		/// known, GetLinkedObjectsKeys fetches them first.
		/// </summary>
		public Dictionary<int, List<int>> GetLinkedObjectsId()
		{
			return GetLinkedObjectsKeys().ToDictionary( p => p.Key, p => p.Value.Select( k => k.Id ).ToList() );
		}

		public async ValueTask<Dictionary<int, List<int>>> GetLinkedObjectsIdAsync( CancellationToken token = default )
		{
			return ( await GetLinkedObjectsKeysAsync( token ).ConfigureAwait( false ) ).ToDictionary( p => p.Key,
				p => p.Value.Select( k => k.Id ).ToList() );
		}

		/// <summary>
		/// Loads every linked object, then keeps only those of the requested type. Objects of other
		/// types are dropped without an error.
		/// </summary>
		public IEnumerable<TReferenceObject> GetLinkedObjects<TReferenceObject>()
		{
			if ( IsEmptyLinkedObjects )
				return Array.Empty<TReferenceObject>();

			this.Load();

			return _loader.GetObjects( false )?.OfType<TReferenceObject>() ?? Array.Empty<TReferenceObject>();
		}

		public async ValueTask<IEnumerable<TReferenceObject>> GetLinkedObjectsAsync<TReferenceObject>( CancellationToken token = default )
		{
			if ( IsEmptyLinkedObjects )
				return Array.Empty<TReferenceObject>();

			await this.LoadAsync( token ).ConfigureAwait( false );

			return _loader.GetObjects( false )?.OfType<TReferenceObject>() ?? Array.Empty<TReferenceObject>();
		}

		/// <summary>
		/// Stores a new key map. A null map throws. An empty map first clears the loaded objects
		/// through ClearObjects, which does nothing while changes are pending.
		/// </summary>
		internal void SetObjectKeys( Dictionary<int, List<VersionKey>> linkedObjectKeys )
		{
			if ( linkedObjectKeys == null )
				throw new ArgumentNullException( nameof( linkedObjectKeys ) );

			if ( linkedObjectKeys.Count == 0 )
				ClearObjects();

			SourceObjectKeys = linkedObjectKeys;
		}

		internal void SetEmptyObjectKeys()
		{
			SetObjectKeys( new Dictionary<int, List<VersionKey>>() );
		}

		/// <summary>
		/// An empty list is stored as a known empty key map rather than in the loader. A non-empty
		/// list goes to the loader and discards the key map.
		/// </summary>
		internal void SetObjects( List<ReferenceObject> objects )
		{
			if ( objects.Count == 0 )
				SetEmptyObjectKeys();
			else
				SetObjectsInLoader( objects );
		}

		internal void SetObjectsInLoader( List<ReferenceObject> objects )
		{
			// The key map is discarded so that it is rebuilt later from the loader's contents
			// rather than from outdated keys.
			_linkKey = null;
			Loader.SetObjects( objects );
		}

		/// <summary>
		/// Fills the loader from the key map using objects already present in the caches of
		/// caller-supplied references. Each cached object is copied into this link's own Reference.
		/// It requires known keys and throws InvalidOperationException otherwise. It returns
		/// without change when the map is empty or the loader is already Loaded.
		/// </summary>
		internal void FillObjectsFromKey( Func<int, Reference> getReference )
		{
			if ( getReference == null )
				throw new ArgumentNullException( nameof( getReference ) );

			if ( SourceObjectKeys == null )
				throw new InvalidOperationException( nameof( SourceObjectKeys ) );

			if ( SourceObjectKeys.Count == 0 )
				return;

			var loader = Loader;

			if ( loader.State == LoadState.Loaded )
				return;

			var result = new List<ReferenceObject>( _linkKey.Capacity );

			foreach ( var pair in SourceObjectKeys )
			{
				var referenceId = pair.Key;

				var childReference = getReference( referenceId );

				// A reference id the callback cannot resolve is skipped together with all its
				// keys.
				if ( childReference == null )
					continue;

				var objectCount = pair.Value.Count;

				// Only object ids are passed to the cache lookup; the version part of each key is
				// not used here.
				var array = new int[objectCount];

				for ( int j = 0; j < objectCount; j++ )
					array[j] = pair.Value[j].Id;

				var objects = childReference.Cache.GetObjects( array );

				if ( objects.Count == 0 )
					continue;

				// Copies target the Reference from this link's cache, so the loaded objects belong
				// to this link and not to the source reference.
				var linkReference = GetReference( referenceId );

				result.AddRange( objects.Select( obj => obj.CopyTo( linkReference ) ) );
			}

			// The result can be empty when none of the keyed objects were found in the caches.
			loader.SetObjects( result );
		}

		/// <summary>
		/// For a new master with no link key and no pending changes, an empty map is created on
		/// demand. Otherwise the current map is returned, which is null when the keys are unknown.
		/// </summary>
		private Dictionary<int, List<VersionKey>> GetSourceObjectKeys()
		{
			if ( _linkKey == null && !IsModified && Master.IsNew )
				SourceObjectKeys = new Dictionary<int, List<VersionKey>>();

			return SourceObjectKeys;
		}

		/// <summary>
		/// Resolves the linked objects through the child references, never directly from the
		/// loader. It takes one of three routes: use the known keys; derive the keys from a fully
		/// loaded loader; or fetch the keys from the server. All routes end in GetObjectsFromKeys.
		/// </summary>
		public List<ReferenceObject> GetObjectsFromReference( Func<int, Reference> getReference = null, StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None )
		{
			if ( IsEmptyLinkedObjects )
				return new List<ReferenceObject>();

			var sourceObjectKeys = GetSourceObjectKeys();

			if ( sourceObjectKeys != null )
				return GetObjectsFromKeys( getReference, sourceObjectKeys );

			if ( IsLinkedReferenceInitialized && Loader.State == LoadState.Loaded )
				FillLoadedObjects( getReference );
			else
				LoadLinkedObjectKeysFromServer( getReference, loadSettings );

			// Both branches above leave SourceObjectKeys set, either by deriving the keys or
			// through SetObjectKeys, which throws on a null map.
			return GetObjectsFromKeys( getReference, SourceObjectKeys );
		}

		/// <summary>
		/// Async counterpart of GetObjectsFromReference; it follows the same three routes in the
		/// same order.
		/// </summary>
		public async ValueTask<List<ReferenceObject>> GetObjectsFromReferenceAsync( Func<int, Reference> getReference = null,
			StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None, CancellationToken token = default )
		{
			if ( IsEmptyLinkedObjects )
				return new List<ReferenceObject>();

			var sourceObjectKeys = GetSourceObjectKeys();

			if ( sourceObjectKeys != null )
				return await GetObjectsFromKeysAsync( getReference, sourceObjectKeys, token ).ConfigureAwait( false );

			if ( IsLinkedReferenceInitialized && Loader.State == LoadState.Loaded )
				await FillLoadedObjectsAsync( getReference, token ).ConfigureAwait( false );
			else
				await LoadLinkedObjectKeysFromServerAsync( getReference, loadSettings, token ).ConfigureAwait( false );

			return await GetObjectsFromKeysAsync( getReference, SourceObjectKeys, token ).ConfigureAwait( false );
		}

		/// <summary>
		/// Makes sure SourceObjectKeys is set before a key-only change, using the same branching as
		/// GetObjectsFromReference, but without resolving any objects.
		/// </summary>
		private void FillLoadedObjectsFromCache( Func<int, Reference> getReference = null, StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None )
		{
			if ( GetSourceObjectKeys() != null )
				return;

			if ( IsLinkedReferenceInitialized && Loader.State == LoadState.Loaded )
				FillLoadedObjects( getReference );
			else
				LoadLinkedObjectKeysFromServer( getReference, loadSettings );
		}

		private async ValueTask FillLoadedObjectsFromCacheAsync( Func<int, Reference> getReference = null, StaticReferenceLoadSettings loadSettings = StaticReferenceLoadSettings.None, CancellationToken token = default )
		{
			if ( GetSourceObjectKeys() != null )
				return;

			if ( IsLinkedReferenceInitialized && Loader.State == LoadState.Loaded )
				await FillLoadedObjectsAsync( getReference, token ).ConfigureAwait( false );
			else
				await LoadLinkedObjectKeysFromServerAsync( getReference, loadSettings, token ).ConfigureAwait( false );
		}

		/// <summary>
		/// A non-null map reaching here came from _linkKey, so _linkKey.Capacity below is
		/// available. A reference id is skipped when its key list is empty, when the catalog does
		/// not know it, or when its activity status is not Normal.
		/// </summary>
		private List<ReferenceObject> GetObjectsFromKeys( Func<int, Reference> getReference, Dictionary<int, List<VersionKey>> sourceObjectKeys )
		{
			if ( sourceObjectKeys.Count == 0 )
				return new List<ReferenceObject>();

			var result = new List<ReferenceObject>( _linkKey.Capacity );

			var referenceCatalog = LinkGroup.Connection.ReferenceCatalog;

			foreach ( var pair in sourceObjectKeys )
			{
				if ( pair.Value.Count == 0 )
					continue;

				var info = referenceCatalog.Find( pair.Key );

				if ( info == null || info.ActivityStatus != GroupActivityStatus.Normal )
					continue;

				// This call throws when the resolved reference has a different id than the key map
				// entry.
				var childReference = GetAndValidateReference( getReference, pair.Key );

				result.AddRange( childReference.CheckActualAndFind( pair.Value ) );
			}

			return result;
		}

		/// <summary>
		/// Async counterpart of GetObjectsFromKeys, with the same skipping rules for references
		/// that are empty, unknown or not Normal.
		/// </summary>
		private async ValueTask<List<ReferenceObject>> GetObjectsFromKeysAsync( Func<int, Reference> getReference, Dictionary<int, List<VersionKey>> sourceObjectKeys, CancellationToken token )
		{
			if ( sourceObjectKeys.Count == 0 )
				return new List<ReferenceObject>();

			var result = new List<ReferenceObject>( _linkKey.Capacity );

			var referenceCatalog = LinkGroup.Connection.ReferenceCatalog;

			foreach ( var pair in sourceObjectKeys )
			{
				if ( pair.Value.Count == 0 )
					continue;

				var info = referenceCatalog.Find( pair.Key );

				if ( info == null || info.ActivityStatus != GroupActivityStatus.Normal )
					continue;

				var childReference = GetAndValidateReference( getReference, pair.Key );

				result.AddRange( await childReference.CheckActualAndFindAsync( pair.Value, null, token ).ConfigureAwait( false ) );
			}

			return result;
		}

		/// <summary>
		/// Prefers the caller's callback and falls back to this link's cached reference.
		/// ValidateReference receives it by ref and may replace it. The final id check throws when
		/// the resulting reference does not match the requested id.
		/// </summary>
		private Reference GetAndValidateReference( Func<int, Reference> getReference, int referenceId )
		{
			var reference = getReference != null ? getReference( referenceId ) : null;

			if ( reference == null )
				reference = GetReference( referenceId );

			ValidateReference( ref reference );

			if ( referenceId != reference.Id )
				throw new InvalidOperationException( string.Format( ResourceStrings.Messages.ReferenceIdNotMatchError, reference.Id, referenceId ) );

			return reference;
		}

		/// <summary>
		/// Rebuilds and stores the key map from the fully loaded objects, grouped by reference id.
		/// It throws when any loaded object is being edited and lists those objects in the message.
		/// Each group's keys come from FillLoadedObjectsCore.
		/// </summary>
		private void FillLoadedObjects( Func<int, Reference> getReference )
		{
			Load();

			var objects = _loader.GetObjects( false );

			if ( objects.Any( obj => obj.Changing ) )
				throw new InvalidOperationException( string.Format( ResourceStrings.Messages.EditingNotSupportedForLoadingObjectsInStaticReferenceError, string.Join( ", ", objects.Where( obj => obj.Changing ).Select( obj => "'" + obj.ToString() + "'" ) ) ) );

			SourceObjectKeys = objects
				.GroupBy( ro => ro.Reference.Id )
				.ToDictionary( g => g.Key, g => FillLoadedObjectsCore( getReference, g.Key, g ) );
		}

		/// <summary>
		/// Async counterpart of FillLoadedObjects, with the same rule that objects being edited
		/// make it throw.
		/// </summary>
		private async ValueTask FillLoadedObjectsAsync( Func<int, Reference> getReference, CancellationToken token )
		{
			await LoadAsync( token ).ConfigureAwait( false );

			var objects = _loader.GetObjects( false );

			if ( objects.Any( obj => obj.Changing ) )
				throw new InvalidOperationException( string.Format( ResourceStrings.Messages.EditingNotSupportedForLoadingObjectsInStaticReferenceError, string.Join( ", ", objects.Where( obj => obj.Changing ).Select( obj => $"'{obj}'" ) ) ) );

			SourceObjectKeys = objects
				.GroupBy( ro => ro.Reference.Id )
				.ToDictionary( g => g.Key, g => FillLoadedObjectsCore( getReference, g.Key, g ) );
		}

		/// <summary>
		/// Builds one version key for each object that GetLoadedObjectsFromCache returns for the
		/// validated reference.
		/// </summary>
		private List<VersionKey> FillLoadedObjectsCore( Func<int, Reference> getReference, int referenceId, IEnumerable<ReferenceObject> objects )
		{
			var reference = GetAndValidateReference( getReference, referenceId );

			var loadedObjects = GetLoadedObjectsFromCache( reference, objects );

			var result = new List<VersionKey>( loadedObjects.Count );

			for ( int i = 0; i < loadedObjects.Count; i++ )
				result.Add( new VersionKey( loadedObjects[i] ) );

			return result;
		}

		/// <summary>
		/// Returns the key map without resolving objects. In the loaded case, unlike
		/// FillLoadedObjects, it builds a map from the loader's own objects and does not store it.
		/// Otherwise it fetches keys from the server with full loading forbidden, resolving
		/// references through GetStoredReference.
		/// </summary>
		private Dictionary<int, List<VersionKey>> GetLinkedObjectsKeys()
		{
			var sourceObjectKeys = GetSourceObjectKeys();

			if ( sourceObjectKeys != null )
				return sourceObjectKeys;

			if ( IsLinkedReferenceInitialized && Loader.State == LoadState.Loaded )
			{
				Load();

				return Loader.GetObjects( false )
					.GroupBy( ro => ro.Reference.Id )
					.ToDictionary( g => g.Key, g => g.Select( ro => new VersionKey( ro ) ).ToList() );
			}

			LoadLinkedObjectKeysFromServer( GetStoredReference, StaticReferenceLoadSettings.ForbidFullLoading );

			return SourceObjectKeys;
		}

		/// <summary>
		/// Async counterpart of GetLinkedObjectsKeys; it uses GetStoredReferenceForAsync for the
		/// server fetch.
		/// </summary>
		private async ValueTask<Dictionary<int, List<VersionKey>>> GetLinkedObjectsKeysAsync( CancellationToken token )
		{
			var sourceObjectKeys = GetSourceObjectKeys();

			if ( sourceObjectKeys != null )
				return sourceObjectKeys;

			if ( IsLinkedReferenceInitialized && Loader.State == LoadState.Loaded )
			{
				await LoadAsync( token ).ConfigureAwait( false );

				return Loader.GetObjects( false )
					.GroupBy( ro => ro.Reference.Id )
					.ToDictionary( g => g.Key, g => g.Select( ro => new VersionKey( ro ) ).ToList() );
			}

			await LoadLinkedObjectKeysFromServerAsync( GetStoredReferenceForAsync, StaticReferenceLoadSettings.ForbidFullLoading, token ).ConfigureAwait( false );

			return SourceObjectKeys;
		}

		/// <summary>
		/// Builds load settings for the master's parameter group with one relation for this link
		/// group, then fills a relation tree rooted at Master. Keys already present after the fill
		/// are kept. Otherwise they are read for Master.Id from that relation's id map.
		/// </summary>
		private void LoadLinkedObjectKeysFromServer( Func<int, Reference> getReference, StaticReferenceLoadSettings loadSettings )
		{
			var settings = new LoadSettings( Master.Reference.ParameterGroup );

			var linkSettings = settings.AddRelation( LinkGroup );

			linkSettings.StaticReferenceSettings = loadSettings;
			linkSettings.StaticReferenceFunc = getReference;

			var tree = new RelationTree( Master );

			tree.Fill( settings );

			if ( SourceObjectKeys == null )
			{
				// The relation is found by reference equality of its settings with linkSettings.
				// If no relation matches, InvalidOperationException is thrown with the group name.
				var relation = tree.Relations.FirstOrDefault( r => r.LoadSettings == linkSettings ) ?? throw new InvalidOperationException( LinkGroup.Name );

				var keyMap = relation.IdMap as RelationTree.ReferenceIdLinkMap;
				// When the id map is not a ReferenceIdLinkMap, null reaches SetObjectKeys, which
				// throws ArgumentNullException.
				var newSourceObjectKeys = keyMap?.GetKeys( Master.Id );

				SetObjectKeys( newSourceObjectKeys );
			}
		}

		/// <summary>
		/// Async counterpart of LoadLinkedObjectKeysFromServer, with the same relation lookup and
		/// the same null handling.
		/// </summary>
		private async ValueTask LoadLinkedObjectKeysFromServerAsync( Func<int, Reference> getReference, StaticReferenceLoadSettings loadSettings, CancellationToken token )
		{
			var settings = new LoadSettings( Master.Reference.ParameterGroup );

			var linkSettings = settings.AddRelation( LinkGroup );

			linkSettings.StaticReferenceSettings = loadSettings;
			linkSettings.StaticReferenceFunc = getReference;

			var tree = new RelationTree( Master );

			await tree.FillAsync( settings, token ).ConfigureAwait( false );

			if ( SourceObjectKeys == null )
			{
				var relation = tree.Relations.FirstOrDefault( r => r.LoadSettings == linkSettings ) ?? throw new InvalidOperationException( LinkGroup.Name );

				var keyMap = relation.IdMap as RelationTree.ReferenceIdLinkMap;
				var newSourceObjectKeys = keyMap?.GetKeys( Master.Id );

				SetObjectKeys( newSourceObjectKeys );
			}
		}

		/// <summary>
		/// Discards both pending sets, which makes IsModified false. The loader and the key map are
		/// not changed.
		/// </summary>
		internal void ResetState()
		{
			_addedObjects = null;
			_deletedObjects = null;
		}

		/// <summary>
		/// Загружает объекты обратной ссылки <see cref="AnyReferenceLink"/>
		/// с заданным максимальным количеством обратных объектов.
		/// </summary>
		/// <param name="count">Максимальное количество обратных объектов.</param>
		/// <returns>Если объекты были загружены с сервера, то <see langword="true"/>, если не требовалось загружать объекты, то <see langword="false"/>.</returns>
		public bool Load( int count )
		{
			if ( State == LoadState.Loaded )
				return false;

			// The count caps how many objects are loaded; Load() passes -1 to load all of them.
			Loader.LoadNext( Master.Reference.LoadSettings, count, 0 );

			return true;
		}

		/// <summary>
		/// Асинхронная версия метода <see cref="Load(int)"/>.
		/// </summary>
		/// <param name="count">Максимальное количество обратных объектов.</param>
		/// <param name="token">Токен отмены операции.</param>
		/// <returns>
		/// Задача, результатом выполнения которой является значение <see langword="true"/>,
		/// если объекты были загружены с сервера, или <see langword="false"/>,
		/// если не требовалось загружать объекты.
		/// </returns>
		public async ValueTask<bool> LoadAsync( int count, CancellationToken token = default )
		{
			if ( State == LoadState.Loaded )
				return false;

			await Loader.LoadNextAsync( Master.Reference.LoadSettings, count, 0, token ).ConfigureAwait( false );

			return true;
		}

		/// <summary>
		/// Загружает все связанные объекты с сервера.
		/// </summary>
		public void Load()
		{
			// Unlike Load(int), this method does not check State first; it always asks the loader
			// for the remaining objects.
			Loader.LoadNext( Master.Reference.LoadSettings, -1, 0 );
		}

		/// <summary>
		/// Асинхронная версия метода <see cref="Load()"/>.
		/// </summary>
		/// <param name="token">Токен отмены операции.</param>
		/// <returns>Задача представляющая процесс выполнения метода.</returns>
		public ValueTask LoadAsync( CancellationToken token = default )
		{
			return Loader.LoadNextAsync( Master.Reference.LoadSettings, -1, 0, token );
		}

		/// <summary>
		/// Rejects null objects, objects whose group is not a reference, and objects whose base id
		/// is 0. The master's own validation runs last and may throw.
		/// </summary>
		private void ValidateAddChange( ReferenceObject linkedObject )
		{
			if ( linkedObject == null )
				throw new ArgumentNullException( nameof( linkedObject ) );

			if ( !linkedObject.Reference.ParameterGroup.IsReference )
				throw new ArgumentException( string.Format( ResourceStrings.Messages.ObjectIsNotReferenceObjectError, linkedObject ), nameof( linkedObject ) );

			if ( linkedObject._baseObject.Id == 0 )
				throw new ArgumentException( string.Format( ResourceStrings.Messages.CanNotCreateLinkToNewObjectError, linkedObject ) );

			Master.ValidateChanging();
		}

		/// <summary>
		/// Добавляет в связь копию указанного объекта.
		/// </summary>
		/// <param name="linkedObject">Объект, копия которого будет добавлена в связь.</param>
		/// <returns>Добавленный объект или <see langword="null" />, если объект не был добавлен.</returns>
		/// <remarks>
		/// Возвращает <see langword="null" />, если объект уже добавлен.
		/// </remarks>
		public ReferenceObject AddLinkedObject( ReferenceObject linkedObject )
		{
			// The order matters. First validate, then let handlers veto, then load everything so
			// the duplicate check sees every object. After that the copy is registered, and
			// finally handlers are notified.
			ValidateAddChange( linkedObject );

			if ( !Master.RaiseChangingLink( this, linkedObject, null ) )
				return null;

			Load();

			// A duplicate returns null after the changing event has already fired, so no changed
			// event follows it.
			if ( _loader.CountLoaded > 0 && _loader.Contains( linkedObject ) )
				return null;

			var reference = GetReference( linkedObject.Reference.Id );
			// GetReference returns null for a reference that is unknown or not Normal, so such
			// objects cannot be added.
			if ( reference == null )
				return null;

			linkedObject = ToAddObjectContainer( reference, linkedObject );

			Master.RaiseLinkChanged( this, linkedObject, null );

			return linkedObject;
		}

		/// <summary>
		/// Async counterpart of AddLinkedObject, following the same order of validation, events,
		/// loading and duplicate check.
		/// </summary>
		public async ValueTask<ReferenceObject> AddLinkedObjectAsync( ReferenceObject linkedObject, CancellationToken token = default )
		{
			ValidateAddChange( linkedObject );

			if ( !Master.RaiseChangingLink( this, linkedObject, null ) )
				return null;

			await LoadAsync( token ).ConfigureAwait( false );

			if ( _loader.CountLoaded > 0 && _loader.Contains( linkedObject ) )
				return null;

			var reference = GetReference( linkedObject.Reference.Id );

			if ( reference == null )
				return null;

			linkedObject = ToAddObjectContainer( reference, linkedObject );

			Master.RaiseLinkChanged( this, linkedObject, null );

			return linkedObject;
		}

		private ReferenceObject ToAddObjectContainer( Reference reference, ReferenceObject linkedObject )
		{
			// The stored object is a copy bound to this link's reference. Its key, not the
			// caller's object, is recorded below.
			linkedObject = linkedObject.CopyTo( reference, true );

			_loader.AddObject( linkedObject );

			// The key map is discarded because it no longer includes the new object; it is rebuilt
			// from the loader when next needed.
			_linkKey = null;

			var key = linkedObject.GetObjectKey();

			ToAddObjectContainerCore( key );

			return linkedObject;
		}

		/// <summary>
		/// For example, removing X and then adding X empties _deletedObjects of X and adds nothing
		/// to _addedObjects, so the link may become unmodified again.
		/// </summary>
		private void ToAddObjectContainerCore( ObjectKey key )
		{
			if ( _deletedObjects != null && _deletedObjects.Contains( key ) )
			{
				_deletedObjects.Remove( key );
			}
			else
			{
				( _addedObjects ?? ( _addedObjects = new HashSet<ObjectKey>() ) ).Add( key );
			}
		}

		/// <summary>
		/// Updates whichever forms exist: the loader if one was created, and the key map if the
		/// keys are known. It records the pending addition. It raises both events without checking
		/// the changing result, and it does no duplicate check.
		/// </summary>
		internal override void OnObjectAdded( ReferenceObject referenceObject )
		{
			if ( IsLinkedReferenceInitialized )
				_loader.AddObject( referenceObject );

			if ( SourceObjectKeys != null )
			{
				var linkedObjectKey = new VersionKey( referenceObject );

				AddObjectKey( referenceObject.Reference.Id, linkedObjectKey );
			}

			var key = referenceObject.GetObjectKey();

			ToAddObjectContainerCore( key );

			Master.RaiseChangingLink( this, referenceObject, null );

			Master.RaiseLinkChanged( this, referenceObject, null );
		}

		/// <summary>
		/// Добавляет объект в связь по его ключу, без копирования объекта.
		/// </summary>
		/// <param name="linkedObject">Объект, добавляемый в связь.</param>
		/// <returns>Добавленный объект или <see langword="null" />, если объект не был добавлен.</returns>
		/// <remarks>
		/// Возвращает <see langword="null" />, если объект уже добавлен или изменение связи было отменено.
		/// </remarks>
		public ReferenceObject AddLinkedObjectWithNoCopy( ReferenceObject linkedObject, Func<int, Reference> getReference = null )
		{
			ValidateAddChange( linkedObject );

			if ( !Master.RaiseChangingLink( this, linkedObject, null ) )
				return null;

			FillLoadedObjectsFromCache( getReference, StaticReferenceLoadSettings.ForbidFullLoading );

			var linkedObjectKey = new VersionKey( linkedObject );

			if ( SourceObjectKeys.TryGetValue( linkedObject.Reference.Id, out var keyList ) && keyList.Any( k => k.Id == linkedObjectKey.Id ) )
				return null;

			ToAddObjectContainer( linkedObject.Reference.Id, linkedObjectKey );

			Master.RaiseLinkChanged( this, linkedObject, null );

			return linkedObject;
		}

		/// <summary>
		/// Async counterpart of AddLinkedObjectWithNoCopy.
		/// </summary>
		public async ValueTask<ReferenceObject> AddLinkedObjectWithNoCopyAsync( ReferenceObject linkedObject, Func<int, Reference> getReference = null, CancellationToken token = default )
		{
			ValidateAddChange( linkedObject );

			if ( !Master.RaiseChangingLink( this, linkedObject, null ) )
				return null;

			await FillLoadedObjectsFromCacheAsync( getReference, StaticReferenceLoadSettings.ForbidFullLoading, token ).ConfigureAwait( false );

			var linkedObjectKey = new VersionKey( linkedObject );

			if ( SourceObjectKeys.TryGetValue( linkedObject.Reference.Id, out var keyList ) && keyList.Any( k => k.Id == linkedObjectKey.Id ) )
				return null;

			ToAddObjectContainer( linkedObject.Reference.Id, linkedObjectKey );

			Master.RaiseLinkChanged( this, linkedObject, null );

			return linkedObject;
		}

		private void ToAddObjectContainer( int referenceId, VersionKey linkedObjectKey )
		{
			AddObjectKey( referenceId, linkedObjectKey );

			// The pending-change key is made from the reference id and the object id, dropping the
			// version.
			var key = new ObjectKey( referenceId, linkedObjectKey.Id );

			ToAddObjectContainerCore( key );
		}

		/// <summary>
		/// Creates a list for a reference id not yet present. There is no duplicate check here; the
		/// callers that need one do it first.
		/// </summary>
		private void AddObjectKey( int referenceId, VersionKey linkedObjectKey )
		{
			if ( !SourceObjectKeys.TryGetValue( referenceId, out var keyList ) )
			{
				keyList = new List<VersionKey>();
				SourceObjectKeys.Add( referenceId, keyList );
			}

			keyList.Add( linkedObjectKey );
		}

		/// <summary>
		/// Unlike ValidateAddChange, it returns false instead of throwing for null objects, for
		/// objects whose IsMaster is false, and for unsaved objects. Only the master's validation
		/// can throw.
		/// </summary>
		private bool ValidateRemoveChange( ReferenceObject linkedObject )
		{
			if ( linkedObject == null || !linkedObject.IsMaster || linkedObject._baseObject.Id == 0 )
				return false;

			Master.ValidateChanging();

			return true;
		}

		/// <summary>
		/// Удаляет обратный связанный объект из обратной ссылки.
		/// </summary>
		/// <param name="linkedObject">Ведомый объект.</param>
		/// <returns>Возвращает true, если объект удален.</returns>
		public bool RemoveLinkedObject( ReferenceObject linkedObject )
		{
			// Returns false when the object is invalid, when a handler vetoes, when the link is
			// empty, or when the loaded set does not hold the object.
			if ( !ValidateRemoveChange( linkedObject ) )
				return false;

			if ( !Master.RaiseChangingLink( this, null, linkedObject ) )
				return false;

			if ( IsEmptyLinkedObjects )
				return false;

			Load();

			if ( _loader.CountLoaded == 0 || !_loader.RemoveObject( linkedObject ) )
				return false;

			// The key map is discarded because it still contains the removed object.
			_linkKey = null;

			ToDeleteObjectsContainer( linkedObject );

			Master.RaiseLinkChanged( this, null, linkedObject );

			return true;
		}

		/// <summary>
		/// Async counterpart of RemoveLinkedObject.
		/// </summary>
		public async ValueTask<bool> RemoveLinkedObjectAsync( ReferenceObject linkedObject, CancellationToken token = default )
		{
			if ( !ValidateRemoveChange( linkedObject ) )
				return false;

			if ( !Master.RaiseChangingLink( this, null, linkedObject ) )
				return false;

			if ( IsEmptyLinkedObjects )
				return false;

			await LoadAsync( token ).ConfigureAwait( false );

			if ( _loader.CountLoaded == 0 || !_loader.RemoveObject( linkedObject ) )
				return false;

			_linkKey = null;

			ToDeleteObjectsContainer( linkedObject );

			Master.RaiseLinkChanged( this, null, linkedObject );

			return true;
		}

		/// <summary>
		/// For example, adding X and then removing X cancels the pending addition, so no deletion
		/// of X is written on save.
		/// </summary>
		private void ToDeleteObjectsContainer( ReferenceObject linkedObject )
		{
			var key = linkedObject.GetObjectKey();

			if ( _addedObjects != null && _addedObjects.Contains( key ) )
			{
				_addedObjects.Remove( key );
			}
			else
			{
				( _deletedObjects ?? ( _deletedObjects = new HashSet<ObjectKey>() ) ).Add( key );
			}
		}

		/// <summary>
		/// Mirrors OnObjectAdded: it updates the loader and the known keys, records the pending
		/// deletion, and raises both events without checking for a veto.
		/// </summary>
		internal override void OnObjectDeleted( ReferenceObject referenceObject )
		{
			if ( IsLinkedReferenceInitialized )
				_loader.RemoveObject( referenceObject );

			if ( SourceObjectKeys != null )
			{
				var linkedObjectKey = new VersionKey( referenceObject );

				DeleteObjectKey( referenceObject.Reference.Id, linkedObjectKey );
			}

			ToDeleteObjectsContainer( referenceObject );

			Master.RaiseChangingLink( this, null, referenceObject );

			Master.RaiseLinkChanged( this, null, referenceObject );
		}

		/// <summary>
		/// Удаляет связанный объект из связи по его ключу, без копирования объектов.
		/// </summary>
		/// <param name="linkedObject">Ведомый объект.</param>
		/// <returns>Возвращает true, если объект удален.</returns>
		public bool RemoveLinkedObjectWithNoCopy( ReferenceObject linkedObject, Func<int, Reference> getReference = null )
		{
			return RemoveLinkedObjectWithNoCopyCore( linkedObject, getReference );
		}

		public ValueTask<bool> RemoveLinkedObjectWithNoCopyAsync( ReferenceObject linkedObject, Func<int, Reference> getReference = null, CancellationToken token = default )
		{
			return RemoveLinkedObjectWithNoCopyCoreAsync( linkedObject, getReference, null, token );
		}

		/// <summary>
		/// The optional list lets RemoveAllWithNoCopy resolve the objects once. Here the list is
		/// only checked for emptiness. The key to remove is found by object id in the key map,
		/// which GetObjectsFromReference has set by then. The loader is not updated.
		/// </summary>
		private bool RemoveLinkedObjectWithNoCopyCore( ReferenceObject linkedObject, Func<int, Reference> getReference, List<ReferenceObject> objects = null )
		{
			if ( !ValidateRemoveChange( linkedObject ) )
				return false;

			if ( !Master.RaiseChangingLink( this, null, linkedObject ) )
				return false;

			if ( IsEmptyLinkedObjects )
				return false;

			if ( objects == null )
				objects = GetObjectsFromReference( getReference, StaticReferenceLoadSettings.ForbidFullLoading );

			if ( objects.Count == 0 )
				return false;

			var linkedObjectKey = new VersionKey( linkedObject );

			VersionKey removeKey = null;

			if ( SourceObjectKeys.TryGetValue( linkedObject.Reference.Id, out var keyList ) )
				removeKey = keyList.FirstOrDefault( k => k.Id == linkedObjectKey.Id );

			if ( removeKey == null )
				return false;

			// The key passed on is the stored instance, so the list removal matches it even when
			// the caller's object carries another version.
			ToDeleteObjectsContainer( linkedObject.Reference.Id, removeKey );

			Master.RaiseLinkChanged( this, null, linkedObject );

			return true;
		}

		/// <summary>
		/// Async counterpart of RemoveLinkedObjectWithNoCopyCore.
		/// </summary>
		private async ValueTask<bool> RemoveLinkedObjectWithNoCopyCoreAsync( ReferenceObject linkedObject, Func<int, Reference> getReference, List<ReferenceObject> objects = null, CancellationToken token = default )
		{
			if ( !ValidateRemoveChange( linkedObject ) )
				return false;

			if ( !Master.RaiseChangingLink( this, null, linkedObject ) )
				return false;

			if ( IsEmptyLinkedObjects )
				return false;

			if ( objects == null )
				objects = await GetObjectsFromReferenceAsync( getReference, StaticReferenceLoadSettings.ForbidFullLoading, token ).ConfigureAwait( false );

			if ( objects.Count == 0 )
				return false;

			var linkedObjectKey = new VersionKey( linkedObject );

			VersionKey removeKey = null;

			if ( SourceObjectKeys.TryGetValue( linkedObject.Reference.Id, out var keyList ) )
				removeKey = keyList.FirstOrDefault( k => k.Id == linkedObjectKey.Id );

			if ( removeKey == null )
				return false;

			ToDeleteObjectsContainer( linkedObject.Reference.Id, removeKey );

			Master.RaiseLinkChanged( this, null, linkedObject );

			return true;
		}

		private void ToDeleteObjectsContainer( int referenceId, VersionKey linkedObjectKey )
		{
			DeleteObjectKey( referenceId, linkedObjectKey );

			var key = new ObjectKey( referenceId, linkedObjectKey.Id );

			if ( _addedObjects != null && _addedObjects.Contains( key ) )
			{
				_addedObjects.Remove( key );
			}
			else
			{
				( _deletedObjects ?? ( _deletedObjects = new HashSet<ObjectKey>() ) ).Add( key );
			}
		}

		private void DeleteObjectKey( int referenceId, VersionKey linkedObjectKey )
		{
			if ( SourceObjectKeys.TryGetValue( referenceId, out var keyList ) )
			{
				keyList.Remove( linkedObjectKey );
				// Dropping the empty list lets IsEmptyLinkedObjectsId report empty once the last
				// key is gone.
				if ( keyList.Count == 0 )
					SourceObjectKeys.Remove( referenceId );
			}
		}

		/// <summary>
		/// Удаляет все объекты из обратной ссылки.
		/// </summary>
		public void RemoveAll()
		{
			Master.ValidateChanging();

			if ( IsEmptyLinkedObjects )
				return;

			Load();

			// A snapshot is taken because each removal changes the loader that the enumerator
			// reads.
			foreach ( var item in this.ToArray() )
				RemoveLinkedObject( item );

			// This marks the link as known empty. The ClearObjects call inside does nothing while
			// the deletions are pending.
			if ( _loader.CountLoaded == 0 )
				SetEmptyObjectKeys();
		}

		/// <summary>
		/// Async counterpart of RemoveAll.
		/// </summary>
		public async ValueTask RemoveAllAsync( CancellationToken token = default )
		{
			Master.ValidateChanging();

			if ( IsEmptyLinkedObjects )
				return;

			await LoadAsync( token ).ConfigureAwait( false );

			foreach ( var item in this.ToArray() )
				await RemoveLinkedObjectAsync( item, token ).ConfigureAwait( false );

			if ( _loader.CountLoaded == 0 )
				SetEmptyObjectKeys();
		}

		/// <summary>
		/// Удаляет все объекты из связи по их ключам, без копирования объектов.
		/// </summary>
		public void RemoveAllWithNoCopy( Func<int, Reference> getReference = null )
		{
			Master.ValidateChanging();

			if ( IsEmptyLinkedObjects )
				return;

			var objects = this.GetObjectsFromReference( getReference, StaticReferenceLoadSettings.ForbidFullLoading );

			foreach ( var item in objects )
				RemoveLinkedObjectWithNoCopyCore( item, getReference, objects );
		}

		/// <summary>
		/// Async counterpart of RemoveAllWithNoCopy.
		/// </summary>
		public async ValueTask RemoveAllWithNoCopyAsync( Func<int, Reference> getReference = null, CancellationToken token = default )
		{
			Master.ValidateChanging();

			if ( IsEmptyLinkedObjects )
				return;

			var objects = await this.GetObjectsFromReferenceAsync( getReference, StaticReferenceLoadSettings.ForbidFullLoading, token ).ConfigureAwait( false );

			foreach ( var item in objects )
				await RemoveLinkedObjectWithNoCopyCoreAsync( item, getReference, objects, token ).ConfigureAwait( false );
		}

		/// <summary>
		/// Writes one entry per pending key, additions first, flagged by the deleted argument. The
		/// pending sets are left in place; ResetState clears them.
		/// </summary>
		internal override void FillReferenceDataObject( ReferenceDataObject data )
		{
			if ( _addedObjects != null )
			{
				foreach ( var key in _addedObjects )
					data.AddAnyReferenceLink( LinkGroup.Id, key.ReferenceId, key.ObjectId, deleted: false );
			}

			if ( _deletedObjects != null )
			{
				foreach ( var key in _deletedObjects )
					data.AddAnyReferenceLink( LinkGroup.Id, key.ReferenceId, key.ObjectId, deleted: true );
			}
		}

		/// <summary>
		/// Same output as FillReferenceDataObject, written into hierarchy link data.
		/// </summary>
		internal override void FillComplexHierarchyLinkData( HierarchyLinkData dataObject )
		{
			if ( _addedObjects != null )
			{
				foreach ( var key in _addedObjects )
					dataObject.AddAnyReferenceLink( LinkGroup.Id, key.ReferenceId, key.ObjectId, deleted: false );
			}

			if ( _deletedObjects != null )
			{
				foreach ( var key in _deletedObjects )
					dataObject.AddAnyReferenceLink( LinkGroup.Id, key.ReferenceId, key.ObjectId, deleted: true );
			}
		}

		internal override void CopyTo( LinkInfo target, CopyReferenceObjectsContext context )
		{
			// Targets of any other link type are ignored.
			if ( !( target is AnyReferenceLink copy ) )
				return;

			if ( context == null )
			{
				// Without a copy context there are three cases: copy the known keys, copy only
				// pending additions into an empty loader when nothing is loaded, or copy every
				// loaded object.
				if ( SourceObjectKeys == null )
				{
					if ( State == LoadState.NotLoaded )
					{
						copy.Loader.SetObjects( null );

						var addedObjects = GetAddedObjects();

						if ( !addedObjects.IsNullOrEmpty() )
						{
							foreach ( var obj in addedObjects )
							{
								var reference = copy.GetReference( obj.Reference.Id );

								if ( reference != null )
									copy.Loader.AddObject( obj.CopyTo( reference ) );
							}
						}
					}
					else
					{
						Load();

						var list = new List<ReferenceObject>( CountLoaded );

						foreach ( var obj in this )
						{
							var reference = copy.GetReference( obj.Reference.Id );

							if ( reference != null )
								list.Add( obj.CopyTo( reference ) );
						}

						copy.SetObjects( list );
					}
				}
				else
				{
					// The key map and its lists are copied, so each link keeps its own key map.
					copy.SetObjectKeys( SourceObjectKeys.ToDictionary( p => p.Key, p => new List<VersionKey>( p.Value ) ) );
				}

				// New sets are created so later changes on either link do not affect the other.
				copy._addedObjects = _addedObjects.IsNullOrEmpty() ? null : new HashSet<ObjectKey>( _addedObjects );
				copy._deletedObjects = _deletedObjects.IsNullOrEmpty() ? null : new HashSet<ObjectKey>( _deletedObjects );
			}
			else
			{
				// With a copy context, only the objects actually copied are recorded as pending
				// additions on the target, and the source's pending deletions are not carried
				// over. Objects whose reference is unavailable in the target are skipped.
				Load();

				var list = new List<ReferenceObject>( CountLoaded );

				foreach ( var obj in this )
				{
					var reference = copy.GetReference( obj.Reference.Id );

					if ( reference == null )
						continue;

					ReferenceObject copyObject;

					if ( obj._baseObject.ObjectInfo.Prototype )
					{
						// Prototypes are copied only when the context allows it and has a copy
						// set; otherwise they are left out.
						if ( !context.CopyLinkedPrototypes || context.CopySet == null )
							continue;

						copyObject = context.CopyLinkedPrototype( reference, obj );

						if ( copyObject == null )
							continue;
					}
					else
					{
						copyObject = obj.CopyTo( reference );
					}

					list.Add( copyObject );

					( copy._addedObjects ?? ( copy._addedObjects = new HashSet<ObjectKey>() ) ).Add( copyObject.GetObjectKey() );
				}

				// An empty list gives the target a known empty key map, while a non-empty list
				// discards the target's keys.
				copy.SetObjects( list );
			}
		}

		/// <summary>
		/// Возвращает справочник связанных объектов, соответствующий указанной информации о справочнике.
		/// </summary>
		/// <param name="info">Информация о справочнике.</param>
		/// <returns>Справочник связанных объектов или <see langword="null" />, если справочник недоступен.</returns>
		public Reference GetOrAddLinkedReference( ReferenceInfo info )
		{
			return GetReference( info.Id );
		}

		/// <summary>
		/// Uses a double-checked pattern. A read lock serves the common hit, and the write lock
		/// repeats the lookup because another thread may add the entry between the two locks. The
		/// read lock is released before the write lock is taken.
		/// </summary>
		internal Reference GetReference( int referenceId )
		{
			Reference reference = null;

			using ( ReaderLock.Lock( _referencesLock ) )
			{
				if ( _references != null && _references.TryGetValue( referenceId, out reference ) )
					return reference;
			}

			using ( WriterLock.Lock( _referencesLock ) )
			{
				if ( _references == null )
					_references = new Dictionary<int, Reference>();

				if ( !_references.TryGetValue( referenceId, out reference ) )
				{
					var info = Master.Reference.Connection.ReferenceCatalog.Find( referenceId );

					// Unknown or inactive references return null and are not cached, so a later
					// call looks them up again.
					if ( info == null || info.ActivityStatus != GroupActivityStatus.Normal )
						return null;

					var description = info.Description;

					reference = Reference.GetLinkReference( this, description );

					if ( reference != null )
					{
						// Link references that support configuration settings follow the master
						// reference's choice of settings.
						if ( description.SupportsConfigurationSettings )
							reference.LoadSettings.UseConfigurationSettings = Master.Reference.LoadSettings.UseConfigurationSettings;

						_references.Add( referenceId, reference );
					}
				}

				return reference;
			}
		}

		public override bool IsObjectAdded(ReferenceObject @object)
		{
			return _addedObjects != null && _addedObjects.Contains(@object.GetObjectKey());
		}

		public override bool IsObjectRemoved(ReferenceObject @object)
		{
			return _deletedObjects != null && _deletedObjects.Contains(@object.GetObjectKey());
		}

		/// <summary>
		/// Returns null rather than an empty list when nothing is pending or nothing is loaded.
		/// Only loaded objects whose keys are pending are returned, so additions made through the
		/// key-only path do not appear. Reading Loader here creates a loader if none exists.
		/// </summary>
		internal override List<ReferenceObject> GetAddedObjects()
		{
			if ( _addedObjects.IsNullOrEmpty() || Loader.CountLoaded == 0 )
				return null;

			return Loader.GetObjects( false ).Where( ro => _addedObjects.Contains( ro.GetObjectKey() ) ).ToList();
		}

		/// <summary>
		/// Returns (reference id, object id) pairs, or null when nothing is pending deletion.
		/// </summary>
		internal List<KeyValuePair<int, int>> GetDeletedObjectsKeys()
		{
			if ( _deletedObjects.IsNullOrEmpty() )
				return null;

			var list = new List<KeyValuePair<int, int>>( _deletedObjects.Count );

			foreach ( var key in _deletedObjects )
				list.Add( new KeyValuePair<int, int>( key.ReferenceId, key.ObjectId ) );

			return list;
		}

		/// <summary>
		/// The data object's group id is used as the reference id.
		/// </summary>
		internal override Reference GetReference( ReferenceDataObject dataObject )
		{
			return GetReference( dataObject.GroupId );
		}

		internal override void OnLinkedObjectLoaded( ReferenceObject linkedObject )
		{
			// A loaded object whose key is pending addition loses that pending entry and is
			// removed from the loader.
			var key = linkedObject.GetObjectKey();

			if ( _addedObjects != null && _addedObjects.Contains( key ) )
			{
				_addedObjects.Remove( key );
				Loader.RemoveObject( linkedObject );
			}
		}

		/// <summary>
		/// Keys are kept while changes are pending or the master is new. Otherwise they are dropped
		/// so that the next key access rebuilds them.
		/// </summary>
		internal override void ClearKeys()
		{
			if ( IsModified || Master.IsNew )
				return;

			_linkKey = null;
		}

		/// <summary>
		/// Does nothing without a loader or while changes are pending. A full clear also discards
		/// the loader and, under the write lock, the reference cache.
		/// </summary>
		internal override void ClearObjects( bool full = true )
		{
			if ( _loader == null || IsModified )
				return;

			_loader.Clear();

			if ( full )
			{
				_loader = null;

				using ( WriterLock.Lock( _referencesLock ) )
				{
					_references = null;
				}
			}
		}

		#endregion

		#region IList<ReferenceObject>

		public int IndexOf( ReferenceObject item )
		{
			if ( item == null || IsEmptyLinkedObjects )
				return -1;

			// The search runs over all objects, so the remaining ones are loaded first.
			Load();

			return _loader.IndexOf( item );
		}

		public ReferenceObject this[int index]
		{
			get
			{
				if ( IsEmptyLinkedObjects )
					throw new ArgumentOutOfRangeException();

				// Loading happens only when the index is past what is loaded. For example, with 3
				// loaded and index 5, everything is loaded before the range check; a negative
				// index never triggers loading.
				if ( index >= Loader.CountLoaded )
					Load();

				if ( index < 0 || index >= Loader.CountLoaded )
					throw new ArgumentOutOfRangeException();

				return Loader.GetObject( index );
			}

			set => throw new NotSupportedException();
		}

		/// <summary>
		/// Changes go through AddLinkedObject and RemoveLinkedObject; positional insertion and
		/// removal are not supported.
		/// </summary>
		void IList<ReferenceObject>.Insert( int index, ReferenceObject item ) => throw new NotSupportedException();
		void IList<ReferenceObject>.RemoveAt( int index ) => throw new NotSupportedException();

		public bool Contains( ReferenceObject item )
		{
			if ( item == null || IsEmptyLinkedObjects )
				return false;

			Load();

			return _loader.Contains( item );
		}

		public void CopyTo( ReferenceObject[] array, int arrayIndex )
		{
			// Copies only the objects already in the loader; unlike Count and the enumerator, it
			// does not load first.
			Loader.CopyTo( array, arrayIndex );
		}

		int ICollection<ReferenceObject>.Count
		{
			get
			{
				if ( IsEmptyLinkedObjects )
					return 0;

				// The count covers all linked objects, so everything is loaded before counting.
				Load();

				return _loader.CountLoaded;
			}
		}

		bool ICollection<ReferenceObject>.IsReadOnly => true;

		void ICollection<ReferenceObject>.Add( ReferenceObject item ) => throw new NotSupportedException();
		bool ICollection<ReferenceObject>.Remove( ReferenceObject item ) => throw new NotSupportedException();

		public IEnumerator<ReferenceObject> GetEnumerator()
		{
			// A known empty link returns an empty enumerator without creating a loader.
			if ( IsEmptyLinkedObjects )
				return Enumerable.Empty<ReferenceObject>().GetEnumerator();

			Load();

			return _loader.GetObjects( true ).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		#endregion

		[Obsolete( "Use masterReference.Find(anyReferenceLink, slaveObject)" )]
		public static List<ReferenceObject> FindMasterObjects( ParameterGroup anyReferenceLink, Reference masterReference, ReferenceObject slaveObject )
		{
			if ( masterReference == null )
				throw new ArgumentNullException( nameof( masterReference ) );

			return masterReference.Find( anyReferenceLink, slaveObject );
		}

		/// <summary>
		/// Used when fetching keys from the server. It tries the root master's storage first, then
		/// creates a Reference from the catalog. Unlike GetReference, it does not skip references
		/// whose status is not Normal.
		/// </summary>
		private Reference GetStoredReference( int referenceId )
		{
			var reference = RootMasterReference.Storage?.Get( referenceId, false );

			if ( reference == null )
			{
				var info = LinkGroup.Connection.ReferenceCatalog.Find( referenceId );

				if ( info == null )
					return null;

				reference = info.CreateReference();
			}

			return reference;
		}

		/// <summary>
		/// Same lookup as GetStoredReference; GetLinkedObjectsKeysAsync passes it for the async
		/// server fetch.
		/// </summary>
		private Reference GetStoredReferenceForAsync( int referenceId )
		{
			var reference = RootMasterReference.Storage?.Get( referenceId, false );

			if ( reference == null )
			{
				var info = LinkGroup.Connection.ReferenceCatalog.Find( referenceId );

				if ( info == null )
					return null;

				reference = info.CreateReference();
			}

			return reference;
		}
	}
}

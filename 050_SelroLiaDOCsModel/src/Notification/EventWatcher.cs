/*
 * Lets callers subscribe to server notifications about objects and references that are created,
 * changed or deleted, about the reference catalog and about access rights, and routes each
 * incoming notification to the right callback. Every public Watch method turns its argument into
 * an ObjectKeyCollection. A private Subscribe then builds a WatchItem, registers it with
 * Connection.Server to get a subscription id, stores it in _watchItems and returns it as the
 * caller's EventWatcherLock. DoCallback finds the item whose id equals a notification's token.
 * Resubscribe renews every stored id, and StopWatching removes an item and unsubscribes it, with
 * _watchItems shared across threads under _syncObject.
 */
namespace SelroLia.DOCs.Model.Notification
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;

	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Data.Notification;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.RPC.Client;

	#endregion

	public partial class EventWatcher
	{
		/// <summary>
		/// Internal, so watchers are created only inside this assembly; Connection has no setter,
		/// so a watcher stays tied to one connection.
		/// </summary>
		internal EventWatcher( ServerConnection connection )
		{
			// Rejecting null here lets every later method use Connection.Server without its own
			// check.
			Connection = connection ?? throw new ArgumentNullException( nameof( connection ) );
		}

		public ServerConnection Connection { get; }

		/// <summary>
		/// Watches a whole reference: the single key carries the reference id with object id 0. A
		/// null reference or a null callback gives null instead of an exception, so callers must
		/// check the returned lock.
		/// </summary>
		public EventWatcherLock WatchCreatedObjects( ReferenceInfo referenceInfo, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			if ( referenceInfo is null || callback is null )
				return null;

			return Subscribe( synchronizeInvoke, callback, referenceInfo.Id, 0, NotificationType.ObjectCreated );
		}

		/// <summary>
		/// Async form with the same null rule; the token is passed only to the server subscribe
		/// call.
		/// </summary>
		public async ValueTask<EventWatcherLock> WatchCreatedObjectsAsync( ReferenceInfo referenceInfo, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, CancellationToken token = default )
		{
			if ( referenceInfo is null || callback is null )
				return null;

			return await SubscribeAsync( synchronizeInvoke, callback, referenceInfo.Id, 0, NotificationType.ObjectCreated, token )
				.ConfigureAwait( false );
		}

		/// <summary>
		/// Same as the ReferenceInfo overload, keyed by reference.Id with object id 0.
		/// </summary>
		public EventWatcherLock WatchCreatedObjects( Reference reference, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			if ( reference is null || callback is null )
				return null;

			return Subscribe( synchronizeInvoke, callback, reference.Id, 0, NotificationType.ObjectCreated );
		}

		public async ValueTask<EventWatcherLock> WatchCreatedObjectsAsync( Reference reference, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, CancellationToken token = default )
		{
			if ( reference is null || callback is null )
				return null;

			return await SubscribeAsync( synchronizeInvoke, callback, reference.Id, 0, NotificationType.ObjectCreated, token )
				.ConfigureAwait( false );
		}

		/// <summary>
		/// Narrows the watch to one object: the key pairs the object's reference id with its own
		/// id. An object whose Id is 0 is refused with null, just like a null object.
		/// </summary>
		public EventWatcherLock WatchCreatedObjects( ReferenceObject parentObject, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			if ( parentObject is null || parentObject.Id == 0 || callback is null )
				return null;

			return Subscribe( synchronizeInvoke, callback, parentObject.Reference.Id, parentObject.Id, NotificationType.ObjectCreated );
		}

		public async ValueTask<EventWatcherLock> WatchCreatedObjectsAsync( ReferenceObject parentObject, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, CancellationToken token = default )
		{
			if ( parentObject is null || parentObject.Id == 0 || callback is null )
				return null;

			return await SubscribeAsync( synchronizeInvoke, callback, parentObject.Reference.Id, parentObject.Id, NotificationType.ObjectCreated, token )
				.ConfigureAwait( false );
		}

		/// <summary>
		/// List form. Null items and items with Id 0 are skipped, and a null or fully skipped list
		/// gives null. The callback isn't checked here; if at least one key remains, a null
		/// callback makes the inner Subscribe throw ArgumentNullException.
		/// </summary>
		public EventWatcherLock WatchCreatedObjects( IEnumerable<ReferenceObject> parentObjects, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return Subscribe( synchronizeInvoke, callback, parentObjects, NotificationType.ObjectCreated );
		}

		/// <summary>
		/// Returns the helper's ValueTask directly without awaiting it, so no extra async state
		/// machine is built.
		/// </summary>
		public ValueTask<EventWatcherLock> WatchCreatedObjectsAsync( IEnumerable<ReferenceObject> parentObjects, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, CancellationToken token = default )
		{
			return SubscribeAsync( synchronizeInvoke, callback, parentObjects, NotificationType.ObjectCreated, token );
		}

		/// <summary>
		/// ObjectChanged counterparts of the WatchCreatedObjects overloads with the same input
		/// rules; the callback type is still ObjectCreatedCallback.
		/// </summary>
		public EventWatcherLock WatchChangedObjects( ReferenceInfo referenceInfo, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			if ( referenceInfo is null || callback is null )
				return null;

			return Subscribe( synchronizeInvoke, callback, referenceInfo.Id, 0, NotificationType.ObjectChanged );
		}

		public async ValueTask<EventWatcherLock> WatchChangedObjectsAsync( ReferenceInfo referenceInfo, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, CancellationToken token = default )
		{
			if ( referenceInfo is null || callback is null )
				return null;

			return await SubscribeAsync( synchronizeInvoke, callback, referenceInfo.Id, 0, NotificationType.ObjectChanged, token )
				.ConfigureAwait( false );
		}

		public EventWatcherLock WatchChangedObjects( Reference reference, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			if ( reference is null || callback is null )
				return null;

			return Subscribe( synchronizeInvoke, callback, reference.Id, 0, NotificationType.ObjectChanged );
		}

		public async ValueTask<EventWatcherLock> WatchChangedObjectsAsync( Reference reference, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, CancellationToken token = default )
		{
			if ( reference is null || callback is null )
				return null;

			return await SubscribeAsync( synchronizeInvoke, callback, reference.Id, 0, NotificationType.ObjectChanged, token )
				.ConfigureAwait( false );
		}

		/// <summary>
		/// Object with Id 0 or a null callback gives null, as for created objects.
		/// </summary>
		public EventWatcherLock WatchChangedObjects( ReferenceObject parentObject, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			if ( parentObject is null || parentObject.Id == 0 || callback is null )
				return null;

			return Subscribe( synchronizeInvoke, callback, parentObject.Reference.Id, parentObject.Id, NotificationType.ObjectChanged );
		}

		public async ValueTask<EventWatcherLock> WatchChangedObjectsAsync( ReferenceObject parentObject, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, CancellationToken token = default )
		{
			if ( parentObject is null || parentObject.Id == 0 || callback is null )
				return null;

			return await SubscribeAsync( synchronizeInvoke, callback, parentObject.Reference.Id, parentObject.Id, NotificationType.ObjectChanged, token )
				.ConfigureAwait( false );
		}

		public EventWatcherLock WatchChangedObjects( IEnumerable<ReferenceObject> parentObjects, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return Subscribe( synchronizeInvoke, callback, parentObjects, NotificationType.ObjectChanged );
		}

		public ValueTask<EventWatcherLock> WatchChangedObjectsAsync( IEnumerable<ReferenceObject> parentObjects, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, CancellationToken token = default )
		{
			return SubscribeAsync( synchronizeInvoke, callback, parentObjects, NotificationType.ObjectChanged, token );
		}

		/// <summary>
		/// ObjectDeleted counterparts, again with the same null and zero-id rules.
		/// </summary>
		public EventWatcherLock WatchDeletedObjects( ReferenceInfo referenceInfo, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			if ( referenceInfo is null || callback is null )
				return null;

			return Subscribe( synchronizeInvoke, callback, referenceInfo.Id, 0, NotificationType.ObjectDeleted );
		}

		public async ValueTask<EventWatcherLock> WatchDeletedObjectsAsync( ReferenceInfo referenceInfo, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, CancellationToken token = default )
		{
			if ( referenceInfo is null || callback is null )
				return null;

			return await SubscribeAsync( synchronizeInvoke, callback, referenceInfo.Id, 0, NotificationType.ObjectDeleted, token )
				.ConfigureAwait( false );
		}

		public EventWatcherLock WatchDeletedObjects( Reference reference, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			if ( reference is null || callback is null )
				return null;

			return Subscribe( synchronizeInvoke, callback, reference.Id, 0, NotificationType.ObjectDeleted );
		}

		public async ValueTask<EventWatcherLock> WatchDeletedObjectsAsync( Reference reference, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, CancellationToken token = default )
		{
			if ( reference is null || callback is null )
				return null;

			return await SubscribeAsync( synchronizeInvoke, callback, reference.Id, 0, NotificationType.ObjectDeleted, token )
				.ConfigureAwait( false );
		}

		/// <summary>
		/// Watches the deletion of one object: its reference id paired with its own id.
		/// </summary>
		public EventWatcherLock WatchDeletedObjects( ReferenceObject obj, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			if ( obj is null || obj.Id == 0 || callback is null )
				return null;

			return Subscribe( synchronizeInvoke, callback, obj.Reference.Id, obj.Id, NotificationType.ObjectDeleted );
		}

		public async ValueTask<EventWatcherLock> WatchDeletedObjectsAsync( ReferenceObject obj, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, CancellationToken token = default )
		{
			if ( obj is null || obj.Id == 0 || callback is null )
				return null;

			return await SubscribeAsync( synchronizeInvoke, callback, obj.Reference.Id, obj.Id, NotificationType.ObjectDeleted, token )
				.ConfigureAwait( false );
		}

		public EventWatcherLock WatchDeletedObjects( IEnumerable<ReferenceObject> objects, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return Subscribe( synchronizeInvoke, callback, objects, NotificationType.ObjectDeleted );
		}

		public ValueTask<EventWatcherLock> WatchDeletedObjectsAsync( IEnumerable<ReferenceObject> objects, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, CancellationToken token = default )
		{
			return SubscribeAsync( synchronizeInvoke, callback, objects, NotificationType.ObjectDeleted, token );
		}

		/// <summary>
		/// ReferenceChanged watch for one whole reference, key with object id 0.
		/// </summary>
		public EventWatcherLock WatchReferenceChanged( ReferenceInfo referenceInfo, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			if ( referenceInfo is null || callback is null )
				return null;

			return Subscribe( synchronizeInvoke, callback, referenceInfo.Id, 0, NotificationType.ReferenceChanged );
		}

		public async ValueTask<EventWatcherLock> WatchReferenceChangedAsync( ReferenceInfo referenceInfo, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, CancellationToken token = default )
		{
			if ( referenceInfo is null || callback is null )
				return null;

			return await SubscribeAsync( synchronizeInvoke, callback, referenceInfo.Id, 0, NotificationType.ReferenceChanged, token )
				.ConfigureAwait( false );
		}

		/// <summary>
		/// Builds one key per reference rather than per object. For example, references {A with Id
		/// 5, null, B with Id 0} yield a single key with ReferenceId 5. If the callback is null or
		/// no key remains, the result is null.
		/// </summary>
		public EventWatcherLock WatchReferencesChanged( IEnumerable<ReferenceInfo> references, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			if ( !TryGetObjectsForReferences( references, callback, out var objects ) )
				return null;

			return Subscribe( synchronizeInvoke, callback, objects, NotificationType.ReferenceChanged );
		}

		public async ValueTask<EventWatcherLock> WatchReferencesChangedAsync( IEnumerable<ReferenceInfo> references, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, CancellationToken token = default )
		{
			// The ternary keeps the await only on the success path, so null is returned without
			// any server call.
			return TryGetObjectsForReferences( references, callback, out var objects )
				? await SubscribeAsync( synchronizeInvoke, callback, objects, NotificationType.ReferenceChanged, token )
					.ConfigureAwait( false )
				: null
				;
		}

		/// <summary>
		/// Unlike TryCreateObjects, this checks the callback itself, so a null callback gives false
		/// before the sequence is read. The out collection is assigned first, so it is set even on
		/// failure.
		/// </summary>
		private static bool TryGetObjectsForReferences( IEnumerable<ReferenceInfo> references, ObjectCreatedCallback callback, out ObjectKeyCollection objects )
		{
			objects = new ObjectKeyCollection();

			if ( callback is null )
				return false;

			foreach ( var referenceInfo in references )
			{
				if ( referenceInfo is not null && referenceInfo.Id != 0 )
				{
					// Only ReferenceId is set, so ObjectId keeps its default.
					var key = new ObjectKey { ReferenceId = referenceInfo.Id };
					objects.Add( key );
				}
			}

			// True only when at least one reference passed the null and zero-id filter.
			return objects.Count > 0;
		}

		public EventWatcherLock WatchReferenceChanged( Reference reference, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			if ( reference is null || callback is null )
				return null;

			return Subscribe( synchronizeInvoke, callback, reference.Id, 0, NotificationType.ReferenceChanged );
		}

		public async ValueTask<EventWatcherLock> WatchReferenceChangedAsync( Reference reference, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, CancellationToken token = default )
		{
			if ( reference is null || callback is null )
				return null;

			return await SubscribeAsync( synchronizeInvoke, callback, reference.Id, 0, NotificationType.ReferenceChanged, token )
				.ConfigureAwait( false );
		}

		/// <summary>
		/// The catalog watch isn't tied to any reference, so the keys are passed as default. A
		/// ReferenceChangedCallback only fits the Delegate overload, so this goes straight to the
		/// core Subscribe.
		/// </summary>
		public EventWatcherLock WatchReferenceCatalogChanged( ISynchronizeInvoke synchronizeInvoke, ReferenceChangedCallback callback )
		{
			if ( callback is null )
				return null;

			return Subscribe( synchronizeInvoke, callback, default, NotificationType.ReferenceCatalogChanged );
		}

		public async ValueTask<EventWatcherLock> WatchReferenceCatalogChangedAsync( ISynchronizeInvoke synchronizeInvoke, ReferenceChangedCallback callback, CancellationToken token = default )
		{
			if ( callback is null )
				return null;

			return await SubscribeAsync( synchronizeInvoke, callback, default, NotificationType.ReferenceCatalogChanged, token )
				.ConfigureAwait( false );
		}

		/// <summary>
		/// Same pattern for access changes, with a parameterless AdminAccessChangedCallback.
		/// </summary>
		public EventWatcherLock WatchAccessChangedChanged( ISynchronizeInvoke synchronizeInvoke, AdminAccessChangedCallback callback )
		{
			if ( callback is null )
				return null;

			return Subscribe( synchronizeInvoke, callback, default, NotificationType.AccessChanged );
		}

		public async ValueTask<EventWatcherLock> WatchAccessChangedChangedAsync( ISynchronizeInvoke synchronizeInvoke, AdminAccessChangedCallback callback, CancellationToken token = default )
		{
			if ( callback is null )
				return null;

			return await SubscribeAsync( synchronizeInvoke, callback, default, NotificationType.AccessChanged, token )
				.ConfigureAwait( false );
		}

		#region Private Methods

		/// <summary>
		/// Wraps one (referenceId, objectId) pair in a single-key collection. Because
		/// ObjectKeyCollection is passed, this resolves to the core Subscribe that takes a
		/// Delegate.
		/// </summary>
		private EventWatcherLock Subscribe( ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, int referenceId, int objectId, NotificationType type )
			=> Subscribe( synchronizeInvoke, callback, CreateObjects( referenceId, objectId ), type );

		private Task<EventWatcherLock> SubscribeAsync( ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, int referenceId, int objectId, NotificationType type, CancellationToken token )
			=> SubscribeAsync( synchronizeInvoke, callback, CreateObjects( referenceId, objectId ), type, token );

		/// <summary>
		/// For example, (12, 0) yields a collection with one key: reference 12, object id 0.
		/// </summary>
		private static ObjectKeyCollection CreateObjects( int referenceId, int objectId )
		{
			var reference_objects = new ObjectKeyCollection
			{
				new ObjectKey { ReferenceId = referenceId, ObjectId = objectId }
			};

			return reference_objects;
		}

		/// <summary>
		/// Shared by the list overloads: returns null, before the server is contacted, when
		/// TryCreateObjects finds no usable object.
		/// </summary>
		private EventWatcherLock Subscribe( ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, IEnumerable<ReferenceObject> parentObjects, NotificationType type )
		{
			if ( !TryCreateObjects( parentObjects, out var objects ) )
				return null;

			return Subscribe( synchronizeInvoke, callback, objects, type );
		}

		private async ValueTask<EventWatcherLock> SubscribeAsync( ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback, IEnumerable<ReferenceObject> parentObjects, NotificationType type, CancellationToken token )
		{
			// The cast to Delegate selects the core SubscribeAsync that takes an
			// ObjectKeyCollection.
			return TryCreateObjects( parentObjects, out var objects )
				? await SubscribeAsync( synchronizeInvoke, (Delegate)callback, objects, type, token )
					.ConfigureAwait( false )
				: null
				;
		}

		/// <summary>
		/// Returns false for a null sequence or when every item is null or has Id 0; objects is
		/// then a new empty collection.
		/// </summary>
		private static bool TryCreateObjects( IEnumerable<ReferenceObject> parentObjects, out ObjectKeyCollection objects )
		{
			objects = new ObjectKeyCollection();

			if ( parentObjects is null )
				return false;

			foreach ( var parentObject in parentObjects )
			{
				if ( parentObject is not null && parentObject.Id != 0 )
				{
					// Each key pairs the object's reference id with its own id, in that order.
					var key = new ObjectKey( parentObject.Reference.Id, parentObject.Id );
					objects.Add( key );
				}
			}

			return objects.Count > 0;
		}

		/// <summary>
		/// Core synchronous path shared by every Watch method: build the item, register it with the
		/// server, then store it. WatchItem.Create can throw before any server call if the type is
		/// unknown or the delegate doesn't fit it.
		/// </summary>
		private EventWatcherLock Subscribe( ISynchronizeInvoke synchronizeInvoke, Delegate callback, ObjectKeyCollection objects, NotificationType type )
		{
			if ( callback is null )
				throw new ArgumentNullException( nameof( callback ) );

			var watchItem = CreateWatchItem( synchronizeInvoke, callback, objects, type );
			// ToServer derives the server-side subscription kind from the type and the keys. The
			// returned int is the subscription id that DoCallback later matches against each
			// notification's Token.
			var id = Connection.Server.Subscribe( watchItem.Type.ToServer( watchItem.Objects ), watchItem.Objects, default );
			// The item is stored only after the server returned its id, so if the server call
			// throws nothing is added to _watchItems.
			return AddWatchItem( watchItem, id );
		}

		private async Task<EventWatcherLock> SubscribeAsync( ISynchronizeInvoke synchronizeInvoke, Delegate callback, ObjectKeyCollection objects, NotificationType type, CancellationToken token )
		{
			if ( callback is null )
				throw new ArgumentNullException( nameof( callback ) );

			var watchItem = CreateWatchItem( synchronizeInvoke, callback, objects, type );
			// Same order as the synchronous path, but awaits the server with the caller's token; a
			// cancelled or failed call leaves _watchItems untouched.
			var id = await Connection.Server.SubscribeAsync( watchItem.Type.ToServer( watchItem.Objects ), watchItem.Objects, token )
				.ConfigureAwait( false )
				;

			return AddWatchItem( watchItem, id );
		}

		/// <summary>
		/// Owner lets the returned item route its StopWatching and Dispose back to this watcher.
		/// </summary>
		private WatchItem CreateWatchItem( ISynchronizeInvoke synchronizeInvoke, Delegate callback, ObjectKeyCollection objects, NotificationType type )
		{
			var watchItem = WatchItem.Create( type, callback );
			watchItem.Owner = this;
			watchItem.Objects = objects;
			watchItem.SynchronizeInvoke = synchronizeInvoke;
			return watchItem;
		}

		private WatchItem AddWatchItem( WatchItem item, int id )
		{
			// Id is assigned inside the same lock as the Add. DoCallback and Resubscribe read Ids
			// under that lock, so they never see a listed item without its id.
			lock ( _syncObject )
			{
				item.Id = id;
				_watchItems.Add( item );
				return item;
			}
		}

		/// <summary>
		/// Ignores locks that aren't WatchItems. The item is removed under the lock, but the server
		/// is called after the lock is released. If the item was already removed, for example by an
		/// earlier Stop or Dispose, it returns without sending a second Unsubscribe.
		/// </summary>
		internal void StopWatching( EventWatcherLock watcherLock )
		{
			if ( watcherLock is not WatchItem item )
				return;

			lock ( _syncObject )
			{
				if ( !_watchItems.Remove( item ) )
					return;
			}

			// When the connection is down, the item is only dropped locally and no Unsubscribe is
			// sent.
			if ( Connection.IsConnected )
				Connection.Server.Unsubscribe( item.Id, default );
		}

		/// <summary>
		/// Async twin of StopWatching with the same remove-then-unsubscribe order; the unsubscribe
		/// call is given no cancellation token.
		/// </summary>
		internal async ValueTask StopWatchingAsync( EventWatcherLock watcherLock )
		{
			if ( watcherLock is not WatchItem item )
				return;

			lock ( _syncObject )
			{
				if ( !_watchItems.Remove( item ) )
					return;
			}

			if ( Connection.IsConnected )
				await Connection.Server.UnsubscribeAsync( item.Id, default )
					.ConfigureAwait( false )
					;
		}

		#endregion

		/// <summary>
		/// Entry point for incoming notifications. The lookup holds the lock, but the item's
		/// callback runs after the lock is released, so user code, possibly marshalled to another
		/// thread through Invoke, never runs while _syncObject is held. A token that matches no
		/// item, such as one from a stopped watch, is ignored.
		/// </summary>
		internal void DoCallback( NotificationData data )
		{
			if ( data is null )
				throw new ArgumentNullException( nameof( data ) );

			WatchItem watchItem;

			lock ( _syncObject )
			{
				// If two items had the same id, only the first in list order would be called.
				watchItem = _watchItems.FirstOrDefault( iterator => iterator.Id == data.Token );
			}

			watchItem?.DoCallback( data );
		}

		/// <summary>
		/// Re-registers every stored item with the server and overwrites each Id with the new
		/// subscription id, so later tokens match again. Does nothing when not connected. Holds the
		/// lock across the server calls, so no item is added or removed meanwhile.
		/// </summary>
		internal void Resubscribe()
		{
			lock ( _syncObject )
			{
				if ( !Connection.IsConnected )
					return;

				_watchItems.ForEach( item => item.Id = Connection.Server.Subscribe( item.Type.ToServer( item.Objects ), item.Objects, default ) );
			}
		}

		#region Obsoletes

		/// <summary>
		/// Static forwarders for older callers; each one uses the watcher of the global
		/// ServerGateway.Connection instead of a given connection.
		/// </summary>
		[Obsolete( "Use ServerConnection.EventWatcher.WatchCreatedObjects" )]
		public static EventWatcherLock WatchForCreatedObjects( ReferenceInfo referenceInfo, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return ServerGateway.Connection.EventWatcher.WatchCreatedObjects( referenceInfo, synchronizeInvoke, callback );
		}

		[Obsolete( "Use ServerConnection.EventWatcher.WatchCreatedObjects" )]
		public static EventWatcherLock WatchForCreatedObjects( Reference reference, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return ServerGateway.Connection.EventWatcher.WatchCreatedObjects( reference, synchronizeInvoke, callback );
		}

		[Obsolete( "Use ServerConnection.EventWatcher.WatchCreatedObjects" )]
		public static EventWatcherLock WatchForCreatedObjects( ReferenceObject parentObject, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return ServerGateway.Connection.EventWatcher.WatchCreatedObjects( parentObject, synchronizeInvoke, callback );
		}

		[Obsolete( "Use ServerConnection.EventWatcher.WatchCreatedObjects" )]
		public static EventWatcherLock WatchForCreatedObjects( IEnumerable<ReferenceObject> parentObjects, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return ServerGateway.Connection.EventWatcher.WatchCreatedObjects( parentObjects, synchronizeInvoke, callback );
		}

		/// <summary>
		/// Forward to WatchChangedObjects with unchanged arguments and results.
		/// </summary>
		[Obsolete( "Use ServerConnection.EventWatcher.WatchChangedObjects" )]
		public static EventWatcherLock WatchForChangedObjects( ReferenceInfo referenceInfo, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return ServerGateway.Connection.EventWatcher.WatchChangedObjects( referenceInfo, synchronizeInvoke, callback );
		}

		[Obsolete( "Use ServerConnection.EventWatcher.WatchChangedObjects" )]
		public static EventWatcherLock WatchForChangedObjects( Reference reference, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return ServerGateway.Connection.EventWatcher.WatchChangedObjects( reference, synchronizeInvoke, callback );
		}

		[Obsolete( "Use ServerConnection.EventWatcher.WatchChangedObjects" )]
		public static EventWatcherLock WatchForChangedObjects( ReferenceObject parentObject, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return ServerGateway.Connection.EventWatcher.WatchChangedObjects( parentObject, synchronizeInvoke, callback );
		}

		[Obsolete( "Use ServerConnection.EventWatcher.WatchChangedObjects" )]
		public static EventWatcherLock WatchForChangedObjects( IEnumerable<ReferenceObject> parentObjects, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return ServerGateway.Connection.EventWatcher.WatchChangedObjects( parentObjects, synchronizeInvoke, callback );
		}


		/// <summary>
		/// Forward to WatchDeletedObjects with unchanged arguments and results.
		/// </summary>
		[Obsolete( "Use ServerConnection.EventWatcher.WatchDeletedObjects" )]
		public static EventWatcherLock WatchForDeletedObjects( ReferenceInfo referenceInfo, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return ServerGateway.Connection.EventWatcher.WatchDeletedObjects( referenceInfo, synchronizeInvoke, callback );
		}

		[Obsolete( "Use ServerConnection.EventWatcher.WatchDeletedObjects" )]
		public static EventWatcherLock WatchForDeletedObjects( Reference reference, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return ServerGateway.Connection.EventWatcher.WatchDeletedObjects( reference, synchronizeInvoke, callback );
		}

		[Obsolete( "Use ServerConnection.EventWatcher.WatchDeletedObjects" )]
		public static EventWatcherLock WatchForDeletedObjects( ReferenceObject obj, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return ServerGateway.Connection.EventWatcher.WatchDeletedObjects( obj, synchronizeInvoke, callback );
		}

		[Obsolete( "Use ServerConnection.EventWatcher.WatchDeletedObjects" )]
		public static EventWatcherLock WatchForDeletedObjects( IEnumerable<ReferenceObject> objects, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return ServerGateway.Connection.EventWatcher.WatchDeletedObjects( objects, synchronizeInvoke, callback );
		}


		/// <summary>
		/// Forward to the ReferenceChanged watches of the global connection.
		/// </summary>
		[Obsolete( "Use ServerConnection.EventWatcher.WatchReferenceChanged" )]
		public static EventWatcherLock WatchForReferenceChanged( ReferenceInfo referenceInfo, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return ServerGateway.Connection.EventWatcher.WatchReferenceChanged( referenceInfo, synchronizeInvoke, callback );
		}

		[Obsolete( "Use ServerConnection.EventWatcher.WatchReferencesChanged" )]
		public static EventWatcherLock WatchForReferencesChanged( IEnumerable<ReferenceInfo> references, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			return ServerGateway.Connection.EventWatcher.WatchReferencesChanged( references, synchronizeInvoke, callback );
		}

		[Obsolete( "Use ServerConnection.EventWatcher.WatchCreatedObjects" )]
		public static EventWatcherLock WatchForReferenceChanged( Reference reference, ISynchronizeInvoke synchronizeInvoke, ObjectCreatedCallback callback )
		{
			if ( reference is null || callback is null )
				return null;

			return ServerGateway.Connection.EventWatcher.WatchReferenceChanged( reference, synchronizeInvoke, callback );
		}

		#endregion
	}
}

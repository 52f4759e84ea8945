/*
 * Watch items are the subscriptions that EventWatcher keeps, one per notification type and
 * callback. Create picks the subclass for a notification type, and each subclass's DoCallback
 * turns NotificationData into the arguments of its own delegate type. When the callback needs a
 * particular thread, it is run through SynchronizeInvoke. An Id of zero marks an item as stopped.
 * StopWatching and Dispose unregister the item through the owner once, ignore a lost connection
 * and then clear Id.
 */
namespace SelroLia.DOCs.Model.Notification
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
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
        private readonly object _syncObject = new object();

        private readonly List<WatchItem> _watchItems = new List<WatchItem>();

        private abstract class WatchItem : EventWatcherLock
        {
            public EventWatcher Owner { get; set; }

            public int Id { get; set; }

            public NotificationType Type { get; protected set; }

            public ObjectKeyCollection Objects { get; set; }

            public ISynchronizeInvoke SynchronizeInvoke { get; set; }

            /// <summary>
            /// Reads Id, which StopWatching and Dispose set to zero once they have run.
            /// </summary>
            public override bool IsAlive => Id != 0;

            public override async ValueTask StopWatching( CancellationToken token = default )
            {
                // Returning here on a zero Id makes repeated calls do nothing, so the owner is
                // asked to stop the item at most once.
                if ( Id == 0 )
                    return;

                try
                {
                    await Owner.StopWatchingAsync( this ).ConfigureAwait( false );
                }
                catch ( ConnectionLostException )
                {
                }
                finally
                {
                    // The finally block clears Id even if the owner's call fails. Exceptions other
                    // than ConnectionLostException still reach the caller, but the item no longer
                    // counts as alive.
                    Id = 0;
                }
            }

            /// <summary>
            /// This is the synchronous version of StopWatching. It is sealed so subclasses cannot
            /// skip the unregistering. GC.SuppressFinalize runs whether or not the item was still
            /// registered.
            /// </summary>
            public sealed override void Dispose()
            {
                if ( Id != 0 )
                {
                    try
                    {
                        Owner.StopWatching( this );
                    }
                    catch ( ConnectionLostException )
                    {
                    }
                    finally
                    {
                        Id = 0;
                    }
                }

                GC.SuppressFinalize( this );
            }

            public abstract void DoCallback( NotificationData data );

            /// <summary>
            /// The four object and reference notifications share one item type. If the delegate is
            /// not of the expected callback type, the as-cast gives null and the constructor throws
            /// ArgumentNullException.
            /// </summary>
            public static WatchItem Create( NotificationType type, Delegate callback )
            {
                switch ( type )
                {
                    case NotificationType.ObjectCreated:
                    case NotificationType.ObjectChanged:
                    case NotificationType.ObjectDeleted:
                    case NotificationType.ReferenceChanged:
                        return new WatchReferenceObjectItem( type, callback as ObjectCreatedCallback );

                    case NotificationType.ReferenceCatalogChanged:
                        return new WatchReferenceCatalogItem( type, callback as ReferenceChangedCallback );

                    case NotificationType.AccessChanged:
                        return new WatchAdminAccessChanged( type, callback as AdminAccessChangedCallback );

                    default:
                        throw new NotSupportedException( type.EnumToString() );
                }
            }
        }

        private sealed class WatchAdminAccessChanged : WatchItem
        {
            public WatchAdminAccessChanged( NotificationType type, AdminAccessChangedCallback callback )
            {
                Type = type;
                Callback = callback ?? throw new ArgumentNullException( nameof( callback ) );
            }

            public AdminAccessChangedCallback Callback { get; }

            public override void DoCallback( NotificationData data )
            {
                // The callback takes no arguments, so Invoke gets null instead of an argument
                // array. If SynchronizeInvoke is null or not required, the callback runs on the
                // thread that raised the notification.
                if ( SynchronizeInvoke != null && SynchronizeInvoke.InvokeRequired )
                    SynchronizeInvoke.Invoke( Callback, null );
                else
                    Callback();
            }
        }

        private sealed class WatchReferenceObjectItem : WatchItem
        {
            public WatchReferenceObjectItem( NotificationType type, ObjectCreatedCallback callback )
            {
                Type = type;
                Callback = callback ?? throw new ArgumentNullException( nameof( callback ) );
            }

            public ObjectCreatedCallback Callback { get; }

            public override void DoCallback( NotificationData data )
            {
                // The argument array has to match the delegate's parameters in order: reference
                // id, object id, client view.
                if ( SynchronizeInvoke != null && SynchronizeInvoke.InvokeRequired )
                    SynchronizeInvoke.Invoke( Callback, new object[] { data.ReferenceId, data.ObjectId, data.ClientView } );
                else
                    Callback( data.ReferenceId, data.ObjectId, data.ClientView );
            }
        }

        private sealed class WatchReferenceCatalogItem : WatchItem
        {
            public WatchReferenceCatalogItem( NotificationType type, ReferenceChangedCallback callback )
            {
                Type = type;
                Callback = callback ?? throw new ArgumentNullException( nameof( callback ) );
            }

            public ReferenceChangedCallback Callback { get; private set; }

            public override void DoCallback( NotificationData data )
            {
                // The raw ChangeType from the notification is cast to the ChangeType enum, and the
                // same cast is used on both paths.
                if ( SynchronizeInvoke != null && SynchronizeInvoke.InvokeRequired )
                    SynchronizeInvoke.Invoke( Callback, new object[] { data.ReferenceId, (ChangeType)data.ChangeType, data.ClientView } );
                else
                    Callback( data.ReferenceId, (ChangeType)data.ChangeType, data.ClientView );
            }
        }
	}
}

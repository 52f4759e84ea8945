/*
 * Holds two server-side helpers. AppManager's extension methods stream paged reader results to an
 * RPC response writer. Subscription records a client's notification watches. Subscribe takes one
 * watcher id per call, registers one Subscription per watch key with NotificationManager and
 * appends each to a list the caller owns. Unsubscribe later removes every entry that carries that
 * id. The list object is also the lock for both itself and the shared id counter passed in by
 * reference.
 */
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Notification;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.Server.Services.App
{
    internal static class AppManager
    {
        /// <summary>
        /// Resolves both the local machine name and the given name or address through DNS, then
        /// compares the canonical host names without regard to case. Any resolution error counts as
        /// a different host.
        /// </summary>
        public static bool IsSameHost(string hostNameOrAddress)
        {
            try 
            {
                var localHost = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                var hostIpAddress = System.Net.Dns.GetHostEntry(hostNameOrAddress);
                return string.Equals(localHost.HostName, hostIpAddress.HostName, System.StringComparison.OrdinalIgnoreCase);
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Writes each page the reader yields, optimizing it first. When WriteAsync returns false
        /// the remaining pages are left unread.
        /// </summary>
        public static async ValueTask Send(this PageReader<DynamicDataSet> reader, ResponseWriter<DynamicDataSet> response)
        {
            while (reader.MoveNext())
            {
                var packet = reader.Current;
                packet.Optimize();
                if (!await response.WriteAsync(packet).ConfigureAwait(false))
                    break;
            }
        }

        public static async ValueTask Send(this PageReader<DynamicDataTable> reader, ResponseWriter<DynamicDataTable> response)
        {
            while (reader.MoveNext())
            {
                var packet = reader.Current;
                packet.Optimize();
                if (!await response.WriteAsync(packet).ConfigureAwait(false))
                    break;
            }
        }

        /// <summary>
        /// Returns true only if at least one page was read and every write succeeded. It returns
        /// false both for an empty reader and for a write that was refused, so callers cannot tell
        /// these two cases apart.
        /// </summary>
        public static async ValueTask<bool> SendWithCheckData(this PageReader<DynamicDataSet> reader, ResponseWriter<DynamicDataSet> response)
        {
            var dataExists = false;
            while (reader.MoveNext())
            {
                var packet = reader.Current;
                packet.Optimize();
                if (!await response.WriteAsync(packet).ConfigureAwait(false))
                    return false;
                dataExists = true;
            }

            return dataExists;
        }

        /// <summary>
        /// Works like Send but for any reference-type page, and writes pages as they are, without
        /// calling Optimize.
        /// </summary>
        public static async ValueTask SendCollection<TCollection>(this PageReader<TCollection> reader, ResponseWriter<TCollection> response)
            where TCollection : class
        {
            while (reader.MoveNext())
            {

                if (!await response.WriteAsync(reader.Current).ConfigureAwait(false))
                    break;
            }
        }
    }

    /// <summary>
    /// One registration of a watch key and watcher item. Several instances can share one WatcherId,
    /// one per watched object.
    /// </summary>
    internal sealed class Subscription
    {
        /// <summary>
        /// Left writable because callers assign it after construction, once the shared Subscribe
        /// overload has returned.
        /// </summary>
        public int WatcherId;
        public readonly WatchKey Key;
        public readonly WatcherItem Item;

        public Subscription(WatchKey key, WatcherItem item)
        {
            Key = key;
            Item = item;
        }

        /// <summary>
        /// Returns the allocated watcher id. It returns 0 without registering anything for an
        /// unsupported type, or for an object-based type with an empty key collection. The
        /// nextWatcherId counter is advanced under the same lock as the list.
        /// </summary>
        public static int Subscribe(ClientSessionData sessionData, NotifyWriter<NotificationData> writer, ServerCallContext context, NotificationType type, ObjectKeyCollection objects, System.Collections.Generic.List<Subscription> subscriptions, ref int nextWatcherId)
        {
            if (writer == null)
            {
                // The message reports the id that would have been allocated, because nextWatcherId
                // has not been incremented yet.
                throw new System.InvalidOperationException(string.Format("Writer is null, type:{0}, watcher:{1}", type, nextWatcherId));
            }

            switch (type)
            {
                case NotificationType.Objects:
                case NotificationType.ObjectsWithDescendants:
                case NotificationType.ObjectsExceptAreas:
                case NotificationType.AllObjects:
                case NotificationType.HierarchyItems:
                case NotificationType.HierarchyItemsWithDescendants:
                case NotificationType.HierarchyAreas:
                    // Object-based watches need at least one key; with none, no id is consumed.
                    if (objects.Count == 0)
                        return 0;
                    break;
                case NotificationType.ReferenceCatalog:
                // Catalog and access-rights watches do not depend on the objects collection, so it
                // is not checked.
                case NotificationType.AccessRights:
                    break;
                default:
                    return 0;
            }

            int watcherId;

            using (new DatabaseClientMethodSession(sessionData, context))
            {
                lock (subscriptions)
                {
                    // The id is taken and the counter bumped atomically, so concurrent calls on
                    // the same list get distinct ids.
                    watcherId = nextWatcherId++;
                }

                switch (type)
                {
                    case NotificationType.Objects:
                    case NotificationType.ObjectsWithDescendants:
                    case NotificationType.ObjectsExceptAreas:
                    case NotificationType.AllObjects:
                    case NotificationType.HierarchyItems:
                    case NotificationType.HierarchyItemsWithDescendants:
                    case NotificationType.HierarchyAreas:
                        // Each object key gets its own subscription tagged with the same id. For
                        // example, three keys with watcherId 7 add three entries, and
                        // Unsubscribe(7) removes all three.
                        foreach (var objectKey in objects)
                        {
                            var key = new ObjectWatchKey(type, objectKey.ReferenceId, objectKey.ObjectId);
                            var item =  new ObjectWatcherItem(writer, watcherId, type);
                            var subscription = Subscribe(key, item, subscriptions);
                            subscription.WatcherId = watcherId;
                        }
                        break;
                    case NotificationType.ReferenceCatalog:
                        {
                            var key = new ReferenceCatalogWatchKey(type);
                            var item = new ReferenceCatalogWatcherItem(writer, watcherId, type);
                            var subscription = Subscribe(key, item, subscriptions);
                            subscription.WatcherId = watcherId;
                        }
                        break;
                    case NotificationType.AccessRights:
                        {
                            // The access-rights watch is keyed by the session's user id, not by
                            // objects.
                            var key = new AccessChangedNotificationWatchKey(type, sessionData.UserId);
                            var item = new ObjectWatcherItem(writer, watcherId, type);
                            var subscription = Subscribe(key, item, subscriptions);
                            subscription.WatcherId = watcherId;
                        }
                        break;
                }
            }

            return watcherId;
        }

        /// <summary>
        /// Registers with NotificationManager before the entry appears in the list. The entry's
        /// WatcherId is still unset when this returns.
        /// </summary>
        public static Subscription Subscribe(WatchKey key, WatcherItem item, System.Collections.Generic.List<Subscription> subscriptions)
        {
            Subscription subscription = new Subscription(key, item);
            NotificationManager.Subscribe(subscription.Key, subscription.Item);
            lock (subscriptions)
            {
                subscriptions.Add(subscription);
            }
            return subscription;
        }

        /// <summary>
        /// An id that matches no entry leaves the list unchanged and makes no NotificationManager
        /// call.
        /// </summary>
        public static void Unsubscribe(ClientSessionData sessionData, ServerCallContext context, int watcherId, System.Collections.Generic.List<Subscription> subscriptions)
        {
            using (new DatabaseClientMethodSession(sessionData, context))
            {
                var deletedList = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<WatchKey, SelroLia.DOCs.DatabaseObjects.WatcherItem>>();

                lock (subscriptions)
                {
                    // Matching entries are set to null rather than removed inside the loop, so the
                    // indices stay valid. A single RemoveAll pass then compacts the list.
                    for (int i = 0; i < subscriptions.Count; i++)
                    {
                        if (subscriptions[i].WatcherId == watcherId)
                        {
                            deletedList.Add(new System.Collections.Generic.KeyValuePair<WatchKey, SelroLia.DOCs.DatabaseObjects.WatcherItem>(subscriptions[i].Key, subscriptions[i].Item));
                            subscriptions[i] = null;
                        }
                    }

                    subscriptions.RemoveAll((s) => s == null);
                }

                // NotificationManager is told about the removed keys after the list lock has been
                // released.
                if (deletedList.Count > 0)
                {
                    NotificationManager.Unsubscribe(deletedList);
                }
            }
        }
    }
}

/*
 * Keeps a registry of ExtendedDataManager instances, grouped first by managed thread id and then
 * by Guid key, so each thread looks up only the managers it registered itself. Registration,
 * lookup and every unregister path run under one shared lock, while the outer dictionary is
 * created lazily on first access. Unregistering removes the entry, drops a thread's inner
 * dictionary once it becomes empty, and then disposes the manager. The allThreads variant and
 * UnregisterAllExtendedDataManagers walk every thread's dictionary instead of only the caller's.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model.Processes.Objects
{
    public static class ExtendedDataManagerProvider
    {
        private static readonly object _lockRegisteredExtendedDataManagers = new object();

        /// <summary>
        /// The outer key is the managed thread id and the inner key is the manager's Guid; an inner
        /// dictionary is removed as soon as its last entry is unregistered.
        /// </summary>
        private static Dictionary<int, Dictionary<Guid, ExtendedDataManager>> _registeredExtenededDataManagers;

        private static Dictionary<int, Dictionary<Guid, ExtendedDataManager>> RegisteredExtendedDataManagers
        {
            get
            {
                // Double-checked initialisation: the first null test skips the lock on the common
                // path, and the second stops two threads that both saw null from each creating a
                // separate dictionary.
                if (_registeredExtenededDataManagers == null)
                {
                    lock (_lockRegisteredExtendedDataManagers)
                    {
                        if (_registeredExtenededDataManagers == null)
                            _registeredExtenededDataManagers = new Dictionary<int, Dictionary<Guid, ExtendedDataManager>>();
                    }
                }
                return _registeredExtenededDataManagers;
            }
        }

        /// <summary>
        /// Guards every read and change of the nested dictionaries, and is separate from the lock
        /// used only for lazy creation.
        /// </summary>
        private static readonly object _lockChangingRegisteredExtendedDataManagers = new object();

        internal static void RegisterExtendedDataManager(Guid key, ExtendedDataManager manager)
        {
            if (key == Guid.Empty)
                throw new ArgumentOutOfRangeException(nameof(key));
            if (manager == null)
                throw new ArgumentNullException(nameof(manager));
            if (manager.IsDisposed)
                throw new InvalidOperationException("Manager has been already disposed");

            lock (_lockChangingRegisteredExtendedDataManagers)
            {
                RegisterExtendedDataManagerImplementation(key, manager);
            }
        }

        private static void RegisterExtendedDataManagerImplementation(Guid key, ExtendedDataManager manager)
        {
            // The registration is bound to the calling thread, so GetExtendedDataManager finds
            // this manager only when it is called on that same thread.
            int threadId = Environment.CurrentManagedThreadId;

            if (!RegisteredExtendedDataManagers.TryGetValue(threadId, out var extendedDataManagers) || extendedDataManagers == null)
            {
                extendedDataManagers = new Dictionary<Guid, ExtendedDataManager>();
                RegisteredExtendedDataManagers[threadId] = extendedDataManagers;
            }
            // A key may appear once per thread; the same key registered on another thread goes
            // into that thread's own dictionary and does not clash.
            if (extendedDataManagers.ContainsKey(key))
                throw new InvalidOperationException("Manager has been already registered");
            extendedDataManagers.Add(key, manager);
        }

        public static void UnregisterExtendedDataManager(Guid key, bool allThreads = false)
        {
            if (key == Guid.Empty)
                throw new ArgumentOutOfRangeException(nameof(key));

            lock (_lockChangingRegisteredExtendedDataManagers)
            {
                if (allThreads)
                    UnregisterExtendedDataManagersImplementation(key);
                else
                    UnregisterExtendedDataManagerImplementation(key);
            }
        }

        private static void UnregisterExtendedDataManagerImplementation(Guid key)
        {
            int threadId = Environment.CurrentManagedThreadId;

            // An unknown thread or key returns without doing anything, so unregistering the same
            // key twice does not throw.
            if (!RegisteredExtendedDataManagers.TryGetValue(threadId, out var extendedDataManagers) ||
                    extendedDataManagers == null ||
                    !extendedDataManagers.TryGetValue(key, out var manager))
                return;
            extendedDataManagers.Remove(key);
            // Removing the empty inner dictionary keeps the outer map from collecting ids of
            // threads that no longer hold managers.
            if (extendedDataManagers.Count == 0)
                RegisteredExtendedDataManagers.Remove(threadId);
            if (manager == null)
                throw new InvalidOperationException();
            manager.Dispose();
        }

        private static void UnregisterExtendedDataManagersImplementation(Guid key)
        {
            // Iterates over a snapshot array because outer entries may be removed inside the loop,
            // which would break enumeration of the live dictionary.
            foreach (var extendedDataManagersByKeyValue in RegisteredExtendedDataManagers.ToArray())
            {
                int threadId = extendedDataManagersByKeyValue.Key;
                var extendedDataManagersByKey = extendedDataManagersByKeyValue.Value;
                if (extendedDataManagersByKey == null ||
                    !extendedDataManagersByKey.ContainsKey(key))
                    continue;

                ExtendedDataManager manager = extendedDataManagersByKey[key];
                extendedDataManagersByKey.Remove(key);
                if (extendedDataManagersByKey.Count == 0)
                    RegisteredExtendedDataManagers.Remove(threadId);
                if (manager == null)
                    throw new InvalidOperationException();
                manager.Dispose();
            }
        }

        public static void UnregisterExtendedDataManagers()
        {
            lock (_lockChangingRegisteredExtendedDataManagers)
            {
                int threadId = Environment.CurrentManagedThreadId;

                if (!RegisteredExtendedDataManagers.TryGetValue(threadId, out var extendedDataManagers) ||
                        extendedDataManagers == null)
                    return;

                // The keys are copied first because each call removes from this dictionary and may
                // also remove it from the outer map.
                foreach (var key in extendedDataManagers.Keys.ToArray())
                    UnregisterExtendedDataManagerImplementation(key);
            }
        }

        public static void UnregisterAllExtendedDataManagers()
        {
            lock (_lockChangingRegisteredExtendedDataManagers)
            {
                foreach (var extendedDataManagersByKeyValue in RegisteredExtendedDataManagers.ToArray())
                {
                    var extendedDataManagersByKey = extendedDataManagersByKeyValue.Value;
                    if (extendedDataManagersByKey == null)
                        return;

                    // The all-threads variant removes each key from every thread, so a key shared
                    // by several threads is handled on the first pass and skipped later by its
                    // ContainsKey check.
                    foreach (var key in extendedDataManagersByKey.Keys.ToArray())
                        UnregisterExtendedDataManagersImplementation(key);
                }
            }
        }

        internal static ExtendedDataManager GetExtendedDataManager(Guid key)
        {
            if (key == Guid.Empty)
                throw new ArgumentOutOfRangeException(nameof(key));

            int threadId = Environment.CurrentManagedThreadId;
            lock (_lockChangingRegisteredExtendedDataManagers)
            {
                // Returns null rather than throwing when nothing is registered for the caller's
                // thread or for the key.
                if (!RegisteredExtendedDataManagers.TryGetValue(threadId, out var extendedDataManagers) || extendedDataManagers == null)
                    return null;
                ExtendedDataManager manager;
                return extendedDataManagers.TryGetValue(key, out manager) ? manager : null;
            }
        }
    }
}

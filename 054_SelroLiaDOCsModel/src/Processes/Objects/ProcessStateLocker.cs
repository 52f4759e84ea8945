/*
 * Hands out one shared monitor object per (process, state) Guid pair so callers can lock around
 * work on that pair. The overloads reduce storages and references to Guids and all end in
 * GetLockObject(Guid, Guid). A lock on a process alone uses the pair (process, process). The
 * objects live in a static dictionary until DisposeLockObjects drops every entry for a process.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects
{
    public static class ProcessStateLocker
    {
        /// <summary>
        /// Keys compare by value, because the struct's default equality compares both Guid fields,
        /// so equal pairs map to the same object.
        /// </summary>
        private static readonly Dictionary<LockStructure, object> _lockObjects = new Dictionary<LockStructure, object>();

        private struct LockStructure
        {
            public Guid Process { get; set; }
            public Guid State { get; set; }
        }

        public static object GetLockObject(ReferencesStorage storage)
        {
            // A null storage becomes Guid.Empty and so ends in the InvalidOperationException
            // below.
            return GetLockObject(storage?.Guid ?? Guid.Empty);
        }

        public static object GetLockObject(ReferenceObject process)
        {
            return GetLockObject(process.Guid);
        }

        public static object GetLockObject(ReferenceObject process, ReferenceObject state)
        {
            return GetLockObject(process != null ? process.Guid : Guid.Empty, state.Guid);
        }

        public static object GetLockObject(ReferenceObject process, Guid state)
        {
            return GetLockObject(process != null ? process.Guid : Guid.Empty, state);
        }

        public static object GetLockObject(Guid process, ReferenceObject state)
        {
            return GetLockObject(process, state.Guid);
        }

        public static object GetLockObject(Guid process)
        {
            return GetLockObject(process, process);
        }

        public static object GetLockObject(Guid process, Guid state)
        {
            // A null process in the mixed overloads arrives here as Guid.Empty and is rejected
            // like any empty Guid.
            if (process == Guid.Empty || state == Guid.Empty)
            {
                throw new InvalidOperationException($"Process: {process} State: {state}");
            }

            var lockStructure = new LockStructure
            {
                Process = process,
                State = state,
            };

            object lockObject;

            // Lookup and insertion happen under one lock, so two threads asking for the same new
            // pair get the same object.
            lock (_lockObjects)
            {
                if (!_lockObjects.TryGetValue(lockStructure, out lockObject))
                {
                    lockObject = new object();
                    _lockObjects.Add(lockStructure, lockObject);
                }
            }

            return lockObject ?? throw new InvalidOperationException("lockObject");
        }

        public static bool DisposeLockObjects(Guid processGuid)
        {
            lock (_lockObjects)
            {
                try
                {
                    // The keys are copied with ToArray before removal because removing while
                    // enumerating the dictionary would throw. After removal a later request for
                    // the same pair gets a new object, so callers still holding the old one no
                    // longer exclude callers that get the new one.
                    foreach (var key in _lockObjects.Where(p => p.Key.Process == processGuid).Select(p => p.Key).ToArray())
                    {
                        _lockObjects.Remove(key);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.RegisterException(ex);
                    return false;
                }

                return true;
            }
        }
    }
}

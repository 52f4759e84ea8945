/*
 * Abstract base for named caches. It counts reloads, hits and misses, and records the last access
 * time in UTC. It treats the cache as alive until `MaxLifeTimeSeconds` have passed since that
 * time. It also supplies a recursive reader-writer lock, which is rebuilt after deserialization
 * because it is not serialized. Derived classes supply `Name`, `IsEmpty` and `Clear`.
 */
using System;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using System.Threading;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
    [Serializable]
    public abstract class BaseCache : IDisposable
    {
        public static int DefaultWaitReadTimeout { get; set; } = 5000;
        public static int DefaultWaitDeleteTimeout { get; set; } = 2500;
        public static int DefaultWaitWriteTimeout { get; set; } = 10000;
        public static int DefaultLifeTimeSeconds { get; set; } = 300;
        /// <summary>
        /// The initial value is read from `DefaultLifeTimeSeconds` when the instance is
        /// constructed, so a later change to the static default leaves existing caches unchanged.
        /// </summary>
        public virtual int MaxLifeTimeSeconds { get; set; } = DefaultLifeTimeSeconds;

        /// <summary>
        /// Excluded from serialization, so it is null after deserialization until
        /// `RestoreAfterSerialization` recreates it.
        /// </summary>
        [NonSerialized]
        private ReaderWriterLockSlim _sync = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public abstract string Name { get; }
        public abstract bool IsEmpty { get; }

        public abstract void Clear();

        /// <summary>
        /// Возвращает объект синхронизации <see cref="ReaderWriterLockSlim"/>, используемый при изменении содержимого кэша.
        /// <para>
        /// По завершении работы с данным объектом вызывайте соответствующие методы 
        /// <see cref="ReaderWriterLockSlim.ExitReadLock()"/>, <see cref="ReaderWriterLockSlim.ExitWriteLock()"/> 
        /// и <see cref="ReaderWriterLockSlim.ExitUpgradeableReadLock()"/>, чтобы не вызвать зависание 
        /// остальных потоков.
        /// </para>
        /// </summary>
        public virtual ReaderWriterLockSlim Sync
        {
            get { return _sync; }
        }

        public virtual long ReloadCount { get; set; }
        public virtual long HitsCount { get; set; }
        public virtual long MissedCount { get; set; }

        public virtual DateTime LastAccessTime { get; private set; }

        public virtual void SetActual()
        {
            try
            {
                Sync.TryEnterWriteLock(DefaultWaitWriteTimeout);
                LastAccessTime = DateTime.UtcNow;
            }
            finally
            {
                // The lock is released only if this thread holds it, because `ExitWriteLock`
                // throws when it is not held.
                if (Sync.IsWriteLockHeld)
                    Sync.ExitWriteLock();
            }
        }

        [OnDeserialized]
        void RestoreAfterSerialization(StreamingContext context)
        {
            _sync = _sync ?? new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        }

        /// <summary>
        /// For example, with a limit of 300, an access 200 seconds ago is alive and one exactly 300
        /// seconds ago is not. A cache never marked by `SetActual` has `DateTime.MinValue` and is
        /// not alive.
        /// </summary>
        public virtual bool IsAlive => (DateTime.UtcNow - LastAccessTime).TotalSeconds < MaxLifeTimeSeconds;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the lock is released, and only on an explicit `Dispose` call.
            if (disposing)
                _sync?.Dispose();
        }

        public override string ToString() => Name;
    }
}

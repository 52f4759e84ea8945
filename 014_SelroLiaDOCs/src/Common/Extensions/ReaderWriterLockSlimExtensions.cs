using System;
using System.Threading;

namespace SelroLia.DOCs.Common.Extensions
{
    /// <summary>
    /// Runs an action under a read or write lock and always releases the lock.
    /// </summary>
    public static class ReaderWriterLockSlimExtensions
    {
        public static void ReadAction( this ReaderWriterLockSlim rwLock, Action action )
        {
            rwLock.EnterReadLock();
            try
            {
                action();
            }
            finally
            {
                rwLock.ExitReadLock();
            }
        }

        public static void WriteAction( this ReaderWriterLockSlim rwLock, Action action )
        {
            rwLock.EnterWriteLock();
            try
            {
                action();
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }
    }
}

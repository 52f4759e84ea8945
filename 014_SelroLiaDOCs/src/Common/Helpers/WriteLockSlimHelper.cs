using System;
using System.Threading;

namespace SelroLia.DOCs.Common.Helpers
{
	/// <summary>
	/// Holds the write lock of a ReaderWriterLockSlim for the span of a using block. The lock is
	/// entered with a timeout (a minute unless given); when it elapses a TimeoutException is thrown
	/// and nothing is held.
	/// </summary>
	public sealed class WriteLockSlimHelper : IDisposable
	{
		private ReaderWriterLockSlim _lock;

		public WriteLockSlimHelper(ReaderWriterLockSlim rwLock)
			: this(rwLock, LockSlimHelperTimeOut.DefaultTryEnterMillisecondsTimeOut)
		{
		}

		public WriteLockSlimHelper(ReaderWriterLockSlim rwLock, int millisecondsTimeout)
		{
			if (rwLock == null)
				throw new ArgumentNullException(nameof(rwLock));
			if (!rwLock.TryEnterWriteLock(millisecondsTimeout))
				throw new TimeoutException($"Write lock not acquired within {millisecondsTimeout} ms.");
			_lock = rwLock;
		}

		public void Dispose()
		{
			// Released once, however many times Dispose is called.
			Interlocked.Exchange(ref _lock, null)?.ExitWriteLock();
		}
	}
}

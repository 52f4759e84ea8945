using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Dispatching
{
	/// <summary>
	/// Reference storage for one process, shared by every thread that registered with it and
	/// disposed when the last of them releases it.
	/// </summary>
	internal sealed class ThreadCachedResource : IDisposable
	{
		private readonly HashSet<int> _threadIds = new HashSet<int>();

		public ThreadCachedResource(ServerConnection connection)
		{
			Storage = ProcessesReferencesStorage.Create(connection);
		}

		public ReferencesStorage Storage { get; }

		public bool IsDisposed
		{
			get
			{
				return Storage.IsDisposed;
			}
		}

		public void AddThread(int threadId)
		{
			_threadIds.Add(threadId);
		}

		public bool ContainsThread(int threadId)
		{
			return _threadIds.Contains(threadId);
		}

		public bool ReleaseThread(int threadId)
		{
			_threadIds.Remove(threadId);
			// True when no thread uses the resource any more, which tells the caller to dispose
			// it.
			return _threadIds.Count == 0;
		}

		public void Dispose()
		{
			//Перед удалением подключения к серверу нужно убедиться, что все выполняемые процессы этого подключения завершены,
			//либо завершены все обращения к объекту подключения из делегатов очереди исполнения.
			ExecuteRequestQueue.WaitToNow();

			// Holding the process state lock and rechecking IsDisposed makes a second Dispose
			// return without doing anything.
			lock (ProcessStateLocker.GetLockObject(Storage))
			{
				if (Storage.IsDisposed)
				{
					return;
				}
				ProcessesReferencesStorage.OnClear(Storage);
				Storage.Dispose();
			}
		}
	}
}

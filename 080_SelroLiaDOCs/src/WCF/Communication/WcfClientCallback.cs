using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.WCF.Communication
{
	/// <summary>
	/// Base of the callback object a duplex client hands to WCF (wrapped in an InstanceContext). The
	/// emitted subclass implements the service's callback contract; the data parts it receives are
	/// routed by request id to the response reader registered for that request.
	/// </summary>
	public abstract class WcfClientCallback
	{
		private readonly object _sync = new object();

		/// <summary>
		/// Readers of calls still running.
		/// </summary>
		private readonly Dictionary<Guid, IWcfResponseReader> _readers = new Dictionary<Guid, IWcfResponseReader>();

		/// <summary>
		/// Readers whose call has returned but whose parts have not all arrived yet (one-way
		/// callbacks may come after the reply). Held weakly, so a reader its consumer dropped can be
		/// finalized; its finalizer then calls RemoveImmediateReader.
		/// </summary>
		private readonly Dictionary<Guid, WeakReference<IWcfResponseReader>> _pendingReaders = new Dictionary<Guid, WeakReference<IWcfResponseReader>>();

		protected internal WcfClientCallback()
		{
		}

		/// <summary>
		/// Registers the reader of a request before the request is sent.
		/// </summary>
		public void AddReader(IWcfResponseReader reader)
		{
			reader.SetCallback(this);

			lock (_sync)
			{
				_readers[reader.RequestId] = reader;
			}
		}

		/// <summary>
		/// Called when the request has returned: a fully loaded reader is dropped at once, otherwise
		/// it is kept (weakly) until its last part arrives.
		/// </summary>
		public void RemoveReader(Guid requestId)
		{
			lock (_sync)
			{
				if (!_readers.TryGetValue(requestId, out IWcfResponseReader reader))
					return;

				_readers.Remove(requestId);

				if (!reader.IsLoaded)
				{
					_pendingReaders[requestId] = new WeakReference<IWcfResponseReader>(reader);
				}
			}
		}

		/// <summary>
		/// Forgets the reader of a request whatever its state.
		/// </summary>
		public void RemoveImmediateReader(Guid requestId)
		{
			lock (_sync)
			{
				_readers.Remove(requestId);
				_pendingReaders.Remove(requestId);
			}
		}

		/// <summary>
		/// Called by the emitted callback operations: hands one data part to the reader of its
		/// request. Parts of an unknown (canceled or dropped) request are ignored.
		/// </summary>
		protected internal void AppendPart<TResponse>(Guid requestId, int part, TResponse data)
		{
			IWcfResponseReader reader;
			bool pending = false;

			lock (_sync)
			{
				if (!_readers.TryGetValue(requestId, out reader))
				{
					if (!_pendingReaders.TryGetValue(requestId, out WeakReference<IWcfResponseReader> weak) || !weak.TryGetTarget(out reader))
					{
						_pendingReaders.Remove(requestId);
						return;
					}

					pending = true;
				}
			}

			reader.AppendPart(part, data);

			if (pending && reader.IsLoaded)
			{
				lock (_sync)
				{
					_pendingReaders.Remove(requestId);
				}
			}
		}
	}
}

/*
 * Base for streaming response readers: each MoveNext goes through the client's configured call
 * handler under a new linked context. Subclasses fetch the next item and set Current.
 */
using System;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.RPC.Client
{
	public abstract class ResponseReader<TResponse> : IDisposable
	{
		protected ResponseReader(ClientCallContext context)
		{
			this.Context = context ?? throw new ArgumentNullException(nameof(context));
		}

		public ClientCallContext Context { get; }
		public TResponse Current { get; protected set; }

		public virtual bool MoveNext()
		{
			return TaskSyncCall.Execute<Boolean>(MoveNextAsync);
		}

		public ValueTask<Boolean> MoveNextAsync()
		{
			return this.Context.Client.Settings.CallHandler.HandleAsync(MoveNextCoreAsync, this.CreateContextForStream());
		}

		protected abstract ValueTask<Boolean> MoveNextCoreAsync();

		public virtual void Dispose()
		{
			GC.SuppressFinalize(this);
		}

		protected ClientCallContext CreateContextForStream()
		{
			// Pre-increment numbers parts from 1, so each read gets a distinct linked context in
			// Response mode.
			return this.Context.CreateLinkedContext(++this._part, ClientCallMode.Response);
		}

		private int _part;
	}
}

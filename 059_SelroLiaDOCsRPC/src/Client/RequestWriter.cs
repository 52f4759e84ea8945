/*
 * Base for streaming request writers: each write sends one item through the client's configured
 * call handler under its own linked context. Subclasses supply the actual write and the
 * completion.
 */
using System;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.RPC.Client
{
	public abstract class RequestWriter<TRequest>
	{
		protected RequestWriter(ClientCallContext context)
		{
			this.Context = context ?? throw new ArgumentNullException(nameof(context));
		}

		public ClientCallContext Context { get; }

		public virtual void Write(TRequest data)
		{
			TaskSyncCall.Execute<TRequest>(WriteAsync, data);
		}

		public ValueTask WriteAsync(TRequest data)
		{
			return this.Context.Client.Settings.CallHandler.HandleAsync(WriteCoreAsync, data, this.CreateContextForStream());
		}

		protected abstract ValueTask WriteCoreAsync(TRequest data);

		public virtual void Complete()
		{
			TaskSyncCall.Execute(CompleteAsync);
		}

		public abstract ValueTask CompleteAsync();

		protected ClientCallContext CreateContextForStream()
		{
			// Pre-increment numbers parts from 1, giving each write a distinct linked context in
			// Request mode.
			return this.Context.CreateLinkedContext(++this._part, ClientCallMode.Request);
		}

		private int _part;
	}
}

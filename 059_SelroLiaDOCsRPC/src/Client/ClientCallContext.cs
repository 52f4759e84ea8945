/*
 * Carries the options and state of one client call. The caller sets timeout, token, request
 * handler and trace flag; ClientCallBuilder fills client, method name and mode, which GetTimeout
 * and GetOperationName then read. CreateLinkedContext copies the call's identity, timeout and
 * token into a new object of the same runtime type for another part of the call.
 */
using System;
using System.ComponentModel;
using System.Threading;

using JetBrains.Annotations;

using SelroLia.DOCs.Common.Profiler;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.RPC.Client
{
	public class ClientCallContext
	{
		private TimeSpan? _operationTimeout;

		public bool Trace { get; set; } = true;

		public ClientCallContext()
		{
		}

		public ClientCallContext(TimeSpan timeout)
		{
			OperationTimeout = timeout;
		}

		public ClientCallContext(CancellationToken token)
		{
			CancellationToken = token;
		}

		public ClientCallContext(TimeSpan timeout, CancellationToken token)
		{
			OperationTimeout = timeout;
			CancellationToken = token;
		}

		public ServiceClient Client { get; internal set; }

		public string MethodName { get; internal set; }

		public TimeSpan? OperationTimeout
		{
			get => _operationTimeout;

			set
			{
				if (value.HasValue)
				{
					// Negative timeouts throw. TimeSpan.MaxValue is stored as zero, so setting it
					// makes OperationTimeout read back as TimeSpan.Zero.
					if (value.Value.Ticks < 0)
					{
						throw new InvalidOperationException(value.Value.ToString());
					}

					if (value.Value == TimeSpan.MaxValue)
					{
						value = TimeSpan.Zero;
					}
				}

				_operationTimeout = value;
			}
		}

		public RequestHandler RequestHandler { get; set; }

		public CancellationToken CancellationToken { get; set; }

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public ClientCallMode Mode { get; internal set; }

		internal TimeWatcher TraceWatcher { get; set; }

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int Part { get; internal set; }

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public int ErrorCount { get; set; }

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool CanRecall()
		{
			// True only on the first error, so an ErrorCount of 0, 2 or more gives false.
			return ErrorCount == 1;
		}

		[PublicAPI]
		public TimeSpan GetTimeout()
		{
			// A per-call timeout wins over the channel's. Client must already be set, or reading
			// Client.Channel throws NullReferenceException.
			return _operationTimeout ?? Client.Channel.OperationTimeout;
		}

		[PublicAPI]
		public string GetOperationName()
		{
			// A missing client or method shows as '?', e.g. no client and method Get gives
			// "?/Get".
			return (Client?.Channel.Info.Name ?? "?") + '/' + (MethodName ?? "?");
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[MustUseReturnValue("Return value of the 'ClientCallContext.CreateLinkedContext()' method must be used")]
		public virtual ClientCallContext CreateLinkedContext(int part, ClientCallMode mode)
		{
			// GetUninitializedObject runs no constructor or initializer, so in the copy Trace is
			// false and RequestHandler, TraceWatcher and ErrorCount keep defaults; only the
			// members assigned below carry over.
			ClientCallContext context = (ClientCallContext) System.Runtime.Serialization.FormatterServices.GetUninitializedObject(GetType());

			context.Client = Client;
			context.MethodName = MethodName;
			context._operationTimeout = _operationTimeout;
			context.CancellationToken = CancellationToken;
			context.Mode = mode;
			context.Part = part;

			return context;
		}

		public override string ToString()
		{
			return GetOperationName();
		}

		/// <summary>
		/// Lets a bare CancellationToken be passed wherever a context is expected.
		/// </summary>
		public static implicit operator ClientCallContext(CancellationToken token)
		{
			return new ClientCallContext(token);
		}
	}
}

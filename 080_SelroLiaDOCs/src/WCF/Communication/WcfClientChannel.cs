/*
 * Adapts a WCF ClientBase proxy to the ClientChannel abstraction. The proxy's inner channel is
 * fetched lazily the first time a timeout, state, connection, open or close member needs it, and
 * its Closed and Faulted events are relayed to the base class's RaiseClosed and RaiseFaulted.
 * Liveness checks go through the separate IWcfClient rather than through the channel. Disposal
 * detaches the event handlers, then shuts down the optional callback context, and finally shuts
 * down the native client.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.WCF.Communication
{
	public sealed class WcfClientChannel<TChannel> : ClientChannel
		where TChannel : class
	{
		private readonly IWcfClient _client;
		private readonly ClientBase<TChannel> _nativeClient;
		private readonly InstanceContext _nativeCallbackContext;
		private readonly Lazy<IClientChannel> _innerChannel;

		public WcfClientChannel(IWcfClient client, ServiceInfo info, ClientBase<TChannel> nativeClient, InstanceContext nativeCallbackContext)
			: base(info)
		{
			_client = client;
			_nativeClient = nativeClient;
			_nativeCallbackContext = nativeCallbackContext;
			// The inner channel and its event subscriptions are created only when a member first
			// reads Value; Lazy's default mode makes that first creation thread-safe.
			_innerChannel = new Lazy<IClientChannel>(GetInnerChannel);
		}

		#region ClientChannel

		#region Свойства

		public sealed override TimeSpan OperationTimeout
		{
			get { return _innerChannel.Value.OperationTimeout; }
			set { WcfUtils.SetOperationTimeout(_innerChannel.Value, value); }
		}

		public sealed override string EndpointAddress
		{
			get { return WcfUtils.GetEndpointAddress(_nativeClient.Endpoint); }
		}

		public sealed override ServiceState State
		{
			get { return WcfUtils.GetState(_innerChannel.Value); }
		}

		public sealed override bool IsConnected
		{
			get { return WcfUtils.IsConnected(_innerChannel.Value, _nativeCallbackContext); }
		}

		public override bool SupportRestore
		{
			get { return false; }
		}

		#endregion

		#region Методы

		public sealed override bool IsAlive()
		{
			return _client.S_IsAlive();
		}

		public sealed override ValueTask<bool> IsAliveAsync()
		{
			return new ValueTask<bool>(_client.S_IsAliveAsync());
		}

		public sealed override void Open()
		{
			IClientChannel channel = _innerChannel.Value;

			// After Open returns, the loop polls every 10 ms until the state leaves Opening, so
			// the method returns only once the channel has moved on to another state such as
			// Opened or Faulted.
			channel.Open();

			while (channel.State == CommunicationState.Opening)
			{
				Thread.Sleep(10);
			}
		}

		public sealed override async ValueTask OpenAsync()
		{
			IClientChannel channel = _innerChannel.Value;

			// Wraps the channel's BeginOpen/EndOpen pair into a Task; the polling afterwards
			// mirrors Open but yields with Task.Delay instead of blocking the thread.
			await Task.Factory.FromAsync(_innerChannel.Value.BeginOpen(null, null), _innerChannel.Value.EndOpen).ConfigureAwait(false);

			while (channel.State == CommunicationState.Opening)
			{
				await Task.Delay(10).ConfigureAwait(false);
			}
		}

		public sealed override void Close()
		{
			WcfUtils.Close(_innerChannel.Value, _nativeCallbackContext);
		}

		public sealed override ValueTask CloseAsync()
		{
			return WcfUtils.CloseAsync(_innerChannel.Value, _nativeCallbackContext);
		}

		#endregion

		private IClientChannel GetInnerChannel()
		{
			// The current synchronization context is cleared while InnerChannel is read and the
			// handlers are attached, and the finally block restores it even if that throws.
			SynchronizationContext syncContext = SynchronizationContext.Current;

			SynchronizationContext.SetSynchronizationContext(null);

			try
			{
				IClientChannel result = _nativeClient.InnerChannel;
				result.Closed += Channel_Closed;
				result.Faulted += Channel_Faulted;

				return result;
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(syncContext);
			}
		}

		/// <summary>
		/// Relays the WCF channel events to the base class's own notifications.
		/// </summary>
		private void Channel_Closed(Object sender, EventArgs e)
		{
			RaiseClosed();
		}

		private void Channel_Faulted(Object sender, EventArgs e)
		{
			RaiseFaulted();
		}

		protected sealed override void OnDispose()
		{
			// Checking IsValueCreated keeps disposal from creating the inner channel just to
			// detach handlers from it.
			if (_innerChannel.IsValueCreated)
			{
				IClientChannel channel = _innerChannel.Value;
				channel.Closed -= Channel_Closed;
				channel.Faulted -= Channel_Faulted;
			}

			// The callback context may be null; it is closed, or aborted if faulted, before the native client is disposed.
			if (_nativeCallbackContext?.State == CommunicationState.Faulted)
			{
				_nativeCallbackContext.Abort();
			}
			else
			{
				_nativeCallbackContext?.Close();
			}

			// A faulted native client is aborted, while a client in any other state goes through
			// Dispose.
			if (_nativeClient.State == CommunicationState.Faulted)
			{
				_nativeClient.Abort();
			}
			else
			{
				((IDisposable)_nativeClient).Dispose();
			}
		}

		#endregion
	}
}

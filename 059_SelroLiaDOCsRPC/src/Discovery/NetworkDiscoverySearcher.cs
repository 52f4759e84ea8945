/*
 * Defines the base contract for finding servers that publish a named service. Find blocks and
 * returns a collection. AsyncFind starts a background search that reports each server through
 * ServerFound and the end through ServerSearchCompleted. Subclasses fire these events through the
 * protected Raise methods, and the event-args types carry either one server or the full array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace SelroLia.DOCs.RPC.Discovery
{
	public abstract class NetworkDiscoverySearcher : IDisposable
	{
		/// <summary>
		/// StandardNetworkDiscoverySearcher uses the three-second span for Find and the five-second
		/// span for AsyncFind.
		/// </summary>
		public static readonly TimeSpan SearchServerTime = TimeSpan.FromSeconds(3);
		public static readonly TimeSpan SearchServersTime = TimeSpan.FromSeconds(5);

		protected NetworkDiscoverySearcher(string serviceName)
		{
			ServiceName = serviceName;
		}

		public abstract System.TimeSpan Timeout { get; set; }

		public string ServiceName { get; }

		public event EventHandler<ServerFoundEventArgs> ServerFound;

		public event EventHandler<ServerSearchCompletedEventArgs> ServerSearchCompleted;

		public abstract IReadOnlyCollection<DiscoveryService> Find();

		public abstract void AsyncFind(object userState = null);

		public abstract void Cancel(object userState);

		protected void RaiseServerFound(DiscoveryService server, object userState)
		{
			// Handlers run synchronously on whichever thread calls this; with no subscriber
			// nothing happens.
			ServerFound?.Invoke(this, new ServerFoundEventArgs(server, userState));
		}

		protected void RaiseServerSearchCompleted(DiscoveryService[] servers, AsyncCompletedEventArgs source)
		{
			ServerSearchCompleted?.Invoke(this, new ServerSearchCompletedEventArgs(servers, source));
		}

		public override string ToString()
		{
			return ServiceName;
		}

		public abstract void Dispose();
	}

	public sealed class ServerFoundEventArgs : EventArgs
	{
		public ServerFoundEventArgs(DiscoveryService server, object userState)
		{
			Server = server ?? throw new ArgumentNullException(nameof(server));
			UserState = userState;
		}

		public DiscoveryService Server { get; }

		public object UserState { get; }
	}

	public sealed class ServerSearchCompletedEventArgs : AsyncCompletedEventArgs
	{
		/// <summary>
		/// Copies Error, Cancelled and UserState from source before servers is checked, so a null
		/// source fails with NullReferenceException rather than ArgumentNullException.
		/// </summary>
		public ServerSearchCompletedEventArgs(DiscoveryService[] servers, AsyncCompletedEventArgs source)
			: base(source.Error, source.Cancelled, source.UserState)
		{
			Servers = servers ?? throw new ArgumentNullException(nameof(servers));
		}

		public DiscoveryService[] Servers { get; }
	}
}

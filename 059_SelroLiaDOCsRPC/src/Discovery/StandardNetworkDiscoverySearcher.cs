/*
 * Implements the searcher on top of DiscoveryClient.Search. Find runs a blocking search, while
 * AsyncFind starts a callback search and keeps its handle in _searcher. Found services pass
 * through a concurrent set so that each one is reported once. Completion reports that set rather
 * than the array the client passes in. Cancel and Dispose both dispose the handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SelroLia.DOCs.Common.Collections;

namespace SelroLia.DOCs.RPC.Discovery
{
	internal sealed class StandardNetworkDiscoverySearcher : NetworkDiscoverySearcher
	{
		private IDisposable _searcher;
		private object _userState;
		private ConcurrentHashSet<DiscoveryService> _servers;

		public StandardNetworkDiscoverySearcher(string serviceName) : base(serviceName)
		{

		}

		public override TimeSpan Timeout { get; set; }

		public override IReadOnlyCollection<DiscoveryService> Find()
		{
			return DiscoveryClient.Search(ServiceName, SearchServerTime);
		}

		public override void AsyncFind(object userState = null)
		{
			// Once a search has started, _searcher stays non-null, so each instance can start only
			// one asynchronous search.
			if (_searcher != null)
			{
				throw new ObjectDisposedException(nameof(NetworkDiscoverySearcher));
			}

			_userState = userState;
			_servers = new ConcurrentHashSet<DiscoveryService>();

			_searcher?.Dispose();

			_searcher = DiscoveryClient.Search(ServiceName, OnServiceFinded, OnSearchComplete, SearchServersTime);
		}

		public override void Cancel(object userState)
		{
			if (_searcher == null)
			{
				throw new ObjectDisposedException(nameof(NetworkDiscoverySearcher));
			}

			// The state given to AsyncFind takes priority; the Cancel argument is used only when
			// AsyncFind had none.
			if (_userState == null)
			{
				_userState = userState;
			}

			_searcher.Dispose();
		}

		private void OnServiceFinded(DiscoveryService service)
		{
			// Add returns false for a duplicate, so a server seen twice raises ServerFound only
			// once.
			if (_servers.Add(service))
			{
				RaiseServerFound(service, _userState);
			}
		}

		private void OnSearchComplete(DiscoveryService[] services)
		{
			RaiseServerSearchCompleted(_servers.ToArray(), new AsyncCompletedEventArgs(null, false, _userState));
		}

		public override void Dispose()
		{
			_searcher?.Dispose();
		}
	}
}

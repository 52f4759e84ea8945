/*
 * Discovers application servers on the local network over UDP and turns each announced endpoint
 * into a ServerInfo value. ServerSearcher owns one discovery client that is opened for a single
 * search and closed afterwards. FindServers blocks for the whole Timeout and returns the result.
 * FindServersAsync reports each server through ServerFound and the collected set through
 * FindServersCompleted. A client that has already been used is aborted and replaced before the
 * next search, and a client that is still open refuses a new search. ServerInfo takes name,
 * instance and version from the endpoint's ServerInfo extension element; endpoints without a name
 * yield an empty value and are dropped.
 */
namespace SelroLia.DOCs.Model
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.ServiceModel;
	using System.ServiceModel.Discovery;
	using System.Xml.Linq;

	public class FindServersCompletedEventArgs : AsyncCompletedEventArgs
	{
		/// <summary>
		/// An array copy of the set collected during the search, taken when the event arguments are
		/// built.
		/// </summary>
		private ServerInfo[] _servers;

		internal FindServersCompletedEventArgs(IEnumerable<ServerInfo> servers, AsyncCompletedEventArgs source)
			: base(source.Error, source.Cancelled, source.UserState)
		{
			_servers = servers.ToArray();
		}

		public ServerInfo[] Servers
		{
			get { return _servers; }
		}
	}

	public class ServerSearcher : IDisposable
	{
		/// <summary>
		/// Replaced by RecreateClientIfUsed once it has left the Created state, and set to null by
		/// Dispose; every public method checks for null first.
		/// </summary>
		private DiscoveryClient _discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());
		/// <summary>
		/// Searches for endpoints of the IApplicationServer contract. Its Duration is what Timeout
		/// reads and writes, so this one criteria object serves every search.
		/// </summary>
		private FindCriteria _criteria = new FindCriteria(typeof(SelroLia.DOCs.Data.IApplicationServer));
		
		private HashSet<ServerInfo> _servers;

		#region Инициализация и завершение

		public ServerSearcher()
		{
			Timeout = TimeSpan.FromSeconds(5);
		}

		public TimeSpan Timeout
		{
			get { return _criteria.Duration; }
			set { _criteria.Duration = value; }
		}

		/// <summary>
		/// A second call throws ObjectDisposedException because the client is already null.
		/// </summary>
		public void Dispose()
		{
			if (_discoveryClient == null)
				throw new ObjectDisposedException(typeof(ServerSearcher).Name);

			((IDisposable)_discoveryClient).Dispose();
			_discoveryClient = null;
		}

		#endregion

		#region Поиск

		public ServerInfo[] FindServers()
		{
			if (_discoveryClient == null)
				throw new ObjectDisposedException(typeof(ServerSearcher).Name);

			// An opened client means an asynchronous search is still running, so a second search
			// is refused.
			if (((ICommunicationObject)_discoveryClient).State == CommunicationState.Opened)
				throw new InvalidOperationException();

			RecreateClientIfUsed();
			_discoveryClient.Open();
			FindResponse response;

			try
			{
				// Blocks until the criteria's Duration has passed. Closing in finally keeps a
				// failed Find from leaving the client open.
				response = _discoveryClient.Find(_criteria);
			}
			finally
			{
				_discoveryClient.Close();
			}

			_discoveryClient.Close();

			// A server that announces the same name and instance more than once is kept only once
			// in the set.
			HashSet<ServerInfo> servers = new HashSet<ServerInfo>();
			foreach (EndpointDiscoveryMetadata endpoint in response.Endpoints)
			{
				ServerInfo serverInfo = new ServerInfo(endpoint);

				if (!serverInfo.IsEmpty)
					servers.Add(serverInfo);
			}

			return servers.ToArray();
		}

		public event EventHandler<ServerFoundEventArgs> ServerFound;

		public event EventHandler<FindServersCompletedEventArgs> FindServersCompleted;

		public void FindServersAsync(object state = null)
		{
			if (_discoveryClient == null)
				throw new ObjectDisposedException(typeof(ServerSearcher).Name);

			if (((ICommunicationObject)_discoveryClient).State == CommunicationState.Opened)
				throw new InvalidOperationException();

			RecreateClientIfUsed();

			// These handlers are attached to the client that runs this search.
			_discoveryClient.FindProgressChanged += OnFindProgressChanged;
			_discoveryClient.FindCompleted += OnFindCompleted;

			// A fresh set for this search. OnFindProgressChanged fills it and OnFindCompleted
			// hands it to the completion event.
			_servers = new HashSet<ServerInfo>();
			_discoveryClient.Open();

			try
			{
				_discoveryClient.FindAsync(_criteria, state);
			}
			catch
			{
				// The client is closed if FindAsync throws, so a later search does not find it
				// Opened and refuse to start.
				_discoveryClient.Close();
				throw;
			}
		}

		/// <summary>
		/// A discovery client cannot be opened again after Close or Abort, so any client not in
		/// Created is aborted and swapped for a new one. The new client has no event handlers,
		/// which is why FindServersAsync attaches them after this call.
		/// </summary>
		private void RecreateClientIfUsed()
		{
			ICommunicationObject communicationObject = (ICommunicationObject)_discoveryClient;

			if (communicationObject.State != CommunicationState.Created)
			{
				communicationObject.Abort();
				_discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());
			}
		}

		// stateArgument должен быть такой же, как state в FindServersAsync()
		public void CancelFindServers(object state = null)
		{
			if (_discoveryClient == null)
				throw new ObjectDisposedException(typeof(ServerSearcher).Name);

			// Only an opened client, that is, a running asynchronous search, can be cancelled.
			if (((ICommunicationObject)_discoveryClient).State != CommunicationState.Opened)
				throw new InvalidOperationException();

			_discoveryClient.CancelAsync(state);
		}

		#endregion

		#region Обработчики событий

		private void OnFindProgressChanged(object sender, FindProgressChangedEventArgs e)
		{
			// Progress events without metadata carry no server and are ignored.
			if (e.EndpointDiscoveryMetadata == null)
				return;

			ServerInfo serverInfo = new ServerInfo(e.EndpointDiscoveryMetadata);

			if (!serverInfo.IsEmpty)
			{
				_servers.Add(serverInfo);

				EventHandler<ServerFoundEventArgs> handler = ServerFound;

				if (handler != null)
					handler(this, new ServerFoundEventArgs(serverInfo, e.UserState));
			}
		}

		private void OnFindCompleted(object sender, FindCompletedEventArgs e)
		{
			// The client is closed before the event is raised, so a handler may start the next
			// search. That search replaces the client because it is no longer in Created.
			_discoveryClient.Close();

			EventHandler<FindServersCompletedEventArgs> handler = FindServersCompleted;

			if (handler != null)
				handler(this, new FindServersCompletedEventArgs(_servers, e));
		}

		#endregion
	}

	public class ServerFoundEventArgs : EventArgs
	{
		private ServerInfo _server;
		private object _state;

		internal ServerFoundEventArgs(ServerInfo server, object state)
		{
			_server = server;
			_state = state;
		}

		public ServerInfo Server
		{
			get { return _server; }
		}

		public object UserState
		{
			get { return _state; }
		}
	}

	public struct ServerInfo
	{
		/// <summary>
		/// The default value, with null name and instance. IsEmpty compares against it, so a value
		/// whose name and instance are both null counts as empty.
		/// </summary>
		public static readonly ServerInfo Empty;

		private string _name;
		private string _instance;
		private string _version;

		public ServerInfo(string name, string instance, string version)
		{
			_name = name;
			_instance = instance;
			_version = version;
		}

		/// <summary>
		/// Leaves all fields null, and so the value empty, when the endpoint, its ServerInfo
		/// extension or a non-empty Name attribute is missing. A missing instance or version
		/// becomes an empty string instead.
		/// </summary>
		internal ServerInfo(EndpointDiscoveryMetadata endpoint)
			: this()
		{
			if (endpoint == null)
				return;

			XElement element = endpoint.Extensions.FirstOrDefault(e => e.Name == "ServerInfo");

			if (element == null)
				return;

			XAttribute nameAttribute = element.Attribute("Name");
			XAttribute instanceAttribute = element.Attribute("Instance");
			XAttribute portAttribute = element.Attribute("Port");
			XAttribute versionAttribute = element.Attribute("Version");

			if (nameAttribute == null || String.IsNullOrEmpty(nameAttribute.Value))
				return;

			_name = nameAttribute.Value;

			if (instanceAttribute != null && !String.IsNullOrEmpty(instanceAttribute.Value))
				_instance = instanceAttribute.Value;
			else
				_instance = String.Empty;

			if (versionAttribute != null && !String.IsNullOrEmpty(versionAttribute.Value))
				_version = versionAttribute.Value;
			else
				_version = String.Empty;
		}

		public string Name
		{
			get { return _name; }
		}

		public string Instance
		{
			get { return _instance; }
		}

		public bool IsEmpty
		{
			get { return Equals(Empty); }
		}

		public override int GetHashCode()
		{
			int nameHashCode = _name == null ? 0 : _name.GetHashCode();
			int instanceHashCode = _instance == null ? 0 : _instance.GetHashCode();

			return nameHashCode ^ instanceHashCode;
		}

		/// <summary>
		/// Boxes both values and calls the Equals override.
		/// </summary>
		public static bool operator ==(ServerInfo first, ServerInfo second)
		{
			return Object.Equals(first, second);
		}

		public static bool operator !=(ServerInfo first, ServerInfo second)
		{
			return !(first == second);
		}

		/// <summary>
		/// Compares only name and instance, ignoring case and version. For example, name Srv with
		/// instance A equals name SRV with instance a.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is ServerInfo)
			{
				ServerInfo serverInfo = (ServerInfo)obj;

				return String.Compare(_name, serverInfo._name, true) == 0 && String.Compare(_instance, serverInfo._instance, true) == 0;
			}

			return base.Equals(obj);
		}

		public override string ToString()
		{
			// Joins name and instance with a backslash, so Srv and Main give Srv\Main; an empty or
			// null instance gives the name alone.
			return String.IsNullOrEmpty(_instance) ? _name : _name + "\\" + _instance;
		}
	}
}

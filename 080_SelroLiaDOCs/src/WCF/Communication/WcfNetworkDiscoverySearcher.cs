using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Xml;
using SelroLia.DOCs.RPC.Discovery;

using DiscoveryClient = System.ServiceModel.Discovery.DiscoveryClient;
using DiscoveryService = SelroLia.DOCs.RPC.Discovery.DiscoveryService;

namespace SelroLia.DOCs.WCF.Communication {
	/// <summary>
	/// Класс поиска серверов по сети.
	/// </summary>
	internal sealed class WcfNetworkDiscoverySearcher : NetworkDiscoverySearcher {
		/// <summary>
		/// Клиент соединения.
		/// </summary>
		DiscoveryClient _discoveryClient=new DiscoveryClient(new UdpDiscoveryEndpoint());

		/// <summary>
		/// Содержит названия всех найденных серверов
		/// </summary>
		HashSet<DiscoveryService> _servers;

		/// <summary>
		/// Инициализирует экземпляр <see cref="WcfNetworkDiscoverySearcher"/>.
		/// </summary>
		public WcfNetworkDiscoverySearcher(string serviceName)
				: base(serviceName) {
			// Only endpoints whose contract name matches serviceName in this namespace are
			// returned. Duration defaults to SearchServersTime.
			_criteria=new FindCriteria();
			_criteria.ContractTypeNames.Add(new XmlQualifiedName(serviceName, "http://SelroLiaDOCs"));
			_criteria.Duration=SearchServersTime;
		}

		#region Client Search Members

		/// <summary>
		/// Критерии поиска.
		/// </summary>
		readonly FindCriteria _criteria;

		/// <summary>
		/// Максимальное время, в течение которого адресаты могут отвечать на запрос поиска.
		/// </summary>
		public override TimeSpan Timeout{
			get => _criteria.Duration;
			set => _criteria.Duration=value;
		}

		/// <summary>
		/// Получить коллекцию серверов, удовлетворяющих критериям поиска.
		/// </summary>
		/// <returns>Серверы, удовлетворяющие критериям поиска.</returns>
		public override IReadOnlyCollection<DiscoveryService> Find(){
			if(_discoveryClient is null)
				throw new ObjectDisposedException(nameof(NetworkDiscoverySearcher));

			// A client that is still open means an asynchronous search is in progress, and a
			// second search is refused.
			if(((ICommunicationObject)_discoveryClient).State==CommunicationState.Opened)
				throw new InvalidOperationException();

			// The client is closed in finally even if Find throws. Close is then called again
			// after a successful find.
			_discoveryClient.Open();
			FindResponse findResponse;
			try {
				findResponse=_discoveryClient.Find(_criteria);
			}
			finally {
				_discoveryClient.Close();
			}
			_discoveryClient.Close();

			// Endpoints whose metadata does not yield server information are skipped. The set also
			// removes duplicate servers.
			var servers=new HashSet<DiscoveryService>();
			foreach(EndpointDiscoveryMetadata metadata in findResponse.Endpoints){
				DiscoveryService server=WcfUtils.GetServerInfo(metadata);
				if(server is not null)
					servers.Add(server);
			}

			return Array.AsReadOnly(servers.ToArray());
		}

		/// <summary>
		/// Асинхронно получить коллекцию серверов, удовлетворяющих критериям поиска.
		/// </summary>
		/// <param name="userState">Информация о состояниях или свойствах пользователей, определяемая приложением.</param>
		public override void AsyncFind(object userState=null){
			if(_discoveryClient is null)
				throw new ObjectDisposedException(nameof(NetworkDiscoverySearcher));

			if(((ICommunicationObject)_discoveryClient).State==CommunicationState.Opened)
				throw new InvalidOperationException();

			// Handlers are removed before being added, so repeated AsyncFind calls on one
			// instance register them only once.
			_discoveryClient.FindProgressChanged-=OnFindProgressChanged;
			_discoveryClient.FindCompleted-=OnFindCompleted;
			_discoveryClient.FindProgressChanged+=OnFindProgressChanged;
			_discoveryClient.FindCompleted+=OnFindCompleted;

			// A new set per search, so a server is reported through ServerFound only once per
			// search.
			_servers=new HashSet<DiscoveryService>();
			_discoveryClient.Open();
			try {
				_discoveryClient.FindAsync(_criteria,userState);
			}
			catch{
				_discoveryClient.Close();
				throw;
			}
		}

		/// <summary>
		/// Отменить поиск серверов в сети.
		/// </summary>
		/// <param name="userState">Информация о состояниях или свойствах пользователей, определяемая приложением.</param>
		public override void Cancel(object userState){
			if(_discoveryClient is null)
				throw new ObjectDisposedException(nameof(NetworkDiscoverySearcher));

			// Cancellation is only valid while an asynchronous search keeps the client open.
			if(((ICommunicationObject)_discoveryClient).State!=CommunicationState.Opened)
				throw new InvalidOperationException();

			_discoveryClient.CancelAsync(userState);
		}

		/// <summary>
		/// Освобождает ресурсы.
		/// </summary>
		public override void Dispose(){
			if(_discoveryClient is null)
				throw new ObjectDisposedException(nameof(NetworkDiscoverySearcher));

			((IDisposable)_discoveryClient).Dispose();
			// After disposal, every public method throws ObjectDisposedException, including a
			// second Dispose.
			_discoveryClient=null;
		}

		private void OnFindProgressChanged(object sender,FindProgressChangedEventArgs e) {
			DiscoveryService result=WcfUtils.GetServerInfo(e.EndpointDiscoveryMetadata);
			if(result is not null && _servers.Add(result))
				RaiseServerFound(result,e.UserState);
		}

		private void OnFindCompleted(object sender,FindCompletedEventArgs e) {
			// The client is closed before results are reported, so a new search can be started
			// from the completion handler.
			_discoveryClient.Close();
			RaiseServerSearchCompleted(_servers.ToArray(),e);
		}
		#endregion
	}
}

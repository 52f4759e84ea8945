using System.Threading.Tasks;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.WCF.Host;

namespace SelroLia.DOCs.WCF.Communication {
	/// <summary>
	/// Класс хоста сервисов.
	/// </summary>
	internal sealed class WcfServerContainment : ServerContainment {
		/// <summary>
		/// Менеджер хостов.
		/// </summary>
		readonly ServerServiceHostManager _server;

		/// <summary>
		/// Инициализирует экземпляр <see cref="WcfServerContainment"/>.
		/// </summary>
		/// <param name="settings">Настройки сервера.</param>
		/// <param name="server">Менеджер хостов.</param>
		public WcfServerContainment(ServerSettings settings,ServerServiceHostManager server)
			: base(settings) {
			_server=server;
			// Closing and faulting of the hosts are forwarded to this containment's Closed and
			// Faulted events.
			server.SetEvents(RaiseClosed,RaiseFaulted);
		}

		/// <summary>
		/// Запустить сервер.
		/// </summary>
		protected override void StartCore()=>_server.Open();

		/// <summary>
		/// Асинхронно остановить сервер.
		/// </summary>
		/// <returns>Таск остановки сервера.</returns>
		public override Task ShutdownAsync(){
			// OnStop runs before the hosts are closed, in both graceful shutdown and Kill.
			OnStop();
			_server.Close();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Асинхронно закрыть сервер аварийно.
		/// </summary>
		/// <returns>Таск закрытия сервера.</returns>
		public override Task KillAsync(){
			OnStop();
			_server.Kill();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Освобождает ресурсы.
		/// </summary>
		public override void Dispose(){
			// The base class is disposed first, then the host manager.
			base.Dispose();
			_server.Dispose();
		}
	}
}

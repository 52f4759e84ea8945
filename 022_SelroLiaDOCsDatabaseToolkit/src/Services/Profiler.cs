/*
 * Contract pair for the "Profiler" RPC service: the client side and the server side of the same
 * operations. Each operation name in AttachedTo ties a client method to its server handler:
 * Register, Unregister, server statistics, network diagnostics and the upload and download speed
 * test. Client subclasses implement the async methods. The virtual synchronous variants block
 * through TaskSyncCall.Execute, which receives the async method as a delegate along with its
 * arguments. Server subclasses implement the handlers and are given a NotifyWriter for
 * request-completion notifications through SetupOnRequestComplete.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.NetworkDiagnostics;
using SelroLia.DOCs.Data.Profiler;
using SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.DatabaseToolkit.Services
{	
	/// <summary>
	/// Client proxy base; the sync/async methods sharing an AttachedTo name map to the same remote
	/// operation.
	/// </summary>
	public abstract class ProfilerClient : ServiceClient
	{
		/// <summary>
		/// Carries the same namespace, name, instance mode and transfer mode as
		/// ProfilerServer.Info, so the two sides describe one service.
		/// </summary>
		public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.DatabaseToolkit.Services", "Profiler", InstanceMode.Single, TransferMode.Buffered);

		protected ProfilerClient(ClientSettings settings)
			: base(settings)
		{
		}

		/// <summary>
		/// Blocks the caller until RegisterAsync completes and returns its result.
		/// </summary>
		[AttachedTo("Register")]
		public virtual RegisterResult Register(string login, string password, string sid, string host, ClientCallContext context = null)
		{
			return TaskSyncCall.Execute<string, string, string, string, ClientCallContext, RegisterResult>(RegisterAsync, login, password, sid, host, context);
		}
		
		[AttachedTo("Register")]
		public abstract ValueTask<RegisterResult> RegisterAsync(string login, string password, string sid, string host, ClientCallContext context = null);

		[AttachedTo("Unregister")]
		public virtual void Unregister(ClientCallContext context = null)
        {
            // Synchronous counterpart of UnregisterAsync; it returns nothing and blocks until that
            // call finishes.
            TaskSyncCall.Execute<ClientCallContext>(UnregisterAsync, context);
        }

        [AttachedTo("Unregister")]
        public abstract ValueTask UnregisterAsync(ClientCallContext context = null);

        [AttachedTo("GetServerStatistics")]
        public abstract ValueTask<ToolkitDatabaseInformation> GetServerStatisticsAsync(ClientCallContext context = null);

        [AttachedTo("GetDiagnosticsInfo")]
        public abstract ValueTask<DiagnosticsResult> GetDiagnosticsInfoAsync(DiagnosticsOptions options, ClientCallContext context = null);

        [AttachedTo("SpeedTestInitialize")]
        public abstract ValueTask SpeedTestInitializeAsync(int size, ClientCallContext context = null);

        [AttachedTo("DownloadTest")]
        public abstract ValueTask<byte[]> DownloadTestAsync(ClientCallContext context = null);

        [AttachedTo("UploadTest")]
        public abstract ValueTask UploadTestAsync(byte[] data, ClientCallContext context = null);

        /// <summary>
        /// Client-side request completion event; subclasses raise it through
        /// RaiseOnRequestComplete.
        /// </summary>
        public event EventHandler<RequestInfo> OnRequestComplete;
        
        protected void RaiseOnRequestComplete(RequestInfo data)
        {
            // The null-conditional call makes raising with no subscribers a no-op.
            OnRequestComplete?.Invoke(this, data);
        }
        
        [AttachedTo("GetServerStatistics")]
        public virtual ToolkitDatabaseInformation GetServerStatistics(ClientCallContext context = null)
        {
            return TaskSyncCall.Execute<ClientCallContext, ToolkitDatabaseInformation>(GetServerStatisticsAsync, context);
        }

        /// <summary>
        /// Выполняет сетевую диагностику
        /// </summary>
        [AttachedTo("GetDiagnosticsInfo")]
        public virtual DiagnosticsResult GetDiagnosticsInfo(DiagnosticsOptions options, ClientCallContext context = null)
        {
            return TaskSyncCall.Execute<DiagnosticsOptions, ClientCallContext, DiagnosticsResult>(GetDiagnosticsInfoAsync, options, context);
        }

        /// <summary>
        /// Initializes up/down speed test.
        /// </summary>
        [AttachedTo("SpeedTestInitialize")]
        public virtual void SpeedTestInitialize(int size, ClientCallContext context = null)
        {
            // The size passed here goes to SpeedTestInitializeAsync unchanged; DownloadTest and
            // UploadTest then carry the test data.
            TaskSyncCall.Execute<int, ClientCallContext>(SpeedTestInitializeAsync, size, context);
        }

        /// <summary>
        /// Downloads test data to client.
        /// </summary>
        [AttachedTo("DownloadTest")]
        public virtual byte[] DownloadTest(ClientCallContext context = null)
        {
            return TaskSyncCall.Execute<ClientCallContext, byte[]>(DownloadTestAsync, context);
        }

        /// <summary>
        /// Uploads test data from client.
        /// </summary>
        [AttachedTo("UploadTest")]
        public virtual void UploadTest(byte[] data, ClientCallContext context = null)
        {
            TaskSyncCall.Execute<byte[], ClientCallContext>(UploadTestAsync, data, context);
        }
    }

	/// <summary>
	/// Server base: each abstract handler receives a ServerCallContext instead of the client's
	/// optional ClientCallContext.
	/// </summary>
	public abstract class ProfilerServer : ServiceServer
	{
        public static ServiceInfo Info { get; } = new ServiceInfo("SelroLia.DOCs.DatabaseToolkit.Services", "Profiler", InstanceMode.Single, TransferMode.Buffered);

        [AttachedTo("Register")]
		public abstract ValueTask<RegisterResult> Register(string login, string password, string sid, string host, SelroLia.DOCs.RPC.Server.ServerCallContext context);

		[AttachedTo("Unregister")]
		public abstract ValueTask Unregister(SelroLia.DOCs.RPC.Server.ServerCallContext context);

		[AttachedTo("GetServerStatistics")]
        public abstract ValueTask<ToolkitDatabaseInformation> GetServerStatistics(SelroLia.DOCs.RPC.Server.ServerCallContext context);

        [AttachedTo("GetDiagnosticsInfo")]
        public abstract ValueTask<DiagnosticsResult> GetDiagnosticsInfo(DiagnosticsOptions options, SelroLia.DOCs.RPC.Server.ServerCallContext context);

        [AttachedTo("SpeedTestInitialize")]
        public abstract ValueTask SpeedTestInitialize(int size, SelroLia.DOCs.RPC.Server.ServerCallContext context);

        [AttachedTo("DownloadTest")]
        public abstract ValueTask<byte[]> DownloadTest(SelroLia.DOCs.RPC.Server.ServerCallContext context);

        [AttachedTo("UploadTest")]
        public abstract ValueTask UploadTest(byte[] data, SelroLia.DOCs.RPC.Server.ServerCallContext context);

        /// <summary>
        /// Hidden from designers and IntelliSense; it is the only way to assign OnRequestComplete,
        /// and a null writer throws ArgumentNullException.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetupOnRequestComplete(NotifyWriter<RequestInfo> notify)
        {
            OnRequestComplete = notify ?? throw new ArgumentNullException(nameof(notify));
        }

        /// <summary>
        /// Null until SetupOnRequestComplete has been called.
        /// </summary>
        public NotifyWriter<RequestInfo> OnRequestComplete { get; private set; }
	}
}

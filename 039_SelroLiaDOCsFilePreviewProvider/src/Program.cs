/*
 * Runs a helper process that hosts a file-preview RPC service over a named pipe for the parent
 * process that started it. Main reads the command line, opens the server connection and starts a
 * formless message loop. The first idle tick starts the main host and signals the parent. The CAD
 * and technology-exchange hosts start later, on first request, at addresses derived from the main
 * one. The process exits when the parent is gone or any host closes or faults, and the exit
 * handler then disposes the connection, the hosts and the watcher lock.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService;
using SelroLia.DOCs.Model.FilePreview.Settings;
using SelroLia.DOCs.Model.Notification;
using SelroLia.DOCs.Model.Plugins.Applications;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.PdmFramework.Login;
using Application = System.Windows.Forms.Application;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.FilePreview.Provider
{
    static class Program
    {
        /// <summary>
        /// Holds args[2] only when no assembly name was passed; otherwise it is empty.
        /// </summary>
        internal static string Type { get; private set; }
        
        internal static string AssemblyName { get; private set; }
        
        internal static string AssemblyPath { get; private set; }
        
        internal static string PreviewKey { get; set; }
        
        internal static ServerConnection Connection { get; private set; }

        private static readonly NvOptimusEnablementExporter exporter = new NvOptimusEnablementExporter();
        private const string MessageType = "FilePreview.Provider";

        /// <summary>
        /// Raw args[1] string; empty means the process runs without a parent to signal, and the
        /// pipe address then uses 0 instead of the process id.
        /// </summary>
        private static string _owner;
        private static string _address;
        private static ServerContainment _server;

        /// <summary>
        /// Once set, these addresses cache their hosts, so later calls return them without starting
        /// a second host.
        /// </summary>
        private static string _cadServiceAddress;
        private static ServerContainment _cadServer;
        private static string _cadMeasureServiceAddress;
        private static ServerContainment _technologyCadExchangeServer;

        private static EventWatcherLock _eventWatcherLock;
        private static ConnectionParameters _connectionParameters;

        [STAThread]
        static void Main(string[] args)
        {
            bool showException = false;

            try
            {
                // Parsed before anything else can throw, so the catch block knows how to report;
                // e.g. args[9] = "True" enables it. With ten or fewer arguments it stays false.
                showException = args.Length > 9 && bool.TryParse(args[9], out var sec) && sec;

                ProductConfiguration.SetCurrentThreadCulture();

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // args[0] must be a numeric process id of a running process; otherwise Convert or
                // GetProcessById throws and the error reaches the catch below. Fewer than five
                // arguments also end there.
                var owner = Process.GetProcessById(Convert.ToInt32(args[0]));
                LogWriterLight.Instance.Register(owner);

                Application.ApplicationExit += Application_ApplicationExit;

                _owner = args[1];
                var type = args[2];

                _connectionParameters = ConnectionParameters.Deserialize(args[4]);
                _connectionParameters.UseSessionLog = false; // не даём серверу собирать логи

                // Arguments 5 to 8 are optional and default to empty or null.
                var assemblyName = args.Length > 5 ? args[5] : string.Empty;
                var assemblyPath = args.Length > 6 ? args[6] : string.Empty;
                
                if (!string.IsNullOrEmpty(assemblyPath))
                    assemblyPath = assemblyPath.Trim(); //ContextManager в своей работе может добавлять кавычки к пути

                // настройки для cоединения с вебсервером (WebDOCs)
                var webConnectionSettings = args.Length > 7 ? args[7] : null;
                var webSettings = webConnectionSettings != null ? WebConnectionSettings.Deserialize(webConnectionSettings) : null;
                PreviewKey = args.Length > 8 ? args[8] : string.Empty;

                // A web connection is built only when args[7] was supplied; otherwise a direct
                // connection is opened.
                Connection = webSettings != null ? webSettings.CreateConnection(_connectionParameters) : ServerConnection.Open(_connectionParameters);

                if (LoginGateway.ExistsPdmFrameworkLibrary())
                {
                    LoginGateway.SetObjectPreviewConnection(Connection);
                    if (showException)
                        LoginGateway.EnableWindowlessMode(true);
                }

                // Applications are loaded only for a client configuration.
                if (Connection.CurrentConfiguration.AsClientConfiguration != null)
                    new ApplicationsManager(ServerGateway.Connection).LoadApplications(null, new Guid[]
                    {
                            new Guid("EBF54D04-F8BD-4FC1-8CC8-DE46965A44C0"),
                            new Guid("ddea7b3e-ffd9-401e-9eec-28fa574f56b4"),
                            new Guid("a2572088-cdec-481f-9c2f-ccde12e8268c"),
                            new Guid("BBCF03F3-2EF1-4CB8-8F5E-A2490AE715C8"),
                            new Guid("A8F4B29A-1BC5-4D3E-9766-3959CE8EFDFD"),
                    });

                var macrosRef = Connection.ReferenceCatalog.Find(SystemParameterGroups.Macros);

                // The lock is kept in a field so the exit handler can dispose it. Without a macros
                // reference, nothing is watched.
                if (macrosRef != null)
                    _eventWatcherLock = Connection.EventWatcher.WatchReferenceChanged(macrosRef, (ISynchronizeInvoke)null, OnStaticReferenceChanged);

                // For example, with assemblyName "X.dll", Type is empty; with no assembly name,
                // Type is args[2].
                Type = string.IsNullOrEmpty(assemblyName) ? type : string.Empty;
                AssemblyName = assemblyName;
                AssemblyPath = assemblyPath;
                
                // Watches the parent on a pool thread so the UI thread stays free for the message
                // loop.
                ThreadPool.QueueUserWorkItem(WaitMainProcess, owner);

                // Run without a form keeps the loop alive until Application.Exit. The host is
                // started from the first Idle, so it is created on the UI thread after the loop is
                // running.
                Application.Idle += Application_Idle;
                Application.Run();
            }
            catch (Exception x)
            {
                LogWriterLight.Instance.WriteToLogFile(x, MessageType, null);
                if (showException)
                {
                    // FailFast ends the process at once, so the rethrow below runs only for other
                    // exception types.
                    if (x is FileNotFoundException fnf)
                        Environment.FailFast(string.Format(Strings.Messages.FileNotFoundMessageText, fnf.FileName), x);
                    
                    throw;
                }
                
                // Without the flag, the error is only shown and Main returns, which ends the
                // process.
                MessageBox.Show(x.Message);
            }
        }
        
        private static void Application_Idle(object sender, EventArgs e)
        {
            // Unsubscribed first so the host is created only once, even though Idle fires
            // repeatedly.
            Application.Idle -= Application_Idle;

            // Called on the UI thread before the host exists, so it is in place before any client
            // call arrives.
            FilePreviewServerImpl.InitializeMainThreadSyncControl();
            InitializeServiceHost(_connectionParameters.Communication, _connectionParameters.DataSerializer);
        }

        private static void OnStaticReferenceChanged(int referenceId, int objectId, int clientView)
        {
            // An unknown reference id throws; nothing refreshes in that case.
            var referenceInfo = Connection.ReferenceCatalog.Find(referenceId);
            if (referenceInfo == null)
                throw new InvalidOperationException($"Reference {referenceId} not found");

            referenceInfo.RefreshStaticReference();
        }

        /// <summary>
        /// Handlers are detached before each shutdown, so a host closing here does not call
        /// Application.Exit again. Any exception stops the remaining teardown steps silently.
        /// </summary>
        private static async void Application_ApplicationExit(object sender, EventArgs e)
        {
            try
            {
                Connection?.Dispose();
                Connection = null;

                var server = _server;
                if (server != null)
                {
                    _server = null;
                    server.Closed -= HostClosed;
                    server.Faulted -= HostClosed;

                    await server.ShutdownAsync();
                    server.Dispose();
                }

                var cadServer = _cadServer;
                if (cadServer != null)
                {
                    _cadServer = null;
                    cadServer.Closed -= HostClosed;
                    cadServer.Faulted -= HostClosed;

                    await cadServer.ShutdownAsync();
                    cadServer.Dispose();
                }

                var technologyCadExchangeServer = _technologyCadExchangeServer;
                if (technologyCadExchangeServer != null)
                {
                    _technologyCadExchangeServer = null;
                    technologyCadExchangeServer.Closed -= HostClosed;
                    technologyCadExchangeServer.Faulted -= HostClosed;

                    await technologyCadExchangeServer.ShutdownAsync();
                    technologyCadExchangeServer.Dispose();
                }

                FilePreviewServerImpl.Instance?.Dispose();
                
                _eventWatcherLock?.Dispose();
                _eventWatcherLock = null;
            }
            catch
            {
                // ignored
            }
        }

        private static void InitializeServiceHost(CommunicationMode communication, DataSerializerAlgorithm dataSerializer)
        {
            // E.g. with an owner and process id 4312, the address is "FilePreview4312"; without an
            // owner, it is "FilePreview0".
            var id = string.IsNullOrEmpty(_owner) ? 0 : CurrentOperatingSystem.GetProcessId();
            _address = $"FilePreview{id}";

            // On a web server, Http replaces the requested mode.
            communication = ServerConnection.IsWebServer ? CommunicationMode.Http : communication;
            _server = ServerSettings.NamedPipe(typeof(FilePreviewServerImpl), _address, communication, dataSerializer).Run();
            _server.Closed += HostClosed;
            _server.Faulted += HostClosed;

            // The parent opens this handle and waits on it, so the event is set only after the
            // host runs; signalling earlier would let the parent connect to a pipe that is not
            // listening yet.
            // Mono keeps named events inside one process: elsewhere than on Windows the parent
            // cannot see this one, and its first call waits for the pipe instead.
            if (!string.IsNullOrEmpty(_owner) && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Сигналим параенту что мы проинициализировались и он может начинать использовать службу
                using (var ewh = EventWaitHandle.OpenExisting("SelroLiaDOCsFilePreview_" + _owner))
                    ewh.Set();
            }
        }
        
        /// <summary>
        /// Returns empty if the main host has not started or no type deriving from CADServer is
        /// found in the command-line assembly. Otherwise it starts a host at e.g.
        /// "FilePreview4312_Cad". Later calls return that address even if they pass a different
        /// mode or serializer.
        /// </summary>
        internal static string GetCadServiceAddress(CommunicationMode communication, DataSerializerAlgorithm dataSerializer)
        {
            if (!string.IsNullOrEmpty(_cadServiceAddress))
                return _cadServiceAddress;

            if (string.IsNullOrEmpty(_address))
                return string.Empty;

            var type = FilePreviewLoaderManager.GetTypeByServiceBase(AssemblyPath, AssemblyName, typeof(CADServer).FullName);
            if (type == null)
                return string.Empty;

            _cadServiceAddress = _address + "_Cad";
            _cadServer = ServerSettings.NamedPipe(type, _cadServiceAddress, communication, dataSerializer).Run();
            _cadServer.Closed += HostClosed;
            _cadServer.Faulted += HostClosed;

            return _cadServiceAddress;
        }

        /// <summary>
        /// Same scheme as the CAD host, but the assembly comes from the caller, e.g.
        /// "FilePreview4312_TechnologyCadExchangeService". Once cached, later calls with other
        /// assembly arguments still get the first host.
        /// </summary>
        internal static string GetTechnologyCadExchangeServiceAddress(CommunicationMode communication, DataSerializerAlgorithm dataSerializer,
            string assemblyPath, string assemblyName)
        {
            if (!string.IsNullOrEmpty(_cadMeasureServiceAddress))
                return _cadMeasureServiceAddress;

            if (string.IsNullOrEmpty(_address))
                return string.Empty;

            var type = FilePreviewLoaderManager.GetTypeByServiceBase(assemblyPath, assemblyName, typeof(TechnologyCadExchangeServiceServer).FullName);
            if (type == null)
                return string.Empty;

            _cadMeasureServiceAddress = _address + "_TechnologyCadExchangeService";
            _technologyCadExchangeServer = ServerSettings.NamedPipe(type, _cadMeasureServiceAddress, communication, dataSerializer).Run();
            _technologyCadExchangeServer.Closed += HostClosed;
            _technologyCadExchangeServer.Faulted += HostClosed;

            return _cadMeasureServiceAddress;
        }

        /// <summary>
        /// A close or fault of any of the three hosts ends the whole process through
        /// ApplicationExit.
        /// </summary>
        private static void HostClosed(object sender, EventArgs e)
        {
            Application.Exit();
        }

        private static void WaitMainProcess(object state)
        {
            try
            {
                // Sets the culture on this thread too, so it matches the UI thread.
                ProductConfiguration.SetCurrentThreadCulture();

                // Mono's WaitForExit returns at once for a process this one did not start, so the
                // parent is watched by polling.
                var owner = (Process)state;
                while (!owner.HasExited)
                    Thread.Sleep(1000);
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                // Runs even if polling throws, so losing track of the parent also ends this
                // process.
                Application.Exit();
            }
        }
    }
}

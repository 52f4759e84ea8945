/*
 * Runs the event service as a single hosted instance that connects to the local application server
 * and then starts four worker services. The constructor reads the retry settings and builds the
 * services, and it stores itself in a static field that the static forwarders use. Start hooks the
 * global exception handlers, opens the RPC hosts, and connects with retries. It then loads the
 * system and user applications and starts the workers. Stop sets a flag that makes any pending
 * Connect loop give up, then shuts everything down. A small ServerTaskManager subclass exposes
 * base members to this assembly.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Plugins.Applications;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.Server.Common.Hosting;

using NLog;

using ServerTask = SelroLia.DOCs.Model.Notification.ServerTasks.ServerTask;
using SelroLia.DOCs.Model.Notification.ServerTasks;
using SelroLia.DOCs.Data;
using System.Threading.Tasks.Sources;
using System.Net.Security;
using SelroLia.DOCs.EventServiceConfig;
using SelroLia.DOCs.Common.Extensions.Framework;

namespace SelroLia.DOCs.EventService
   {
   #region EventServerService
   internal class EventServerService : IServiceImplementation, IDisposable
      {
      // Log is in internal scope in order to test
      internal static readonly global::NLog.Logger NLog = NLogHelper.Log;

      /// <summary>
      /// Singleton used by the static members below; it is set in the constructor and never
      /// cleared, so a second construction in the same process always throws.
      /// </summary>
      static EventServerService _instance;

      internal EventServerService(string serviceName)
         {
         // The culture is set again in Start and Stop, because those can run on threads other than
         // the one that constructed the service.
         ProductConfiguration.SetCurrentThreadCulture();

         if (_instance != null)
            throw new InvalidOperationException("Only one instance of EventServerService is allowed");

         // The instance is stored before the services are created, so static calls they make
         // during construction can already reach it.
         _instance = this;
         // This local configuration only supplies TaskThreadCount; the _config field that Config,
         // UseTransactions and Connect read is loaded separately in Start.
         EventServiceConfiguration config = new EventServiceConfiguration();
         config.Load();
         ConfigurationManagerHelper configuration = new ConfigurationManagerHelper();
         bool loggingSeverTasks = configuration.GetBoolSetting("LoggingServerTasks", false);
         bool loggingProcessTasks = configuration.GetBoolSetting("LoggingProcessTasks", false);

         // With defaults this is 5 attempts in 1 cycle. Each value falls back to its default if
         // the setting is absent.
         _connectionAtempts = configuration.GetInt32Setting("ConnectionAtempts", 5);
         _connectionAtemptsCycles = configuration.GetInt32Setting("ConnectionAtemptsCycles", 1);
         string connectionWaitTimeString = configuration.GetStringSetting("ConnectionWaitTime");
         string connectionFirstAttemptTimeString = configuration.GetStringSetting("ConnectionFirstAttemptTime");
         string connectionCycleWaitTimeString = configuration.GetStringSetting("ConnectionCycleWaitTime");

         // A setting that is missing or does not parse as a TimeSpan (for example "00:00:30")
         // falls back to 50 s between failed attempts, 7 s before the first attempt and 12 s
         // between cycles.
         if(!TimeSpan.TryParse(connectionWaitTimeString, out _connectionWaitTime))
            _connectionWaitTime = TimeSpan.FromMilliseconds(50_000);

         if (!TimeSpan.TryParse(connectionFirstAttemptTimeString, out _connectionFirstAttemptTime))
            _connectionFirstAttemptTime = TimeSpan.FromMilliseconds(7_000);

         if (!TimeSpan.TryParse(connectionCycleWaitTimeString, out _connectionCycleWaitTime))
            _connectionCycleWaitTime = TimeSpan.FromMilliseconds(12_000);

         _serviceName = serviceName;
         _projectTasksService = new ProjectTasksService(this);
         _serverTaskService = new ServerTaskService(this, config.TaskThreadCount, loggingSeverTasks, loggingProcessTasks);
         _serverEventHandlerService = new ServerEventHandlerService(this);
         _projectManagementService = new ProjectManagementService(this);
         }

      public static EventServiceConfiguration Config => _instance._config;

      public void Start()
         {
         try
            {
            ProductConfiguration.SetCurrentThreadCulture();

            // The handlers are attached before anything else, so a failure during the rest of
            // startup is still logged.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
            _config.Load();

            NLog.Info("Logs directory: \"{0}\"", NLogHelper.ServerLogsFolder);
            NLog.Info("ModelSettings.InitializeClientAppSettings");
            DataFormatterSettings.InitializeClientAppSettings(Assembly.GetExecutingAssembly());

            // The hosts are kept in _server so that Stop can shut them down and Dispose can
            // release them.
            _server = EventServiceHostsInitializer.InitializeServiceHosts();

            NLog.Info("Connect to application server...");

            // The connection must exist before the steps below, because the macro cleanup and both
            // application loads use _serverConnection. Connect(true) waits and retries before it
            // gives up.
            if (!Connect(true))
               throw new ApplicationException("Connect");

            NLog.Info("Connected");
            NLog.Info("Clear macros folder");
            CodeMacro.DeleteAssembliesFromMacroFolder(_serverConnection, false);
            NLog.Info("Load system applications...");
            // System applications are loaded by fixed Guid with no error callback, before any user
            // applications.
            new ApplicationsManager(_serverConnection).LoadApplications(null, new Guid[]
               {
                new Guid("EBF54D04-F8BD-4FC1-8CC8-DE46965A44C0"),//SynchronizationApplication
				new Guid("ddea7b3e-ffd9-401e-9eec-28fa574f56b4"),//LocalizationApplication
			    new Guid("a2572088-cdec-481f-9c2f-ccde12e8268c"),//VersionControlApplication
				new Guid("BBCF03F3-2EF1-4CB8-8F5E-A2490AE715C8"),//SendEMailApplication
				new Guid("A8F4B29A-1BC5-4D3E-9766-3959CE8EFDFD") //ArchiveExchangeApplication
               }
            );
            NLog.Info("System applications loaded");
            // Failures here are logged and swallowed inside LoadUserApplications, so a faulty user
            // application does not stop startup.
            LoadUserApplications(_serverConnection);

            NLog.Info("Start project tasks service");
            _projectTasksService.Start();
            NLog.Info("Start server tasks service");
            _serverTaskService.Start();
            NLog.Info("Start server event handler service");
            _serverEventHandlerService.Start();
            NLog.Info("Start project management service");
            _projectManagementService.Start();

            // The message names the service as \\MACHINE\'serviceName'.
            NLog.Info(String.Format(Properties.Resources.EventServerStarted, @"\\" + Environment.MachineName + @"\'" + _serviceName + @"'"));
            }
         catch (Exception ex)
            {
            NLog.Info(ex, ex.Message);

            // Every startup failure, including a failed connection, reaches the host as an
            // EventServiceException whose message carries the original one.
            throw new EventServiceException(
               string.Format(Properties.Resources.ServiceInitializationError + ex.Message)
               );
            }
         }

      public void Stop()
         {
         try
            {
            ProductConfiguration.SetCurrentThreadCulture();

            // This is set first so that a Connect call still looping in another thread returns
            // false at its next check instead of retrying.
            _stopped = true;
            _projectTasksService.Stop();
            _serverTaskService.Stop();
            _serverEventHandlerService.Stop();
            _projectManagementService.Stop();

            // Shutdown blocks until the hosts have finished stopping, and only then does the
            // gateway disconnect.
            _server.ShutdownAsync().Wait();
            ServerGateway.Disconnect();

            NLog.Info(@"'" + _serviceName + @"' : " + Properties.Resources.EventServerStoped);
            }

         catch (Exception ex)
            {
            string message = Properties.Resources.ServiceStopError + @" " + ex.Message;

            NLog.Info(ex, message);

            // The exception is logged and then rethrown with the resource prefix, so the host sees
            // a single exception type for stop failures.
            throw new EventServiceException(message);
            }
         }

      public string GetConsoleTitle()
         {
         // For example, with setup instance "A" the result is "EventService [A] " followed by the
         // framework info and a console hint. The bracket is omitted when the instance name is
         // blank.
         string consoleTitle = "EventService";

         string setupInstanceName = ProductConfiguration.GetSetupInstanceName();
         if (!string.IsNullOrWhiteSpace(setupInstanceName))
            {
            consoleTitle = consoleTitle + " [" + setupInstanceName + "]";
            }

         return consoleTitle + " " + FrameworkInfoManager.GetInfo() + " | Нажмите Ctrl+L для очистки окна";
         }

      /// <summary>
      /// Ждем запуска сервера, если подключиться с первой попытки не удалось.
      /// </summary>
      private void WaitBeforeConnect(string server, TimeSpan waitTime)
         {
         // Discovery runs in the background with a timeout 2 s shorter than the wait. If the
         // server is found, it signals _connectEvent so the WaitOne below returns early. Otherwise
         // the full waitTime elapses.
         new Action(() =>
         {
            if (ServerDiscovery.Find(server, true, waitTime.Subtract(TimeSpan.FromSeconds(2))).ServerFinded)
               _connectEvent.Set();
         }).StartOnDefaultScheduler();

         NLog.Info("    wait {0} seconds...", waitTime.TotalSeconds);
         // _connectEvent is an AutoResetEvent, so a Set that arrives after this wait timed out
         // stays pending, and the next wait returns at once.
         _connectEvent.WaitOne(waitTime);
         }

      /// <summary>
      /// Returns true when the gateway is already connected or a connection opened. Returns false
      /// when the service is stopping or the attempts run out. With wait false, the first failure
      /// that is not a cancellation ends the call.
      /// </summary>
      public bool Connect(bool wait = false)
         {
         if (_config == null)
            throw new InvalidOperationException("configuration not found");

         // The lock serializes concurrent callers, so only one of them opens a connection and the
         // rest see IsConnected.
         lock (_config)
            {
            if (ServerGateway.IsConnected)
               return true;

            // The server is always reached on the loopback address at the configured port.
            string server = $"{Networks.GetLoopbackIPAddress()}:{Config.ServerPort}";

            if (_stopped)
               return false;
            // Only waiting callers, such as startup, pause before the first attempt so that a
            // server that is still starting has time to come up.
            if (wait)
               WaitBeforeConnect(server, _connectionFirstAttemptTime);

            bool connected = false;

            // With the defaults (5 attempts, 1 cycle, 7 s and 50 s), a waiting call pauses 7 s and
            // then makes up to 5 attempts with a 50 s wait after each of the first four failures.
            // The fifth failure returns false.
            for (int c = 0; c < _connectionAtemptsCycles; c++)
               {
               for (int i = 0; i < _connectionAtempts; i++)
                  {
                  if (_stopped)
                     return false;

                  NLog.Info("    Attempt #{0}", i + 1);

                  Task<ServerConnection> connectTask = null;
                  var tokenSource = new CancellationTokenSource();

                  try
                     {
                     NLog.Info("    Open connection...");

                     // The call blocks on the asynchronous open, so the lock is held for the whole
                     // attempt.
                     connectTask = ServerConnection.OpenAsync("$System", new MD5HashString(ServerExchangeToken.Get(), false), server, null, null, tokenSource.Token);
                     _serverConnection = connectTask.GetAwaiter().GetResult();
                     NLog.Info("    Connected");

                     connected = true;
                     break;
                     }

                  catch (OperationCanceledException)
                     {
                     // A cancelled open moves straight to the next attempt without any wait.
                     continue;
                     }
                  catch (Exception exc)
                     {
                     try
                        {
                        if (connectTask != null && connectTask.Exception == null)
                           {
                           tokenSource.Cancel(false);
                           connectTask.RunSynchronously();
                           }
                        }
                     catch (OperationCanceledException)
                        {
                        }

                     // A caller that does not wait gets no retries; any connection object left
                     // from earlier is closed and disposed before returning.
                     if (!wait)
                        {
                        _serverConnection?.Close();
                        _serverConnection?.Dispose();
                        return false;
                        }

                     // Only the final attempt of the final cycle logs the error; earlier failures
                     // just wait and retry.
                     if (c == _connectionAtemptsCycles - 1 && i == _connectionAtempts - 1)
                        {
                        NLog.Error(exc, exc.Message);
                        return false;
                        }

                     WaitBeforeConnect(server, _connectionWaitTime);
                     }
                  finally
                     {
                     tokenSource?.Close();
                     }
                  }
               // A success breaks only the inner loop, so this flag also ends the outer one.
               if (connected)
                  break;

               // The cycle wait follows the last attempt of a cycle that is not the final cycle;
               // the final cycle returns from inside the loop instead.
               if (wait)
                  {
                  NLog.Info($"    waiting next cycle...");
                  WaitBeforeConnect(server, _connectionCycleWaitTime);
                  }
               }

            // The mail error handler and the working folder are set up on each newly opened
            // connection.
            if(_serverConnection.IsConnected)
               {
               _serverConnection.Mail.DOCsAccount.SendEMailError +=
                  (s, e) =>
                  {
                     NLog.Error(e.Error, e.Error.Message);
                  };

               if (!String.IsNullOrEmpty(_config.SystemWorkingFolderPath))
                  {
                  try
                     {
                     _serverConnection.SetWorkingFolder(_config.SystemWorkingFolderPath);
                     }
                  catch (DirectoryNotFoundException ex)
                     {
                     NLog.Info(ex, ex.Message);
                     // If the configured folder does not exist, the server's default system
                     // working folder is used instead.
                     _serverConnection.SetWorkingFolder(_serverConnection.GetDefaultSystemWorkingFolderPath());
                     }
                  }
               }

            return true;
            }
         }

      /// <summary>
      /// This and the static methods below forward to the singleton, so they are only valid after
      /// the constructor has run.
      /// </summary>
      public static bool UseTransactions => _instance._config.UseTransactions;

      public static void NotifyTaskChanged(Data.ServerTask data)
         {
         _instance._serverTaskService.NotifyTaskChanged(data);
         }

      public static void NotifyTaskDeleted(int[] ids)
         {
         _instance._serverTaskService.NotifyTaskDeleted(ids);
         }

      static internal void UpdateServerEventHandlers()
         {
         _instance._serverEventHandlerService.UpdateServerEventHandlers();
         }

      static internal void OnServerEventRaised()
         {
         _instance._serverEventHandlerService.OnServerEventRaised();
         }

      static internal void UpdateProjectManagementTaskQueue()
         {
         _instance._projectManagementService.UpdateProjectManagementTaskQueue();
         }

      /// <summary>
      /// The configuration is loaded in Start, and it is also the object Connect locks on.
      /// </summary>
      private readonly EventServiceConfiguration _config = new EventServiceConfiguration();
      SelroLia.DOCs.RPC.Server.ServerContainment _server;
      bool _stopped;
      private readonly ProjectTasksService _projectTasksService;
      private readonly ServerTaskService _serverTaskService;
      private readonly ServerEventHandlerService _serverEventHandlerService;
      private readonly ProjectManagementService _projectManagementService;
      private Model.ServerConnection _serverConnection;
      private readonly string _serviceName;
      /// <summary>
      /// This event is shared by the discovery task, which sets it, and WaitBeforeConnect, which
      /// waits on it.
      /// </summary>
      private readonly AutoResetEvent _connectEvent = new AutoResetEvent(false);
      private int _connectionAtempts;
      private int _connectionAtemptsCycles;
      private TimeSpan _connectionWaitTime;
      private TimeSpan _connectionCycleWaitTime;
      private TimeSpan _connectionFirstAttemptTime;

      private static void LoadUserApplications(Model.ServerConnection connection)
         {
         try
            {

            NLog.Info("Load user applications...");

            ApplicationsManager applicationManager = new ApplicationsManager(connection);

            // Only stored CommonApplications marked EventServiceApplication are considered, and of
            // those, applications that reference UI assemblies are dropped.
            List<Application> applications = GetModelApplications(applicationManager.GetStoredApplications().Where(app => app is CommonApplication { EventServiceApplication: true }));

            if (applications.Count > 0)
               {
               // Each application that fails to load is logged through the callback, while the
               // others still load.
               applicationManager.LoadApplications(
                  e =>
                  {
                     NLog.Error(e, e.Message);
                  },
               applications.Select(sa => sa.Guid)
               );
               }

            NLog.Info("User applications loaded");
            }
         catch (Exception ex)
            {
            NLog.Error(ex, ex.Message);
            }
         }

      private void OnUnhandledException(object sender, UnhandledExceptionEventArgs args)
         {
         NLog.Error(args.ExceptionObject as Exception, "UnhandledException");
         }

      private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs args)
         {
         NLog.Error(args.Exception, "UnobservedTaskException");
         // Marking the exception observed keeps the runtime's unobserved-exception policy from
         // escalating it after it has been logged.
         args.SetObserved();
         }

      /// <summary>
      /// The null checks matter for _server, which stays null if Start failed before the hosts were
      /// initialized.
      /// </summary>
      public void Dispose()
         {
         _projectTasksService?.Dispose();
         _serverTaskService?.Dispose();
         _serverEventHandlerService?.Dispose();
         _projectManagementService?.Dispose();
         _server?.Dispose();
         }

      private static List<Application> GetModelApplications(IEnumerable<Application> applications)
         {
         // An empty or null sequence returns an empty list without creating the checking domain.
         if (applications.IsNullOrEmpty())
            return new List<Application>();

         // The checking domain uses this executable's directory and configuration file, so it
         // resolves the same assemblies as the service.
         AppDomainSetup domainSetup = new AppDomainSetup
            {
            ApplicationBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
            ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
         AppDomain checkerDomain = AppDomain.CreateDomain("ApplicationChecker", AppDomain.CurrentDomain.Evidence, domainSetup);
         Type checkerType = typeof(ApplicationChecker);
         // The checker lives in the other domain, so its calls cross the domain boundary.
         // Assemblies it loads stay in that domain and are released when the domain is unloaded.
         ApplicationChecker checker = (ApplicationChecker)checkerDomain.CreateInstanceAndUnwrap(checkerType.Assembly.FullName, checkerType.FullName);

         List<Application> result = new List<Application>();
         foreach (Application application in applications)
            {
            UiAssembliesCheckResult checkResult = checker.HasUiAssemblies(application.Name, application.AssemblyPath);
            // An application with UI assemblies is skipped, and the checker's AddInfo text is
            // logged as a warning.
            if (checkResult.HasUiAssemblies == false)
               result.Add(application);
            else
               NLog.Warn(checkResult.AddInfo);
            }

         try
            {
            // An unload failure is only logged, and the filtered list is still returned.
            AppDomain.Unload(checkerDomain);
            }
         catch (AppDomainUnloadedException ex)
            {
            NLog.Error(ex, ex.Message);
            }

         return result;
         }
      }
   #endregion

   #region EventServiceServerTaskManager
   /// <summary>
   /// Exposes ServerTaskManager's instance creation and its static SetIsDeleted and Update to code
   /// in this assembly through internal wrappers.
   /// </summary>
   internal sealed class EventServiceServerTaskManager : ServerTaskManager
      {
      internal EventServiceServerTaskManager(Model.ServerConnection connection)
         : base(connection)
         {
         }

      internal ServerTask GetTask(Data.ServerTask data)
         {
         return CreateInstanceOfServerTask(data);
         }

      internal static void SetIsDeleted(ServerTask task)
         {
         ServerTaskManager.SetIsDeleted(task);
         }

      internal static void Update(ServerTask task, ServerTask actualTask)
         {
         ServerTaskManager.Update(task, actualTask);
         }
      }
   #endregion
   }

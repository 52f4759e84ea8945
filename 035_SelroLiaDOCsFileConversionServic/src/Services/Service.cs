/*
 * Hosts the file conversion service. Start opens a server connection from the config and loads the
 * service instance record. It then builds the worker manager, reference factory and
 * FileConversionHandler, and subscribes to changes in the conversion task queue and in the
 * instance record. Each change event makes the handler repeat work for the changed object and
 * restarts the optional one-shot timer. That timer calls RetryIfInactive and rearms itself under a
 * lock it shares with ResetTimer. Stop and Dispose both end in Close, which detaches the
 * connection events, closes the connection and disposes the watchers and the handler.
 */
using System;
using System.Timers;
using NLog;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.FileConversionService.Properties;
using SelroLia.DOCs.FileConversionService.Services.ConversionModules;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Notification;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.Server.Common.Hosting;

namespace SelroLia.DOCs.FileConversionService.Services
{
    using Resources = SelroLia.DOCs.FileConversionService.Properties.Resources;
    internal class Service : IServiceImplementation, IDisposable
    {
        /// <summary>
        /// Makes timer checks and ResetTimer exclusive, so the timer cannot be restarted while a
        /// check is running.
        /// </summary>
        private readonly object _lock = new object();
        private EventWatcherLock _watcherLock;
        private EventWatcherLock _serviceInstanceReferenceWatcherLock;
        private ServerConnection _serverConnection;
        private bool _disposed;
        private readonly ServiceConfig _serviceConfig;
        private readonly Logger _logger;
        private FileConversionHandler _fileConversionHandler;

        /// <summary>
        /// Loaded in Start. Its Id filters the instance change events, and its ClientSelroLiaDOCs
        /// value is passed to the worker manager.
        /// </summary>
        private SelroLia.DOCs.References.instanceConversionServices.InstanceConversionServiceReferenceObject _serviceInstanceObject;

        /// <summary>
        /// Created only when TimerIntervalSeconds is positive; otherwise it stays null and the null
        /// checks skip every timer call.
        /// </summary>
        private Timer _timer;

        #region ctor

        public Service(ServiceConfig serviceConfig)
        {
            _serviceConfig = serviceConfig;
            _logger = NLogHelper.Log;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Throws after Dispose. Any failure while connecting or loading the instance record is
        /// logged and rethrown, so nothing after that point gets built.
        /// </summary>
        public void Start()
        {
            if (_disposed)
                throw new InvalidOperationException("Disposed");

            _logger.Info("Logs directory: \"{0}\"", NLogHelper.ServerLogsFolder);

            ConversionWorkerManager conversionWorkerManager;
            ReferenceFactory referenceFactory;

            try
            {
                _serverConnection = OpenConnection(_serviceConfig);

                // OpenConnection returns null when the config check fails, and that check has
                // already logged the reason.
                if (_serverConnection == null)
                {
                    throw new InvalidOperationException(Resources.ServerConnectionIsNotValid);
                }

                _serviceInstanceObject = ConversionServiceInstanceObjecelreRio.Create(_serverConnection, _serviceConfig.ServiceInstanceName);
            }
            catch (Exception exception)
            {
                _logger.Error(ExceptionHelper.ExceptionToString(exception));
                throw;
            }

            // A null client value is replaced by an empty string before it reaches the worker
            // manager.
            conversionWorkerManager = new ConversionWorkerManager(_serviceInstanceObject.ClientSelroLiaDOCs ?? string.Empty, _logger, _serverConnection, _serviceConfig.IdleTimeoutMinutes);

            referenceFactory = new ReferenceFactory(_serverConnection);

            _fileConversionHandler = new FileConversionHandler(referenceFactory, conversionWorkerManager, _serviceInstanceObject, _logger, _serviceConfig.ConversionTasksPortionSize);

            // The watchers are registered only after the handler exists, because their callbacks
            // throw while _fileConversionHandler is null.
            _watcherLock = _serverConnection.EventWatcher.WatchReferenceChanged(referenceFactory.ConversionTaskQueueReference, null, ProcessReferenceChanged);
            _serviceInstanceReferenceWatcherLock = _serverConnection.EventWatcher.WatchReferenceChanged(_serviceInstanceObject.Reference, null, ServiceInstanceReferenceChanged);

            _serverConnection.ConnectionLost += ConnectionLost;
            _serverConnection.ConnectionRestored += ConnectionRestored;

            _logger.Info("Service started");

            // The first run starts after the subscriptions, so changes that arrive while it runs
            // still reach the handler through Repeat.
            _fileConversionHandler.Run();

            if (_serviceConfig.TimerIntervalSeconds > 0)
            {
                // The interval is converted to milliseconds; for example, 30 seconds gives 30000.
                _timer = new Timer(_serviceConfig.TimerIntervalSeconds * 1000);
                _timer.Elapsed += CheckConversionTasks;
                // With AutoReset off the timer fires once. CheckConversionTasks restarts it after
                // each check, so checks never overlap and each begins a full interval after the
                // previous one ends.
                _timer.AutoReset = false;
                _timer.Start();
            }
        }

        private void CheckConversionTasks(object sender, ElapsedEventArgs e)
        {
            lock (_lock)
            {
                // Once the handler is disposed, this returns without restarting the timer, so the
                // periodic checks stop.
                if (_fileConversionHandler?.IsDisposed == true)
                    return;

                try
                {
                    _fileConversionHandler?.RetryIfInactive();
                }
                catch (Exception exception)
                {
                    // The exception is logged and not rethrown, so the timer below is still
                    // rearmed.
                    _logger.Error(exception);
                }

                _timer?.Start();
            }
        }

        /// <summary>
        /// Stop followed by Start restarts the countdown, so each change event pushes the next
        /// inactivity check back by a full interval.
        /// </summary>
        private void ResetTimer()
        {
            lock (_lock)
            {
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer.Start();
                }
            }
        }

        private void ConnectionRestored(object sender, EventArgs e)
        {
            _logger.Warn("Connection restored");
        }

        private void ConnectionLost(object sender, ConnectionLostEventArgs e)
        {
            // Restore is set on every loss, and ConnectionRestored only logs the result.
            e.Restore = true;
            _logger.Warn("Connection was lost");
        }

        private void ProcessReferenceChanged(int referenceId, int objectId, int clientView)
        {
            if (_fileConversionHandler == null)
                throw new InvalidOperationException("_fileConversionHandler is null");

            _fileConversionHandler.Repeat(objectId);

            ResetTimer();
        }

        private void ServiceInstanceReferenceChanged(int referenceId, int objectId, int clientView)
        {
            // Events for other instance records are ignored; only this service's own record
            // triggers a repeat.
            if (_serviceInstanceObject == null || objectId != _serviceInstanceObject.Id)
                return;

            if (_fileConversionHandler == null)
                throw new InvalidOperationException("_fileConversionHandler is null");

            // The instance Id goes through the same Repeat path as queue item ids.
            _fileConversionHandler.Repeat(objectId);

            ResetTimer();
        }

        #region private methods

        private ServerConnection OpenConnection(ServiceConfig serviceConfig)
        {
            if (!CheckServiceConfig(serviceConfig))
                return null;

            _logger.Info($"Connecting to the server: '{_serviceConfig.Server}'. User: '{_serviceConfig.User}'");

            // A missing or empty password becomes an empty MD5HashString built with the flag set
            // to true, while a non-empty one is built with false.
            MD5HashString password = string.IsNullOrEmpty(serviceConfig.Pass) ? new MD5HashString(string.Empty, true) : new MD5HashString(serviceConfig.Pass, false);

            return ServerConnection.Open(serviceConfig.User, password, serviceConfig.Server);
        }

        private bool CheckServiceConfig(ServiceConfig serviceConfig)
        {
            if (serviceConfig == null)
            {
                _logger.Error(Resources.ServerConfigIsNull);
                return false;
            }

            if (string.IsNullOrEmpty(serviceConfig.Server))
            {
                _logger.Error(Resources.ServerAddressIsEmpty);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the instance name in brackets after the product name only when the setup instance
        /// name is not blank, then adds the framework info and the fixed hint text.
        /// </summary>
        public string GetConsoleTitle()
        {
            string productName = "FileConversionService";
            var instanceName = ProductConfiguration.GetSetupInstanceName();
            if (!string.IsNullOrWhiteSpace(instanceName))
            {
                productName = $"{productName} [{instanceName}]";
            }
            return productName + " " + FrameworkInfoManager.GetInfo() + " | Нажмите Ctrl+L для очистки окна";
        }

        #endregion



        #region Service methods

        public void Stop()
        {
            Close();
        }

        #endregion

        /// <summary>
        /// The connection is set to null after closing, so a second call, such as Stop followed by
        /// Dispose, skips that block. The later Dispose calls run again on each call.
        /// </summary>
        private void Close()
        {
            if (_serverConnection != null)
            {
                _serverConnection.ConnectionLost -= ConnectionLost;
                _serverConnection.ConnectionRestored -= ConnectionRestored;

                _serverConnection.Close();
                _serverConnection = null;
            }

            _watcherLock?.Dispose();
            _fileConversionHandler?.Dispose();
            _serviceInstanceReferenceWatcherLock?.Dispose();
        }

        #endregion
        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the first call does anything, and the _disposed flag it sets makes any later Start
        /// throw.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                Close();
            }

            _disposed = true;
        }

        #endregion
    }
}

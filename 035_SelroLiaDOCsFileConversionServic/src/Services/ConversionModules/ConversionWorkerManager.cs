/*
 * Runs file conversions by handing them to separate worker processes, one per conversion module
 * path, and exchanging one JSON line per message over each worker's redirected standard input and
 * output. Convert retries ConvertCore on timeout. ConvertCore resolves the module path, then
 * reuses a live worker or starts one, which involves a start handshake and then an init message
 * carrying the module settings. It then writes the serialized parameters and reads lines until a
 * valid response arrives. Two dictionaries keyed by module path and guarded by _lock track live
 * processes and when each last finished a request. A background loop terminates workers idle past
 * the timeout, and Dispose stops that loop and then terminates every tracked worker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.FileConversionService.Properties;
using SelroLia.DOCs.FileConversionShared.Serializers;
using SelroLia.DOCs.FileConversionShared.WorkerModels;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.References.ConversionTaskQueue.FileConversionModule;
using SelroLia.DOCs.Model.References;
using NLog;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.FileConversionService.Services.ConversionModules
{
    using Resources = SelroLia.DOCs.FileConversionService.Properties.Resources;
    /// <summary>
    /// Values written to the open-document context, used only for CAD conversion modules whose
    /// options set EnableDOCs to true.
    /// </summary>
    record DocumentContextParameters(string LocalPath, Guid ReferenceObject, int Reference, string ConfigurationSettings);

    internal class ConversionWorkerManager : IDisposable
    {
        /// <summary>
        /// Option field name matched with case-sensitive string Equals in IsEnableDocs.
        /// </summary>
        private const string _enableDocs = "EnableDOCs";
        private bool _disposedValue;
        private readonly TimeSpan _idleTimeout;
        private Task _monitoringTask;
        private readonly string _docsClientRegistryKeyName;
        private readonly Logger _logger;
        private readonly ServerConnection _connection;
        // Словарь для хранения процессов Worker для каждого ConversionModule
        private readonly Dictionary<string, Process> _workerProcesses = new Dictionary<string, Process>();
        /// <summary>
        /// A key here means the worker for that path finished its last request at the stored UTC
        /// time. The key is removed while a request is in flight, so CheckIdleTimeout never counts
        /// a busy worker as idle.
        /// </summary>
        private readonly Dictionary<string, DateTime> _lastAccessTime = new Dictionary<string, DateTime>();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// The worker executable must sit in the service's base directory; CreateProcess throws
        /// FileNotFoundException otherwise.
        /// </summary>
        private readonly string _workerPath = Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory,
            "SelroLia.DOCs.FileConversionWorker.exe");
        /// <summary>
        /// Guards both dictionaries; reads and writes on worker streams happen outside it.
        /// </summary>
        private readonly object _lock = new object();

        public ConversionWorkerManager(string docsClientRegistryKeyName, Logger logger, ServerConnection connection, int idleTimeoutMinutes)
        {
            _docsClientRegistryKeyName = docsClientRegistryKeyName;
            _logger = logger;
            _connection = connection;
            // With 0 minutes, any worker that has finished a request is terminated at the next
            // one-minute check, because any elapsed time exceeds a zero timeout.
            _idleTimeout = TimeSpan.FromMinutes(idleTimeoutMinutes);

            // Запускаем фоновую задачу для проверки неактивных процессов
            StartIdleMonitor();
        }


        public ICollection<string> Convert(FileConversionModuleReferenceObject conversionModuleReferenceObject, ConversionParameters conversionParameters, DocumentContextParameters documentContextParameters)
        {
            // Only TimeoutException is retried; every other exception propagates on the first
            // attempt. With maxAttempts 2, the first two timeouts are logged and retried, and the
            // third makes currentAttempts 3 > 2 and is rethrown, so ConvertCore runs at most three
            // times.
            var maxAttempts = conversionModuleReferenceObject.MaxConversionAttempts.Value;
            byte currentAttempts = 0;
            var conversionTimeoutMinutes = conversionModuleReferenceObject.ConversionTimeoutMinutes.Value;
            while (true)
            {
                try
                {
                    return ConvertCore(conversionModuleReferenceObject, conversionParameters, documentContextParameters, conversionTimeoutMinutes);
                }
                catch (TimeoutException)
                {
                    currentAttempts += 1;
                    if (currentAttempts > maxAttempts)
                        throw;

                    DisplayMessageAttempts(currentAttempts, maxAttempts);
                }
            }
        }

        void DisplayMessageAttempts(byte currentAttempts, byte maxAttempts)
            => _logger.Info(string.Format(Resources.Convert_TimeoutExceeded, currentAttempts, maxAttempts));

        private ICollection<string> ConvertCore(FileConversionModuleReferenceObject conversionModuleReferenceObject, ConversionParameters conversionParameters, DocumentContextParameters documentContextParameters, int conversionTimeoutMinutes)
        {
            // A linked file object supplies its local copy as the module; otherwise the Path field
            // is used, with relative paths resolved against the assembly directory.
            var moduleReferenceObject = conversionModuleReferenceObject.LinkToConversionModule as FileReferenceObject;
            var modulePath = moduleReferenceObject is not null ? GetPathFromModuleInReference(moduleReferenceObject) : GetFullPath((string)conversionModuleReferenceObject.Path);

            if (string.IsNullOrEmpty(modulePath))
            {
                throw new InvalidOperationException(Resources.CouldNotGetConversionModule);
            }

            if (!File.Exists(modulePath))
            {
                throw new InvalidOperationException(string.Format(Resources.ConversionModuleNotFound, modulePath));
            }

            // Запуск процесса Worker
            lock (_lock)
            {
                // Clearing the idle timestamp before the request stops the idle monitor from
                // terminating this worker mid-conversion.
                _lastAccessTime.Remove(modulePath);
            }
            var process = GetProcess(modulePath, conversionModuleReferenceObject);

            // The document context is written before the request is sent, so it is in place when
            // the worker processes it.
            if (conversionModuleReferenceObject is SelroLiaCadConversionModuleReferenceObject && IsEnableDocs(conversionParameters.ConversionOptions))
            {
                SetOpenDocumentContext(documentContextParameters);
            }

            // Сериализация и отправка задачи в Worker
            var conversionParametersJson = ConversionSerializationService.Serialize(conversionParameters);
            // The worker reads one line per request, so the JSON must be a single line; Flush
            // pushes it through the redirected stream immediately.
            process.StandardInput.WriteLine(conversionParametersJson);
            process.StandardInput.Flush();

            // Ожидание и получение результата
            var responseLine = WaitWorkerResponseLine(process, conversionTimeoutMinutes);
            // A timeout throws before this point and leaves the timestamp cleared. A worker that
            // died with EOF gets no timestamp and is dropped by its Exited handler.
            lock (_lock)
            {
                if (!process.HasExited)
                {
                    _lastAccessTime[modulePath] = DateTime.UtcNow;
                }
            }

            // An empty line means the worker's output hit end of stream before any valid response.
            if (string.IsNullOrEmpty(responseLine))
            {
                throw new InvalidOperationException(string.Format(Resources.FileHasNotBeenConverted, conversionParameters.ConvertibleFile));
            }

            var response = DeserializeWorkerResponse(responseLine);
            if (!response.IsSuccess)
            {
                throw new InvalidOperationException(response.Message);
            }
            // A successful response with no result paths is still treated as a failed conversion.
            if (response.Result is null || response.Result.Count == 0)
            {
                throw new InvalidOperationException(string.Format(Resources.FileHasNotBeenConverted, conversionParameters.ConvertibleFile));
            }

            return response.Result;
        }

        private static bool IsEnableDocs(ICollection<ConversionOptions> conversionOptions)
        {
            // The first option with that field name decides the result. bool.TryParse accepts
            // "true" in any letter case, and a missing option or an unparsable value such as "1"
            // yields false.
            var docs = conversionOptions.FirstOrDefault(p => p.FieldName.Equals(_enableDocs));
            if (docs is null) return false;
            if (bool.TryParse(docs.Value, out var value))
                return value;

            return false;
        }

        private static void SetOpenDocumentContext(DocumentContextParameters documentContextParameters)
        {
            // The context pairs the reference object Guid and reference number with the structure
            // configuration, and it is written for the document's local path.
            var context = new OpenDocumentContext()
            {
                ReferenceObject = documentContextParameters.ReferenceObject,
                Reference = documentContextParameters.Reference,
                StructureConfiguration = documentContextParameters.ConfigurationSettings,
            };
            var manager = new OpenDocumentManager();
            manager.Write(documentContextParameters.LocalPath, context);
        }

        private string WaitWorkerResponseLine(Process workerProcess, int timeoutMinutes)
        {
            
            // A timeoutMinutes below 1 means no deadline; the start and init handshakes pass 0 and
            // wait indefinitely. With 5, one deadline five minutes from now covers every line
            // read, so skipped non-JSON lines use up the same budget.
            DateTime deadline = timeoutMinutes < 1
                ? DateTime.MaxValue
                : DateTime.UtcNow.AddMinutes(timeoutMinutes);

            while (true)
            {
                string line = ReadWorkerOutputLine(workerProcess, deadline, timeoutMinutes);

                // EOF / процесс умер — как и раньше возвращаем то, что есть
                if (string.IsNullOrEmpty(line))
                    return line;

                // Главное: валидную строку-ответ возвращаем, невалидную — логируем и ждём дальше
                if (ConversionSerializationService.IsValidWorkerResponse(line))
                    return line;

                // An invalid line is logged and skipped, and the loop reads again under the same
                // deadline.
                _logger.Error($"Worker returned a non-JSON response: '{line.TrimMax(500)}'");
                // и НЕ прерываем вызывающий код — читаем следующую строку
            }
        }

        /// <summary>
        /// Returns an empty string at end of stream because ReadLine returns null there, which
        /// callers treat as no response.
        /// </summary>
        private static string ReadWorkerOutputLine(Process workerProcess, DateTime deadline, int timeoutMinutes)
        {
            if (timeoutMinutes < 1)
                return workerProcess.StandardOutput.ReadLine() ?? string.Empty;

            // If skipped lines already used up the deadline, the worker is stopped before another
            // read is started.
            TimeSpan remaining = deadline - DateTime.UtcNow;
            if (remaining <= TimeSpan.Zero)
            {
                TerminateWorker(workerProcess, tryExitCommand: false);
                throw new TimeoutException(
                    string.Format(Resources.Convert_WaitTimeout, timeoutMinutes));
            }

            // ReadLine cannot be given a time limit, so it runs on the thread pool and
            // Wait(remaining) bounds it.
            Task<string> readTask = Task.Run(workerProcess.StandardOutput.ReadLine);

            if (readTask.Wait(remaining))
                return readTask.Result ?? string.Empty;

            // The busy worker is killed without the Exit command because it would not read it. Its
            // Exited handler then drops it from _workerProcesses, so the retry in Convert starts a
            // fresh worker.
            TerminateWorker(workerProcess, tryExitCommand: false);
            throw new TimeoutException(
                string.Format(Resources.Convert_WaitTimeout, timeoutMinutes));
        }

        private static string GetPathFromModuleInReference(FileReferenceObject moduleReferenceObject)
        {
            // LocalPath is read only after GetHeadRevision, and an empty value is rejected.
            moduleReferenceObject.GetHeadRevision();
            if (string.IsNullOrEmpty(moduleReferenceObject.LocalPath))
            {
                throw new InvalidOperationException("LocalPath is null");
            }
            return moduleReferenceObject.LocalPath;
        }

        private static string GetFullPath(string path)
        {
            if (Path.IsPathRooted(path))
                return path;
            // If the directory is empty, the empty string returned makes ConvertCore throw
            // CouldNotGetConversionModule.
            string baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
            if (string.IsNullOrEmpty(baseDir))
            {
                return string.Empty;
            }
            return Path.Combine(baseDir, path);
        }

        private Process GetProcess(string modulePath, FileConversionModuleReferenceObject conversionModuleReferenceObject)
        {
            Process process;
            lock (_lock)
            {
                // A tracked worker that has already exited falls through and is replaced under the
                // same path.
                if (_workerProcesses.TryGetValue(modulePath, out process) && !process.HasExited)
                    return process;
            }

            //// Запуск нового процесса Worker
            process = CreateProcess();
            // Start and init handshakes run outside the lock because they block on the worker's
            // output.
            InitializeWorker(process, modulePath, conversionModuleReferenceObject);
            lock (_lock)
            {
                _workerProcesses[modulePath] = process;
            }
            // The entry is removed only if it still holds this process, so a newer worker
            // registered under the same path stays in place.
            process.Exited += (sender, _) =>
            {
                // Обработка завершения процесса
                lock (_lock)
                {
                    if (_workerProcesses.TryGetValue(modulePath, out var current) && ReferenceEquals(current, sender))
                    {
                        _workerProcesses.Remove(modulePath);
                    }
                }
            };
            return process;
        }

        private Process CreateProcess()
        {
            if (!File.Exists(_workerPath))
            {
                throw new FileNotFoundException(Resources.Worker_FileNotFound);
            }

            _logger.Info(Resources.Worker_ProcessStarting);
            
            //// Запуск нового процесса Worker
            var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = _workerPath,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                },
                EnableRaisingEvents = true
            };

            // EnableRaisingEvents is set so the Exited handler added in GetProcess fires.
            if (!process.Start())
            {
                throw new InvalidOperationException(Resources.Worker_ProcessNotStarted);
            }

            // A freshly started worker writes one status line before accepting input; that line is
            // awaited with no deadline.
            var processStartMessage = WaitWorkerResponseLine(process, timeoutMinutes: 0);
            if (string.IsNullOrEmpty(processStartMessage))
            {
                throw new InvalidOperationException(Resources.Worker_ProcessNoResponse);
            }

            var statusWorker = DeserializeWorkerResponse(processStartMessage);

            // A failed status kills the process before throwing, so no half-started worker is left
            // behind.
            if (!statusWorker.IsSuccess)
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }

                throw new InvalidOperationException(statusWorker.Message);
            }
            else
            {
                _logger.Info(statusWorker.Message);
            }

            return process;
        }

        /// <summary>
        /// This is the second handshake: the worker must answer the init message with a success
        /// status before it receives any conversion request.
        /// </summary>
        private void InitializeWorker(Process process, string modulePath, FileConversionModuleReferenceObject conversionModuleReferenceObject)
        {
            // Индексация ConversionModule в Worker
            var initArgsJson = ConversionSerializationService.Serialize(GetInitParameters(modulePath, conversionModuleReferenceObject));
            process.StandardInput.WriteLine(initArgsJson);
            process.StandardInput.Flush();

            var initResponse = WaitWorkerResponseLine(process, timeoutMinutes: 0);
            if (string.IsNullOrEmpty(initResponse))
            {
                throw new InvalidOperationException(Resources.Worker_InitNoResponse);
            }

            var initStatus = DeserializeWorkerResponse(initResponse);

            if (!initStatus.IsSuccess)
            {
                if (!process.HasExited)
                {
                    process.Kill();
                }

                throw new InvalidOperationException(initStatus.Message);
            }
            else
            {
                _logger.Info(initStatus.Message);
            }
        }

        /// <summary>
        /// Only CAD modules add the registry path, the CAD version range and the integration rule
        /// Guid, with null values sent as empty strings. The server connection is serialized only
        /// when a registry key name is configured.
        /// </summary>
        private InitArgs GetInitParameters(string modulePath, FileConversionModuleReferenceObject conversionModuleReferenceObject)
        {
            var initArgs = new InitArgs
            {
                ModulePath = modulePath,
                DocsClientRegistryKeyName = _docsClientRegistryKeyName
            };

            if (conversionModuleReferenceObject is SelroLiaCadConversionModuleReferenceObject conversionModule)
            {
                if (!string.IsNullOrEmpty(_docsClientRegistryKeyName))
                {
                    var serverConnection = _connection.ConnectionParameters.Serialize();
                    initArgs.ServerConnection = serverConnection;
                }

                initArgs.PathInRegistry = conversionModule.PathInRegistry != null ? (string)conversionModule.PathInRegistry : string.Empty;
                initArgs.CADVersionFrom = conversionModule.CADVersionFrom != null ? (string)conversionModule.CADVersionFrom : string.Empty;
                initArgs.CADVersionTo = conversionModule.CADVersionTo != null ? (string)conversionModule.CADVersionTo : string.Empty;
                initArgs.IntegrationRule = conversionModule.LinkApplicationIntegrationConfigurationRules?.Guid.ToString() ?? string.Empty;
            }

            return initArgs;
        }

        /// <summary>
        /// A line that deserializes to null throws here instead of returning null.
        /// </summary>
        private static WorkerResponse DeserializeWorkerResponse(string response) =>
            ConversionSerializationService.Deserialize<WorkerResponse>(response)
            ?? throw new InvalidOperationException(
                Resources.Convert_ResponseDeserializationError);

        private void StartIdleMonitor()
        {
            // Every minute the idle check runs under _lock, so it never overlaps dictionary
            // updates from conversions.
            _monitoringTask = Task.Run(async () =>
            {
                try
                {
                    while (!_cts.Token.IsCancellationRequested)
                    {
                        // Passing the token lets Dispose end the delay at once through
                        // OperationCanceledException.
                        await Task.Delay(TimeSpan.FromMinutes(1), _cts.Token).ConfigureAwait(false);
                        lock (_lock)
                        {
                            CheckIdleTimeout();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Нормальное завершение
                }
                catch (Exception ex)
                {
                    // Если сюда попали — мониторинг остановлен аварийно.
                    Console.Error.WriteLine($"Idle monitor crashed: {ex}");
                }
            });
        }

        /// <summary>
        /// Expired keys are collected first and removed afterwards, because changing a dictionary
        /// while enumerating it throws. With a 10-minute timeout and a last access at 10:00 UTC, a
        /// check at 10:11 sees 11 &gt; 10 and stops that worker. Its _workerProcesses entry goes
        /// when its Exited handler runs.
        /// </summary>
        private void CheckIdleTimeout()
        {
            var keysToRemove = new HashSet<string>();

            foreach (var item in _lastAccessTime)
            {
                if (DateTime.UtcNow - item.Value > _idleTimeout)
                {
                    if (_workerProcesses.TryGetValue(item.Key, out var process))
                    {
                        // The terminated worker may wait up to five seconds for the Exit command
                        // while _lock is held.
                        TerminateWorker(process);
                    }
                    keysToRemove.Add(item.Key);
                }
            }

            foreach (var key in keysToRemove)
            {
                _lastAccessTime.Remove(key);
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cancelling and waiting for the monitor first means no idle check can run while workers
        /// are being terminated. The flag makes later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _cts.Cancel();
                    // The monitor swallows OperationCanceledException, so this Wait returns
                    // normally after cancellation.
                    _monitoringTask?.Wait();
                    TerminateAllWorkers();
                    _cts.Dispose();
                }

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Both dictionaries are cleared under the lock after every tracked worker has been asked
        /// to stop.
        /// </summary>
        private void TerminateAllWorkers()
        {
            lock (_lock)
            {
                foreach (var process in _workerProcesses.Values)
                {
                    TerminateWorker(process);
                }
                _workerProcesses.Clear();
                _lastAccessTime.Clear();
            }
        }

        /// <summary>
        /// The worker is first asked to stop with the Exit command and given 5000 ms to exit before
        /// it is killed. Errors are written to standard error and not rethrown, so one failing
        /// worker does not stop termination of the others.
        /// </summary>
        private static void TerminateWorker(Process process, bool tryExitCommand = true)
        {
            try
            {
                if (!process.HasExited & tryExitCommand)
                {
                    process.StandardInput.WriteLine(WorkerCommands.Exit);
                    process.WaitForExit(5000); // Ждем 5 секунд завершения
                }

                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(
                    string.Format(Resources.Worker_ProcessStopError, process.Id, ex.Message));
            }
        }
    }
}

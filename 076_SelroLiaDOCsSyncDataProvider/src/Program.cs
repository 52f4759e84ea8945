/*
 * Runs as a helper process for a coordinator process. It parses a pipe-delimited argument string,
 * opens a database adapter and serves SyncDataServerImpl over a named pipe. Main then blocks on a
 * shared ManualResetEvent, which is set when the coordinator exits, when the watcher fails, or
 * when the pipe server closes or faults. Close then disposes the connection and shuts the server
 * down. Close is also hooked to ProcessExit, and it clears _server before shutdown, so a later
 * call skips the server part. On Windows the coordinator learns that startup finished through a
 * named event keyed by the service guid.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.SyncData.Model;
using SelroLia.DOCs.SyncData.Model.Service;

namespace SelroLia.DOCs.SyncData.Provider
{
    internal class Program
    {
        /// <summary>
        /// Set from the watcher thread and from the server's Closed/Faulted handler; Main's WaitOne
        /// returns on the first of these.
        /// </summary>
        private static readonly ManualResetEvent _event = new ManualResetEvent(false);

        private const string _messageType = "SyncData.Provider";

        private static readonly TimeSpan _parentCheckInterval = TimeSpan.FromSeconds(1);

        private static string _serviceGuid;

        private static ServerContainment _server;

        /// <summary>
        /// Read by every handler in SyncDataServerImpl; it is assigned in Main before the server is
        /// created, so handlers see it already set.
        /// </summary>
        internal static DatabaseAdapter Connection { get; private set; }

        /// <summary>
        /// АРМ Coordinator является владельцем процесса, запускающего SyncData.Provider.exe.
        /// Если АРМ Coordinator "умрёт" (из-за Exception или закрытия консольного приложения), то следом умрет и SyncData.Provider.exe.
        /// Для этого в текущем процессе (SyncData.Provider.exe) запускается отдельный поток, который ждет момент смерти родительского процесса (АРМ Coordinator).
        /// После чего текущий процесс закрывается.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // The args are rejoined with single spaces, so a value the shell split at spaces comes
            // back as one piece before the string is cut at unescaped pipes; the same string goes
            // into the startup error log.
            var argumentString = args is null ? string.Empty : string.Join(" ", args);
            try
            {
                ProductConfiguration.SetCurrentThreadCulture();

                var arList = ReadArguments(argumentString);

                // Field order is fixed, e.g. "1234|g1|1|0|true|false|false|Server=x" gives pid
                // 1234 and guid "g1"; a non-numeric field or fewer than eight fields throws here
                // and ends in the catch below.
                var coordinatorProcessId = Convert.ToInt32(arList[0]);

                _serviceGuid = arList[1];

                var communication = (CommunicationMode)Convert.ToInt32(arList[2]); ;
                var dataSerializer = (DataSerializerAlgorithm)Convert.ToInt32(arList[3]);

                // Convert.ToBoolean accepts "true"/"false" in any case; other text throws
                // FormatException.
                var ignoreSsl = Convert.ToBoolean(arList[4]);
                var useWindowsAuthentication = Convert.ToBoolean(arList[5]);
                var useTokenAuthentication = Convert.ToBoolean(arList[6]);
                var connectionString = arList[7];

                if (string.IsNullOrWhiteSpace(_serviceGuid))
                    throw new ArgumentException(nameof(_serviceGuid));

                // Throws ArgumentException when no process has this id, so a coordinator that is
                // already gone stops startup through the catch.
                var process = Process.GetProcessById(coordinatorProcessId);

                LogWriterLight.Instance.Register(process);

                var message = $"SyncDataProviderApp is running, process name: {Process.GetCurrentProcess().ProcessName}";
                LogWriterLight.Instance.WriteToLogFile(message, _messageType);

                // The watcher runs on the thread pool and sets _event once the coordinator has
                // exited.
                ThreadPool.QueueUserWorkItem(WaitMainProcess, process);

                AppDomain.CurrentDomain.ProcessExit += CurrentDomain_ProcessExit;

                Connection = DatabaseAdapter.CreateProxy(
                    connectionString,
                    ignoreSsl,
                    useWindowsAuthentication,
                    useTokenAuthentication);

                // Started only after Connection is assigned, so no incoming call finds it null.
                InitializeServiceHost(communication, dataSerializer);

                _event.WaitOne();
            }
            catch (Exception ex)
            {
                LogWriterLight.Instance.WriteToLogFile(ex, _messageType, $"Startup. Argument string: {argumentString}");
            }
            finally
            {
                // Runs both after a failed startup and after the wait ends, so the connection and
                // server are released in either case.
                Close();
            }
        }

        private static void WaitMainProcess(object state)
        {
            try
            {
                ProductConfiguration.SetCurrentThreadCulture();

                // Mono's WaitForExit returns at once for a process this one did not start, so the
                // parent is watched by polling.
                var process = (Process)state;
                while (!process.HasExited)
                    Thread.Sleep(_parentCheckInterval);
            }
            catch (Exception ex)
            {
                LogWriterLight.Instance.WriteToLogFile(ex, _messageType, $"WaitForExit");
            }
            finally
            {
                // Set in finally, so an exception from HasExited still releases Main instead of
                // leaving the process waiting forever.
                _event.Set();
            }
        }

        private static void InitializeServiceHost(
            CommunicationMode communication,
            DataSerializerAlgorithm dataSerializer)
        {
            // The pipe name ends with this process's id, so several providers can run side by side
            // without name clashes.
            _server = ServiceBuilderExtensions.Run(ServerSettings.NamedPipe(
                typeof(SyncDataServerImpl),
                $"SelroLiaDOCsSyncDataService{CurrentOperatingSystem.GetProcessId()}",
                communication, dataSerializer));

            _server.Closed += HostClosed;
            _server.Faulted += HostClosed;

            // окончание всех выполняемых настроек сервиса
            // уведомление WinClient.Coordinator об успешном завершении установки настроек сервиса
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return;

            // Name example: guid "g1" opens "SelroLiaDOCsSyncDataService_g1"; OpenExisting throws
            // if the coordinator has not created it, and Main's catch then logs and closes.
            using var serviceReadyEvent = EventWaitHandle.OpenExisting($"SelroLiaDOCsSyncDataService_{_serviceGuid}");
            serviceReadyEvent.Set();
        }

        private static void HostClosed(object sender, EventArgs e)
        {
            _event.Set();
        }

        private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
        {
            Close();
        }

        private static void Close()
        {
            try
            {
                Connection?.Dispose();

                // The field is read into a local and nulled first, so a later Close finds null and
                // skips shutdown and disposal.
                var server = _server;
                if (server is not null)
                {
                    _server = null;

                    // Detached first, so the shutdown below cannot reach HostClosed and set
                    // _event.
                    server.Closed -= HostClosed;
                    server.Faulted -= HostClosed;

                    // Blocks until the server has shut down, so Dispose runs on a stopped server.
                    server
                        .ShutdownAsync()
                        .Wait();

                    server.Dispose();
                }
            }
            catch
            {
                // те ошибки которые могли бы тут возникнуть, в логи производить смысла не имеет, так как происходят они
                // в самом конце работы провайдера, когда все нужные процессы завершены
            }
        }

        /// <summary>Массив аргументов. 
        /// </summary>
        private static List<string> ReadArguments(string argumentString)
        {
            // processId|serviceGuid|comm|dataSerializer|ignoreSsl|useWindowsAuthentication|useTokenAuthentication|connectionString
            if (argumentString.Length < 8)
                throw new InvalidOperationException($"Argument string: {argumentString}");

            // Capacity matches the eight expected fields.
            var result = new List<string>(8);

            // A field can never be longer than the whole input, so a buffer of the input length is
            // enough.
            var stringBuffer = ArrayBuffers<char>.Rent(argumentString.Length);

            var index = 0;

            try
            {
                for (var i = 0; i < argumentString.Length; i++)
                {
                    var ch = argumentString[i];
                    if (ch == '|')
                    {
                        // A pipe preceded by a backslash is a literal; it falls through and is
                        // copied into the current field.
                        if (argumentString[i - 1] != '\\')
                        {
                            if (index == 0)
                                result.Add(string.Empty);
                            else
                            {
                                result.Add(new string(stringBuffer, 0, index));

                                index = 0;
                            }

                            continue;
                        }
                    }
                    else if ((ch == '\\') &&
                        ((i + 1) != argumentString.Length) &&
                        (argumentString[i + 1] == '|'))
                        continue;

                    // Example "a\|b|c": 'a' is copied, the backslash is skipped, the escaped pipe
                    // is copied, 'b' is copied, the next pipe yields "a|b", and the end yields
                    // "c".
                    stringBuffer[index++] = ch;
                }

                // Adds the field after the last separator, so "a|" gives ["a", ""].
                result.Add((index == 0) ? string.Empty : new string(stringBuffer, 0, index));
            }
            finally
            {
                // Returned in finally so the rented buffer goes back even if parsing throws.
                ArrayBuffers<char>.Return(stringBuffer);
            }

            return result;
        }
    }
}

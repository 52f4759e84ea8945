/*
 * Starts out-of-process preview providers and connects to them. StartProviderImplementation builds
 * a command line, launches the x86 or x64 provider executable and waits for it to set a named
 * event. It then opens a named-pipe or HTTP client to the provider and stores that client on the
 * shared dictionary entry for the type. StartProvider runs this on the thread pool and then
 * notifies the waiting owners, and StartService repeats the start while the installed-program
 * check allows another try. Channel faults sweep out dead entries, and data that providers send
 * back goes to plugins cached across all instances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.Service.Viewer.Extensions;
using SelroLia.DOCs.Model.FilePreview.Settings;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Services;
using SelroLia.PdmFramework.Resolve;

namespace SelroLia.DOCs.Model.FilePreview.Service.Viewer
{
    internal class ViewProviderProxyStarter
    {
        /// <summary>
        /// Guards the shared viewer dictionary and each owner list; it is held for a whole start,
        /// so two starts never overlap.
        /// </summary>
        private readonly object _lockObject;
        /// <summary>
        /// Shared with the caller and keyed by type name; entries are removed here on failed starts
        /// and on dead channels.
        /// </summary>
        private readonly Dictionary<string, ProviderProcessInfo> _standAloneViewers;

        private TimeSpan _operationTimeout;
        private readonly TimeSpan _minOperationTimeout;
        private readonly TimeSpan _defaultOperationTimeout;
        private static readonly TimeSpan _timeout = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Polling interval for the ready event; _timeout caps the whole wait.
        /// </summary>
        private static readonly TimeSpan _checkExitedDelay = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Static lock and cache, so each plugin is created once and called one at a time across
        /// all starters.
        /// </summary>
        private static readonly Object _syncRoot = new Object();

        private static readonly List<PluginItem> _plugins = new List<PluginItem>();

        public ViewProviderProxyStarter(Dictionary<string, ProviderProcessInfo> standAloneViewers, TimeSpan operationTimeout,
            TimeSpan minOperationTimeout, TimeSpan defaultOperationTimeout)
        {
            _standAloneViewers = standAloneViewers;
            _operationTimeout = operationTimeout;
            _minOperationTimeout = minOperationTimeout;
            _defaultOperationTimeout = defaultOperationTimeout;
            _lockObject = new object();
        }

        public TimeSpan OperationTimeout
        {
            get => _operationTimeout;
            set => _operationTimeout = value;
        }

        /// <summary>
        /// On a web server this is BaseDirectory plus bin\, and GetDirectoryName of a path ending
        /// in a separator keeps the whole folder, so ...\bin\ gives ...\bin; elsewhere it is this
        /// assembly's folder.
        /// </summary>
        private static string AssemblyDirectory => Path.GetDirectoryName(
            ServerConnection.IsWebServer
                ? AppDomain.CurrentDomain.BaseDirectory + @"bin\"
                : Assembly.GetExecutingAssembly().Location);

        private static Process StartProcess(string filePath, string args)
        {
            var psi = new ProcessStartInfo(filePath, args)
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                WorkingDirectory = AssemblyDirectory
            };

            return Process.Start(psi);
        }

        public void StartProvider(ProviderProcessInfo processInfo)
        {
            ThreadPool.QueueUserWorkItem(StartProvider, processInfo);
        }

        /// <summary>
        /// Runs on a pool thread: starts the provider, then tells every waiting owner to show its
        /// preview even when the start failed.
        /// </summary>
        private void StartProvider(object param)
        {
            ProductConfiguration.SetCurrentThreadCulture();

            var info = (ProviderProcessInfo)param;
            try
            {
                StartProviderImplementation(info);
            }
            catch (Win32Exception)
            {
                // The failed entry was already removed; the owners below are still notified.
            }

            while (true)
            {
                IViewerServiceOwner owner;
                // Owners are removed one at a time under the lock, so owners added meanwhile are
                // served too, and DoShowPreview runs outside the lock.
                lock (_lockObject)
                {
                    if (info.Owners.Count == 0)
                        break;
                    owner = info.Owners[0];
                    info.Owners.RemoveAt(0);
                }

                owner.DoShowPreview(true);
            }
        }

        /// <summary>
        /// The client is stored on the dictionary entry for info.TypeName, which must already
        /// exist. On any failure the process is closed and the entry removed; only Win32Exception
        /// is rethrown, and anything else yields null.
        /// </summary>
        public ViewProviderProxy StartProviderImplementation(ProviderProcessInfo info)
        {
            lock (_lockObject)
            {
                try
                {
                    var usedStandAlone = info.OwnerInfo.Type.GetUsedStandAlone();
                    // An x64 type cannot run on a 32-bit system; the error ends in the catch
                    // below, so null is returned.
                    var isX64DocumentLoadedInX86 = usedStandAlone == "x64" && !Environment.Is64BitOperatingSystem;
                    if (isX64DocumentLoadedInX86)
                        throw new InvalidOperationException(Messages.x64ProcessRunningError);

                    var is64BitMode = usedStandAlone == "x64";
                    var providerFileName = "SelroLia.DOCs.FilePreview.Provider" + (is64BitMode ? ".x64" : string.Empty) + ".exe";
                    var providerFilePath = Path.Combine(AssemblyDirectory, providerFileName);
                    
                    // The assembly name and path are sent only for types without a PreviewType.
                    // With PreviewType empty, previewType is AssemblyName and previewPath is
                    // AssemblyPath; with it set, both are empty.
                    var previewType = string.IsNullOrEmpty(info.OwnerInfo.Type.PreviewType) ? info.OwnerInfo.Type.AssemblyName : string.Empty;
                    var previewPath = string.IsNullOrEmpty(previewType) ? string.Empty : info.OwnerInfo.Type.AssemblyPath;
                    
                    var webSettings = ServerConnection.IsWebServer ? WebConnectionSettings.CreateConnectionData() : string.Empty;
                    var operationKey = info.OwnerInfo.Type.PreviewKey ?? string.Empty;
                    var isAnyExecutingPlace = DynamicMacro.ExecutionPlace.IsOnClientSide().ToString();

                    var id = Guid.NewGuid();
                    // Positional arguments; the string values are quoted so that empty ones and
                    // ones with spaces each keep one position.
                    var args =
                        $"{CurrentOperatingSystem.GetProcessId()} {id} {info.TypeName} {info.OwnerInfo.OwnerId} " +
                        $"\"{info.OwnerInfo.ConnectionParameters}\" \"{previewType}\" \"{previewPath}\" \"{webSettings}\" \"{operationKey}\" {isAnyExecutingPlace}";
                    // The Guid in the name is also passed in args, so only this launch's provider
                    // matches this event.
                    using (var mutex = new EventWaitHandle(false, EventResetMode.ManualReset,
                        $"SelroLiaDOCsFilePreview_{id}"))
                    {
                        mutex.Reset();
                        var startedTime = DateTime.Now;
                        info.Process = StartProcess(providerFilePath, args);

                        // Polls once a second so that an exited or hung process is noticed instead
                        // of waiting for ever. Mono keeps named events inside one process: elsewhere
                        // than on Windows the provider cannot set this one, and the pipe client's
                        // connect waits for the provider's pipe instead.
                        while (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && !mutex.WaitOne(_checkExitedDelay))
                        {
                            // In web-server mode an exited or overdue provider is killed and the
                            // event closed instead of throwing; otherwise the timeout error goes
                            // to the catch below.
                            if (info.Process.HasExited || DateTime.Now - startedTime > _timeout)
                            {
                                if (!string.IsNullOrEmpty(webSettings))
                                {
                                    mutex.Close();
                                    info.Process.Kill();
                                }
                                else
                                {
                                    throw new InvalidOperationException("timeout");
                                }
                            }
                        }
                    }

                    var parameters = ConnectionParameters.Deserialize(info.OwnerInfo.ConnectionParameters);
                    // The pipe address comes from the provider's process id, for example
                    // FilePreview4120 for id 4120.
                    var address = $"FilePreview{info.Process.Id}";
                    var communication = ServerConnection.IsWebServer ? CommunicationMode.Http : parameters.Communication;
                    var service = ServiceManager.Create<FilePreviewClient>(
                        ClientSettings.NamedPipe(address, communication, parameters.DataSerializer));
                    // Calls that the provider makes back are routed to the cached plugins, with
                    // the owner and a callback over this client.
                    service.BackwardExchangePluginData += (s, e) => OnBackwardExchangePluginData(info.OwnerInfo.Owner, e, new PluginCallback(service));

                    service.Channel.Faulted += ViewerServiceCallbackFaulted;
                    service.Channel.Closed += ViewerServiceCallbackFaulted;
                    // If the minimum is 2 minutes, a 30-second setting falls back to the default,
                    // while 5 minutes is kept.
                    service.Channel.OperationTimeout = _operationTimeout >= _minOperationTimeout
                        ? _operationTimeout
                        : _defaultOperationTimeout;
                    service.Channel.Open();
                    _standAloneViewers[info.TypeName].Service = service;
                    return new ViewProviderProxy(service);
                }
                catch (Exception ex)
                {
                    info.Process.CloseWithoutException();
                    _standAloneViewers.Remove(info.TypeName);
                    // Win32Exception, which Process.Start raises when the executable cannot be
                    // started, goes up to StartProvider, which swallows it.
                    if (ex is Win32Exception)
                        throw;
                    return null;
                }
            }
        }

        /// <summary>
        /// Creates a plugin on first use. An existing file is loaded as an assembly after its
        /// folder is added to the resolver; any other module name is taken as an assembly name for
        /// Activator. The plugin is cached only once creation has succeeded, and ExchangeData runs
        /// synchronously, its result wrapped in a completed ValueTask.
        /// </summary>
        private static ValueTask<byte[]> OnBackwardExchangePluginData(IViewerServiceOwner owner, ExchangePluginData e, IFilePreviewPluginCallback callback)
        {
            lock (_syncRoot)
            {
                var item = _plugins.FirstOrDefault(plugin => plugin.ModuleName == e.PluginModuleName && plugin.ClassName == e.PluginClassName);
                if (item is null)
                {
                    item = new PluginItem
                    {
                        ModuleName = e.PluginModuleName,
                        ClassName = e.PluginClassName,
                    };
                    if (File.Exists(e.PluginModuleName))
                    {
                        AssemblyResolver.Instance.AddDirectory(Path.GetDirectoryName(e.PluginModuleName));
                        var assembly = AppDomain.CurrentDomain.Load(AssemblyName.GetAssemblyName(e.PluginModuleName));
                        item.Instance = (IFilePreviewPlugin)assembly.CreateInstance(e.PluginClassName);
                    }
                    else
                    {
                        item.Instance = (IFilePreviewPlugin)Activator.CreateInstance(e.PluginModuleName, e.PluginClassName).Unwrap();
                    }
                    _plugins.Add(item);
                }

                return new ValueTask<byte[]>(item.Instance.ExchangeData(owner?.Control, e.Data, callback));
            }
        }

        /// <summary>
        /// Each pass starts a provider and runs the installed-program check, which may switch the
        /// type's stand-alone variant. On failure it returns null when the program is not marked
        /// installed and the type is not AnyCPU or has no valid stand-alone setting, and also on a
        /// web server; otherwise it starts again by recursion.
        /// </summary>
        public ViewProviderProxy StartService(ProviderProcessInfo processInfo, string typeName)
        {
            var result = StartProviderImplementation(processInfo);

            if (result.CheckInstalledProgram(processInfo, typeName, _standAloneViewers))
                return result;

            if (!processInfo.OwnerInfo.IsInstalledProgram &&
                (!processInfo.OwnerInfo.Type.IsAnyCPU || !processInfo.OwnerInfo.Type.IsValidStandAlone)) return null;

            return ServerConnection.IsWebServer ? null : StartService(processInfo, typeName);
        }

        /// <summary>
        /// Removes every entry whose channel is not opening, opened or recovering, and closes its
        /// process; entries still without a client or process are skipped. The scan restarts after
        /// each removal because changing a Dictionary during foreach makes the enumerator throw.
        /// </summary>
        private void ViewerServiceCallbackFaulted(object sender, EventArgs e)
        {
            lock (_lockObject)
            {
                bool repeated;
                do
                {
                    repeated = false;
                    foreach (var kvp in _standAloneViewers)
                    {
                        if (kvp.Value.Service == null || kvp.Value.Process == null)
                            continue;

                        var state = kvp.Value.Service.Channel.State;
                        if (state == ServiceState.Opening || state == ServiceState.Opened ||
                            state == ServiceState.Recovering)
                            continue;

                        kvp.Value.Process.CloseWithoutException();
                        _standAloneViewers.Remove(kvp.Key);
                        repeated = true;
                        break;
                    }
                } while (repeated);
            }
        }

        /// <summary>
        /// Lets a plugin send data back to its counterpart in the preview process.
        /// </summary>
        private sealed class PluginCallback : IFilePreviewPluginCallback
        {
            private readonly FilePreviewClient _service;

            public PluginCallback(FilePreviewClient service)
            {
                _service = service;
            }

            public Task<byte[]> BackwardExchangeData(string pluginModuleName, string pluginClassName, byte[] data)
            {
                // Uses the same client with control id 0 and converts the ValueTask to the Task
                // the interface returns.
                return _service.ExchangePluginDataAsync(pluginModuleName, pluginClassName, 0, data).AsTask();
            }
        }

        private class PluginItem
        {
            public string ModuleName;
            public string ClassName;
            public IFilePreviewPlugin Instance;
        }
    }
}

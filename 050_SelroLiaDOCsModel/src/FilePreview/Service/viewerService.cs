/*
 * Hands out connections to out-of-process preview providers and to the CAD and technology CAD
 * exchange services those providers expose. Every request goes through one lazily created provider
 * pool, which shares the viewer dictionary with this class. A service is found by asking the
 * provider for its address; it is then reused from the dictionary entry, or opened over a new
 * named-pipe or HTTP client and stored there. Faults and closes on these service channels sweep
 * out dead entries, and a failed connection closes the whole provider process. ViewProviderProxy
 * wraps the preview client's calls and maps a remote NotSupportedException to a local one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using NuGet.Frameworks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.Contract.QueryFilePreview;
using SelroLia.DOCs.Model.FilePreview.Contract.TechnologyCadExchangeService;
using SelroLia.DOCs.Model.FilePreview.Service.Viewer;
using SelroLia.DOCs.RPC;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.Model.FilePreview.Service
{
    public class ViewerService
    {
        /// <summary>
        /// Created on the first GetCallback and reused afterwards.
        /// </summary>
        private ViewProviderPool _viewProviderPool;

        /// <summary>
        /// Provider entries keyed by type name and shared with the pool; each holds the provider
        /// process and its preview, CAD and exchange clients.
        /// </summary>
        private readonly Dictionary<string, ProviderProcessInfo> _standAloneViewers =
            new Dictionary<string, ProviderProcessInfo>();

        /// <summary>
        /// Guards pool creation, the dictionary accesses in this class, and the CAD and exchange
        /// service starts.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Timeouts below this are replaced by DefaultOperationTimeout when a channel is opened.
        /// </summary>
        private static readonly TimeSpan MinOperationTimeout = TimeSpan.FromMinutes(2);
        private static readonly TimeSpan DefaultOperationTimeout = TimeSpan.FromHours(2);

        public TimeSpan OperationTimeout { get; set; }

        private static int _nextId = 1;

        /// <summary>
        /// Pre-increments a counter that starts at 1, so the first id returned is 2.
        /// </summary>
        public static int GetNewId()
        {
            return ++_nextId;
        }

        internal ViewerService()
        {
            OperationTimeout = DefaultOperationTimeout;
        }

        public ViewProviderProxy GetCallback(ServiceCallbackOwnerInfo ownerInfo)
        {
            ProviderProcessInfo processInfo;
            return GetCallback(ownerInfo, out processInfo);
        }

        public ViewProviderProxy GetCallback(ServiceCallbackOwnerInfo ownerInfo, out Process process)
        {
            ProviderProcessInfo processInfo;
            var service = GetCallback(ownerInfo, out processInfo);
            // process is null when no provider was found, because processInfo is
            // then null.
            process = processInfo?.Process;
            return service;
        }

        /// <summary>
        /// Only pool creation is locked. OperationTimeout is copied to the pool on every call, so a
        /// change to it reaches the pool on the next call.
        /// </summary>
        private ViewProviderProxy GetCallback(ServiceCallbackOwnerInfo ownerInfo, out ProviderProcessInfo processInfo)
        {
            lock (_syncRoot)
            {
                _viewProviderPool = _viewProviderPool ?? new ViewProviderPool(
                    OperationTimeout,
                    MinOperationTimeout,
                    DefaultOperationTimeout,
                    _standAloneViewers);
            }

            _viewProviderPool.OperationTimeout = OperationTimeout;
            return _viewProviderPool.GetViewProvider(ownerInfo, out processInfo);
        }

        /// <summary>
        /// Attached to the CAD and exchange channels. It drops each entry that has a preview client
        /// and a process but whose preview service no longer exists, and closes that process. The
        /// scan restarts after each removal, since removing from a Dictionary while enumerating it
        /// makes the enumerator throw.
        /// </summary>
        private void ViewerServiceCallbackFaulted(object sender, EventArgs e)
        {
            lock (_syncRoot)
            {
                bool repeated;
                do
                {
                    repeated = false;
                    foreach (var kvp in _standAloneViewers)
                    {
                        if (kvp.Value.Service != null && kvp.Value.Process != null &&
                            !kvp.Value.Service.IsServiceExists())
                        {
                            CloseProcess(kvp.Value.Process);
                            _standAloneViewers.Remove(kvp.Key);
                            repeated = true;
                            break;
                        }
                    }
                } while (repeated);
            }
        }

        /// <summary>
        /// Kills the process if it is still running and always disposes the Process object, so
        /// callers must not use it afterwards. The InvalidOperationException that HasExited or Kill
        /// raise when no process is associated or it has already exited is ignored.
        /// </summary>
        public static void CloseProcess(Process process)
        {
            if (process == null)
                return;

            try
            {
                using (process)
                {
                    if (!process.HasExited)
                        process.Kill();
                }
            }
            catch (InvalidOperationException)
            {
            }
        }


        /// <summary>
        /// Returns null when there is no provider or the provider reports an empty address. An
        /// existing CAD client on the entry is reused; otherwise a new one is opened.
        /// </summary>
        public CADServiceProxy GetCADService(ServiceCallbackOwnerInfo ownerInfo)
        {
            ProviderProcessInfo processInfo;
            var provider = GetCallback(ownerInfo, out processInfo);
            if (provider == null || processInfo == null)
                return null;

            var address = provider.GetCadServiceAddress();
            if (string.IsNullOrEmpty(address))
                return null;

            lock (_syncRoot)
            {
                if (processInfo.CadService.IsServiceExists())
                    return new CADServiceProxy(processInfo.CadService);
            }

            return StartCADServiceImplementation(processInfo, address);
        }

        /// <summary>
        /// On any failure, including a missing dictionary entry, the provider process is closed and
        /// its entry removed, so a failed CAD connection also discards the preview provider for
        /// that type.
        /// </summary>
        private CADServiceProxy StartCADServiceImplementation(ProviderProcessInfo info, string address)
        {
            lock (_syncRoot)
            {
                try
                {
                    var parameters = ConnectionParameters.Deserialize(info.OwnerInfo.ConnectionParameters);

                    // A web server always uses HTTP; otherwise the mode and the serializer come
                    // from the owner's serialized connection parameters.
                    var communication = ServerConnection.IsWebServer ? CommunicationMode.Http : parameters.Communication;
                    var callback = ServiceManager.Create<CADClient>(ClientSettings.NamedPipe(address, communication,
                        parameters.DataSerializer));

                    callback.Channel.Faulted += ViewerServiceCallbackFaulted;
                    callback.Channel.Closed += ViewerServiceCallbackFaulted;
                    // For example, an OperationTimeout of 30 seconds is below the 2-minute
                    // minimum, so the 2-hour default applies; 5 minutes would be kept.
                    callback.Channel.OperationTimeout = OperationTimeout >= MinOperationTimeout
                        ? OperationTimeout
                        : DefaultOperationTimeout;
                    callback.Channel.Open();
                    _standAloneViewers[info.TypeName].CadService = callback;

                    return new CADServiceProxy(callback);
                }
                catch
                {
                    CloseProcess(info.Process);
                    _standAloneViewers.Remove(info.TypeName);
                    return null;
                }
            }
        }

        /// <summary>
        /// Works like GetCADService for the technology CAD exchange service, except that the
        /// provider needs an assembly path and name to give the address, and the client itself is
        /// returned rather than a wrapper.
        /// </summary>
        public TechnologyCadExchangeServiceClient GetTechnologyCadExchangeService(ServiceCallbackOwnerInfo ownerInfo,
            string assemblyPath, string assemblyName)
        {
            ProviderProcessInfo processInfo;
            var provider = GetCallback(ownerInfo, out processInfo);
            if (provider == null || processInfo == null)
                return null;

            var address = provider.GetMeasureServiceAddress(assemblyPath, assemblyName);
            if (string.IsNullOrEmpty(address))
                return null;

            lock (_syncRoot)
            {
                if (processInfo.TechnologyCadExchangeService.IsServiceExists())
                    return processInfo.TechnologyCadExchangeService;
            }

            return StartMeasuresServiceImplementation(processInfo, address);
        }

        /// <summary>
        /// Same steps and failure handling as StartCADServiceImplementation; the client is stored
        /// on the entry so that later calls reuse it.
        /// </summary>
        private TechnologyCadExchangeServiceClient StartMeasuresServiceImplementation(ProviderProcessInfo info, string address)
        {
            lock (_syncRoot)
            {
                try
                {
                    var parameters = ConnectionParameters.Deserialize(info.OwnerInfo.ConnectionParameters);

                    var communication = ServerConnection.IsWebServer ? CommunicationMode.Http : parameters.Communication;
                    var callback = ServiceManager.Create<TechnologyCadExchangeServiceClient>(ClientSettings.NamedPipe(address, communication,
                        parameters.DataSerializer));

                    callback.Channel.Faulted += ViewerServiceCallbackFaulted;
                    callback.Channel.Closed += ViewerServiceCallbackFaulted;
                    callback.Channel.OperationTimeout = OperationTimeout >= MinOperationTimeout
                        ? OperationTimeout
                        : DefaultOperationTimeout;
                    callback.Channel.Open();
                    _standAloneViewers[info.TypeName].TechnologyCadExchangeService = callback;

                    return callback;
                }
                catch
                {
                    CloseProcess(info.Process);
                    _standAloneViewers.Remove(info.TypeName);
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// Thin wrapper over the provider's preview client; apart from ShowFile and the two address
    /// methods, each call goes straight through.
    /// </summary>
    public class ViewProviderProxy
    {
        private readonly FilePreviewClient _provider;

        internal ViewProviderProxy(FilePreviewClient provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// True while the channel is opening, opened or recovering, the same states the starter's
        /// fault sweep treats as alive.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                var state = _provider.Channel.State;
                return state == ServiceState.Opening || state == ServiceState.Opened ||
                       state == ServiceState.Recovering;
            }
        }

        /// <summary>
        /// The provider's NotSupportedException arrives as a ServiceDetailException with that type
        /// name. It is rethrown as a local NotSupportedException whose message is null unless the
        /// error data is StringErrorData.
        /// </summary>
        public IntPtr ShowFile(int id, ShowFileContext context)
        {
            try
            {
                return _provider.ShowFile(id, context);
            }
            catch (ServiceDetailException ex) when (ex.Type == "NotSupportedException")
            {
                throw new NotSupportedException((ex.Error as SelroLia.DOCs.Data.StringErrorData)?.Message);
            }
        }

        public void CloseFilePreviews(string file)
        {
            _provider.CloseFilePreviews(file);
        }

        public void SetControlSize(int id, int width, int height)
        {
            _provider.SetControlSize(id, width, height);
        }

        public byte[] GenerateReport(string moduleName, string className, byte[] context)
        {
            return _provider.GenerateReport(moduleName, className, context);
        }

        public byte[] ExchangePluginData(string pluginModuleName, string pluginClassName, int controlId, byte[] data)
        {
            return _provider.ExchangePluginData(pluginModuleName, pluginClassName, controlId, data);
        }

        public int GetImagePageCount(int id, string filePath)
        {
            return _provider.GetImagePageCount(id, filePath);
        }

        public byte[] GetPreviewImage(int id, string filePath, int pageIndex)
        {
            return _provider.GetPreviewImage(id, filePath, pageIndex);
        }

        public bool IsInstalledPreviewProgram(int id, string extension, bool isAnyCPUMode)
        {
            return _provider.IsInstalledPreviewProgram(id, extension, isAnyCPUMode);
        }

        /// <summary>
        /// Passes the client's own communication mode and serializer as integers, so the provider
        /// can give an address for the same mode and serializer.
        /// </summary>
        public string GetCadServiceAddress()
        {
            return _provider.GetCadServiceAddress((int)_provider.Settings.Communication, (int)_provider.Settings.DataSerializer);
        }

        public bool IsSupportSaving(int id)
        {
            return _provider.IsSupportSaving(id);
        }

        public bool SaveAs(int id, string filePath)
        {
            return _provider.SaveAs(id, filePath);
        }

        public bool IsDocumentChandged(int id)
        {
            return _provider.IsDocumentChanged(id);
        }

        public void SaveChanges(int id)
        {
            _provider.SaveChanges(id);
        }

        public string GetFilePreviewInformation(int id)
        {
            return _provider.GetFilePreviewInformation(id);
        }

        public void Print(int id)
        {
            _provider.Print(id);
        }

        public Tuple<bool, string> ExecuteDocumentRequest(int id, FilePreviewRequest request)
        {
            return _provider.ExecuteDocumentRequest(id, request);
        }

        /// <summary>
        /// Like GetCadServiceAddress, with the assembly path and name added.
        /// </summary>
        public string GetMeasureServiceAddress(string assemblyPath, string assemlbyName)
        {
            return _provider.GetTechnologyCadExchangeServiceAddress((int)_provider.Settings.Communication, (int)_provider.Settings.DataSerializer, assemblyPath,
                assemlbyName);
        }
    }
}

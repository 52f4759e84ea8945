/*
 * Hands out view providers keyed by the owner's type name, reusing a live pooled process when it
 * can and otherwise starting one. GetViewProvider works under one lock. It looks for a running
 * provider, and it returns null early for async owners whose start belongs in the background. When
 * no entry exists it registers a new ProviderProcessInfo, then lets the starter launch the process
 * either synchronously or on the thread pool. The dictionary is the one passed in by the viewer
 * service and is shared with the starter.
 */
using System;
using System.Collections.Generic;
using NuGet.Frameworks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Model.FilePreview.Service.Viewer.Extensions;

namespace SelroLia.DOCs.Model.FilePreview.Service.Viewer
{
    internal class ViewProviderPool
    {
        private readonly Dictionary<string, ProviderProcessInfo> _standAloneViewers;
        private readonly object _lockObject;
        private readonly ViewProviderProxyStarter _viewProviderProxyStarter;

        public ViewProviderPool(TimeSpan operationTimeout, TimeSpan minOperationTimeout, TimeSpan defaultOperationTimeout,
            Dictionary<string, ProviderProcessInfo> standAloneViewers)
        {
            _standAloneViewers = standAloneViewers;
            _lockObject = new object();
            _viewProviderProxyStarter = new ViewProviderProxyStarter(_standAloneViewers, operationTimeout,
                minOperationTimeout, defaultOperationTimeout);
        }

        public TimeSpan OperationTimeout
        {
            get => _viewProviderProxyStarter.OperationTimeout;
            set => _viewProviderProxyStarter.OperationTimeout = value;
        }

        public ViewProviderProxy GetViewProvider(ServiceCallbackOwnerInfo ownerInfo, out ProviderProcessInfo result)
        {
            lock (_lockObject)
            {
                var typeName = ownerInfo.GetTypeName();

                // A found entry whose service is gone, or whose program is not installed, still
                // comes back in result, so the later steps reuse it instead of adding the same key
                // again.
                var viewProvider = FindFreeViewProvider(typeName, out result);
                if (viewProvider != null)
                    return viewProvider;

                // An async owner that supports async mode gets null here when no stand-alone
                // switch is pending; if no entry exists yet, none is registered on this call.
                if (ownerInfo.Async && ownerInfo.Owner.AsyncModeSupported && (result == null ||
                                                                              !result.OwnerInfo.Type
                                                                                  .NeedChangeStandAlone))
                    return null;

                if (result == null)
                    result = CreateProviderProcessInfo(ownerInfo, typeName);

                return CreateViewProvider(ownerInfo, typeName, result);
            }
        }

        private ViewProviderProxy FindFreeViewProvider(string type, out ProviderProcessInfo processInfo)
        {
            // A missing or unreachable service gives no proxy, but the entry (or null) is still
            // handed out so that the caller can restart that process.
            if (!_standAloneViewers.TryGetValue(type, out var result) || !result.Service.IsServiceExists())
            {
                processInfo = result;
                return null;
            }

            processInfo = result;
            var viewProvider = new ViewProviderProxy(result.Service);

            return !viewProvider.CheckInstalledProgram(result, type, _standAloneViewers) ? null : viewProvider;
        }

        private ViewProviderProxy CreateViewProvider(ServiceCallbackOwnerInfo ownerInfo,
            string typeName, ProviderProcessInfo processInfo)
        {
            // An async-capable owner normally gets null at once while the provider starts on the
            // thread pool and later calls DoShowPreview on the queued owners. When a stand-alone
            // switch is pending and valid, the start runs synchronously instead.
            if (ownerInfo.Owner.AsyncModeSupported)
            {
                if (!processInfo.OwnerInfo.Type.NeedChangeStandAlone)
                {
                    _viewProviderProxyStarter.StartProvider(processInfo);
                    return null;
                }

                return processInfo.OwnerInfo.Type.IsValidStandAlone
                    ? _viewProviderProxyStarter.StartProviderImplementation(processInfo)
                    : null;
            }

            // An owner without async support blocks until the process has started. StartService
            // may retry under another stand-alone mode.
            return _viewProviderProxyStarter.StartService(processInfo, typeName);
        }

        private ProviderProcessInfo CreateProviderProcessInfo(ServiceCallbackOwnerInfo ownerInfo, string typeName)
        {
            var result = new ProviderProcessInfo(ownerInfo, typeName);
            // Add throws on an existing key; callers reach this only when the lookup returned no
            // entry. The first owner is queued so that the background start can show its preview.
            _standAloneViewers.Add(typeName, result);

            if (!result.Owners.Contains(ownerInfo.Owner))
                result.Owners.Add(ownerInfo.Owner);

            return result;
        }
    }
}

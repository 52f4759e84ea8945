using System;

using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.WCF.Formatters
{
    /// <summary>
    /// The WCF contract built for a service: the service contract interface and, when the service
    /// calls back (notify, feedback, streamed results), its callback interface.
    /// </summary>
    public sealed class ServiceInterfaceInfo
    {
        public ServiceInterfaceInfo(ServiceInfo info, Type interfaceType, Type callbackInterfaceType)
        {
            Info = info ?? throw new ArgumentNullException(nameof(info));
            InterfaceType = interfaceType ?? throw new ArgumentNullException(nameof(interfaceType));
            CallbackInterfaceType = callbackInterfaceType;
        }

        public ServiceInfo Info { get; }

        public Type InterfaceType { get; }

        /// <summary>
        /// Null when the contract has no callback.
        /// </summary>
        public Type CallbackInterfaceType { get; }
    }
}

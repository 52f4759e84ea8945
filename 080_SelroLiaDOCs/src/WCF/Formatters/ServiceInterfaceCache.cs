using System.Collections.Generic;

using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.RPC.Services;

namespace SelroLia.DOCs.WCF.Formatters
{
    /// <summary>
    /// One WCF contract per service in the process: the client and the server of a service use
    /// the same generated interface (its type name is fixed by the service name, so it can be
    /// defined only once in the dynamic assembly).
    /// </summary>
    internal static class ServiceInterfaceCache
    {
        private static readonly Dictionary<string, ServiceInterfaceInfo> _interfaces = new Dictionary<string, ServiceInterfaceInfo>();

        public static ServiceInterfaceInfo GetInterface(ServiceInfo info, List<ServiceMethod> methods)
        {
            string key = info.Namespace + "." + info.Name;

            lock (_interfaces)
            {
                if (!_interfaces.TryGetValue(key, out var result))
                {
                    result = ClientInterfaceBuilder.GetInterface(info, methods);
                    _interfaces.Add(key, result);
                }

                return result;
            }
        }
    }
}

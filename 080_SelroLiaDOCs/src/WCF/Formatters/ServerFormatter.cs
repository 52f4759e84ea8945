using System;

using SelroLia.DOCs.RPC.Generator;
using SelroLia.DOCs.RPC.Server;

namespace SelroLia.DOCs.WCF.Formatters
{
    /// <summary>
    /// Builds the WCF server definition of a service implementation T (a class deriving from a
    /// generated server class). Like ClientFormatter, a failure while building is kept and
    /// reported when the definition is asked for.
    /// </summary>
    public abstract class ServerFormatter<T> : IServerFormatter
    {
        static ServerFormatter()
        {
            ServerFormatter<T> result;

            try
            {
                result = new BuiltinServerFormatter<T>();
            }
            catch (Exception e)
            {
                result = new ErrorServerFormatter<T>(e);
            }

            Default = result;
        }

        public static ServerFormatter<T> Default { get; }

        public abstract WcfServerDefinition CreateServerDefinition(ServiceConfiguration service);
    }

    /// <summary>
    /// Generates the WCF service type once per implementation: the contract interface from the
    /// server's operations (shared with a client of the same service in this process) and the
    /// service class (ServerBuilder) that forwards to the implementation.
    /// </summary>
    internal sealed class BuiltinServerFormatter<T> : ServerFormatter<T>
    {
        private readonly WcfServerDefinition _definition;

        public BuiltinServerFormatter()
        {
            Type serverBaseType = ServerStructure.GetServiceType(typeof(T));
            var methods = ServerStructure.GetMethods(serverBaseType);
            var interfaceInfo = ServiceInterfaceCache.GetInterface(ServiceTypes.GetServiceInfo(serverBaseType), methods);
            Type serverType = ServerBuilder.Build(serverBaseType, methods, typeof(T), interfaceInfo);

            _definition = new WcfServerDefinition(serverType, interfaceInfo.InterfaceType);
        }

        public override WcfServerDefinition CreateServerDefinition(ServiceConfiguration service)
        {
            return _definition;
        }
    }
}

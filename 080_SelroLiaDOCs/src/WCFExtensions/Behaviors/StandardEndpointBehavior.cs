using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace SelroLia.DOCs.WCFExtensions.Behaviors
{
    /// <summary>
    /// The endpoint behaviour of the standard (data contract) serializer: every operation of the
    /// contract resolves types through StandardDataContractResolver and may carry object graphs of
    /// any size. EndpointConfigurator adds it when no other serializer configured the endpoint.
    /// </summary>
    public sealed class StandardEndpointBehavior : IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) => Configure(endpoint);

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) => Configure(endpoint);

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        private static void Configure(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                var serializer = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (serializer == null)
                    continue;

                serializer.DataContractResolver = StandardDataContractResolver.Instance;
                serializer.MaxItemsInObjectGraph = int.MaxValue;
            }
        }
    }
}

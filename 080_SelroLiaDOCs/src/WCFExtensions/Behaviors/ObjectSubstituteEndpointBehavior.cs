/*
 * Attaches one date-kind surrogate to every operation of a WCF endpoint, on both the client and
 * service side. The constructor builds that surrogate from two DateTimeKind values.
 * ApplyClientBehavior and ApplyDispatchBehavior both walk the contract's operations and set the
 * same surrogate instance on each DataContractSerializerOperationBehavior they find. The other two
 * IEndpointBehavior members do nothing.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace SelroLia.DOCs.WCFExtensions.Behaviors
{
    public sealed class ObjectSubstituteEndpointBehavior : IEndpointBehavior
    {
        private readonly ObjectSubstituteSurrogate _surrogate;

        /// <summary>
        /// By default, objects are transformed with Utc when written and with Local when read.
        /// </summary>
        public ObjectSubstituteEndpointBehavior()
            : this(DateTimeKind.Utc, DateTimeKind.Local)
        {
        }
        public ObjectSubstituteEndpointBehavior(DateTimeKind dateTimeKindToSerialize, DateTimeKind dateTimeKindToDeserialize)
        {
            _surrogate = new ObjectSubstituteSurrogate
            {
                DateTimeKindToSerialize = dateTimeKindToSerialize,
                DateTimeKindToDeserialize = dateTimeKindToDeserialize,
            };
        }

        void IEndpointBehavior.AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
            // Реализация не требуется
        }

        void IEndpointBehavior.ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) => 
            InsertObjectSubstitute(endpoint);

        void IEndpointBehavior.ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) =>
            InsertObjectSubstitute(endpoint);

        void IEndpointBehavior.Validate(ServiceEndpoint endpoint)
        {
            // Реализация не требуется
        }

        void InsertObjectSubstitute(ServiceEndpoint serviceEndpoint)
        {
            foreach (var operation in serviceEndpoint.Contract.Operations)
                InsertObjectSubstitute(operation);
        }

        void InsertObjectSubstitute(OperationDescription operation)
        {
            // Find returns null when the operation has no data-contract serializer behavior, so
            // that operation keeps its serializer unchanged.
            var behaviour = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
            if (behaviour != null)
                behaviour.DataContractSurrogate = _surrogate;
        }
    }
}

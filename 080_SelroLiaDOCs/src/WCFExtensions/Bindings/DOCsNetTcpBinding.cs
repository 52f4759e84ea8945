/*
 * Extends NetTcpBinding with a traffic meter, a compression algorithm and a data serializer
 * algorithm, exposed through IDOCsBinding. The constructor sets the security and transfer modes,
 * then calls the Optimize extension. CreateBindingElements passes the base element collection
 * through OnCreateBindingElements.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.WCFExtensions.Bindings
{
    public class DOCsNetTcpBinding : NetTcpBinding, IDOCsBinding
    {
        public DOCsNetTcpBinding(
            ITrafficMeter trafficMeter,
            CompressionAlgorithm compression,
            DataSerializerAlgorithm dataSerializer,
            SecurityMode mode = SecurityMode.Transport,
            TransferMode transferMode = TransferMode.Buffered)
        {
            TrafficMeter = trafficMeter;
            CompressionAlgorithm = compression;
            DataSerializerAlgorithm = dataSerializer;
            Security.Mode = mode;
            TransferMode = transferMode;

            // Called last, after the security mode, the transfer mode and the custom properties
            // have all been assigned.
            this.Optimize();
        }

        /// <summary>
        /// Shortcut that uses Uncompressed compression and DataSerializerAlgorithm.None.
        /// </summary>
        public DOCsNetTcpBinding(
            ITrafficMeter trafficMeter,
            SecurityMode mode = SecurityMode.Transport,
            TransferMode transferMode = TransferMode.Buffered)
            : this(trafficMeter, CompressionAlgorithm.Uncompressed, DataSerializerAlgorithm.None, mode, transferMode)
        {}

        public override BindingElementCollection CreateBindingElements() =>
            this.OnCreateBindingElements(base.CreateBindingElements());

        public ITrafficMeter TrafficMeter { get; }
        public CompressionAlgorithm CompressionAlgorithm { get; }
        public DataSerializerAlgorithm DataSerializerAlgorithm { get; }
    }
}

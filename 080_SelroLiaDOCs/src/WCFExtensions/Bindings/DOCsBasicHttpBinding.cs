/*
 * A BasicHttpBinding that records a traffic meter and a compression and serializer choice,
 * maximises its limits through Optimize, and routes its encoder through the DOCs encoding element
 * whenever WCF builds its channel stack.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.WCFExtensions.Bindings
{
	public class DOCsBasicHttpBinding : BasicHttpBinding, IDOCsBinding
	{
		public DOCsBasicHttpBinding(ITrafficMeter trafficMeter, CompressionAlgorithm compression, DataSerializerAlgorithm dataSerializer,
			BasicHttpSecurityMode mode = BasicHttpSecurityMode.None,
			TransferMode transferMode = TransferMode.Streamed)
		{
			TrafficMeter = trafficMeter;
		    CompressionAlgorithm = compression;
		    DataSerializerAlgorithm = dataSerializer;
			Security.Mode = mode;
			TransferMode = transferMode;

			// Runs after TransferMode is set, so the limits are raised for the chosen mode.
			// Callers such as SetHttpStreamedBinding may lower them again afterwards.
			this.Optimize();
		}

        public DOCsBasicHttpBinding(ITrafficMeter trafficMeter,
			BasicHttpSecurityMode mode = BasicHttpSecurityMode.None,
			TransferMode transferMode = TransferMode.Streamed)
            : this(trafficMeter, CompressionAlgorithm.None, DataSerializerAlgorithm.None, mode, transferMode)
        {
        }
		
		public override BindingElementCollection CreateBindingElements()
		{
			return this.OnCreateBindingElements(base.CreateBindingElements());
		}

		public ITrafficMeter TrafficMeter { get; }

		public CompressionAlgorithm CompressionAlgorithm { get; }

		public DataSerializerAlgorithm DataSerializerAlgorithm { get; }
	}
}

/*
 * A WSDualHttpBinding with security switched off and maximised limits. It carries a traffic meter
 * and a compression and serializer choice, and wraps its encoder in the DOCs encoding element on
 * each CreateBindingElements call.
 */
using System.IO.Compression;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.WCFExtensions.Bindings
{
	public class DOCsDualHttpBinding : WSDualHttpBinding, IDOCsBinding
	{
		public DOCsDualHttpBinding(ITrafficMeter trafficMeter, CompressionAlgorithm compression, DataSerializerAlgorithm dataSerializer)
		{
			TrafficMeter = trafficMeter;
		    CompressionAlgorithm = compression;
		    DataSerializerAlgorithm = dataSerializer;
			Security.Mode = WSDualHttpSecurityMode.None;

			this.Optimize();
		}

	    /// <summary>
	    /// Shorthand that leaves both compression and serialization at None.
	    /// </summary>
	    public DOCsDualHttpBinding(ITrafficMeter trafficMeter)
	        : this(trafficMeter, CompressionAlgorithm.None, DataSerializerAlgorithm.None)
	    {
	    }

		/// <summary>
		/// WCF calls this each time it builds channels, so the wrapping is redone on every fresh
		/// element collection.
		/// </summary>
		public override BindingElementCollection CreateBindingElements()
		{
			return this.OnCreateBindingElements(base.CreateBindingElements());
		}

		public ITrafficMeter TrafficMeter { get; }

		public CompressionAlgorithm CompressionAlgorithm { get; }

		public DataSerializerAlgorithm DataSerializerAlgorithm { get; }
	}
}

/*
 * Declares the extra settings a DOCs binding exposes: a traffic meter, a compression algorithm and
 * a data serializer algorithm.
 */
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.WCFExtensions.Bindings
{
    public interface IDOCsBinding
    {
        ITrafficMeter TrafficMeter { get; }

        CompressionAlgorithm CompressionAlgorithm { get; }

        DataSerializerAlgorithm DataSerializerAlgorithm { get; }
    }
}

/*
 * Counts bytes sent and received, compressed and uncompressed, and reports the compressed share of
 * each direction as read-only percentages.
 */
namespace SelroLia.DOCs.Common
{
    public interface ITrafficMeter
    {
        long BytesSent { get; set; }
        long BytesReceived { get; set; }
        long UnzippedBytesSent { get; set; }
        long UnzippedBytesReceived { get; set; }
        double SentPercentsZipped { get; }
        double ReceivedPercentsZipped { get; }
    }
}

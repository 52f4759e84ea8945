/*
 * Counts the bytes written through a wrapped stream on a traffic meter's UnzippedBytesSent total,
 * leaving reads uncounted.
 */
using System.IO;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.WCFExtensions
{
    internal sealed class UnzippedBytesSentTrafficMeterStream : TrafficMeterStream
    {
        public static Stream Create(Stream innerStream, ITrafficMeter trafficMeter)
        {
            // A null meter means no counting, so the inner stream is returned unwrapped.
            if (trafficMeter == null)
                return innerStream;

            return new UnzippedBytesSentTrafficMeterStream(innerStream, trafficMeter);
        }
        
        private UnzippedBytesSentTrafficMeterStream(Stream innerStream, ITrafficMeter trafficMeter)
            : base(innerStream, trafficMeter)
        {
        }
        
        /// <summary>
        /// Empty on purpose; reads belong to the received-side meter stream.
        /// </summary>
        protected sealed override void OnRead(int bytesRead)
        {
        }
        
        protected sealed override void OnWrite(int bytesWrite)
        {
            // Each reported write adds to the running total, so writes of 200 and then 30 bytes
            // add 230.
            _trafficMeter.UnzippedBytesSent += bytesWrite;
        }
    }
}

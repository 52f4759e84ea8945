/*
 * Counts the bytes read through a wrapped stream on a traffic meter's UnzippedBytesReceived total,
 * leaving writes uncounted.
 */
using System.IO;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.WCFExtensions
{
    internal sealed class UnzippedBytesReceivedTrafficMeterStream : TrafficMeterStream
    {
        public static Stream Create(Stream innerStream, ITrafficMeter trafficMeter)
        {
            // With no meter there is nothing to record, so the caller gets the inner stream itself
            // and no wrapper is added.
            if (trafficMeter == null)
                return innerStream;

            return new UnzippedBytesReceivedTrafficMeterStream(innerStream, trafficMeter);
        }
        
        private UnzippedBytesReceivedTrafficMeterStream(Stream innerStream, ITrafficMeter trafficMeter)
            : base(innerStream, trafficMeter)
        {
        }
        
        protected sealed override void OnRead(int bytesRead)
        {
            // The count accumulates: reads of 100 and then 50 bytes add 150, and a zero-byte read
            // adds nothing.
            _trafficMeter.UnzippedBytesReceived += bytesRead;
        }
        
        /// <summary>
        /// Empty on purpose; only received bytes are counted here.
        /// </summary>
        protected sealed override void OnWrite(int bytesWrite)
        {
        }
    }
}

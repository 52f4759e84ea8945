/*
 * Exposes a ServerConnection's traffic counters through ITrafficMeter; every property reads from
 * the wrapped connection and each setter writes straight to it, so the meter holds no counts of
 * its own.
 */
using System;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Internal.Connection
{
    internal sealed class TrafficMeter : ITrafficMeter
    {
        internal TrafficMeter( ServerConnection connection )
        {
            // A null connection is refused at once, so later property access can use Connection
            // without checking.
            Connection = connection ?? throw new ArgumentNullException( nameof( connection ) );
        }

        public ServerConnection Connection { get; }

        public long BytesSent
        {
            get => Connection.BytesSent;
            set => Connection.BytesSent = value;
        }
        public long BytesReceived
        {
            get => Connection.BytesReceived;
            set => Connection.BytesReceived = value;
        }
        public long UnzippedBytesSent
        {
            get => Connection.UnzippedBytesSent;
            set => Connection.UnzippedBytesSent = value;
        }
        public long UnzippedBytesReceived
        {
            get => Connection.UnzippedBytesReceived;
            set => Connection.UnzippedBytesReceived = value;
        }

        /// <summary>
        /// The two percentages have no setter; they are whatever the connection reports.
        /// </summary>
        public double SentPercentsZipped => Connection.SentPercentsZipped;

        public double ReceivedPercentsZipped => Connection.ReceivedPercentsZipped;
    }
}

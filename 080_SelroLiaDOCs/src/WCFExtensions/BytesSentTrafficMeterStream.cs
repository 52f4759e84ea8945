/*
 * Wraps a stream so that each count passed to OnWrite is added to the meter's BytesSent, while
 * read counts are ignored.
 */
using System.IO;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.WCFExtensions
{
	internal sealed class BytesSentTrafficMeterStream : TrafficMeterStream
	{
		private BytesSentTrafficMeterStream(Stream innerStream, ITrafficMeter trafficMeter) :
			base(innerStream, trafficMeter)
		{
		}

		/// <summary>
		/// A null meter yields the inner stream itself, adding no wrapper layer.
		/// </summary>
		public static Stream Create(Stream innerStream, ITrafficMeter trafficMeter) =>
			trafficMeter != null ? new BytesSentTrafficMeterStream(innerStream, trafficMeter) : innerStream;

		protected sealed override void OnRead(int bytesRead)
		{
		}

		protected sealed override void OnWrite(int bytesWrite) => _trafficMeter.BytesSent += bytesWrite;
	}
}

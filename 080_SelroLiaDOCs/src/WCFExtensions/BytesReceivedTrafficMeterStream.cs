/*
 * Wraps a stream so that each count passed to OnRead is added to the meter's BytesReceived, while
 * write counts are ignored.
 */
using System.IO;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.WCFExtensions
{
	internal sealed class BytesReceivedTrafficMeterStream : TrafficMeterStream
	{
		private BytesReceivedTrafficMeterStream(Stream innerStream, ITrafficMeter trafficMeter) :
			base(innerStream, trafficMeter)
		{
		}

		/// <summary>
		/// With a null meter the inner stream comes back unwrapped, so callers need no null check
		/// of their own.
		/// </summary>
		public static Stream Create(Stream innerStream, ITrafficMeter trafficMeter) =>
			trafficMeter != null ? new BytesReceivedTrafficMeterStream(innerStream, trafficMeter) : innerStream;

		protected sealed override void OnRead(int bytesRead) => _trafficMeter.BytesReceived += bytesRead;

		protected sealed override void OnWrite(int bytesWrite)
		{
		}
	}
}

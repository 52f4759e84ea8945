/*
 * Holds a notify message and serializes it on first demand, keeping the bytes so later reads reuse
 * them.
 */
using System;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.RPC.Discovery
{
	/// <summary>
	/// Сообщение.
	/// </summary>
	sealed class DiscoveryServiceData
	{
		/// <summary>
		/// Stays empty until SerializedNotify is first read.
		/// </summary>
		private ArraySegment<byte>? _serializedNotify;

		#region Конструктор

		public DiscoveryServiceData(NotifyMessage notify)
		{
			this.Notify = notify ?? throw new ArgumentNullException(nameof(notify));
		}

		#endregion

		#region Свойства

		public NotifyMessage Notify { get; }
		public ArraySegment<byte> SerializedNotify
		{
			get
			{
				var sn = _serializedNotify;
				if (sn.HasValue)
					return sn.Value;

				// Runs on the first read only, and stores the segment for later calls.
				sn = MessageSerializer.Serialize((SearchMessage)Notify);
				_serializedNotify = sn;

				return sn.Value;
			}
		}
		#endregion

		#region Параметры

		#endregion

	}
}

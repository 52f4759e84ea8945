/*
 * Converts SearchMessage objects, including NotifyMessage, to and from byte segments using
 * delegates fetched once from DataSerializerManager. Callers return each serialized segment to
 * ArrayBuffers<byte> after sending it.
 */
using System;

using SelroLia.DOCs.Common.DataSerializers;

namespace SelroLia.DOCs.RPC.Discovery
{
	static class MessageSerializer
	{
		#region Поля

		private static readonly Func<SearchMessage, ArraySegment<byte>> _serializer = DataSerializerManager.GetDefaultCustomSegmentSerializer<SearchMessage>();
		private static readonly Func<ArraySegment<byte>, SearchMessage> _deserializer = DataSerializerManager.GetDefaultCustomSegmentDeserializer<SearchMessage>();

		#endregion

		#region Методы

		public static ArraySegment<byte> Serialize(SearchMessage message)
		{
			return _serializer(message);
		}

		/// <summary>
		/// Negative ports throw, but 0 is allowed; broadcast and instance-name searches send 0.
		/// </summary>
		public static ArraySegment<byte> Serialize(string serviceName, string serverName, string instanceName, int port)
		{
			if (port < 0)
				throw new ArgumentException(nameof(port));

			return Serialize(new SearchMessage(serviceName, serverName, instanceName, port));
		}

		public static ArraySegment<byte> Serialize(string serviceName)
		{
			return Serialize(new SearchMessage(serviceName));
		}

		/// <summary>
		/// Reads only the first bytesCount bytes, and the segment shares the array instead of
		/// copying it.
		/// </summary>
		public static SearchMessage Deserialize(byte[] bytes, int bytesCount)
		{
			return _deserializer(new ArraySegment<byte>(bytes, 0, bytesCount));
		}

		#endregion
	}
}

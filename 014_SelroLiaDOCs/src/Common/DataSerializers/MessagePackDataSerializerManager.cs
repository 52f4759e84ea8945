using System;
using System.IO;
using System.ServiceModel.Description;

using MessagePack;
using MessagePack.Resolvers;

using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Common.DataSerializers
{
	/// <summary>
	/// MessagePack (the MessagePack package). The contract types serialize as the data contract
	/// serializers take them: a [DataContract] type by its DataMember order, a type without a
	/// contract by its public members (contractless), and a DateTime keeps its kind.
	/// </summary>
	internal sealed class MessagePackDataSerializerManager : IDataSerializerManager
	{
		private static readonly MessagePackSerializerOptions _options = MessagePackSerializerOptions.Standard
			.WithResolver(CompositeResolver.Create(NativeDateTimeResolver.Instance, ContractlessStandardResolver.Instance));

		public DataSerializerAlgorithm Algorithm => DataSerializerAlgorithm.MessagePack;

		public void Prepare<T>() => _options.Resolver.GetFormatterWithVerify<T>();

		public Func<T, byte[]> GetSerializer<T>() => value => MessagePackSerializer.Serialize(value, _options);

		public Func<byte[], T> GetDeserializer<T>()
			=> bytes => MessagePackSerializer.Deserialize<T>(bytes ?? throw new ArgumentNullException(nameof(bytes)), _options);

		public Func<T, ArraySegment<byte>> GetSegmentSerializer<T>()
		{
			return value =>
			{
				// As the data contract serializers do, the bytes are handed over in a pooled array,
				// which the transport gives back once it has sent them.
				byte[] bytes = MessagePackSerializer.Serialize(value, _options);
				var buffer = ArrayBuffers<byte>.RentCheck(bytes.Length);
				Buffer.BlockCopy(bytes, 0, buffer, 0, bytes.Length);
				return new ArraySegment<byte>(buffer, 0, bytes.Length);
			};
		}

		public Func<ArraySegment<byte>, T> GetSegmentDeserializer<T>()
		{
			return segment =>
			{
				if (segment.Array == null)
					throw new ArgumentNullException(nameof(segment));
				return MessagePackSerializer.Deserialize<T>(new ReadOnlyMemory<byte>(segment.Array, segment.Offset, segment.Count), _options);
			};
		}

		public Action<Stream, T> GetStreamSerializer<T>()
			=> (stream, value) => MessagePackSerializer.Serialize(stream ?? throw new ArgumentNullException(nameof(stream)), value, _options);

		public Func<Stream, T> GetStreamDeserializer<T>()
			=> stream => MessagePackSerializer.Deserialize<T>(stream ?? throw new ArgumentNullException(nameof(stream)), _options);

		/// <summary>
		/// Not asked: built in, as the data contract algorithms are, the algorithm leaves a WCF
		/// endpoint WCF's standard data contract behaviour (DataSerializerManager.ConfigureEndpoint).
		/// </summary>
		public void ConfigureEndpoint(ServiceEndpoint endpoint)
		{
		}
	}
}

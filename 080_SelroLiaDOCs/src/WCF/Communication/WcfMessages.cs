/*
 * Serialization helpers for the WCF message types. Overloads that take a DataSerializerAlgorithm
 * use it as given. The single-argument overloads read the algorithm from the encoder of the
 * current incoming message, so they work only inside a service operation. Either way, the
 * algorithm goes through GetCustomDataSerializerAlgorithm before the delegate is looked up.
 */
using System;
using System.ServiceModel;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.WCFExtensions;

namespace SelroLia.DOCs.WCF.Communication
{
	internal static class WcfMessages
	{
		public static Byte[] Serialize<TData>(TData data, DataSerializerAlgorithm dataSerializer)
		{
			dataSerializer = DataSerializerManager.GetCustomDataSerializerAlgorithm(dataSerializer);
			return DataSerializerManager.GetSerializer<TData>(dataSerializer).Invoke(data);
		}

		public static Byte[] Serialize<TData>(TData data) =>
			DataSerializerManager.GetSerializer<TData>(
				DataSerializerManager.GetCustomDataSerializerAlgorithm(GetDataSerializerAlgorithm())).Invoke(data);

		public static TData Deserialize<TData>(Byte[] bytes, DataSerializerAlgorithm dataSerializer)
		{
			dataSerializer = DataSerializerManager.GetCustomDataSerializerAlgorithm(dataSerializer);
			return DataSerializerManager.GetDeserializer<TData>(dataSerializer).Invoke(bytes);
		}

		public static TData Deserialize<TData>(Byte[] bytes) =>
			DataSerializerManager.GetDeserializer<TData>(
				DataSerializerManager.GetCustomDataSerializerAlgorithm(GetDataSerializerAlgorithm())).Invoke(bytes);

		/// <summary>
		/// Turns a stream response into a Message with the deserialized payload and the same
		/// stream; a null response gives an empty Message.
		/// </summary>
		public static Message<TResponse> GetMessage<TResponse>(this DataStreamResponseMessage message, ServiceClient client) =>
			message != null
				? Message.Create(message.GetData<TResponse>(client), message.Stream)
				: Message.Create<TResponse>();

		/// <summary>
		/// Returns the default enum value when the incoming encoder is not a DOCsMessageEncoder;
		/// OperationContext.Current must be set.
		/// </summary>
		public static DataSerializerAlgorithm GetDataSerializerAlgorithm()
		{
			if (OperationContext.Current.IncomingMessageProperties.Encoder is DOCsMessageEncoder encoder)
			{
				return encoder.Binding.DataSerializerAlgorithm;
			}

			return default(DataSerializerAlgorithm);
		}
	}
}

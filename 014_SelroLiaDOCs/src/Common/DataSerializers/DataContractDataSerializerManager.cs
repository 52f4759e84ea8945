using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.ServiceModel.Description;
using System.Text;
using System.Xml;

using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Common.DataSerializers
{
	/// <summary>
	/// The serializers built on the framework's data contract serializers: XML text (Text and
	/// XmlFxc), WCF binary XML (SystemBinary) and JSON (Json). One serializer is made per type and
	/// kept. The endpoint needs nothing of its own: WCF's standard data contract behaviour serves
	/// these contracts.
	/// </summary>
	internal sealed class DataContractDataSerializerManager : IDataSerializerManager
	{
		private readonly ConcurrentDictionary<Type, XmlObjectSerializer> _serializers = new ConcurrentDictionary<Type, XmlObjectSerializer>();

		public DataContractDataSerializerManager(DataSerializerAlgorithm algorithm)
		{
			switch (algorithm)
			{
				case DataSerializerAlgorithm.Text:
				case DataSerializerAlgorithm.XmlFxc:
				case DataSerializerAlgorithm.SystemBinary:
				case DataSerializerAlgorithm.Json:
					Algorithm = algorithm;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(algorithm), algorithm, null);
			}
		}

		public DataSerializerAlgorithm Algorithm { get; }

		public void Prepare<T>() => GetObjectSerializer(typeof(T));

		public Func<T, byte[]> GetSerializer<T>()
		{
			var serializer = GetObjectSerializer(typeof(T));
			return value =>
			{
				using (var stream = new MemoryStream())
				{
					Write(serializer, stream, value);
					return stream.ToArray();
				}
			};
		}

		public Func<byte[], T> GetDeserializer<T>()
		{
			var serializer = GetObjectSerializer(typeof(T));
			return bytes =>
			{
				if (bytes == null)
					throw new ArgumentNullException(nameof(bytes));
				using (var stream = new MemoryStream(bytes, false))
					return Read<T>(serializer, stream);
			};
		}

		public Func<T, ArraySegment<byte>> GetSegmentSerializer<T>()
		{
			var serializer = GetObjectSerializer(typeof(T));
			return value =>
			{
				var stream = new MemoryStream();
				Write(serializer, stream, value);
				// The segment's array goes back to the shared pool once the transport has sent it,
				// so the bytes are handed over in a pooled array.
				var length = (int)stream.Length;
				var buffer = ArrayBuffers<byte>.RentCheck(length);
				Buffer.BlockCopy(stream.GetBuffer(), 0, buffer, 0, length);
				return new ArraySegment<byte>(buffer, 0, length);
			};
		}

		public Func<ArraySegment<byte>, T> GetSegmentDeserializer<T>()
		{
			var serializer = GetObjectSerializer(typeof(T));
			return segment =>
			{
				if (segment.Array == null)
					throw new ArgumentNullException(nameof(segment));
				using (var stream = new MemoryStream(segment.Array, segment.Offset, segment.Count, false))
					return Read<T>(serializer, stream);
			};
		}

		public Action<Stream, T> GetStreamSerializer<T>()
		{
			var serializer = GetObjectSerializer(typeof(T));
			return (stream, value) => Write(serializer, stream ?? throw new ArgumentNullException(nameof(stream)), value);
		}

		public Func<Stream, T> GetStreamDeserializer<T>()
		{
			var serializer = GetObjectSerializer(typeof(T));
			return stream => Read<T>(serializer, stream ?? throw new ArgumentNullException(nameof(stream)));
		}

		public void ConfigureEndpoint(ServiceEndpoint endpoint)
		{
		}

		private XmlObjectSerializer GetObjectSerializer(Type type)
			=> _serializers.GetOrAdd(type, CreateObjectSerializer);

		private XmlObjectSerializer CreateObjectSerializer(Type type)
		{
			if (Algorithm == DataSerializerAlgorithm.Json)
				return new DataContractJsonSerializer(type);

			return new DataContractSerializer(type, GetCollectionKnownTypes(type), Int32.MaxValue, false, false, null);
		}

		/// <summary>
		/// A collection interface among the type's generic arguments (a request's read-only id list)
		/// or among their collection data members (a load settings' hierarchy parameters) is sent as
		/// the array it holds, so that array type is known (a list has the same contract name, so
		/// only one of the two can be).
		/// </summary>
		private static IEnumerable<Type> GetCollectionKnownTypes(Type type)
		{
			if (!type.IsGenericType)
				return Type.EmptyTypes;

			return type.GetGenericArguments()
				.SelectMany(a => GetCollectionMembers(a).Select(p => p.PropertyType).Prepend(a))
				.Where(IsCollectionInterface)
				.Select(a => a.GetGenericArguments()[0].MakeArrayType())
				.Distinct()
				.ToList();
		}

		private static bool IsCollectionInterface(Type type)
			=> type.IsInterface && type.IsGenericType && type.GetGenericArguments().Length == 1
				&& typeof(IEnumerable<>).MakeGenericType(type.GetGenericArguments()[0]).IsAssignableFrom(type);

		private static IEnumerable<System.Reflection.PropertyInfo> GetCollectionMembers(Type type)
			=> type.GetProperties().Where(p => p.CanWrite && IsCollectionInterface(p.PropertyType) && Attribute.IsDefined(p, typeof(DataMemberAttribute)));

		/// <summary>
		/// A list or set given for such a collection interface, as a parameter or as a collection
		/// data member of a parameter, is copied into the array it holds before it is written.
		/// </summary>
		private static void PutCollectionsInArrays(object value)
		{
			if (value == null || !value.GetType().IsGenericType)
				return;

			// The properties are looked up once per type: every call's parameters pass here. A
			// parameter's own members go with the parameter's property (null for the request's own).
			var properties = _collectionProperties.GetOrAdd(value.GetType(), type => type.GetProperties()
				.Where(p => p.CanWrite && IsCollectionInterface(p.PropertyType)).Select(p => ((System.Reflection.PropertyInfo)null, p))
				.Concat(type.GetProperties().Where(p => type.GetGenericArguments().Contains(p.PropertyType)).SelectMany(p => GetCollectionMembers(p.PropertyType).Select(m => (p, m))))
				.ToArray());
			foreach (var (parameter, property) in properties)
			{
				var owner = parameter == null ? value : parameter.GetValue(value);
				var items = owner == null ? null : property.GetValue(owner);
				if (items != null && !items.GetType().IsArray)
					property.SetValue(owner, _toArray.MakeGenericMethod(property.PropertyType.GetGenericArguments()[0]).Invoke(null, new[] { items }));
			}
		}

		private static readonly ConcurrentDictionary<Type, (System.Reflection.PropertyInfo, System.Reflection.PropertyInfo)[]> _collectionProperties = new ConcurrentDictionary<Type, (System.Reflection.PropertyInfo, System.Reflection.PropertyInfo)[]>();

		private static readonly System.Reflection.MethodInfo _toArray = typeof(Enumerable).GetMethod(nameof(Enumerable.ToArray));

		private void Write<T>(XmlObjectSerializer serializer, Stream stream, T value)
		{
			PutCollectionsInArrays(value);

			// The writers leave the stream open: the caller owns it.
			XmlDictionaryWriter writer;
			switch (Algorithm)
			{
				case DataSerializerAlgorithm.SystemBinary:
					writer = XmlDictionaryWriter.CreateBinaryWriter(stream, null, null, false);
					break;
				case DataSerializerAlgorithm.Json:
					writer = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, false);
					break;
				default:
					writer = XmlDictionaryWriter.CreateTextWriter(stream, Encoding.UTF8, false);
					break;
			}

			using (writer)
			{
				serializer.WriteObject(writer, value);
				writer.Flush();
			}
		}

		private T Read<T>(XmlObjectSerializer serializer, Stream stream)
		{
			XmlDictionaryReader reader;
			switch (Algorithm)
			{
				case DataSerializerAlgorithm.SystemBinary:
					reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max);
					break;
				case DataSerializerAlgorithm.Json:
					reader = JsonReaderWriterFactory.CreateJsonReader(stream, XmlDictionaryReaderQuotas.Max);
					break;
				default:
					reader = XmlDictionaryReader.CreateTextReader(stream, XmlDictionaryReaderQuotas.Max);
					break;
			}

			// The reader is not closed, so a stream of the caller stays open.
			return (T)serializer.ReadObject(reader);
		}
	}
}

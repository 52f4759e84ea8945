using System;
using System.Collections.Concurrent;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Common.TextSerializers
{
	/// <summary>
	/// The XML serializers of the types written as XML. A type is registered once (building an
	/// XmlSerializer is costly); the serializer is then shared by every write and read of the type.
	/// </summary>
	public partial class XmlDataWriter
	{
		private static readonly ConcurrentDictionary<Type, XmlSerializer> _serializers = new ConcurrentDictionary<Type, XmlSerializer>();

		public static void Register<T>()
		{
			_serializers.GetOrAdd(typeof(T), type => new XmlSerializer(type));
		}

		/// <summary>
		/// The serializer of a registered type; a type not registered throws InvalidOperationException.
		/// </summary>
		public static XmlSerializer GetSerializer<T>()
		{
			if (_serializers.TryGetValue(typeof(T), out var serializer))
				return serializer;

			throw new InvalidOperationException($"Type {typeof(T).FullName} is not registered for XML serialization");
		}
	}
}

/*
 * Turns any value into MessagePack bytes and back for the other transports of this program.
 * Serialize runs the recursive Write into a BufferWriter, and Deserialize runs the recursive Read
 * over the given bytes, reading one value from the start. The byte, segment and stream forms
 * differ only in where those bytes come from or go. The two static caches are shared by every call
 * and thread: member lists per type, and types resolved from the names carried in extensions.
 * Callers must return the array of a serialized segment to ArrayBuffers once it has been sent.
 */
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

using MessagePack;

using SelroLia.DOCs.Common.Helpers;

namespace SelroLia.DOCs.Common.DataSerializers
{
	/// <summary>
	/// The MessagePack wire format (MessagePack package) of the same data contracts the other
	/// algorithms carry: a contract object is a map of its data members by name, a collection an
	/// array, a dictionary a map, bytes (an array or a segment of one) binary. A value whose type is not the declared one (a subclass, a value
	/// held as object or as an interface) is an extension (code 10) holding its type's name and the
	/// value, so known subclasses arrive as themselves. Objects are made without their constructors,
	/// as the data contract serializer makes them, and its deserializing callbacks run.
	/// </summary>
	internal sealed class MessagePackDataSerializerManager : IDataSerializerManager
	{
		/// <summary>
		/// The extension type code of a value written with its type name; Read rejects any other
		/// extension code with a SerializationException.
		/// </summary>
		private const sbyte TypedValueCode = 10;

		/// <summary>
		/// Filled by GetMembers on first use of each type and never cleared.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, Member[]> _members = new ConcurrentDictionary<Type, Member[]>();
		/// <summary>
		/// Keyed by the name Write puts in an extension; a name that fails to resolve throws inside
		/// the factory, so it is not cached and is looked up again next time.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Type> _types = new ConcurrentDictionary<string, Type>();

		public DataSerializerAlgorithm Algorithm => DataSerializerAlgorithm.MessagePack;

		/// <summary>
		/// Builds only T's own member list ahead of time; the types of its members are built when
		/// first written or read.
		/// </summary>
		public void Prepare<T>() => GetMembers(typeof(T));

		/// <summary>
		/// ToArray copies only the Count written bytes, not the whole growing buffer.
		/// </summary>
		public Func<T, byte[]> GetSerializer<T>() => value => Serialize(value, typeof(T)).ToArray();

		public Func<byte[], T> GetDeserializer<T>() => bytes => (T)Deserialize(new ReadOnlyMemory<byte>(bytes ?? throw new ArgumentNullException(nameof(bytes))), typeof(T));

		public Func<T, ArraySegment<byte>> GetSegmentSerializer<T>()
		{
			return value =>
			{
				// The segment's array goes back to the shared pool once the transport has sent it.
				var written = Serialize(value, typeof(T));
				// The segment is bounded by written.Count, so any further room in the rented array
				// is not part of the payload.
				var buffer = ArrayBuffers<byte>.RentCheck(written.Count);
				written.WrittenSpan.CopyTo(buffer);
				return new ArraySegment<byte>(buffer, 0, written.Count);
			};
		}

		public Func<ArraySegment<byte>, T> GetSegmentDeserializer<T>()
		{
			// A default segment has no array and throws; the reader sees only the Count bytes from
			// Offset.
			return segment => (T)Deserialize(new ReadOnlyMemory<byte>(segment.Array ?? throw new ArgumentNullException(nameof(segment)), segment.Offset, segment.Count), typeof(T));
		}

		public Action<Stream, T> GetStreamSerializer<T>()
		{
			return (stream, value) =>
			{
				// The whole value is serialized before the stream is touched, so a failing value
				// writes nothing; only Count bytes of the buffer are sent.
				var written = Serialize(value, typeof(T));
				(stream ?? throw new ArgumentNullException(nameof(stream))).Write(written.Buffer, 0, written.Count);
			};
		}

		public Func<Stream, T> GetStreamDeserializer<T>()
		{
			return stream =>
			{
				// Copies the rest of the stream into memory and reads one value from its start;
				// bytes after that value are ignored.
				using (var memory = new MemoryStream())
				{
					(stream ?? throw new ArgumentNullException(nameof(stream))).CopyTo(memory);
					return (T)Deserialize(new ReadOnlyMemory<byte>(memory.GetBuffer(), 0, (int)memory.Length), typeof(T));
				}
			};
		}

		/// <summary>
		/// WCF carries its own XML contracts; MessagePack is a format of the other transports.
		/// </summary>
		public void ConfigureEndpoint(ServiceEndpoint endpoint)
		{
			// DataSerializerManager hands an endpoint to this manager because MessagePack is not
			// one of its built-in algorithms, so asking for MessagePack over WCF ends here.
			throw new NotSupportedException($"{nameof(DataSerializerAlgorithm)}.{DataSerializerAlgorithm.MessagePack} over WCF");
		}

		/// <summary>
		/// Returns the writer's buffer itself; Flush must run first, or bytes still held by the
		/// MessagePackWriter would be missing from Count.
		/// </summary>
		private static BufferWriter Serialize(object value, Type declared)
		{
			var buffer = new BufferWriter();
			var writer = new MessagePackWriter(buffer);
			Write(ref writer, value, declared);
			writer.Flush();
			return buffer;
		}

		private static object Deserialize(ReadOnlyMemory<byte> bytes, Type declared)
		{
			var reader = new MessagePackReader(bytes);
			return Read(ref reader, declared);
		}

		#region Writing

		/// <summary>
		/// A null value is nil. A value of exactly the declared type, or of the type a Nullable
		/// declares, is written plain. Any other value is wrapped: an int held as object becomes
		/// extension 10 holding its type name and then the number.
		/// </summary>
		private static void Write(ref MessagePackWriter writer, object value, Type declared)
		{
			if (value == null)
			{
				writer.WriteNil();
				return;
			}

			Type type = value.GetType();
			if (type == (Nullable.GetUnderlyingType(declared) ?? declared))
			{
				WriteValue(ref writer, value, type);
				return;
			}

			// The body goes to its own buffer first because the extension header must state its
			// length before the body.
			var buffer = new BufferWriter();
			var inner = new MessagePackWriter(buffer);
			// Type name and simple assembly name, with no version; ResolveType reads this form
			// back.
			inner.Write(type.FullName + ", " + type.Assembly.GetName().Name);
			WriteValue(ref inner, value, type);
			inner.Flush();
			writer.WriteExtensionFormatHeader(new ExtensionHeader(TypedValueCode, buffer.Count));
			writer.WriteRaw(buffer.WrittenSpan);
		}

		private static void WriteValue(ref MessagePackWriter writer, object value, Type type)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: writer.Write((bool)value); return;
				case TypeCode.Char: writer.Write((char)value); return;
				// Enum values also arrive here through their underlying type code. Signed values
				// are widened to Int64 and unsigned values to UInt64, and ReadValue narrows them
				// again.
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64: writer.Write(Convert.ToInt64(value, CultureInfo.InvariantCulture)); return;
				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
				case TypeCode.UInt64: writer.Write(Convert.ToUInt64(value, CultureInfo.InvariantCulture)); return;
				case TypeCode.Single: writer.Write((float)value); return;
				case TypeCode.Double: writer.Write((double)value); return;
				// Written as invariant text so no digits are lost, and parsed back the same way.
				case TypeCode.Decimal: writer.Write(((decimal)value).ToString(CultureInfo.InvariantCulture)); return;
				case TypeCode.String: writer.Write((string)value); return;
				// Ticks and Kind as a two-element array, so the local or UTC meaning survives.
				case TypeCode.DateTime:
					writer.WriteArrayHeader(2);
					writer.Write(((DateTime)value).Ticks);
					writer.Write((int)((DateTime)value).Kind);
					return;
			}

			switch (value)
			{
				case byte[] bytes: writer.Write(bytes); return;
				case ArraySegment<byte> segment:
					// A default segment, whose array is null, becomes nil; Read turns nil back
					// into a default segment because the declared type is a non-nullable struct.
					if (segment.Array == null)
						writer.WriteNil();
					else
						writer.Write(segment.AsSpan());
					return;
				// Sixteen bytes, read back with the Guid constructor that takes a byte array.
				case Guid guid: writer.Write(guid.ToByteArray()); return;
				case TimeSpan span: writer.Write(span.Ticks); return;
				case DateTimeOffset offset:
					writer.WriteArrayHeader(2);
					writer.Write(offset.Ticks);
					writer.Write(offset.Offset.Ticks);
					return;
				case Uri _:
				case Version _: writer.Write(value.ToString()); return;
				// Byte arrays were taken above; other arrays write each element against the
				// element type, so a subclass element is wrapped as an extension.
				case Array array:
					writer.WriteArrayHeader(array.Length);
					foreach (object item in array)
						Write(ref writer, item, type.GetElementType());
					return;
			}

			// A class carrying DataContract is written as its members even when it is enumerable.
			if (!IsContract(type) && value is IEnumerable enumerable)
			{
				// GetGenericArguments is null without IDictionary<,>; a plain IDictionary then
				// declares keys and values as object, so each non-null entry is wrapped with its
				// type.
				var dictionaryTypes = GetGenericArguments(type, typeof(IDictionary<,>));
				if (dictionaryTypes != null || value is IDictionary)
				{
					// The entries are gathered first because the map header needs their count.
					var entries = Entries(enumerable).ToList();
					writer.WriteMapHeader(entries.Count);
					foreach (var (key, item) in entries)
					{
						Write(ref writer, key, dictionaryTypes?[0] ?? typeof(object));
						Write(ref writer, item, dictionaryTypes?[1] ?? typeof(object));
					}

					return;
				}

				// Items are declared as the T of IEnumerable<T>, or as object when there is none.
				Type itemType = GetGenericArguments(type, typeof(IEnumerable<>))?[0] ?? typeof(object);
				var items = enumerable.Cast<object>().ToList();
				writer.WriteArrayHeader(items.Count);
				foreach (object item in items)
					Write(ref writer, item, itemType);
				return;
			}

			// A map from member name to value, in the order GetMembers gives.
			var members = GetMembers(type);
			writer.WriteMapHeader(members.Length);
			foreach (var member in members)
			{
				writer.Write(member.Name);
				Write(ref writer, member.GetValue(value), member.Type);
			}
		}

		/// <summary>
		/// Entries of a plain IDictionary come as DictionaryEntry; those of a generic dictionary
		/// are read through each pair's Key and Value properties.
		/// </summary>
		private static IEnumerable<(object, object)> Entries(IEnumerable dictionary)
		{
			if (dictionary is IDictionary plain)
			{
				foreach (DictionaryEntry entry in plain)
					yield return (entry.Key, entry.Value);
				yield break;
			}

			foreach (object pair in dictionary)
			{
				var pairType = pair.GetType();
				yield return (pairType.GetProperty("Key").GetValue(pair), pairType.GetProperty("Value").GetValue(pair));
			}
		}

		#endregion

		#region Reading

		/// <summary>
		/// Nil gives the default of a non-nullable value type (0 for int) and null for reference
		/// types and Nullable: for declared int?, type is int but differs from declared, so null.
		/// </summary>
		private static object Read(ref MessagePackReader reader, Type declared)
		{
			Type type = Nullable.GetUnderlyingType(declared) ?? declared;
			if (reader.TryReadNil())
				return type.IsValueType && type == declared ? Activator.CreateInstance(type) : null;

			// Anything but an extension is read as the declared type, with Nullable unwrapped.
			if (reader.NextMessagePackType != MessagePackType.Extension)
				return ReadValue(ref reader, type);

			var header = reader.ReadExtensionFormatHeader();
			if (header.TypeCode != TypedValueCode)
				throw new SerializationException($"MessagePack extension {header.TypeCode} is not a value of {declared}");

			// The inner reader covers exactly the extension's bytes, and the outer reader has
			// moved past them.
			var inner = new MessagePackReader(reader.ReadRaw(header.Length));
			Type actual = ResolveType(inner.ReadString());
			// The carried type must fit the declared one; a type name that resolves to something
			// else throws.
			if (!type.IsAssignableFrom(actual))
				throw new SerializationException($"{actual} is not a {declared}");
			return ReadValue(ref inner, actual);
		}

		private static object ReadValue(ref MessagePackReader reader, Type type)
		{
			// Checked before the type code, which for an enum is that of its underlying type;
			// unsigned enums are read as UInt64.
			if (type.IsEnum)
				return Enum.ToObject(type, IsUnsigned(Enum.GetUnderlyingType(type)) ? (object)reader.ReadUInt64() : reader.ReadInt64());

			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: return reader.ReadBoolean();
				case TypeCode.Char: return reader.ReadChar();
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
				// ChangeType narrows the Int64, and a value too large for the target type throws
				// OverflowException.
				case TypeCode.Int64: return Convert.ChangeType(reader.ReadInt64(), type, CultureInfo.InvariantCulture);
				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
				case TypeCode.UInt64: return Convert.ChangeType(reader.ReadUInt64(), type, CultureInfo.InvariantCulture);
				case TypeCode.Single: return reader.ReadSingle();
				case TypeCode.Double: return reader.ReadDouble();
				case TypeCode.Decimal: return decimal.Parse(reader.ReadString(), NumberStyles.Number, CultureInfo.InvariantCulture);
				case TypeCode.String: return reader.ReadString();
				case TypeCode.DateTime:
					// The header count is not checked; exactly two values are read.
					reader.ReadArrayHeader();
					long ticks = reader.ReadInt64();
					return new DateTime(ticks, (DateTimeKind)reader.ReadInt32());
			}

			if (type == typeof(byte[]))
				return reader.ReadBytes()?.ToArray();
			if (type == typeof(ArraySegment<byte>))
				return new ArraySegment<byte>(reader.ReadBytes().Value.ToArray());
			if (type == typeof(Guid))
				return new Guid(reader.ReadBytes().Value.ToArray());
			if (type == typeof(TimeSpan))
				return new TimeSpan(reader.ReadInt64());
			if (type == typeof(DateTimeOffset))
			{
				reader.ReadArrayHeader();
				long ticks = reader.ReadInt64();
				return new DateTimeOffset(ticks, new TimeSpan(reader.ReadInt64()));
			}
			if (type == typeof(Uri))
				return new Uri(reader.ReadString(), UriKind.RelativeOrAbsolute);
			if (type == typeof(Version))
				return new Version(reader.ReadString());

			if (type.IsArray)
			{
				Type itemType = type.GetElementType();
				// The array is sized from the header and filled element by element against the
				// element type.
				var array = Array.CreateInstance(itemType, reader.ReadArrayHeader());
				for (int i = 0; i < array.Length; i++)
					array.SetValue(Read(ref reader, itemType), i);
				return array;
			}

			// A map becomes a dictionary, and anything else a collection; contract classes fall
			// through to ReadObject.
			if (!IsContract(type) && typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(object))
				return reader.NextMessagePackType == MessagePackType.Map ? ReadDictionary(ref reader, type) : ReadCollection(ref reader, type);

			return ReadObject(ref reader, type);
		}

		private static object ReadDictionary(ref MessagePackReader reader, Type type)
		{
			// Key and value types come from IDictionary<,>, then IReadOnlyDictionary<,>, else
			// object.
			var types = GetGenericArguments(type, typeof(IDictionary<,>)) ?? GetGenericArguments(type, typeof(IReadOnlyDictionary<,>)) ?? new[] { typeof(object), typeof(object) };
			object dictionary = type.IsInterface || type.IsAbstract
				? Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(types))
				: Activator.CreateInstance(type, true);
			// Add is the typed method when there is one, so a duplicate key throws as that
			// dictionary's Add does.
			var add = dictionary.GetType().GetMethod("Add", types) ?? typeof(IDictionary).GetMethod("Add");

			int count = reader.ReadMapHeader();
			for (int i = 0; i < count; i++)
			{
				object key = Read(ref reader, types[0]);
				object value = Read(ref reader, types[1]);
				add.Invoke(dictionary, new[] { key, value });
			}

			return dictionary;
		}

		/// <summary>
		/// Items are read into a List&lt;T&gt;, returned as is when the type accepts it
		/// (IList&lt;T&gt;, IEnumerable&lt;T&gt;, List&lt;T&gt;).
		/// </summary>
		private static object ReadCollection(ref MessagePackReader reader, Type type)
		{
			Type itemType = GetGenericArguments(type, typeof(IEnumerable<>))?[0] ?? typeof(object);
			var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
			int count = reader.ReadArrayHeader();
			for (int i = 0; i < count; i++)
				list.Add(Read(ref reader, itemType));

			if (type.IsAssignableFrom(list.GetType()))
				return list;

			// A collection class: filled through its Add, or made from the items.
			if (type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null)
			{
				// A class such as HashSet<T> is made, even with a non-public constructor, and
				// filled item by item.
				object collection = Activator.CreateInstance(type, true);
				var add = type.GetMethod("Add", new[] { itemType }) ?? typeof(IList).GetMethod("Add");
				foreach (object item in list)
					add.Invoke(collection, new[] { item });
				return collection;
			}

			// Otherwise a constructor taking the list is looked for.
			return Activator.CreateInstance(type, list);
		}

		private static object ReadObject(ref MessagePackReader reader, Type type)
		{
			// Constructors and field initializers do not run; members absent from the map keep
			// their zero values. A struct is boxed, so setting its members changes the box that is
			// returned.
			object value = type.IsValueType ? Activator.CreateInstance(type) : FormatterServices.GetUninitializedObject(type);
			Invoke<OnDeserializingAttribute>(type, value);

			var members = GetMembers(type);
			int count = reader.ReadMapHeader();
			for (int i = 0; i < count; i++)
			{
				string name = reader.ReadString();
				// A name unknown to the type has its value skipped, so extra members from the
				// sender are ignored.
				var member = members.FirstOrDefault(m => m.Name == name);
				if (member == null)
				{
					reader.Skip();
					continue;
				}

				member.SetValue(value, Read(ref reader, member.Type));
			}

			Invoke<OnDeserializedAttribute>(type, value);
			return value;
		}

		/// <summary>
		/// Runs each method with the attribute, from the type itself up to its base types, passing
		/// a context of all states.
		/// </summary>
		private static void Invoke<TAttribute>(Type type, object value) where TAttribute : Attribute
		{
			var context = new StreamingContext(StreamingContextStates.All);
			for (Type current = type; current != null && current != typeof(object); current = current.BaseType)
			{
				foreach (var method in current.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (method.IsDefined(typeof(TAttribute), false))
						method.Invoke(value, new object[] { context });
				}
			}
		}

		/// <summary>
		/// Type.GetType handles the name Write wrote; failing that, each loaded assembly is asked
		/// for the part before the last comma, so "A.B, Lib" looks up "A.B".
		/// </summary>
		private static Type ResolveType(string name)
		{
			return _types.GetOrAdd(name, n => Type.GetType(n, false) ?? AppDomain.CurrentDomain.GetAssemblies()
				.Select(a => a.GetType(n.Substring(0, n.LastIndexOf(','))))
				.FirstOrDefault(t => t != null) ?? throw new SerializationException("Unknown type " + n));
		}

		private static bool IsUnsigned(Type type) => type == typeof(byte) || type == typeof(ushort) || type == typeof(uint) || type == typeof(ulong);

		#endregion

		#region Members

		/// <summary>
		/// Only the attribute on the type itself counts; a subclass without its own attribute is
		/// not a contract here.
		/// </summary>
		private static bool IsContract(Type type) => type.IsDefined(typeof(DataContractAttribute), false);

		/// <summary>
		/// The type itself when it is that generic interface, else the first such interface it
		/// implements; null when neither.
		/// </summary>
		private static Type[] GetGenericArguments(Type type, Type genericInterface)
		{
			if (type.IsGenericType && type.GetGenericTypeDefinition() == genericInterface)
				return type.GetGenericArguments();
			return type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericInterface)?.GetGenericArguments();
		}

		/// <summary>
		/// The members a type is carried with, as the data contract serializer takes them: the data
		/// members of each data contract class in the hierarchy (base first, by Order, then name);
		/// of a serializable class its fields; otherwise its public read-write properties and
		/// fields.
		/// </summary>
		private static Member[] GetMembers(Type type) => _members.GetOrAdd(type, CreateMembers);

		/// <summary>
		/// The hierarchy list runs from the topmost base down to the type, leaving out object and
		/// ValueType.
		/// </summary>
		private static Member[] CreateMembers(Type type)
		{
			const BindingFlags declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			var hierarchy = new List<Type>();
			for (Type current = type; current != null && current != typeof(object) && current != typeof(ValueType); current = current.BaseType)
				hierarchy.Insert(0, current);

			if (IsContract(type))
			{
				// Levels in base-first order, each sorted by Order, then name. A base member B and
				// derived members A with Order 1 and C with the default Order of -1 give B, C, A.
				return hierarchy.Where(IsContract).SelectMany(level => level.GetFields(declared).Cast<MemberInfo>().Concat(level.GetProperties(declared))
						.Select(m => (Member: m, Attribute: m.GetCustomAttribute<DataMemberAttribute>(false)))
						.Where(m => m.Attribute != null)
						.OrderBy(m => m.Attribute.Order).ThenBy(m => m.Attribute.Name ?? m.Member.Name, StringComparer.Ordinal)
						.Select(m => new Member(m.Member, m.Attribute.Name ?? m.Member.Name)))
					.ToArray();
			}

			if (type.IsSerializable)
			{
				// Every declared field of each level, public or not, except those marked
				// NonSerialized.
				return hierarchy.SelectMany(level => level.GetFields(declared).Where(f => !f.IsNotSerialized).Select(f => new Member(f, f.Name))).ToArray();
			}

			// Public fields and public read-write properties without indexers, inherited ones
			// included.
			return type.GetFields(BindingFlags.Instance | BindingFlags.Public).Cast<MemberInfo>()
				.Concat(type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
				.Select(m => new Member(m, m.Name))
				.ToArray();
		}

		private sealed class Member
		{
			private readonly FieldInfo _field;
			private readonly PropertyInfo _property;

			public Member(MemberInfo member, string name)
			{
				_field = member as FieldInfo;
				_property = member as PropertyInfo;
				Name = name;
				// This type is the declared type used when the member is written and read.
				Type = _field?.FieldType ?? _property.PropertyType;
			}

			public string Name { get; }

			public Type Type { get; }

			public object GetValue(object target) => _field != null ? _field.GetValue(target) : _property.GetValue(target);

			public void SetValue(object target, object value)
			{
				if (_field != null)
					_field.SetValue(target, value);
				else
					_property.SetValue(target, value);
			}
		}

		#endregion

		/// <summary>
		/// The bytes written so far, in one growing array.
		/// </summary>
		private sealed class BufferWriter : IBufferWriter<byte>
		{
			/// <summary>
			/// Public so the stream serializer writes straight from it; it starts at 256 bytes and
			/// only grows.
			/// </summary>
			public byte[] Buffer = new byte[256];

			public int Count;

			public ReadOnlySpan<byte> WrittenSpan => new ReadOnlySpan<byte>(Buffer, 0, Count);

			public byte[] ToArray() => WrittenSpan.ToArray();

			/// <summary>
			/// Count moves by what the MessagePackWriter reports it wrote into the span handed out.
			/// </summary>
			public void Advance(int count) => Count += count;

			public Memory<byte> GetMemory(int sizeHint = 0)
			{
				Ensure(sizeHint);
				return new Memory<byte>(Buffer, Count, Buffer.Length - Count);
			}

			public Span<byte> GetSpan(int sizeHint = 0)
			{
				Ensure(sizeHint);
				return new Span<byte>(Buffer, Count, Buffer.Length - Count);
			}

			/// <summary>
			/// Keeps at least one byte free and at least doubles: with Count 250 and a hint of 10,
			/// needed is 260, so 256 bytes become 512, keeping the bytes already written.
			/// </summary>
			private void Ensure(int sizeHint)
			{
				int needed = Count + Math.Max(sizeHint, 1);
				if (needed > Buffer.Length)
					Array.Resize(ref Buffer, Math.Max(needed, Buffer.Length * 2));
			}
		}
	}
}

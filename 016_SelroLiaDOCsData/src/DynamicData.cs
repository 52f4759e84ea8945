/*
 * Defines the wrapper hierarchy for a typed value behind a common base. The base gives type facts,
 * untyped access, cloning and conversions. DynamicData<T> adds typed get, set and clone, and the
 * array and list bases add collection shape and an item count. Create picks the concrete wrapper
 * for a type through a cached CompiledType. Implicit operators convert primitives to wrappers and
 * back.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Runtime.Serialization;

	[DataContract]
	[KnownType(nameof(GetKnownTypes))]
	public abstract class DynamicData
	{
		/// <summary>
		/// Holds one CompiledType per type and is shared by both Create overloads. Under contention
		/// GetOrAdd may build a spare CompiledType, but only one is kept.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, CompiledType> _builders = new ConcurrentDictionary<Type, CompiledType>();

		#region Properties.

		public abstract Type DataType { get; }

		public abstract Boolean IsNullable { get; }

		public virtual Boolean IsArray
		{
			get
			{
				return false;
			}
		}

		public virtual Boolean IsList
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// A scalar wrapper counts as one item. The array and list bases override this to give
		/// their length, or 0 when the collection is null.
		/// </summary>
		public virtual Int32 ItemsCount
		{
			get
			{
				return 1;
			}
		}

		#endregion Properties.

		#region Methods.

		public abstract object GetWrappedValue();

		/// <summary>
		/// Returns a copy typed as the base, for callers that don't know T. DynamicData&lt;T&gt;
		/// routes this call to Clone.
		/// </summary>
		public abstract DynamicData CloneWrapped();

		private static IEnumerable<Type> GetKnownTypes()
		{
			return DynamicDataTypes.GetKnownTypes();
		}

		#endregion Methods.

		#region Static methods.

		public static DynamicData Create(object value)
		{
			if (value == null)
			{
				return null;
			}

			// The key is the runtime type. Boxing drops the Nullable wrapper, so a boxed Double?
			// holding a value is looked up as Double.
			return _builders.GetOrAdd(value.GetType(), t => new CompiledType(t)).Create(value);
		}

		/// <summary>
		/// Returns null for a null reference or for a Nullable&lt;T&gt; with no value, for example
		/// Create&lt;Double?&gt;(null). Unlike the untyped overload, this one is keyed by the
		/// static type T.
		/// </summary>
		public static DynamicData<T> Create<T>(T value)
		{
			if (value == null)
			{
				return null;
			}

			return _builders.GetOrAdd(typeof(T), t => new CompiledType(t)).Create<T>(value);
		}

		private sealed class CompiledType
		{
			#region Members.

			private readonly Type _dynamicType;
			private readonly PropertyInfo _valueProperty;

			#endregion Members.

			#region Constructors.

			public CompiledType(Type type)
			{
				// The wrapper class for the value's type is found once here. Its Value property is
				// also looked up once and reused by every Create(object) call.
				_dynamicType = DynamicDataTypes.GetDynamicType(type);

				_valueProperty = _dynamicType.GetProperty("Value");
			}

			#endregion Constructors.

			#region Methods.

			public DynamicData Create(object value)
			{
				// GetUninitializedObject skips the constructor and the property initializers, so
				// Value stays at its field default until it is set just below.
				DynamicData d = (DynamicData)FormatterServices.GetUninitializedObject(_dynamicType);

				_valueProperty.SetValue(d, value, null);

				return d;
			}

			public DynamicData<T> Create<T>(T value)
			{
				DynamicData<T> d = (DynamicData<T>)FormatterServices.GetUninitializedObject(_dynamicType);

				// Sets the value through the typed SetValue without reflection. The cast above
				// throws if the wrapper class does not derive from DynamicData<T>.
				d.SetValue(value);

				return d;
			}

			#endregion Methods.
		}

		#endregion Static methods.

		#region Conversion.

		/// <summary>
		/// Returns this unchanged. NullableDoubleDynamicData overrides it to rewrap its value as a
		/// DoubleDynamicData.
		/// </summary>
		public virtual DynamicData UnwrapNullable()
		{
			return this;
		}

		public virtual String GetString()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The cast needs T to be the exact element type, so reading a DoubleArrayDynamicData with
		/// GetArray&lt;Double?&gt; throws InvalidCastException. An array wrapper returns its stored
		/// array, a list wrapper returns a new copy, and a scalar wrapper returns null.
		/// </summary>
		public T[] GetArray<T>()
		{
			if (this.IsArray)
			{
				return ((ArrayDynamicData<T>)this).GetValue();
			}
			else if (this.IsList)
			{
				return ((ListDynamicData<T>)this).GetValue().ToArray();
			}

			return null;
		}

		/// <summary>
		/// Works like GetArray in reverse. A list wrapper returns its stored list, so edits to the
		/// result change the wrapper. An array wrapper copies into a new list, and a scalar wrapper
		/// returns null.
		/// </summary>
		public List<T> GetList<T>()
		{
			if (this.IsList)
			{
				return ((ListDynamicData<T>)this).GetValue();
			}
			else if (this.IsArray)
			{
				return new List<T>(((ArrayDynamicData<T>)this).GetValue());
			}

			return null;
		}

		#endregion Conversion.

		#region Object members.

		public override String ToString()
		{
			return this.GetWrappedValue()?.ToString();
		}

		#endregion Object members.

		#region Operators.

		/// <summary>
		/// Each operator below passes the value to the matching wrapper's Create, so assigning 2.5
		/// to a DynamicData variable yields a DoubleDynamicData.
		/// </summary>
		public static implicit operator DynamicData(Boolean value)
		{
			return BooleanDynamicData.Create(value);
		}

		public static implicit operator DynamicData(Char value)
		{
			return CharDynamicData.Create(value);
		}

		public static implicit operator DynamicData(SByte value)
		{
			return SByteDynamicData.Create(value);
		}

		public static implicit operator DynamicData(Byte value)
		{
			return ByteDynamicData.Create(value);
		}

		public static implicit operator DynamicData(Int16 value)
		{
			return Int16DynamicData.Create(value);
		}

		public static implicit operator DynamicData(UInt16 value)
		{
			return UInt16DynamicData.Create(value);
		}

		public static implicit operator DynamicData(Int32 value)
		{
			return Int32DynamicData.Create(value);
		}

		public static implicit operator DynamicData(UInt32 value)
		{
			return UInt32DynamicData.Create(value);
		}

		public static implicit operator DynamicData(Int64 value)
		{
			return Int64DynamicData.Create(value);
		}

		public static implicit operator DynamicData(UInt64 value)
		{
			return UInt64DynamicData.Create(value);
		}

		public static implicit operator DynamicData(Single value)
		{
			return SingleDynamicData.Create(value);
		}

		public static implicit operator DynamicData(Double value)
		{
			return DoubleDynamicData.Create(value);
		}

		public static implicit operator DynamicData(Decimal value)
		{
			return DecimalDynamicData.Create(value);
		}

		public static implicit operator DynamicData(String value)
		{
			return StringDynamicData.Create(value);
		}

		public static implicit operator DynamicData(DateTime value)
		{
			return DateTimeDynamicData.Create(value);
		}

		public static implicit operator DynamicData(TimeSpan value)
		{
			return TimeSpanDynamicData.Create(value);
		}

		public static implicit operator DynamicData(Guid value)
		{
			return GuidDynamicData.Create(value);
		}

		public static implicit operator DynamicData(Byte[] value)
		{
			return ByteArrayDynamicData.Create(value);
		}

		/// <summary>
		/// These conversions need the wrapped type to match exactly and give the default otherwise.
		/// An Int32 wrapper read as Int64 gives 0, and a NullableDoubleDynamicData read as Double
		/// gives 0. A null wrapper also gives the default.
		/// </summary>
		public static implicit operator Boolean(DynamicData value)
		{
			return (value as DynamicData<Boolean>)?.GetValue() ?? false;
		}

		public static implicit operator Char(DynamicData value)
		{
			return (value as DynamicData<Char>)?.GetValue() ?? (Char)0;
		}

		public static implicit operator SByte(DynamicData value)
		{
			DynamicData<SByte> d = value as DynamicData<SByte>;

			return d != null ? d.GetValue() : (SByte)0;
		}

		public static implicit operator Byte(DynamicData value)
		{
			DynamicData<Byte> d = value as DynamicData<Byte>;

			return d != null ? d.GetValue() : (Byte)0;
		}

		public static implicit operator Int16(DynamicData value)
		{
			DynamicData<Int16> d = value as DynamicData<Int16>;

			return d != null ? d.GetValue() : (Int16)0;
		}

		public static implicit operator UInt16(DynamicData value)
		{
			DynamicData<UInt16> d = value as DynamicData<UInt16>;

			return d != null ? d.GetValue() : (UInt16)0;
		}

		public static implicit operator Int32(DynamicData value)
		{
			return (value as DynamicData<Int32>)?.GetValue() ?? 0;
		}

		public static implicit operator UInt32(DynamicData value)
		{
			return (value as DynamicData<UInt32>)?.GetValue() ?? 0;
		}

		public static implicit operator Int64(DynamicData value)
		{
			return (value as DynamicData<Int64>)?.GetValue() ?? 0;
		}

		public static implicit operator UInt64(DynamicData value)
		{
			return (value as DynamicData<UInt64>)?.GetValue() ?? 0;
		}

		public static implicit operator Single(DynamicData value)
		{
			return (value as DynamicData<Single>)?.GetValue() ?? 0;
		}

		public static implicit operator Double(DynamicData value)
		{
			return (value as DynamicData<Double>)?.GetValue() ?? 0;
		}

		public static implicit operator Decimal(DynamicData value)
		{
			return (value as DynamicData<Decimal>)?.GetValue() ?? 0;
		}

		/// <summary>
		/// The String and Byte[] conversions have no fallback and return null for a null or
		/// mismatched wrapper.
		/// </summary>
		public static implicit operator String(DynamicData value)
		{
			return (value as DynamicData<String>)?.GetValue();
		}

		public static implicit operator DateTime(DynamicData value)
		{
			return (value as DynamicData<DateTime>)?.GetValue() ?? default(DateTime);
		}

		public static implicit operator TimeSpan(DynamicData value)
		{
			return (value as DynamicData<TimeSpan>)?.GetValue() ?? default(TimeSpan);
		}

		public static implicit operator Guid(DynamicData value)
		{
			return (value as DynamicData<Guid>)?.GetValue() ?? default(Guid);
		}

		public static implicit operator Byte[](DynamicData value)
		{
			return (value as DynamicData<Byte[]>)?.GetValue();
		}

		#endregion Operators.
	}

	[DataContract]
	public abstract class DynamicData<T> : DynamicData
	{
		#region Properties.

		/// <summary>
		/// Reports the full wrapped type, so list and array wrappers give List&lt;T&gt; or T[], for
		/// example typeof(List&lt;Decimal&gt;).
		/// </summary>
		public override Type DataType
		{
			get
			{
				return typeof(T);
			}
		}

		/// <summary>
		/// True only when T is Nullable&lt;&gt;, as for NullableDoubleDynamicData. Array and list
		/// wrappers answer false before the check.
		/// </summary>
		public sealed override Boolean IsNullable
		{
			get
			{
				if (this.IsArray || this.IsList)
				{
					return false;
				}

				Type t = typeof(T);

				return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
			}
		}

		#endregion Properties.

		#region Methods.

		public abstract T GetValue();

		public abstract void SetValue(T value);

		public abstract DynamicData<T> Clone();

		public sealed override DynamicData CloneWrapped()
		{
			return this.Clone();
		}

		#endregion Methods.
	}

	[DataContract]
	public abstract class ArrayDynamicData<T> : DynamicData<T[]>
	{
		#region Properties.

		public sealed override Boolean IsArray
		{
			get
			{
				return true;
			}
		}

		public override Int32 ItemsCount
		{
			get
			{
				return this.GetValue()?.Length ?? 0;
			}
		}

		#endregion Properties.
	}

	[DataContract]
	public abstract class ListDynamicData<T> : DynamicData<List<T>>
	{
		#region Properties.

		public sealed override Boolean IsList
		{
			get
			{
				return true;
			}
		}

		public override Int32 ItemsCount
		{
			get
			{
				return this.GetValue()?.Count ?? 0;
			}
		}

		#endregion Properties.
	}
}

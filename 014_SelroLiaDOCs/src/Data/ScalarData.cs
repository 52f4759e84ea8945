/*
 * Defines the layers under every dynamic data wrapper: a non-generic root with type descriptors,
 * factory methods and conversions, a generic layer that adds typed get, set and clone, and array
 * and list layers that add item counts and distinct values. The factories find the wrapper type
 * for a value through DynamicDataTypes and cache one reflected builder per value type. Each
 * builder fills a new instance without running its constructor. Conversions from primitives call
 * each wrapper's own Create. Conversions back yield the type's default when the wrapper holds
 * another type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Lets the data contract serializer resolve the concrete subclasses listed by DynamicDataTypes
	/// when it reads a member typed as this base.
	/// </summary>
	[DataContract]
	[KnownType(nameof(GetKnownTypes))]
	public abstract class DynamicData
	{
		/// <summary>
		/// Shared across threads; holds one builder per value type, so the reflection lookup runs
		/// once per type.
		/// </summary>
		private static readonly ConcurrentDictionary<Type, CompiledType> _builders = new ConcurrentDictionary<Type, CompiledType>();

		public abstract Type DataType { get; }
		public abstract DynamicDataType Type { get; }
		public abstract DynamicDataStructureType StructureType { get; }
		public abstract bool IsNullable { get; }
		public virtual bool IsArray => false;
		public virtual bool IsList => false;
		public virtual int ItemsCount => 1;

		private static IEnumerable<Type> GetKnownTypes()
		{
			return DynamicDataTypes.GetKnownTypes();
		}

		/// <summary>
		/// Keys the cache on the runtime type, so a boxed nullable double arrives as double and
		/// gets the non-nullable wrapper; null input returns null.
		/// </summary>
		public static DynamicData Create( object value )
		{
			return value != null
				? _builders.GetOrAdd( value.GetType(), t => new CompiledType( t ) ).Create( value )
				: null;
		}

		/// <summary>
		/// Keys on the static type T instead, so Create&lt;double?&gt;(1.5) looks up the wrapper
		/// for double? rather than double, and fills it through SetValue.
		/// </summary>
		public static DynamicData<T> Create<T>( T value )
		{
			return value is not null
				? _builders.GetOrAdd( typeof( T ), t => new CompiledType( t ) ).Create( value )
				: null;
		}

		public abstract object GetWrappedValue();
		public abstract DynamicData CloneWrapped();
		public abstract bool IsNull();
		public virtual DynamicData UnwrapNullable() => this;

		public virtual string GetString()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns an array wrapper's array directly and copies a list wrapper into a new array;
		/// scalars give null. T must match the element type, or the cast throws
		/// InvalidCastException.
		/// </summary>
		public T[] GetArray<T>()
		{
			if ( IsArray )
				return ((ArrayDynamicData<T>)this).GetValue();

			if ( IsList )
				return ((ListDynamicData<T>)this).GetValue().ToArray();

			return null;
		}

		/// <summary>
		/// Mirrors GetArray, except that a list wrapper returns its own stored list, not a copy, so
		/// changes to the result change the wrapper.
		/// </summary>
		public List<T> GetList<T>()
		{
			if ( IsList )
				return ((ListDynamicData<T>)this).GetValue();

			if ( IsArray )
				return ((ArrayDynamicData<T>)this).GetValue().ToList();

			return null;
		}

		public virtual IEnumerable GetUniqueValues() => null;

		/// <summary>
		/// A wrapper holding null prints as null rather than as an empty string.
		/// </summary>
		public override string ToString()
		{
			return GetWrappedValue()?.ToString();
		}

		private sealed class CompiledType
		{
			private readonly Type _dynamicType;
			private readonly PropertyInfo _valueProperty;

			/// <summary>
			/// Resolves the wrapper class once and caches its Value property for the object path;
			/// the generic path uses SetValue instead.
			/// </summary>
			public CompiledType( Type type )
			{
				_dynamicType = DynamicDataTypes.GetDynamicType( type );
				_valueProperty = _dynamicType.GetProperty( "Value" );
			}

			public DynamicData Create( object value )
			{
				// GetUninitializedObject skips the private constructors, so Value starts at its
				// default until the setter below assigns it.
				var d = (DynamicData)FormatterServices.GetUninitializedObject( _dynamicType );
				_valueProperty.SetValue( d, value );
				return d;
			}

			public DynamicData<T> Create<T>( T value )
			{
				// The cast needs the resolved wrapper to derive from DynamicData<T> for the same T
				// that served as the cache key.
				var d = (DynamicData<T>)FormatterServices.GetUninitializedObject( _dynamicType );
				d.SetValue( value );
				return d;
			}
		}

		protected DynamicData()
		{
		}

		public static implicit operator DynamicData( bool value )
		{
			return BooleanDynamicData.Create( value );
		}

		public static implicit operator DynamicData( char value )
		{
			return CharDynamicData.Create( value );
		}

		public static implicit operator DynamicData( sbyte value )
		{
			return SByteDynamicData.Create( value );
		}

		public static implicit operator DynamicData( byte value )
		{
			return ByteDynamicData.Create( value );
		}

		public static implicit operator DynamicData( short value )
		{
			return Int16DynamicData.Create( value );
		}

		public static implicit operator DynamicData( ushort value )
		{
			return UInt16DynamicData.Create( value );
		}

		public static implicit operator DynamicData( int value )
		{
			return Int32DynamicData.Create( value );
		}

		public static implicit operator DynamicData( uint value )
		{
			return UInt32DynamicData.Create( value );
		}

		public static implicit operator DynamicData( long value )
		{
			return Int64DynamicData.Create( value );
		}

		public static implicit operator DynamicData( ulong value )
		{
			return UInt64DynamicData.Create( value );
		}

		public static implicit operator DynamicData( float value )
		{
			return SingleDynamicData.Create( value );
		}

		public static implicit operator DynamicData( double value )
		{
			return DoubleDynamicData.Create( value );
		}

		public static implicit operator DynamicData( decimal value )
		{
			return DecimalDynamicData.Create( value );
		}

		public static implicit operator DynamicData( string value )
		{
			return StringDynamicData.Create( value );
		}

		public static implicit operator DynamicData( DateTime value )
		{
			return DateTimeDynamicData.Create( value );
		}

		public static implicit operator DynamicData( TimeSpan value )
		{
			return TimeSpanDynamicData.Create( value );
		}

		public static implicit operator DynamicData( Guid value )
		{
			return GuidDynamicData.Create( value );
		}

		public static implicit operator DynamicData( byte[] value )
		{
			return ByteArrayDynamicData.Create( value );
		}

		/// <summary>
		/// Returns false for null or for a wrapper of any other type; an Int32 wrapper converted to
		/// bool gives false rather than an exception.
		/// </summary>
		public static implicit operator bool( DynamicData value )
		{
			return (value as DynamicData<bool>)?.GetValue() ?? false;
		}

		/// <summary>
		/// Each conversion below matches the exact wrapped type only, so an Int32 wrapper read as
		/// long yields 0, and null yields the type default.
		/// </summary>
		public static implicit operator char( DynamicData value )
		{
			return (value as DynamicData<char>)?.GetValue() ?? default;
		}

		public static implicit operator sbyte( DynamicData value )
		{
			return (value as DynamicData<sbyte>)?.GetValue() ?? default;
		}

		public static implicit operator byte( DynamicData value )
		{
			return (value as DynamicData<byte>)?.GetValue() ?? default;
		}

		public static implicit operator short( DynamicData value )
		{
			return (value as DynamicData<short>)?.GetValue() ?? default;
		}

		public static implicit operator ushort( DynamicData value )
		{
			return (value as DynamicData<ushort>)?.GetValue() ?? default;
		}

		public static implicit operator int( DynamicData value )
		{
			return (value as DynamicData<int>)?.GetValue() ?? default;
		}

		public static implicit operator uint( DynamicData value )
		{
			return (value as DynamicData<uint>)?.GetValue() ?? default;
		}

		public static implicit operator long( DynamicData value )
		{
			return (value as DynamicData<long>)?.GetValue() ?? default;
		}

		public static implicit operator ulong( DynamicData value )
		{
			return (value as DynamicData<ulong>)?.GetValue() ?? default;
		}

		public static implicit operator float( DynamicData value )
		{
			return (value as DynamicData<float>)?.GetValue() ?? default;
		}

		public static implicit operator double( DynamicData value )
		{
			return (value as DynamicData<double>)?.GetValue() ?? default;
		}

		public static implicit operator decimal( DynamicData value )
		{
			return (value as DynamicData<decimal>)?.GetValue() ?? default;
		}

		/// <summary>
		/// Reference results give null on a mismatch instead of a default.
		/// </summary>
		public static implicit operator string( DynamicData value )
		{
			return (value as DynamicData<string>)?.GetValue();
		}

		public static implicit operator DateTime( DynamicData value )
		{
			return (value as DynamicData<DateTime>)?.GetValue() ?? default;
		}

		public static implicit operator TimeSpan( DynamicData value )
		{
			return (value as DynamicData<TimeSpan>)?.GetValue() ?? default;
		}

		public static implicit operator Guid( DynamicData value )
		{
			return (value as DynamicData<Guid>)?.GetValue() ?? default;
		}

		public static implicit operator byte[]( DynamicData value )
		{
			return (value as DynamicData<byte[]>)?.GetValue();
		}
	}

	[DataContract]
	public abstract class DynamicData<T> : DynamicData
	{
		public override Type DataType => typeof( T );
		/// <summary>
		/// True only for scalar wrappers whose T is Nullable&lt;&gt;, such as
		/// DynamicData&lt;double?&gt;; arrays and lists of nullable items report false.
		/// </summary>
		public override sealed bool IsNullable
		{
			get
			{
				if ( IsArray || IsList )
					return false;

				var type = typeof( T );
				return type.IsGenericType && type.GetGenericTypeDefinition() == typeof( Nullable<> );
			}
		}

		public abstract T GetValue();
		public abstract void SetValue( T value );

		/// <summary>
		/// Returns the typed clone through the untyped base, so callers that don't know T can still
		/// copy a wrapper.
		/// </summary>
		public override sealed DynamicData CloneWrapped()
		{
			return Clone();
		}

		public abstract DynamicData<T> Clone();

		protected DynamicData()
		{
		}
	}

	[DataContract]
	public abstract class ArrayDynamicData<T> : DynamicData<T[]>
	{
		public override sealed bool IsArray => true;
		/// <summary>
		/// A null array counts as zero items, while scalar wrappers keep the base count of 1 even
		/// when they hold null.
		/// </summary>
		public override int ItemsCount => GetValue()?.Length ?? 0;

		public override IEnumerable GetUniqueValues()
		{
			// Collects distinct items with default equality, so [1, 1, 2] yields {1, 2}.
			return new HashSet<T>( GetValue() );
		}

		protected ArrayDynamicData()
		{
		}
	}

	[DataContract]
	public abstract class ListDynamicData<T> : DynamicData<List<T>>
	{
		public override sealed bool IsList => true;
		/// <summary>
		/// Follows the same rules as the array layer, using the list's Count.
		/// </summary>
		public override int ItemsCount => GetValue()?.Count ?? 0;

		public override IEnumerable GetUniqueValues()
		{
			return new HashSet<T>( GetValue() );
		}

		protected ListDynamicData()
		{
		}
	}
}

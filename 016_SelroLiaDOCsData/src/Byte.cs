/*
 * Wraps Byte values in six serializable containers: a plain byte, a nullable byte, and arrays and
 * lists of both plain and nullable bytes. Each container exposes its payload through one Value
 * property that GetValue, SetValue and GetWrappedValue read or replace directly, and Clone copies
 * it. The static Create methods are the only constructors open to callers. The nullable, array and
 * list versions return null for a null input, and UnwrapNullable converts a filled nullable
 * wrapper into a ByteDynamicData.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// A plain byte always has a value, which is why IsNull returns false here.
	/// </summary>
	[DataContract]
	public class ByteDynamicData : DynamicData<Byte>
	{
		public override DynamicDataType Type => DynamicDataType.Byte;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Simple;
		public sealed override bool IsNull() => false;

		private ByteDynamicData()
		{
		}

		public static ByteDynamicData Create( Byte value )
		{
			return new ByteDynamicData()
			{
				Value = value
			};
		}

		/// <summary>
		/// With EmitDefaultValue = false a Value of 0 is left out of the serialized form; reading
		/// such a payload back restores 0, the property's default.
		/// </summary>
		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual Byte Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Byte GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( Byte value )
		{
			Value = value;
		}

		public sealed override DynamicData<Byte> Clone()
		{
			return new ByteDynamicData()
			{
				Value = Value
			};
		}

		/// <summary>
		/// Invariant formatting writes the decimal digits with no grouping: a Value of 200 becomes
		/// "200" and 0 becomes "0".
		/// </summary>
		public sealed override string GetString()
		{
			return Value.ToString( CultureInfo.InvariantCulture );
		}
	}

	[DataContract]
	public class NullableByteDynamicData : DynamicData<Nullable<Byte>>
	{
		public override DynamicDataType Type => DynamicDataType.Byte;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Nullable;
		/// <summary>
		/// True only when the wrapper has been emptied by SetValue(null) or deserialized without a
		/// Value, since Create refuses null.
		/// </summary>
		public sealed override bool IsNull() => Value == null;

		private NullableByteDynamicData()
		{
		}

		/// <summary>
		/// Create(null) returns null instead of an empty wrapper; Create(7) returns a wrapper with
		/// Value 7.
		/// </summary>
		public static NullableByteDynamicData Create( Nullable<Byte> value )
		{
			if ( !value.HasValue )
				return null;

			return new NullableByteDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual Nullable<Byte> Value
		{
			get;
			set;
		}

		/// <summary>
		/// A present value comes back as a boxed Byte, not a boxed Nullable&lt;Byte&gt;, and an
		/// absent one comes back as null.
		/// </summary>
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<Byte> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( Nullable<Byte> value )
		{
			Value = value;
		}

		public sealed override DynamicData<Nullable<Byte>> Clone()
		{
			return new NullableByteDynamicData()
			{
				Value = Value
			};
		}

		/// <summary>
		/// Produces the non-nullable wrapper for the same number, so Value 7 gives a
		/// ByteDynamicData with Value 7, and an empty Value gives null.
		/// </summary>
		public sealed override DynamicData UnwrapNullable()
		{
			if ( !Value.HasValue )
				return null;

			return ByteDynamicData.Create( Value.Value );
		}
	}

	[DataContract]
	public class ByteArrayDynamicData : ArrayDynamicData<Byte>
	{
		public override DynamicDataType Type => DynamicDataType.Byte;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Array;
		public sealed override bool IsNull() => Value == null;

		private ByteArrayDynamicData()
		{
		}

		/// <summary>
		/// Keeps a reference to the caller's array; a change the caller makes to it afterward is
		/// visible through this wrapper and its serialized form.
		/// </summary>
		public static ByteArrayDynamicData Create( Byte[] value )
		{
			if ( value == null )
				return null;

			return new ByteArrayDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual Byte[] Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Byte[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( Byte[] value )
		{
			Value = value;
		}

		/// <summary>
		/// The shallow array copy duplicates every byte because the elements are values, so writing
		/// to the clone's array leaves the original alone. The cast is needed because Array.Clone
		/// returns object.
		/// </summary>
		public sealed override DynamicData<Byte[]> Clone()
		{
			return new ByteArrayDynamicData()
			{
				Value = ( Byte[] )Value?.Clone()
			};
		}
	}

	[DataContract]
	public class NullableByteArrayDynamicData : ArrayDynamicData<Nullable<Byte>>
	{
		public override DynamicDataType Type => DynamicDataType.Byte;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableArray;
		public sealed override bool IsNull() => Value == null;

		private NullableByteArrayDynamicData()
		{
		}

		public static NullableByteArrayDynamicData Create( Nullable<Byte>[] value )
		{
			if ( value == null )
				return null;

			return new NullableByteArrayDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual Nullable<Byte>[] Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<Byte>[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( Nullable<Byte>[] value )
		{
			Value = value;
		}

		public sealed override DynamicData<Nullable<Byte>[]> Clone()
		{
			return new NullableByteArrayDynamicData()
			{
				Value = ( Nullable<Byte>[] )Value?.Clone()
			};
		}
	}

	[DataContract]
	public class ByteListDynamicData : ListDynamicData<Byte>
	{
		public override DynamicDataType Type => DynamicDataType.Byte;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.List;
		public sealed override bool IsNull() => Value == null;

		private ByteListDynamicData()
		{
		}

		public static ByteListDynamicData Create( System.Collections.Generic.List<Byte> value )
		{
			if ( value == null )
				return null;

			return new ByteListDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual System.Collections.Generic.List<Byte> Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override System.Collections.Generic.List<Byte> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( System.Collections.Generic.List<Byte> value )
		{
			Value = value;
		}

		/// <summary>
		/// The clone gets a fresh list holding the same bytes, so list edits on either side don't
		/// reach the other; a null Value yields a null copy.
		/// </summary>
		public sealed override DynamicData<System.Collections.Generic.List<Byte>> Clone()
		{
			return new ByteListDynamicData()
			{
				Value = Value?.ToList()
			};
		}
	}

	[DataContract]
	public class NullableByteListDynamicData : ListDynamicData<Nullable<Byte>>
	{
		public override DynamicDataType Type => DynamicDataType.Byte;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableList;
		public sealed override bool IsNull() => Value == null;

		private NullableByteListDynamicData()
		{
		}

		public static NullableByteListDynamicData Create( System.Collections.Generic.List<Nullable<Byte>> value )
		{
			if ( value == null )
				return null;

			return new NullableByteListDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual System.Collections.Generic.List<Nullable<Byte>> Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override System.Collections.Generic.List<Nullable<Byte>> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( System.Collections.Generic.List<Nullable<Byte>> value )
		{
			Value = value;
		}

		/// <summary>
		/// Null entries are copied as nulls, so a list such as {1, null} clones to a separate {1,
		/// null}.
		/// </summary>
		public sealed override DynamicData<System.Collections.Generic.List<Nullable<Byte>>> Clone()
		{
			return new NullableByteListDynamicData()
			{
				Value = Value?.ToList()
			};
		}
	}
}

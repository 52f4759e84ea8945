/*
 * Wraps Char values in six serializable containers: a single char, a nullable char, and arrays and
 * lists of plain and of nullable chars. Callers obtain instances only from the static Create
 * methods, then use GetValue and SetValue for typed access or GetWrappedValue for an object. Clone
 * produces an independent copy, with arrays copied by Array.Clone and lists by ToList. Null input
 * to Create on the nullable, array or list form gives a null wrapper. UnwrapNullable maps a filled
 * nullable wrapper to the single-char form.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// A single char is never absent, so IsNull is false for every instance.
	/// </summary>
	[DataContract]
	public class CharDynamicData : DynamicData<Char>
	{
		public override DynamicDataType Type => DynamicDataType.Char;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Simple;
		public sealed override bool IsNull() => false;

		private CharDynamicData()
		{
		}

		public static CharDynamicData Create( Char value )
		{
			return new CharDynamicData()
			{
				Value = value
			};
		}

		/// <summary>
		/// The null character '\0' is the default and, with EmitDefaultValue = false, is not
		/// written out; a payload without the element reads back as '\0'.
		/// </summary>
		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual Char Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Char GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( Char value )
		{
			Value = value;
		}

		public sealed override DynamicData<Char> Clone()
		{
			return new CharDynamicData()
			{
				Value = Value
			};
		}

		/// <summary>
		/// Gives a one-character string, so 'A' becomes "A"; '\0' gives a string holding that one
		/// null character, not an empty string.
		/// </summary>
		public sealed override string GetString()
		{
			return Value.ToString( CultureInfo.InvariantCulture );
		}
	}

	[DataContract]
	public class NullableCharDynamicData : DynamicData<Nullable<Char>>
	{
		public override DynamicDataType Type => DynamicDataType.Char;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Nullable;
		/// <summary>
		/// Create never returns an instance with an empty Value, but SetValue(null) or
		/// deserialization without the element can leave it empty.
		/// </summary>
		public sealed override bool IsNull() => Value == null;

		private NullableCharDynamicData()
		{
		}

		/// <summary>
		/// A missing char yields a null result, not a wrapper around null; Create('x') yields a
		/// wrapper whose Value is 'x'.
		/// </summary>
		public static NullableCharDynamicData Create( Nullable<Char> value )
		{
			if ( !value.HasValue )
				return null;

			return new NullableCharDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual Nullable<Char> Value
		{
			get;
			set;
		}

		/// <summary>
		/// Boxing the nullable gives null or a boxed Char, matching what CharDynamicData returns
		/// for the same character.
		/// </summary>
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<Char> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( Nullable<Char> value )
		{
			Value = value;
		}

		public sealed override DynamicData<Nullable<Char>> Clone()
		{
			return new NullableCharDynamicData()
			{
				Value = Value
			};
		}

		/// <summary>
		/// For Value 'x' this returns a CharDynamicData holding 'x' with StructureType Simple; for
		/// an empty Value it returns null.
		/// </summary>
		public sealed override DynamicData UnwrapNullable()
		{
			if ( !Value.HasValue )
				return null;

			return CharDynamicData.Create( Value.Value );
		}
	}

	[DataContract]
	public class CharArrayDynamicData : ArrayDynamicData<Char>
	{
		public override DynamicDataType Type => DynamicDataType.Char;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Array;
		public sealed override bool IsNull() => Value == null;

		private CharArrayDynamicData()
		{
		}

		/// <summary>
		/// The given array is kept as is, so the wrapper and the caller share it; a null array
		/// gives a null wrapper.
		/// </summary>
		public static CharArrayDynamicData Create( Char[] value )
		{
			if ( value == null )
				return null;

			return new CharArrayDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual Char[] Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Char[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( Char[] value )
		{
			Value = value;
		}

		/// <summary>
		/// Because char elements are values, the shallow copy from Array.Clone fully separates the
		/// two arrays; the cast undoes Clone's object return type, and ?. keeps a null Value null.
		/// </summary>
		public sealed override DynamicData<Char[]> Clone()
		{
			return new CharArrayDynamicData()
			{
				Value = ( Char[] )Value?.Clone()
			};
		}
	}

	[DataContract]
	public class NullableCharArrayDynamicData : ArrayDynamicData<Nullable<Char>>
	{
		public override DynamicDataType Type => DynamicDataType.Char;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableArray;
		public sealed override bool IsNull() => Value == null;

		private NullableCharArrayDynamicData()
		{
		}

		public static NullableCharArrayDynamicData Create( Nullable<Char>[] value )
		{
			if ( value == null )
				return null;

			return new NullableCharArrayDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual Nullable<Char>[] Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<Char>[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( Nullable<Char>[] value )
		{
			Value = value;
		}

		public sealed override DynamicData<Nullable<Char>[]> Clone()
		{
			return new NullableCharArrayDynamicData()
			{
				Value = ( Nullable<Char>[] )Value?.Clone()
			};
		}
	}

	[DataContract]
	public class CharListDynamicData : ListDynamicData<Char>
	{
		public override DynamicDataType Type => DynamicDataType.Char;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.List;
		public sealed override bool IsNull() => Value == null;

		private CharListDynamicData()
		{
		}

		public static CharListDynamicData Create( System.Collections.Generic.List<Char> value )
		{
			if ( value == null )
				return null;

			return new CharListDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual System.Collections.Generic.List<Char> Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override System.Collections.Generic.List<Char> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( System.Collections.Generic.List<Char> value )
		{
			Value = value;
		}

		/// <summary>
		/// ToList copies the elements into a new list, so growing or shrinking either list doesn't
		/// affect the other.
		/// </summary>
		public sealed override DynamicData<System.Collections.Generic.List<Char>> Clone()
		{
			return new CharListDynamicData()
			{
				Value = Value?.ToList()
			};
		}
	}

	[DataContract]
	public class NullableCharListDynamicData : ListDynamicData<Nullable<Char>>
	{
		public override DynamicDataType Type => DynamicDataType.Char;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableList;
		public sealed override bool IsNull() => Value == null;

		private NullableCharListDynamicData()
		{
		}

		public static NullableCharListDynamicData Create( System.Collections.Generic.List<Nullable<Char>> value )
		{
			if ( value == null )
				return null;

			return new NullableCharListDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual System.Collections.Generic.List<Nullable<Char>> Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override System.Collections.Generic.List<Nullable<Char>> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( System.Collections.Generic.List<Nullable<Char>> value )
		{
			Value = value;
		}

		/// <summary>
		/// Entries that are null stay null in the new list, which is separate from this one.
		/// </summary>
		public sealed override DynamicData<System.Collections.Generic.List<Nullable<Char>>> Clone()
		{
			return new NullableCharListDynamicData()
			{
				Value = Value?.ToList()
			};
		}
	}
}

/*
 * Wraps bool values in six serializable containers: a plain value, a nullable value, and arrays
 * and lists of each, all reached through the shared DynamicData<T> surface. Code builds them only
 * through the static Create methods, reads and writes them with GetValue, SetValue or
 * GetWrappedValue, and copies them with Clone, while each class serializes its payload as a single
 * Value data member. Create on the nullable, array and list forms turns a null input into a null
 * wrapper rather than an empty one, and UnwrapNullable turns a filled nullable wrapper into the
 * plain form.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Holds one non-nullable bool, so there is never an absent payload and IsNull below is fixed
	/// at false.
	/// </summary>
	[DataContract]
	public class BooleanDynamicData : DynamicData<bool>
	{
		public override DynamicDataType Type => DynamicDataType.Boolean;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Simple;
		public sealed override bool IsNull() => false;

		/// <summary>
		/// Private, so code outside the class can build instances only through Create.
		/// </summary>
		private BooleanDynamicData()
		{
		}

		public static BooleanDynamicData Create( bool value )
		{
			return new BooleanDynamicData()
			{
				Value = value
			};
		}

		/// <summary>
		/// EmitDefaultValue = false leaves the member out when it holds false. Create(false)
		/// therefore serializes with no Value element and reads back as false, because the property
		/// keeps its default.
		/// </summary>
		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual bool Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override bool GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( bool value )
		{
			Value = value;
		}

		public sealed override DynamicData<bool> Clone()
		{
			return new BooleanDynamicData()
			{
				Value = Value
			};
		}

		/// <summary>
		/// bool ignores the format provider and gives "True" or "False"; the invariant culture
		/// keeps the call uniform with the other wrappers.
		/// </summary>
		public sealed override string GetString()
		{
			return Value.ToString( CultureInfo.InvariantCulture );
		}
	}

	[DataContract]
	public class NullableBooleanDynamicData : DynamicData<Nullable<bool>>
	{
		public override DynamicDataType Type => DynamicDataType.Boolean;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Nullable;
		/// <summary>
		/// A wrapper from Create never starts empty, but SetValue(null) or a payload with no Value
		/// element can make this true.
		/// </summary>
		public sealed override bool IsNull() => Value == null;

		private NullableBooleanDynamicData()
		{
		}

		/// <summary>
		/// A null input returns null rather than an empty wrapper, so callers must check the
		/// result. Create(null) gives null, while Create(true) gives a wrapper whose Value is true.
		/// </summary>
		public static NullableBooleanDynamicData Create( Nullable<bool> value )
		{
			if ( !value.HasValue )
				return null;

			return new NullableBooleanDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual Nullable<bool> Value
		{
			get;
			set;
		}

		/// <summary>
		/// Boxing a Nullable&lt;bool&gt; yields either a null reference or a boxed bool, never a
		/// boxed Nullable. Callers therefore see the same object type as from BooleanDynamicData.
		/// </summary>
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<bool> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( Nullable<bool> value )
		{
			Value = value;
		}

		public sealed override DynamicData<Nullable<bool>> Clone()
		{
			return new NullableBooleanDynamicData()
			{
				Value = Value
			};
		}

		/// <summary>
		/// A Value of true gives a BooleanDynamicData holding true with StructureType Simple; an
		/// empty Value gives null.
		/// </summary>
		public sealed override DynamicData UnwrapNullable()
		{
			if ( !Value.HasValue )
				return null;

			return BooleanDynamicData.Create( Value.Value );
		}
	}

	[DataContract]
	public class BooleanArrayDynamicData : ArrayDynamicData<bool>
	{
		public override DynamicDataType Type => DynamicDataType.Boolean;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Array;
		public sealed override bool IsNull() => Value == null;

		private BooleanArrayDynamicData()
		{
		}

		/// <summary>
		/// Stores the caller's array itself, not a copy, so later writes to that array show through
		/// GetValue.
		/// </summary>
		public static BooleanArrayDynamicData Create( bool[] value )
		{
			if ( value == null )
				return null;

			return new BooleanArrayDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual bool[] Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override bool[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( bool[] value )
		{
			Value = value;
		}

		/// <summary>
		/// Array.Clone returns object, hence the cast. A shallow copy is enough because bool
		/// elements are values, which makes the clone's array independent. A null Value stays null
		/// through ?.
		/// </summary>
		public sealed override DynamicData<bool[]> Clone()
		{
			return new BooleanArrayDynamicData()
			{
				Value = ( bool[] )Value?.Clone()
			};
		}
	}

	[DataContract]
	public class NullableBooleanArrayDynamicData : ArrayDynamicData<Nullable<bool>>
	{
		public override DynamicDataType Type => DynamicDataType.Boolean;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableArray;
		public sealed override bool IsNull() => Value == null;

		private NullableBooleanArrayDynamicData()
		{
		}

		public static NullableBooleanArrayDynamicData Create( Nullable<bool>[] value )
		{
			if ( value == null )
				return null;

			return new NullableBooleanArrayDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual Nullable<bool>[] Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<bool>[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( Nullable<bool>[] value )
		{
			Value = value;
		}

		public sealed override DynamicData<Nullable<bool>[]> Clone()
		{
			return new NullableBooleanArrayDynamicData()
			{
				Value = ( Nullable<bool>[] )Value?.Clone()
			};
		}
	}

	[DataContract]
	public class BooleanListDynamicData : ListDynamicData<bool>
	{
		public override DynamicDataType Type => DynamicDataType.Boolean;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.List;
		public sealed override bool IsNull() => Value == null;

		private BooleanListDynamicData()
		{
		}

		public static BooleanListDynamicData Create( System.Collections.Generic.List<bool> value )
		{
			if ( value == null )
				return null;

			return new BooleanListDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual System.Collections.Generic.List<bool> Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override System.Collections.Generic.List<bool> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( System.Collections.Generic.List<bool> value )
		{
			Value = value;
		}

		/// <summary>
		/// ToList builds a new list with the same elements, so adding to or removing from the clone
		/// leaves this list untouched; a null Value gives a null copy.
		/// </summary>
		public sealed override DynamicData<System.Collections.Generic.List<bool>> Clone()
		{
			return new BooleanListDynamicData()
			{
				Value = Value?.ToList()
			};
		}
	}

	[DataContract]
	public class NullableBooleanListDynamicData : ListDynamicData<Nullable<bool>>
	{
		public override DynamicDataType Type => DynamicDataType.Boolean;
		public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableList;
		public sealed override bool IsNull() => Value == null;

		private NullableBooleanListDynamicData()
		{
		}

		public static NullableBooleanListDynamicData Create( System.Collections.Generic.List<Nullable<bool>> value )
		{
			if ( value == null )
				return null;

			return new NullableBooleanListDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual System.Collections.Generic.List<Nullable<bool>> Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override System.Collections.Generic.List<Nullable<bool>> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( System.Collections.Generic.List<Nullable<bool>> value )
		{
			Value = value;
		}

		public sealed override DynamicData<System.Collections.Generic.List<Nullable<bool>>> Clone()
		{
			return new NullableBooleanListDynamicData()
			{
				Value = Value?.ToList()
			};
		}
	}
}

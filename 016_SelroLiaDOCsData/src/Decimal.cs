/*
 * Wraps Decimal values in four serializable containers: a single value, a nullable value, and
 * arrays of plain and of nullable values. Instances come only from the static Create methods, and
 * GetValue, SetValue and GetWrappedValue all act on the one Value property. Clone produces a new
 * wrapper. Create on the nullable and array forms returns null for null input, and UnwrapNullable
 * turns a filled nullable wrapper into a DecimalDynamicData.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class DecimalDynamicData : DynamicData<Decimal>
	{
		private DecimalDynamicData()
		{
		}

		public static DecimalDynamicData Create( Decimal value )
		{
			return new DecimalDynamicData()
			{
				Value = value
			};
		}

		/// <summary>
		/// Because EmitDefaultValue is false, a zero Value is left out of the serialized form and
		/// reads back as zero.
		/// </summary>
		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual Decimal Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Decimal GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( Decimal value )
		{
			Value = value;
		}

		public sealed override DynamicData<Decimal> Clone()
		{
			return new DecimalDynamicData()
			{
				Value = Value
			};
		}

		/// <summary>
		/// Decimal keeps its scale, and the invariant culture fixes the separator as a period:
		/// 1.50m gives "1.50", not "1.5".
		/// </summary>
		public sealed override string GetString()
		{
			return Value.ToString( CultureInfo.InvariantCulture );
		}
	}

	[DataContract]
	public class NullableDecimalDynamicData : DynamicData<Nullable<Decimal>>
	{
		private NullableDecimalDynamicData()
		{
		}

		/// <summary>
		/// Null input yields null, so a wrapper returned here always holds a number.
		/// </summary>
		public static NullableDecimalDynamicData Create( Nullable<Decimal> value )
		{
			if ( !value.HasValue )
				return null;

			return new NullableDecimalDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual Nullable<Decimal> Value
		{
			get;
			set;
		}

		/// <summary>
		/// Boxing gives a Decimal object when a value is present and null when it is not.
		/// </summary>
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<Decimal> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( Nullable<Decimal> value )
		{
			Value = value;
		}

		public sealed override DynamicData<Nullable<Decimal>> Clone()
		{
			return new NullableDecimalDynamicData()
			{
				Value = Value
			};
		}

		/// <summary>
		/// For Value 2.5m this returns a DecimalDynamicData holding 2.5m; an empty Value gives
		/// null.
		/// </summary>
		public sealed override DynamicData UnwrapNullable()
		{
			if ( !Value.HasValue )
				return null;

			return DecimalDynamicData.Create( Value.Value );
		}
	}

	[DataContract]
	public class DecimalArrayDynamicData : ArrayDynamicData<Decimal>
	{
		private DecimalArrayDynamicData()
		{
		}

		/// <summary>
		/// The caller's array is stored without copying, so edits to it show through GetValue.
		/// </summary>
		public static DecimalArrayDynamicData Create( Decimal[] value )
		{
			if ( value == null )
				return null;

			return new DecimalArrayDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual Decimal[] Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Decimal[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( Decimal[] value )
		{
			Value = value;
		}

		/// <summary>
		/// Decimal elements are values, so the shallow copy from Array.Clone is independent of the
		/// original; a null Value stays null through ?.
		/// </summary>
		public sealed override DynamicData<Decimal[]> Clone()
		{
			return new DecimalArrayDynamicData()
			{
				Value = ( Decimal[] )Value?.Clone()
			};
		}
	}

	[DataContract]
	public class NullableDecimalArrayDynamicData : ArrayDynamicData<Nullable<Decimal>>
	{
		private NullableDecimalArrayDynamicData()
		{
		}

		public static NullableDecimalArrayDynamicData Create( Nullable<Decimal>[] value )
		{
			if ( value == null )
				return null;

			return new NullableDecimalArrayDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual Nullable<Decimal>[] Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<Decimal>[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( Nullable<Decimal>[] value )
		{
			Value = value;
		}

		public sealed override DynamicData<Nullable<Decimal>[]> Clone()
		{
			return new NullableDecimalArrayDynamicData()
			{
				Value = ( Nullable<Decimal>[] )Value?.Clone()
			};
		}
	}
}

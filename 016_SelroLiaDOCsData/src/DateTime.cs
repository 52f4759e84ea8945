/*
 * Wraps DateTime values in six serializable containers: a single value, a nullable value, and
 * arrays and lists of plain and nullable values. Create is the only way for callers to build them.
 * GetValue, SetValue and GetWrappedValue expose the single Value property, and Clone copies it
 * into a new wrapper. Create on the nullable, array and list forms maps null input to a null
 * result, and UnwrapNullable turns a filled nullable wrapper into a DateTimeDynamicData.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class DateTimeDynamicData : DynamicData<DateTime>
	{
		private DateTimeDynamicData()
		{
		}

		public static DateTimeDynamicData Create( DateTime value )
		{
			return new DateTimeDynamicData()
			{
				Value = value
			};
		}

		/// <summary>
		/// default(DateTime), which is DateTime.MinValue, is skipped when serializing because
		/// EmitDefaultValue is false, and a payload missing the element restores MinValue.
		/// </summary>
		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual DateTime Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override DateTime GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( DateTime value )
		{
			Value = value;
		}

		/// <summary>
		/// DateTime is a value type, so assigning Value copies the whole value, including its Kind.
		/// </summary>
		public sealed override DynamicData<DateTime> Clone()
		{
			return new DateTimeDynamicData()
			{
				Value = Value
			};
		}

		/// <summary>
		/// The invariant general format is month/day/year followed by 24-hour
		/// hours:minutes:seconds. Fractions of a second and the Kind are not in the text, so two
		/// different values can give the same string.
		/// </summary>
		public sealed override string GetString()
		{
			return Value.ToString( CultureInfo.InvariantCulture );
		}
	}

	[DataContract]
	public class NullableDateTimeDynamicData : DynamicData<Nullable<DateTime>>
	{
		private NullableDateTimeDynamicData()
		{
		}

		/// <summary>
		/// Returns null instead of wrapping a missing value, so a wrapper built here always starts
		/// with a value.
		/// </summary>
		public static NullableDateTimeDynamicData Create( Nullable<DateTime> value )
		{
			if ( !value.HasValue )
				return null;

			return new NullableDateTimeDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual Nullable<DateTime> Value
		{
			get;
			set;
		}

		/// <summary>
		/// A present value is returned as a boxed DateTime and an absent one as null, never as a
		/// boxed Nullable&lt;DateTime&gt;.
		/// </summary>
		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<DateTime> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( Nullable<DateTime> value )
		{
			Value = value;
		}

		public sealed override DynamicData<Nullable<DateTime>> Clone()
		{
			return new NullableDateTimeDynamicData()
			{
				Value = Value
			};
		}

		/// <summary>
		/// Keeps the same DateTime, Kind included, in a plain wrapper; an empty Value gives null.
		/// </summary>
		public sealed override DynamicData UnwrapNullable()
		{
			if ( !Value.HasValue )
				return null;

			return DateTimeDynamicData.Create( Value.Value );
		}
	}

	[DataContract]
	public class DateTimeArrayDynamicData : ArrayDynamicData<DateTime>
	{
		private DateTimeArrayDynamicData()
		{
		}

		/// <summary>
		/// The wrapper keeps the caller's array reference, so the two share elements; null input
		/// gives null.
		/// </summary>
		public static DateTimeArrayDynamicData Create( DateTime[] value )
		{
			if ( value == null )
				return null;

			return new DateTimeArrayDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual DateTime[] Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override DateTime[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( DateTime[] value )
		{
			Value = value;
		}

		/// <summary>
		/// Elements are structs, so the shallow Array.Clone copy is already independent of the
		/// original; the cast is needed because Clone returns object.
		/// </summary>
		public sealed override DynamicData<DateTime[]> Clone()
		{
			return new DateTimeArrayDynamicData()
			{
				Value = ( DateTime[] )Value?.Clone()
			};
		}
	}

	[DataContract]
	public class NullableDateTimeArrayDynamicData : ArrayDynamicData<Nullable<DateTime>>
	{
		private NullableDateTimeArrayDynamicData()
		{
		}

		public static NullableDateTimeArrayDynamicData Create( Nullable<DateTime>[] value )
		{
			if ( value == null )
				return null;

			return new NullableDateTimeArrayDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual Nullable<DateTime>[] Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override Nullable<DateTime>[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( Nullable<DateTime>[] value )
		{
			Value = value;
		}

		public sealed override DynamicData<Nullable<DateTime>[]> Clone()
		{
			return new NullableDateTimeArrayDynamicData()
			{
				Value = ( Nullable<DateTime>[] )Value?.Clone()
			};
		}
	}

	[DataContract]
	public class DateTimeListDynamicData : ListDynamicData<DateTime>
	{
		private DateTimeListDynamicData()
		{
		}

		public static DateTimeListDynamicData Create( System.Collections.Generic.List<DateTime> value )
		{
			if ( value == null )
				return null;

			return new DateTimeListDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual System.Collections.Generic.List<DateTime> Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override System.Collections.Generic.List<DateTime> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( System.Collections.Generic.List<DateTime> value )
		{
			Value = value;
		}

		/// <summary>
		/// A new list with the same values is built, so later additions or removals on one list
		/// don't show in the other; a null Value stays null.
		/// </summary>
		public sealed override DynamicData<System.Collections.Generic.List<DateTime>> Clone()
		{
			return new DateTimeListDynamicData()
			{
				Value = Value?.ToList()
			};
		}
	}

	[DataContract]
	public class NullableDateTimeListDynamicData : ListDynamicData<Nullable<DateTime>>
	{
		private NullableDateTimeListDynamicData()
		{
		}

		public static NullableDateTimeListDynamicData Create( System.Collections.Generic.List<Nullable<DateTime>> value )
		{
			if ( value == null )
				return null;

			return new NullableDateTimeListDynamicData()
			{
				Value = value
			};
		}

		[DataMember( Order = 300, EmitDefaultValue = false )]
		public virtual System.Collections.Generic.List<Nullable<DateTime>> Value
		{
			get;
			set;
		}

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override System.Collections.Generic.List<Nullable<DateTime>> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue( System.Collections.Generic.List<Nullable<DateTime>> value )
		{
			Value = value;
		}

		public sealed override DynamicData<System.Collections.Generic.List<Nullable<DateTime>>> Clone()
		{
			return new NullableDateTimeListDynamicData()
			{
				Value = Value?.ToList()
			};
		}
	}
}

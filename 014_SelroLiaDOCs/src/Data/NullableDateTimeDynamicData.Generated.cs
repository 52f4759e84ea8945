/*
 * Wraps a single nullable DateTime as dynamic data that reports type DateTime and structure
 * Nullable. Create refuses an empty value, but SetValue(null) can empty an instance later, and
 * IsNull then becomes true. UnwrapNullable converts a filled instance into a DateTime wrapper with
 * structure Simple.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class NullableDateTimeDynamicData : DynamicData<DateTime?>
	{
		private NullableDateTimeDynamicData()
		{ }

		public static NullableDateTimeDynamicData Create(DateTime? value)
		{
			// An empty DateTime? yields null, so a wrapper built here always starts with a value.
			return !value.HasValue ? null : new NullableDateTimeDynamicData { Value = value };
		}

		#region Общие свойства

		public override DynamicDataType Type => DynamicDataType.DateTime;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Nullable;

		#endregion
		#region Реализация

		/// <summary>
		/// EmitDefaultValue = false leaves an empty value out of the serialized output.
		/// </summary>
		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual DateTime? Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override DateTime? GetValue() => Value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(DateTime? value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => !Value.HasValue;

		/// <summary>
		/// The copy is a plain value, so the clone and this instance never share state.
		/// </summary>
		public sealed override DynamicData<DateTime?> Clone() => new NullableDateTimeDynamicData { Value = Value };

		#endregion
		#region Работа со Nullable-значениями

		public sealed override DynamicData UnwrapNullable()
		{
			// The pattern fails when Value is empty, so an instance emptied through SetValue(null)
			// unwraps to null, not to a default DateTime.
			return Value is DateTime _Value
				? DateTimeDynamicData.Create(_Value)
				: null;
		}

		#endregion
	}
}

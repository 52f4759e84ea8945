/*
 * Six serializable wrappers hold a Guid in each structure the dynamic-data model supports: a plain
 * value, a nullable value, and an array and a list of each. All six report Type as Guid and differ
 * only in StructureType, so callers tell them apart by that pair. Instances come from the static
 * Create methods; every one except the plain form returns null instead of a wrapper when the input
 * is null or has no value. Clone gives a copy whose container is independent of the original, and
 * GetWrappedValue hands the held value out as object for code that does not know the generic
 * argument.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Plain Guid wrapper: unlike the other five, Create accepts any value, Guid.Empty included,
	/// and always returns an instance.
	/// </summary>
	[DataContract]
	// GuidDynamicData
	public class GuidDynamicData : DynamicData<System.Guid>
	{
		/// <summary>
		/// The private constructor means code outside the class has to build instances through
		/// Create.
		/// </summary>
		GuidDynamicData() { }
		public static GuidDynamicData Create(System.Guid value)
		{
			return new GuidDynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.Guid;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Simple;

		/// <summary>
		/// With EmitDefaultValue false the serializer leaves the member out when it equals
		/// Guid.Empty, so Guid.Empty and a missing member read back the same.
		/// </summary>
		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual System.Guid Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue() => Value;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override System.Guid GetValue() => Value;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(System.Guid value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => false;

		/// <summary>
		/// The copy shares nothing with the original because Guid is a value type.
		/// </summary>
		public sealed override DynamicData<System.Guid> Clone() => new GuidDynamicData { Value = Value };

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override string GetString() => Value.ToString();
	}

	[DataContract]
	// NullableGuidDynamicData
	public class NullableGuidDynamicData : DynamicData<System.Nullable<System.Guid>>
    {
		NullableGuidDynamicData() { }
		public static NullableGuidDynamicData Create(System.Nullable<System.Guid> value)
		{
			// A valueless input yields a null reference, not a wrapper holding null, so a caller
			// must check the result before using it.
			if (!value.HasValue) return null;
			return new NullableGuidDynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.Guid;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.Nullable;

		/// <summary>
		/// A null Value is left out of the serialized form, and a missing member reads back as
		/// null.
		/// </summary>
		[DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual System.Nullable<System.Guid> Value { get; set; }

        /// <summary>
        /// Boxing a Nullable&lt;Guid&gt; gives either a boxed Guid or a null reference, so callers
        /// never receive a boxed Nullable.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue() => Value;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override System.Nullable<System.Guid> GetValue() => Value;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(System.Nullable<System.Guid> value) => Value = value;

		/// <summary>
		/// Create never makes an instance without a value, but SetValue(null) can still clear it
		/// later, which is why HasValue is checked here.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => !Value.HasValue;

		public sealed override DynamicData<System.Nullable<System.Guid>> Clone() => new NullableGuidDynamicData { Value = Value };

		/// <summary>
		/// Converts to the plain GuidDynamicData form; when Value is empty there is no plain
		/// equivalent, so the result is null.
		/// </summary>
		public sealed override DynamicData UnwrapNullable() => Value.HasValue ? GuidDynamicData.Create(Value.Value) : null;
	}

	[DataContract]
	// GuidArrayDynamicData
	public class GuidArrayDynamicData : ArrayDynamicData<System.Guid>
	{
		GuidArrayDynamicData() { }
		public static GuidArrayDynamicData Create(System.Guid[] value)
		{
			// A null array gives a null wrapper, while an empty array still gives an instance, so
			// IsNull returning false means the array exists, not that it has elements; the
			// caller's array is kept by reference, not copied.
			return value == null ? null : new GuidArrayDynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.Guid;

		public override DynamicDataStructureType StructureType => DynamicDataStructureType.Array;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual System.Guid[] Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue() => Value;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override System.Guid[] GetValue() => Value;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(System.Guid[] value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => Value == null;

		/// <summary>
		/// Array.Clone makes a shallow copy, which for Guid elements is a full copy; a null Value
		/// gives a clone whose Value is null rather than a null clone.
		/// </summary>
		public sealed override DynamicData<System.Guid[]> Clone() => new GuidArrayDynamicData { Value = (System.Guid[])Value?.Clone() };
    }

	[DataContract]
	// NullableGuidArrayDynamicData
	public class NullableGuidArrayDynamicData : ArrayDynamicData<System.Nullable<System.Guid>>
    {
		NullableGuidArrayDynamicData() { }
		public static NullableGuidArrayDynamicData Create(System.Nullable<System.Guid>[] value)
		{
			// As with the plain array, the caller's array is kept by reference; null elements
			// inside it are allowed and leave IsNull false.
			return value == null ? null : new NullableGuidArrayDynamicData { Value = value };
		}

        public override DynamicDataType Type => DynamicDataType.Guid;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableArray;

        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual System.Nullable<System.Guid>[] Value { get; set; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public sealed override object GetWrappedValue() => Value;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override System.Nullable<System.Guid>[] GetValue() => Value;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(System.Nullable<System.Guid>[] value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => Value == null;

		public sealed override DynamicData<System.Nullable<System.Guid>[]> Clone() => new NullableGuidArrayDynamicData { Value = (System.Nullable<System.Guid>[])Value?.Clone() };
    }

    [DataContract]
    // GuidListDynamicData
    public class GuidListDynamicData : ListDynamicData<System.Guid>
    {
		GuidListDynamicData() { }
		public static GuidListDynamicData Create(List<System.Guid> value)
		{
			// The caller's list is kept by reference; Clone is the way to get a detached list.
			return value == null ? null : new GuidListDynamicData { Value = value };
		}

        public override DynamicDataType Type => DynamicDataType.Guid;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.List;

        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual List<System.Guid> Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override List<System.Guid> GetValue() => Value;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(List<System.Guid> value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => Value == null;

		/// <summary>
		/// ToList builds a new List with the same elements, so adding to or removing from the clone
		/// leaves the original untouched; a null Value stays null.
		/// </summary>
		public sealed override DynamicData<List<System.Guid>> Clone() => new GuidListDynamicData { Value = Value?.ToList() };
    }

	[DataContract]
	// NullableGuidListDynamicData
	public class NullableGuidListDynamicData : ListDynamicData<System.Nullable<System.Guid>>
    {
		NullableGuidListDynamicData() { }
		public static NullableGuidListDynamicData Create(List<System.Nullable<System.Guid>> value)
		{
			return value == null ? null : new NullableGuidListDynamicData { Value = value };
		}

		public override DynamicDataType Type => DynamicDataType.Guid;

        public override DynamicDataStructureType StructureType => DynamicDataStructureType.NullableList;

        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual List<System.Nullable<System.Guid>> Value { get; set; }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetWrappedValue() => Value;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override List<System.Nullable<System.Guid>> GetValue() => Value;
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override void SetValue(List<System.Nullable<System.Guid>> value) => Value = value;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override bool IsNull() => Value == null;

		public sealed override DynamicData<List<System.Nullable<System.Guid>>> Clone() => new NullableGuidListDynamicData { Value = Value?.ToList() };
    }
}

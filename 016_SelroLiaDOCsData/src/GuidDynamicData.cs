/*
 * Wraps a single Guid, a nullable Guid and arrays of both as DataContract types built on the
 * DynamicData base classes. Constructors are private, so new instances come from the static Create
 * methods or from Clone. The nullable and array factories return null instead of a wrapper for
 * null input. Each Value member is serialized at Order 300 with EmitDefaultValue false, so
 * Guid.Empty or a null value is left out of the output.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class GuidDynamicData : DynamicData<Guid>
	{
		private GuidDynamicData() { }

		public static GuidDynamicData Create(Guid value) => new GuidDynamicData() { Value = value };

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Guid Value { get; set; }

		public sealed override object GetWrappedValue() => Value;

		public sealed override Guid GetValue() => Value;
		public sealed override void SetValue(Guid value) => Value = value;

		public sealed override DynamicData<Guid> Clone() => new GuidDynamicData() { Value = Value };

		/// <summary>
		/// Uses Guid's default format: 32 hex digits in hyphen-separated groups.
		/// </summary>
		public sealed override string GetString() => Value.ToString();
	}

	[DataContract]
	public class NullableGuidDynamicData : DynamicData<Guid?>
	{
		private NullableGuidDynamicData() { }
		/// <summary>
		/// Create yields null for a missing value, while Clone builds a wrapper directly even when
		/// Value is null.
		/// </summary>
		public static NullableGuidDynamicData Create(Guid? value) => value.HasValue ? new NullableGuidDynamicData() { Value = value } : null;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Guid? Value { get; set; }

		public sealed override object GetWrappedValue() => Value;

		public sealed override Guid? GetValue() => Value;
		public sealed override void SetValue(Guid? value) => Value = value;

		public sealed override DynamicData<Guid?> Clone() => new NullableGuidDynamicData() { Value = Value };

		/// <summary>
		/// Converts to the non-nullable wrapper when a value is present, otherwise returns null.
		/// </summary>
		public sealed override DynamicData UnwrapNullable() => Value.HasValue ? GuidDynamicData.Create(Value.Value) : null as DynamicData;
	}

	[DataContract]
	public class GuidArrayDynamicData : ArrayDynamicData<Guid>
	{
		private GuidArrayDynamicData() { }
		public static GuidArrayDynamicData Create(Guid[] value) => value != null ? new GuidArrayDynamicData() { Value = value } : null;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Guid[] Value { get; set; }

		public sealed override object GetWrappedValue() => Value;

		public sealed override Guid[] GetValue() => Value;
		public sealed override void SetValue(Guid[] value) => Value = value;

		/// <summary>
		/// Array.Clone copies the elements, and since Guid is a value type the copy shares nothing
		/// with the original; a null array clones to a wrapper holding null.
		/// </summary>
		public sealed override DynamicData<Guid[]> Clone() => new GuidArrayDynamicData() { Value = (Guid[])Value?.Clone() };
	}

	[DataContract]
	public class NullableGuidArrayDynamicData : ArrayDynamicData<Guid?>
	{
		private NullableGuidArrayDynamicData() { }
		public static NullableGuidArrayDynamicData Create(Guid?[] value) => value != null ? new NullableGuidArrayDynamicData() { Value = value } : null;

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual Guid?[] Value { get; set; }

		public sealed override object GetWrappedValue() => Value;

		public sealed override Guid?[] GetValue() => Value;
		public sealed override void SetValue(Guid?[] value) => Value = value;

		public sealed override DynamicData<Guid?[]> Clone() => new NullableGuidArrayDynamicData() { Value = (Guid?[])Value?.Clone() };
	}
}
